/*
 * Sells, as one store tile, either an unlock of all sceneries or an unlock of the tracks of one
 * scenery. CalculateCost prices the tile from saved progress, or destroys it when nothing is left
 * to buy. PressThis needs two taps. The first tap runs ShowConfirm and a delayed HideConfirm,
 * which step animPercent; FixedUpdate eases that value into the bar fill and the text alpha. A
 * second tap while the bar is full spends the cash, saves the unlock, refreshes sibling bubbles
 * and starts DoDelete, which shrinks the tile away.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ITEMUnlock : MonoBehaviour {
	
	public enum Mode {
		Sceneries,
		Tracks
	}
	
	[Header("Setup")]
	public Mode mode = new Mode();
	public int sceneryID = new int();

	[Header("Mascotte image")]
	public GameObject mascotteIntl;
	public GameObject mascotteJap;

	[Header("Buy label")]
	public Image buyBar;
	public Text buyText;

	[Header("Interface elements")]
	public Text priceText;
	public GUISnapScroller scroller;
	
	[Header("Texts")]
	public Text textUnlock;
	public Text textBuy;
	
     CanvasGroup canvas;
     LayoutElement layout;
     float animPercent, animValue;
	float deletePercent, deleteValue;
	[HideInInspector] public bool isDeleting;
	/// <summary>
	/// Width captured just before DoDelete starts, used as the full-size base while the tile
	/// shrinks.
	/// </summary>
	float standardWidth;
	ObscuredInt cost;
	
	void Awake () {
		canvas = GetComponent<CanvasGroup>();
		layout = GetComponent<LayoutElement>();
	}
	
	void Start () {
		Localize();
		
		if (GameManager.Instance.IsJapanese()) {
			mascotteJap.SetActive(true);
			mascotteIntl.SetActive(false);
		} else {
			mascotteJap.SetActive(false);
			mascotteIntl.SetActive(true);
		}
	}

	void OnEnable () {
		Localize();
	}
	
	void Localize () {
		textUnlock.text = LanguageManager.Instance.GetLocalizedString("pr_main_unlockall");
		textBuy.text = LanguageManager.Instance.GetLocalizedString("buy").ToUpper();	
	}
	
	void FixedUpdate () {
		animValue = Mathf.SmoothStep(0, 1, animPercent);
		buyText.color = new Color(1,1,1,animValue);
		buyBar.fillAmount = animValue;
	}
	
	void ShowConfirm () {
		animPercent += 0.1f;
		// Clamping to exactly 1 matters: ten steps of 0.1 need not sum to exactly 1 in floating
		// point, and PressThis compares animPercent with 1 and 0 by equality.
		if (animPercent >= 1) {
			animPercent = 1;
			CancelInvoke("ShowConfirm");
		}
	}

	void HideConfirm () {
		animPercent -= 0.1f;
		// Same exact clamp to 0 as in ShowConfirm, so the tile accepts taps again.
		if (animPercent <= 0) {
			animPercent = 0;
			CancelInvoke("HideConfirm");
		}
	}

	public void CalculateCost () {
		if (mode == Mode.Sceneries) {
			CalculateSceneryCost();
		} else {
			CalculateTrackCost();
		}
	}
	
	void CalculateSceneryCost () {
		
		int starsTot = 0;
		foreach (ITEMScenery s in GameManager.Instance.availableSceneries) {
			starsTot += ObscuredPrefs.GetInt("scn_" + s.sceneryID + "_stars");
		}
		
		ObscuredBool isOneLocked = false;
		foreach (ITEMScenery s in GameManager.Instance.availableSceneries) {
			if (starsTot < s.starsNeeded) {
				isOneLocked = true;
				break;
			}
		}
		
		// The tile is kept only if the all-unlocked flag is not set and some scenery needs more
		// stars than the summed total.
		if (ObscuredPrefs.GetInt("scn_all_unlocked") == 1 || !isOneLocked) {
			Destroy(this.gameObject);
			return;
		}	
		
		// Example: scenery 100 unlocked and three starred tracks among 200 to 209 give 300 - 90 -
		// 30 = 180. The price never drops below 100.
		cost = 300;
		for (int i = 100; i <= 500; i+=100) {
			if (ObscuredPrefs.GetInt("scn_" + i + "_unlocked") == 1) {
				cost -= 90;
			} else {
				for (int j = i; j < i+10; j++) {
					if (ObscuredPrefs.GetInt("trk_" + j + "_stars") > 0) {
						cost-=10;
					}
				}
			}
		}
		
		if (cost < 100) {
			cost = 100;
		}
			
        priceText.text = cost.ToString ();
	}
	
	void CalculateTrackCost () {
		ObscuredBool starsLost = false;
		foreach (ITEMTrack track in GameManager.Instance.availableTracks) {
			// Any stars on track number 9 of this scenery remove the tile. The scenery IDs are
			// compared as strings.
			if (track.sceneryID == sceneryID.ToString() &&
				track.trackNumber == 9 &&
				ObscuredPrefs.GetInt("trk_" + track.trackID + "_stars") > 0) {
				starsLost = true;
				break;
			}
		}
		
		if (ObscuredPrefs.GetInt("scn_all_unlocked") == 1 || 
			ObscuredPrefs.GetInt("scn_" + sceneryID + "_unlocked") == 1 || 
			starsLost) {
			
			Destroy(this.gameObject);
			return;
		}
		
		// Example: 4 starred tracks among sceneryID to sceneryID+9 give 90 - 40 = 50. Seven
		// starred tracks give 20, which is raised to the floor of 30.
		cost = 90;
		for (int i = sceneryID; i < sceneryID+10; i++) {
			if (ObscuredPrefs.GetInt("trk_" + i + "_stars") > 0) {
				cost-=10;
			}
		}
		
		if (cost < 30) {
			cost = 30;
		}	
		
		priceText.text = cost.ToString ();
	}
	
	public void PressThis () {
		// Taps are ignored while the bar is moving, that is, while animPercent is strictly between
		// 0 and 1.
		if (animPercent != 1 && animPercent != 0) return;
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

		if (ObscuredPrefs.GetInt("user_cash") >= cost) {
			if (animPercent < 1) {
				// At about 60 steps per second the bar fills in roughly ten calls. HideConfirm
				// starts 1.5 seconds later and empties it unless a second tap comes first.
				InvokeRepeating("ShowConfirm",0,0.01666667f);
				InvokeRepeating("HideConfirm",1.5f,0.01666667f);
			} else {
				isDeleting = true;
				canvas.interactable = false;
				// Stops the scheduled hide so the bar stays full while the tile is deleted.
				CancelInvoke("HideConfirm");
				animPercent = 1;
				
				ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") - cost);
				BackendManager.Instance.GenerateLocalTransaction(-cost);
				
				if (mode == Mode.Sceneries) {
					ObscuredPrefs.SetInt("scn_all_unlocked", 1);
					GoogleAnalyticsV4.instance.LogEvent("Purchase","Unlock all sceneries",GameManager.Instance.GetPlayerLevel().ToString(),0);
					GameManager.Instance.guiElements.scrollerSelectScenery.SetScrollerPosition(0);
					
				} else {
					ObscuredPrefs.SetInt("scn_" + sceneryID + "_unlocked", 1);
					foreach (ITEMScenery s in GameManager.Instance.availableSceneries) {
						if (s.sceneryID.ToString() == sceneryID.ToString()) {
							GoogleAnalyticsV4.instance.LogEvent("Purchase","Unlock all " + s.sceneryName + " tracks",GameManager.Instance.GetPlayerLevel().ToString(),0);
							break;
						}
					}
					GameManager.Instance.guiElements.scrollerSelectTrack.SetScrollerPosition(0);
					GameManager.Instance.guiElements.scrollerSelectTrack.RemoveUnlockBubbles();
				}
				
				GameManager.Instance.RefreshCash();
				foreach (Transform child in transform.parent) {
					// A failure on one sibling is swallowed so the remaining siblings still get
					// PrepareBubble.
					try {
						if (child.GetComponent<ITEMScenery>()) {
							child.GetComponent<ITEMScenery>().PrepareBubble();
						} else if (child.GetComponent<ITEMTrack>()) {
							child.GetComponent<ITEMTrack>().PrepareBubble();
						}
					} catch {}
				}
				
				standardWidth = layout.minWidth;
				InvokeRepeating("DoDelete",0,0.01666667f);
				
				try {
					// SCROLLERItemScale rewrites minWidth and preferredWidth every Update, which
					// would override the shrinking done by DoDelete.
					Destroy(gameObject.GetComponent<SCROLLERItemScale>());
				} catch {}
			}
		} else {
			// Not enough cash: opens the shop on its cash page instead.
			GameManager.Instance.guiElements.shopView.FadeIn(false);
			GameManager.Instance.guiElements.shopView.SelectCashShop();
		}
	}
	
	void DoDelete () {
		// At 0.06 per call the shrink ends after 17 calls (1.02), about 0.28 seconds. SmoothStep
		// eases scale, alpha and width from 1 to 0.
		deletePercent += 0.06f;
		deleteValue = Mathf.SmoothStep(1, 0, deletePercent);
		scroller.target = 0;
		transform.localScale = new Vector3(deleteValue,1,1);
		canvas.alpha = deleteValue;
		layout.minWidth = standardWidth * deleteValue;
		layout.preferredWidth = standardWidth * deleteValue;
		
		if (deletePercent >= 1) {
			Destroy(this.gameObject);
		}
	}
}
