/*
 * Shows the remove-ads price. On purchase it starts the store flow, then polls once a second until
 * the user_removeAds flag reads 1, and then closes the info view.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class INFO_RemoveAds : MonoBehaviour {

	[Header("UI elements")]
	public Text titleText;
	public Text priceText;

	public void Init() {
		Localize();

		priceText.text = PurchaseManager.Instance.GetPriceForProduct("it.mitenor.pocketrush.remove_ads");
	}

	void Localize() {
		titleText.text = LanguageManager.Instance.GetLocalizedString("remove_ads");
	}

	public void PurchaseNoAds() {
		InvokeRepeating("CheckPurchase", 1f, 1f);
		PurchaseManager.Instance.StartPurchase("remove_ads");
	}

	void CheckPurchase() {
		if (ObscuredPrefs.GetInt("user_removeAds") == 1) {
			PressButton();
			// CancelInvoke by name stops every pending CheckPurchase, including extra ones started
			// by repeated taps.
			CancelInvoke("CheckPurchase");
		}
	}

	public void PressButton() {
		GameManager.Instance.guiElements.infoView.Close();
	}
}
