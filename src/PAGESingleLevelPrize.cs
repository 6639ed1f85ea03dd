/*
 * Shows and pays the prize for reaching a player level. SetPrize reads the type and quantity for
 * the current level from GameManager's lists and asks VerifySpecialPrize whether the prize is a
 * gift. It then credits the reward at once through one Get method, which also picks the sprite and
 * the ribbon text. For a gift, the gift animator plays, OpenGift swaps to the prize after one
 * second, and ShowPrizeName reveals the held-back text and plays the sound 0.6 seconds after that.
 * Otherwise the prize shows directly and its sound plays after 0.6 seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class PAGESingleLevelPrize : MonoBehaviour {
	
	[Header("UI Elements")]
	public Image prize;
	public Image rays1;
	public Image rays2;
	
	[Header("Animators")]
	public GUIAnimator animatorPrize;
	public GUIAnimator animatorGift;
	
	[Header("Standard sprites")]
	public Sprite coin;
	public Sprite cash;
	public Sprite energy;
	public Sprite slot;
	public Sprite fuelHalfTime;
	public Sprite fuelFree;
	
	[Header("Generic car sprites")]
	public Sprite audi;
	public Sprite bmw;
	public Sprite c4;
	public Sprite camaro;
	public Sprite db5;
	public Sprite ds;
	public Sprite duck;
	public Sprite elise;
	public Sprite formula;
	public Sprite golf;
	public Sprite lamborghini;
	public Sprite maggiolino;
	public Sprite mini;
	public Sprite mustang;
	public Sprite peugeot;
	public Sprite porsche;
	
	[Header("Car prizes")]
	public Sprite special_mustang;
	public Sprite special_bmw;
	public Sprite special_lamborghini;

	/// <summary>
	/// Assigned by other code. It must be set before SetPrize, since every reward path writes the
	/// ribbon.
	/// </summary>
	[HideInInspector] public Text ribbonText;
	/// <summary>
	/// While true, SetRibbonText holds the text back. It must be set before the Get methods run.
	/// </summary>
	[HideInInspector] public bool specialPrize;
	
	string tempPrizeName = string.Empty;
	string prizeType = string.Empty;
	string prizeQuantity = string.Empty;

	void FixedUpdate () {
		rays1.transform.localEulerAngles += new Vector3(0,0,-0.3f);
		rays2.transform.localEulerAngles += new Vector3(0,0,0.2f);
	}
	
	#region Init
	public void SetPrize () {
		
		try {
			// Resets both animators first. Any exception is swallowed so the prize is still
			// awarded.
			animatorGift.SetOut();
			animatorPrize.SetOut();
		} catch {}
		
		int level = GameManager.Instance.GetPlayerLevel();
		// Level 5 reads entry 3, and level 2 or below reads entry 0. Levels beyond the list reuse
		// its last entry. The quantity list is clamped against its own length.
		int prizeIndex = Mathf.Clamp(level-2, 0, GameManager.Instance.prizeTypePerLevel.Count - 1);

		prizeType = GameManager.Instance.prizeTypePerLevel[prizeIndex];
		prizeQuantity = GameManager.Instance.prizeQuantityPerLevel[Mathf.Clamp(level-2, 0, GameManager.Instance.prizeQuantityPerLevel.Count - 1)];
		specialPrize = VerifySpecialPrize (prizeType);
		
		if (specialPrize) {
			animatorGift.DoFadeIn();
			Invoke("OpenGift",1);
		} else {
			Invoke("PlayPrizeSound",0.6f);
			animatorPrize.SetTarget();
		}
		
		// An unknown type matches no case, so nothing is credited and the sprite stays as it was.
		// int.Parse throws on a non-numeric quantity.
		switch (prizeType) {
			case "coin":
				GetPrizeCoin (int.Parse(prizeQuantity));
			break;
			
			case "cash":
				GetPrizeCash (int.Parse(prizeQuantity));
			break;
			
			case "slot":
				GetPrizeSlot (int.Parse(prizeQuantity));
			break;
			
			case "energy":
				GetPrizeEnergy (int.Parse(prizeQuantity));
			break;
			
			case "half":
				GetPrizeHalf (int.Parse(prizeQuantity));
			break;
			
			case "fuel":
				GetPrizeFuel (int.Parse(prizeQuantity));
			break;
			
			case "unlock":
				GetPrizeUnlock (prizeQuantity);
			break;
			
			case "car":
				GetPrizeCar (prizeQuantity);
			break;
		}
	}
	
	void OpenGift () {
		// Cleared before ShowPrizeName so SetRibbonText writes the held text straight to the
		// ribbon.
		specialPrize = false;
		animatorGift.DoFadeOut();
		animatorPrize.DoFadeIn();
		Invoke("ShowPrizeName",0.6f);
	}
	
	void PlayPrizeSound () {
		
		switch (prizeType) {
			case "coin":
				AkSoundEngine.PostEvent("cash_register_play", GameManager.Instance.gameObject);
			break;
			
			case "cash":
				AkSoundEngine.PostEvent("cash_register_play", GameManager.Instance.gameObject);
			break;
			
			case "slot":
				AkSoundEngine.PostEvent("slot_reward_play", GameManager.Instance.gameObject);
			break;
			
			case "energy":
				AkSoundEngine.PostEvent("energy_play", GameManager.Instance.gameObject);
			break;
			
			case "half":
				AkSoundEngine.PostEvent("fuel_play", GameManager.Instance.gameObject);
			break;
			
			case "fuel":
				AkSoundEngine.PostEvent("fuel_play", GameManager.Instance.gameObject);
			break;
			
			case "unlock":
				AkSoundEngine.PostEvent("prize_unlock", GameManager.Instance.gameObject);
			break;
			
			case "car":
				AkSoundEngine.PostEvent("prize_car", GameManager.Instance.gameObject);
			break;
		}
	}

	void ShowPrizeName () {
		PlayPrizeSound();
		SetRibbonText(tempPrizeName);
	}
	#endregion
	
	#region Rewards

	void GetPrizeCoin (int quantity) {

		prize.sprite = coin;
		SetRibbonText("x "+ quantity);
			
		ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + quantity);
		ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + quantity);
	}
	
	void GetPrizeCash (int quantity) {
		
		prize.sprite = cash;
		SetRibbonText("x "+ quantity);
			
		ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + quantity);
		ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + quantity);
		// Cash rewards, including the substitutes in GetPrizeHalf and GetPrizeFuel, also record a
		// local backend transaction. Coin and energy rewards do not.
		BackendManager.Instance.GenerateLocalTransaction(quantity);
	}
	
	void GetPrizeEnergy (int quantity) {
		
		prize.sprite = energy;
		SetRibbonText("x "+ quantity);
			
		ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + quantity);
		ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + quantity);
	}
	
	void GetPrizeSlot (int quantity) {
			
		prize.sprite = slot;
		SetRibbonText("x "+ quantity);
		ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") + quantity);
	}

	void GetPrizeUnlock (string id) {
		
		// Only sets the ribbon and the sprite from the ID. No saved value changes here, and an
		// unlisted ID keeps the previous sprite.
		SetRibbonText(LanguageManager.Instance.GetLocalizedString("pr_race_unlocked").ToUpper());
		
		switch (id) {
			case "500":
				prize.sprite = maggiolino;
			break;
			
			case "600":
				prize.sprite = mini;
			break;
			
			case "700":
				prize.sprite = ds;
			break;
			
			case "800":
				prize.sprite = mustang;
			break;
			
			case "900":
				prize.sprite = db5;
			break;
			
			case "1000":
				prize.sprite = c4;
			break;
			
			case "1100":
				prize.sprite = peugeot;
			break;
			
			case "1200":
				prize.sprite = golf;
			break;
			
			case "1300":
				prize.sprite = bmw;
			break;
			
			case "1400":
				prize.sprite = camaro;
			break;
			
			case "1500":
				prize.sprite = porsche;
			break;
			
			case "1600":
				prize.sprite = elise;
			break;
			
			case "1700":
				prize.sprite = audi;
			break;
			
			case "1800":
				prize.sprite = lamborghini;
			break;
			
			case "1900":
				prize.sprite = formula;
			break;
			
			case "2000":
				prize.sprite = duck;
			break;
		}
	}
	
	void GetPrizeCar (string id) {
		
		foreach (GameObject car in GameManager.Instance.availableCars) {
			Car thisCar = car.GetComponent<Car>();
			if (thisCar.ID == id) {
				
				// The saved user_cars JSON is decoded to a Hashtable keyed by car ID to see
				// whether this car is already owned.
				Hashtable tableCurrentCars = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));
				
				if (tableCurrentCars.ContainsKey(id)) {
					SetRibbonText(LanguageManager.Instance.GetLocalizedString("pr_race_specialpaint"));
					// The second argument is the ID plus 5; for example, "800" gives "805". An
					// owned car goes to AddPaint and a new one goes to AddCar.
					GameManager.Instance.guiElements.carsView.AddPaint(id, (int.Parse(id) + 5).ToString());
				} else {
					SetRibbonText(thisCar.title.ToString().ToUpper());
					GameManager.Instance.guiElements.carsView.AddCar(id, (int.Parse(id) + 5).ToString());
				}
				
				// Only three IDs have a sprite here, and others keep the previous sprite. If no
				// car matches the ID, nothing is awarded and the ribbon is left unchanged.
				switch (id) {
					case "800":
						prize.sprite = special_mustang;
					break;
					
					case "1300":
						prize.sprite = special_bmw;
					break;
					
					case "1800":
						prize.sprite = special_lamborghini;
					break;
				}
				break;
			}
		}
	}
	
	void GetPrizeHalf (int hours) {
		
		// If half-time or free play is already active, a fixed 17 cash is given instead.
		// VerifySpecialPrize checks the same flags, so this substitute is never a gift.
		if (ObscuredPrefs.GetInt("user_fuelHalfTime") == 1 ||
			ObscuredPrefs.GetInt("user_fuelFreePlay") == 1) {
				prize.sprite = cash;
				SetRibbonText("x "+ 17);	
				ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + 17);
				ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + 17);
				BackendManager.Instance.GenerateLocalTransaction(17);
			GameManager.Instance.Log ("Cash prize has been assigned instead of fast refill prize.");
		} else {
			SetRibbonText(hours + "h " + LanguageManager.Instance.GetLocalizedString("pr_race_prize_24hfast"));
			prize.sprite = fuelHalfTime;	
			// Hours become seconds; for example, 24 gives 86400.
			FuelManager.Instance.ActivateHalfTime(3600*hours);
		}
	}
	
	void GetPrizeFuel (int hours) {
		if (ObscuredPrefs.GetInt("user_fuelFreePlay") == 1) {
			
			// The substitute amount is the quantity of the last cash entry before the first fuel
			// entry in the per-level lists, plus 2. For example, types coin, cash, cash, fuel with
			// quantities 5, 10, 15, 1 give 15 + 2 = 17. With no earlier cash entry the result is 0
			// + 2.
			string prizeCash = "0";
			int index = 0;
			foreach (string prizeType in GameManager.Instance.prizeTypePerLevel) {
				
				if (prizeType == "cash") {
					prizeCash = GameManager.Instance.prizeQuantityPerLevel[index];
				} else if (prizeType == "fuel") {
					break;
				}
				index++;	
			}
			
			int quantity = int.Parse(prizeCash) + 2;
			
			prize.sprite = cash;
			SetRibbonText("x "+ quantity);	
			ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + quantity);
			ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + quantity);
			BackendManager.Instance.GenerateLocalTransaction(quantity);
			GameManager.Instance.Log ("Cash prize has been assigned instead of free fuel prize.");
			
		} else {
			SetRibbonText(string.Format(LanguageManager.Instance.GetLocalizedString("pr_race_prize_24hfree"),hours));
			prize.sprite = fuelFree;
			FuelManager.Instance.ActivateFreePlay(3600*hours);
		}
	}

	bool VerifySpecialPrize (string prizeType) {
		
		// Substituted half and fuel prizes are never gifts, matching the conditions in
		// GetPrizeHalf and GetPrizeFuel.
		if (prizeType == "half") {
			if (ObscuredPrefs.GetInt("user_fuelHalfTime") == 1 ||
				ObscuredPrefs.GetInt("user_fuelFreePlay") == 1) {
				return false;
			}
		}
		
		if (prizeType == "fuel") {
			if (ObscuredPrefs.GetInt("user_fuelFreePlay") == 1) {
				return false;
			}
		}
		
		// Otherwise the prize is a gift only when level - 1 is one of these ten values; for
		// example, level 13 gives 12. The prize lists, by contrast, are indexed with level - 2.
		switch (GameManager.Instance.GetPlayerLevel() -1) {
			case 12:
				return true;
			
			case 21:
				return true;
			
			case 30:
				return true;
			
			case 43:
				return true;
			
			case 57:
				return true;
			
			case 66:
				return true;
			
			case 72:
				return true;
			
			case 79:
				return true;
			
			case 87:
				return true;
			
			case 94:
				return true;
			
			default:
				return false;
		}
	}
	
	void SetRibbonText (string text) {
		// Each call while specialPrize is true overwrites tempPrizeName, so the last text wins.
		if (specialPrize) {
			tempPrizeName = text;
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("pr_race_specialprize").ToUpper();
		} else {
			ribbonText.text = text;
		}
	}
	#endregion
}
