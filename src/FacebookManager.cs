/*
 * Wraps the Facebook SDK in a single shared instance. Awake initializes the SDK, and OnInit
 * reloads profile data when a session already exists. Login needs a stored login id; it shows a
 * blocker and popup, then requests read permissions after a half-second delay. OnAuth and
 * OnUserDataLoaded carry the chain on, filling userData and then either starting a backend login
 * or closing the popup. loginSequenceComplete and repeatLogin are the state other code reads to
 * follow that sequence. The other methods log analytics events, send app requests, write
 * backend-supplied profile fields to ObscuredPrefs and open a page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Facebook.Unity;
using UnityEngine.Advertisements;
using CodeStage.AntiCheat.ObscuredTypes;

public class FacebookManager : MonoBehaviour
{
    [HideInInspector]
        public static FacebookManager Instance = null;

    /// <summary>
    /// Static, so it outlives the instance; any later FacebookManager finds it set and destroys its
    /// own GameObject in Awake.
    /// </summary>
    private static bool _instantiated;

    /// <summary>
    /// Passed as the form data of the Graph request in LoadUserData.
    /// </summary>
    private IDictionary<string, string> formData;

    [HideInInspector]
    public FacebookManager.UserData userData;

    [HideInInspector]
    public ObscuredBool loginSequenceComplete = new ObscuredBool(false);

    /// <summary>
    /// Set true only by Login when it starts an interactive login; OnUserDataLoaded reads it to
    /// choose between starting a backend login and just closing the popup.
    /// </summary>
    public ObscuredBool repeatLogin = new ObscuredBool(false);

    private static UnityEngine.Events.UnityAction callbackFB;

    private static UnityEngine.Events.UnityAction callbackNoFB;

    [Serializable]
    public class UserData
    {
        public ObscuredString id;
        public ObscuredString accessToken;
        public ObscuredString firstName;
        public ObscuredString lastName;
        public ObscuredString gender;
        public ObscuredString locale;
        public ObscuredString birthday;
        public ObscuredString email;
    }

    void Awake()
    {
        // Only one instance of this should be instantiated
        if (_instantiated)
        {
            Destroy(gameObject);
            return;
        }
        _instantiated = true;
        Instance = this;

        // Init is skipped when the SDK is already initialized; OnFocusChanged is passed as the
        // hide-Unity callback, so the input blocker follows focus changes during SDK dialogs.
        if (!FB.IsInitialized)
            FB.Init(OnInit, OnFocusChanged);
    }

    /// <summary>
    /// Init callback, also reached after a resume through OnApplicationPause. With an existing
    /// session it marks the sequence complete and fetches the profile; repeatLogin is left as it
    /// is, so OnUserDataLoaded closes the popup unless an earlier Login set it.
    /// </summary>
    private void OnInit()
    {
        if (FB.IsInitialized)
        {
            GameManager.Instance.Log("Correctly initialized FB SDK.");

            // Records an app activation for Facebook app events.
            FB.ActivateApp();

            if (FB.IsLoggedIn)
            {
                loginSequenceComplete = true;

                GameManager.Instance.Log("User already logged in with FB. Now attempting to update user data...");

                LoadUserData();

                return;
            }
            else
            {
                GameManager.Instance.Log("User is not logged in to FB.");

                return;
            }
        }
        else
        {
            GameManager.Instance.Log("Failed to initialize FB SDK.");

            return;
        }
    }

    /// <summary>
    /// Entry point for interactive login. It returns without effect while BackendManager is already
    /// logging in, and also when no user_idLogin is stored, so a Facebook login needs an existing
    /// backend id.
    /// </summary>
    public void Login()
    {
        if (BackendManager.Instance.doingLogin)
            return;

        GameManager.Instance.Log("Try to connect FB with id: " + ObscuredPrefs.GetString("user_idLogin"));

        if (string.IsNullOrEmpty(ObscuredPrefs.GetString("user_idLogin")))
        {
            GameManager.Instance.Log("Cannot connect to FB: player doesn't have an ID Login yet.");

            return;
        }

        if (FB.IsInitialized)
        {
            if (!FB.IsLoggedIn)
            {
                // Marks this as an interactive login, so the profile load that follows starts a
                // backend login that overwrites save data.
                repeatLogin = true;
                loginSequenceComplete = false;

                GameManager.Instance.Log("Attempting login with FB...");

                GameManager.Instance.guiElements.inputBlocker.SetActive(true);
                GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_login_connecting"), false);

                // DoLogin is invoked by name after 0.5 s, so the blocker and popup are shown
                // before the SDK dialog opens; renaming DoLogin without updating this string
                // breaks the call.
                Invoke("DoLogin", 0.5f);
                return;
            }
            else
            {
                GameManager.Instance.Log("User already logged in with FB. Now attempting to update user data...");

                loginSequenceComplete = true;

                LoadUserData();
                return;
            }
        }
        else
        {            
            GameManager.Instance.Log("FB SDK is not inited.");

            // Even without an SDK the sequence is marked complete, so loginSequenceComplete does
            // not stay false.
            loginSequenceComplete = true;

            return;
        }
    }

    private void DoLogin()
    {
        // Asks for profile, email and friend-list read permissions; the result arrives in OnAuth.
        List<string> permissions = new List<string>();
        permissions.Add("public_profile");
        permissions.Add("email");
        permissions.Add("user_friends");

        FB.LogInWithReadPermissions(permissions, OnAuth);
    }

    private void LoadUserData()
    {
        // Graph request for the current user's id, names, gender, email and locale; the result
        // goes to OnUserDataLoaded.
        FB.API("me?fields=id,first_name,last_name,gender,email,locale", HttpMethod.GET, OnUserDataLoaded, formData);
    }

    public void OpenInvitePopup()
    {
        if (FB.IsInitialized)
        {
            if (FB.IsLoggedIn)
            {
                Uri link = new Uri("https://fb.me/YOUR_APP_LINK_ID");
                // Opens the SDK's mobile app invite dialog for this link, and only when the user
                // is logged in.
                FB.Mobile.AppInvite(link, null, null);
            }
            else
            {
                GameManager.Instance.Log("User is not logged in.");
            }
        }
        else
        {
            GameManager.Instance.Log("FB SDK is not inited.");
        }
    }

    /// <summary>
    /// Sends an app request to the given ids and shows a please-wait popup, which OnRequestSent
    /// later replaces or fades out. Without an initialized SDK or a session it only logs.
    /// </summary>
    public void SendRequest(string[] ids)
    {
        if (!FB.IsInitialized)
        {
            GameManager.Instance.Log("Cannot send invites: FB SDK is not inited.");

            return;
        }

        if (FB.IsLoggedIn)
        {
            GameManager.Instance.Log("Sending invites...");

            FB.AppRequest(
                "Join the race!",
                ids,
                null,
                null,
                null,
                null,
                "Pocket Rush",
                OnRequestSent
            );

            GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);
        }
        else
        {
            GameManager.Instance.Log("Cannot send invites: user not logged in.");

            return;
        }
    }

    /// <summary>
    /// Each logging method from here on returns without sending anything when the SDK is not
    /// initialized; LogPurchase attaches the product id as its only extra parameter.
    /// </summary>
    public void LogPurchase(string productID, float price, string currency)
    {
        if (!FB.IsInitialized)
        {
            return;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters["product_id"] = productID;

        FB.LogPurchase(price, currency, parameters);
    }

    public void LogVideoAd()
    {
        if (!FB.IsInitialized)
        {
            return;
        }

        // Logs the SDK's standard content-view event name with a value of 1.
        FB.LogAppEvent("fb_mobile_content_view", 1.0f, null);
    }

    public void LogChallengeRace()
    {
        if (!FB.IsInitialized)
        {
            return;
        }

        FB.LogAppEvent("Challenge", 1.0f, null);
    }

    public void LogTournamentRace()
    {
        if (!FB.IsInitialized)
        {
            return;
        }

        FB.LogAppEvent("Tournament", 1.0f, null);
    }

    public bool IsInited()
    {
        return FB.IsInitialized;
    }

    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// Login callback. loginSequenceComplete is set before the outcome is checked, so it is true
    /// after success, cancel or error alike. Success is judged by FB.IsLoggedIn, not by fields of
    /// result.
    /// </summary>
    private void OnAuth(ILoginResult result)
    {
        loginSequenceComplete = true;

        if (FB.IsLoggedIn)
        {
            GameManager.Instance.Log("Correctly logged in with FB. Now attempting to load user data...");

            GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_login_connected") + "\n" + LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);

            LoadUserData();
        }
        else
        {
            // Every failure path hides the blocker here, because LoadUserData will not run to do
            // it later.
            GameManager.Instance.guiElements.inputBlocker.SetActive(false);

            if (result.Cancelled)
            {
                // Cancel shows a popup whose OK button fades the popup out.
                GameManager.Instance.guiElements.customPopup.Init(delegate 
                    { 
                        GameManager.Instance.guiElements.customPopup.FadeOut();
                    }, 
                    LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_login_canceled"), false);

                GameManager.Instance.Log("Login with FB canceled by user.");
            }
            else
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_login_failed_1p"), result.Error), true);

                    GameManager.Instance.Log("Failed to login with FB. Error:\n" + result.Error);
                }
                else
                {
                    // With no error text, the failure message is formatted with a fixed "unknown
                    // error" string.
                    GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_login_failed_1p"), "unknown error"), true);

                    GameManager.Instance.Log("Failed to log in with FB due to an unknown error.");
                }
            }
        }
    }

    /// <summary>
    /// Cancel just fades out the please-wait popup, an error replaces it with a failure message,
    /// and success shows a popup with an OK button that fades it.
    /// </summary>
    private void OnRequestSent(IAppRequestResult result)
    {
        if (result.Cancelled)
        {
            GameManager.Instance.Log("Invite request canceled by user.");

            GameManager.Instance.guiElements.customPopup.FadeOut();
        }
        else
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                GameManager.Instance.Log("Error while sending an invite to selected friends. Error:\n" + result.Error);

                GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_friend_invite_failed"), result.Error), true);
            }
            else
            {
                GameManager.Instance.Log("Successfully sent an invite to selected friends.");

                GameManager.Instance.guiElements.customPopup.Init(delegate
                    {
                        GameManager.Instance.guiElements.customPopup.FadeOut();
                    }, 
                LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_friend_invite_success"), false);
            }
        }
    }

    /// <summary>
    /// Profile callback, reached from OnInit, Login and OnAuth. Cancel and error both hide the
    /// blocker and show the login-failed popup.
    /// </summary>
    private void OnUserDataLoaded(IGraphResult result)
    {
        if (result.Cancelled)
        {
            GameManager.Instance.guiElements.inputBlocker.SetActive(false);

            GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_login_failed_1p"), result.Error), true);

            GameManager.Instance.Log("Retrieving user data has been canceled.");

            return;
        }
        else
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                GameManager.Instance.guiElements.inputBlocker.SetActive(false);

                GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_login_failed_1p"), result.Error), true);

                GameManager.Instance.Log("Failed retrieving user data from FB. Error:\n" + result.Error);

                return;
            }
            else
            {
                // Each field is read in its own try, so a missing key or null value leaves only
                // that field unchanged while the rest still load; the token comes from
                // AccessToken.CurrentAccessToken, not from the Graph result.
                try
                {
                    userData.id = result.ResultDictionary["id"].ToString();
                }
                catch { }

                try
                {
                    userData.accessToken = AccessToken.CurrentAccessToken.TokenString;
                }
                catch { }

                try
                {
                    userData.firstName = result.ResultDictionary["first_name"].ToString();
                }
                catch { }

                try
                {
                    userData.lastName = result.ResultDictionary["last_name"].ToString();
                }
                catch { }

                try
                {
                    userData.gender = result.ResultDictionary["gender"].ToString();
                }
                catch { }

                try
                {
                    userData.locale = result.ResultDictionary["locale"].ToString();
                }
                catch { }

                try
                {
                    userData.email = result.ResultDictionary["email"].ToString();
                }
                catch { }

                GameManager.Instance.Log("FB user data loaded.");

                // After an interactive Login, BackendManager is told to overwrite save data and
                // its NET_Login coroutine is started on BackendManager itself; otherwise the popup
                // and blocker are closed.
                if (repeatLogin)
                {
                    BackendManager.Instance.overwriteSaveData = true;
                    BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false));
                }
                else
                {
                    ClosePopup();
                }
            }
        }

    }

    private void OnInvitableFriendsLoaded(IGraphResult result)
    {
    }

    /// <summary>
    /// Stores Facebook fields from a Hashtable (keys id_fb and fb_*) in ObscuredPrefs. Nothing is
    /// written unless id_fb is a non-empty string; a missing or non-string id leaves fbID empty,
    /// because the failing cast is caught.
    /// </summary>
    public void SaveFBUserData(Hashtable FBdata)
    {
        GameManager.Instance.Log("Saving FB data locally...");

        string fbID = string.Empty;

        try
        {
            fbID = (string)FBdata["id_fb"];
        }
        catch { }

        if (!string.IsNullOrEmpty(fbID))
        {
            // Each key is written in its own try so one bad value does not stop the others; Save
            // then flushes them together.
            try
            {
                ObscuredPrefs.SetString("user_fbId", fbID);
            }
            catch { }

            try
            {
                ObscuredPrefs.SetString("user_fbAccessToken", (string)FBdata["fb_access_token"]);
            }
            catch { }

            try
            {
                ObscuredPrefs.SetString("user_fbFirstName", (string)FBdata["fb_first_name"]);
            }
            catch { }

            try
            {
                ObscuredPrefs.SetString("user_fbLastName", (string)FBdata["fb_last_name"]);
            }
            catch { }

            try
            {
                ObscuredPrefs.SetString("user_fbGender", (string)FBdata["fb_gender"]);
            }
            catch { }

            try
            {
                ObscuredPrefs.SetString("user_fbLocale", (string)FBdata["fb_locale"]);
            }
            catch { }

            try
            {
                ObscuredPrefs.SetString("user_fbBirthday", (string)FBdata["fb_birthday"]);
            }
            catch { }

            try
            {
                ObscuredPrefs.SetString("user_fbEmail", (string)FBdata["fb_email"]);
            }
            catch { }

            ObscuredPrefs.Save();

            //Analytics operations
            try
            {
                // "female" is tested before "male" because "female" contains "male". For example,
                // "Female" lowers to "female" and takes the first branch, "male" matches only the
                // second, and anything else counts as Unknown.
                if (ObscuredPrefs.GetString("user_fbGender").ToString().ToLower().Contains("female"))
                {
                    Analytics.SetUserGender(Gender.Female);
                }
                else if (ObscuredPrefs.GetString("user_fbGender").ToString().ToLower().Contains("male"))
                {
                    Analytics.SetUserGender(Gender.Male);
                }
                else
                {
                    Analytics.SetUserGender(Gender.Unknown);
                }
                    
                // The Facebook id also becomes the analytics user id.
                Analytics.SetUserId(ObscuredPrefs.GetString("user_fbId"));

                string bDay = ObscuredPrefs.GetString("user_fbBirthday");

                // The last four characters are parsed as the year, so "04/15/1990" gives 1990.
                // Shorter strings are skipped, and a non-numeric tail throws into the catch after
                // gender and id are already set.
                if (bDay.Length >= 4)
                {
                    Analytics.SetUserBirthYear(int.Parse(bDay.Substring(bDay.Length - 4)));
                }
            }
            catch { }

            // Refreshes the main menu's Facebook indicator once the data is saved.
            GameManager.Instance.guiElements.scrollerMainMenu.CheckFBBubble(true);

            GameManager.Instance.Log("Facebook data saved locally.");
        }
    }

    /// <summary>
    /// Hides the blocker but fades the popup only when it is not waiting for the user, so popups
    /// with an OK button stay up.
    /// </summary>
    public void ClosePopup()
    {
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);

        if(!GameManager.Instance.guiElements.customPopup.waitingForUserResponse)
            GameManager.Instance.guiElements.customPopup.FadeOut();
    }

    /// <summary>
    /// On Android with the Facebook app installed, opens the page through the app's URL scheme, and
    /// an exception there falls through to the web page. The &amp;&amp; keeps
    /// IsAndroidFBAppPresent, which uses Android JNI classes, off other platforms.
    /// </summary>
    public void PressLike()
    {        
        if(Application.platform == RuntimePlatform.Android && IsAndroidFBAppPresent())
        {
            try
            {
                Application.OpenURL("fb://page/YOUR_PAGE_ID");

                return;
            }
            catch { }
        }            

        Application.OpenURL("https://www.fb.me/redBitgames");
    }

    /// <summary>
    /// Asks the Android PackageManager through JNI for the installed packages (flags 0) and
    /// compares each package name with the Facebook app's package. Each PackageInfo wrapper is
    /// disposed after it is read, and the loop returns true on the first match.
    /// </summary>
    private bool IsAndroidFBAppPresent()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

        AndroidJavaObject appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);

        int packageCount = appList.Call<int>("size");

        for(int i=0; i<packageCount; i++)
        {

            AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get", i);

            string packageName = appInfo.Get<string>("packageName");
            appInfo.Dispose();

            if(packageName.CompareTo("com.facebook.katana")==0)
            {
                return true;
            }
        }

        return false;
    }
    
    private bool isiOSFbAppPresent()
    {
        return false;
    }
    
    /// <summary>
    /// Hide-Unity callback from FB.Init: blocks input while the game loses focus to an SDK dialog
    /// and unblocks it when focus returns.
    /// </summary>
    private void OnFocusChanged(bool focus)
    {
        if (!focus)
        {
            GameManager.Instance.guiElements.inputBlocker.SetActive(true);
        }
        else
        {
            GameManager.Instance.guiElements.inputBlocker.SetActive(false);            
        }        
    }

    /// <summary>
    /// pauseStatus false means the app is resuming: the activation is logged again, or
    /// initialization is retried if it never succeeded.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(OnInit, OnFocusChanged);
            }
        }
    }
}
