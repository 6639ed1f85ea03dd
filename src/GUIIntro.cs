/*
 * Drives the title screen. PressStart first asks for the user's age through the age popup when
 * none is stored; then ContinueStart fades the intro out and either queues the tutorial info
 * pages, whose close starts the tutorial race, or shows the main menu and checks for the daily
 * slot spin. CheckSlotDailySpin keeps a comma-separated list of day numbers in ObscuredPrefs and,
 * on first use or a later day, adds one spin and opens the shop. FadeIn and ForceOpen show the
 * screen and move the loading panel to its bottom anchor, while FadeOut restores shadows and
 * resumes the environment sound when sound is enabled. Update routes the Android back button to
 * quitting the app.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Events;

public class GUIIntro : MonoBehaviour
{
    //Animator
    GameObject      animationHandle;
    GUIAnimator     animator;

    //Buttons Animator
    public GameObject   buttonsAnimationHandle;
    public GUIAnimator  buttonsAnimator;

    //Image effects
    public GUIImageShine logoShine;

    //Texts
    [Header("Texts")]
    public Text     introText;

    void Awake()
    {
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    void Start()
    {
        Localize();
    }

    void Localize()
    {
        introText.text          = LanguageManager.Instance.GetLocalizedString("pr_intro").ToUpper();
    }

    public void PressStart()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        // An empty or missing user_age means no age has been entered yet.
        if (string.IsNullOrEmpty(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("user_age")))
        {
            GameManager.Instance.guiElements.agePopup.Init(() =>
            {
                ClosePopupAndContinue();
            });
        }
        else
        {
            ContinueStart();
        }
    }

    void ClosePopupAndContinue()
    {
        // Ignores the age popup's confirm until some age text has been entered, leaving the popup
        // open.
        if (string.IsNullOrEmpty(GameManager.Instance.guiElements.agePopup.ageText.text)) return;

        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.agePopup.FadeOut();

        // Waits 0.3 seconds so the age popup's fade-out can run before the intro fades.
        Invoke("ContinueStart", 0.3f);
    }

    void ContinueStart()
    {
        FadeOut();

        // A value of zero is treated as the first time the game is played.
        if(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
        {
            //First time playing!
            GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_1"), string.Empty, null, string.Empty);
            // Fills two placeholders, the literal 3 and tutorialTime formatted with N0, so 1500
            // becomes 1,500 under an English culture.
            GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Format(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_2_2p"), "3", GameManager.Instance.tutorialTime.ToString("N0")), string.Empty, GameManager.Instance.tutorialRace, string.Empty);
            GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_3"), LanguageManager.Instance.GetLocalizedString("pr_tut_intro_4"), GameManager.Instance.tutorialAcceleration, string.Empty);
            // Only this last page gets a button label; Init hides the buttons on the earlier
            // pages.
            GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_5"), LanguageManager.Instance.GetLocalizedString("pr_tut_intro_6"), GameManager.Instance.tutorialBrake, LanguageManager.Instance.GetLocalizedString("pr_label_begin"));
            GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, () =>
            {
                StartTutorialRace();
            });
        }
        else
        {
            //No longer first time!
            GameManager.Instance.guiElements.effectsCheckboard.FadeIn();

            // A login type of exactly "30" opens main menu page 1; any other value opens page 0.
            if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("user_loginType") == "30")
            {
                GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(1);
            }
            else
            {
                GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(0);
            }

            //Daily check
            CheckSlotDailySpin();
        }
    }

    void StartTutorialRace()
    {
        AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
        AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
        GameObject.Find("StartGrid").GetComponent<RaceManager>().Invoke("BeginRace", 1f);
    }

    public void PressOptions()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        FadeOutButtons();

        GameManager.Instance.guiElements.optionsView.FadeIn();
    }

    void CheckSlotDailySpin()
    {
        bool properInitialization = false;

        //Check Slot bonuses of the day
        string slotPlayDaysString = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("slot_playDays");
        // Split on an empty string yields one empty entry; the parse loop below is skipped in that
        // case, so it never parses that entry.
        string[] slotPlayDaysArray = slotPlayDaysString.Split(',');

        //Get lastest day played
        int lastDayPlayed = 0;
        if (!string.IsNullOrEmpty(slotPlayDaysString))
        {
            foreach (string day in slotPlayDaysArray)
            {
                // int.Parse throws if a stored entry is not a whole number.
                if (int.Parse(day) > lastDayPlayed)
                {
                    lastDayPlayed = int.Parse(day);
                }
            }
        }

        //Get current day
        System.DateTime tmpDateTime = TimeManager.Instance.GetDateTime();
        // Day number = year × 365 + day of year, so it rises by one from day to day within a year
        // and by 365 between the same day of consecutive years.
        int currentDay = tmpDateTime.Year * 365 + tmpDateTime.DayOfYear;

        //Start variable, if first time using
        if (lastDayPlayed == 0)
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("slot_playDays", currentDay.ToString());

            properInitialization = true;
        }

        //Add day to play days
        bool isNewDay = true;

        //Disable only when same day still playing
        foreach (string day in slotPlayDaysArray)
        {
            // The day counts as already played only when its exact string is in the stored list.
            if (day == currentDay.ToString())
            {
                isNewDay = false;
                break;
            }
        }

        if (isNewDay)
        {
            if (string.IsNullOrEmpty(slotPlayDaysString))
            {
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("slot_playDays", currentDay.ToString());
            }
            else
            {
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("slot_playDays", slotPlayDaysString + "," + currentDay.ToString());
            }

            //If is a new day. Reset coins played today
            if (currentDay > lastDayPlayed)
            {
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("slot_coinsToday", 0);
                GameManager.Instance.Log("Coins played today has been reset.");
                
                properInitialization = true;
            }
        }
        else
        {
            GameManager.Instance.Log("Already received today's Daily Spin.");
        }

        if (properInitialization)
        {
            //Set bonus
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("slot_spins", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("slot_spins") + 1);
            GoogleAnalyticsV4.instance.LogEvent("Slot", "Free spin", GameManager.Instance.GetPlayerLevel().ToString(), 0);
            GameManager.Instance.Log("Received a Daily Spin. Player has now " + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("slot_spins") + " total spins.");

            // The input blocker stays on for the 0.3 seconds until OpenShop turns it off and opens
            // the shop with forceCoinPrize set.
            GameManager.Instance.guiElements.inputBlocker.SetActive(true);
            Invoke("OpenShop", 0.3f);
        }
    }

    void OpenShop()
    {
        GameManager.Instance.guiElements.shopView.forceCoinPrize = true;
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
        GameManager.Instance.guiElements.shopView.FadeIn(true);
    }

    public void FadeInButtons()
    {
        buttonsAnimator.DoFadeIn();
    }

    public void FadeOutButtons()
    {
        buttonsAnimator.DoFadeOut();
    }

    /// <summary>
    /// Same as FadeIn, except that it uses animator.SetTarget instead of DoFadeIn and posts no
    /// environment_off event.
    /// </summary>
    public void ForceOpen()
    {
        GameManager.Instance.DisableShadows();

        GameManager.Instance.guiElements.loadingPanel.SetBottom();

        animationHandle.gameObject.SetActive(true);
        animator.SetTarget();

        logoShine.visible = true;
    }

    public void FadeIn()
    {
        GameManager.Instance.DisableShadows();

        GameManager.Instance.guiElements.loadingPanel.SetBottom();

        animationHandle.SetActive(true);
        animator.DoFadeIn();

        logoShine.visible = true;
        AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
    }

    public void FadeOut()
    {
        GameManager.Instance.EnableShadows();

        GameManager.Instance.guiElements.loadingPanel.FadeOutLeft();

        animator.DoFadeOut();

        logoShine.visible = false;
        // environment_on is posted only when settings_sound is 1.
        if (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("settings_sound") == 1) AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
    }

    void Update()
    {
        // Each frame, the intro's animator and a quit callback are handed to GameManager's
        // back-button handler.
        GameManager.Instance.HandleAndroidBackButton(animator, delegate ()
        {
            Application.Quit();
        });
    }
}
