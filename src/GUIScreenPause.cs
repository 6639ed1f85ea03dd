using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

/* Script that handles the functionalities of the pause panel */

public class GUIScreenPause : MonoBehaviour
{

    #region PRIVATE_VARIABLES
    private GameObject animationHandle;     // Reference to the animation handle object

    [HideInInspector]
    public GUIAnimator animator;            // Reference to the GUIAnimator object
    #endregion

    #region EDITOR_VARIABLES
    [Header("Buttons")]
    public GameObject restartButton;        // Reference to the 'Restart race' button object
    public GameObject exitButton;           // Reference to the 'Exit race' button object

    [Header("Texts")]
    public Text textExit;                   // Reference to the 'Exit race' texts
    public Text textRestart;                // Reference to the 'Restart race' texts
    public Text textContinue;               // Reference to the 'Continue race' texts
    #endregion


    #region PRIVATE_METHODS
    void Awake()
    {
        // Cache components (this method is a MonoBehavior standard)
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator        = animationHandle.GetComponent<GUIAnimator>();
    }

    void Start()
    {
        // Initialization code here
        Localize();
    }

    void Localize()
    {
        textExit.text       = LanguageManager.Instance.GetLocalizedString("exit_title").ToUpper();
        textRestart.text    = LanguageManager.Instance.GetLocalizedString("retry").ToUpper();
        textContinue.text   = LanguageManager.Instance.GetLocalizedString("continue").ToUpper();
    }
    #endregion


    #region DELEGATED_METHODS
    /// <summary>
    /// Pauses the game and fades the UI in
    /// </summary>
    public void EnterPause()
    {
        // Pause the game
        GameManager.Instance.pauseManager.EnterPause(false);

        // Fade the Pause GUI in
        FadeIn();
    }


    /// <summary>
    /// Exits the race
    /// </summary>
    public void SelectExit()
    {
        // In Challenge mode, ask for confirmation before retiring from the race
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
        {               
            GameManager.Instance.guiElements.customPopup.Init(
                () => {

                    // Declining runs on this component, so the panel's GameObject must stay active
                    // until the request finishes. The popup is not closed here.
                    StartCoroutine(BackendManager.Instance.NET_DeclineChallengeFromRace(GameManager.Instance.currentLocalChallenge.idChallenge));

                },
                LanguageManager.Instance.GetLocalizedString("yes"),
                () => { GameManager.Instance.guiElements.customPopup.FadeOut(); },
                LanguageManager.Instance.GetLocalizedString("no"),
                LanguageManager.Instance.GetLocalizedString("pr_chal_askretire"),
                false
            );
        }
        else Exit();
    }

    /// <summary>
    /// Clears the previous-opponent data and resets previousProbability to -1 before the exit
    /// coroutine runs.
    /// </summary>
    public void Exit()
    {
        FadeOut();
        GameManager.Instance.previousOpponents.Clear();
        GameManager.Instance.previousOpponentsPaints.Clear();
        GameManager.Instance.previousProbability = -1;
        GameManager.Instance.guiElements.inGameView.FadeOut();
        StartCoroutine("DoSelectExit");
    }

