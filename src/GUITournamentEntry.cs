/*
 * Fills one leaderboard row from the values given to Init and colors it orange when the row's user
 * id equals the stored login id. Avatar loading runs separately on each enable: the player's own
 * row copies the bottom bar avatar, while other rows ask AvatarManager, and ReceiveAvatar takes
 * the resulting texture. The fields userId and FbId are not written by Init, so the caller sets
 * them before the row is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUITournamentEntry : MonoBehaviour {

	public bool	isPodium;
	public RawImage	profilePic;
	public RawImage	flag;			// USA
	public Text		username;
	public Text		time;			// 62:48
	public Text		level;			// 12
	public Text		prize;			// $789.54
	public Text		position;		// 1
	public Text		hashtag;
	public GameObject prizeLabel;
	[HideInInspector]
	public string 	FbId;
	public GameObject playerGroup;
	[HideInInspector]
	public string 	userId;			// <-- To see if player is me

	public void Init(int playerPosition, string playerName, string playerTime, string playerLevel, string playerPrize, Texture playerFlag, string userId)
	{
		username.text 	= playerName;
		time.text 		= playerTime;
		level.text 		= playerLevel;
		flag.texture 	= playerFlag;
		position.text 	= playerPosition.ToString();
		// A null or empty prize hides the whole prize label rather than showing a blank.
		if(!string.IsNullOrEmpty(playerPrize)){
			prizeLabel.SetActive(true);
			prize.text 		= playerPrize;
		}else{
			prizeLabel.SetActive(false);
		}

		// Style for "this" player only
		if (!isPodium) {
			// Compares the Init parameter, not the userId field that RequestAvatar checks.
			if(ObscuredPrefs.GetString("user_idLogin") == userId) {
				username.color 	= new Color(1f, 0.66f, 0f, 1f);
				position.color 		= new Color(1f, 0.66f, 0f, 1f);
				hashtag.color 		= new Color(1f, 0.66f, 0f, 1f);
				prize.color 		= new Color(1f, 0.66f, 0f, 1f);
				time.color 			= new Color(1f, 0.66f, 0f, 1f);
				// playerGroup is optional; rows without one skip the toggle.
				if(playerGroup){
					playerGroup.SetActive(true);	
				}
			} else {
				username.color 	= Color.white;
				position.color 	= Color.white;
				hashtag.color 	= Color.white;
				prize.color 	= Color.white;
				time.color 		= Color.white;
				if(playerGroup){
					playerGroup.SetActive(false);	
				}
			}
		}
	}

	void OnEnable(){
		// Runs 0.1 s after each enable, so the avatar is requested again every time the row is
		// shown.
		Invoke ("RequestAvatar", 0.1f);
	}

	public void RequestAvatar()
	{
		if (userId == ObscuredPrefs.GetString("user_idLogin")) {
			profilePic.texture = (Texture2D)GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;
		} else {
			// Hands FbId, the displayed name and this row to AvatarManager.
			AvatarManager.Instance.GetAvatarByID (FbId, username.text, this);	
		}
	}

	public void RequestPlayerAvatar ()
	{
		profilePic.texture = (Texture2D)GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;
	}

	public void ReceiveAvatar (Texture2D avatar)
	{
		profilePic.texture = avatar;
	}
}
