/*
 * Connects the game client to its HTTP backend and runs as one scene-wide MonoBehaviour. Most NET_
 * coroutines follow the same steps. They build a Hashtable payload, encode it as JSON, sign it
 * with a SHA-1 of JSON + shared key + timestamp, and post it through WWW while NET_Timeout races
 * the request. They then pass the response text to a matching Handle method, which decodes it,
 * checks its "errors" array and writes results into ObscuredPrefs or into GUI views reached
 * through GameManager. Login is the hub: NET_Login packs local progress through
 * HandleCustomSaveData, and HandleLogin reconciles pending coin transactions and chooses between
 * CompleteLogin and OverwriteSave, which starts another login with reset. Shared state is the
 * doingLogin guard against overlapping logins, the pendingRequests list that NET_Timeout and
 * DisposeAllRequests prune, and the per-challenge SSE id lists kept in prefs. Start must run
 * before any network call, because it completes the endpoint addresses.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Other classes reach this component through Instance and start its coroutines. Every coroutine
/// started here belongs to this object, so disabling or destroying the object stops them all,
/// including the timeout watchdogs.
/// </summary>
public class BackendManager : MonoBehaviour
{
	// SingletonGameObjectPattern implementation
	
	#region
	
	[ HideInInspector ] public static BackendManager Instance = null;
	
	/// <summary>
	/// Set true by the first Awake and never reset in this class, so it marks that an instance has
	/// ever woken, not that one is still alive.
	/// </summary>
	static bool _instantiated = false;
	
	/// <summary>
	/// Keeps only the first instance. A later copy, for example from loading a scene that contains
	/// another one, destroys its whole GameObject and returns before touching Instance, so Instance
	/// keeps pointing at the first object.
	/// </summary>
	void Awake(){
		if(_instantiated){
			Destroy(gameObject);
			return;
		}	
		_instantiated = true;
		Instance = this;
	}
	
	#endregion

	/// <summary>
	/// Chooses the query NET_GetLeaderboard builds and the singleRaceView list HandleLeaderboard
	/// fills. The two TopTen kinds page ten entries from offset 0, the two AroundPlayer kinds send
	/// a reference score with size 10, and the Week kinds add period "week".
	/// </summary>
	public enum LeaderboardType{AllTimeTopTen, AroundPlayer, WeekTopTen, WeekAroundPlayer};
	
	/// <summary>
	/// Host prefixes. Start prepends one of them to each endpoint suffix below, chosen by
	/// GameManager.productionBuild, so every address depends on that flag being set before Start
	/// runs.
	/// </summary>
	ObscuredString productionPrefix = "https://api";
	ObscuredString developmentPrefix = "https://apidev";
	
	/// <summary>
	/// Shared key that only enters the authToken hash, as GetSHA1String(json + psk + timestamp). In
	/// the code shown it is never put into a header or a body itself.
	/// </summary>
	ObscuredString psk = "YOUR_BACKEND_PSK";
	/// <summary>
	/// Endpoint suffix, incomplete until Start adds a prefix. url is a base that callers extend
	/// with names such as "timestamp", "gameData", "login" and "friends", while the three URLs
	/// below are posted to as they are.
	/// </summary>
	ObscuredString url = ".game-backend.example/1/";
	
	ObscuredString challengeUrl = ".game-backend.example/1/challenge";
	ObscuredString tournamentUrl = ".game-backend.example/1/tournaments";
	ObscuredString leaderboardUrl = ".game-backend.example/1/leaderboards";
	
	ObscuredBool timestampAlert = false;
	/// <summary>
	/// Seconds NET_Timeout waits before disposing a request. NET_GetLeaderboard waits four times
	/// this, which is 28 s with the default 7. The field is public, so a value set in the Inspector
	/// replaces the 7.
	/// </summary>
	public ObscuredInt timeoutLength = 7;
			
	// Game data
	
	[ HideInInspector ] public ObscuredBool friendListReceived = false;
	/// <summary>
	/// Guards against overlapping NET_Login runs. It is cleared on timeout, on HTTP error, on
	/// unreadable or error responses, and by CompleteLogin and OverwriteSave. While the save-choice
	/// popup waits for the player it stays true, so ContinuousLogin and other callers are turned
	/// away until a choice is made.
	/// </summary>
	[ HideInInspector ] public ObscuredBool doingLogin = false;
	/// <summary>
	/// When true, CompleteLogin replaces local coins, experience and custom data with the server's.
	/// NET_Login clears it when the previous login never completed, and CompleteLogin clears it
	/// after one overwrite.
	/// </summary>
	[ HideInInspector ] public ObscuredBool overwriteSaveData = true;
	/// <summary>
	/// Asks CompleteLogin to also start the tournament and challenge refreshes.
	/// PostTutorialLoginPhase sets it, and CompleteLogin clears it after starting them once.
	/// </summary>
	[ HideInInspector ] public ObscuredBool refreshOnlineModes = false;
	
	/// <summary>
	/// HandleFriendList replaces this array whole. GetChallengeFromHashtable scans it to flag
	/// opponents who are friends, so challenges parsed before the first friend download never get
	/// that flag.
	/// </summary>
	[ HideInInspector ] public Friend[] friendList = new Friend[0];
	/// <summary>
	/// HandleRefreshChallenges appends the opponents' Facebook ids here on every refresh, with no
	/// duplicate check. This class never clears the list.
	/// </summary>
	[ HideInInspector ] public System.Collections.ArrayList usedFbIDs = new System.Collections.ArrayList();
	
	/// <summary>
	/// Version-check fields, stored as text by NET_CheckVersion and compared with "0" and "1" in
	/// TriggerVersionPopup. popupFirstEver is the exception: it holds the local
	/// settings_hasAlreadyPlayed flag turned into text.
	/// </summary>
	ObscuredString popupData = string.Empty;
	ObscuredString popupOneTime = string.Empty;
	ObscuredString popupVer = string.Empty;
	ObscuredString popupStatus = string.Empty;
	ObscuredString popupCancel = string.Empty;
	ObscuredString popupOk = string.Empty;
	ObscuredString popupTitle = string.Empty;
	ObscuredString popupText = string.Empty;
	ObscuredString popupUrl = string.Empty;
	ObscuredString popupFirstEver = string.Empty;
	
	/// <summary>
	/// Per-tier padding added to the server's open-challenge counts in the challenge view, indexed
	/// by placeholder position minus one. Only HandleRefreshChallenges fills it, and only in
	/// non-beta builds, so beta builds add zeros.
	/// </summary>
	int[] minOpenChallenges = new int[10];
	
	/// <summary>
	/// Every WWW started here is added so DisposeAllRequests can abort it. NET_Timeout removes each
	/// one after its wait, whether it finished early or not.
	/// </summary>
	System.Collections.ArrayList pendingRequests = new System.Collections.ArrayList();
	
	/// <summary>
	/// Compressed JSON that HandleCustomSaveData produces in load mode. NET_Login reads it right
	/// after awaiting that coroutine to fill game_custom.
	/// </summary>
	ObscuredString currentCustomSaveData = string.Empty;
	
	//**************************************************************************
	//  UNITY
	//**************************************************************************
	
	void Start()
	{		
		// Runs once, before any network use. Each endpoint becomes prefix + suffix, and the result
		// is stored back into the same field, so running it a second time would add the prefix
		// twice.
		if(GameManager.Instance.productionBuild){
			url = productionPrefix + url;
			challengeUrl = productionPrefix + challengeUrl;
			tournamentUrl = productionPrefix + tournamentUrl;
			leaderboardUrl = productionPrefix + leaderboardUrl;
		}else{
			url = developmentPrefix + url;
			challengeUrl = developmentPrefix + challengeUrl;
			tournamentUrl = developmentPrefix + tournamentUrl;
			leaderboardUrl = developmentPrefix + leaderboardUrl;
		}
	}
	
	//**************************************************************************
	//  NETWORK
	//**************************************************************************

	/// <summary>
	/// Gets the version from the product backend.
	/// </summary>
	public IEnumerator NET_CheckVersion()
	{
		// Simulation builds skip the check, which leaves popupStatus empty. TriggerVersionPopup
		// then returns true without showing a popup.
		if(GameManager.Instance.simulationBuild){
			yield break;
		}

		GameManager.Instance.Log("Checking game version...");
		
		string checkUrl = string.Empty;
		
        // Plain GET that carries the bundle identifier and app version in the query string. Unlike
        // the signed calls below, it has no body, no authToken and no timestamp header.
        checkUrl = "https://cloud.game-backend.example/product/checkver.php?n=PCKRSH&os=and&app_id=" + Application.identifier + "&v=" + Application.version;
        
		WWW request = new WWW(checkUrl);
		
		// Starts the watchdog next to this coroutine. If the request is still unfinished after
		// timeoutLength real seconds, the watchdog disposes it.
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		// Resumes when the WWW completes, or once the watchdog has disposed it.
		yield return request; 

		// Reading error is used as a probe. The code treats an exception here as the request
		// having been disposed by NET_Timeout and logs a timeout; the version fields keep their
		// previous values.
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Version check timeout.");
			yield break;
		}

		if (request.error != null){
			GameManager.Instance.Log("Error when checking game version. Error:\n" + request.error);
		}else{
			Hashtable response;
			
			try{
				response = (Hashtable) JSON.JsonDecode(request.text);
			}catch{
				GameManager.Instance.Log("ERROR! Received json for version check is invalid.");
				
				// Bad JSON switches TimeManager to its internal timestamp, the same fallback
				// NET_GetTimestamp uses.
				TimeManager.Instance.SetInternalTimestamp();
				yield break;
			}
			
			GameManager.Instance.Log("Received version check data. [Click to view URL and JSON]\n\nCONTACT URL:\n" + checkUrl + "\n\nRECEIVED JSON:\n" + request.text);

			try{
				// Only status "OK" fills the popup fields. The fields are assigned one by one, so
				// an exception part way through, such as a missing TITLE making ToString fail,
				// leaves the earlier fields updated and the later ones unchanged, and the catch
				// logs it.
				if((string) response["status"] == "OK"){
					Hashtable data = (Hashtable) response["data"];
					
					popupData = (string) data["DATA"];
					popupOneTime = (string) data["ONETIME"];
					popupVer = (string) data["VER"];
					popupStatus = (string) data["STATUS"];
					popupCancel = (string) data["CANCEL"];
					popupOk = (string) data["OK"];
					popupTitle = data["TITLE"].ToString().ToUpper();
					popupText = (string) data["TXT"];
					popupUrl = (string) data["URL"];
					// Turned into text so TriggerVersionPopup can compare it with "0" the same way
					// it compares the server's fields.
					popupFirstEver = ObscuredPrefs.GetInt("settings_hasAlreadyPlayed").ToString();
				}else{
					GameManager.Instance.Log("Attention: version check JSON status is " + response["status"].ToString() + ".");
					yield break;
				}
			}catch{
				GameManager.Instance.Log("Unable to read backend response for version check; backend could be down.");
				yield break;
			}
		}
	}
	/// <summary>
	/// Gets the timestamp from server.
	/// </summary>
	public IEnumerator NET_GetTimestamp()
	{
		// Simulation builds never contact the server and run on the internal timestamp.
		if(GameManager.Instance.simulationBuild){
			TimeManager.Instance.SetInternalTimestamp();
			yield break;
		}
		
		GameManager.Instance.Log("Retrieving timestamp from server...");

		// Unsigned GET with no authToken. On success it writes the server time into TimeManager,
		// and the signed calls later ask TimeManager for their timestamp header.
		WWW request = new WWW(this.url + "timestamp");

		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Timestamp timeout.");
			
			TimeManager.Instance.SetInternalTimestamp();

			yield break;
		}

		if (request.error != null){
			GameManager.Instance.Log("Error when requesting timestamp from server. Using internal timestamp. Error:\n" + request.error);
			TimeManager.Instance.SetInternalTimestamp();
		}else{
			Hashtable response;
			
			try{
				response = (Hashtable) JSON.JsonDecode(request.text);
			}catch{
				GameManager.Instance.Log("ERROR! Received json for timestamp is invalid. Using internal timestamp.");
				
				TimeManager.Instance.SetInternalTimestamp();
				yield break;
			}
			
			// A non-empty errors array counts as failure. Each entry is logged as "CODE n:
			// description", with the description URL-unescaped, and the internal timestamp is
			// used.
			ArrayList responseErrors = (ArrayList) response["errors"];
			
			if(responseErrors.Count != 0){
				string msg = string.Empty;
				
				foreach(Hashtable error in responseErrors){
					msg += "CODE " + error["code"].ToString() + ": " + WWW.UnEscapeURL((string) error["description"]) + "\n";
				}
				
				GameManager.Instance.Log("Some errors occurred while retrieving timestamp. Using internal timestamp. Click to view errors.\n\n" + msg);
				
				TimeManager.Instance.SetInternalTimestamp();
			}else{
				GameManager.Instance.Log("Successfully got timestamp from server. [Click to view JSONs]\n\nRECEIVED JSON:\n" + request.text);
				
				// The JSON decoder gives numbers as double, hence the double-then-int cast.
				// firstGenMoment stores the unscaled game time at which this server value arrived.
				TimeManager.Instance.currentTimestamp = (int) (double) response["timestamp"];
				TimeManager.Instance.firstGenMoment = Time.unscaledTime;
				// These flags are set only on this success path. Every failure above falls back to
				// SetInternalTimestamp instead.
				TimeManager.Instance.safeToAskTimestamp = true;
				TimeManager.Instance.usingOnlineTimestamp = true;
			}
		}
	}
	/// <summary>
	/// Gets the game data (game config data).
	/// </summary>
	public IEnumerator NET_GetGameData()
	{
		if(GameManager.Instance.simulationBuild){
			yield break;
		}
		
		GameManager.Instance.Log("Retrieving game data...");
		
		Hashtable data = new Hashtable();
		
		// The game id is sent here as the number 4, whereas the login and challenge bodies send
		// the string "4".
		data.Add("id_game", 4);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		// Same header set as every signed call here: a JSON content type, a gzip Content-Encoding
		// label, then authToken and timestamp.
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		// The timestamp is read once and used in both the hash input and its header, so they
		// always agree. For example, timestamp 1000 gives authToken = SHA1(json + psk + "1000")
		// and a header timestamp of "1000".
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		// Because a body is supplied, WWW sends a POST with these headers.
		WWW request = new WWW(this.url + "gameData", new UTF8Encoding().GetBytes(json), headers);

		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Game data request timeout.");
			
			// On timeout or HTTP error the interstitial step list is restored from the last saved
			// settings_adsSteps instead of coming from the server.
			TryReadAdSteps();
			yield break;
		}

		if (request.error != null){
			GameManager.Instance.Log("Unable to get game data. Error:\n" + request.error);
			TryReadAdSteps();
		}else{
			GameManager.Instance.Log("Successfully retrieved game data. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			
			HandleGameData(request.text);
		}
	}
	/// <summary>
	/// Tries to login with the backend.
	/// </summary>
	public IEnumerator NET_Login(ObscuredBool reset)
	{
		// Logged before any guard, so it also appears for calls that are turned away below.
		GameManager.Instance.Log("NET_Login Started...");
		
		// Simulation builds clear the guard and stop without a request.
		if(GameManager.Instance.simulationBuild){
			doingLogin = false;
			yield break;
		}
		
        // Without a device id there is no login, because id_dev and id_dev_unique below both come
        // from it.
        if (string.IsNullOrEmpty(GetUniqueIdentifier()))
        {
            GameManager.Instance.Log("Attention: no ID Device is present for this device; login call wont' be executed.");
            yield break;
        }

        // This check comes after the simulation and device-id exits, so those exits never set the
        // flag and never need to clear it.
        if (doingLogin)
        {
            GameManager.Instance.Log("Attention: login call will not be started because there's another login call in execution and waiting to finish.");
            yield break;
        }

        doingLogin = true;

		Hashtable data = new Hashtable();
		
		bool sendEmptyProgress = false;
		
		// If the previous login never reached CompleteLogin, its flag is still 0 and this login
		// must not overwrite local data with the server's. The flag is set to 0 here, and only
		// CompleteLogin or PostTutorialLoginPhase set it back to 1.
		if(ObscuredPrefs.GetInt("user_lastLoginCompleted") == 0){
			overwriteSaveData = false;
		}
		
		ObscuredPrefs.SetInt("user_lastLoginCompleted", 0);
		
		// assemble login data

		if (FacebookManager.Instance.IsLoggedIn()){
			
			// A Facebook session whose id differs from the saved id, while the saved login type is
			// "30". With a saved id, sendEmptyProgress makes the body leave out id_login and carry
			// the starter save (level 1, 0 points, 20 coins). With no saved id, normal progress is
			// sent.
			if((ObscuredString) ObscuredPrefs.GetString("user_fbId") != FacebookManager.Instance.userData.id && ObscuredPrefs.GetString("user_loginType") == "30"){
				if(!string.IsNullOrEmpty(ObscuredPrefs.GetString("user_fbId"))){
					GameManager.Instance.Log("Attempting login to backend without new FB id...");
					sendEmptyProgress = true;
				}else{
					GameManager.Instance.Log("Attempting login to backend without any FB id (possible syncing error)...");
                }
            }else{
				GameManager.Instance.Log("Attempting login to backend with full FB data...");
            }

			// In all three branches above, the Facebook fields come from the live session, not
			// from the saved id.
			data.Add("id_fb", (string) FacebookManager.Instance.userData.id);
			data.Add("fb_access_token", (string) FacebookManager.Instance.userData.accessToken);
			data.Add("fb_first_name", (string) FacebookManager.Instance.userData.firstName);
			data.Add("fb_last_name", (string) FacebookManager.Instance.userData.lastName);
			data.Add("fb_gender", (string) FacebookManager.Instance.userData.gender);
			data.Add("fb_locale", (string) FacebookManager.Instance.userData.locale);
			data.Add("fb_email", (string) FacebookManager.Instance.userData.email);
			data.Add("fb_birthday", (string) FacebookManager.Instance.userData.birthday);
			
			string location = string.Empty;

            // Location comes from the Android locale first. When that is empty, GetCountryAlphaTwo
            // guesses a country from the system language.
            location = GameManager.Instance.GetAndroidLocale();

            if (string.IsNullOrEmpty(location))
            {
                location = GetCountryAlphaTwo();
            }

            data.Add("fb_location", location);
        }else if(ObscuredPrefs.GetString("user_loginType") == "30"){
			GameManager.Instance.Log("Attempting login to backend with old FB id...");
			
			data.Add("id_fb", ObscuredPrefs.GetString("user_fbId"));
        }else{
			GameManager.Instance.Log("Attempting login to backend without FB data...");
        }

		
		data.Add("id_game", "4");
        
        // Both device fields carry the same value from GetUniqueIdentifier.
        data.Add("id_dev", GetUniqueIdentifier());
        data.Add("id_dev_unique", GetUniqueIdentifier());

        // id_login is left out on a first login, when nothing is saved yet, and whenever the
        // starter save is sent.
        if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("user_idLogin")) && !sendEmptyProgress){
			data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		}
		
		switch(Application.platform){
			case RuntimePlatform.IPhonePlayer:	data.Add("dev_platform", "ios"); break;
			case RuntimePlatform.Android: 		data.Add("dev_platform", "and"); break;
			default:							data.Add("dev_platform", "pc"); break;
		}
		
		data.Add("dev_timezone", System.TimeZone.CurrentTimeZone.StandardName);
		data.Add("dev_language", Application.systemLanguage.ToString());
		data.Add("dev_model", SystemInfo.deviceModel);
		data.Add("dev_country", GetCountryAlphaTwo());
		
		// Read with plain PlayerPrefs, unlike the ObscuredPrefs keys elsewhere, so it returns
		// whatever was stored under that key through plain PlayerPrefs.
		data.Add("dev_push_token", PlayerPrefs.GetString("pushToken"));
		
		// add user progress data	
		
		if(sendEmptyProgress){
			data.Add("game_level", 1);
			data.Add("game_points", 0);
			data.Add("game_coins", 20);
			data.Add("game_custom", GenerateEmptySaveData());
			
		}else{
			data.Add("game_level", GameManager.Instance.GetPlayerLevel());
			data.Add("game_points", ObscuredPrefs.GetInt("user_exp"));
			data.Add("game_coins", ObscuredPrefs.GetInt("user_cash"));
			
			// Awaited so that HandleCustomSaveData, in load mode, has packed the local prefs into
			// currentCustomSaveData before the next line reads it.
			yield return StartCoroutine(HandleCustomSaveData(null, false));
			
			data.Add("game_custom", (string) currentCustomSaveData);
			
			// Pending coin transactions go along only when the stored list is non-empty.
			// GetTransactions leaves out entries whose id is 0.
			if(!string.IsNullOrEmpty(ObscuredPrefs.GetString("user_transactions"))){
				data.Add("game_coin_transactions", GetTransactions());
			}
		}
			
		// if the player syncs with another device, this field will force an overwrite message 
		//		if he chooses the local save, or he will be logged silently if he chooses the online save
		
		if(!string.IsNullOrEmpty(ObscuredPrefs.GetString("user_syncTimestamp")))
		{
			// This is the progress timestamp that HandleLogin saved from the previous login
			// response.
			data.Add("game_sync_timestamp", ObscuredPrefs.GetString("user_syncTimestamp"));
		}
			
		// add user tournament data
		
		if(!sendEmptyProgress){
			// Tournament fields are skipped along with real progress when the starter save is
			// sent.
			int playerTourClass = GameManager.Instance.GetTournamentClass();
			
			GameManager.Instance.Log("This player will join tournament class " + playerTourClass + ".");
			
			int playerLastTimestampDay = ObscuredPrefs.GetInt("tour_dayScoreTimestamp");
			int playerLastTimestampWeek = ObscuredPrefs.GetInt("tour_weekScoreTimestamp");
			
			// "N0" adds group separators for large numbers in cultures that use them, such as 1234
			// to "1,234"; small classes such as 3 become "3".
			data.Add("tournament_class", playerTourClass.ToString("N0"));
			
			// A day score is sent only when a day timestamp was saved, which means a value above
			// 0.
			if(playerLastTimestampDay > 0 ){
				data.Add("day_score", ObscuredPrefs.GetFloat("tour_dayScore"));
				data.Add("day_score_timestamp", playerLastTimestampDay);
			}
			
			if(playerLastTimestampWeek > 0 ){
				// tour_weekData is a JSON object of track entries, each holding a track number and
				// a time stored as text.
				Hashtable weekData = (Hashtable) JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));

				// Emits week_score_1 to week_score_3 in that order by searching for the track with
				// each number. A number missing from the data gets no field. Times are parsed from
				// text and rounded to 3 decimals, for example "41.23456" becomes 41.235.
				for(int i = 1; i <= 3; i++){
					foreach(Hashtable track in weekData.Values){
						if((int) (double) track["number"] == i){
							data.Add("week_score_" + i, (float) System.Math.Round((double) float.Parse((string) track["time"]), 3));
							break;
						}
					}
				}
				
				data.Add("week_score_timestamp", playerLastTimestampWeek);
			}
		}
				
		// handle request: should every module be queried, or only some of them?

		Hashtable requestList = new Hashtable();
		// "all" asks for every module in the login response. With reset, the reset and force flags
		// are added; OverwriteSave calls this with reset to push local data.
		requestList.Add("all", true);
		
        if (reset)
        {
            requestList.Add("reset", true);
            requestList.Add("force", true);
		}
		
		data.Add("request", requestList);
		
		// assemble the whole json
		
		string json = JSON.JsonEncode(data);
		
		// now prepare the request
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		// Signing happens after the whole body is encoded, since the hash covers the exact JSON
		// text.
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.url + "login", new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);

		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Login timeout.");
			doingLogin = false;
			yield break;
		}
		
		// Unlike most calls here, an empty error string also counts as success.
		if (!string.IsNullOrEmpty(request.error)){
			GameManager.Instance.Log("Problem logging in with backend. Error:\n" + request.error);
			
			doingLogin = false;
		}else{
			// the access token is masked before logging the sent data
			Hashtable logData = (Hashtable) data.Clone();
			
			// Hashtable.Clone is shallow, but only the clone's top-level token value is replaced,
			// so the sent body is untouched and the log shows "***" instead of the token.
			if(logData.ContainsKey("fb_access_token")){
				logData["fb_access_token"] = "***";
			}
			
			GameManager.Instance.Log("Successfully logged in with backend. [Click to view JSONs]\n\nSENT JSON:\n" + JSON.JsonEncode(logData) + "\n\nRECEIVED JSON:\n" + request.text);

			HandleLogin(request.text);
		}
	}
    /// <summary>
	/// Refreshes list of challenged - makes use of a synchronized game and login timestamp 
	/// so both odds and evens of current game for server and device are recalculated accordingly.
	/// </summary>
	/// <returns>void.</returns>
	public IEnumerator NET_RefreshChallenges(){
		
		// A saved user_lastChallengeId means a challenge race was left unfinished. It is declined
		// first, and HandleDeleteFromRace clears the id only when that succeeds, so a failed
		// decline is retried on the next refresh.
		string prevChallengeId = ObscuredPrefs.GetString("user_lastChallengeId");
		
		if(!string.IsNullOrEmpty(prevChallengeId)){
			
			GameManager.Instance.Log("User did non finish challenge id " + prevChallengeId + "; retiring from that challenge...");
			
			// Yielding the IEnumerator directly makes Unity run it as a nested coroutine and wait
			// for it to finish.
			yield return NET_DeclineChallengeFromRace(prevChallengeId);
		}
		
		// Wait until each offline update (if any) finishes
		yield return StartCoroutine(NET_UpdateOfflineChallenges());
		
		// Actual refresh of challenge list
		
		GameManager.Instance.Log("Requesting challenge list...");
		
		Hashtable data = new Hashtable();
		
		data.Add("id_game", "4");
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		// The same challenge endpoint handles listing, search, update, close and decline. Only the
		// body differs: cmd, round, hide or decline.
		WWW request = new WWW(this.challengeUrl, new UTF8Encoding().GetBytes(json), headers);

		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 

		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Challenge refresh timeout.");
			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Error when requesting challenges list. Error:\n" + request.error);
		}else{
			GameManager.Instance.Log("Received challenge list. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			// The list is processed only after a transport success; errors inside the response are
			// handled by HandleRefreshChallenges.
			HandleRefreshChallenges (request.text);
		}
	}
	/// <summary>
	/// Starts a new challenge.
	/// </summary>
	public IEnumerator NET_NewChallenge(ObscuredInt type)
	{
		GameManager.Instance.Log("Starting challenge matchmaking...");
		// The waiting popup stays open until OpenDetailScreen fades it out or an error path
		// replaces its text.
		GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_chal_startingnew"),false);
		
		Hashtable data = new Hashtable();
		
		data.Add("id_game", "4");
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		// type is the bet tier. HandleChallenge turns it into a coin bet through GetChallengeValue
		// and deducts the bet only after the server answers.
		data.Add("type", (int) type);
		data.Add("level", GameManager.Instance.GetPlayerLevel());
		data.Add("cmd", "search");
		
		Hashtable custom = new Hashtable();
		
		// car_id packs car and paint as "car,paint", such as "100,101". GetChallengeFromHashtable
		// splits it back when the challenge is read.
		custom.Add("car_id", ObscuredPrefs.GetString("user_selectedCar") + "," + ObscuredPrefs.GetString("user_selectedPaint"));
		
		data.Add("custom", custom);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.challengeUrl, new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("New challenge request timeout.");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_chalerror_1p"), "Server timeout"), true);

			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Unable to start a new challenge. Error:\n" + request.error);
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_chalerror_1p"), request.error), true);
		}else{
			GameManager.Instance.Log("Successfully sent a matchmaking request. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			// isMatchmaking true makes HandleChallenge deduct the bet and open the detail screen.
			HandleChallenge(request.text, true, type, string.Empty);
		}
	}
	/// <summary>
	/// Starts a new direct challenge.
	/// </summary>
	public IEnumerator NET_DirectChallenge(ObscuredString opponentID, ObscuredInt type, ObscuredString systemLogin, ObscuredInt systemLevel)
	{
		GameManager.Instance.Log("Starting direct challenge...");
		
		Hashtable data = new Hashtable();
		
		data.Add("id_game", "4");
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		data.Add("id_opponent", (string) opponentID);
		// id_login_system is always sent for direct challenges, even when empty.
		data.Add("id_login_system", (string) systemLogin);
		
		// system_level is added only when positive; 0 or below leaves the field out.
		if((int) systemLevel > 0){
			data.Add("system_level", (int) systemLevel);
		}
		
		data.Add("type", ((int) type));
		
		Hashtable custom = new Hashtable();
		
		custom.Add("car_id", ObscuredPrefs.GetString("user_selectedCar") + "," + ObscuredPrefs.GetString("user_selectedPaint"));
		
		data.Add("custom", custom);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.challengeUrl, new UTF8Encoding().GetBytes(json), headers);

		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Direct challenge request timeout.");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_chalerror_1p"), "Server timeout"), true);

			yield break;
		}

		if (request.error != null){
			GameManager.Instance.Log("Unable to start a direct challenge. Error:\n" + request.error);
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_chalerror_1p"), request.error), true);
		}else{
			GameManager.Instance.Log("Successfully sent a direct challenge request. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			
			// isMatchmaking false means no bet is deducted and the view on screen decides what
			// happens next.
			HandleChallenge(request.text, false, type, opponentID);
		}
	}
	/// <summary>
	/// Updates the challenge after a race.
	/// </summary>
	public IEnumerator NET_UpdateChallenge(ObscuredFloat playerTime, ObscuredString playerGhost, ObscuredString json)
	{
		// currentLocalChallenge is read here even when a cached request is replayed, so it must
		// not be null at that point.
		GameManager.Instance.Log("Updating challenge " + (string) GameManager.Instance.currentLocalChallenge.idChallenge + "...");
		
		// An empty json means a fresh update built from the current race. Otherwise json is a
		// cached request replayed by NET_UpdateOfflineChallenges, and playerTime and playerGhost
		// are ignored.
		if(string.IsNullOrEmpty(json)){
			// if this is a first try, the request is not in cache, so we build a normal one
			
			Hashtable data = new Hashtable();
			
			data.Add("id_game", "4");
			data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
			data.Add("id_challenge", GameManager.Instance.currentLocalChallenge.idChallenge.ToString());
			data.Add("round", GameManager.Instance.currentLocalChallenge.currentRound.ToString());
			
			Hashtable custom = new Hashtable();
			
			custom.Add("track_id", GameManager.Instance.selectedTrack.trackID.ToString());
			// The float goes through decimal rounding to 3 places, for example 52.34567 becomes
			// 52.346.
			custom.Add("time", (float) System.Math.Round((decimal) (float) playerTime, 3));
			custom.Add("ghost_data", (string) playerGhost);
			// Only the car id is sent here, without the paint that the search and direct payloads
			// include.
			custom.Add("car_id", ObscuredPrefs.GetString("user_selectedCar"));
			
			data.Add("custom", custom);
			
			json = JSON.JsonEncode(data);
			
			// if this update comes from cache, then use the json request AS IS
			
		}

		Dictionary<string, string> headers = new Dictionary<string, string>();

        headers.Add("Content-Type", "application/json; charset=utf-8");
        headers.Add("Content-Encoding", "gzip");

        string timestamp = TimeManager.Instance.GetTimestamp().ToString();

        // A replayed body gets a fresh timestamp and authToken on each send, because only the body
        // text is cached.
        headers.Add("authToken", GetSHA1String(json + psk + timestamp));
        headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.challengeUrl, new UTF8Encoding().GetBytes(json), headers);

        this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
        pendingRequests.Add(request);
		
		yield return request; 

		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Challenge update timeout. This request will be saved offline.");
			
			// Failed updates queue up in user_updateRequests joined by "|".
			// NET_UpdateOfflineChallenges splits on that character, so the body must not contain
			// "|" if it is to come back whole.
			if(string.IsNullOrEmpty(ObscuredPrefs.GetString("user_updateRequests"))){
				ObscuredPrefs.SetString("user_updateRequests", json);
			}else{
				ObscuredPrefs.SetString("user_updateRequests", ObscuredPrefs.GetString("user_updateRequests") + "|" + json);
			}

			yield break;
		}
		
		if (request.error != null){

			GameManager.Instance.Log("Error when updating the challenge. This request will be saved offline. Error:\n" + request.error);
			
			if(string.IsNullOrEmpty(ObscuredPrefs.GetString("user_updateRequests"))){
				ObscuredPrefs.SetString("user_updateRequests", json);
			}else{
				ObscuredPrefs.SetString("user_updateRequests", ObscuredPrefs.GetString("user_updateRequests") + "|" + json);
			}
			
			yield break;
		}
		
		GameManager.Instance.Log("Successfully updated the challenge. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
		// Success starts a list refresh, and that refresh first replays any queued updates.
		StartCoroutine(NET_RefreshChallenges());
	}
    /// <summary>
    /// Coroutine, ends when no pending update is left.
    /// </summary>
    /// <returns></returns>
	public IEnumerator NET_UpdateOfflineChallenges(){
		
		// Any queued update bodies are stored as one "|"-joined string.
		string offlineChallengesString = ObscuredPrefs.GetString("user_updateRequests");
        
        // The yielded true only ends this step; no caller here reads it.
        if(string.IsNullOrEmpty(offlineChallengesString)){
            yield return true;
        }else{
			string[] offlineChallenges = offlineChallengesString.Split('|');
			
			GameManager.Instance.Log("Attempting to send " + offlineChallenges.Length + " offline challenge updates.");
			
			// The queue is emptied before replaying. Any replay that fails again re-appends itself
			// through NET_UpdateChallenge, so a failed body is not dropped and is not sent twice
			// in this pass.
			ObscuredPrefs.SetString("user_updateRequests", string.Empty);
			
			foreach(string json in offlineChallenges){
				// Sequential: each replay's request completes or fails before the next starts, and
				// each successful one starts its own list refresh.
				yield return StartCoroutine(BackendManager.Instance.NET_UpdateChallenge(0f, string.Empty, json));
			}
			
	        yield return true;
		}
	}
	/// <summary>
	/// Closes the challenge.
	/// </summary>
	public IEnumerator NET_CloseChallenge(ObscuredString challengeID, ENTRYChallenge challenge, bool openPopup)
	{
		GameManager.Instance.Log("Closing challenge " + (string) challengeID + "...");
		
		// The popup is optional because some callers close challenges without showing a wait
		// screen.
		if(openPopup){
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);
		}

		Hashtable data = new Hashtable();
		
		data.Add("id_game", "4");
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		data.Add("id_challenge", (string) challengeID);
		// hide marks this request as a close, where NET_DeclineChallenge sends decline instead.
		data.Add("hide", true);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.challengeUrl, new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Close challenge timeout.");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_closeerror_1p"), "Server timeout"), true);
			// CancelDeletion resets the entry so the player can try again. HTTP errors do the
			// same.
			challenge.CancelDeletion();
			
			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Error when requesting to close the challenge. Error:\n" + request.error);
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_closeerror_1p"),request.error), true);
			challenge.CancelDeletion();
		}else{
			GameManager.Instance.Log("Successfully sent a request to close the challenge. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			// A close always passes refund 0 and close true, so it never returns coins and always
			// removes the entry.
			HandleDelete(request.text, challenge, 0, true);
		}
	}
	/// <summary>
	/// Cancel a direct challenge.
	/// </summary>
	public IEnumerator NET_DeclineChallenge(ObscuredString challengeID, ENTRYChallenge challenge, ObscuredInt refund, ObscuredBool close)
	{
		GameManager.Instance.Log("Canceling challenge " + (string) challengeID + "...");
		GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"),false);

		Hashtable data = new Hashtable();
		
		data.Add("id_game", "4");
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		data.Add("id_challenge", (string) challengeID);
		data.Add("decline", true);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.challengeUrl, new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Direct challenge request timeout.");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_retireerror_1p"), "Server timeout"), true);
			challenge.CancelDeletion();

			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Error when requesting to cancel the challenge. Error:\n" + request.error);
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_retireerror_1p"), request.error), true);
			challenge.CancelDeletion();
		}else{
			GameManager.Instance.Log("Successfully sent a request to cancel the challenge. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			// refund and close come from the caller, so a decline may return coins, and may either
			// remove the entry or keep it.
			HandleDelete(request.text, challenge, refund, close);
		}
	}
	/// <summary>
	/// Triggered when the user retires in a race.
	/// </summary>
	public IEnumerator NET_DeclineChallengeFromRace(ObscuredString challengeID)
	{
		// Any open popup is faded first, since this runs from inside a race.
		GameManager.Instance.guiElements.customPopup.FadeOut();
		
		GameManager.Instance.Log("Canceling challenge " + (string) challengeID + " while racing...");
		
		Hashtable data = new Hashtable();
		
		data.Add("id_game", "4");
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		data.Add("id_challenge", (string) challengeID);
		data.Add("decline", true);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.challengeUrl, new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request;

		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Direct challenge request timeout.");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_retireerror_1p"), "Server timeout"), true);

			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Error when requesting to cancel the challenge while racing. Error:\n" + request.error);
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_retireerror_1p"), request.error), true);
			
			// Unlike the menu decline there is no entry to roll back. user_lastChallengeId stays
			// set, so the next NET_RefreshChallenges retries the decline.
			yield return true;
		}else{
			GameManager.Instance.Log("Successfully sent a request to cancel the challenge while racing. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			HandleDeleteFromRace(request.text, challengeID);
			yield return true;
		}
		yield return true;
	}
	/// <summary>
	/// Gets the tournament results. Either current or previous.
	/// </summary>
	public IEnumerator NET_GetTournamentResults(ObscuredBool currentTorunament)
	{
		// CancelInvoke stops only an Invoke scheduled under this method name; coroutines already
		// running are not affected.
		CancelInvoke("NET_GetTournamentResults");
		
		if(currentTorunament){
			GameManager.Instance.Log("------------- Retrieving current tournament reults...");
		}else{
			GameManager.Instance.Log("------------- Retrieving previous tournament reults...");
		}
		
		Hashtable data = new Hashtable();
		
		data.Add("id_game", 4);
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		
		ArrayList requests = new ArrayList();
		
		requests.Add("all");
		
		// request here is a JSON array ["all"], whereas login and leaderboard send an object
		// {"all": ...}.
		data.Add("request", requests);
		
		if(currentTorunament){
			// current: 1 asks for the running tournament. Without it the previous one is
			// requested, as the log messages show.
			data.Add("current", 1);
		}
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.tournamentUrl, new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Tournament update timeout.");
			yield break;
		}

		if (request.error != null){
			GameManager.Instance.Log("Unable to get tournament results. Error:\n" + request.error);
		}else{
			if(currentTorunament){
				GameManager.Instance.Log("Successfully received current tournament results. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			}else{
				GameManager.Instance.Log("Successfully received previous tournament results. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			}
			
			HandleTournamentResults(request.text, currentTorunament);
		}
	}
	/// <summary>
	/// Gets a specific leaderboard.
	/// </summary>
	public IEnumerator NET_GetLeaderboard(ObscuredString trackID, ObscuredFloat referenceTime, LeaderboardType type)
	{	
		Hashtable data = new Hashtable();
		
		data.Add("id_game", 4);

		// id_login is optional, so leaderboards can load before any login.
		string user_idLogin = ObscuredPrefs.GetString("user_idLogin");
		if (!string.IsNullOrEmpty (user_idLogin)) {
			data.Add ("id_login", user_idLogin);
		}
		
		// trackID must be numeric text; int.Parse throws on anything else before any request
		// starts.
		data.Add("id_leaderboard", int.Parse(trackID));
		
		switch(type){
			case LeaderboardType.AllTimeTopTen:
				GameManager.Instance.Log("Retrieving leaderboard (first ten players) for track id " + trackID.ToString() + "...");
				
				// Top-ten queries page from offset 0 with size 10. The around-player kinds send a
				// reference score with size 10 instead of an offset.
				data.Add("offset", 0);
				data.Add("size", 10);
				
				break;
			case LeaderboardType.AroundPlayer:
				GameManager.Instance.Log("Retrieving leaderboard (scores around player) for track id " + trackID.ToString() + "...");

				// AwayFromZero differs from the default rounding only at exact midpoints. For
				// example, 1.0005 becomes 1.001 here, where NET_SendScore's rounding would give
				// 1.000.
				data.Add("score", (double) System.Math.Round((decimal) (float) referenceTime, 3, MidpointRounding.AwayFromZero));
				data.Add("size", 10);
				break;
			case LeaderboardType.WeekTopTen:
				GameManager.Instance.Log("Retrieving leaderboard (week best) for track id " + trackID.ToString() + "...");
				
				data.Add("period", "week");
				data.Add("offset", 0);
				data.Add("size", 10);
				
				break;
			case LeaderboardType.WeekAroundPlayer:
				
				GameManager.Instance.Log("Retrieving leaderboard (week around player) for track id " + trackID.ToString() + "...");
				
				data.Add("period", "week");
				
				data.Add("score",  (double) System.Math.Round((decimal) (float) referenceTime, 3, MidpointRounding.AwayFromZero));
				data.Add("size", 10);
				
				break;
			}
			
		Hashtable requestType = new Hashtable();
		
		requestType.Add("all", 1);
		
		data.Add("request", requestType);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.leaderboardUrl, new UTF8Encoding().GetBytes(json), headers);
		
		// Leaderboards get four times the usual wait, 28 s at the default 7.
		this.StartCoroutine(NET_Timeout(request, (float) ((int) timeoutLength * 4)));
		pendingRequests.Add(request);

		yield return request; 
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Leaderboard update timeout.");
			
			GameManager.Instance.guiElements.singleRaceView.CantLoadLeaderboard();
			
			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Unable to get leaderboard for track id " + (string) trackID + ". Error:\n" + request.error);
			GameManager.Instance.guiElements.singleRaceView.CantLoadLeaderboard();
		}else{
			switch(type){
				case LeaderboardType.AllTimeTopTen:
					GameManager.Instance.Log("Successfully retrieved leaderboard (first ten players) for track id " + (string) trackID + ". [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
					break;
				case LeaderboardType.AroundPlayer:
					GameManager.Instance.Log("Successfully retrieved leaderboard (scores around player) for track id " + (string) trackID + ". [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
					break;
				case LeaderboardType.WeekTopTen:
					GameManager.Instance.Log("Successfully retrieved leaderboard (week best) for track id " + (string) trackID + ". [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
					break;
				case LeaderboardType.WeekAroundPlayer:
					GameManager.Instance.Log("Successfully retrieved leaderboard (week around player) for track id " + (string) trackID + ". [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
					break;
			}
			
			// type is passed on so the response lands in the matching list.
			HandleLeaderboard(request.text, type);
		}
	}
	/// <summary>
	/// Sends the score to the backend.
	/// </summary>
	public IEnumerator NET_SendScore(ObscuredString trackID, ObscuredFloat time, ObscuredString ghost)
	{
		GameManager.Instance.Log("Sending score for track id " + trackID.ToString() + "...");
		
		Hashtable data = new Hashtable();
		
		data.Add("id_game", 4);

		string user_idLogin = ObscuredPrefs.GetString("user_idLogin");
		if (!string.IsNullOrEmpty (user_idLogin)) {
			data.Add ("id_login", user_idLogin);
		}

		// The same numeric-text rule as in NET_GetLeaderboard applies to trackID.
		data.Add("id_leaderboard", int.Parse(trackID));
		// Default decimal rounding to 3 places is used here, not the AwayFromZero used when
		// reading leaderboards.
		data.Add("score", (double) System.Math.Round((decimal) (float) time, 3));
		GameManager.Instance.Log("-------Score sended"+time);
		// The body carries its own timestamp as well as the header one; the two are read by
		// separate calls.
		data.Add("timestamp", TimeManager.Instance.GetTimestamp());
		
		Hashtable custom = new Hashtable();
		
		custom.Add("ghost", (string) ghost);
		
		// custom is encoded to a JSON string and nested inside the body, so the ghost ends up
		// encoded twice.
		data.Add("custom", JSON.JsonEncode(custom));
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.leaderboardUrl, new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Send leaderboard score timeout.");

			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Unable to send score for track id " + (string) trackID + ". Error:\n" + request.error);
		}else{
			GameManager.Instance.Log("Successfully sent score for track id " + (string) trackID + ". [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);

			// trackID is passed on so HandleSendScore can clear that track's pending flag.
			HandleSendScore(request.text, trackID);
		}
	}
	/// <summary>
	/// Gets the friend list.
	/// </summary>
	public IEnumerator NET_GetFriends()
	{
		if(GameManager.Instance.simulationBuild){
			yield break;
		}
		
		GameManager.Instance.Log("Downloading friend list...");
		
		Hashtable data = new Hashtable();
		
		data.Add("id_game", 4);
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		
		Hashtable requestList = new Hashtable();
		
		// This request object has "base" only, not the "all" used by login.
		requestList.Add("base", true);
		
		data.Add("request", requestList);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		// The friends endpoint also serves NET_UpdateFriendship; only the body's cmd differs.
		WWW request = new WWW(this.url + "friends", new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Friend list timeout.");
			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Unable to download friend list. Error:\n" + request.error);
		}else{
			GameManager.Instance.Log("Successfully downloaded friend list. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			HandleFriendList(request.text);
		}
	}
	/// <summary>
	/// Updates a friendship status.
	/// </summary>
	public IEnumerator NET_UpdateFriendship(ObscuredString userId, ObscuredString friendshipCommand, UnityAction successAction, UnityAction failAction)
	{
		GameManager.Instance.Log("Updating friend request...");
		
		// Only "request", "accept", "decline" and "delete" pass this check. Anything else calls
		// failAction with no network call.
		if(friendshipCommand != (ObscuredString) "request" && friendshipCommand != (ObscuredString) "accept" && friendshipCommand != (ObscuredString) "decline" && friendshipCommand != (ObscuredString) "delete"){
			GameManager.Instance.Log("Unrecognized command when updating friendship status. Request will not start. Command: '" + (string) friendshipCommand + "'.");
			
			// Null callbacks are allowed; each one is checked before it is called.
			if(failAction != null){
				failAction();
			}
			yield break;
		}
		
		Hashtable data = new Hashtable();
		
		data.Add("id_game", 4);
		data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
		data.Add("id_friend", (string) userId);
		data.Add("cmd", (string) friendshipCommand);
		
		string json = JSON.JsonEncode(data);
		
		Dictionary<string, string> headers = new Dictionary<string, string>();
		
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");
		
		string timestamp = TimeManager.Instance.GetTimestamp().ToString();
		
		headers.Add("authToken", GetSHA1String(json + psk + timestamp));
		headers.Add("timestamp", timestamp);
		
		WWW request = new WWW(this.url + "friends", new UTF8Encoding().GetBytes(json), headers);
		
		this.StartCoroutine(NET_Timeout(request, (float) timeoutLength ));
		pendingRequests.Add(request);
		
		yield return request; 
		
		try{
			string r = request.error;
		}catch{
			GameManager.Instance.Log("Update friendship timeout.");
			
			if(failAction != null){
				failAction();
			}
			
			yield break;
		}
		
		if (request.error != null){
			GameManager.Instance.Log("Unable to update friendship. Error:\n" + request.error);
			
			if(failAction != null){
				failAction();
			}
		}else{
			GameManager.Instance.Log("Successfully updated friendship. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text);
			HandleFriendshipUpdate(request.text, successAction, failAction);
		}
	}

	//**************************************************************************
	//  COROUTINES
	//**************************************************************************
	
	public IEnumerator NET_Timeout(WWW request, ObscuredFloat time)
	{
		// WaitForSecondsRealtime ignores Time.timeScale, so pausing the game does not extend the
		// timeout.
		yield return new WaitForSecondsRealtime(time);
		
		// Only an unfinished request is disposed, so a finished one keeps its data for the
		// coroutine that owns it. Any exception from Dispose is ignored.
		try{
			if(!request.isDone){
				request.Dispose();
			}
		}catch{
			
		}
		// The request is removed only after the full wait, even when it finished early.
		// pendingRequests can therefore hold completed requests for up to timeoutLength seconds.
		pendingRequests.Remove(request);
	}
	/// <summary>
	/// Call every other methods that usually appear in the main menu login
	/// </summary>
	public IEnumerator PostTutorialLoginPhase(){
		
		// Set before the login so CompleteLogin also starts the tournament and challenge
		// refreshes.
		refreshOnlineModes = true;
		
		// Marks the last login as complete and turns overwrite on, so this login takes the
		// server's progress when CompleteLogin runs.
		ObscuredPrefs.SetInt("user_lastLoginCompleted", 1);
		overwriteSaveData = true;
		
		// Awaited, so the repeating ContinuousLogin below is scheduled only after this first login
		// attempt ends.
		yield return StartCoroutine(Instance.NET_Login(false));
		
		// this invocation will repeat the login request to notify any external sync
		InvokeRepeating("ContinuousLogin", 120f, 120f);
	}
	//**************************************************************************
	//  METHODS
	//**************************************************************************
	
	public void DisposeAllRequests(){
		// Disposes every tracked request, finished or not. Coroutines still waiting on one then go
		// down their timeout branch.
		foreach(WWW request in pendingRequests){
			request.Dispose();
		}
		
		pendingRequests.Clear();
	}
	
	/// <summary>
	/// Gets an empty save data for the player.
	/// </summary>
	private string GenerateEmptySaveData()
	{
		// Starter save sent when a login has to go without real progress. It is encoded and
		// compressed the same way HandleCustomSaveData packs real data.
		Hashtable processedCustomData = new Hashtable();
		
		processedCustomData.Add("user_coins", 2300);
		processedCustomData.Add("user_stars", 0);
		
		processedCustomData.Add("user_fuelHalfTime", 0);
		processedCustomData.Add("user_fuelFreePlay", 0);
		
		processedCustomData.Add("user_energy", 5);
		
		processedCustomData.Add("user_exp", 0);
		processedCustomData.Add("user_help", 0);
		processedCustomData.Add("user_fuel", 10);
		processedCustomData.Add("user_fuelPacks", 0);
		
		processedCustomData.Add("user_transactions", string.Empty);
		
		// Ten recent race results, each 0.5.
		processedCustomData.Add("user_lastRaces", "0.5,0.5,0.5,0.5,0.5,0.5,0.5,0.5,0.5,0.5");
		
		processedCustomData.Add("user_wonRaces", 0);
		processedCustomData.Add("user_wonChallenges", 0);
		processedCustomData.Add("user_wonTournaments", 0);

		processedCustomData.Add("user_kms", 0);

		processedCustomData.Add("user_selectedCar", "100");
		processedCustomData.Add("user_selectedPaint", "101");
		
		// Side effect: besides building the string, this adds the starter car and paint to the
		// garage view.
		GameManager.Instance.guiElements.carsView.AddCar("100", "101");
		
		processedCustomData.Add("user_gotFbPrize", 0);
		
		processedCustomData.Add("user_updateRequests", string.Empty);
		
		processedCustomData.Add("user_lastChallengeId", string.Empty);
		
		processedCustomData.Add("tour_lastWeekID", 0);
		processedCustomData.Add("tour_lastDayID", 0);
		processedCustomData.Add("tour_dayScore", 0f);
		processedCustomData.Add("tour_dayScoreTimestamp", 0f);
		processedCustomData.Add("tour_weekScore", 0f);
		processedCustomData.Add("tour_weekScoreTimestamp", 0);
		
		processedCustomData.Add("slot_playDays", string.Empty);
		processedCustomData.Add("slot_spins", 0);
		processedCustomData.Add("slot_coinsToday", 0);
		
		processedCustomData.Add("settings_language", ObscuredPrefs.GetString("settings_language"));
		
		processedCustomData.Add("tutorial_firstTime", 0);
		processedCustomData.Add("tutorial_single", 0);
		processedCustomData.Add("tutorial_challenge", 0);
		processedCustomData.Add("tutorial_user", 0);
		processedCustomData.Add("tutorial_shop", 0);
		processedCustomData.Add("tutorial_garage", 0);
		
		return GameManager.Instance.CompressString(JSON.JsonEncode(processedCustomData));
	}
	/// <summary>
	/// Handles saving or retrieving a ObscuredPrefs string.
	/// </summary>
	private void HandleString(Hashtable data, ObscuredString id, ObscuredBool save){
		// save true copies the table's value into prefs; save false adds the pref value to the
		// table. Exceptions, such as a key already in the table, are swallowed so one bad field
		// never stops a batch.
		if(save){
			try{
				ObscuredPrefs.SetString(id.ToString(), (string) data[id.ToString()]);
			}catch{
				
			}
		}else{
			try{
				data.Add(id.ToString(), ObscuredPrefs.GetString(id.ToString()));
			}catch{
				
			}
		}
	}
	/// <summary>
	/// Handles saving or retrieving a ObscuredPrefs float.
	/// </summary>
	private void HandleFloat(Hashtable data, ObscuredString id, ObscuredBool save){
		if(save){
			try{
				// The JSON decoder gives numbers as double, hence double then float. A value of
				// another type throws and is skipped.
				ObscuredPrefs.SetFloat(id.ToString(), (float) (double) data[id.ToString()]);
			}catch{
				
			}
		}else{
			try{
				data.Add(id.ToString(), ObscuredPrefs.GetFloat(id.ToString()));
			}catch{
				
			}
		}
	}
	/// <summary>
	/// Handles saving or retrieving a ObscuredPrefs integer.
	/// </summary>
	private void HandleInt(Hashtable data, ObscuredString id, ObscuredBool save){
		if(save){
			try{
				// (int)(double) truncates toward zero, for example 3.9 becomes 3.
				ObscuredPrefs.SetInt(id.ToString(), (int) (double) data[id.ToString()]);
			}catch{
				
			}
		}else{
			try{
				data.Add(id.ToString(), ObscuredPrefs.GetInt(id.ToString()));
			}catch{
				
			}
		}
	}
	/// <summary>
	/// Handles saving or retrieving a tutorial integer. The difference with HandleInt is
	/// that 0 is not saved, but rather dropped, reducing the size of the save file
	/// </summary>
	private void HandleTutorial(Hashtable data, ObscuredString id, bool save){
		if(save){
			try{
				// Zeros are never written, so a server copy cannot reset a finished tutorial to 0.
				// When loading, the value is still added, zero included.
				if((int) (double) data[id.ToString()] != 0){
					ObscuredPrefs.SetInt(id.ToString(), (int) (double) data[id.ToString()]);
				}
			}catch{
				
			}
		}else{
			try{
				data.Add(id.ToString(), ObscuredPrefs.GetInt(id.ToString()));
			}catch{
				
			}
		}
	}

	/// <summary>
	/// Converts a Challenge hashtable into a strongly-typed and known list of parameters
	/// </summary>
	private Challenge GetChallengeFromHashtable(Hashtable challenge){
		Challenge newChallenge = new Challenge();
		
		// custom arrives as URL-escaped JSON text. It holds obstacle and the rounds list read
		// below.
		Hashtable challengeCustom = (Hashtable) JSON.JsonDecode(WWW.UnEscapeURL((string) challenge["custom"]));

		newChallenge.id = (ObscuredString) (string) challenge["id"];
		newChallenge.idPlayer1 = (ObscuredString) (string) challenge["id_login_player_1"];
		newChallenge.idPlayer2 = (ObscuredString) (string) challenge["id_login_player_2"];
		
		// Indexing a Hashtable with a missing key gives null, not an exception, so this try only
		// guards against a value that is not a string.
		try{
			newChallenge.idSystem = (ObscuredString) (string) challenge["id_login_system"];
		}catch{
			// there is no system data on this device
		}
		
		// These numeric fields come as text and are parsed. int.Parse throws on missing or
		// non-numeric text, and the exception leaves this method.
		newChallenge.type = (ObscuredInt) int.Parse((string) challenge["type"]);
		newChallenge.currentRound = (ObscuredInt) int.Parse((string) challenge["current_round"]);
		newChallenge.totalRounds = (ObscuredInt) int.Parse((string) challenge["max_rounds"]);
		newChallenge.challengeStatusCode = (ObscuredInt) int.Parse((string) challenge["status"]);
		newChallenge.clientStatusCode = (ObscuredInt) int.Parse((string) challenge["client_status"]);
		
		newChallenge.expireDate = (ObscuredInt) int.Parse((string) challenge["expires_at"]);
		newChallenge.updateDate = (ObscuredInt) int.Parse((string) challenge["updated_at"]);

		// obstacle inside custom is a JSON number, hence the double cast.
		newChallenge.obstacle = (ObscuredInt) (int) (double) challengeCustom["obstacle"];
		
		newChallenge.rounds = new ArrayList();
		
		// Opponent

		newChallenge.userIsPlayerOne = false;

		// find out if the user is player 1
		if(newChallenge.idPlayer1 == (ObscuredString) ObscuredPrefs.GetString("user_idLogin")){
			// When the saved login id matches player 1 the user is player 1; otherwise the user is
			// taken to be player 2.
			newChallenge.userIsPlayerOne = true;
		} 

		// prepare data structure
		
		ChallengeOpponent newOpponent = new ChallengeOpponent();
		
		// if this parsing goes right, then this is a user with facebook data
		
		try{
			// All opponent parsing sits in this try. If any step throws, the opponent keeps the
			// fields set before that step and the challenge is still returned.
			Hashtable challengeOpponent = (Hashtable) challenge["opponent"];

			// the id can be a system account
			try{
                // An id_login_system that is empty or "0" means a real opponent; any other value
                // marks the opponent as fake.
                string idLoginSystem = (string)challenge["id_login_system"];

                if (string.IsNullOrEmpty(idLoginSystem))
                {
                    newOpponent.fake = false;
                }else if(idLoginSystem == "0"){
					// System ID can be null or 0, meaning that this user is self-generated,
					// even in the case it won the previous challenges with other players
                    newOpponent.fake = false;
                }else{
					newOpponent.fake = true;
                }
			}catch{
				
			}
			
			
			// this is always sent in a challenge
			newOpponent.firstName = (ObscuredString) (string) challengeOpponent["first_name"];
			newOpponent.lastName = (ObscuredString) (string) challengeOpponent["last_name"];
			
			// this may be fake
			newOpponent.idFB = (ObscuredString) (string) challengeOpponent["id_fb"];
			
			try{
				// level may come as a JSON number or as numeric text; the catch handles the text
				// form.
				newOpponent.level = ((ObscuredInt) (int) (double) challengeOpponent["level"]);

            }catch{
				newOpponent.level = ((ObscuredInt) int.Parse((string) challengeOpponent["level"]));
			}
			
			newOpponent.location = ((ObscuredString) (string) challengeOpponent["fb_location"]);
			
            // The opponent is whichever player the user is not.
            if (newChallenge.userIsPlayerOne){
				
				newOpponent.username = (ObscuredString) GameManager.Instance.GetUsername(
					(string) newOpponent.firstName, (string) newOpponent.lastName, (string) newChallenge.idPlayer2
				);
				
				if(newOpponent.fake)
				{
					// Fake opponents get an id from GetOptimizedOpponentId, which moves it by 123
					// when it equals the user's own login id.
					newOpponent.id = (ObscuredString) GetOptimizedOpponentId(newChallenge.idPlayer2);
				}else{
					newOpponent.id = newChallenge.idPlayer2;
                }
			}else{

				newOpponent.username = (ObscuredString) GameManager.Instance.GetUsername(
					(string) newOpponent.firstName, (string) newOpponent.lastName, (string) newChallenge.idPlayer1
				);

				if(newOpponent.fake)
				{
					newOpponent.id = (ObscuredString) GetOptimizedOpponentId(newChallenge.idPlayer1);
				}else{
					newOpponent.id = newChallenge.idPlayer1;
                }
			}
			

            // a real user challenge won't be able to get this opponent, since this fake login
            // is missing on the accounts related to this player
			if(!newOpponent.fake)
			{
				// friend is set only when an id in friendList matches.
				foreach(Friend singleFriend in Instance.friendList)
				{
					if(singleFriend._userId == newOpponent.id)
					{
						newOpponent.friend = true;
						
						break;
					}
				}
				
				// get Car data
				
				string idCar = "100", idPaint = "101"; 
				
				string carData = (string) challengeOpponent["car_id"];
				
				GameManager.Instance.Log("-------Opponent username: " + (string) newOpponent.username);
				GameManager.Instance.Log("-------Try to reading opponent car: " + carData);
				
				// There are three car_id forms. "car,paint", such as "200,203", splits directly. A
				// single id ending in 0 is a car and its paint is id + 1, so "300" gives 300 and
				// 301. Any other single id is a paint, and the car is that id with its last digit
				// set to 0, so "305" gives car "300".
				if(carData.Contains(",")){
					
					idCar = carData.Split(',')[0];
					idPaint = carData.Split(',')[1];
					
					newOpponent.carId = (ObscuredString) idCar;
					newOpponent.paintId = (ObscuredString) idPaint;
					
				}else{
					
					// An empty car_id throws here, and the outer catch then ends the opponent
					// parse.
					if(carData.Substring(carData.Length - 1) == "0"){
						
						idCar = carData;
						idPaint = (int.Parse(idCar) + 1).ToString();
						
					}else{
						
						idPaint = carData;
						idCar = idPaint.Substring(0, idPaint.Length - 1) + "0";
					}
					
					newOpponent.carId = (ObscuredString) idCar;
					newOpponent.paintId = (ObscuredString) idPaint;
				}
			}else{
                
				// own challenge: data was uploaded without a car
				newOpponent.friend = false;
            }
        }catch{
			// these data were found missing
        }
		
		newChallenge.opponent = newOpponent;
		
		// Challenge rounds
		
		ArrayList challengeRounds = (ArrayList) challengeCustom["rounds"];
		
		// rounds must be present in custom, because this loop is outside any try.
		foreach(Hashtable round in challengeRounds){
			
			ChallengeRound newRound = new ChallengeRound();
			
			newRound.track = (ObscuredString) (string) round["id_track"];
			// Round times are JSON numbers, hence double then float.
			newRound.timePlayer1 = (ObscuredFloat) (float) (double) round["time_player_1"];
			newRound.timePlayer2 = (ObscuredFloat) (float) (double) round["time_player_2"];
			newRound.ghostPlayer1 = (ObscuredString) (string) round["ghost_data_player_1"];
			newRound.ghostPlayer2 = (ObscuredString) (string) round["ghost_data_player_2"];
			
			newChallenge.rounds.Add(newRound);
		}
		
		return newChallenge;
	}
	/// <summary>
	/// Gets the user Fake ID
	/// </summary>
	private string GetOptimizedOpponentId(ObscuredString id){
		// Both ids must be numeric text. For example, user 5000 with opponent id 5000 gives
		// "5123", and any other id comes back unchanged.
		int userId = int.Parse(ObscuredPrefs.GetString("user_idLogin"));
		int fakeId = int.Parse((string) id);
		
		if(fakeId  == userId){
			fakeId += 123;
		}
		
		return fakeId.ToString();
	}
	/// <summary>
	/// Converts a challenge converted to known type into a challenge status enum as displayed on a challenge object
	/// </summary>
	private ENTRYChallenge.ChallengeStatus GetStatusFromCode(Challenge challenge){
		
		// Combinations with no case below stay Init, for example status 1 with client status 3.
		ENTRYChallenge.ChallengeStatus status = ENTRYChallenge.ChallengeStatus.Init;
		
		switch((int) challenge.challengeStatusCode){
			
		case -3 : // Challenge change to ongoing (status = 1) but user didn't run it yet
			
			status = ENTRYChallenge.ChallengeStatus.InitTurnPlayer;
			
			break; 
			
		// -2 maps client status 1 to RequestReceived and 2 to RequestWait.
		case -2 :
			
			if((int) challenge.clientStatusCode == 1){
				status = ENTRYChallenge.ChallengeStatus.RequestReceived;
			}else if((int) challenge.clientStatusCode == 2){
				status = ENTRYChallenge.ChallengeStatus.RequestWait;
			}
			
			break; 
			
		case -1 : // internal value: the challenger B exists but opponent A hasn't run
			
			status = ENTRYChallenge.ChallengeStatus.InitTurnOpponent;
			
			break; 
		
		case 1 : // Challenge is ongoing
			
			if((int) challenge.clientStatusCode == 1){
				status = ENTRYChallenge.ChallengeStatus.TurnPlayer;
			}else if( (int) challenge.clientStatusCode == 2){
				status = ENTRYChallenge.ChallengeStatus.TurnOpponent;
			}
			
			break; 
		
		// In cases 2 and 5, client status 3 maps to the player's result and 4 to the opponent's.
		// Case 4 reverses this: 3 maps to RetiredOpponent.
		case 2 : // Challenge was completed by one of the opponents
			
			if((int) challenge.clientStatusCode == 3){
				status = ENTRYChallenge.ChallengeStatus.WonPlayer;
			}else if((int) challenge.clientStatusCode == 4){
				status = ENTRYChallenge.ChallengeStatus.WonOpponent;
			}
			
			break; 
		
		case 3 : // Challenge was refused by opponent
			
			status = ENTRYChallenge.ChallengeStatus.RequestRefused;
			
			break; 
		
		// The mapping is the reverse of case 2: client 3 gives RetiredOpponent and 4 gives
		// RetiredPlayer.
		case 4 : // challenge was erased because one of the opponents maximized the quit timer 
			
			if((int) challenge.clientStatusCode == 3){
				status = ENTRYChallenge.ChallengeStatus.RetiredOpponent;
			}else if((int) challenge.clientStatusCode == 4){
				status = ENTRYChallenge.ChallengeStatus.RetiredPlayer;
			}
			
			break; 
			
		case 5 : // Challenge expired and user won by default
			
			if((int) challenge.clientStatusCode == 3){
				status = ENTRYChallenge.ChallengeStatus.ExpiredWonPlayer;
			}else if((int) challenge.clientStatusCode == 4){
				status = ENTRYChallenge.ChallengeStatus.ExpiredWonOpponent;
			}
			
			break; 
		}
		
		return status;
	}
	/// <summary>
	/// If no internet connection has been established with the backend server, i'll show an
	/// instruction that the clock and date must be checked.
	/// </summary>
	private void NoticeTimestamp(){
		// Shows the clock popup at most once while GameManager.didCheckTimestamp stays true,
		// because the flag is set as the popup opens.
		if(timestampAlert && !GameManager.Instance.didCheckTimestamp){
			timestampAlert = false;
			GameManager.Instance.didCheckTimestamp = true;
			
			GameManager.Instance.guiElements.customPopup.Init( 
				LanguageManager.Instance.GetLocalizedString("pr_label_attention") +
				"\n" + LanguageManager.Instance.GetLocalizedString("pr_label_clocktime"),
				true
			);
		}	
	}
	/// <summary>
	/// Closes popup, closes session, and reads server json response from login CORRECTLY
	/// </summary>
	private void CompleteLogin(ObscuredString json, ObscuredBool closePopup){
		
		// Cleared first, so a later exception in this method cannot leave future logins blocked.
		doingLogin = false;
		
		if(closePopup){
			GameManager.Instance.guiElements.customPopup.FadeOut();
		}
		
		// save and decode data
		Hashtable response = (Hashtable) JSON.JsonDecode(json);
		// No try here: HandleLogin already decoded this same text before calling.
		Hashtable data = (Hashtable) response["data"];
		Hashtable dataLogin = (Hashtable) data["login"];
		Hashtable dataProgress = (Hashtable) data["progress"];
		
		GameManager.Instance.Log("Login completed, now saving user_id: " + (string) data["id_login"]);
		
		// save login ID
		ObscuredPrefs.SetString("user_idLogin", (string) data["id_login"]);
		
		// overwrite local save data if user chose to use the backend save
		if(overwriteSaveData){
			// Server coins go to user_cash and points to user_exp, the same keys NET_Login sends
			// as game_coins and game_points.
			GameManager.Instance.Log("Saving progress data from server...");
			
			// save core progress data
			ObscuredPrefs.SetInt("user_cash", int.Parse((string) dataProgress["coins"]));
			ObscuredPrefs.SetInt("user_exp", int.Parse((string) dataProgress["points"]));
			
			try{
				// custom is compressed, then URL-escaped JSON: it is decompressed, unescaped and
				// decoded in that order. HandleCustomSaveData never waits, so it runs to its end
				// inside this StartCoroutine call.
				Hashtable customData = (Hashtable) JSON.JsonDecode(WWW.UnEscapeURL(GameManager.Instance.DecompressString((string) dataProgress["custom"])));
				StartCoroutine(HandleCustomSaveData(customData, true));
			}catch{
				GameManager.Instance.Log("Main progress data has been updated, but there was an error reading 'custom' field.");
			}
			
			// One overwrite per time the flag is set.
			overwriteSaveData = false;
		}
		
		// handle facebook data
		
		string loginType = (string) dataLogin["type"];
		
        // "30" is the Facebook login type throughout this class; NET_Login and GetPlayerFlag test
        // the same value.
        if (loginType == "30")
        {
			GameManager.Instance.Log("---------------Login type: Facebook");

            FacebookManager.Instance.SaveFBUserData(dataLogin);

			 // One-time social bonus. It is paid only when the saved type is not yet "30" and the
			 // prize flag is 0. It adds socialLoginCoinPrize to user_coins and to the coin log,
			 // then sets the flag.
			 if(ObscuredPrefs.GetString("user_loginType") != "30" && ObscuredPrefs.GetInt("user_gotFbPrize") == 0)
			{
				ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + (int) GameManager.Instance.socialLoginCoinPrize);
				ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + (int) GameManager.Instance.socialLoginCoinPrize);
				
				ObscuredPrefs.SetInt("user_gotFbPrize", 1);
				
				GameManager.Instance.RefreshCoins();
			}
			
			FacebookManager.Instance.ClosePopup();

			// Saved after the bonus check, which depends on the old value.
			ObscuredPrefs.SetString("user_loginType", loginType);
        }
		
		// get country flag - the user's country can only be found if the user is logged in
		
		GameManager.Instance.guiElements.userView.userFlag.texture = GetPlayerFlag();
		
		// get user avatar
		AvatarManager.Instance.GetPlayerAvatar(this);
		
		// refresh stats screen, if user is not playing
		if(GameManager.Instance.currentGameMode == GameManager.GameMode.Main){
			// Bars are redrawn only in the main menu, not during a race.
			RefreshBars();
		}
		
		NoticeTimestamp();
		
		// Marks the login as completed. NET_Login reads this flag next time to decide whether
		// server data may overwrite local data.
		ObscuredPrefs.SetInt("user_lastLoginCompleted", 1);

		if(refreshOnlineModes){
			
			// Three refreshes are started in parallel and not awaited.
			StartCoroutine(Instance.NET_GetTournamentResults(true));
			StartCoroutine(Instance.NET_GetTournamentResults(false));
			
			StartCoroutine(Instance.NET_RefreshChallenges());
			
			refreshOnlineModes = false;
		}

		// Friends are fetched after every completed login.
		StartCoroutine(NET_GetFriends());
	}
	/// <summary>
	/// Used when user chose to get rid of their online save and instead save their own local data
	/// </summary>
	private void OverwriteSave(ObscuredString userID, bool closePopup){
		GameManager.Instance.Log("Player wants to use local save data. Will now send local data to server.");
		
		if(closePopup){
			GameManager.Instance.guiElements.customPopup.FadeOut();
		}
		
		// Adopts the server's login id and clears the guard so the next NET_Login is not turned
		// away. It then logs in with reset so local progress is sent.
		ObscuredPrefs.SetString("user_idLogin", (string) userID);
		doingLogin = false;
		
		StartCoroutine(NET_Login(true));
	}
	/// <summary>
	/// When a main menu element appears, the user can choose to load backend updates manually.
	/// This method will refresh all the game main menu screens, including the stats bar.
	/// </summary>
	private void RefreshBars(){
		GameManager.Instance.guiElements.bottomBar.Refresh();
		GameManager.Instance.RefreshCoins();
		GameManager.Instance.RefreshCash();
		GameManager.Instance.RefreshEnergy();
	}
	/// <summary>
	/// Sets the new steps for displaying interstitial ads when present, or alternatively
	/// restores last good value if currently not present. Fixes a problem with WWW JSON reading
	/// </summary>
	private void TryReadAdSteps(){
		// settings_adsSteps is the comma list HandleGameData saved. For example, "3,5,8" becomes
		// [3,5,8], and empty items are skipped.
		string prevSteps = ObscuredPrefs.GetString("settings_adsSteps");
		
		if(string.IsNullOrEmpty(prevSteps)){
			return;
		}
		
		string[] prevStepsParsed = prevSteps.Split(',');
		
		if(prevStepsParsed.Length == 0){
			return;
		}
		
		GoogleAdsManager.Instance.requestStepsList.Clear();
		
        foreach(string prevStep in prevStepsParsed){
            if(!string.IsNullOrEmpty(prevStep)){
                GoogleAdsManager.Instance.requestStepsList.Add(int.Parse(prevStep));
            }
        }
	}
	/// <summary>
	/// Gets the user flag according to the Android default locale.
	/// </summary>
	/// <returns>Texture2D.</returns>
	public Texture GetPlayerFlag(){
		// Players whose login type is not Facebook always get the unknown flag.
		if(ObscuredPrefs.GetString("user_loginType") != "30"){
			GameManager.Instance.Log("---------- Flag unknown");
			return (Texture) Resources.Load("Flags/unknown");
		}else{
			GameManager.Instance.Log("---------- Flag known");
			string countryCode = string.Empty;
			
			// Java is there on Android only (as GameManager.GetAndroidLocale checks): elsewhere the flag is unknown
			if (Application.platform == RuntimePlatform.Android)
            using (AndroidJavaClass java_locale = new AndroidJavaClass("java.util.Locale"))
            {
                using (AndroidJavaObject def_locale = java_locale.CallStatic<AndroidJavaObject>("getDefault"))
                {
                    // getCountry returns the default locale's region code, which can be empty.
                    countryCode = def_locale.Call<string>("getCountry").ToString();
                }
            }
            
			// GetFlag falls back to the unknown flag for an empty or unmatched code.
			Texture country = Instance.GetFlag(countryCode);
			
			GameManager.Instance.guiElements.userView.userFlag.texture = country;
			
			return country;
		}
	}
	/// <summary>
	/// Tries to convert a alpha-2 country name into a flag texture.
	/// </summary>
	/// <returns>Texture.</returns>
	/// <param name="country">Country string, in alpha-2 format.</param>
	public Texture GetFlag(ObscuredString country){
		try{
			// The resource path is Flags/ plus the upper-cased code, for example "it" loads
			// Flags/IT. Resources.Load returns null when the file is absent, and the truth test
			// sends that case to the unknown flag.
			Texture flag = (Texture) Resources.Load("Flags/" + country.ToString().ToUpper());

			if(flag){
				return flag;
			}else{
				return (Texture) Resources.Load("Flags/unknown");
			}
		}catch{
			return (Texture) Resources.Load("Flags/unknown");
		}
	}
	/// <summary>
	/// Uses the SystemLanguage to guess country (not 100% exact).
	/// </summary>
	/// <returns>The country alpha two.</returns>
	public string GetCountryAlphaTwo(){
		string country = string.Empty;
		
		// Maps each language to one country. Languages not listed, and Unknown, give an empty
		// string.
		switch(Application.systemLanguage){
		case SystemLanguage.Afrikaans: country = "ZA"; break;
		case SystemLanguage.Arabic: country = "EG"; break;
		case SystemLanguage.Basque: country = "ES"; break; // Spain
		case SystemLanguage.Belarusian: country = "BY"; break; 
		case SystemLanguage.Bulgarian: country = "BG"; break; 
		case SystemLanguage.Catalan: country = "ES"; break;
		case SystemLanguage.Chinese: country = "CN"; break; 
		case SystemLanguage.Czech: country = "CZ"; break; 
		case SystemLanguage.Danish: country = "DK"; break; 
		case SystemLanguage.Dutch: country = "BE"; break; // Belgium
		case SystemLanguage.English: country = "GB"; break; // UK
		case SystemLanguage.Estonian: country = "EE"; break; 
		case SystemLanguage.Faroese: country = "FO"; break; 
		case SystemLanguage.Finnish: country = "FI"; break; 
		case SystemLanguage.French: country = "FR"; break; 
		case SystemLanguage.German: country = "DE"; break; 
		case SystemLanguage.Greek: country = "GR"; break; 
		case SystemLanguage.Hebrew: country = "IL"; break; 
		case SystemLanguage.Hungarian: country = "HU"; break; 
		case SystemLanguage.Icelandic: country = "IS"; break; 
		case SystemLanguage.Indonesian: country = "ID"; break; 
		case SystemLanguage.Italian: country = "IT"; break; 
		case SystemLanguage.Japanese: country = "JP"; break; 
		case SystemLanguage.Korean: country = "KR"; break; 
		case SystemLanguage.Latvian: country = "LV"; break; 
		case SystemLanguage.Lithuanian: country = "LT"; break; 
		case SystemLanguage.Norwegian: country = "NO"; break; 
		case SystemLanguage.Polish: country = "PL"; break; 
		case SystemLanguage.Portuguese: country = "PT"; break; 
		case SystemLanguage.Romanian: country = "RO"; break; 
		case SystemLanguage.Russian: country = "RU"; break; 
		case SystemLanguage.SerboCroatian: country = "SP"; break; 
		case SystemLanguage.Slovak: country = "SK"; break; 
		case SystemLanguage.Slovenian: country = "SI"; break; 
		case SystemLanguage.Spanish: country = "ES"; break; 
		case SystemLanguage.Swedish: country = "SE"; break; 
		case SystemLanguage.Thai: country = "TH"; break; 
		case SystemLanguage.Turkish: country = "TR"; break; 
		case SystemLanguage.Ukrainian: country = "UA"; break; 
		case SystemLanguage.Vietnamese: country = "VN"; break; 
		case SystemLanguage.Unknown: country = string.Empty; break; 
		}
		
		return country;
	}
	/// <summary>
	/// Gets a SHA1 string with a given input.
	/// </summary>
	public string GetSHA1String(ObscuredString input){
		// Returns lower-case hex of the SHA-1 of the UTF-8 bytes. The 20 hash bytes become 40
		// characters, two per byte, for example 0x0A becomes "0a".
		using(SHA1Managed sha1 = new SHA1Managed()){
			var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes((string) input));
			
			var sb = new StringBuilder(hash.Length * 2);
			
			foreach (byte b in hash){
				sb.Append(b.ToString("x2"));
			}
			
			return sb.ToString();
		}
	}
	/// <summary>
	/// Gets the user Android unique ID
	/// </summary>
	public string GetUniqueIdentifier(){
		// Outside Android, the engine's SystemInfo.deviceUniqueIdentifier is returned.
		string uID = string.Empty;

		// Java is there on Android only: elsewhere the engine's device id stands in
		if (Application.platform != RuntimePlatform.Android)
			return SystemInfo.deviceUniqueIdentifier;

		// The following code gets the unique device id in Android
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
		AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");
		// Reads the ANDROID_ID secure setting through JNI. The Java handles are then disposed in
		// reverse order of creation.
		uID = secure.CallStatic<string>("getString", contentResolver, "android_id");
		secure.Dispose();
		contentResolver.Dispose();
		currentActivity.Dispose();
		unityPlayer.Dispose();

		return uID;
	}
	/// <summary>
	/// Generates a transaction and saves it on the offline transactions pile
	/// </summary>
	public void GenerateLocalTransaction(ObscuredInt amount){
		Transaction purchase = new Transaction();
		
		purchase.Compile(null, (int) amount);
	}
	/// <summary>
	/// Analyzes version check data and opens an alert popup (if conditions allow)
	/// </summary>
	public bool TriggerVersionPopup(){
		
		// Returns true unless the OK-only popup opens. A status other than "1" shows nothing.
		if(popupStatus != (ObscuredString) "1"){
			return true;
		}
		
		bool mustCancelPopup = false;
		
		// mustCancelPopup matters only for the first-launch test below.
		if(popupCancel == (ObscuredString) "0" && popupOneTime == (ObscuredString) "0") {
			mustCancelPopup = true;
		}
		
		// Skipped when the player has never played, unless cancel and one-time are both "0", or
		// when a one-time notice with the same DATA was already shown. For example, ONETIME "1"
		// with DATA equal to the saved settings_popupData returns true with no popup.
		if((popupFirstEver == (ObscuredString) "0" && !mustCancelPopup) || (popupOneTime == (ObscuredString) "1" && popupData == (ObscuredString) ObscuredPrefs.GetString("settings_popupData"))){
			return true;
		}else{
			// Remembering DATA lets a later one-time notice with the same data be skipped.
			ObscuredPrefs.SetString("settings_popupData", popupData);
			ObscuredPrefs.SetString("settings_latestVersion", popupVer);
		}
		
		// cancel "0" with ok "1" shows only an OK button that opens the URL; this is the one path
		// that returns false.
		if(popupCancel == (ObscuredString) "0" && popupOk == (ObscuredString) "1"){
			GameManager.Instance.guiElements.customPopup.Init(new UnityAction(delegate{
				Application.OpenURL(popupUrl);
			}), LanguageManager.Instance.GetLocalizedString("ok"), popupTitle + "\n\n" + popupText, false);
			
			return false;
		}else if(popupCancel == (ObscuredString) "1" && popupOk == (ObscuredString) "0"){
			GameManager.Instance.guiElements.customPopup.Init(new UnityAction(delegate{
				GameManager.Instance.guiElements.customPopup.FadeOut();
			}),
			LanguageManager.Instance.GetLocalizedString("close"),
				popupTitle + "\n\n" + popupText, false);
		}else if(popupCancel == (ObscuredString) "1" && popupOk == (ObscuredString) "1"){
			// Both "1" shows OK to open the URL and close to dismiss. Cancel "0" with ok "0" shows
			// nothing, yet DATA and VER were still saved above.
			GameManager.Instance.guiElements.customPopup.Init(new UnityAction(delegate{
				Application.OpenURL(popupUrl);
			}), LanguageManager.Instance.GetLocalizedString("ok"), new UnityAction(delegate{
				GameManager.Instance.guiElements.customPopup.FadeOut();
			}), LanguageManager.Instance.GetLocalizedString("close"), 
				popupTitle + "\n\n" + popupText, false);
		}
		
		return true;
	}
	/// <summary>
	/// Reads basic json data and populates the local TournamentOptions list
	/// </summary>
	private void HandleGameData(ObscuredString json){
		Hashtable response, responseData, responseDataGame;
		string responseStringGame;
		
		try{
			response = (Hashtable) JSON.JsonDecode(json);
			responseData = (Hashtable) response["data"];
			
			// gameData is a URL-escaped JSON string nested in the response, so it is decoded a
			// second time.
			responseStringGame = WWW.UnEscapeURL((string) responseData["gameData"]);
			responseDataGame = (Hashtable) JSON.JsonDecode(responseStringGame);
			
		}catch{
			GameManager.Instance.Log("ERROR! Received json for game data is invalid.");
			return;
		}

		// error reading for any reason
		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count != 0){
			string msg = string.Empty;
			
			foreach(Hashtable error in responseErrors){
				msg += "CODE " + error["code"].ToString() + ": " + WWW.UnEscapeURL((string) error["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while retrieving tournament results. Click to view errors.\n\n" + msg);
			
			return;
		}

		// net version
		try{
			ObscuredPrefs.SetInt("settings_netVersion", (int) (double) responseDataGame["net_version"]);
			GameManager.Instance.Log("Online net version: " + ObscuredPrefs.GetInt("settings_netVersion").ToString() + " - Build net version: " + GameManager.Instance.netVersion);
        }catch{
			GameManager.Instance.Log("Error in reading net version; field could be missing.");
        }
		
		// diff multipliers (optional for each diff)
		try{
			// Both values share one try. A missing diff_main throws first, so neither changes; a
			// missing diff_beginner still leaves diff_main updated.
			GameManager.Instance.difficultyMain = (ObscuredFloat) (float) (double) responseDataGame["diff_main"];
			GameManager.Instance.difficultyBeginner = (ObscuredFloat)(float) (double) responseDataGame["diff_beginner"];
        }catch{
			GameManager.Instance.Log("Error in reading difficulty; field could be missing.");
		}
		
		// ADMOB list of interstitial steps
		try{

			ArrayList interstitialListValues = (ArrayList) responseDataGame["interstitial"];
			// settings_sessionCount counts from 1. With three lists, session 1 reads index 0,
			// session 7 clamps to the last index 2, and a count of 0 clamps to 0.
			int interstitialValueIndex = ObscuredPrefs.GetInt("settings_sessionCount") - 1;
			// the last value is used when the session index is out of bounds
			interstitialValueIndex = Mathf.Clamp(interstitialValueIndex, 0, interstitialListValues.Count - 1);
			
			GameManager.Instance.Log("Reading interstitial step for session index " + interstitialValueIndex + "...");
			
			ArrayList interstitialNewList = new ArrayList();
			
			// Each entry is itself a list of numbers, and that list becomes the ads step list.
			foreach(var listElement in (ArrayList)interstitialListValues[interstitialValueIndex]){
				interstitialNewList.Add((int) (double) listElement);
			}
			
			GoogleAdsManager.Instance.requestStepsList = interstitialNewList;
			
			string interstitialValuesString = string.Empty;
			string commaSeparator = string.Empty;
			
			// Rebuilds the comma text, for example [3,5,8] becomes "3,5,8", the format
			// TryReadAdSteps reads back.
			foreach(var listElement in GoogleAdsManager.Instance.requestStepsList){
				if(string.IsNullOrEmpty(interstitialValuesString)){
					commaSeparator = string.Empty;
				}else{
					commaSeparator = ",";
				}
				
				interstitialValuesString = interstitialValuesString + commaSeparator + string.Empty + listElement.ToString();
			}
			
			GameManager.Instance.Log("Saved in memory this interstitial steps list: " + interstitialValuesString + ".");
			
			ObscuredPrefs.SetString("settings_adsSteps", interstitialValuesString);
			
			GameManager.Instance.Log("Successfully saved interstitial session values. Current number of steps: " + GoogleAdsManager.Instance.requestStepsList.Count + ".");
		
		}catch{
			GameManager.Instance.Log("Couldn't get interstitial step values. Using standard ones...");
		}
		
		// tournament modes
		
		GameManager.Instance.tournamentList.Clear();

		// From here on fields are read without a try. A missing or malformed field throws and ends
		// the method, leaving tournamentList already cleared and the prizes, fuel and energy
		// unchanged.
		ArrayList tData = (ArrayList) responseDataGame["tournaments"];
		int counter = 1;
		
		foreach(Hashtable singleTournament in tData){

			Tournament newTournament = new Tournament();
			// Tournament ids are positions in the server list, starting at 1.
			newTournament.id = (ObscuredInt) counter;
			newTournament.title = (ObscuredString) singleTournament["title"].ToString();
			newTournament.colorValue = (ObscuredInt) (int) (double) singleTournament["color"];
			
			// Dates are eight-digit text: digits 1-4 are the year, 5-6 the month and 7-8 the day.
			string startYear = singleTournament["start_date"].ToString().Substring(0,4);
			string startMonth = singleTournament["start_date"].ToString().Substring(4,2);
			string startDay = singleTournament["start_date"].ToString().Substring(6,2);
			
			newTournament.startDate = new DateTime(int.Parse(startYear), int.Parse(startMonth), int.Parse(startDay));
			
			string endYear = singleTournament["end_date"].ToString().Substring(0,4);
			string endMonth = singleTournament["end_date"].ToString().Substring(4,2);
			string endDay = singleTournament["end_date"].ToString().Substring(6,2);
			
			// The end date includes the whole last day, up to 23:59:59.
			newTournament.endDate = new DateTime(int.Parse(endYear), int.Parse(endMonth), int.Parse(endDay), 23, 59, 59);
			
			ArrayList trackList = (ArrayList) singleTournament["tracks"];
			newTournament.tracks = new string[trackList.Count];
			
			int listIndex = 0;
			
			foreach(var trackID in trackList){
				newTournament.tracks[listIndex] = trackID.ToString();
				listIndex ++;
			}
			
			ArrayList paletteList = (ArrayList) singleTournament["palettes"];
			newTournament.palettes = new int[paletteList.Count];
			
			listIndex = 0;
			
			foreach(var paletteData in paletteList){
				newTournament.palettes[listIndex] = (int) (double) paletteData;
				listIndex ++;
			}

			GameManager.Instance.tournamentList.Add(newTournament);
			
			counter ++;
		}
		
		// prizes lists
		
		Hashtable dataPrizes = (Hashtable) responseDataGame["prizes"];
		
		// The prize lists are kept as the decoded ArrayLists, unconverted.
		GameManager.Instance.weeklyPrizesList = (ArrayList) dataPrizes["weekly"];
		GameManager.Instance.dailyPrizesList = (ArrayList) dataPrizes["daily"];
		
		// fuel table
		
		Hashtable dataTable = (Hashtable) responseDataGame["fuel"];

		// Fuel limits go to prefs, and RecalculateMaxFuel below applies them.
		ObscuredPrefs.SetInt("fuel_maxQuantity", (int) (double) dataTable["max"]);
		ObscuredPrefs.SetInt("fuel_maxTanksForPack", (int) (double) dataTable["tanks_for_pack"]);
		ObscuredPrefs.SetInt("fuel_refillTime", (int) (double) dataTable["reload_time"]);
		
		// energy table
		
		ObscuredPrefs.SetInt("user_energyResistance", (int) (double) responseDataGame["energy_resistance"]);
		
		// finally recalculate fuel in case a table was changed

		FuelManager.Instance.RecalculateMaxFuel();

		// The count logged is the number of tournaments just parsed.
		GameManager.Instance.Log("There are " + GameManager.Instance.tournamentList.Count + " tournaments in the backend.");
	}
	/// <summary>
	/// Reads basic json data for login and populates the local ObscuredPrefs overriding the locally-saved data.
	/// </summary>
	private void HandleLogin(ObscuredString json){
		// declare stuff
		Hashtable response, data, dataLogin, dataDevice, dataProgress;
		
		// get vars
		try{
			// Decoding and the four sections share one try. Any failure clears the guard and stops
			// the login.
			response		= (Hashtable) JSON.JsonDecode(json);
			data 			= (Hashtable) response["data"];
			dataLogin		= (Hashtable) data["login"];
			dataDevice		= (Hashtable) data["device"];
			dataProgress 	= (Hashtable) data["progress"];
		}catch{
			GameManager.Instance.Log("ERROR! Received json for login in is invalid.");
			doingLogin = false;
			return;
		}
		
		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count > 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred during login. Click to view errors.\n\n" + errorList);
			
			doingLogin = false;
			return;
		}
		
		// The highest transaction id the server has applied.
		int idLastTransaction = (int) (double) data["id_last_transaction"];
		
		GameManager.Instance.Log("Last server transaction id: " + idLastTransaction + ".");
		
		// this function gets a list of transactions, sends their ID and values,
		// and in case of success it saves the ids so they don't overlap in future calls
		
		ArrayList transactions = GetTransactions();
		
		// The stored list is emptied and rebuilt from the transactions still newer than the
		// server's id.
		ObscuredPrefs.SetString("user_transactions", string.Empty);
		
		int skippedTransactions = 0;
		
		for(int i = 0; i < transactions.Count; i++){
			
			Hashtable transactionData = (Hashtable) transactions[i];
			
			// For example, with server id 7 and local ids 9, 8, 7 and 5, ids 7 and 5 are dropped
			// and 9 and 8 are kept. i-- revisits the slot RemoveAt shifted into. Because
			// GetTransactions returns newest first, the rebuilt string lists the kept entries in
			// the reverse of their previous order.
			if((int) transactionData["id_transaction"] <= idLastTransaction) {
				// this transaction has been applied to the backend already; skip it
				transactions.RemoveAt(i);
				skippedTransactions ++;
				i --;
			}else{
				// save the transaction in ObscuredPrefs as the complete pendant list of transactions not maching
				
				string newElement = transactionData["id_provider_transaction"].ToString() + "," + transactionData["amount"].ToString() + "," + transactionData["id_transaction"].ToString() + "," + transactionData["timestamp"].ToString();
				
				string previousElements = ObscuredPrefs.GetString("user_transactions");
				
				if(previousElements == string.Empty){
					ObscuredPrefs.SetString("user_transactions", newElement);
				}else{
					ObscuredPrefs.SetString("user_transactions", previousElements + ";" + newElement);
				}
			}
		}
		
		if(transactions.Count == 0){
			GameManager.Instance.Log("All transactions resolved.");
		}else{
			GameManager.Instance.Log("There are " + transactions.Count + " unresolved transactions; a new resolution attempt will be repeated at next login.");
		}

		// this is a fix for android devices who gave the first transaction an ID equal to zero
		// at login, the server will ask for a transaction number equal to lastId, but the app (transaction zero)
		// would have a lot of overlapping with the transaction of ID 1, making this impossible
		ConvertZeroTransactions(idLastTransaction);
		
		// save report
		
		ObscuredPrefs.SetString("user_syncTimestamp", (string) dataProgress["timestamp"]);
		// Stored as the server id + 1, for example 7 becomes 8.
		ObscuredPrefs.SetInt("user_transactionsCount", idLastTransaction + 1);
		
		// Flushes the transaction changes before any popup or further login step.
		ObscuredPrefs.Save();
		
		// handle changes and user type
		
		bool isNewUser = false;
		
		try{
			// new_user is optional. A missing or non-boolean value leaves the user treated as
			// known.
			if(data["new_user"] != null && (bool) data["new_user"]){
				isNewUser = true;
			}
		}catch{
			// field might not be sent by the backend
		}
		
		if(isNewUser){
			// this user is new
			
			GameManager.Instance.Log("This user is new. All initial local data will be saved online. Welcome!");
			
			// New user: there is no popup, and local data stays unless overwriteSaveData is set.
			CompleteLogin(json, false);
		}else{
			// this is a known user
			
			if((string) data["id_login"] != ObscuredPrefs.GetString("user_idLogin")){
				// matching login ID wasn't found - new device user, this player has been already registered
				GameManager.Instance.Log("User is already known, but local User_ID does not match User_ID on the backend. Asking user what to do...");

				// The server's login id differs from the saved one. "Yes" takes the server save
				// through CompleteLogin, "no" pushes local data through OverwriteSave, and
				// doingLogin stays true until the player picks.
				GameManager.Instance.guiElements.customPopup.Init(delegate{
					CompleteLogin(json, true);
				 },
					 LanguageManager.Instance.GetLocalizedString("yes"),
					 delegate{
					 	OverwriteSave((string) data["id_login"], true);
					 },
					 LanguageManager.Instance.GetLocalizedString("no"),
					 LanguageManager.Instance.GetLocalizedString("pr_login_foundsave"),
					 false
				);
				
				return;
			}else{
				try{
					// If external_sync is missing or not a boolean, the cast throws and the catch
					// treats the player as a plain known user.
					if((bool) data["external_sync"]){
						// an external sync has been completed. We don't know if this user is on the same device that
						// synced last time, or another device. A device ID check will determine this.
						
						if(GetUniqueIdentifier() == (string) dataDevice["id_dev"]){
							// same device; will not ask user
							GameManager.Instance.Log("External sync has been detected, but this same device didn't complete last login. Automatically overwriting data...");
							// Same device as the last sync, so local data is pushed without
							// asking.
							OverwriteSave((string) data["id_login"], false);
							return;
						}else{
							// ask user what to do
							GameManager.Instance.Log("External sync has been detected, with last login done by another device. Asking user what to do...");
							
							GameManager.Instance.guiElements.customPopup.Init(delegate{
								CompleteLogin(json, true);
							},
							LanguageManager.Instance.GetLocalizedString("yes"),
							delegate{
								OverwriteSave((string) data["id_login"], true);
							},
							LanguageManager.Instance.GetLocalizedString("no"),
							LanguageManager.Instance.GetLocalizedString("pr_login_recentsave"),
							false
							);
							
							return;
						}
					}else{
						// this is a known user - with valid login ID; nothing changed
						GameManager.Instance.Log("User " + (string) data["id_login"] + " is already known and matches its User_ID on the backend.");
						CompleteLogin(json, false);
					}
				}catch{
					// this is a known user - with valid login ID; nothing changed
					GameManager.Instance.Log("User " + (string) data["id_login"] + " is already known and matches its User_ID on the backend.");
					CompleteLogin(json, false);
				}
			}
		}
	}
	/// <summary>
	/// Converts challenge json data into a local known challenge object list
	/// </summary>
	private void HandleRefreshChallenges(ObscuredString json){
		// get vars
		Hashtable response, data, challengeCount;
		ArrayList challengeList;

		try{
			response 		= (Hashtable) JSON.JsonDecode(json);
			data 			= (Hashtable) response["data"];
			challengeCount 	= (Hashtable) data["challenge_count"];
			challengeList 	= (ArrayList) data["challenges"];
		}catch{
			GameManager.Instance.Log("ERROR! Received json for challenge refresh is invalid.");
			return;
		}

		// error reading for any reason
		ArrayList responseErrors = (ArrayList) response["errors"];

		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred when retrieving challenges list. Click to view errors.\n\n" + errorList);
			
			return;
		}
		
		// Non-beta builds pad the displayed counts with fixed numbers per tier. Beta builds leave
		// the array at zero and show the raw server counts.
		if(!GameManager.Instance.betaVersion){
			minOpenChallenges[0] = 16;
			minOpenChallenges[1] = 32;
			minOpenChallenges[2] = 28;
			minOpenChallenges[3] = 12;
			minOpenChallenges[4] = 4;
			minOpenChallenges[5] = 1;
			minOpenChallenges[6] = 0;
			minOpenChallenges[7] = 0;
			minOpenChallenges[8] = 0;
			minOpenChallenges[9] = 0;
		}

		// update the amount of rivals on each placeholder
		
		int counter = 1;
		
		foreach(Transform child in GameManager.Instance.guiElements.challengeView.ficheList){
			ENTRYChallengeBet thisElement = child.GetComponent<ENTRYChallengeBet>();
			// challenge_count is keyed by tier number as text: "1", "2" and so on. The shown count
			// is padding + server count, for example tier 2 with 5 from the server shows 32 + 5 =
			// 37. The array has ten slots, so the list must not have more than ten children.
			thisElement.textUsers.text = (minOpenChallenges[counter - 1] + (int) (double) challengeCount [counter.ToString("N0")] ).ToString("N0");
			counter ++;
		}
		
		// copy the entire challenge array into a local list of challenges
		
		int challengesAdded = 0;
		int challengesUpdated = 0;
		int challengesDeleted = 0;
		
		ArrayList currentChallenges = new ArrayList();
		
		GameManager.Instance.guiElements.challengeView.noChallengesText.SetActive(false);
		
		// find the official next timeout
		
		float challengeTimeout = 86400f;
		
		// Reset before the scan, so both prefs stay 0 when no urgent challenge waits on the
		// player. challengeTimeout starts at 86400 s.
		ObscuredPrefs.SetInt("user_lastChallangeDuration", 0);
		ObscuredPrefs.SetInt("user_lastChallangeExpire", 0);
		
		foreach(Hashtable challenge in challengeList){
			Challenge singleChallenge = GetChallengeFromHashtable(challenge);
			
			// keep a copy of current list IDs
			currentChallenges.Add((string) singleChallenge.id);
			
			bool challengeFound = false;
			ENTRYChallenge existingEntry = null;
			
			// reuse existing placeholder
			foreach(Transform entry in GameManager.Instance.guiElements.challengeView.challengeList.transform){
				// Entries are matched by challenge id. A match is reused and only refreshed, so it
				// does not fade in again.
				if(entry.GetComponent<ENTRYChallenge>().challenge.id == singleChallenge.id){
					existingEntry = entry.GetComponent<ENTRYChallenge>();
					challengeFound = true;
					challengesUpdated ++;
					break;
				}
			}
			
			// add new placeholder
			if(!challengeFound){
				existingEntry = GameManager.Instance.guiElements.challengeView.AddNewChallenge();
				challengesAdded ++;
			}
			
			existingEntry.challenge = singleChallenge;
			existingEntry.challengeStatus = GetStatusFromCode(singleChallenge);

			if(!challengeFound){
				existingEntry.FadeIn();
			}
			
			existingEntry.Refresh();

			// minimum expiration to display reminder notification
			
			if(singleChallenge.expireDate - TimeManager.Instance.GetTimestamp() < challengeTimeout){
				if(existingEntry.challengeStatus == ENTRYChallenge.ChallengeStatus.TurnPlayer){
					// update timeout time amount when next notification is sent in MenuEvents
					
					challengeTimeout = singleChallenge.expireDate - singleChallenge.updateDate;
					
					ObscuredPrefs.SetInt("user_lastChallangeDuration", singleChallenge.expireDate - singleChallenge.updateDate);
					ObscuredPrefs.SetInt("user_lastChallangeExpire", singleChallenge.expireDate);
				}
			}

			// set up user IDs used by the friend list to avoid syncing same user
			
			if(!string.IsNullOrEmpty((string) singleChallenge.opponent.idFB)){
				usedFbIDs.Add((string) singleChallenge.opponent.idFB);
			}
		}
		
		ArrayList entryToDelete = new ArrayList();
			
		// Second pass: any entry whose id is not in this response is collected, then faded out
		// after the scan.
		foreach(Transform entry in GameManager.Instance.guiElements.challengeView.challengeList.transform){
			bool entryOrphan = true;

			foreach(string currentId in currentChallenges){
				if(entry.GetComponent<ENTRYChallenge>().challenge.id == (ObscuredString) currentId){
					entryOrphan = false;
					break;
				}
			}
			
			if(entryOrphan){
				entryToDelete.Add(entry.GetComponent<ENTRYChallenge>());
				challengesDeleted ++;
			}
		}
		
		foreach(ENTRYChallenge entry in entryToDelete){
			entry.FadeOut();
		}
		
		// print message if no challenges were received
		
		if(challengeList.Count == 0){
			// An empty response also empties the five challenge SSE lists.
			GameManager.Instance.guiElements.challengeView.noChallengesText.SetActive(true);
			
			ObscuredPrefs.SetString("SSE_startedChallenges", string.Empty);
			ObscuredPrefs.SetString("SSE_refundedChallenges", string.Empty);
			ObscuredPrefs.SetString("SSE_prizeChallenges", string.Empty);
			ObscuredPrefs.SetString("SSE_wonChallenges", string.Empty);
			ObscuredPrefs.SetString("SSE_lostChallenges", string.Empty);
			
			GameManager.Instance.Log("No challenges available after refresh: all SSE entries for challenges have been cleared.");
		}
		
		// Sorting runs after every add, update and fade-out has been applied.
		GameManager.Instance.guiElements.challengeView.SortList();
		
		// refresh the friend list so it reloads
		GameManager.Instance.guiElements.friendListView.RefreshFriends();
		
		// now this panel knows about Full/Empty results and will react properly on later calls
		GameManager.Instance.guiElements.challengeView.firstInit = true;
		
		GameManager.Instance.Log("Refresh complete. There are " + challengesAdded + " new challenges, " + challengesUpdated + " updated challenges, and " + challengesDeleted + " closed challenges.");
	}
	/// <summary>
	/// Handles new challenge JSON data; this may come from matchmaking search or direct quick chall a friend.
	/// </summary>
	private void HandleChallenge(ObscuredString json, ObscuredBool isMatchmaking, ObscuredInt type, ObscuredString opponentId){
		// get vars
		Hashtable response, data, challengeData;
		
		try{
			response 		= (Hashtable) JSON.JsonDecode(json);
			data 			= (Hashtable) response["data"];
			challengeData 	= (Hashtable) data["challenge"];
		}catch{
			GameManager.Instance.Log("ERROR! Received json for new challenge is invalid.");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_chalerror_1p"), "invalid JSON"), true);
			return;
		}
		
		
		// error reading for any reason
		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while reading the challenge. Click to view errors.\n\n" + errorList);
			
			GameManager.Instance.guiElements.customPopup.Init(
				string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_chalerror_1p"), errorList), true
			);
			
			return;
		}
		
		// Matchmaking stops the view's periodic refresh, parses the challenge, deducts the bet at
		// once and opens the detail screen.
		if(isMatchmaking){
			
			// since a search has been done, then we can stop the refresh timer (search found results)
			
			GameManager.Instance.guiElements.challengeView.CancelInvoke("RefreshList");
			StopCoroutine("NET_RefreshChallenges");
			
			// we need the challenge ID to pass to Detail Screen
			
			Challenge newChallenge = GetChallengeFromHashtable(challengeData);
			
			// update bet locally

			int bet = GetChallengeValue((int) type);
			// The bet comes from GetChallengeValue, for example ChallengeCopper takes 200 coins
			// off user_coins, and it is added to the bet log.
			ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") - bet);
			ObscuredPrefs.SetInt("log_challengeBetAbs", ObscuredPrefs.GetInt("log_challengeBetAbs") + bet);

			// maybe the players are fake, and won't have a picture
			if((int) newChallenge.challengeStatusCode == -3){
				// no avatar query: challenge against '???' rival
				GameManager.Instance.guiElements.challengeDetailView.P2_avatar.texture = GameManager.Instance.guiElements.challengeDetailView.P2_standardAvatar;
			}else{
				// Status -3, which GetStatusFromCode maps to InitTurnPlayer, gets the stock
				// avatar; any other status loads the opponent's avatar.
				AvatarManager.Instance.GetAvatarByID(
					(string) newChallenge.opponent.idFB, 
					(string) newChallenge.opponent.username, 
					GameManager.Instance.guiElements.challengeDetailView
				);
			}
			
			OpenDetailScreen(newChallenge, true);

		}else{

			// no search has been performed, so we park ourselves in the detail screen using this challenge
			
			Challenge newChallenge = GetChallengeFromHashtable(challengeData);
			
			// Direct challenge: the screen on display decides. From the detail screen it counts as
			// a rematch and the list refreshes; from the friend list the friend entry is told.
			// Otherwise nothing changes, and no bet is deducted on this path.
			if(GameManager.Instance.guiElements.challengeDetailView.animationHandle.activeInHierarchy){
				// challenge is being sent from detail screen
				
				GameManager.Instance.guiElements.challengeDetailView.SentRematchRequest(newChallenge);

				StartCoroutine(NET_RefreshChallenges());
				
				// log
				ObscuredPrefs.SetInt("log_challengeRematch", ObscuredPrefs.GetInt("log_challengeRematch") + 1);
				
			}else if(GameManager.Instance.guiElements.friendListView.animationHandle.activeInHierarchy){
				GameManager.Instance.guiElements.friendListView.entryInChallenge.ChallengeSuccess();
			}
		}
		
		// The analytics event is sent for every challenge that passed the error checks, in both
		// paths.
		GoogleAnalyticsV4.instance.LogEvent("Game Challenge", "Start " + type, GameManager.Instance.GetPlayerLevel().ToString(), 0);
	}
	/// <summary>
	/// Parses challenge data into the Detail Screen
	/// </summary>
	private void OpenDetailScreen(Challenge challenge, ObscuredBool isMatchmaking){
		// Hides whatever could be on top before showing the detail view.
		GameManager.Instance.guiElements.customPopup.FadeOut();
		GameManager.Instance.guiElements.friendListView.FadeOut();
		
		if(GameManager.Instance.guiElements.challengeView.animationHandle.activeSelf){
			GameManager.Instance.guiElements.challengeView.FadeOut();
		}
		
		if(GameManager.Instance.guiElements.challengeDetailView.animationHandle.activeSelf){
			GameManager.Instance.guiElements.challengeDetailView.FadeOut();
		}
		
		if(GameManager.Instance.guiElements.friendListView.animationHandle.activeSelf){
			GameManager.Instance.guiElements.friendListView.FadeOut();
		}
		
		GameManager.Instance.guiElements.challengeDetailView.viewMode = GUIScreenChallengeDetail.ViewMode.Standard;
		
		// Matchmaking opens in the Init state. A direct challenge opens in RequestWait with the
		// solid background.
		if(isMatchmaking){
			GameManager.Instance.guiElements.challengeDetailView.challengeStatus = ENTRYChallenge.ChallengeStatus.Init;
			GameManager.Instance.guiElements.challengeDetailView.challenge = challenge;
			GameManager.Instance.guiElements.challengeDetailView.FadeIn();
		}else{
			GameManager.Instance.guiElements.challengeDetailView.challengeStatus = ENTRYChallenge.ChallengeStatus.RequestWait;
			GameManager.Instance.guiElements.challengeDetailView.challenge = challenge;
			GameManager.Instance.guiElements.challengeDetailView.FadeIn();
			GameManager.Instance.guiElements.effectsBGSolid.FadeIn();
		}
	}
	/// <summary>
	/// Handles the response after requesting challenge deletion
	/// </summary>
	private void HandleDelete(ObscuredString json, ENTRYChallenge challenge, ObscuredInt refund, ObscuredBool close){
		// get vars
		Hashtable response = null;
		
		try{
			response 		= (Hashtable) JSON.JsonDecode(json);
		}catch{
			GameManager.Instance.Log("ERROR! Received json for deleting a challenge is invalid.");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_closeerror_1p"), "invalid JSON"), true);
			
			// this hides the loader on the challenge - new attempt
			challenge.CancelDeletion();
			return;
		}

		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while deleting the challenge. Click to view errors.\n\n" + errorList);
			
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_closeerror_1p"), errorList), true);
			
			// this hides the loader on the challenge - new attempt
			challenge.CancelDeletion();
			return;
		}
		
		// A popup that is waiting for the player's answer is left open.
		if(!GameManager.Instance.guiElements.customPopup.waitingForUserResponse){
			GameManager.Instance.guiElements.customPopup.FadeOut();
		}
		
		// close true removes the entry for good; false only resets it.
		if(close){
			// close officially
			challenge.isClosing = true;
			challenge.FadeOut();
		}else{
			// retire before playing
			challenge.CancelDeletion();
		}

		// restore SSE
		
		RestoreSSE(challenge.challenge.id, "logFinish");
		// Frees this challenge's id in each SSE list so its one-shot events can fire again.
		// "logFinish" is freed here as well, which HandleDeleteFromRace does not do.
		RestoreSSE(challenge.challenge.id, "prizeChallenges");
		RestoreSSE(challenge.challenge.id, "refundedChallenges");
		RestoreSSE(challenge.challenge.id, "startedChallenges");
		RestoreSSE(challenge.challenge.id, "wonChallenges");
		RestoreSSE(challenge.challenge.id, "lostChallenges");
		
		// The refund is added to user_coins only when positive.
		if(refund > 0){
			ObscuredPrefs.SetInt(	"user_coins", ObscuredPrefs.GetInt("user_coins") + refund);
			GameManager.Instance.RefreshCoins();
		}
		
		GoogleAnalyticsV4.instance.LogEvent("Game Challenge", "End retire", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		
		// Refresh list in order to keep AvailableCahllenges() updated
		StartCoroutine(NET_RefreshChallenges());
	}
	/// <summary>
	/// Triggered when user chose to retire while using QuickMenu - no response actions are needed, only on error
	/// </summary>
	private void HandleDeleteFromRace(ObscuredString json, ObscuredString id){
		// get vars
		Hashtable response = null;
		
		try{
			response 		= (Hashtable) JSON.JsonDecode(json);
		}catch{
			GameManager.Instance.Log("ERROR! Received json for retiring from a challenge is invalid.");
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_retireerror_1p"), "invalid JSON"), true);
			return;
		}
		
		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while deleting the challenge. [Click to view errors].\n\n" + errorList);
			
			GameManager.Instance.guiElements.customPopup.Init(string.Format(LanguageManager.Instance.GetLocalizedString("pr_chal_retireerror_1p"), errorList), true);
			return;
		}

		// SSE ids are freed only while the challenge is still listed in the view.
		foreach(Transform child in GameManager.Instance.guiElements.challengeView.challengeList.transform){
			if(child.GetComponent<ENTRYChallenge>().challenge.id == id){
				RestoreSSE(id, "prizeChallenges");
				RestoreSSE(id, "refundedChallenges");
				RestoreSSE(id, "startedChallenges");
				RestoreSSE(id, "wonChallenges");
				RestoreSSE(id, "lostChallenges");
				
				break;
			}
		}
		
		// Clears the unfinished-race marker only when this decline was for that challenge.
		if((string) id == ObscuredPrefs.GetString("user_lastChallengeId")){
			GameManager.Instance.Log("Successfuly retired from unfinished challenge with id " + id + ".");
			ObscuredPrefs.SetString("user_lastChallengeId", string.Empty);
		}
		
		// Outside the main menu, the pause view's Exit leaves the race.
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.Main){
			GameManager.Instance.guiElements.pauseView.Exit();
		}
		
		// Refresh list in order to keep AvailableCahllenges() updated
		StartCoroutine(NET_RefreshChallenges());
		
		GoogleAnalyticsV4.instance.LogEvent("Game Challenge", "End quit ingame", GameManager.Instance.GetPlayerLevel().ToString(), 0);
	}
	/// <summary>
	/// Handles the response after asking for the tournament results
	/// </summary>
	private void HandleTournamentResults(ObscuredString json, ObscuredBool currentTorunament){
		// get vars
		Hashtable response = null;
		
		try{
			response = (Hashtable) JSON.JsonDecode(json);
		}catch{
			GameManager.Instance.Log("ERROR! Received json for reading tournament results is invalid.");
			
			return;
		}
		
		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while retrieving tournament results. Click to view errors.\n\n" + errorList);
			
			return;
		}
		
		// Current results fill two views and mark the tournament view as set up. Previous results
		// are only stored.
		if(currentTorunament){
			GameManager.Instance.guiElements.tournamentView.currentTournamentResults = (Hashtable) response["data"];
			GameManager.Instance.guiElements.tournamentView.FillTournamentData((Hashtable) response["data"]);
			GameManager.Instance.guiElements.tournamentLadderView.FillLeaderboardData((Hashtable) response["data"]);
			
			GameManager.Instance.guiElements.tournamentView.firstInit = true;
		}else{
			GameManager.Instance.guiElements.tournamentView.previousTournamentResults = (Hashtable) response["data"];
		}
	}
	/// <summary>
	/// Reads the score values from a leaderboard JSON response (up to ten values)
	/// </summary>
	private void HandleLeaderboard(ObscuredString json, LeaderboardType type){
		// get vars
		Hashtable response = null;
		ArrayList data = null;
		
		GameManager.Instance.Log("Handle Leaderboard called");
		
		try{
			response = (Hashtable) JSON.JsonDecode(json);
			data = (ArrayList) response["data"];
		}catch{
			GameManager.Instance.Log("ERROR! Received json for leaderboard is invalid.");
			
			GameManager.Instance.guiElements.singleRaceView.CantLoadLeaderboard();
			
			return;
		}

		// error reading for any reason
		ArrayList responseErrors = (ArrayList) response["errors"];

		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while retrieving leaderboard. Click to view errors.\n\n" + errorList);
			
			GameManager.Instance.guiElements.singleRaceView.CantLoadLeaderboard();

			return;
		}
		
		GameManager.Instance.Log("LeaderBoard type: " + type);
		
		switch(type){
			case LeaderboardType.AllTimeTopTen:
				// Each view list receives a shallow copy of the data array.
				GameManager.Instance.guiElements.singleRaceView.allTimeBestLeaderboard = (ArrayList) data.Clone();
				break;
			case LeaderboardType.AroundPlayer:
				GameManager.Instance.guiElements.singleRaceView.aroundPlayerLeaderboard = (ArrayList) data.Clone();
				break;
			case LeaderboardType.WeekTopTen:
				GameManager.Instance.Log("Week data " + data);
				GameManager.Instance.guiElements.singleRaceView.weekBestTrackLeaderboard = (ArrayList) data.Clone();
				break;
			case LeaderboardType.WeekAroundPlayer:
				GameManager.Instance.Log("Week data " + data);
				GameManager.Instance.guiElements.singleRaceView.aroundPlayerWeekLeaderboard = (ArrayList) data.Clone();
				break;
			}
	}
	/// <summary>
	/// Handles the response after sending a new score
	/// </summary>
	private void HandleSendScore(ObscuredString json, ObscuredString trackID){
		// get vars
		Hashtable response = null;
		
		try{
			response = (Hashtable) JSON.JsonDecode(json);
		}catch{
			GameManager.Instance.Log("ERROR! Received json for sending score is invalid.");
			
			return;
		}
		
		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while sending a score. Click to view errors.\n\n" + errorList);
			
			return;
		}
		
		// Clears the track's pending flag, for example trk_205_update, only after the server has
		// accepted the score.
		ObscuredPrefs.SetInt("trk_" + trackID + "_update", 0);
	}
	/// <summary>
	/// Handles the response after asking for the friend list
	/// </summary>
	private void HandleFriendList(ObscuredString json){
		// get vars
		Hashtable response = null;
		Hashtable data = null;
		
		try{
			response = (Hashtable) JSON.JsonDecode(json);
			data = (Hashtable) response["data"];
		}catch{
			GameManager.Instance.Log("ERROR! Received json for friend list is invalid.");
			
			return;
		}
		
		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while downloading friend list. Click to view errors.\n\n" + errorList);
			
			return;
		}
		
		ArrayList friends = (ArrayList) data["friends"];
		
		// The array is replaced whole, not merged.
		friendList = new Friend[friends.Count];

		for(int i = 0; i < friends.Count; i ++){
			Hashtable singleFriend = (Hashtable) friends[i];
			
			bool isFacebook = false;
			
			// friendship_type "1" marks a Facebook friend.
			if((string) singleFriend["friendship_type"] == "1"){
				isFacebook = true;
			}
			
			// level is numeric text. int.Parse throws on anything else and ends the rebuild,
			// leaving friendList partly filled and friendListReceived unchanged.
			friendList[i] = new Friend(
				(ObscuredString) (string) singleFriend  ["id"], 
				(ObscuredString) (string) singleFriend  ["id_fb"], 
				(ObscuredString) (string) singleFriend  ["fb_first_name"], 
				(ObscuredString) (string) singleFriend  ["fb_last_name"], 
				(ObscuredString) (string) singleFriend  ["fb_location"], 
				(ObscuredInt) 	int.Parse((string) singleFriend  ["level"]),
				(ObscuredBool) 		isFacebook,										 
				(ObscuredString) (string) singleFriend  ["friendship_status"]
			);
		}
		
		// Set only after every friend parsed.
		friendListReceived = true;
		
		GameManager.Instance.guiElements.friendListView.GenerateFriendList();
		
		GameManager.Instance.guiElements.userView.VerifyIfUserIsConnectedOnFB();
	}
	/// <summary>
	/// Handles the response after updating a friendship status.
	/// </summary>
	private void HandleFriendshipUpdate(ObscuredString json, UnityAction successAction, UnityAction failAction){
		// get vars
		Hashtable response = null;
		Hashtable data = null;
		
		try{
			response = (Hashtable) JSON.JsonDecode(json);
			data = (Hashtable) response["data"];
		}catch{
			GameManager.Instance.Log("ERROR! Received json for friendship update is invalid.");
			
			if(failAction != null){
				failAction();
			}
			
			return;
		}
		
		ArrayList responseErrors = (ArrayList) response["errors"];
		
		if(responseErrors.Count != 0){
			string errorList = string.Empty;
			
			foreach(Hashtable responseError in responseErrors){
				errorList += "CODE " + responseError["code"].ToString() + ": " + WWW.UnEscapeURL((string) responseError["description"]) + "\n";
			}
			
			GameManager.Instance.Log("Some errors occurred while updating friendship. Click to view errors.\n\n" + errorList);

			if(failAction != null){
				failAction();
			}
			
			return;
		}
		
		// successAction runs only when the response decodes and has no errors.
		if(successAction != null){
			successAction();
		}
	}
	/// <summary>
	/// Handles custom save data saving or retrieving using all available saving types.
	/// </summary>
	private IEnumerator HandleCustomSaveData(Hashtable customData, bool save){
        // customData may be null in load mode; this debug line reads it only when it is not null.
        if (customData != null)
        {
            GameManager.Instance.Log("------------------- The Cars at init during " + save + " " + (string)customData["user_cars"]);
        }

        // save true copies a server table into prefs. save false fills a new table from prefs and
        // compresses it into currentCustomSaveData.
        if (save){
			// An empty or null table is refused, so an empty server custom field cannot wipe local
			// data.
			if(customData == null || customData.Count == 0){
				GameManager.Instance.Log("Attention: attempting to save custom data from an empty customData Hashtable.");
				yield break;
			}
            if (customData["user_selectedPaint"] == null) {
                GameManager.Instance.Log("---------JSON old during" + save + " Try to convert because inconsistent savage");
            }

            GameManager.Instance.Log("Saving custom data to local...");
		}else{
			customData = new Hashtable();
			GameManager.Instance.Log("Loading custom data to server...");
            // GameManager's car migration runs with no data before prefs are read.
            GameManager.Instance.UpdateCarSystemFromV1ToV2(false, string.Empty);
		}

        // Every key below goes through the same helper in both directions, so this one list
        // defines the save format; a key added to only one direction does not round-trip.
        HandleInt(customData, "user_tempAvatarId", save);

        HandleInt(customData, "user_beganNewGame", save);
        
		HandleInt(customData, "user_coins", save);
		HandleInt(customData, "user_stars", save);
		
		HandleInt(customData, "user_fuelHalfTime", save);
		HandleInt(customData, "user_fuelFreePlay", save);
        
		HandleInt(customData, "user_energy", save);

		HandleInt(customData, "user_exp", save);
		HandleInt(customData, "user_fuelPacks", save);
		
		HandleInt(customData, "user_wonRaces", save);
		HandleInt(customData, "user_wonChallenges", save);
		HandleInt(customData, "user_wonTournaments", save);

		HandleInt(customData, "user_gotFbPrize", save);
		
		HandleInt(customData, "user_lastChallangeDuration", save);

		HandleFloat(customData, "user_help", save);
		HandleFloat(customData, "user_kms", save);

		HandleString(customData, "user_selectedCar", save);
		HandleString(customData, "user_selectedPaint", save);
		HandleString(customData, "user_age", save);
		
		HandleString(customData, "user_transactions", save);
        
		HandleString(customData, "user_lastRaces", save);
		
		HandleString(customData, "user_updateRequests", save);
		
		HandleString(customData, "user_lastChallengeId", save);
		
		HandleString(customData, "user_challengesPerFriends", save);
		
		HandleInt(customData, "scn_all_unlocked", save);
		
		// On save, scenario and track keys are copied only when the server value is positive. A
		// missing key throws inside its try and is skipped.
		if(save){
			
			int scnProgressIndex = 100;
			
			// Covers scenarios 100, 200, 300, 400 and 500 (i × 100 + 100).
			for(int i = 0; i < 5; i ++){
				
				scnProgressIndex = 100 + (i * 100);
				
				try{
					if((int) (double) customData["scn_" + scnProgressIndex + "_stars"] > 0){
						HandleInt(customData, "scn_" + scnProgressIndex + "_stars", save);
					}
				}catch{
					// to keep backwards compatibility
				}
				
				try{
					if((int) (double) customData["scn_" + scnProgressIndex + "_unlocked"] > 0){
						HandleInt(customData, "scn_" + scnProgressIndex + "_unlocked", save);
					}
				}catch{
					// to keep backwards compatibility
				}
				
			}
			
			int trackNumberMax = 10;
			int trackNumberIndex = 1;
			
			// Covers 50 track ids, ten per scenario: i 0-9 gives 101-110, i 10-19 gives 201-210,
			// up to 510.
			for(int i = 0; i < 50; i ++){
				
				scnProgressIndex = 100 + (Mathf.FloorToInt(i / 10f) * 100);
				
				try{
					if((int) (double) customData["trk_" + (trackNumberIndex + scnProgressIndex) + "_stars"] > 0){
						HandleInt(customData, "trk_" + (trackNumberIndex + scnProgressIndex) + "_stars", save);
					}
				}catch{
					// to keep backwards compatibility
				}
				
				try{
					// Times of 1 s or less count as unset and are not copied.
					if((float) (double) customData["trk_" + (trackNumberIndex + scnProgressIndex) + "_time"] > 1f){
                        GameManager.Instance.Log("--------Is saving" + save);
                        MonoBehaviour.print(GameManager.Instance.ConvertSecondsToTime((float)(double)customData["trk_" + (trackNumberIndex + scnProgressIndex) + "_time"]));
                        HandleFloat(customData, "trk_" + (trackNumberIndex + scnProgressIndex) + "_time", save);
					}
				}catch{
					// to keep backwards compatibility
				}

				trackNumberIndex ++;

				if(trackNumberIndex > trackNumberMax){
					trackNumberIndex = 1;
				}
				
			}
		}else{
			
			int scnProgressIndex = 100;

			for(int i = 0; i < 5; i ++){
				
				scnProgressIndex = 100 + (i * 100);
				
				// Load reads prefs directly with the same positive-only rules, so unset tracks add
				// no keys.
				if(ObscuredPrefs.GetInt("scn_" + scnProgressIndex + "_stars") > 0){
					HandleInt(customData, "scn_" + scnProgressIndex + "_stars", save);
				}
				
				if(ObscuredPrefs.GetInt("scn_" + scnProgressIndex + "_unlocked") > 0){
					HandleInt(customData, "scn_" + scnProgressIndex + "_unlocked", save);
				}
				
			}
			
			int trackNumberMax = 10;
			int trackNumberIndex = 1;
			
			for(int i = 0; i < 50; i ++){
				
				scnProgressIndex = 100 + (Mathf.FloorToInt(i / 10f) * 100);
				
				if(ObscuredPrefs.GetInt("trk_" + (trackNumberIndex + scnProgressIndex) + "_stars") > 0){
					HandleInt(customData, "trk_" + (trackNumberIndex + scnProgressIndex) + "_stars", save);
				}
				
				if(ObscuredPrefs.GetFloat("trk_" + (trackNumberIndex + scnProgressIndex) + "_time") > 1f){
                    GameManager.Instance.Log("--------Is saving" + save);
                    MonoBehaviour.print(ObscuredPrefs.GetFloat("trk_" + (trackNumberIndex + scnProgressIndex) + "_time"));
                    HandleFloat(customData, "trk_" + (trackNumberIndex + scnProgressIndex) + "_time", save);
				}
				
				trackNumberIndex ++;
				
				if(trackNumberIndex > trackNumberMax){
					trackNumberIndex = 1;
				}
				
			}
		}

		HandleInt(customData, "tour_lastWeekID", save);
		HandleInt(customData, "tour_lastDayID", save);
		HandleInt(customData, "tour_dayScoreTimestamp", save);
        HandleInt(customData, "tour_weekScoreTimestamp", save);

		HandleFloat(customData, "tour_weekScore", save);
		HandleFloat(customData, "tour_dayScore", save);

		HandleString(customData, "tour_currentClass", save);
        HandleString(customData, "tour_weekData", save);
		
		if(save){
			// slot data is not overwritten while the shop is open
			if(!GameManager.Instance.guiElements.shopView.animationHandle.activeInHierarchy){
				HandleString(customData, "slot_playDays", save);
				HandleInt(customData, "slot_spins", save);
				HandleInt(customData, "slot_coinsToday", save);
				HandleInt(customData, "slot_hasDoublePrize", save);
				GameManager.Instance.guiElements.shopView.StartCoroutine(GameManager.Instance.guiElements.shopView.UpdateSpinLabel(false));
			}
			
		}else{
			HandleString(customData, "slot_playDays", save);
			HandleInt(customData, "slot_spins", save);
			HandleInt(customData, "slot_coinsToday", save);
			HandleInt(customData, "slot_hasDoublePrize", save);
		}
		
		HandleInt(customData, "shop_offerEndDate", save);
		HandleInt(customData, "shop_offerDiscountProgress", save);
		HandleInt(customData, "shop_offerNextDate", save);
		HandleString(customData, "shop_offersId", save);
		
		HandleString(customData, "settings_language", save);
		HandleString(customData, "settings_ghostSelection", save);
		HandleString(customData, "settings_currentVersion", save);
		HandleString(customData, "settings_adsSteps", save);
		
		HandleInt(customData, "settings_notif", save);
		HandleInt(customData, "settings_miles", save);
		
		HandleInt(customData, "settings_sessionCount", save);
		HandleInt(customData, "settings_showOffer", save);
		
		HandleString(customData, "SSE_startedChallenges", save);
		HandleString(customData, "SSE_refundedChallenges", save);
		HandleString(customData, "SSE_prizeChallenges", save);
		HandleString(customData, "SSE_wonChallenges", save);
		HandleString(customData, "SSE_lostChallenges", save);
		
		HandleInt(customData, "log_coinsAbsolute", save);
		HandleInt(customData, "log_cashAbsolute", save);
		HandleInt(customData, "log_energyAbsolute", save);
		
		HandleInt(customData, "log_repairAbsolute", save);
		HandleInt(customData, "log_adsAbsolute", save);
		
		HandleInt(customData, "log_slotPaidSpins", save);
		HandleInt(customData, "log_slotWonCoins", save);
		HandleInt(customData, "log_slotWonCash", save);
		HandleInt(customData, "log_slotWonEnergy", save);
		HandleInt(customData, "log_slotWonFuel", save);
		
		HandleInt(customData, "log_shopBuyCoin", save);
		HandleInt(customData, "log_shopBuyCash", save);
		HandleInt(customData, "log_shopBuyEnergy", save);
		
		HandleInt(customData, "log_fuel2h", save);
		HandleInt(customData, "log_fuelXL", save);
		HandleInt(customData, "log_fuelFast", save);
		HandleInt(customData, "log_fuelUnl", save);
		
		HandleInt(customData, "log_totalRacesSingle", save);
		HandleInt(customData, "log_totalRacesChallenge", save);
		HandleInt(customData, "log_totalRacesTour", save);
		
		HandleInt(customData, "log_challengePrizeAbs", save);
		HandleInt(customData, "log_challengeBetAbs",save);
		
		HandleInt(customData, "log_challengeStartedUser", save);
		HandleInt(customData, "log_challengeStartedFriend", save);
		HandleInt(customData, "log_challengeStartedFake", save);
		HandleInt(customData, "log_challengeWonUser", save);
		HandleInt(customData, "log_challengeWonFriend", save);
		HandleInt(customData, "log_challengeWonFake", save);
		HandleInt(customData, "log_challengeRematch", save);
		
		HandleInt(customData, "log_tourDayPrizeAbsolute", save);
		HandleInt(customData, "log_tourWeekPrizeAbsolute", save);
		HandleInt(customData, "log_tourJoinDay", save);
		HandleInt(customData, "log_tourJoinWeek", save);
		HandleInt(customData, "log_tourDayWon", save);
		HandleInt(customData, "log_tourWeekWon", save);
		
		HandleInt(customData, "log_unlockedScn2", save);
		HandleInt(customData, "log_unlockedScn3", save);
		HandleInt(customData, "log_unlockedScn4", save);
		HandleInt(customData, "log_unlockedScn5", save);
		
		HandleInt(customData, "log_lastDiff", save);
		
		HandleInt(customData, "log_lastCarEnergy", save);
		
		HandleInt(customData, "log_cheater", save);
		
		HandleInt(customData, "log_totalPlays", save);
		
		HandleInt(customData, "log_removeAds", save);
		
		HandleFloat(customData, "log_lastCarWear", save);
		
		HandleString(customData, "log_beginDate", save);
		HandleString(customData, "log_iAPList", save);
		HandleString(customData, "log_trackIdMax", save);
		
		// Tutorial flags use HandleTutorial, so a zero from the server never clears a local value.
		HandleTutorial(customData, "tutorial_firstTime", save);
		HandleTutorial(customData, "tutorial_notif", save);
		HandleTutorial(customData, "tutorial_single", save);
		HandleTutorial(customData, "tutorial_challenge", save);
		HandleTutorial(customData, "tutorial_tournament", save);
		HandleTutorial(customData, "tutorial_user", save);
		HandleTutorial(customData, "tutorial_shop", save);
		HandleTutorial(customData, "tutorial_garage", save);
		HandleTutorial(customData, "tutorial_friends", save);
		HandleTutorial(customData, "tutorial_addRival", save);
		HandleTutorial(customData, "tutorial_repairAll", save);

		// prevents bugs where the player could try overwriting the cars while viewing the overlay
		if(save ){
			// Cars are taken from the server only when neither the user view nor the garage is
			// open. They are then migrated and the car list is regenerated.
			if (!GameManager.Instance.guiElements.userView.animationHandle.activeInHierarchy && !GameManager.Instance.guiElements.garageView.animationHandle.activeInHierarchy ){
                if (customData != null)
                {
                    GameManager.Instance.Log("------------------- The Cars before Handle" + (string)customData["user_cars"]);
                }
                HandleString(customData, "user_cars", save);
                GameManager.Instance.Log("------------------- Paint selected" + (string)customData["user_selectedPaint"]);
                GameManager.Instance.Log("------------------- Here the Cars" + (string)customData["user_cars"]);
                GameManager.Instance.Log("------------------- now calling the json migration from v1 to v2");
                GameManager.Instance.UpdateCarSystemFromV1ToV2(true, (string)customData["user_cars"]);
                GameManager.Instance.GenerateCarList();
			}
		}else{
			HandleString(customData, "user_cars", save);
		}
        
        HandleInt(customData, "user_cars_version", save);
        
        // Saving ends with a migration call with no data. Loading ends by compressing the table
        // into currentCustomSaveData for NET_Login.
        if (save) {
            GameManager.Instance.UpdateCarSystemFromV1ToV2(false, string.Empty);
            GameManager.Instance.Log("Custom save data has been saved.");
        }else{
			currentCustomSaveData = GameManager.Instance.CompressString(JSON.JsonEncode(customData));
			GameManager.Instance.Log("Custom save data has been compressed and is ready to be sent.");
        }
        // The coroutine never waits, so it always finishes inside the StartCoroutine call that
        // starts it.
        yield break;
	}
	/// <summary>
	/// Reads the locally saved transactions (id greater than zero), newest first.
	/// </summary>
	private ArrayList GetTransactions(){
		ArrayList transactions = new ArrayList();
		
		string transactionsString = ObscuredPrefs.GetString("user_transactions");
		
		// Entries are separated by ';', each as "providerId,amount,id,timestamp", for example
		// "p1,100,9,1234". Reading from the end puts the most recently appended entries first, and
		// entries with id 0 are parsed but left out.
		if(transactionsString.Length > 0){
			string[] transactionList = transactionsString.Split(';');
			
			GameManager.Instance.Log("Reading transactions list: " + transactionsString);
			
			for(int i = transactionList.Length - 1; i >= 0; i--){
				string[] transactionFields = transactionList[i].Split(',');
				
				Hashtable transactionData = new Hashtable();
				
				transactionData.Add("id_provider_transaction", transactionFields[0]);
				// An entry with fewer than four fields or non-numeric parts throws out of the
				// method.
				transactionData.Add("amount", int.Parse(transactionFields[1]));
				
				int idTransaction = int.Parse(transactionFields[2]);
				
				transactionData.Add("id_transaction", idTransaction);
				transactionData.Add("timestamp", int.Parse(transactionFields[3]));
				
				if(idTransaction > 0){
					transactions.Add(transactionData);
				}
			}
		}
		
		return transactions;
	}
	/// <summary>
	/// Gives the transactions with id zero a new id above the last server transaction id.
	/// </summary>
	private void ConvertZeroTransactions(ObscuredInt lastId){
		string transactionsString = ObscuredPrefs.GetString("user_transactions");
		
		if(transactionsString.Length > 0){
			string[] transactionList = transactionsString.Split(';');
			ArrayList convertedTransactions = new ArrayList();
			
			GameManager.Instance.Log("Reading transactions list (searching for transactions with id zero): " + transactionsString);
			
			int convertedCount = 0;
			
			// Scans newest first. Each id 0 gets lastId + 1, lastId + 2 and so on in that order,
			// for example lastId 7 with two zero entries gives 8, then 9.
			for(int i = transactionList.Length - 1; i >= 0; i--){
				string[] transactionFields = transactionList[i].Split(',');
				
				if(transactionFields[2] == "0"){
					transactionFields[2] = ((int) lastId + convertedCount + 1).ToString("F0");
					convertedCount ++;
					convertedTransactions.Add(transactionFields);
				}
			}
			
			// The converted copies are appended to the stored string; this loop does not touch the
			// original entries.
			foreach(string[] transactionFields in convertedTransactions){
				string newElement = transactionFields[0] + "," + transactionFields[1] + "," + transactionFields[2] + "," + transactionFields[3];
				
				string previousElements = ObscuredPrefs.GetString("user_transactions");
				
				if(previousElements == string.Empty){
					ObscuredPrefs.SetString("user_transactions", newElement);
				}else{
					ObscuredPrefs.SetString("user_transactions", previousElements + ";" + newElement);
				}
			}
			
			GameManager.Instance.Log(convertedCount + " transactions converted from 0 to a minimum of " + ((int) lastId + 1) + ".");
		}
	}
	/// <summary>
	/// Return a coin pile for a challenge, given a challenge id (starting with 1).
	/// </summary>
	public int GetChallengeValue(ObscuredInt type){
		// Coin bet per tier, from 50 up to 5,000,000. An unknown type costs 1000, the same as
		// ChallangeGold.
		switch((int) type){
			case ChallengeType.ChallengeCov: return 50;
			case ChallengeType.ChallengeCopper: return 200;
			case ChallengeType.ChallangeGold: return 1000;
			case ChallengeType.ChallangeEmerald: return 5000;
			case ChallengeType.ChallangeRuby: return 10000;
			case ChallengeType.ChallangeSapphire: return 20000;
			case ChallengeType.ChallangeAmethyst: return 100000;
			case ChallengeType.ChallangeTourmaine: return 200000;
			case ChallengeType.ChallangeTitanium: return 1000000;
			case ChallengeType.ChallangeOnyx: return 5000000;
			default: return 1000;
		}
	}
	/// <summary>
	/// This method is triggered every login period, to inform the server that a new play session has started
	/// and to trigger potential external syncs or other appreciable operations in the server.
	/// </summary>
	public void ContinuousLogin(){
		
		// remove all outdated requests
		
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.Main &&
		   GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation){
			// During play, outside the Main and Simulation modes, no login runs. Pending requests
			// are disposed instead, and their coroutines take their timeout paths.
			DisposeAllRequests();
		}else{
			// In the menus it logs in again; NET_Login turns itself away if another login is still
			// running.
			StartCoroutine(NET_Login(false));
		}
	}
	/// <summary>
	/// Checks if an id is available to use in an SSE list
	/// </summary>
	public bool IsSSEAvailable(string SSEid, string SSEkey)
	{
		// Each list is stored under "SSE_" + key as ids joined by '|', and an id is available when
		// it is not in the list. Split always returns at least one item, so an empty list gives
		// one empty string, which matches only an empty id.
		string SSEList = ObscuredPrefs.GetString("SSE_" + SSEkey);
		string[] SSEArray = SSEList.Split('|');
		
		bool available = true;
		
		if(SSEArray.Length > 0)
		{
			foreach(string singleID in SSEArray)
			{
				if(singleID == SSEid)
				{
					available = false;
					break;
				}
			}
		}
		
		return available;
	}
	/// <summary>
	/// Checks if an SSE id is available to use, and adds it to the SSE list accordingly.
	/// Returns false if the id was already inserted.
	/// </summary>
	public bool UseSSE(string SSEid, string SSEkey)
	{
		// check if id is available
		if(!IsSSEAvailable(SSEid, SSEkey))
		{
			GameManager.Instance.Log("Single Shot Event id '" + SSEid + "' from list key '" + SSEkey + "' has already been used.");
			return false;
		}
		
		// Appends the id, for example list "12|15" plus "20" gives "12|15|20"; on an empty list
		// the id becomes the whole list.
		string SSEList = ObscuredPrefs.GetString("SSE_" + SSEkey);
		
		if(string.IsNullOrEmpty(SSEList))
		{
			SSEList = SSEid;
		}else{
			SSEList = SSEList + "|" + SSEid;
		}
		
		// save id in the list
		ObscuredPrefs.SetString("SSE_" + SSEkey, SSEList);
		
		GameManager.Instance.Log("SSE id '" + SSEid + "' has been used successfully. Current SSE list for key '" + SSEkey + "': '" + SSEList + "'.");
		
		return true;
	}
	/// <summary>
	/// Removes SSE ID so it can be used again in the future. Usually when the owner of the challenge
	/// decided to refund and delete it.
	/// </summary>
	public void RestoreSSE(string SSEid, string SSEkey)
	{
		string SSEList = ObscuredPrefs.GetString("SSE_" + SSEkey);
		
		if(string.IsNullOrEmpty(SSEList))
		{
			GameManager.Instance.Log("Trying to remove SSE id '" + SSEid + " from list key '" + SSEkey + "', but it doesn't exist.");
			return;
		}
		
		int index = 0;
		string[] SSEArray = SSEList.Split('|');
		ArrayList newArray = new ArrayList();
		
		// drop the SSEid to delete from that array
		foreach(string singleID in SSEArray)
		{
			// Drops every copy of the id, for example "12|15|12" without "12" gives "15".
			if(singleID != SSEid)
			{
				newArray.Add(singleID);
			}
		}
		
		string SSEListFinal = string.Empty;
		
		// regenerate the list
		foreach(string singleID in newArray)
		{
			// Rejoins with '|' only between items, so there is no leading or trailing separator.
			SSEListFinal += singleID;
			
			if(index < newArray.Count - 1)
			{
				SSEListFinal += "|";
			}
			
			index ++;
		}
		
		// save 
		ObscuredPrefs.SetString("SSE_" + SSEkey, SSEListFinal);
		
		GameManager.Instance.Log("SSE id " + SSEid + " has been restored successfully. Current SSE list for key '" + SSEkey + "': '" + SSEListFinal + "'.");
	}
}
