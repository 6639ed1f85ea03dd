/*
 * Drives one shop item tile. On start it fills title, price, product and price images from
 * inspector data, and registers in-app items with PurchaseManager, whose price replaces the
 * inspector one. A press either runs buttonAction at once or, when askConfirmation is set, first
 * reveals a green confirm button for two seconds and disarms the sibling entries; a second press
 * confirms. FixedUpdate fades that button toward the armed state and makes it interactable only
 * above 0.9 alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;

public class GUIShopEntry : MonoBehaviour {
  [Header("Item data")]
  public ObscuredString id;
  public ObscuredString price;
  public ObscuredString title;
  public UnityEvent buttonAction;

  [Header("Item graphics")]
  public Sprite productSprite;
  public Sprite priceSprite;

  [Header("UI elements")]
  public GameObject priceImageContainer;
  public GameObject adImage;
  public CanvasGroup greenButton;
  public Image productImage;
  public Image priceImage;
  public Text titleText;
  public Text priceText;
  public Text buyText;

  private bool buyButtonEnabled = false;
  private float animTime = 0f;

  [Header("Item behavior")]
  public ObscuredBool translateText = false;
  public ObscuredBool buyWithAd = false;
  public ObscuredBool askConfirmation = true;
  public ObscuredBool inAppPurchase = false;

  private ArrayList otherEntries = new ArrayList ();

  // Use this for initialization
  void Start () {
    // Collects every entry under the same parent, itself included; CloseEntries skips itself.
    foreach (Transform entryTransform in transform.parent) {
      if (entryTransform.GetComponent<GUIShopEntry> ()) {
        otherEntries.Add (entryTransform.GetComponent<GUIShopEntry> ());
      }
    }

    RefreshEntry ();

    // Set up purchase manager for iap
    if (inAppPurchase) {
      PurchaseManager.Instance.productList.Add (this);
    }
  }

  void RefreshEntry () {

    // Set name
    if (!string.IsNullOrEmpty (id)) {
      gameObject.name = "ShopEntry_" + id;
    } else {
      gameObject.name = "ShopEntry";
    }

    // Set price
    if (!string.IsNullOrEmpty (id) && inAppPurchase) {
      // The store id is the fixed prefix plus id; the returned price overwrites the inspector
      // value before the price text is set below.
      price = PurchaseManager.Instance.GetPriceForProduct ("it.mitenor.pocketrush." + id);
    }

    // Set product sprite
    if (productSprite != null) {
      productImage.gameObject.SetActive (true);
      productImage.sprite = productSprite;
    } else {
      productImage.gameObject.SetActive (false);
    }

    // Set title text
    if (string.IsNullOrEmpty (title)) {
      titleText.text = "-";
    } else {
      if (translateText) {
        // Outside play mode the raw title key is shown instead of a LanguageManager lookup.
        if (Application.isPlaying) {
          titleText.text = LanguageManager.Instance.GetLocalizedString (title);
        } else {
          titleText.text = title;
        }
      } else {
        titleText.text = title;
      }
    }

    if (buyWithAd) {
      adImage.SetActive (true);
      priceText.text = string.Empty;
    } else {
      adImage.SetActive (false);

      // Set price text
      if (string.IsNullOrEmpty (price)) {
        priceText.text = "-";
      } else {
        priceText.text = price;
      }

      // Set price sprite
      if (priceSprite != null) {
        priceImageContainer.gameObject.SetActive (true);
        priceImage.sprite = priceSprite;
      } else {
        priceImageContainer.gameObject.SetActive (false);
      }
    }
  }

  void OnEnable () {
    // Runs on every enable, so the buy label and a translated title are re-read each time the
    // entry is shown.
    Localize ();
  }

  void Localize () {
    buyText.text = LanguageManager.Instance.GetLocalizedString ("buy");

    if (translateText) {
      titleText.text = LanguageManager.Instance.GetLocalizedString (title);
    }
  }

  public void PressThis () {

    // Click sound
    AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);

    // First press arms this entry and disarms the others, so only one confirm button shows; a
    // second press confirms.
    if (askConfirmation) {
      if (buyButtonEnabled) {
        Confirm ();
      } else {
        buyButtonEnabled = true;

        CloseEntries ();

        // Disarms after 2 seconds unless confirmed first.
        Invoke ("SetNormalState", 2.0f);
      }
    } else {
      Confirm ();
    }
  }

  void CloseEntries () {
    foreach (GUIShopEntry entry in otherEntries) {
      if (entry != this) {
        entry.SetNormalState ();
      }
    }
  }

  void Confirm () {
    buttonAction.Invoke ();
    // Cancels the pending disarm so it cannot fire later; SetNormalState then disarms right away.
    CancelInvoke ("SetNormalState");

    SetNormalState ();
  }

  void FixedUpdate () {
    if (!gameObject.activeInHierarchy) {
      return;
    }

    if (buyButtonEnabled) {
      // animTime moves 0.1 per step and is clamped to 0..1, so a full fade takes 10 steps, eased
      // at both ends by SmoothStep.
      animTime += 0.1f;
    } else {
      animTime -= 0.1f;
    }

    animTime = Mathf.Clamp01 (animTime);

    float alphaValue = Mathf.SmoothStep (0f, 1f, animTime);

    greenButton.alpha = alphaValue;

    // Alpha first passes 0.9 at animTime 0.9 (0.972), since 0.8 gives 0.896, so the button can't
    // be clicked while mostly faded.
    if (greenButton.alpha > 0.9f && !greenButton.interactable) {
      greenButton.interactable = true;
    } else if (greenButton.alpha <= 0.9f && greenButton.interactable) {
      greenButton.interactable = false;
    }
  }

  public void SetNormalState () {
    buyButtonEnabled = false;
  }
}
