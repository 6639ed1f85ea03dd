/*
 * Drives the top menu bar. Its shortcuts open the shop view straight on a chosen section, the home
 * button tears down the menu and returns to the intro view, and the info button forwards a
 * tutorial request to whichever page last registered itself. The back and home buttons take turns.
 * Every shortcut activates shopView and fades it in, and only then selects the section.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIBarTop : MonoBehaviour {

	[Header("Back group")]
	public GameObject backButtonObject;
	public Button backButton;

	[Header("Home group")]
	public GameObject homeButtonObject;
	public Button homeButton;

	[Header("Tutorial")]
	public RectTransform tutorialBack;
	public GUIAnimator infoButtonAnimator;

	[HideInInspector]
	public GameObject tutorialObject;

	GameObject animationHandle;
	GUIAnimator animator;

	void Awake() {
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}

	/// <summary>
	/// Selects the coin shop.
	/// </summary>
	public void SelectCoins() {
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);
		GameManager.Instance.guiElements.shopView.SelectCoinsShop();
	}

	/// <summary>
	/// Selects the cash shop.
	/// </summary>
	public void SelectCash() {
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);
		GameManager.Instance.guiElements.shopView.SelectCashShop();
	}

	/// <summary>
	/// Selects the energy shop.
	/// </summary>
	public void SelectEnergy() {
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);
		GameManager.Instance.guiElements.shopView.SelectEnergyShop();
	}

	/// <summary>
	/// Selects the fuel shop.
	/// </summary>
	public void SelectFuel() {
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);

		// With the user_fuelFreePlay flag at 1, the fuel shortcut lands on the main shop instead
		// of the fuel section.
		if (ObscuredPrefs.GetInt("user_fuelFreePlay") == 1) {
			GameManager.Instance.guiElements.shopView.SelectMainShop();
		} else {
			GameManager.Instance.guiElements.shopView.SelectFuelShop();
		}
	}

	/// <summary>
	/// Selects the offer shop.
	/// </summary>
	public void SelectOffer() {
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);

		// The offer section opens only while at least one current offer exists; otherwise the
		// player lands on the main shop.
		if (PurchaseManager.Instance.currentOffers.Count > 0) {
			GameManager.Instance.guiElements.shopView.SelectOfferShop();
		} else {
			GameManager.Instance.guiElements.shopView.SelectMainShop();
		}
	}

	public void SelectHome() {
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		FadeOut();

		// The loading circle is switched off before the loading panel slides in from the left.
		// Clearing lastOpenedPage leaves no page recorded as last opened.
		GameManager.Instance.guiElements.loadingPanel.loadingCircle.enabled = false;
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
		GameManager.Instance.guiElements.scrollerMainMenu.FadeOut();
		GameManager.Instance.guiElements.introView.FadeIn();
		GameManager.Instance.guiElements.loadingPanel.FadeInFromLeft();
		GameManager.Instance.guiElements.lastOpenedPage = null;
	}

	public void AddTutorialPage(GameObject receiver) {
		// Only one receiver is held: a later registration replaces the earlier one, and
		// CleanTutorialPage drops it and hides the info button.
		tutorialObject = receiver;
		infoButtonAnimator.DoFadeIn();
	}

	public void CleanTutorialPage() {
		tutorialObject = null;
		infoButtonAnimator.DoFadeOut();
	}

	public void SelectInfo() {
		// Unity's null check also treats a destroyed receiver as null, so a destroyed page is
		// skipped. DontRequireReceiver keeps a receiver without OpenTutorial from raising an
		// error.
		if (tutorialObject != null) {
			AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
			tutorialObject.SendMessage("OpenTutorial", SendMessageOptions.DontRequireReceiver);
		}
	}

	public void FadeIn() {
		animationHandle.gameObject.SetActive(true);
		animator.DoFadeIn();
	}

	public void FadeOut() {
		animator.DoFadeOut();
	}

	public void EnableBackButton() {
		// Unlike the bottom bar, the outgoing Button's object is deactivated at once, while its
		// animator is told to fade out.
		homeButtonObject.GetComponent<GUIAnimator>().DoFadeOut();
		homeButton.gameObject.SetActive(false);
		backButtonObject.GetComponent<GUIAnimator>().DoFadeIn();
		backButton.gameObject.SetActive(true);
	}

	public void EnableHomeButton() {
		backButtonObject.GetComponent<GUIAnimator>().DoFadeOut();
		backButton.gameObject.SetActive(false);
		homeButtonObject.GetComponent<GUIAnimator>().DoFadeIn();
		homeButton.gameObject.SetActive(true);
	}
}
