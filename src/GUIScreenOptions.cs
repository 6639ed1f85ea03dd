/*
 * Settings screen that reads and writes player options in ObscuredPrefs and shows them with switch
 * sprites and localized labels. FadeIn hides the bars, sends the previous page away, syncs the
 * switches from prefs and records the graphics quality. Each toggle method plays a click sound,
 * changes its pref and updates its own sprite or label. Music, sound and language changes take
 * effect at once, while a quality change is applied only when closing. Closing, by button or back
 * key, runs DoClose, which applies a changed quality behind a wait popup before FadeOut brings the
 * previous page back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIScreenOptions : MonoBehaviour
{

    [Header("Switch sprites")]
    public Sprite switchOn;     // Switch icon
    public Sprite switchOff;    // Switch icon

    [Header("Switch image elements")]
    public Image bgmSwitch;                 // Switch reference
    public Image sfxSwitch;                 // Switch reference
    public Image notifSwitch;               // Switch reference


    [Header("Text elements")]
    public Text languageText;               // Language button label
    public Text qualityText;                // Quality button label
    public Text lengthText;                 // Units button label

    [Header("Restore button")]
    public GameObject restoreButton;        // Button restore transactions

    [Header("Localizable text")]
    public Text textTitleSettings;
    public Text textVersion;
    public Text textMusic;
    public Text textSound;
    public Text textLanguage;
    public Text textQuality;
    public Text textUnits;
    public Text textRestore;
    public Text textRestoreButton;
    public Text textPrivacy;
    public Text textView;
    public Text textContact;
    public Text textGo;
    public Text textNotifications;

    #region PRIVATE_VARIABLES
    private CanvasGroup group;
    private GameObject animationHandle;
    private GUIAnimator animator;

    /// <summary>
    /// Quality pref captured in FadeIn; DoClose compares it with the current pref to decide whether
    /// graphics must be reapplied.
    /// </summary>
    private int currentQuality;
    #endregion


    #region PRIVATE_METHODS
    /// <summary>
    /// Expects a child named AnimationHandle carrying a GUIAnimator; if that child is missing, Find
    /// returns null and the gameObject access throws.
    /// </summary>
    private void Awake()
    {
        // Cache components (this method is a MonoBehavior standard)
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();

        // The restore-purchases button object is destroyed as soon as the screen wakes, so it is
        // never shown.
        Destroy(restoreButton);
    }

    private void Start()
    {
        // Initialization code here
        Localize();


    }

    private void Localize()
    {
        textTitleSettings.text = LanguageManager.Instance.GetLocalizedString("settings").ToUpper();
        // Application.version fills the localized version format, then the Android build number is
        // appended in parentheses, e.g. build 45 adds " (45)".
        textVersion.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_settings_version_1p"), Application.version);
        textVersion.text += " (" + GameManager.Instance.androidBuildNumber + ")";
        textMusic.text = LanguageManager.Instance.GetLocalizedString("music");
        textSound.text = LanguageManager.Instance.GetLocalizedString("audio_effects");
        textLanguage.text = LanguageManager.Instance.GetLocalizedString("language");
        textQuality.text = LanguageManager.Instance.GetLocalizedString("pr_settings_quality");
        textUnits.text = LanguageManager.Instance.GetLocalizedString("pr_settings_unit");
        textPrivacy.text = LanguageManager.Instance.GetLocalizedString("pr_settings_privacy");
        textView.text = LanguageManager.Instance.GetLocalizedString("pr_settings_view");
        textContact.text = LanguageManager.Instance.GetLocalizedString("support");
        textGo.text = LanguageManager.Instance.GetLocalizedString("contact_us");
        textNotifications.text = LanguageManager.Instance.GetLocalizedString("push_notifications");

        // These labels depend on stored prefs as well as on language, so they are filled here and
        // refreshed again by SetupScreen each time the screen opens.
        SetLanguageLabel();
        SetQualityLabel();
        SetUnitsLabel();
    }

    /// <summary>
    /// Show current options settings
    /// </summary>
    void SetupScreen()
    {
        // Music switch
        if (ObscuredPrefs.GetInt("settings_music") == 1)
            bgmSwitch.sprite = switchOn;
        else
            bgmSwitch.sprite = switchOff;

        // SFX switch
        if (ObscuredPrefs.GetInt("settings_sound") == 1)
            sfxSwitch.sprite = switchOn;
        else
            sfxSwitch.sprite = switchOff;

        // Push notification switch
        if (ObscuredPrefs.GetInt("settings_notif") == 1)
            notifSwitch.sprite = switchOn;
        else
            notifSwitch.sprite = switchOff;

        // Each switch above shows on only when its pref is exactly 1; any other stored value shows
        // off.
        SetLanguageLabel();
        SetQualityLabel();
        SetUnitsLabel();
    }
    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    /// Turns background music on or off
    /// </summary>
    public void SwitchBGM()
    {
        // Toggle rule: a stored 1 becomes 0 and anything else becomes 1, so an unexpected value
        // counts as off and the first press turns music on. Sprite, pref and sound event change
        // together.
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        // BGM switch on
        if (ObscuredPrefs.GetInt("settings_music") == 1)
        {
            bgmSwitch.sprite = switchOff;      // Switch sprite
            ObscuredPrefs.SetInt("settings_music", 0);
            AkSoundEngine.PostEvent("bgm_off", GameManager.Instance.gameObject);
        }
        // BGM switch off
        else
        {
            bgmSwitch.sprite = switchOn;       // Switch sprite
            ObscuredPrefs.SetInt("settings_music", 1);
            AkSoundEngine.PostEvent("bgm_on", GameManager.Instance.gameObject);
        }
    }

    /// <summary>
    /// Turns sound effects on or off
    /// </summary>
    public void SwitchSFX()
    {
        // Same toggle rule as SwitchBGM; turning effects on also posts environment_off right after
        // sfx_on.
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        // SFX switch on
        if (ObscuredPrefs.GetInt("settings_sound") == 1)
        {
            sfxSwitch.sprite = switchOff;    // Switch sprite
            ObscuredPrefs.SetInt("settings_sound", 0);
            AkSoundEngine.PostEvent("sfx_off", GameManager.Instance.gameObject);
        }
        // SFX switch off
        else
        {
            sfxSwitch.sprite = switchOn;     // Switch sprite
            ObscuredPrefs.SetInt("settings_sound", 1);
            AkSoundEngine.PostEvent("sfx_on", GameManager.Instance.gameObject);
            AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
        }
    }

    public void SwitchNotification()
    {
        // Flips settings_notif by the same 1-versus-anything rule; unlike the audio toggles, no
        // further sound event follows the click.
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        if (ObscuredPrefs.GetInt("settings_notif") == 1)
        {
            notifSwitch.sprite = switchOff;    // Switch sprite
            ObscuredPrefs.SetInt("settings_notif", 0);
        }
        else
        {
            notifSwitch.sprite = switchOn;     // Switch sprite
            ObscuredPrefs.SetInt("settings_notif", 1);
        }
    }

    /// <summary>
    /// Switches between languages
    /// </summary>
    public void SwitchLanguage()
    {
        // Codes advance through a fixed ring of eleven: en, de, fr, es, it, ru, zh, ja, ar, pt,
        // ko, then back to en. A code outside the ring matches no case and stays unchanged, yet
        // the label and SetLanguage still run.
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        // Checks current language and sets next
        switch (ObscuredPrefs.GetString("settings_language"))
        {
            case "en":      ObscuredPrefs.SetString("settings_language", "de");     break;
            case "de":      ObscuredPrefs.SetString("settings_language", "fr");     break;
            case "fr":      ObscuredPrefs.SetString("settings_language", "es");     break;
            case "es":      ObscuredPrefs.SetString("settings_language", "it");     break;
            case "it":      ObscuredPrefs.SetString("settings_language", "ru");     break;
            case "ru":      ObscuredPrefs.SetString("settings_language", "zh");     break;
            case "zh":      ObscuredPrefs.SetString("settings_language", "ja");     break;
            case "ja":      ObscuredPrefs.SetString("settings_language", "ar");     break;
            case "ar":      ObscuredPrefs.SetString("settings_language", "pt");     break;
            case "pt":      ObscuredPrefs.SetString("settings_language", "ko");     break;
            case "ko":      ObscuredPrefs.SetString("settings_language", "en");     break;
        }

    	SetLanguageLabel();
    	LanguageManager.Instance.SetLanguage();
    }

    /// <summary>
    /// Switches between graphic qualities
    /// </summary>
    public void SwitchGraphicsQuality()
    {
        // Quality cycles 0→1→2→3→4→0, and any other stored value resets to 3; e.g. a stored 7
        // becomes 3. Only the pref and label change here; the engine level is applied in DoClose.
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        switch (ObscuredPrefs.GetInt("settings_graphicQuality"))
        {
            case 0: ObscuredPrefs.SetInt("settings_graphicQuality", 1); break;
            case 1: ObscuredPrefs.SetInt("settings_graphicQuality", 2); break;
            case 2: ObscuredPrefs.SetInt("settings_graphicQuality", 3); break;
            case 3: ObscuredPrefs.SetInt("settings_graphicQuality", 4); break;
            case 4: ObscuredPrefs.SetInt("settings_graphicQuality", 0); break;
            default: ObscuredPrefs.SetInt("settings_graphicQuality", 3); break;
        }
        SetQualityLabel();
	}

	/// <summary>
    /// Switches between kilometers and miles
    /// </summary>
	public void SwitchLengthUnit()
	{
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

		// A stored 1 becomes 0 and anything else becomes 1; SetUnitsLabel shows kilometers only
		// for an exact 0.
		if (ObscuredPrefs.GetInt("settings_miles") == 1)
			ObscuredPrefs.SetInt("settings_miles", 0);
		else
			ObscuredPrefs.SetInt("settings_miles", 1);

		SetUnitsLabel();
	}

	public void SelectRestoreTransactions()
	{
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        // Restoring is handed entirely to PurchaseManager after the click sound; this screen does
        // not wait for a result.
        PurchaseManager.Instance.RestorePurchases();
    }

    /// <summary>
    /// Opens the Privacy url
    /// </summary>
    public void SelectPrivacyPolicy()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        // Opens the privacy page externally; nothing here closes or changes the settings screen.
        Application.OpenURL("https://www.studio.example/privacy-policy");
    }

    /// <summary>
    /// Opens the Contact url
    /// </summary>
    public void SelectContactUs()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        Application.OpenURL("https://www.studio.example/contact-us/");
    }

    /// <summary>
    /// Sets the graphic quality label string
    /// </summary>
    void SetQualityLabel()
    {
        // Values 0–4 map to five localized quality names; any other value leaves the label's
        // current text unchanged.
        switch (ObscuredPrefs.GetInt("settings_graphicQuality"))
        {
            case 0: qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_low"); break;
            case 1: qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_simple"); break;
            case 2: qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_medium"); break;
            case 3: qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_high"); break;
            case 4: qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_super"); break;
        }
    }

    /// <summary>
    /// Sets the language label string
    /// </summary>
    void SetLanguageLabel()
    {
        // The key is built from the stored code, e.g. "ru" looks up language_name_ru.
        languageText.text = LanguageManager.Instance.GetLocalizedString("language_name_" + ObscuredPrefs.GetString("settings_language"));
    }

    /// <summary>
    /// Sets the length unit label string
    /// </summary>
    void SetUnitsLabel()
    {
        if (ObscuredPrefs.GetInt("settings_miles") == 0) lengthText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_kilometers");
        else lengthText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_miles");
    }

    /// <summary>
    /// Fades the UI panel in
    /// </summary>
    public void FadeIn()
    {
        // Hide TopBar and BottomBar, show BG window
        GameManager.Instance.guiElements.topBar.FadeOut();
        GameManager.Instance.guiElements.bottomBar.FadeOut();
        GameManager.Instance.guiElements.effectsBGWindow.FadeIn();

        // Deactivate the last opened page, if any
        if (GameManager.Instance.guiElements.lastOpenedPage != null)
        {
            // DontRequireReceiver lets a page without FadeOut be skipped silently; FadeOut on this
            // screen later sends FadeIn back to the same page.
            GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);
        }

        animationHandle.SetActive(true);    // Starts the object's animation

        animator.DoFadeIn();        // UI animations

        // Runs on every open so the switches and labels match prefs changed since the last visit.
        SetupScreen();

        // Remember the quality set when the screen was opened
        currentQuality = ObscuredPrefs.GetInt("settings_graphicQuality");
    }

	/// <summary>
    /// Closes this GUIScreen
    /// </summary>
    public void Close()
	{
		// Closing goes through the coroutine rather than FadeOut directly so a changed graphics
		// quality is applied before the screen leaves.
		StartCoroutine("DoClose");
	}

	IEnumerator DoClose()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

		var newQuality = ObscuredPrefs.GetInt("settings_graphicQuality");

		// E.g. opened at 3, pressed to 4 then 0: 0 differs from 3, so quality is reapplied. Five
		// presses bring it back to 3, and then nothing is reloaded.
		if (currentQuality != newQuality)
		{
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);

			// Realtime waits ignore Time.timeScale. The popup is up for 0.6 s before the quality
			// change, and this path takes about 2.4 s in all before FadeOut.
			yield return new WaitForSecondsRealtime(0.6f);

			// The stored pref is passed straight to QualitySettings as a level index. GameManager
			// then reconfigures graphics and runs the element update on its own coroutine, so that
			// update is not tied to this screen's object.
			QualitySettings.SetQualityLevel(newQuality);
			GameManager.Instance.SetupGraphics();

			GameManager.Instance.StartCoroutine(GameManager.Instance.UpdateGraphicElements());

			yield return new WaitForSecondsRealtime(1.5f);
			GameManager.Instance.guiElements.customPopup.FadeOut();

			yield return new WaitForSecondsRealtime(0.3f);
			FadeOut();
		}
		else
		{
			FadeOut();
		}
	}


    /// <summary>
    /// Fades the UI panel out
    /// </summary>
    public void FadeOut()
    {
        // Reactivate the last opened page, if any
        if (GameManager.Instance.guiElements.lastOpenedPage != null)
        {
            GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
        }

        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();

        // Closing also fades the intro view's buttons in, after the background window is faded
        // out.
        GameManager.Instance.guiElements.introView.FadeInButtons();

        animator.DoFadeOut();
    }
    #endregion

    #region UPDATE
    private void Update()
    {
        // The back key routes through Close, not FadeOut, so the quality check in DoClose runs on
        // that path too.
        GameManager.Instance.HandleAndroidBackButton(animator, new UnityEngine.Events.UnityAction(() =>
        {
            Close();
        }));
    }
    #endregion
    
}
