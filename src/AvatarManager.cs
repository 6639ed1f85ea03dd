/*
 * Supplies avatar textures to requesting components through SendMessage("ReceiveAvatar", ...), so
 * results arrive later and a requester without that method is ignored. Guests get a built-in
 * texture chosen from their numeric id. Players with a Facebook id get a picture loaded from a
 * per-id JPG cache in persistentDataPath, or downloaded from the Graph API and written to that
 * cache. A random avatar id, stored once in ObscuredPrefs, picks the user's generic avatar and is
 * skipped when choosing guest avatars. Pausing the app prunes cached JPGs that are neither in use
 * nor recent.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System.IO;

public class AvatarManager: MonoBehaviour {
	
	public Texture2D blankAvatar;
	public Texture2D[] defaultAvatars;
	
	/// <summary>
	/// Set by the first AvatarManager to wake; any later instance sees it, destroys its GameObject
	/// and leaves Instance pointing at the first.
	/// </summary>
	private static bool _instantiated;
	[HideInInspector]
	public static AvatarManager Instance = null;
	[HideInInspector]
	public Texture2D genericAvatar = null;
	public Texture2D[] fakeRollerAvatars;
	/// <summary>
	/// One-based index into defaultAvatars, from 1 to 15; the generic avatar is defaultAvatars[id -
	/// 1].
	/// </summary>
	private ObscuredInt genericAvatarID;
	
	void Awake() {
		if(_instantiated) {
			Destroy(this.gameObject);
			return;
		}
		else {
			_instantiated = true;
		}
		Instance = this;
	}
	
    void Start() {
		ObscuredInt storedId = (ObscuredInt)ObscuredPrefs.GetInt("user_tempAvatarId");
		// A stored zero means no id was saved yet, so a new one is drawn and persisted; the
		// integer Random.Range excludes its upper bound, giving 1 to 15.
		if(storedId == 0) {
			this.genericAvatarID = (ObscuredInt)Random.Range(1, 16);
			ObscuredPrefs.SetInt("user_tempAvatarId", (int)this.genericAvatarID);
			GameManager.Instance.Log("Default avatar id for this user has been set (" + this.genericAvatarID + ").");
		}
		else {
			this.genericAvatarID = storedId;
			GameManager.Instance.Log("Default avatar id for this user has been loaded (" + this.genericAvatarID + ").");
		}
		// defaultAvatars needs at least 15 entries, since id 15 maps to index 14.
		this.genericAvatar = this.defaultAvatars[this.genericAvatarID - 1];
    }
	
	/// <summary>
	/// Any login type other than "30" gets the generic avatar at once; otherwise the stored id pair
	/// goes through the same cache-or-download path as GetAvatarByID.
	/// </summary>
	public void GetPlayerAvatar(MonoBehaviour requestingEntity) {
		if(ObscuredPrefs.GetString("user_loginType") != "30") {
			requestingEntity.SendMessage("ReceiveAvatar", genericAvatar, SendMessageOptions.DontRequireReceiver);
			return;
		}
		
		//User is logged on FB. Download avatar.
        this.StartCoroutine(this.DoGetAvatarByID(ObscuredPrefs.GetString("user_fbId"), ObscuredPrefs.GetString("user_idLogin"), requestingEntity));
	}
	
	public void GetAvatarByID(string FbId, string username, MonoBehaviour requestingEntity) {
        this.StartCoroutine(this.DoGetAvatarByID(FbId, username, requestingEntity));
	}
	
	public void GetAvatarByURL(string url, MonoBehaviour requestingEntity) {
		this.StartCoroutine (this.DoGetAvatarByURL(url, requestingEntity));
	}
	
	/// <summary>
	/// Maps a guest name to one of the first 14 default avatars, or to blankAvatar when the input
	/// is null, empty or leaves no parseable number.
	/// </summary>
	public Texture2D GetGuestAvatarByUsername(string usernameOrID) {
		if(string.IsNullOrEmpty(usernameOrID)) {
			return this.blankAvatar;
		}
		try {
			// Lowercases the name and strips "guest" and underscores, so "Guest_29" becomes "29";
			// any other text left makes int.Parse throw, and the catch returns blankAvatar.
			usernameOrID = usernameOrID.ToString().ToLower().Replace("guest", string.Empty).Replace("_", string.Empty);
			int id = int.Parse(usernameOrID);
			// Mathf.Repeat wraps into 0 to 13, negatives included, so 29 gives 1. If the user's
			// generic avatar uses that index (id 2), the guest moves to 2. Index 13 moved to 14
			// wraps back to 0.
			int picIndex = (int)Mathf.Repeat(id, 14);
			if(picIndex == this.genericAvatarID - 1) {
				picIndex++;
			}
			picIndex = (int)Mathf.Repeat(picIndex, 14);
			return this.defaultAvatars[picIndex];
		}
		catch {
			return this.blankAvatar;
		}
	}
	
	/// <summary>
	/// No id gives the guest avatar, a cached JPG for the id is read from disk, and otherwise the
	/// picture is downloaded. A cache file that cannot be read falls back to the guest avatar.
	/// </summary>
	private IEnumerator DoGetAvatarByID(string FbId, string username, MonoBehaviour requestingEntity) {
		if(string.IsNullOrEmpty(FbId)) {
			requestingEntity.SendMessage("ReceiveAvatar", this.GetGuestAvatarByUsername(username), SendMessageOptions.DontRequireReceiver);
		}
		else if(File.Exists(Application.persistentDataPath + "/" + FbId + ".jpg")) {
			try {
				byte[] bytes = File.ReadAllBytes(Application.persistentDataPath + "/" + FbId + ".jpg");
				// LoadImage resizes the texture to the decoded JPG, so the initial 2x2 size does
				// not matter.
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(bytes);
				requestingEntity.SendMessage("ReceiveAvatar", texture, SendMessageOptions.DontRequireReceiver);
			}
			catch {
				requestingEntity.SendMessage("ReceiveAvatar", this.GetGuestAvatarByUsername(username), SendMessageOptions.DontRequireReceiver);
			}
		}
		else {
			GameManager.Instance.Log("Downloading avatar for user ID " + FbId + "...");

			WWW request = new WWW("https://graph.facebook.com/" + FbId + "/picture?type=large&width=128&height=128");
			// The timeout coroutine runs on BackendManager with a limit three times its
			// timeoutLength.
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request, (ObscuredFloat)((int)BackendManager.Instance.timeoutLength * 3)));
			
			yield return request;
			
			// If reading error throws, the request counts as timed out and the coroutine ends
			// without replying to the requester.
			try {
				string error = request.error;
			}
			catch {
				GameManager.Instance.Log("Avatar download timeout.");
				yield break;
			}
			
			if(string.IsNullOrEmpty(request.error) && request.texture != null) {
				Texture2D picture = request.texture;
				byte[] bytes = picture.EncodeToJPG();
				// A failed cache write is only logged; the downloaded texture is still delivered.
				try {
					File.WriteAllBytes(Application.persistentDataPath + "/" + FbId + ".jpg", bytes);
				}
				catch {
					GameManager.Instance.Log("Could not save avatar to disk, there may not be enough free space");
				}
				// The requester can be destroyed during the download; Unity's null check then
				// skips the reply.
				if(requestingEntity != null) {
					requestingEntity.SendMessage("ReceiveAvatar", picture, SendMessageOptions.DontRequireReceiver);
				}
				GameManager.Instance.Log("Successfully downloaded avatar for user ID " + FbId + ".");
			}
			else {
				GameManager.Instance.Log("Providing standard avatar: error when downloading avatar for user ID " + FbId + ". Error:\n" + request.error + string.Empty);
				if(requestingEntity != null) {
					requestingEntity.SendMessage("ReceiveAvatar", this.GetGuestAvatarByUsername(username), SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	
	/// <summary>
	/// Downloads from any URL without using the disk cache. A failed download replies with
	/// defaultAvatars[1] rather than a guest avatar, and a timeout sends nothing.
	/// </summary>
	private IEnumerator DoGetAvatarByURL(string url, MonoBehaviour requestingEntity) {
		GameManager.Instance.Log("Downloading avatar from url...");

		WWW request = new WWW(url);
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request, (ObscuredFloat)((int)BackendManager.Instance.timeoutLength * 3)));
		
		yield return request;
		
		try {
			string error = request.error;
		}
		catch {
			GameManager.Instance.Log("Avatar download timeout.");
			yield break;
		}
		
		if(string.IsNullOrEmpty(request.error) && request.texture != null) {
			Texture2D picture = request.texture;
			if(requestingEntity != null) {
				requestingEntity.SendMessage("ReceiveAvatar", picture, SendMessageOptions.DontRequireReceiver);
			}
			GameManager.Instance.Log("Successfully downloaded avatar from url.");
		}
		else {
			GameManager.Instance.Log("Providing standard avatar: error when downloading avatar from url: " + url + " --- Error:\n" + request.error + string.Empty);
			if(requestingEntity != null) {
				requestingEntity.SendMessage("ReceiveAvatar", this.defaultAvatars[1], SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	/// <summary>
	/// Pruning runs when the app goes into the background, not when it resumes.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus) {
		    AvatarManager.Instance.DeleteUnusedAvatars();
		}
	}
	
	/// <summary>
	/// Deletes cached JPGs unless the name, without .jpg and compared case-insensitively, is in
	/// BackendManager.usedFbIDs or is the user's own id, or unless the file was created within
	/// three days.
	/// </summary>
	public void DeleteUnusedAvatars() {
		DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath);
		FileInfo[] files = dirInfo.GetFiles("*.jpg");
		int count = 0;
		foreach(FileInfo file in files) {
			bool deleteFile = true;
			foreach(string id in BackendManager.Instance.usedFbIDs) {
				if(file.Name.Replace(".jpg", string.Empty).ToLower() == id.ToLower()) {
					deleteFile = false;
					break;
				}
			}
			if(file.Name.Replace(".jpg", string.Empty).ToLower() == ObscuredPrefs.GetString("user_fbId").ToLower()) {
				deleteFile = false;
			}
			// TimeSpan.Days truncates to whole days, and Abs also keeps creation times ahead of
			// the clock: a file 3 days 23 hours old gives 3 and is kept, while an unused one 4
			// days old is deleted.
			if(Mathf.Abs((TimeManager.Instance.GetDateTime() - file.CreationTime).Days) <= 3) {
				deleteFile = false;
			}
			if(deleteFile) {
				try {
					File.Delete(file.FullName);
					count++;
				}
				catch {
					GameManager.Instance.Log("Could not delete avatar " + file.FullName + ".");
				}
			}
		}
		if(count == 0) {
			GameManager.Instance.Log("No unused avatars to delete.");
		}
		else if(count == 1) {
			GameManager.Instance.Log("Deleted 1 unused avatar.");
		}
		else if(count > 1) {
			GameManager.Instance.Log("Deleted " + count + " unused avatars.");
		}
	}
	
	/// <summary>
	/// Re-downloads cached avatars last written at least three days ago, one request at a time, and
	/// only on a local-area network connection.
	/// </summary>
	private IEnumerator RefreshAllAvatars() {
		
		if(Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) {
			yield break;
		}
		
		yield return new WaitForEndOfFrame();
		
		int count = 0;
		
		DirectoryInfo dirInfo = new DirectoryInfo(Application.persistentDataPath);
		FileInfo[] files = dirInfo.GetFiles("*.jpg");
		foreach(FileInfo file in files) {
		    System.DateTime today = TimeManager.Instance.GetDateTime();
			System.TimeSpan duration = today.Subtract(file.LastWriteTimeUtc);
			// A successful rewrite moves the last write time forward, so that avatar is skipped
			// for the next three days.
			if(duration.TotalDays >= 3d) {
				string id = file.Name.Replace(".jpg", string.Empty);
				WWW request = new WWW("https://graph.facebook.com/" + id + "/picture?type=large&width=128&height=128");
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request, (ObscuredFloat)((int)BackendManager.Instance.timeoutLength * 2)));
				
				yield return request;
				
				try {
					string error = request.error;
				}
				catch {
					// A request whose error cannot be read ends the whole refresh, not only this
					// file.
					yield break;
				}
				
				if(string.IsNullOrEmpty(request.error) && request.texture != null) {
					Texture2D picture = request.texture;
					byte[] bytes = picture.EncodeToJPG();
					try {
						File.WriteAllBytes(Application.persistentDataPath + "/" + id + ".jpg", bytes);
					}
					catch {
						GameManager.Instance.Log("Could not save avatar to disk, there may not be enough free space");
					}
					// Counts successful downloads, including ones whose save failed.
					count++;
				}
			}
		}
		if(count > 0) {
			GameManager.Instance.Log(count + " avatars updated.");
		}
	}
}