    /// <summary>
    /// Looks up the player car by the name "Car_HUMAN" and the race manager by "StartGrid". Finding
    /// neither throws a null reference.
    /// </summary>
    private void SavePlayerKMs()
    {
        GameObject playerCar = GameObject.Find("Car_HUMAN");
        CarBehavior carBehavior = playerCar.GetComponent<CarBehavior>();
        carBehavior.SaveKMs();

        // Only Tournament mode also records tournament distance with a timestamp and runs a login
        // call on BackendManager.
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
        {
            GameObject start = GameObject.Find("StartGrid");
            RaceManager manager = start.GetComponent<RaceManager>();

            manager.UpdateTourKMs(TimeManager.Instance.GetTimestamp());
            BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false));
        }
    }


    /// <summary>
    /// Exits the current race without saving its results
    /// </summary>
    IEnumerator DoSelectExit()
    {
        // Distance is saved before the level load replaces the race scene objects that
        // SavePlayerKMs looks up.
        SavePlayerKMs();

        LogManager.Instance.SendLog(true);

        AkSoundEngine.PostEvent("race_end", GameManager.Instance.gameObject);
        AkSoundEngine.PostEvent("volume_env_off", GameManager.Instance.gameObject);

        // Saves race ended log
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
        {
            ObscuredPrefs.SetInt("log_totalRacesSingle", ObscuredPrefs.GetInt("log_totalRacesSingle") + 1);
            // Only single-race quits are counted and logged, tagged with the player level.
            GoogleAnalyticsV4.instance.LogEvent("Game Single", "Quit", GameManager.Instance.GetPlayerLevel().ToString(), 0);
        }
        GameManager.Instance.lastPalette = -1;

        // The interstitial is delayed 0.3 s by Invoke, so it can appear while the level is
        // loading.
        GoogleAdsManager.Instance.Invoke("ShowInterstitial", 0.3f);

        // The mode is captured before DoLoadLevel, which may reset currentGameMode; the menu to
        // show afterwards depends on this copy.
        GameManager.GameMode currentGameMode = GameManager.Instance.currentGameMode;

        // Reset game mode and load random race track
        yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.GetRandomRacetrack(), true, true, false));
        
        yield return new WaitForSecondsRealtime(0.2f);
        
        GameManager.Instance.CloseLoadingScreen(false);

        AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
        AkSoundEngine.PostEvent("volume_env_on", GameManager.Instance.gameObject);

        if (currentGameMode == GameManager.GameMode.SingleRace)
        {
            GameManager.Instance.guiElements.topBar.FadeIn();
            GameManager.Instance.guiElements.bottomBar.FadeIn();
            GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
            GameManager.Instance.guiElements.effectsVignette.FadeIn();

            // lastTrackNumberPlayed appears 1-based, so it is shifted to a 0-based scroller index;
            // track 3 becomes index 2.
            GameManager.Instance.guiElements.scrollerSelectTrack.FadeIn(GameManager.Instance.lastTrackNumberPlayed - 1);
        }
        else if (currentGameMode == GameManager.GameMode.Challenge)
        {
            GameManager.Instance.guiElements.topBar.FadeIn();
            GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
            GameManager.Instance.guiElements.effectsVignette.FadeIn();

            GameManager.Instance.guiElements.challengeView.FadeIn();
        }
        else if (currentGameMode == GameManager.GameMode.Tournament)
        {
            GameManager.Instance.guiElements.topBar.FadeIn();

            GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
            GameManager.Instance.guiElements.effectsVignette.FadeIn();

            GameManager.Instance.guiElements.tournamentView.FadeIn();
        }
    }


    /// <summary>
    /// Exits the current race and loads a new one
    /// </summary>
    public void SelectRestart()
    {
        // Saves race ended log
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
        {
            // Counted on restart as well as exit, but only for single races; a restart sends no
            // analytics event.
            ObscuredPrefs.SetInt("log_totalRacesSingle", ObscuredPrefs.GetInt("log_totalRacesSingle") + 1);
        }

        FadeOut();
        GameManager.Instance.guiElements.inGameView.FadeOut();
        
        StartCoroutine("DoSelectRestart");
    }

    /// <summary>
    /// Exits the current race and loads a new one
    /// </summary>
    IEnumerator DoSelectRestart()
    {
        SavePlayerKMs();

        LogManager.Instance.SendLog(true);

        AkSoundEngine.PostEvent("restart", GameManager.Instance.gameObject);

        GoogleAdsManager.Instance.Invoke("ShowInterstitial", 0.3f);

        // Reload the selected race track
        yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.selectedTrack.trackID, false, true, true));

        yield return new WaitForSecondsRealtime(0.2f);

        GameManager.Instance.CloseLoadingScreen(true);

        GUIScreenRace singleRaceView = GameManager.Instance.guiElements.singleRaceView;
        singleRaceView.viewMode = GUIScreenRace.ViewMode.Begin;
        singleRaceView.FadeIn();
        // Stores the 1-based trackNumber that the exit path later converts to an index.
        GameManager.Instance.lastTrackNumberPlayed = (int)GameManager.Instance.selectedTrack.trackNumber;

        AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
    }

    /// <summary>
    /// Closes the pause panel and returns to the race
    /// </summary>
    public void SelectContinue()
    {
        StartCoroutine("DoSelectContinue");
    }

    /// <summary>
    /// Coroutine that closes the pause panel and returns to the race
    /// </summary>
    IEnumerator DoSelectContinue()
    {
        FadeOut();
        // Waits the animator's fade time in realtime, since the game is paused, so the panel is
        // gone before play resumes.
        yield return new WaitForSecondsRealtime(animator.time);
        GameManager.Instance.pauseManager.ExitPause();

        AkSoundEngine.PostEvent("pause_end", GameManager.Instance.gameObject);
    }
    #endregion


    #region PUBLIC_METHODS
    /// <summary>
    /// Fades the UI panel in using the animator behavior specifications
    /// </summary>
    public void FadeIn()
    {
        // Challenges hide Restart, so a challenge can only be left through the retire
        // confirmation. The tutorial hides both buttons, leaving only Continue.
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
        {
            restartButton.SetActive(false);
            exitButton.SetActive(true);
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial)
        {
            restartButton.SetActive(false);
            exitButton.SetActive(false);
        }
        else
        {
            restartButton.SetActive(true);
            exitButton.SetActive(true);
        }

        animationHandle.SetActive(true);    // Starts the object's animation
        animator.DoFadeIn();                // Starts the animator
    }

    /// <summary>
    /// Fades the UI panel out using the animator behavior specifications
    /// </summary>
    public void FadeOut()
    {
        animator.DoFadeOut();               // Starts the animator
    }
    #endregion    
}
