/*
 * Sets up the instant-offer popup. Init picks one random offer that is not already current and
 * sits at price tier 3 or below, then hands it to bundlePage to display. FixedUpdate spins the
 * rays.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class INFO_InstantOffer : MonoBehaviour {

	[Header("UI elements")]
	public Text titleText;
	public Text closeText;
	public GameObject rays;

	public GUIBundlePage bundlePage;

	public void Init() {
		Localize();

		var choosableOffers = new ArrayList();

		foreach (Offer offer in PurchaseManager.Instance.offers) {
			bool isCurrent = false;
			foreach (Offer currentOffer in PurchaseManager.Instance.currentOffers) {
				if (offer.offerId == currentOffer.offerId) {
					isCurrent = true;	// current offers are not choosable
					break;
				}
			}

			if (isCurrent) {
				continue;
			}

			// Only offers at price tier 3 or below qualify.
			if ((int)offer.priceTier <= 3) {
				choosableOffers.Add(offer);
			}
		}

		GUIBundlePage offerPage = bundlePage;
		// Random.Range with ints excludes the upper bound, so every index can be picked. With no
		// eligible offer the range is 0..0, and reading index 0 of the empty list throws.
		offerPage.offer = (Offer)choosableOffers[Random.Range(0, choosableOffers.Count)];
		offerPage.Init();
	}

	void Localize() {
		titleText.text = LanguageManager.Instance.GetLocalizedString("pr_instant_offer");
		closeText.text = LanguageManager.Instance.GetLocalizedString("close");
	}

	public void PressButton() {
		GameManager.Instance.guiElements.infoView.Close();
	}

	void FixedUpdate() {
		if (!gameObject.activeInHierarchy) {
			return;
		}

		rays.transform.localEulerAngles += new Vector3(0f, 0f, -0.3f);
	}
}
