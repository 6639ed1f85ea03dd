using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The player's profile: name, level, flag, stars, wins, distance driven and recent performance,
/// with the Facebook connect button for players not logged in through it.
/// </summary>
public class GUIScreenUser : MonoBehaviour
{
	[Header("Player data")]
	public Text usernameText;
	public Text levelText;
	public RawImage userAvatar;
	public RawImage userFlag;
	public Image performanceBar;

	[Header("Stats")]
	public Text starsText;
	public Text wonRacesText;
	public Text wonChallengesText;
	public Text wonTournamentsText;
	public Text distanceText;

	[Header("Facebook")]
	public GameObject facebookButton;
	public GameObject facebookConnected;

	[HideInInspector]
	public GameObject animationHandle;
	GUIAnimator animator;

	void Awake()
	{
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}

	void Refresh()
	{
		usernameText.text = GameManager.Instance.GetPlayerUsername();
		levelText.text = GameManager.Instance.GetPlayerLevel().ToString();
		userAvatar.texture = GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;
		performanceBar.fillAmount = CalculatePlayerPerformance(false);

		starsText.text = ObscuredPrefs.GetInt("user_stars").ToString("N0");
		wonRacesText.text = ObscuredPrefs.GetInt("user_wonRaces").ToString("N0");
		wonChallengesText.text = ObscuredPrefs.GetInt("user_wonChallenges").ToString("N0");
		wonTournamentsText.text = ObscuredPrefs.GetInt("user_wonTournaments").ToString("N0");

		// Distance is kept in track units; metersMultiplier turns it into kilometres.
		float km = ObscuredPrefs.GetFloat("user_kms") * (float)GameManager.Instance.metersMultiplier;
		if (ObscuredPrefs.GetInt("settings_miles") == 1)
			distanceText.text = GameManager.Instance.KmToMile(km).ToString("N1") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_mi");
		else
			distanceText.text = km.ToString("N1") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_km");

		VerifyIfUserIsConnectedOnFB();
	}

	/// <summary>
	/// Login type "30" is a Facebook login; other players get the connect button.
	/// </summary>
	public void VerifyIfUserIsConnectedOnFB()
	{
		bool connected = ObscuredPrefs.GetString("user_loginType") == "30";
		facebookButton.SetActive(!connected);
		facebookConnected.SetActive(connected);
	}

	/// <summary>
	/// The mean of the last races' results saved in user_lastRaces (0 lost to 1 won, 0.5 each at
	/// the start); 0.5 when nothing is saved.
	/// </summary>
	public float CalculatePlayerPerformance(bool log)
	{
		float total = 0;
		int count = 0;
		foreach (string value in ObscuredPrefs.GetString("user_lastRaces").Split(','))
		{
			float result;
			if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
			{
				total += result;
				count++;
			}
		}
		float performance = count > 0 ? Mathf.Clamp01(total / count) : 0.5f;
		if (log)
			GameManager.Instance.Log("Player performance over " + count + " races: " + performance.ToString("F3") + ".");
		return performance;
	}

	/// <summary>
	/// Rivals hold back for players doing worse than even: 0 at a performance of 0.5 or more, up to
	/// 0.5 for a player who lost every recent race.
	/// </summary>
	public float CalculateHelpValue()
	{
		return Mathf.Max(0, 0.5f - CalculatePlayerPerformance(true));
	}

	public void PressFacebook()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		FacebookManager.Instance.Login();
	}

	public void FadeIn()
	{
		Refresh();
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
		// The page below fades out and comes back on GoBack, as with the garage.
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);
		GameManager.Instance.guiElements.topBar.EnableBackButton();
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(delegate { GoBack(); });
		animationHandle.SetActive(true);
		animator.DoFadeIn();
	}

	public void FadeOut()
	{
		animator.DoFadeOut();
	}

	public void GoBack()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);
		FadeOut();
	}

	void Update()
	{
		GameManager.Instance.HandleAndroidBackButton(animator, delegate { GoBack(); });
	}
}
