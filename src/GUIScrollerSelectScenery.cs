/*
 * Runs the scenery selection page. FadeIn readies each scenery bubble, puts the unlock bubble
 * first, points the shared top and bottom bars at this page, plays the fade-in and scrolls to a
 * target. The first time it is opened, it also schedules a tutorial. SelectScenery and GoBack hand
 * control to another page and fade this one out, while FixedUpdate keeps lastScrollerPosition in
 * step with the snapped item.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIScrollerSelectScenery : MonoBehaviour
{
	private ObscuredInt baseCost = 380;
	
	private ScrollRect scroll;
	private GameObject animationHandle;
	private GUIAnimator animator;
	private GUISnapScroller snap;
	
	[Header("Interface elements")]
	public GameObject scrollGroup;
	
	[Header("Unlock bubble")]
	public ITEMUnlock unlockBubble;
	
	[Header("Tutorial sprites")]
	public Sprite tutorialSingle;
	public Sprite tutorialMedals;
	
	[HideInInspector]
	public float scrollValue;
	
	void Awake()
	{
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
		scroll = animationHandle.GetComponent<ScrollRect>();
		snap = animationHandle.GetComponent<GUISnapScroller>();
	}
	
	/// <summary>
	/// Configures the track page for the chosen scenery first, so GetIdealBubbleId can pick the
	/// bubble to scroll to from that choice.
	/// </summary>
	public void SelectScenery(string SceneryID)
	{
		GameManager.Instance.guiElements.scrollerSelectTrack.SelectScenery(SceneryID);
		GameManager.Instance.guiElements.scrollerSelectTrack.FadeIn(GameManager.Instance.guiElements.scrollerSelectTrack.GetIdealBubbleId(SceneryID));
		FadeOut();
	}
	
	public void FadeIn()
	{
		FadeIn(0);
	}
	
	public void FadeIn(int target)
	{
		GameManager.Instance.guiElements.topBar.AddTutorialPage(gameObject);
		
		// A child without an ITEMScenery makes GetComponent return null, and the empty catch skips
		// it so the loop goes on.
		foreach(Transform scrollChild in scrollGroup.transform)
		{
			try
			{
				scrollChild.GetComponent<ITEMScenery>().PrepareBubble();
			}
			catch {}
		}
		
		try
		{
			// Putting the unlock bubble at index 0 is what the one-slot offsets in
			// DoSetScrollerPosition and FixedUpdate rely on.
			unlockBubble.transform.SetAsFirstSibling();
		}
		catch {}
		
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.FadeIn();
		GameManager.Instance.guiElements.topBar.EnableBackButton();
		// Old listeners from other pages are cleared first, so the shared back button runs only
		// this page's GoBack.
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => GoBack());
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.effectsBGSolid.FadeOut();
		
		animationHandle.SetActive(true);
		animator.DoFadeIn();
		
		if(unlockBubble)
		{
			unlockBubble.CalculateCost();
		}
		
		SetScrollerPosition(target);
		
		// Tutorial (mostra solo la prima volta)
		if(ObscuredPrefs.GetInt("tutorial_single") == 0)
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			Invoke("OpenTutorial", 1f);
			// The flag is stored when the tutorial is scheduled, so a second FadeIn within the
			// one-second delay does not schedule it again.
			ObscuredPrefs.SetInt("tutorial_single", 1);
		}
	}
	
	void OpenTutorial()
	{
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_single_1"), LanguageManager.Instance.GetLocalizedString("pr_tut_single_2"), tutorialSingle, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_single_3"), string.Empty, tutorialMedals, LanguageManager.Instance.GetLocalizedString("ok"));
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, null);
	}
	
	public void FadeOut()
	{
		GameManager.Instance.guiElements.topBar.CleanTutorialPage();
		scroll.enabled = false;
		animator.DoFadeOut();
	}
	
	void FixedUpdate()
	{
		if(animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
		{
			if(unlockBubble)
			{
				// Takes one off for the unlock bubble in the first slot, so the stored index
				// counts sceneries only, like the target given to FadeIn.
				GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex - 1;
			}
			else
			{
				GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex;
			}
		}
	}
	
	public void SetScrollerPosition(int target)
	{
		StopCoroutine("DoSetScrollerPosition");
		StartCoroutine("DoSetScrollerPosition", target);
	}
	
	IEnumerator DoSetScrollerPosition(int target)
	{
		// Questo "smorza" la velocità del content se lo spostamento comincia da index 0 (è un fix)
		scroll.velocity = Vector2.zero;
		yield return new WaitForEndOfFrame();
		scroll.velocity = Vector2.zero;

		// Aspetta un frame in modo da identificare il prossimo elemento corretto
		yield return new WaitForEndOfFrame();
		
		// Ricalcola il target se c'è la bubble delle unlock (PADDING per unlock bubble)
		if(unlockBubble && !unlockBubble.isDeleting)
		{
			target++;
		}

		// Each slot gets an equal share of the normalized range. For example, 6 children with
		// target 2 plus the unlock bubble gives 3 × (1/5) = 0.6.
		scrollValue = ((1f / (animationHandle.transform.GetChild(0).childCount - 1)) * target);
		scroll.horizontalNormalizedPosition = Mathf.Clamp01(scrollValue);
		
		// Questo "smorza" la velocità del content se lo spostamento comincia da index 0 (è un fix)
		scroll.velocity = Vector2.zero;
		
		scroll.enabled = true;
	}
	
	void GoBack()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(0);
		FadeOut();
	}
	
	void Update()
	{
		GameManager.Instance.HandleAndroidBackButton(animator, () => GoBack());
	}
}
