/*
 * Drives the challenge screen. Opening it fades the main menu away, hooks the top bar's back
 * button, shows a one-time tutorial and starts a 30-second backend refresh of the challenge list;
 * going back undoes this. A new challenge is requested from the backend only when the stored coins
 * cover its stake; otherwise the coin selector in the top bar is chosen. Entries come in through
 * AddNewChallenge and are ordered by SortList. While the animator object is active, FixedUpdate
 * pins the list horizontally and allows scrolling only past two entries, and a repeating timer
 * steps the spinner angle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

using CodeStage.AntiCheat.ObscuredTypes;

public class GUIScreenChallenge : MonoBehaviour {

	[HeaderAttribute("Interface elements")]
	public GameObject challengeEntry;
	public GameObject challengeList;
	public GameObject noChallengesText;
	public ScrollRect scroller;
	public Transform ficheList;

	[HeaderAttribute("Tutorial sprites")]
	public Sprite tutorialIntro;
	public Sprite tutorialFiches;
	public Sprite tutorialTime;
	public Sprite tutorialPrize;

	[HeaderAttribute("Texts")]
	public Text textNewChallenge;
	public Text textNoChallenges;

	[HideInInspector]
	public GameObject animationHandle;
	[HideInInspector]
	public GUIAnimator animator;
	[HideInInspector]
	public float spinnerAngle;
	[HideInInspector]
	public ObscuredBool firstInit = false;

	#region Unity methods

	void Awake(){
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
		
		// The spinner timer starts before the screen is shown; RotateSpinner skips its step while
		// the animator object is inactive.
		if(!IsInvoking("RotateSpinner")) InvokeRepeating("RotateSpinner", 0f, 0.15f);
	}
	
	void Start () {
		Localize();
	}
	
	void Localize(){
		textNewChallenge.text = LanguageManager.Instance.GetLocalizedString("pr_chal_startnew");
		textNoChallenges.text = LanguageManager.Instance.GetLocalizedString("pr_chal_nochallenges");
	}

	#endregion

	#region Button methods

	public void NewChallenge50(){
		LaunchNewChallenge(ChallengeType.ChallengeCov);
	}

	public void NewChallenge200(){
		LaunchNewChallenge(ChallengeType.ChallengeCopper);
	}

	public void NewChallenge1K(){
		LaunchNewChallenge(ChallengeType.ChallangeGold);
	}

	public void NewChallenge5K(){
		LaunchNewChallenge(ChallengeType.ChallangeEmerald);
	}

	public void NewChallenge10K(){
		LaunchNewChallenge(ChallengeType.ChallangeRuby);
	}

	public void NewChallenge20K(){
		LaunchNewChallenge(ChallengeType.ChallangeSapphire);
	}

	public void NewChallenge100K(){
		LaunchNewChallenge(ChallengeType.ChallangeAmethyst);
	}

	public void NewChallenge200K(){
		LaunchNewChallenge(ChallengeType.ChallangeTourmaine);
	}

	public void NewChallenge1M(){
		LaunchNewChallenge(ChallengeType.ChallangeTitanium);
	}

	public void NewChallenge5M(){
		LaunchNewChallenge(ChallengeType.ChallangeOnyx);
	}

	#endregion

	/// <summary>
	/// The stake check passes when coins equal the stake, so 200 coins are enough for a 200 stake.
	/// </summary>
	void LaunchNewChallenge(int type){
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		if (ObscuredPrefs.GetInt("user_coins") >= BackendManager.Instance.GetChallengeValue(type)){
			GoogleAnalyticsV4.instance.LogEvent("Purchase", "Challenge bet " + type, GameManager.Instance.GetPlayerLevel().ToString(), 0);
			// The coroutine runs on BackendManager, so its lifetime is tied to that object rather
			// than this screen.
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_NewChallenge(type));
		}else{
			GameManager.Instance.guiElements.topBar.SelectCoins();
		}
	}

	public ENTRYChallenge AddNewChallenge(){
		// The entry starts with zero vertical scale, so it is collapsed before entry.FadeIn runs.
		GameObject newEntry = Instantiate(challengeEntry, challengeList.transform);
		newEntry.transform.localScale = new Vector3(1f, 0f, 1f);
		ENTRYChallenge entry = newEntry.GetComponent<ENTRYChallenge>();
		entry.FadeIn();
		return entry;
	}

	IEnumerator SetScrollerPosition(){
		// Two frames pass before the saved position is applied, so the list has been laid out
		// first; zeroing velocity stops leftover scroll motion from shifting it again.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		scroller.verticalNormalizedPosition = GameManager.Instance.guiElements.challengeDetailView.prevScrollerPosition;
		scroller.velocity = Vector2.zero;
	}

	void RefreshList(){
		// Invoked repeatedly from FadeIn and stopped by FadeOut or GoBack.
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_RefreshChallenges());
	}

	public void SortList(){
		List<ENTRYChallenge> entryList = new List<ENTRYChallenge>();

		foreach(Transform entry in challengeList.transform){
			entryList.Add(entry.GetComponent<ENTRYChallenge>());
		}

		entryList.Sort((a, b) => a.priority.CompareTo(b.priority));
		// Sort is ascending by priority; reversing makes it descending, and moving each entry to
		// the end in turn leaves the highest priority at the top.
		entryList.Reverse();

		foreach(ENTRYChallenge entry in entryList){
			entry.transform.SetAsLastSibling();
		}
	}

	public void RotateSpinner(){
		if(!animator.gameObject.activeInHierarchy) return;
        spinnerAngle -= 45f;
        spinnerAngle = Mathf.Repeat(spinnerAngle, 360);
	}

	void FixedUpdate(){
		if(!animator.gameObject.activeInHierarchy) return;

		// Holds the content at world x of 0 each physics step, so horizontal drift cannot persist.
		scroller.content.transform.position = new Vector3(0, scroller.content.transform.position.y, scroller.content.transform.position.z);

		// With three or more entries the list scrolls elastically; with zero to two, vertical
		// scrolling is turned off and clamped.
		if(challengeList.transform.childCount > 2){
			scroller.movementType = ScrollRect.MovementType.Elastic;
			scroller.vertical = true;	
		}else{
			scroller.movementType = ScrollRect.MovementType.Clamped;
			scroller.vertical = false;
		}
	}

	public void FadeIn(){
		GameManager.Instance.guiElements.topBar.AddTutorialPage(gameObject);
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;

		GameManager.Instance.guiElements.effectsBGSolid.FadeIn();
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.scrollerMainMenu.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.topBar.EnableBackButton();
		// Clearing first ensures the shared back button calls only this screen's GoBack, not
		// handlers left by other pages.
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => {
			GoBack();
		});
		GameManager.Instance.DisableShadows();
		noChallengesText.SetActive(false);

		// A delay of 0 refreshes at once, then every 30 seconds until cancelled.
		InvokeRepeating("RefreshList", 0, 30f);

		foreach(Transform entry in challengeList.transform){
			entry.GetComponent<ENTRYChallenge>().Refresh();
		}

		animationHandle.SetActive(true);
		animator.DoFadeIn();

		AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
		StartCoroutine("SetScrollerPosition");

		// The flag is set as soon as the tutorial is scheduled, so it is scheduled once; input
		// stays blocked for the one second until OpenTutorial clears it.
		if (ObscuredPrefs.GetInt("tutorial_challenge") == 0){
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			Invoke("OpenTutorial", 1f);
			ObscuredPrefs.SetInt("tutorial_challenge", 1);
		}
	}

	void OpenTutorial(){
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_chal_1"), LanguageManager.Instance.GetLocalizedString("pr_tut_chal_2"), tutorialIntro, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_chal_3"), string.Empty, tutorialFiches, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_chal_4"), string.Empty, tutorialTime, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_chal_5"), string.Empty, tutorialPrize, LanguageManager.Instance.GetLocalizedString("pr_label_ok"));
		// Init runs after all four pages are queued, the last one carrying the OK label.
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, null);
	}

	public void FadeOut(){
		CancelInvoke("RefreshList");

		GameManager.Instance.guiElements.topBar.CleanTutorialPage();
		animator.DoFadeOut();
	}

	public void GoBack(){
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		CancelInvoke("Timeout");
		CancelInvoke("RefreshList");
		GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(1);
		GameManager.Instance.EnableShadows();
		FadeOut();
		AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
		// A short delay lets the fade out begin before the friends spotlight may open.
		Invoke("OpenFriendsTutorial", 0.25f);
	}

	void OpenFriendsTutorial(){
		// Both the challenge view's firstInit and the received friend list are required; the
		// friends flag is only read here, not set.
		if (!GameManager.Instance.guiElements.challengeView.firstInit || !BackendManager.Instance.friendListReceived) return;
		if (ObscuredPrefs.GetInt("tutorial_friends") == 0){
			GameManager.Instance.guiElements.tutorialSpotlight.OpenSpotlight(GameManager.Instance.guiElements.bottomBar.transform, GameManager.Instance.guiElements.bottomBar.friendButton);
		}
	}

	#region Android back button

	void Update(){
		// Checked every frame; the handler receives this screen's animator and uses GoBack as the
		// back action.
		GameManager.Instance.HandleAndroidBackButton(animator, () => {
			GoBack();
		});
	}

	#endregion
}
