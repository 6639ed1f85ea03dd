/*
 * Fills a shop offer page from an Offer: title, discount, prices and up to three content items,
 * each shown with a sprite chosen by amount and a localized label. Init must follow setting offer.
 * It shows the layout matching the item count, fills the items through PrepareProducts and, for
 * timed offers, starts a once-a-second countdown to an end timestamp read from ObscuredPrefs.
 * OnEnable refills the items whenever the page is shown again, and FixedUpdate keeps two ray
 * images turning. BuyThis hands the offer to PurchaseManager, directly for instant offers and
 * through the shop view otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIBundlePage : MonoBehaviour {

    [Header("Texts")]
    public Text title;
    public Text discount;
    public Text oldPrice;
    public Text newPrice;
    public Text timer;

    [Header("UI Items")]
    public GameObject itemOne;
    public GameObject itemTwo;
    public GameObject itemThree;
    public RectTransform rays;
    public RectTransform rays2;
    public Image itemOneA;
    public Image itemTwoA;
    public Image itemTwoB;
    public Image itemThreeA;
    public Image itemThreeB;
    public Image itemThreeC;

    [Header("Content texts")]
    public GameObject contentItemA;
    public GameObject contentItemB;
    public GameObject contentItemC;
    public Text contentTextA;
    public Text contentTextB;
    public Text contentTextC;

    [Header("Setup")]
    public ObscuredBool isInstantOffer = false;

    [HideInInspector]
    public Offer offer;

    /// <summary>
    /// Compared with TimeManager's timestamp by subtraction in UpdateTimer.
    /// </summary>
    private int endTimestamp;

    public void Init(){

        if (offer == null){
            GameManager.Instance.Log("No offer set in a  page.");
            return;
        }

        // Each call adds a random angle about z to both ray images.
        rays.localEulerAngles = rays.localEulerAngles + new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
        rays2.localEulerAngles = rays2.localEulerAngles + new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f));
        title.text = offer.offerTitle;
        discount.text = "-" + offer.discountPercent + "%";
        // These placeholders stay when the offer has no price string; otherwise PrepareProducts
        // overwrites them.
        newPrice.text = "  -  ";
        oldPrice.text = "  -  ";

        // Update timer
        if (!isInstantOffer){
            UpdateTimer();
        }

        // Only counts 1, 2 and 3 pick a layout; any other count activates no item row. Nothing
        // here turns rows off, so a reused page keeps rows enabled by an earlier Init.
        if (offer.content.Count == 1){
            itemOne.SetActive(true);
            contentItemA.SetActive(true);
        } else if (offer.content.Count == 2){
            itemTwo.SetActive(true);
            contentItemA.SetActive(true);
            contentItemB.SetActive(true);
        } else if (offer.content.Count == 3){
            itemThree.SetActive(true);
            contentItemA.SetActive(true);
            contentItemB.SetActive(true);
            contentItemC.SetActive(true);
        }

        PrepareProducts();

        // Start counter
        if (!isInstantOffer){
            endTimestamp = ObscuredPrefs.GetInt("shop_offerEndDate");
            // CancelInvoke comes first so that a repeated Init does not stack a second
            // once-a-second timer.
            CancelInvoke("UpdateTimer");
            InvokeRepeating("UpdateTimer", 0.0f, 1.0f);
        }
    }

    void OnEnable(){
        // OnEnable can run before offer is assigned; PrepareProducts then returns without changes.
        PrepareProducts();
    }

    private void PrepareProducts(){

        if (offer == null){
            return;
        }

        // Prepare content items
        int i = 0;
        // Slot order follows the enumeration order of offer.content. i counts items, so the first
        // three land in slots A, B and C and any further items are skipped.
        foreach(KeyValuePair<string, int> item in offer.content){
            
            // The image comes from the layout for the item count and the text from the slot.
            // Example: with two items, the first fills contentTextA and itemTwoA, and the second
            // fills contentTextB and itemTwoB.
            switch(i){
            case 0: // first item
                if (offer.content.Count == 1){
                    PrepareItem(item, ref contentTextA, ref itemOneA);
                } else if (offer.content.Count == 2){
                    PrepareItem(item, ref contentTextA, ref itemTwoA);
                } else if (offer.content.Count == 3){
                    PrepareItem(item, ref contentTextA, ref itemThreeA);
                }
                    break;
            case 1: // second item
                if (offer.content.Count == 2){
                    PrepareItem(item, ref contentTextB, ref itemTwoB);
                } else if (offer.content.Count == 3){
                    PrepareItem(item, ref contentTextB, ref itemThreeB);
                }
                    break;
            case 2: // third item
                if (offer.content.Count == 3){
                    PrepareItem(item, ref contentTextC, ref itemThreeC); 
                }
                    break;
            default:
                break;
            }

            i++;
        }

        // Prepare prices
        if (!string.IsNullOrEmpty(offer.offerPrice)){
            newPrice.text = offer.offerPrice;
            oldPrice.text = offer.offerPreviousPrice;
        }

    }

    /// <summary>
    /// Sets one slot's sprite and text by product key. Unknown keys, and fuel amounts other than 1
    /// and 4, leave the slot as it was.
    /// </summary>
    private void PrepareItem(KeyValuePair<string, int> product, ref Text text, ref Image image){

        switch(product.Key){
        case "coin":
                // Tiers are upper bounds checked in order, so an amount gets the first sprite
                // whose bound exceeds it. Example: 12000 fails < 12000 and gets coin33k; 30000
                // also gets coin33k; 600000 falls through to coin1m250k.
                if (product.Value < 12000){
                    image.sprite = PurchaseManager.Instance.coin12k;
                } else if (product.Value < 33000){
                    image.sprite = PurchaseManager.Instance.coin33k;
                } else if (product.Value < 72000){
                    image.sprite = PurchaseManager.Instance.coin72k;
                } else if (product.Value < 150000){
                    image.sprite = PurchaseManager.Instance.coin150k;
                } else if (product.Value < 500000){
                    image.sprite = PurchaseManager.Instance.coin500k;
                } else {
                    image.sprite = PurchaseManager.Instance.coin1m250k;
                }

                // N0 formats with group separators and no decimals for the current culture, so
                // 12000 becomes 12,000 under English settings.
                text.text = product.Value.ToString("N0") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_coin");

                break;

        case "cash":
                if (product.Value < 100){
                    image.sprite = PurchaseManager.Instance.cash100;
                } else if (product.Value < 300){
                    image.sprite = PurchaseManager.Instance.cash300;
                } else if (product.Value < 700){
                    image.sprite = PurchaseManager.Instance.cash700;
                } else if (product.Value < 1500){
                    image.sprite = PurchaseManager.Instance.cash1500;
                } else if (product.Value < 5000){
                    image.sprite = PurchaseManager.Instance.cash5000;
                } else {
                    image.sprite = PurchaseManager.Instance.cash12k500;
                }

                text.text = product.Value.ToString("N0") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_cash");

                break;

        case "energy":
                if (product.Value < 5){
                    image.sprite = PurchaseManager.Instance.energy5;
                } else if (product.Value < 15){
                    image.sprite = PurchaseManager.Instance.energy15;
                } else if (product.Value < 30){
                    image.sprite = PurchaseManager.Instance.energy30;
                } else if (product.Value < 50){
                    image.sprite = PurchaseManager.Instance.energy50;
                } else {
                    image.sprite = PurchaseManager.Instance.energy80;
                }

                text.text = product.Value.ToString("N0") + " " + LanguageManager.Instance.GetLocalizedString("pr_label_energy");

                break;

        case "fuel":
                // Fuel matches exact amounts only: 1 shows the two-hour sprite and 4 the unlimited
                // one, each with its own localized text.
                if (product.Value == 1){
                    image.sprite = PurchaseManager.Instance.fuel2h;
                    text.text = LanguageManager.Instance.GetLocalizedString("pr_shop_2h");
                } else if (product.Value == 4){
                    image.sprite = PurchaseManager.Instance.fuelUnlimited;
                    text.text = "x" + product.Value;
                    text.text = LanguageManager.Instance.GetLocalizedString("pr_shop_unlimited");
                }

                break;

            default:
                break;
        }

    }

    private void UpdateTimerRoutine(){

        if (!this.gameObject.activeInHierarchy || timer == null){
            return;
        }

        UpdateTimer();
    }

    private void FixedUpdate(){

        if (!this.gameObject.activeInHierarchy){
            return;
        }

        // The two ray images turn in opposite directions at different rates, 0.25 and 0.15 degrees
        // per physics step.
        rays.localEulerAngles = rays.localEulerAngles - new Vector3(0.0f, 0.0f, 0.25f);
        rays2.localEulerAngles = rays2.localEulerAngles + new Vector3(0.0f, 0.0f, 0.15f);
    }

    private void UpdateTimer(){
        
        if (timer == null){
            return;
        }

        // Remaining seconds are clamped at zero, so an expired offer never shows negative time.
        // Example: an end of 1000 and a current time of 940 give 60; a current time of 1010 gives
        // 0.
        timer.text = GameManager.Instance.ConvertSecondsToRemainingTime(Mathf.Clamp((endTimestamp - TimeManager.Instance.GetTimestamp()), 0.0f, float.PositiveInfinity), true);

    }

    public void BuyThis(){

        // Based on the current setup, execute the buyOffer method 
        PurchaseManager.Instance.boughtOffer = offer;

        // Both branches set PurchaseManager.isInstantOffer, so any value left from an earlier
        // purchase is replaced.
        if (isInstantOffer){

            PurchaseManager.Instance.isInstantOffer = true;
            PurchaseManager.Instance.StartPurchase(offer.offerProductId);

        } else {

            PurchaseManager.Instance.isInstantOffer = false;
            GameManager.Instance.guiElements.shopView.BuyOffer(offer.offerProductId);

        }
    }
}
