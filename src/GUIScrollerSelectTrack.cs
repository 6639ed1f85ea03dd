/*
 * Drives the track-selection screen for one scenery at a time. SelectScenery must run first: it
 * activates that scenery's track list and picks its ScrollRect, snap scroller, item group and
 * icon, and FadeIn refuses to show the screen until that has happened. FadeIn prepares each bubble
 * in the chosen group, wires the shared top and bottom bars, and scrolls to a target index through
 * a coroutine that shifts the index past an unlock bubble sitting first in the group. While the
 * screen is idle, FixedUpdate writes the snapped index back to GameManager; SelectTrack fades
 * everything out and loads the selected track, and GoBack returns to the scenery scroller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIScrollerSelectTrack : MonoBehaviour
{
	// Tracks
	[Header("Tracks")]
	public GameObject tracksCircuit;
	public GameObject tracksCountry;
	public GameObject tracksCoast;
	public GameObject tracksDesert;
	public GameObject tracksMountain;
	// Scrollers
	[Header("Scroller")]
	public GameObject scrollerCircuit;
	public GameObject scrollerCountry;
	public GameObject scrollerCoast;
	public GameObject scrollerDesert;
	public GameObject scrollerMountain;
	// Unlock bubbles
	[Header("Unlock bubbles")]
	public ITEMUnlock unlockBubbleCircuit;
	public ITEMUnlock unlockBubbleCountry;
	public ITEMUnlock unlockBubbleCoast;
	public ITEMUnlock unlockBubbleDesert;
	public ITEMUnlock unlockBubbleMountain;
	// Icon
	[Header("Scenery icon")]
	public GUIAnimator sceneryIconAnimator;
	public Image sceneryIcon;
	public Sprite circuitIcon, countryIcon, coastIcon, desertIcon, mountainIcon;

	ScrollRect scroll;
	GUIAnimator animator;
	GameObject animationHandle;

	GameObject scrollGroup;

	GUISnapScroller snap;
	float scrollValue;
	/// <summary>
	/// Only the handle's animator is cached here; scroll stays null so FadeIn bails out until a
	/// scenery has been chosen.
	/// </summary>
	void Awake()
	{
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
		scroll = null;
	}
	/// <summary>
	/// IDs "100" to "500" map to scenery numbers 0 to 4. Every track list is hidden first so only
	/// one stays active; an unknown ID leaves them all hidden and scroll null, so the next FadeIn
	/// does nothing.
	/// </summary>
	public void SelectScenery(string sceneryID)
	{
		scroll = null;
		tracksCircuit.SetActive(false);
		tracksCountry.SetActive(false);
		tracksDesert.SetActive(false);
		tracksCoast.SetActive(false);
		tracksMountain.SetActive(false);
		switch(sceneryID)
		{
			case "100":
				GameManager.Instance.lastSceneryNumberPlayed = 0;
				tracksCircuit.SetActive(true);
				scroll = tracksCircuit.GetComponent<ScrollRect>();
				snap = tracksCircuit.GetComponent<GUISnapScroller>();
				scrollGroup = scrollerCircuit;
				sceneryIcon.sprite = circuitIcon;
			break;
			case "200":
				GameManager.Instance.lastSceneryNumberPlayed = 1;
				tracksCountry.SetActive(true);
				scroll = tracksCountry.GetComponent<ScrollRect>();
				snap = tracksCountry.GetComponent<GUISnapScroller>();
				scrollGroup = scrollerCountry;
				sceneryIcon.sprite = countryIcon;
			break;
			case "300":
				GameManager.Instance.lastSceneryNumberPlayed = 2;
				tracksCoast.SetActive(true);
				scroll = tracksCoast.GetComponent<ScrollRect>();
				snap = tracksCoast.GetComponent<GUISnapScroller>();
				scrollGroup = scrollerCoast;
				sceneryIcon.sprite = coastIcon;
			break;
			case "400":
				GameManager.Instance.lastSceneryNumberPlayed = 3;
				tracksDesert.SetActive(true);
				scroll = tracksDesert.GetComponent<ScrollRect>();
				snap = tracksDesert.GetComponent<GUISnapScroller>();
				scrollGroup = scrollerDesert;
				sceneryIcon.sprite = desertIcon;
			break;
			case "500":
				GameManager.Instance.lastSceneryNumberPlayed = 4;
				tracksMountain.SetActive(true);
				scroll = tracksMountain.GetComponent<ScrollRect>();
				snap = tracksMountain.GetComponent<GUISnapScroller>();
				scrollGroup = scrollerMountain;
				sceneryIcon.sprite = mountainIcon;
			break;
			default:
				Debug.Log("Scenery ID not found.");
			break;
		}
	}
	public void SelectTrack()
	{
		StartCoroutine("DoSelectTrack");
	}
	/// <summary>
	/// Reads stars saved under keys built from the ID plus 1 to 10, so "100" reads trk_101_stars to
	/// trk_110_stars. The result is the first track with zero stars; the leading count survives
	/// only when no track has zero. An index of 9 or more is then moved to the first track with
	/// fewer than 3 stars. Example: 101 to 104 starred and 105 empty gives 4; all ten at 3 stars
	/// gives 10, clamped to 9.
	/// </summary>
	public int GetIdealBubbleId(string SceneryID)
	{
		int progress = 0;
		int returnValue = 0;
		for(int i = 0; i < 10; i++)
		{
			if(ObscuredPrefs.GetInt("trk_" + (int.Parse(SceneryID) + (i + 1)) + "_stars") > 0)
			{
				progress++;
			}
			else
			{
				break;
			}
		}
		returnValue = Mathf.Clamp(progress, 0, 10);
		for(int i = 0; i < 10; i++)
		{
			if(ObscuredPrefs.GetInt("trk_" + (int.Parse(SceneryID) + (i + 1)) + "_stars") == 0)
			{
				returnValue = i;
				break;
			}
		}
		if(returnValue >= 9)
		{
			for(int i = 0; i < 10; i++)
			{
				if(ObscuredPrefs.GetInt("trk_" + (int.Parse(SceneryID) + (i + 1)) + "_stars") < 3)
				{
					returnValue = i;
					break;
				}
			}
		}
		return Mathf.Clamp(returnValue, 0, 9);
	}
	/// <summary>
	/// Fades the bars and this screen out behind the reset loading panel, then waits half a second
	/// of unscaled time before starting the save login, setting the mode and queuing an
	/// interstitial 0.3 seconds later. The level load is awaited before the race view opens in
	/// Begin mode.
	/// </summary>
	IEnumerator DoSelectTrack()
	{
		GameManager.Instance.sceneLoadingPercent = 0;
		GameManager.Instance.guiElements.loadingPanel.loadingCircle.fillAmount = 0;
		GameManager.Instance.guiElements.loadingPanel.FadeInFromRight();
		AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.topBar.FadeOut();
		FadeOut();

		yield return new WaitForSecondsRealtime(0.5f);

		BackendManager.Instance.overwriteSaveData = true;
		// The login runs as a coroutine on BackendManager, so this routine does not wait for it.
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false));

		GameManager.Instance.Log("Game Mode Single Race selected");
		GameManager.Instance.currentGameMode = GameManager.GameMode.SingleRace;

		GoogleAdsManager.Instance.Invoke("ShowInterstitial", 0.3f);

	   	GameManager.Instance.guiElements.loadingPanel.SetTop();
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.selectedTrack.trackID, false, false, true));
		GameManager.Instance.CloseLoadingScreen(true);
		GUIScreenRace singleRace = GameManager.Instance.guiElements.singleRaceView;
		singleRace.viewMode = GUIScreenRace.ViewMode.Begin;
		singleRace.FadeIn();
		GameManager.Instance.lastTrackNumberPlayed = GameManager.Instance.selectedTrack.trackNumber;
	}
	public void FadeIn()
	{
		FadeIn(0);
	}
	/// <summary>
	/// target counts tracks only; DoSetScrollerPosition adds the unlock bubble's slot itself.
	/// </summary>
	public void FadeIn(int target)
	{
		if(!scroll)
		{
			GameManager.Instance.Log("You need to call SelectScenery() on this object at least once, before showing it.");
			return;
		}
		// GetComponent returns null for the missing type, the resulting exception is caught and
		// the scenery type is tried next; a child with neither is skipped.
		foreach(Transform child in scrollGroup.transform)
		{
			try
			{
				child.GetComponent<ITEMTrack>().PrepareBubble();
			}
			catch
			{
				try
				{
					child.GetComponent<ITEMScenery>().PrepareBubble();
				}
				catch
				{

				}
			}
		}

		// Moving each bubble to the front of its parent is what lets DoSetScrollerPosition treat
		// it as index 0; the try stops at the first missing or destroyed bubble, leaving the later
		// ones where they are.
		try
		{
			unlockBubbleCircuit.transform.SetAsFirstSibling();
			unlockBubbleCountry.transform.SetAsFirstSibling();
			unlockBubbleCoast.transform.SetAsFirstSibling();
			unlockBubbleDesert.transform.SetAsFirstSibling();
			unlockBubbleMountain.transform.SetAsFirstSibling();
		}
		catch
		{

		}

		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.FadeIn();
		GameManager.Instance.guiElements.topBar.EnableBackButton();
		// The back button is shared, so handlers added by other screens are cleared before GoBack
		// is attached.
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(delegate{GoBack();});
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.effectsBGSolid.FadeOut();

		animationHandle.SetActive(true);
		animator.DoFadeIn();
		sceneryIconAnimator.DoFadeIn();

		if(unlockBubbleCircuit)
		{
			unlockBubbleCircuit.CalculateCost();
		}
		if(unlockBubbleCountry)
		{
			unlockBubbleCountry.CalculateCost();
		}
		if(unlockBubbleCoast)
		{
			unlockBubbleCoast.CalculateCost();
		}
		if(unlockBubbleDesert)
		{
			unlockBubbleDesert.CalculateCost();
		}
		if(unlockBubbleMountain)
		{
			unlockBubbleMountain.CalculateCost();
		}

		SetScrollerPosition(target);
	}
	public void FadeOut()
	{
		scroll.enabled = false;
		sceneryIconAnimator.DoFadeOut();
		animator.DoFadeOut();
	}
	public void SetScrollerPosition(int target)
	{
		StopCoroutine("DoSetScrollerPosition");
		StartCoroutine(DoSetScrollerPosition(target));
	}
	/// <summary>
	/// Velocity is zeroed across two end-of-frame waits so no leftover drag moves the view during
	/// repositioning. The index is raised by one when the group holds a live unlock bubble, then
	/// made normalised: with 11 children, target 3 becomes 4, and 4 / 10 gives 0.4.
	/// </summary>
	IEnumerator DoSetScrollerPosition(int target)
	{
		scroll.velocity = Vector2.zero;
		yield return new WaitForEndOfFrame();
		scroll.velocity = Vector2.zero;
		yield return new WaitForEndOfFrame();

		if(unlockBubbleCircuit && scrollGroup == scrollerCircuit && !unlockBubbleCircuit.isDeleting)
		{
			target++;
		}
		if(unlockBubbleCountry && scrollGroup == scrollerCountry && !unlockBubbleCountry.isDeleting)
		{
			target++;
		}
		if(unlockBubbleCoast && scrollGroup == scrollerCoast && !unlockBubbleCoast.isDeleting)
		{
			target++;
		}
		if(unlockBubbleDesert && scrollGroup == scrollerDesert && !unlockBubbleDesert.isDeleting)
		{
			target++;
		}
		if(unlockBubbleMountain && scrollGroup == scrollerMountain && !unlockBubbleMountain.isDeleting)
		{
			target++;
		}

		scrollValue = (1f / (scrollGroup.transform.childCount - 1)) * target;
		scroll.horizontalNormalizedPosition = Mathf.Clamp01(scrollValue);
		scroll.velocity = Vector2.zero;
		scroll.enabled = true;
	}
	void FixedUpdate()
	{
		// Saves only once the animation has reached its idle target, so nothing is recorded
		// mid-transition. With an unlock bubble in the group, one is subtracted so the saved index
		// counts tracks only.
		if(snap && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
		{
			if(unlockBubbleCircuit && scrollGroup == scrollerCircuit || unlockBubbleCountry && scrollGroup == scrollerCountry || unlockBubbleCoast && scrollGroup == scrollerCoast || unlockBubbleDesert && scrollGroup == scrollerDesert || unlockBubbleMountain && scrollGroup == scrollerMountain)
			{
				GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex - 1;
			}
			else
			{
				GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex;
			}
		}
	}
	/// <summary>
	/// Resets the track number to 1 and reopens the scenery scroller at the scenery number
	/// SelectScenery recorded.
	/// </summary>
	void GoBack()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.lastTrackNumberPlayed = 1;
		GameManager.Instance.guiElements.scrollerSelectScenery.FadeIn(GameManager.Instance.lastSceneryNumberPlayed);
		FadeOut();
	}
	/// <summary>
	/// Each bubble gets its own try so a missing or already destroyed one does not stop the rest;
	/// destroyed fields then test false in the checks elsewhere.
	/// </summary>
	public void RemoveUnlockBubbles()
	{
		try
		{
			Destroy(unlockBubbleCircuit.gameObject);
		}
		catch
		{
		}
		try
		{
			Destroy(unlockBubbleCountry.gameObject);
		}
		catch
		{
		}
		try
		{
			Destroy(unlockBubbleCoast.gameObject);
		}
		catch
		{
		}
		try
		{
			Destroy(unlockBubbleDesert.gameObject);
		}
		catch
		{
		}
		try
		{
			Destroy(unlockBubbleMountain.gameObject);
		}
		catch
		{
		}
	}
	void Update()
	{
		GameManager.Instance.HandleAndroidBackButton(animator, delegate{GoBack();});
	}
}
