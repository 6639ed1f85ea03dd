/*
 * Runs a shop screen built around a slot machine. A dragged or tapped lever spends one stored
 * spin. A weighted random draw picks a prize tier, and a coroutine stops three reels on the
 * matching symbols before adding the reward to ObscuredPrefs. Spins are bought with coins through
 * InsertCoin, at a price that rises with the coins inserted that day. FixedUpdate runs every step:
 * it moves and clamps the lever, plays the handle sounds, and runs the shutter and page-slide
 * tweens from time fields set by SetShopOpen, ForceOpenShop, SelectMainShop and GoToShopAnimation.
 * Entry goes through the FadeIn overloads into ContinueFadeIn, or through FadeInTutorialMode; exit
 * goes through GoBack or GoBackTutorial. While a spin runs, slotProcessActive, canvas.interactable
 * and the shared input blocker hold back further input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Inspector fields link the bars, shop pages and slot parts. Most of the gameplay state sits in
/// ObscuredTypes fields, and player balances are read and written through ObscuredPrefs keys.
/// </summary>
public class GUIScreenShop : MonoBehaviour
{
	//PUBLIC VARIABLES
	[Header("Value bars")]
	public GameObject coinBar;
	public GameObject cashBar;
	public GameObject fuelBar;
	public GameObject energyBar;
	
	[Header("Shop elements")]
	public GUIAnimator backButton;
	public RectTransform shutter;
	public RectTransform shopMain;
	public RectTransform shopContainer;
	public RectTransform shopSections;
	public GameObject removeAdsShopButton;
	public GameObject shopCoin;
	public GameObject shopCash;
	public GameObject shopFuel;
	public GameObject shopEnergy;
	public GameObject shopOffer;
	/// <summary>
	/// CheckAd shows or hides all of these together, depending on whether an ad is ready.
	/// </summary>
	public GameObject[] adElements;
	public GameObject fuelAdElement;
	
	[Header("Fuel items")]
	public GameObject fuelShopButton;
	public GameObject fuelItemXL;
	public GameObject fuelItemHalfTime;
	[Header("Offer items")]
	public GameObject offerButton;
	public GUISnapScroller bundleSnap;
	public Transform dotContainer;
	
	[Header("Spin counter")]
	public GameObject spinLabel;
	public Text spinCount;
	public Text spinCountGhost;
	
	[Header("Lever and slot objects")]
	public Image leverBall;
	public Image leverReflection;
	public Image leverPole;
	public Image neon;
	public Text spinCostText;
	public Image[] arrows;
	public RectTransform coinTarget;
	public GameObject lightUpValue;
	public GameObject doubleButton;
	public GameObject doubleIcon;
	/// <summary>
	/// x is the lowest local y the lever ball can reach (fully pulled) and y is its resting top.
	/// FixedUpdate clamps the ball to currentLeverBallExtents, which starts as this range.
	/// </summary>
	public Vector2 leverBallExtents = new Vector2(-240f, 393f);
	/// <summary>
	/// A drag released below this local y triggers SpinSlot. -180 lies inside the default travel of
	/// -240 to 393.
	/// </summary>
	public float activationThreshold = -180f;	
	/// <summary>
	/// UpdateSpinLabel sets this range. With no spins left it becomes (196.5, 393) for the default
	/// extents, so the ball cannot be dragged down to the activation threshold.
	/// </summary>
	private Vector2 currentLeverBallExtents = Vector3.zero;
	/// <summary>
	/// Mirrored in the slot_hasDoublePrize pref, so an armed double prize survives leaving and
	/// reopening the screen.
	/// </summary>
	private ObscuredBool doublePrize = false;
	private ObscuredBool leverActive = false;
	private ObscuredBool automaticLeverDown = false;
	private ObscuredBool ghostDisappear = false;	
	/// <summary>
	/// 0 when spins are available and 95 when none are. FixedUpdate eases the spin label's rotation
	/// toward this angle.
	/// </summary>
	private ObscuredFloat spinLabelTargetAngle = 95f;
	/// <summary>
	/// ContinueFadeIn reloads this from slot_coinsToday, and InsertCoin increments it.
	/// CalculateSpinCost derives the price from it.
	/// </summary>
	private ObscuredInt coinsInsertedToday = 0;
	private ObscuredInt spinCost = 250;
	
	[Header("Reels")]
	public GUIReel reel_1;
	public GUIReel reel_2;
	public GUIReel reel_3;
	public Text prizeValue;
	/// <summary>
	/// These two lists run in parallel: the probability at position i belongs to the Prize whose id
	/// is i. GetPrize depends on that order.
	/// </summary>
	private ArrayList possiblePrizes = new ArrayList();
	private ArrayList prizeProbabilities = new ArrayList();	
	/// <summary>
	/// Starts true because the ball begins at the top. This stops the top-impact sound from firing
	/// on the first step.
	/// </summary>
	private bool reachedTop = true;	
	/// <summary>
	/// True from the moment SpinSlot starts SlotProcess until the coroutine finishes. While it is
	/// true, a second spin only keeps input blocked.
	/// </summary>
	private ObscuredBool slotProcessActive = false;
	
	[Header("Lever helpers")]
	public Camera cam;
	public RectTransform slotMachine;
	public RectTransform leverTutorial;
	/// <summary>
	/// Current step, 0 to 4, of the arrow animation run by CycleArrows.
	/// </summary>
	private int arrowCounter = 0;
	
	[HideInInspector] public ObscuredBool forceCoinPrize = false;
	
	[Header("Texts")]
	public Text textShop;
	public Text textCoin;
	public Text textBucks;
	public Text textFuel;
	public Text textVigogreen;
	public Text textRemoveAds;
	public Text textSpecialOffer;
	public Text textInsertCoin;
	public Text textDoublePrize;
	
	/// <summary>
	/// World-space gap between the ball and the finger, taken at touch-down. Adding it while
	/// dragging stops the ball from jumping under the finger.
	/// </summary>
	private ObscuredFloat touchDifferenceY;
	/// <summary>
	/// Unscaled time of touch-down. A release within 0.25 s of it counts as a tap in UntouchLever.
	/// </summary>
	private ObscuredFloat touchTimer;
	/// <summary>
	/// Clamped ball y on the previous and the current step. Their difference drives the
	/// handle_speed sound parameter.
	/// </summary>
	private float leverPrevY;
	private float leverCurrentY;
	private float leverSoundPitch;
	/// <summary>
	/// Latch that makes the bottom-impact sound fire once per arrival at the bottom, not on every
	/// step spent there.
	/// </summary>
	private bool reachedBottom;
	
	/// <summary>
	/// Chooses which end the page slide moves toward: the main page at x 0, or the section page
	/// with main at -shopSize.
	/// </summary>
	private bool showMain = true;
			
	/// <summary>
	/// The shutter eases from shutterStart to shutterTarget while shutterTime goes from 0 to 1.
	/// FixedUpdate adds fixedDeltaTime to it, so a move takes about one second.
	/// </summary>
	private float shutterTarget; 	
	private float shutterStart;
	private float shutterTime;
	/// <summary>
	/// Set by every purchase path, paid coin and spin, and cleared by ContinueFadeIn. GoBack starts
	/// a backend login only when it is set.
	/// </summary>
	[HideInInspector] public bool doneShopping = false;	
	private float shopStart;
	private float shopEnd;
	private float shopTime;
	/// <summary>
	/// Width of the shop container, read again every FixedUpdate. Page and bundle widths and the
	/// slide distance all follow it.
	/// </summary>
	[HideInInspector] public float shopSize;
	/// <summary>
	/// Page to return to in GoBack, stored by FadeIn(GameObject). It is cleared after use.
	/// </summary>
	private GameObject previousOpenedPage;
	
	[HideInInspector] public GameObject animationHandle;
	
	private GUIAnimator animator;
	
	[HideInInspector] public CanvasGroup canvas;
	
	void Awake()
	{
		// Needs a child named "AnimationHandle" that carries a GUIAnimator and a CanvasGroup.
		// Every later reference to animator and canvas depends on this lookup.
		this.animationHandle = transform.Find("AnimationHandle").gameObject;
		this.animator = this.animationHandle.GetComponent<GUIAnimator>();
		this.canvas = this.animator.GetComponent<CanvasGroup>();
		
		this.currentLeverBallExtents = this.leverBallExtents;
		
		this.ActivateBar(this.coinBar);
		
		this.leverCurrentY = this.leverBall.transform.localPosition.y;
		this.leverPrevY = this.leverCurrentY;
		this.leverSoundPitch = 0f;
		
		//Prizes
		Prize prize0 = new Prize();
		prize0.id = 0;
		prize0.AddPrize("coin", 120);
		prize0.AddPrize("cash", 1);		
		
		Prize prize1 = new Prize();
		prize1.id = 1;
		prize1.AddPrize("coin", 250);
		prize1.AddPrize("cash", 2);
		prize1.AddPrize("energy", 1);
		prize1.AddPrize("spin", 1);
		
		Prize prize2 = new Prize();
		prize2.id = 2;
		prize2.AddPrize("coin", 300);
		prize2.AddPrize("cash", 3);
		prize2.AddPrize("freeplay", 15);
		
		Prize prize3 = new Prize();
		prize3.id = 3;
		prize3.AddPrize("coin", 500);
		prize3.AddPrize("cash", 5);
		prize3.AddPrize("energy", 2);
		prize3.AddPrize("spin", 2);
		
		Prize prize4 = new Prize();
		prize4.id = 4;
		prize4.AddPrize("coin", 1000);
		prize4.AddPrize("cash", 9);
		prize4.AddPrize("energy", 3);
		
		Prize prize5 = new Prize();
		prize5.id = 5;
		prize5.AddPrize("coin", 2000);
		prize5.AddPrize("cash", 17);
		prize5.AddPrize("energy", 5);
		prize5.AddPrize("spin", 5);
		
		Prize prize6 = new Prize();
		prize6.id = 6;
		prize6.AddPrize("coin", 5000);
		prize6.AddPrize("cash", 42);
		prize6.AddPrize("freeplay", 30);
		
		Prize prize7 = new Prize();
		prize7.id = 7;
		prize7.AddPrize("coin", 6500);
		prize7.AddPrize("cash", 55);
		prize7.AddPrize("energy", 10);
		prize7.AddPrize("spin", 10);
		
		Prize prize8 = new Prize();
		prize8.id = 8;
		prize8.AddPrize("coin", 8000);
		prize8.AddPrize("cash", 70);
		prize8.AddPrize("energy", 20);
		
		Prize prize9 = new Prize();
		prize9.id = 9;
		prize9.AddPrize("coin", 10000);
		prize9.AddPrize("cash", 85);
		prize9.AddPrize("energy", 25);
		prize9.AddPrize("freeplay", 60);
		
		//Adding prizes
		this.possiblePrizes.Add(prize0);
		this.possiblePrizes.Add(prize1);
		this.possiblePrizes.Add(prize2);
		this.possiblePrizes.Add(prize3);
		this.possiblePrizes.Add(prize4);
		this.possiblePrizes.Add(prize5);
		this.possiblePrizes.Add(prize6);
		this.possiblePrizes.Add(prize7);
		this.possiblePrizes.Add(prize8);
		this.possiblePrizes.Add(prize9);
		
		//Adding prize probabilities
		this.prizeProbabilities.Add(0.18f);
		this.prizeProbabilities.Add(0.25f);
		this.prizeProbabilities.Add(0.26f);
		this.prizeProbabilities.Add(0.18f);
		this.prizeProbabilities.Add(0.085f);
		this.prizeProbabilities.Add(0.023f);
		this.prizeProbabilities.Add(0.01f);
		this.prizeProbabilities.Add(0.006f);
		this.prizeProbabilities.Add(0.004f);
		this.prizeProbabilities.Add(0.002f);
	}

	private void Start()
	{
		this.Localize();
	}
	
	private void Localize()
	{
		// Titles and labels are upper-cased; the insert-coin and double-prize texts keep the case
		// of the localized string.
		this.textShop.text = LanguageManager.Instance.GetLocalizedString("pr_shop_title").ToUpper();
		this.textCoin.text = LanguageManager.Instance.GetLocalizedString("pr_label_coin").ToUpper();
		this.textBucks.text = LanguageManager.Instance.GetLocalizedString("pr_label_cash").ToUpper();
		this.textFuel.text = LanguageManager.Instance.GetLocalizedString("pr_label_fuel").ToUpper();
		this.textVigogreen.text = LanguageManager.Instance.GetLocalizedString("pr_label_energy").ToUpper();
		this.textSpecialOffer.text = LanguageManager.Instance.GetLocalizedString("special_offer").ToUpper();
		this.textRemoveAds.text = LanguageManager.Instance.GetLocalizedString("remove_ads").ToUpper();
		this.textInsertCoin.text = LanguageManager.Instance.GetLocalizedString("pr_shop_insertcoin");
		this.textDoublePrize.text = LanguageManager.Instance.GetLocalizedString("pr_shop_double");
	}

	public void UpdateAllBars()
	{
		// Calls DirectSet on the GUIValueContainer of each of the four bars. Every bar object must
		// carry that component.
		this.coinBar.GetComponent<GUIValueContainer>().DirectSet();
		this.cashBar.GetComponent<GUIValueContainer>().DirectSet();
		this.energyBar.GetComponent<GUIValueContainer>().DirectSet();
		this.fuelBar.GetComponent<GUIValueContainer>().DirectSet();
	}
	
	/// <summary>
	/// Price steps with the coins inserted today: 0 gives 250, 1 gives 500, and 2 or more gives
	/// 1000. The price label is updated to match.
	/// </summary>
	private void CalculateSpinCost()
	{
		this.spinCost = 250;
		
		if(this.coinsInsertedToday > 0)
			this.spinCost = 500;
		
		if(this.coinsInsertedToday > 1)
			this.spinCost = 1000;
		
		this.spinCostText.text = spinCost.ToString();
	}	
	
	/// <summary>
	/// Buys one stored spin with coins. It is ignored in tutorial mode. If the player cannot pay,
	/// the coin shop opens instead. Otherwise the price is deducted, the count of coins inserted
	/// today goes up, and the next price is worked out.
	/// </summary>
	public void InsertCoin()
	{	
		if(GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial)
			return;
		
		ActivateBar(this.coinBar);
			
		// Compares against the price worked out before this insert. For example, the first coin of
		// the day costs 250 and then raises the price to 500.
		if(ObscuredPrefs.GetInt("user_coins") < this.spinCost)
		{
			this.SelectCoinsShop();
			return;
		}
		
		//Play sound
		AkSoundEngine.PostEvent("slot_coin", GameManager.Instance.gameObject);
		
		//Subtract coins
		ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") - (int)this.spinCost);
		// Adds the coins paid, not a count of spins.
		ObscuredPrefs.SetInt("log_slotPaidSpins", ObscuredPrefs.GetInt("log_slotPaidSpins") + (int)this.spinCost);
		this.doneShopping = true;
		
		//Analytics
		if(this.spinCost == 250)
			GoogleAnalyticsV4.instance.LogEvent("Purchase", "Slot_1", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		else if(this.spinCost == 500)
			GoogleAnalyticsV4.instance.LogEvent("Purchase", "Slot_2", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		else if(this.spinCost == 1000)
			GoogleAnalyticsV4.instance.LogEvent("Purchase", "Slot_3", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		
		//UI feedback
		GameManager.Instance.RefreshCoins();
		
		// Plays the coin-flow animation of spinCost coins toward the slot's coin target.
		GameManager.Instance.guiElements.flow.Emit(GUIValueContainer.ValueItem.Coin, this.coinTarget, 1.0f, (int)this.spinCost, GUIFlow.EmitType.DownIn, 1.0f, this.animator);
		
		//Coins inserted today
		this.coinsInsertedToday++;
		ObscuredPrefs.SetInt("slot_coinsToday", ObscuredPrefs.GetInt("slot_coinsToday") + 1);	
		this.CalculateSpinCost();
		
		//Calculate spin and start process
		ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") + 1);
		StartCoroutine(UpdateSpinLabel(false));
		
		//Activate double prize if needed
		this.EnableDoublePrize();
	}
	
	/// <summary>
	/// Starts a drag. The finger offset is taken only when exactly one touch is down; with more
	/// touches the previous offset is kept. Setting leverActive hands the ball to FixedUpdate,
	/// which follows the finger.
	/// </summary>
	public void TouchLever()
	{
		if(!this.canvas.interactable)
			return;
			
		if(Input.touchCount == 1)
			this.touchDifferenceY = this.leverBall.transform.position.y - this.cam.ScreenToWorldPoint(new Vector3(0, Input.GetTouch(0).position.y, 0f)).y;
		
		this.leverActive = true;
		this.touchTimer = Time.unscaledTime;
	}
	
	/// <summary>
	/// A release within 0.25 s counts as a tap. It locks the canvas and starts the automatic pull
	/// in FixedUpdate. Longer presses are handled in FixedUpdate, which ends the drag when no
	/// touches remain.
	/// </summary>
	public void UntouchLever()
	{
		if(!this.canvas.interactable)
			return;
		
		if(Time.unscaledTime - this.touchTimer < 0.25f)
		{
			this.canvas.interactable = false;
			this.automaticLeverDown = true;
		}
	}
	
	void FixedUpdate()
	{
		// Nothing runs while the slot's animation handle is inactive, so the lever, shutter and
		// slide tweens freeze off-screen.
		if(!this.animator.gameObject.activeInHierarchy)
			return;
			
		this.shopSize = this.shopContainer.rect.width;

		// Passes the third reel's current speed to the reel_speed sound parameter.
		AkSoundEngine.SetRTPCValue("reel_speed", this.reel_3.tempSpeed);
		// Saved before the ball moves so the speed parameter below can compare this step with the
		// last.
		this.leverPrevY = leverCurrentY;
		
		// Three modes that exclude each other: following the finger, the automatic pull after a
		// tap, and springing back toward the top.
		if(this.leverActive)
		{
			// Follows the first touch's screen y, converted to world space, plus the offset taken
			// at touch-down.
			if(Input.touchCount > 0)
				this.leverBall.transform.position = new Vector3(
					this.leverBall.transform.position.x,
					this.cam.ScreenToWorldPoint(Input.GetTouch(0).position).y + (float)this.touchDifferenceY,
					this.leverBall.transform.position.z
				);
				

			// A drag ends when no touches remain. It spins only if the ball was let go below
			// activationThreshold.
			if(Input.touchCount == 0)
			{
				this.leverActive = false;
				if(this.leverBall.transform.localPosition.y < this.activationThreshold)
				{
					this.SpinSlot();
				}
			}
		}
		else
		
		if(this.automaticLeverDown)
		{
			// SmoothStep with a fixed t of 0.25 moves the ball 15.625% of the remaining distance
			// each step. From 393 toward -240 the first step covers about 99 units.
			this.leverBall.transform.localPosition = new Vector3(
					this.leverBall.transform.localPosition.x,
					Mathf.SmoothStep(this.leverBall.transform.localPosition.y, this.currentLeverBallExtents.x, 0.25f),
					this.leverBall.transform.localPosition.z
				);
			// Within 10 units of the bottom, the impact sound plays and SpinSlot runs. With no
			// spins the bottom is 196.5, so the pull stops there and SpinSlot only unlocks the
			// canvas.
			if(this.leverBall.transform.localPosition.y < currentLeverBallExtents.x + 10f)
			{	
				AkSoundEngine.SetRTPCValue("handle_dynamic", Mathf.Abs(this.leverSoundPitch));
				AkSoundEngine.PostEvent("slot_handle_impact_1", GameManager.Instance.gameObject);
					
				this.automaticLeverDown = false;
				this.SpinSlot();
			}
		}
		else
		{
			// Spring-back: a t of 0.2 moves the ball 10.4% of the remaining distance toward the
			// top on each step.
			this.leverBall.transform.localPosition = new Vector3(
					this.leverBall.transform.localPosition.x,
					Mathf.SmoothStep(this.leverBall.transform.localPosition.y, this.currentLeverBallExtents.y, 0.2f),
					this.leverBall.transform.localPosition.z
				);
		}
		
		// The clamp runs after all three modes, so neither a finger nor the easing can push the
		// ball past the current range.
		this.leverBall.transform.localPosition = new Vector3(
				this.leverBall.transform.localPosition.x,
				Mathf.Clamp(this.leverBall.transform.localPosition.y, this.currentLeverBallExtents.x, this.currentLeverBallExtents.y),
				this.leverBall.transform.localPosition.z
			);
		
		// delta is |y| divided by the top extent, clamped to 0..1. The scale works out to 1.26 -
		// (delta/1.6)^π: 1.26 at y 0 and about 1.03 at the top, since 0.625^π ≈ 0.23.
		float delta = Mathf.Clamp01((Mathf.Abs(this.leverBall.transform.localPosition.y) / this.currentLeverBallExtents.y));
		this.leverBall.transform.localScale = Vector3.one * (0.26f - (-1 + Mathf.Pow((delta / 1.6f), Mathf.PI)));
		
		// Points the reflection along the line from the slot machine's centre to the reflection
		// itself. The angle is turned 90° and wrapped into 0..360.
		float angle = Mathf.Atan2(this.leverReflection.transform.position.y - this.slotMachine.transform.position.y, 
			this.leverReflection.transform.position.x - this.slotMachine.transform.position.x) * Mathf.Rad2Deg;
        float reflectionAngle = Mathf.Repeat(angle + 90f, 360f);
		this.leverReflection.transform.localEulerAngles = new Vector3(0f, 0f, reflectionAngle);
		
		// Above y 0 the pole stands upright and white. Below it the pole is flipped vertically and
		// greyed, so it seems to swing past its pivot. Either way its y is the ball's y / 14 - 10;
		// at y 393 that is about 18.1.
		if(this.leverBall.transform.localPosition.y >= 0f)
		{
			this.leverPole.color = Color.white;
			this.leverPole.transform.localPosition = new Vector3(this.leverPole.transform.localPosition.x, 
																 this.leverBall.transform.localPosition.y / 14f - 10f, 
																 this.leverPole.transform.localPosition.z);
			this.leverPole.transform.localScale = Vector3.one;
		}
		else
		{
			this.leverPole.GetComponent<Image>().color = new Color(0.85f, 0.85f, 0.85f, 1f);
			this.leverPole.transform.localPosition = new Vector3(this.leverPole.transform.localPosition.x, 
																 this.leverBall.transform.localPosition.y / 14f - 10f, 
																 this.leverPole.transform.localPosition.z);
			this.leverPole.transform.localScale = new Vector3(1, -1, 1);
		}
		
		// Fill runs from 0.3 at y 0 to 1.0 at the top. At y -240 it is 0.3 + 0.7 × 240/393 ≈ 0.73.
		this.leverPole.fillAmount = 0.3f + ((0.7f / this.currentLeverBallExtents.y) * Mathf.Abs(this.leverBall.transform.localPosition.y));
		
		this.spinLabel.transform.localEulerAngles = new Vector3 (0f, 0f, Mathf.SmoothStep(this.spinLabel.transform.localEulerAngles.z, this.spinLabelTargetAngle, 0.25f));	
		
		// While UpdateSpinLabel holds ghostDisappear, the old count drifts up 4 units and loses
		// 0.03 alpha on each step.
		if(this.ghostDisappear)
		{
			this.spinCountGhost.transform.localPosition += Vector3.up * 4f;
			this.spinCountGhost.color = new Color(1f, 1f, 1f, this.spinCountGhost.color.a - 0.03f);
		}
		
		// The position is sampled before time advances, so the first step after SetShopOpen still
		// draws the start position.
		float shutterPos = Mathf.SmoothStep(this.shutterStart, this.shutterTarget, Mathf.Clamp01(this.shutterTime));
		this.shutterTime = this.shutterTime + Time.fixedDeltaTime;
		this.shutter.anchoredPosition = new Vector2(this.shutter.anchoredPosition.x, shutterPos);

		//Switch shop positions
		this.shopTime += 0.1f;
		this.shopTime = Mathf.Clamp01(this.shopTime);
		
		// Both pages are sized to the container width, and the section page sits one width to the
		// right of main. Sliding main to -shopSize brings the sections to x 0.
		this.shopMain.sizeDelta = new Vector2(this.shopSize, this.shopMain.sizeDelta.y);
		this.shopSections.sizeDelta = new Vector2(this.shopSize, this.shopSections.sizeDelta.y);

		float shopXPos = 0f;

		if(this.showMain)
			shopXPos = Mathf.SmoothStep(this.shopStart, 0f, Mathf.Clamp01(this.shopTime));
		else
			shopXPos = Mathf.SmoothStep(this.shopStart, -this.shopSize, Mathf.Clamp01(this.shopTime));

		this.shopMain.anchoredPosition = new Vector2(shopXPos, this.shopMain.anchoredPosition.y);
		this.shopSections.anchoredPosition = new Vector2(shopXPos + this.shopSize, this.shopSections.anchoredPosition.y);

		// Stretches each bundle in the purchase scroller to one full shop width, so each bundle
		// fills one page of the snap scroller. Every child needs a LayoutElement.
		foreach(Transform child in PurchaseManager.Instance.bundleScroller)
		{
			child.GetComponent<LayoutElement>().minWidth = this.shopSize;
			child.GetComponent<LayoutElement>().preferredWidth = this.shopSize;
		}
		
		// Highlights the dot whose index matches the snap scroller's current bundle and dims the
		// rest.
		for(int i = 0; i < this.dotContainer.childCount; i++) {
			Image dot = this.dotContainer.GetChild(i).GetComponent<Image>();
			if(i == bundleSnap.currentIndex) {
				dot.color = GameManager.Instance.RGB(255, 170, 0);
			}
			else {
				dot.color = GameManager.Instance.RGB(107, 144, 159);
			}
		}
		
		this.leverCurrentY = Mathf.Clamp(this.leverBall.transform.localPosition.y, this.currentLeverBallExtents.x, this.currentLeverBallExtents.y);		
		
		// Target is the change in y per step divided by 50, clamped to ±1, then eased with t 0.7
		// (78.4% of the way). A drop of 25 units in one step aims at -0.5.
		this.leverSoundPitch = Mathf.SmoothStep(this.leverSoundPitch, Mathf.Clamp((this.leverCurrentY - this.leverPrevY) / 50f, -1f, 1f), 0.7f);
		AkSoundEngine.SetRTPCValue("handle_speed", this.leverSoundPitch);
		
		// Fires within 1 unit of the bottom and re-arms only after the ball rises 30 units above
		// it. This gap stops jitter at the limit from repeating the sound.
		if(this.leverBall.transform.localPosition.y <= this.currentLeverBallExtents.x + 1f && !this.reachedBottom)
		{
			this.reachedBottom = true;
			AkSoundEngine.SetRTPCValue("handle_dynamic", Mathf.Abs(this.leverSoundPitch));
			AkSoundEngine.PostEvent("slot_handle_impact_1", GameManager.Instance.gameObject);
		}
		
		if(this.leverBall.transform.localPosition.y > this.currentLeverBallExtents.x + 30f && this.reachedBottom)
		{
			this.reachedBottom = false;
		}
		
		// Same latch at the top, with the same 1-unit and 30-unit gap, using the second impact
		// sound.
		if(this.leverBall.transform.localPosition.y >= this.currentLeverBallExtents.y - 1f && !this.reachedTop)
		{
			this.reachedTop = true;
			AkSoundEngine.SetRTPCValue("handle_dynamic", Mathf.Abs(this.leverSoundPitch));
			AkSoundEngine.PostEvent("slot_handle_impact_2", GameManager.Instance.gameObject);
		}
		
		if(this.leverBall.transform.localPosition.y < this.currentLeverBallExtents.y - 30f && this.reachedTop)
		{
			this.reachedTop = false;
		}
		
		// The pull arrows are hidden while input is locked or the counter reads "0".
		if(!this.canvas.interactable || this.spinCount.text == "0")
		{
			foreach(Image img in this.arrows)
				img.enabled = false;
		}
		else {
			foreach(Image img in this.arrows)
				img.enabled = true;
		}
	}	
	
	private void SetShopOpen()
	{
		// Starts only if the shutter is below 1100. Calling it again while open does not restart
		// the tween or replay the sound.
		if(this.shutter.anchoredPosition.y < 1100f)
		{
			this.shutterTime = 0f;
			this.shutterStart = this.shutter.anchoredPosition.y;
			this.shutterTarget = 1200f;
			AkSoundEngine.PostEvent("shutter_open", GameManager.Instance.gameObject);
		}
	}
	
	/// <summary>
	/// Starts the shutter easing down from where it is now to 0.
	/// </summary>
	private void SetShopClosed()
	{
		this.shutterTime = 0f;
		this.shutterStart = this.shutter.anchoredPosition.y;
		this.shutterTarget = 0f;
	}
	
	/// <summary>
	/// shutterTime 1 makes the next FixedUpdate place the shutter at 1200 at once, with no
	/// animation or sound.
	/// </summary>
	private void ForceOpenShop()
	{
		this.shutterTime = 1f;
		this.shutterStart = this.shutter.anchoredPosition.y;
		this.shutterTarget = 1200f;
	}	
	
	public void SpinSlot()
	{
		// Stops a revert queued by an earlier spin from switching the bar during this one.
		this.CancelInvoke("RevertToCoinBar");
		
		// With no stored spin, only the input lock set by the tap path is undone.
		if(ObscuredPrefs.GetInt("slot_spins") == 0)
		{
			this.canvas.interactable = true;
			return;
		}
		
		// A spin already running keeps input blocked and is not queued.
		if((bool)this.slotProcessActive)
		{
			this.canvas.interactable = false;
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);			
			return;
		}
		
		// The flag is set before the coroutine starts, so a lever event on a later step sees it.
		this.slotProcessActive = true;
		this.doneShopping = true;
		
		
		this.canvas.interactable = false;
		GameManager.Instance.guiElements.inputBlocker.SetActive(true);
		
		// The stored spin is used up before the result is known, so leaving mid-spin does not
		// refund it.
		ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") - 1);
		
		// Passing true shows the previous count floating away above the new one.
		StartCoroutine(UpdateSpinLabel(true));
		// Started by name, as a string.
		StartCoroutine("SlotProcess");
		
		if(GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial)
		{
			GameManager.Instance.guiElements.tutorialSpotlight.CloseSpotlight();
		}
	}
		
	/// <summary>
	/// Returns a reward type and amount. The first play of the tutorial always pays 20 cash.
	/// Otherwise a random number picks a tier, and that tier's Prize chooses the actual reward.
	/// </summary>
	private KeyValuePair<string, int> GetPrize()
	{
		if(ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
		{
			return new KeyValuePair<string, int>("cash", 20);
		}
		
		//Extract rnd prize
		ObscuredFloat randPrize = UnityEngine.Random.Range(0.0f, 1.0f);
		
		//Find probability index
		float prizeProb = (float)this.prizeProbabilities[0];
		int probIndex = 0;
		// Walks the running sum of probabilities. For a draw of 0.5: 0.18, then 0.43, then 0.69
		// stops the walk at index 2, so tier 2.
		while((float)randPrize >= prizeProb)
		{
			prizeProb += (float)this.prizeProbabilities[probIndex + 1];
			probIndex++;
		}

		foreach(Prize prize in this.possiblePrizes)
		{
			if((int)prize.id == probIndex)
			{
				return prize.ExtractRandomPrize();
			}
		}
	
		// Reached only if no Prize has the chosen id. The empty key then matches no case in
		// SlotProcess, so nothing is paid out.
		GameManager.Instance.Log("Error: no prize extracted. Please check prize list and probability.");
		return new KeyValuePair<string, int>(string.Empty, 0);
	}
	
	/// <summary>
	/// Draws the prize at the start, so the reels only act out a result that is already fixed.
	/// Real-time waits ignore timeScale. Reels stop about 2.6, 3.1 and 3.6 s in, and the reward is
	/// added at about 4.0 s.
	/// </summary>
	IEnumerator SlotProcess()
	{
		//log event
		GoogleAnalyticsV4.instance.LogEvent("Slot", "Spin", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		
		KeyValuePair<string, int> prizeWon = this.GetPrize();
		//log event
		GoogleAnalyticsV4.instance.LogEvent("Slot", "Won " + prizeWon.Key, prizeWon.Value.ToString("N0"), 0);
		GameManager.Instance.Log("Prize has been selected. Type: " + prizeWon.Key + ", value: " + prizeWon.Value + ".");
		
		// Doubling applies only to the amount credited. The prize text below shows the undoubled
		// value.
		ObscuredInt realPrizeValue = prizeWon.Value;
		if(this.doublePrize)
			realPrizeValue *= 2;		
		
		// Each reward type maps to fixed symbol targets on the three reels. "freeplay" has no case
		// here, so the reels keep whatever targetNumber they held before.
		switch(prizeWon.Key)
		{
			case "coin":
				this.reel_1.targetNumber = 1;
				this.reel_2.targetNumber = 2;
				this.reel_3.targetNumber = 1;
			break;

			case "cash":
				this.reel_1.targetNumber = 2;
				this.reel_2.targetNumber = 4;
				this.reel_3.targetNumber = 2;
			break;

			case "energy":
				this.reel_1.targetNumber = 3;
				this.reel_2.targetNumber = 1;
				this.reel_3.targetNumber = 4;
			break;

			case "spin":
				this.reel_1.targetNumber = 4;
				this.reel_2.targetNumber = 3;
				this.reel_3.targetNumber = 3;
			break;
		
		}
		
		this.prizeValue.text = string.Empty;
		
		//Start reels
		this.reel_1.state = GUIReel.SlotState.SPIN;		
		this.reel_2.state = GUIReel.SlotState.SPIN;		
		this.reel_3.state = GUIReel.SlotState.SPIN;	

		AkSoundEngine.PostEvent("reel_start", GameManager.Instance.gameObject);
		
		yield return new WaitForSecondsRealtime(2.5f);
		
		// Each reel switches to TARGET, its stop sound follows 0.1 s later, and there is a 0.4 s
		// gap before the next reel.
		this.reel_1.state = GUIReel.SlotState.TARGET;
		yield return new WaitForSecondsRealtime(0.1f);
		AkSoundEngine.PostEvent("slot_reel_end_1", GameManager.Instance.gameObject);
		yield return new WaitForSecondsRealtime(0.4f);
		
		this.reel_2.state = GUIReel.SlotState.TARGET;
		yield return new WaitForSecondsRealtime(0.1f);
		AkSoundEngine.PostEvent("slot_reel_end_2", GameManager.Instance.gameObject);
		yield return new WaitForSecondsRealtime(0.4f);
		
		this.reel_3.state = GUIReel.SlotState.TARGET;
		yield return new WaitForSecondsRealtime(0.1f);
		AkSoundEngine.PostEvent("slot_reel_end_3", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("reel_stop", GameManager.Instance.gameObject);
		
		yield return new WaitForSecondsRealtime(0.4f);
		
		switch(prizeWon.Key)
		{
			case "coin":				
				// Each branch raises the player balance and its absolute log, then shows the bar
				// for that currency. Coin, cash and energy also add to a slot-winnings log.
				ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + (int)realPrizeValue);
				ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + (int)realPrizeValue);
				
				this.prizeValue.text = "x" + prizeWon.Value;
				this.ActivateBar(coinBar);
			
				GameManager.Instance.RefreshCoins();				
				ObscuredPrefs.SetInt("log_slotWonCoins", ObscuredPrefs.GetInt("log_slotWonCoins") + (int)realPrizeValue);
			break;
			
			case "cash":			
				ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + (int)realPrizeValue);
				ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + (int)realPrizeValue);
				
				// Cash also records a local transaction with the backend manager for the credited
				// amount.
				BackendManager.Instance.GenerateLocalTransaction(realPrizeValue);
				
				this.prizeValue.text = "x" + prizeWon.Value;
				this.ActivateBar(cashBar);
			
				GameManager.Instance.RefreshCash();
				ObscuredPrefs.SetInt("log_slotWonCash", ObscuredPrefs.GetInt("log_slotWonCash") + (int)realPrizeValue);
			break;
			
			case "energy":				
				ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + (int)realPrizeValue);
				ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + (int)realPrizeValue);
				
				this.prizeValue.text = "x" + prizeWon.Value;
				this.ActivateBar(energyBar);
			
				GameManager.Instance.RefreshEnergy();
				ObscuredPrefs.SetInt("log_slotWonEnergy", ObscuredPrefs.GetInt("log_slotWonEnergy") + (int)realPrizeValue);
			break;
			
			case "spin":				
				// A spin reward goes back into the stored spin count, and the label is refreshed
				// at once.
				ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") + (int)realPrizeValue);			
				this.prizeValue.text = "x" + prizeWon.Value;
				StartCoroutine(UpdateSpinLabel(false));
			break;
			
			case "freeplay":				
				// Free play is activated for 60 × the amount. A 15 prize passes 900, or 1800 when
				// doubled.
				FuelManager.Instance.ActivateFreePlay(60 * (int)realPrizeValue);
				this.ActivateBar(fuelBar);
				this.prizeValue.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_shop_freeminutes_1p"), prizeWon.Value.ToString());
				ObscuredPrefs.SetInt("log_slotWonFuel", ObscuredPrefs.GetInt("log_slotWonFuel") + (int)realPrizeValue);
			break;
		}
		
		//Light up!
		this.InvokeRepeating("SwitchLightUpValue", 0f, 0.07f);
		this.Invoke("StopLightUp", 1.4f);
		this.Invoke("RevertToCoinBar", 3f);
		this.Invoke("CleanPrizeText", 3f);
				
		yield return new WaitForSecondsRealtime (1f);
		
		if(ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
		{
			//For the tutorial, set today's date
			var today = TimeManager.Instance.GetDateTime();
			// Stores the day as Year × 365 + DayOfYear, written as a string to slot_playDays.
			var currentDay = today.Year * 365 + today.DayOfYear;
			ObscuredPrefs.SetString("slot_playDays", currentDay.ToString());
			
			yield return new WaitForSecondsRealtime(0.8f);
			GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_10"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
			// When the tutorial dialog closes, TutorialToMenu loads a racetrack and restores the
			// main menu.
			GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, delegate {
				StartCoroutine("TutorialToMenu");
			});
			
			this.canvas.interactable = true;
			GameManager.Instance.guiElements.inputBlocker.SetActive(false);
			
			// Input and the spin flag are released before GoBackTutorial fades the screen out.
			this.slotProcessActive = false;
			
			this.GoBackTutorial();
		}
		else
		{
			// After a normal spin the offer page is shown if its button is visible. The shutter
			// opens, and input unlocks 0.2 s later.
			if(this.offerButton.activeSelf)
				this.SelectOfferShop();
			
			this.SetShopOpen();		
			yield return new WaitForSecondsRealtime(0.2f);
			
			this.canvas.interactable = true;
			GameManager.Instance.guiElements.inputBlocker.SetActive(false);
			
			this.slotProcessActive = false;
		}
	}
	
	private void SwitchLightUpValue()
	{
		// Each call flips the value highlight and switches the neon between full and half alpha.
		this.lightUpValue.SetActive(!this.lightUpValue.activeSelf);
		if(this.neon.color.a < 0.9f)
			this.neon.color = new Color(1f, 1f, 1f, 1f);
		else
			this.neon.color = new Color(1f, 1f, 1f, 0.5f);
	}
	
	private void StopLightUp()
	{
		this.CancelInvoke("SwitchLightUpValue");
		this.neon.color = new Color(1f, 1f, 1f, 1f);
		this.lightUpValue.SetActive(false);
		this.ReloadDoublePrize();
	}
	
	public IEnumerator UpdateSpinLabel(bool showGhost)
	{		
		// Reads the stored spin count again, so it shows the value after any change made just
		// before the call.
		ObscuredInt spins = ObscuredPrefs.GetInt("slot_spins");
		this.spinCount.text = spins.ToString();
		if(showGhost)
		{
			// Called right after SpinSlot has taken a spin, so spins + 1 is the count before the
			// pull. The ghost floats up for 1 s while FixedUpdate fades it.
			this.spinCountGhost.text = ((int)spins + 1).ToString();
			this.spinCountGhost.transform.localPosition = Vector3.zero;
			this.spinCountGhost.color = new Color(1f, 1f, 1f, 1f);
			this.spinCountGhost.gameObject.SetActive(true);
			this.ghostDisappear = true;
			
			yield return new WaitForSecondsRealtime(1f);
			
			this.ghostDisappear = false;
			this.spinCountGhost.gameObject.SetActive(false);
		}
	
		// With spins left, the label rotates to 0° and the lever gets full travel. At zero the
		// label turns to 95° and the travel shrinks to the upper half, from top / 2 to top.
		if((int)spins > 0)
		{
			this.spinLabelTargetAngle = 0f;
			this.currentLeverBallExtents = this.leverBallExtents;
		}
		else
		{
			this.spinLabelTargetAngle = 95f;
			this.currentLeverBallExtents = new Vector2(this.leverBallExtents.y / 2f, this.leverBallExtents.y);
		}
		
		yield return true;
	}
	
	/// <summary>
	/// Five-step chase over the first three arrows. Each arrow steps through alpha 1, 0.5, 0.1 and
	/// 0 one step behind the arrow before it. At the 0.2 s repeat set when the screen opens, one
	/// cycle takes 1 s.
	/// </summary>
	private void CycleArrows()
	{
		switch(this.arrowCounter)
		{
			case 0:
				this.arrows[0].color = Color.white;
				this.arrows[1].color = new Color(1f, 1f, 1f, 0f);
				this.arrows[2].color = new Color(1f, 1f, 1f, 0f);
				this.arrowCounter = 1;
			break;
			
			case 1:
				this.arrows[0].color = new Color(1f, 1f, 1f, 0.5f);
				this.arrows[1].color = Color.white;
				this.arrows[2].color = new Color(1f, 1f, 1f, 0f);
				this.arrowCounter = 2;
			break;
			
			case 2:
				this.arrows[0].color = new Color(1f, 1f, 1f, 0.1f);
				this.arrows[1].color = new Color(1f, 1f, 1f, 0.5f);
				this.arrows[2].color = Color.white;
				this.arrowCounter = 3;
			break;
			
			case 3:
				this.arrows[0].color = new Color(1f, 1f, 1f, 0f);
				this.arrows[1].color = new Color(1f, 1f, 1f, 0.1f);
				this.arrows[2].color = new Color(1f, 1f, 1f, 0.5f);
				this.arrowCounter = 4;
			break;
			
			case 4:
				this.arrows[0].color = new Color(1f, 1f, 1f, 0f);
				this.arrows[1].color = new Color(1f, 1f, 1f, 0f);
				this.arrows[2].color = new Color(1f, 1f, 1f, 0.1f);
				this.arrowCounter = 0;
			break;
		}
	}

	private void CleanPrizeText()
	{
		this.prizeValue.text = string.Empty;
	}
	
	//SHOP NAVIGATION*****************
	public void SelectMainShop()
	{
		// Does nothing if main is already the slide target, so no sound plays and the slide does
		// not restart.
		if(this.showMain)
			return;
			
		//Play sound
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		
		this.showMain = true;
		this.backButton.DoFadeOut();
		
		// Slides main from -shopSize back to 0 over ten FixedUpdate steps and hides the back
		// button.
		this.shopStart = -this.shopSize;
		this.shopEnd = 0f;
		this.shopTime = 0f;		
		
		this.ActivateBar(this.coinBar);
	}
	
	public void SelectCoinsShop()
	{
		// Page switches need the main page showing and the shutter tween at least 0.1 s along, and
		// are blocked in tutorial mode. shutterTime goes back to 0 whenever the shutter starts
		// moving.
		if(this.showMain && this.shutterTime >= 0.1f
			&& GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
		{
			this.shopCoin.SetActive(true);
			this.shopCash.SetActive(false);
			this.shopFuel.SetActive(false);
			this.shopEnergy.SetActive(false);
			this.shopOffer.SetActive(false);
			this.GoToShopAnimation();
			this.ActivateBar(this.coinBar);
		}
	}
	
	public void SelectCashShop()
	{
		if(this.showMain && this.shutterTime >= 0.1f
			&& GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
		{
			this.shopCoin.SetActive(false);
			this.shopCash.SetActive(true);
			this.shopFuel.SetActive(false);
			this.shopEnergy.SetActive(false);
			this.shopOffer.SetActive(false);
			this.GoToShopAnimation();
			this.ActivateBar(this.cashBar);
		}
	}
	
	public void SelectFuelShop()
	{
		if(this.showMain && this.shutterTime >= 0.1f
			&& GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
		{
			// Hides the fuel shop button before the fuel page is shown.
			this.CheckFuelAvailability();
			
			this.shopCoin.SetActive(false);
			this.shopCash.SetActive(false);
			this.shopFuel.SetActive(true);
			this.shopEnergy.SetActive(false);
			this.shopOffer.SetActive(false);
			this.GoToShopAnimation();
			this.ActivateBar(this.fuelBar);
		}
	}

	public void SelectEnergyShop()
	{
		if(this.showMain && this.shutterTime >= 0.1f
			&& GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
		{
			this.shopCoin.SetActive(false);
			this.shopCash.SetActive(false);
			this.shopFuel.SetActive(false);
			this.shopEnergy.SetActive(true);
			this.shopOffer.SetActive(false);
			this.GoToShopAnimation();
			// The energy and offer pages keep the coin bar, since energy is bought with coins.
			this.ActivateBar(this.coinBar);
		}
	}
	
	public void SelectOfferShop()
	{
		if(this.showMain && this.shutterTime >= 0.1f
			&& GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
		{
			this.shopCoin.SetActive(false);
			this.shopCash.SetActive(false);
			this.shopFuel.SetActive(false);
			this.shopEnergy.SetActive(false);
			this.shopOffer.SetActive(true);
			this.GoToShopAnimation();
			this.ActivateBar(this.coinBar);
		}
	}

	//DOUBLE************
	public void GetDoublePrize()
	{
		// Asks the ads manager for an ad tied to the DoublePrize reward.
		UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.DoublePrize);
	}
	
	private void EnableDoublePrize()
	{
		// The button is offered only if a spin is stored and no double prize is armed yet.
		if(ObscuredPrefs.GetInt("slot_spins") > 0 && !this.doublePrize)
		{
			this.doubleButton.SetActive(true);
		}
	}
	
	public void UseDoublePrize()
	{
		// Repeat calls are ignored. The pref keeps the double prize armed if the screen is closed
		// before the next spin.
		if(!this.doublePrize)
		{
			this.doubleIcon.SetActive(true);
			this.doubleButton.SetActive(false);
			
			this.doublePrize = true;
			ObscuredPrefs.SetInt("slot_hasDoublePrize", 1);
			GameManager.Instance.Log("Double slot machine prize has been activated.");
		}
	}
	
	/// <summary>
	/// Clears the double prize after a spin has used it. The button comes back only if another spin
	/// is stored.
	/// </summary>
	public void ReloadDoublePrize()
	{
		ObscuredPrefs.SetInt("slot_hasDoublePrize", 0);
		this.doublePrize = false;
		this.doubleIcon.SetActive(false);
	
		if(ObscuredPrefs.GetInt("slot_spins") > 0)
		{
			this.doubleButton.SetActive(true);
		}
		else
		{
			this.doubleButton.SetActive(false);
		}
		
		GameManager.Instance.Log("Double slot machine prize has been used.");
	}
	
	
	//CORE VIEW METHODS=========================================================================
	private void GoToShopAnimation()
	{
		//Play sound
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

		//Get animations and start
		this.backButton.DoFadeIn();
		
		this.showMain = false;
		// Main slides from 0 to -shopSize, bringing the section page in from the right, and the
		// back button fades in.
		this.shopStart = 0f;
		this.shopEnd = -this.shopSize;
		this.shopTime = 0f;
	}

	private void OpenTutorialSpotlight()
	{
		// Spotlights the lever helper inside the slot's animation handle.
		GameManager.Instance.guiElements.tutorialSpotlight.OpenSpotlight(this.animationHandle.transform, this.leverTutorial);
	}

	public void ActivateBar(GameObject barToActivate)
	{
		// Cancelling queued reverts keeps an earlier Invoke from overriding the bar chosen now.
		this.CancelInvoke("RevertToCoinBar");
		this.CancelInvoke("RevertToCashBar");
		
		this.coinBar.transform.localScale = Vector3.zero;
		this.cashBar.transform.localScale = Vector3.zero;
		this.fuelBar.transform.localScale = Vector3.zero;
		this.energyBar.transform.localScale = Vector3.zero;
		
		barToActivate.transform.localScale = Vector3.one;
	}
	
	private void RevertToCoinBar()
	{
		this.ActivateBar(this.coinBar);
	}
	
	private void RevertToCashBar()
	{
		this.ActivateBar(this.cashBar);
	}
	
	IEnumerator TutorialToMenu()
	{
		// Waits for a random racetrack to finish loading, then closes the loading screen and fades
		// in the main-menu UI.
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.GetRandomRacetrack(), true, true, false));
		GameManager.Instance.CloseLoadingScreen(false);
		AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
		
		GameManager.Instance.RefreshCoins();
		GameManager.Instance.RefreshCash();
		GameManager.Instance.RefreshEnergy();
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.FadeIn();
		GameManager.Instance.guiElements.scrollerMainMenu.FadeIn();
	}
	
	public void CheckAd()
	{
		// Shows every ad element when an ad is ready and hides them all otherwise.
		if(UnityAdsManager.Instance.CheckAdReady())
		{
			GameManager.Instance.Log("Ads ready");
			//Ads
			foreach(var ad in this.adElements)
			{
				ad.SetActive(true);
			}
		} else {
			GameManager.Instance.Log("Ads not ready");
			//Ads
			foreach(var ad in this.adElements)
			{
				ad.SetActive(false);
			}
		}
		
		// Runs after the general toggle. The fuel ad is hidden once stored fuel is above
		// maxFuelTanks - 2; with 5 tanks, that means at 4 or more.
		if(ObscuredPrefs.GetInt("user_fuel") > (int)FuelManager.Instance.maxFuelTanks - 2) {
			this.fuelAdElement.SetActive(false);
		}
	}
	
	public void CheckFuelAvailability()
	{
		this.fuelShopButton.SetActive(false);
	}
	
	public void BuyCoin(string id)
	{
		this.doneShopping = true;
		// Items ending in "_0" are paid for by watching an ad. Every other id goes to the store
		// purchase flow.
		if(id == "coin_0")
			UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.Coin);
		else
			PurchaseManager.Instance.StartPurchase(id);
	}
	
	public void BuyCash(string id)
	{
		this.doneShopping = true;
		if(id == "buck_0")
			UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.Cash);
		else
			PurchaseManager.Instance.StartPurchase(id);
	}
	
	public void BuyFuel(string id)
	{
		this.doneShopping = true;
		if(id == "fuel_0")
			UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.Fuel);
		else
			PurchaseManager.Instance.StartPurchase(id);
	}
	
	public void BuyEnergy(string id)
	{
		this.doneShopping = true;
		// energyBought is the amount of energy granted; only coins are charged. An id
		// outside 1–5 leaves both at 0.
		ObscuredInt energyBought = 0;
		ObscuredInt coinsNeeded = 0;
		
		// "0" is the ad-paid energy item; ids 1 to 5 are paid with coins from the table below.
		if(id == "0")
			UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.Energy);
		else
		{
			switch(id)
			{
				case "1":
					energyBought = 5;
					coinsNeeded = 5500;
				break;
				
				case "2":
					energyBought = 15;
					coinsNeeded = 15000;
				break;
				
				case "3":
					energyBought = 30;
					coinsNeeded = 25000;
				break;
				
				case "4":
					energyBought = 50;
					coinsNeeded = 37500;
				break;
				
				case "5":
					energyBought = 80;
					coinsNeeded = 50000;
				break;
			}
			
			// Too few coins slides back to main, then opens the coin shop 0.3 s later, which
			// leaves time for the return slide to play.
			if(ObscuredPrefs.GetInt("user_coins") < (int)coinsNeeded)
			{
				this.SelectMainShop();
				this.Invoke("SelectCoinsShop", 0.3f);
			}
			else
			{
				// The energy is granted and the coins taken straight away. The bars refresh 0.5 s
				// later through RefreshEnergy, and the energy bar reverts to coins after 2 s.
				ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + (int)energyBought);
				ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + (int)energyBought);
				
				ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") - (int)coinsNeeded);
				
				//Analytics
				GoogleAnalyticsV4.instance.LogEvent("Purchase", "Energy " + id, GameManager.Instance.GetPlayerLevel().ToString(), 0);
				
				this.ActivateBar(this.energyBar);
				this.Invoke("RevertToCoinBar", 2f);
				AkSoundEngine.PostEvent("cash_register_play", GameManager.Instance.gameObject);
				this.Invoke("RefreshEnergy", 0.5f);
			}
		}
	}
	
	public void BuyRemoveAds()
	{
		this.doneShopping = true;
		PurchaseManager.Instance.StartPurchase("remove_ads");
	}
	
	public void BuyOffer(string id)
	{
		// Does nothing while no offers are loaded.
		if(PurchaseManager.Instance.currentOffers.Count == 0)
			return;
			
		//Play sound
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		
		PurchaseManager.Instance.StartPurchase(id);
	}
	
	/// <summary>
	/// Called by Invoke from BuyEnergy after the purchase sound, so the bars update slightly later.
	/// </summary>
	private void RefreshEnergy()
	{
		AkSoundEngine.PostEvent("energy_play", GameManager.Instance.gameObject);
		GameManager.Instance.RefreshEnergy();
		GameManager.Instance.RefreshCoins();
	}
	
	public void FadeIn(GameObject previousPage)
	{
		// GoBack will return to this page instead of the last opened page.
		this.previousOpenedPage = previousPage;
		this.prizeValue.text = string.Empty;
		
		// Once the first-visit tutorial has run, the shutter opens at once without animating.
		if(ObscuredPrefs.GetInt("tutorial_shop") == 1)
			this.ForceOpenShop();			
		
		this.ContinueFadeIn();
	}
	
	/// <summary>
	/// With getFreeSpin the daily-spin text is shown and the shutter is not forced open. Otherwise
	/// the text is cleared and the first-visit rule applies as in the other overload.
	/// </summary>
	public void FadeIn(bool getFreeSpin)
	{
		//Check if we have an extra spin
		if(getFreeSpin)
		{
			this.prizeValue.text = LanguageManager.Instance.GetLocalizedString("pr_shop_dailyspin");
		}				
		else
		{
			this.prizeValue.text = string.Empty;
			
			if(ObscuredPrefs.GetInt("tutorial_shop") == 1)
				this.ForceOpenShop();

		}
		
		//Enable and activate FX
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
		{
			GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
			GameManager.Instance.guiElements.effectsVignette.FadeIn();
		}
		GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
		
		this.ContinueFadeIn();
	}
	
	/// <summary>
	/// Tutorial entry that adds one spin and sets up the screen itself instead of calling
	/// ContinueFadeIn. Spin price, ads, double prize and shop pages are not set here, and the lever
	/// spotlight opens 0.5 s later.
	/// </summary>
	public void FadeInTutorialMode()
	{
		this.prizeValue.text = LanguageManager.Instance.GetLocalizedString("pr_shop_dailyspin");
	
		ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") + 1);
		
		//Enable and activate FX
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
		
		StartCoroutine(UpdateSpinLabel(false));
		
		this.animationHandle.SetActive(true);
		this.animator.DoFadeIn();
		
		AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("menu_slot", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("slot_handle_start", GameManager.Instance.gameObject);
		
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
			AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);

		this.InvokeRepeating("CycleArrows", 0f, 0.2f);
		
		this.Invoke("OpenTutorialSpotlight", 0.5f);
	}
	
	private void ContinueFadeIn()
	{
		GameManager.Instance.guiElements.shopView.UpdateAllBars();
		
		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		
		//Close last opened page
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.RequireReceiver);
		GameManager.Instance.DisableShadows();
		
		//Refresh spin counter
		StartCoroutine(this.UpdateSpinLabel(false));
		
		this.backButton.gameObject.SetActive(true);
		
		//Fadeout go back button
		this.backButton.DoFadeOut();
		
		//Activate slot animator object
		this.animationHandle.SetActive(true);
		this.animator.DoFadeIn();
		
		//Check if player has bought anything
		this.doneShopping = false;
		
		//Check slot coins
		this.coinsInsertedToday = ObscuredPrefs.GetInt("slot_coinsToday");
		GameManager.Instance.Log(this.coinsInsertedToday + " coins inserted today in the slot machine.");
		this.CalculateSpinCost();
		
		//Check is player has ads
		this.CheckAd();
		
		//Check is player can buy fuel
		this.CheckFuelAvailability();
		
		//Set main menu
		this.SelectMainShop();
		
		//Check for active x2 prize
		if(ObscuredPrefs.GetInt("slot_hasDoublePrize") == 1)
		{
			this.UseDoublePrize();
		}
		else
		{
			this.EnableDoublePrize();
		}
		
		//GUI
		if(ObscuredPrefs.GetInt("user_removeAds") == 1)
		{
			this.removeAdsShopButton.SetActive(false);
		}
		else
		{
			this.removeAdsShopButton.SetActive(true);
		}
		
		//Play sound
		AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("menu_slot", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("slot_handle_start", GameManager.Instance.gameObject);
		
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
			AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);

		// Repeats every 0.2 s until GoBack or GoBackTutorial cancels it.
		this.InvokeRepeating("CycleArrows", 0f, 0.2f);
		
		//Check if this is the tutorial
		if(ObscuredPrefs.GetInt("tutorial_shop") == 0)
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			this.Invoke("SetShopOpen", 0.5f);
			Invoke("OpenTutorial", 1.7f);
			
			ObscuredPrefs.SetInt("tutorial_shop", 1);
		}
	}
	
	public void OpenTutorial()
	{
		// Unblocks the input that ContinueFadeIn blocked, then shows two dialog pages.
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		//Open tutorial for the first time
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_shop_1") + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_shop_2"), string.Empty, null, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_shop_3"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, null);
	}
	
	public void GoBack()
	{
		// Blocked in tutorial mode; the tutorial leaves through GoBackTutorial after its spin.
		if(GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial)
			return;
		
		//Play sound
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		
		this.CancelInvoke("CycleArrows");
		//Return to last open
		AkSoundEngine.PostEvent("menu_main", GameManager.Instance.gameObject);
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
			AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);

		// Returns to the page stored by FadeIn(GameObject) if there is one. Otherwise it restores
		// the last opened page, its scroller position, shadows and background effects.
		if(this.previousOpenedPage)
		{
			this.previousOpenedPage.SendMessage("FadeIn", SendMessageOptions.RequireReceiver);
			this.previousOpenedPage = null;
		}
		else
		{		
			AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
			
			GameManager.Instance.EnableShadows();
			
			if(GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
			{
				GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
				GameManager.Instance.guiElements.effectsVignette.FadeOut();
			}
					
			GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.RequireReceiver);
			GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.RequireReceiver);
			
			GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		}
		
		this.FadeOut();
		AkSoundEngine.PostEvent("slot_handle_stop", GameManager.Instance.gameObject);
	
		
		//Log coin purchases
		if(this.doneShopping)
		{
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false));
		}
	}
	
	/// <summary>
	/// Tutorial exit: it skips the page-return logic and always fades the background effects.
	/// </summary>
	private void GoBackTutorial()
	{
		//Play sound		
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		
		this.CancelInvoke("CycleArrows");
		//Return to last open
		AkSoundEngine.PostEvent("menu_main", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);

		AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);

		GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
		GameManager.Instance.guiElements.effectsVignette.FadeOut();
		
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		
		this.FadeOut();
		AkSoundEngine.PostEvent("slot_handle_stop", GameManager.Instance.gameObject);
	}
	
	private void FadeOut()
	{
		this.animator.DoFadeOut();
	}

	void Update()
	{
		// Lets the Android back button close the screen through GoBack, passing this screen's
		// animator to the handler.
		GameManager.Instance.HandleAndroidBackButton(this.animator, delegate {
			this.GoBack();
		});
	}
}
