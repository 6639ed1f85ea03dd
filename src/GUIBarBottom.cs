/*
 * Drives the bottom menu bar: it shows the player's name, avatar, level progress and a countdown
 * ring for the latest challenge, and its buttons open other views. Awake starts a once-a-second
 * timer update that also publishes the remaining seconds to NotificationManager. Refresh, which
 * every FadeIn runs first, reloads the name, level and avatar from GameManager and AvatarManager.
 * The link and ladder buttons take turns: each Enable method fades one in and the other out.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIBarBottom : MonoBehaviour {

	[Header("Player group")]
	public Image playerTimer;
	public RawImage playerAvatar;
	public Image playerLevelBar;
	public Text playerLevel;
	public Text playerName;

	[Header("Link group")]
	public GameObject linkButtonObject;
	public Button linkButton;

	[Header("Ladder group")]
	public GameObject ladderButtonObject;
	public Button ladderButton;

	[Header("Tutorial handles")]
	public RectTransform userButton;
	public RectTransform shopButton;
	public RectTransform friendButton;

	[Header("Texts")]
	public Text textShop;
	public Text textCars;

	[HideInInspector]
	public GameObject animationHandle;
	GUIAnimator animator;

	void Awake() {
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
		InvokeRepeating("UpdateLastChallengeTime", 0f, 1.0f);
	}

	void Start() {
		Localize();
	}

	void Localize() {
		textShop.text = LanguageManager.Instance.GetLocalizedString("pr_shop_title");
		textCars.text = LanguageManager.Instance.GetLocalizedString("pr_cars_title");
	}

	public void Refresh() {
		playerName.text = GameManager.Instance.GetPlayerUsername();

		// The bar passes itself in; ReceiveAvatar is the method here that puts a texture on
		// playerAvatar.
		AvatarManager.Instance.GetPlayerAvatar(this);

		// The float casts avoid integer division. For example, 250 of 1000 experience gives 0.25,
		// and Clamp01 caps any excess at a full bar.
		playerLevelBar.fillAmount = Mathf.Clamp01((float)GameManager.Instance.GetCurrentLevelExperience() / (float)GameManager.Instance.GetExperienceNeeded());
		playerLevel.text = "" + GameManager.Instance.GetPlayerLevel();
	}

	public void ReceiveAvatar(Texture2D avatar) {
		playerAvatar.texture = avatar;
	}

	void UpdateLastChallengeTime() {
		// With no safe timestamp or no challenge rows, the ring empties and -1 tells
		// NotificationManager that there is nothing to count.
		if (!TimeManager.Instance.safeToAskTimestamp || GameManager.Instance.guiElements.challengeView.challengeList.transform.childCount == 0) {
			playerTimer.fillAmount = 0.0f;
			NotificationManager.Instance.challengeRemainingTime = -1;
			return;
		}

		// Holds seconds until expiry; it turns negative once the challenge has expired.
		float remainingTime = (float)(ObscuredPrefs.GetInt("user_lastChallangeExpire") - TimeManager.Instance.GetTimestamp());
		// Fraction of the challenge left: with a 3600 s duration and 900 s remaining, 1/3600*900 =
		// 0.25. Once the challenge has expired, the negative value clamps to 0. Both keys must be
		// used exactly as spelled here.
		float timerNormalized = Mathf.Clamp01(1f / (float)ObscuredPrefs.GetInt("user_lastChallangeDuration") * remainingTime);
		
		playerTimer.fillAmount = timerNormalized;

		NotificationManager.Instance.challengeRemainingTime = remainingTime;
	}

	public void FadeIn() {
		Refresh();
		animationHandle.gameObject.SetActive(true);
		animator.DoFadeIn();
	}

	public void FadeOut() {
		animator.DoFadeOut();
	}

	public void EnableLinkButton() {
		ladderButtonObject.GetComponent<GUIAnimator>().DoFadeOut();
		linkButtonObject.GetComponent<GUIAnimator>().DoFadeIn();
		// The ladder button's object stays active and only its animator fades it out;
		// EnableLadderButton does the same in reverse.
		linkButton.gameObject.SetActive(true);
	}

	public void EnableLadderButton() {
		linkButtonObject.GetComponent<GUIAnimator>().DoFadeOut();
		ladderButtonObject.GetComponent<GUIAnimator>().DoFadeIn();
		ladderButton.gameObject.SetActive(true);
	}

	public void SelectUser() {
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.userView.FadeIn();

		GameManager.Instance.guiElements.tutorialSpotlight.CloseSpotlight();
	}

	public void SelectShop() {
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.shopView.FadeIn(false);

		GameManager.Instance.guiElements.tutorialSpotlight.CloseSpotlight();
	}

	public void SelectGarage() {
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.carsView.FadeIn();
	}

	public void SelectFriends() {
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

		GameManager.Instance.guiElements.tutorialSpotlight.CloseSpotlight();

		// Until the challenge view has initialised and the friend list has arrived, a popup is
		// shown, both lists are requested again and the tap ends there, so the player must tap
		// again later. The coroutines run on BackendManager, so they keep going even if this bar
		// is deactivated.
		if (!GameManager.Instance.guiElements.challengeView.firstInit) {
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_friend_notavailable"), true);
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetFriends());
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_RefreshChallenges());

			return;
		}

		if (!BackendManager.Instance.friendListReceived) {
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_friend_notavailable"), true);
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetFriends());
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_RefreshChallenges());

			return;
		}

		GameManager.Instance.guiElements.friendListView.FadeIn();
	}

	public void SelectLadder() {
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.tournamentLadderView.FadeIn();
	}
}
