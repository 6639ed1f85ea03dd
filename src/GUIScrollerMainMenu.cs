using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIScrollerMainMenu : MonoBehaviour
{
	private GUISnapScroller snap;
	private ScrollRect scroll;
	private GameObject animationHandle;
	private GUIAnimator animator;
	
	[Header("FB Bubble")]
	public GameObject fbBubble;
	public GameObject fbBubbleDarken;
	public GameObject fbBubbleGroupLogin;
	public GameObject fbBubbleGroupLike;
	public RectTransform fbBubbleSpinner;
	
	[Header("Offer Bubble")]
	public GameObject offerBubble;
	public Text offerTime;
	public RectTransform offerNotif;
	private float angle;
	
	[Header("Other bubbles")]
	public GameObject rateUsBubble;
	
	[Header("Tutorial images")]
	public Sprite tutorialSingle;
	public Sprite tutorialChallenge;
	public Sprite tutorialTournament;
	
	[Header("Mascottes")]
	public GameObject FB_mascotteJap;
	public GameObject FB_mascotteIntl;
	public GameObject FB_like_mascotteJap;
	public GameObject FB_like_mascotteIntl;
	public GameObject offer_mascotteJap;
	public GameObject offer_mascotteIntl;
	public GameObject rateUs_mascotteJap;
	public GameObject rateUs_mascotteIntl;
	
	[Header("Texts")]
	public Text textLogin;
	public Text textLoginPrize;
	public Text textSingle;
	public Text textChallenge;
	public Text textTournament;
	public Text textRateUs;
	public Text textOffer;
	
	[HideInInspector]
	public float scrollValue;
	private float spinnerAngle;
	private int offerTimestamp;
	
	void Awake()
	{
		animationHandle = transform.Find("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
		scroll = animationHandle.GetComponent<ScrollRect>();
		snap = animationHandle.GetComponent<GUISnapScroller>();
		
		if(IsInvoking("RotateSpinner") == false)
		{
			InvokeRepeating("RotateSpinner", 0f, 0.15f);
		}
		
		CheckFBBubble(false);
	}
	
	// Bisogna mettere il tutto in Start, per via dei messaggi $UNITY_MAIN$ in fase di inizializzazione
	void Start()
	{
		Localize();
		
		if(fbBubble)
		{
			if(GameManager.Instance.IsJapanese() == true)
			{
				FB_mascotteJap.SetActive(true);
				FB_mascotteIntl.SetActive(false);
				FB_like_mascotteJap.SetActive(true);
				FB_like_mascotteIntl.SetActive(false);
				offer_mascotteJap.SetActive(true);
				offer_mascotteIntl.SetActive(false);
			}
			else
			{
				FB_mascotteJap.SetActive(false);
				FB_mascotteIntl.SetActive(true);
				FB_like_mascotteJap.SetActive(false);
				FB_like_mascotteIntl.SetActive(true);
				offer_mascotteJap.SetActive(false);
				offer_mascotteIntl.SetActive(true);
			}
		}
	}
	
	void Localize()
	{
		if(fbBubble)
		{
			textLogin.text = LanguageManager.Instance.GetLocalizedString("connect");
			textLoginPrize.text = LanguageManager.Instance.GetLocalizedString("prize") +": "+ GameManager.Instance.socialLoginCoinPrize.ToString("N0");
		}
			
		textSingle.text = LanguageManager.Instance.GetLocalizedString("pr_main_single");
		textChallenge.text = LanguageManager.Instance.GetLocalizedString("challenge");
		textTournament.text = LanguageManager.Instance.GetLocalizedString("tournament");
		textRateUs.text = LanguageManager.Instance.GetLocalizedString("pr_main_rateus");
		
		if(textOffer != null)
		{
			textOffer.text = LanguageManager.Instance.GetLocalizedString("special_offer");
		}
	}
	
	public void CheckFBBubble(bool forceDestroy)
	{
		// Controlla se l'utente è passato da login a login (alla fine è irrilevante)
		if(ObscuredPrefs.GetString("user_loginType") == "30" || forceDestroy)
		{
			fbBubbleGroupLike.SetActive(true);
			fbBubbleGroupLogin.SetActive(false);
			CancelInvoke("RotateSpinner");
		}
	}
	
	public void SelectOffer()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
		GameManager.Instance.guiElements.shopView.FadeIn(false);
		GameManager.Instance.guiElements.shopView.SelectOfferShop();
	}
	
	public void SelectSingle()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		
		// Scopri quante scenografie sono sbloccate
		int howManySceneriesUnlocked = 0;
		int goToThis = 0;
		for(int s = 0; s < GameManager.Instance.availableSceneries.Count; s++)
		{
			if(ObscuredPrefs.GetInt("scn_"+ ((s + 1) * 100) +"_unlocked") == 1)
			{
				howManySceneriesUnlocked++;
			}
		}
		if(ObscuredPrefs.GetInt("scn_all_unlocked") == 1)
		{
			howManySceneriesUnlocked = GameManager.Instance.availableSceneries.Count;
		}
		
		// Vai all'ultima sbloccata (meno una (GOTO 0))
		goToThis = Mathf.Clamp(howManySceneriesUnlocked, 0, GameManager.Instance.availableSceneries.Count);
		
		// Ma se l'utente le ha finite tutte, scorri a quella dove non ha preso tutte le stelle
		bool stopLoop = false;
		if(goToThis >= GameManager.Instance.availableSceneries.Count - 1)
		{
			for(int s = 0; s < GameManager.Instance.availableSceneries.Count; s++)
			{
				for(int t = 0; t < 10; t++)
				{
					if(ObscuredPrefs.GetInt("trk_"+ ((s + 1) * 100 + (t + 1)) +"_stars") == 0)
					{
						goToThis = s;
						stopLoop = true;
						break;
					}
				}
				
				if(stopLoop == true)
				{
					break;
				}
			}
		}
		
		// Se le ha prese tutte, scorri a quella dove c'è un record non superato
		if(stopLoop == false && goToThis >= GameManager.Instance.availableSceneries.Count - 1)
		{
			for(int s = 0; s < GameManager.Instance.availableSceneries.Count; s++)
			{
				if(ObscuredPrefs.GetInt("scn_"+ ((s + 1) * 100) +"_stars") < 30)
				{
					goToThis = s;
					break;
				}
			}
		}
		
		GameManager.Instance.guiElements.scrollerSelectScenery.FadeIn(Mathf.Clamp(goToThis, 0, GameManager.Instance.availableSceneries.Count));

		FadeOut();
	}
	
	public void SelectChallenge()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		
		if(ObscuredPrefs.GetInt("settings_netVersion") > (int)GameManager.Instance.netVersion)
		{
			GameManager.Instance.guiElements.customPopup.Init(() => GameManager.Instance.guiElements.customPopup.FadeOut(), LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_chal_update"), false);
		}
		else if(!GameManager.Instance.guiElements.challengeView.firstInit)
		{
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_chal_unavailable"), true);
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_RefreshChallenges());
		}
		else
		{
			GameManager.Instance.guiElements.challengeDetailView.prevScrollerPosition = 1f;
			GameManager.Instance.guiElements.challengeView.FadeIn();
			FadeOut();
		}
	}
	
	public void SelectTournament()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		
		if(ObscuredPrefs.GetInt("settings_netVersion") > (int)GameManager.Instance.netVersion)
		{
			GameManager.Instance.guiElements.customPopup.Init(() => GameManager.Instance.guiElements.customPopup.FadeOut(), LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_tour_update"), false);
		}
		else if(!GameManager.Instance.guiElements.tournamentView.firstInit)
		{
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_tour_unavailable"), true);
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(true));
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(false));
		}
		else if(GameManager.Instance.tournamentList.Count == 0)
		{
			GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_tour_disabled"), true);
		}
		else
		{
			Tournament myCurrentTournament = null;

			System.DateTime dateTimeNow = TimeManager.Instance.GetDateTime();
			
			foreach(Tournament t in GameManager.Instance.tournamentList)
			{
				if(dateTimeNow >= t.startDate && dateTimeNow <= t.endDate)
				{
					myCurrentTournament = t;
					break;
				}
			}
			
			if(myCurrentTournament == null)
			{
				GameManager.Instance.guiElements.customPopup.Init(() => GameManager.Instance.guiElements.customPopup.FadeOut(), LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_tour_disabled"), false);
			}
			else
			{
				GameManager.Instance.guiElements.tournamentView.FadeIn();
				FadeOut();
			}
		}
	}
	
	public void SelectMoreGames()
	{
		Application.OpenURL("");
	}

	public void SelectRateUs()
	{
#if UNITY_ANDROID
		Application.OpenURL("market://details?id=it.redbitgames.pocketrush");
#elif UNITY_IPHONE
		Application.OpenURL("itms://itunes.apple.com/app/idYOUR_APP_ID&mt=8");
#elif UNITY_WSA_10_0
		Application.OpenURL("ms-windows-store:reviewapp?appid=YOUR_APP_ID");
#endif
	}

	public void FadeIn()
	{
		FadeIn(0);
	}
	
	public void FadeIn(int target)
	{
		if(GameManager.Instance.betaVersion && rateUsBubble)
		{
			Destroy(rateUsBubble);
		}
		
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.topBar.EnableHomeButton();
		GameManager.Instance.guiElements.bottomBar.FadeIn();
		GameManager.Instance.guiElements.bottomBar.EnableLinkButton();
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.effectsBGSolid.FadeOut();
		
		animationHandle.SetActive(true);
		animator.DoFadeIn();
		SetScrollerPosition(target);
		
		// Tutorial (mostra solo la prima volta)
		if(ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
		{
			GameManager.Instance.guiElements.inputBlocker.SetActive(true);
			Invoke("OpenTutorial", 1f);
		}
		
		// Aggiorna il timer dell'offer bubble se c'è
		if(offerBubble != null)
		{
			offerTimestamp = ObscuredPrefs.GetInt("shop_offerEndDate");
			InvokeRepeating("UpdateOfferBubble", 0f, 1f);
		}
	}
	
	void OpenTutorial()
	{
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_main_1") + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_main_2"), string.Empty, null, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Empty, LanguageManager.Instance.GetLocalizedString("pr_tut_main_3"), tutorialSingle, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Empty, LanguageManager.Instance.GetLocalizedString("pr_tut_main_4"), tutorialChallenge, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Empty, LanguageManager.Instance.GetLocalizedString("pr_tut_main_5"), tutorialTournament, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_main_6"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, () => BackendManager.Instance.StartCoroutine(BackendManager.Instance.PostTutorialLoginPhase()));
		ObscuredPrefs.SetInt("tutorial_firstTime", 1);
	}

	public void FadeOut()
	{
		CancelInvoke("UpdateOfferBubble");
		scroll.enabled = false;
		animator.DoFadeOut();
	}
	
	void FixedUpdate()
	{
		if(animator.gameObject.activeInHierarchy == false) return;
		
		if(animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
		{
			GameManager.Instance.guiElements.lastScrollerPosition = snap.currentIndex;
			if(fbBubble)
			{
				GameManager.Instance.guiElements.lastScrollerPosition--;
			}
			if(offerBubble)
			{
				GameManager.Instance.guiElements.lastScrollerPosition--;
			}
		}
		
		// SOCIAL LOGIN HANDLE
		if(fbBubble)
		{
			if(BackendManager.Instance.doingLogin)
			{
				fbBubbleDarken.SetActive(true);
			}
			else
			{
				fbBubbleDarken.SetActive(false);
			}
		}
		
		// ATTIVO BUBBLE
		if(offerBubble)
		{
			angle = Mathf.Repeat(angle + 0.1f, 360f);
			float sinusoid = Mathf.Sin(angle);
			offerNotif.transform.localScale = Vector3.one * (1f + (sinusoid / 8f));
		}
	}
	
	void UpdateOfferBubble()
	{
		float remaining = Mathf.Clamp(offerTimestamp - TimeManager.Instance.GetTimestamp(), 0f, Mathf.Infinity);
		
		// Aggiorna timer e fa rotazione live
		if(remaining > 0f)
		{
			offerTime.text = GameManager.Instance.ConvertSecondsToRemainingTime(remaining, true);
		}
		else  // Destroy della bubble a tempo scaduto
		{
			Destroy(offerBubble);
			CancelInvoke("UpdateOfferBubble");
		}
	}
	
	public void RotateSpinner()
	{
		if(animator.gameObject.activeInHierarchy == false) return;
		
		// Questo stop evita di continuare a ruotare quando tutto è distrutto
		if(!fbBubble)
		{
			CancelInvoke("RotateSpinner");
			return;
		}
		
		spinnerAngle -= 45;
		spinnerAngle = Mathf.Repeat(spinnerAngle, 360);
		fbBubbleSpinner.eulerAngles = new Vector3(0f, 0f, spinnerAngle);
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
		
		// Ricalcola il target se ci sono le bubble in scrollview (PADDING per le bubble)
		if(offerBubble && fbBubble)
		{
			target += 2;
		}
		else if(offerBubble || fbBubble)
		{
			target++;
		}
		
		scrollValue = ((1f / (animationHandle.transform.GetChild(0).childCount - 1)) * target);
		scroll.horizontalNormalizedPosition = Mathf.Clamp01(scrollValue);
		
		// Questo "smorza" la velocità del content se lo spostamento comincia da index 0 (è un fix)
		scroll.velocity = Vector2.zero;

		scroll.enabled = true;
	}
	
	void Update()
	{
		GameManager.Instance.HandleAndroidBackButton(animator, () => GameManager.Instance.guiElements.topBar.SelectHome());
	}
}
