/*
 * Runs the car selection screen. It steps through the game's list of available cars and shows a
 * spinning 3D copy of the current one, with its paint thumbnails, stat bars, ownership status and
 * a select, use or buy action. ShowCar is the hub: the arrows, the thumbnails, purchases and
 * selection all call it to rebuild the whole view from stored user data. That data is a JSON table
 * under user_cars plus the selected car and paint IDs, all kept in ObscuredPrefs. Buying runs
 * PreparePurchaseButton, then Purchase, then ValidatePurchase, which saves ownership, reselects
 * the car and plays a ray animation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// MonoBehaviour behind the cars page. FadeIn opens it and GoBack or FadeOut closes it; the public
/// Select, Purchase and EnableBuyButton methods are the entry points for buttons.
/// </summary>
public class GUIScreenCars : MonoBehaviour
{
    [Header("UI elements")]
    public Image carBorder;
    /// <summary>
    /// Parent of the paint thumbnail copies; GeneratePaintThumbnails and ClearPaintThumbnails fully
    /// own its children.
    /// </summary>
    public Transform paintThumbnailsContainer;
    public GameObject ownedCarStatusBar;
    public GameObject orPurchaseStatusBar;
    public GameObject paintThumbnail;
    public GameObject buttonSelectPrevious;
    public GameObject buttonSelectNext;

    [Header("3D UI parts")]
    public Transform UI3DRays_1;
    public Transform UI3DRays_2;
    /// <summary>
    /// The car model copy made by LoadCarModel is parented here, and Update spins this pivot around
    /// Y.
    /// </summary>
    public Transform carPivot;
    public GameObject carShadow;
    public GameObject spotLights;
    public GameObject UICamera3D;
    /// <summary>
    /// Materials swapped onto the displayed copy. carUILocked is used for cars above the player's
    /// level; UI3DRaysMaterial is tinted directly by PurchaseAnimation, so its alpha changes on the
    /// material asset itself.
    /// </summary>
    public Material carUI;
    public Material carUILocked;
    public Material UI3DRaysMaterial;

    [Header("Car ownership status")]
    public RectTransform statusSquare;
    public RectTransform statusSquareCenter;
    public GameObject statusImageSelected;
    public GameObject statusImageLock;
    public GameObject statusImageCoin;
    public GameObject statusImageCash;
    public GameObject statusImageIAP;
    public GameObject statusImageOwned;

    [Header("Backgrounds")]
    public GameObject backgroundGarage;
    public GameObject backgroundShowroom;

    [Header("Car data texts")]
    public Text textCarTitle;
    public Text textPaintTitle;
    public Text textCarEnergy;
    public Text textCarRepair;

    [Header("Car stats")]
    public Sprite tick_on;
    public Sprite tick_off;
    public Transform gripContainer;
    public Transform suspsContainer;
    public Transform accelContainer;
    public Transform brakeContainer;
    public Transform speedContainer;

    [Header("Usage buttons")]
    public CanvasGroup buttonBuyCanvas;
    public GameObject buttonSelected;
    public GameObject buttonUse;
    public GameObject buttonPrice;
    public GameObject buttonLocked;
    public GameObject buttonBuy;
    public GameObject priceIcon;
    public GameObject priceIconCoins;
    public GameObject priceIconCash;
    public GameObject purchaseCarIcon;
    public GameObject purchasePaintIcon;
    public Button buttonBuyComponent;
    public Text textPriceButton;

    [Header("Texts")]
    public Text textPageTitle;
    public Text textWheels;
    public Text textSuspension;
    public Text textBrakes;
    public Text textAcceleration;
    public Text textSpeed;
    public Text textUse;
    public Text textSelected;
    public Text textBuy;
    public Text textLocked;
    public Text textCharacteristics;
    public Text textOrPurchase;

    [Header("Transform Garage View")]
    public RectTransform garageView;

    [HideInInspector]
    public GameObject animationHandle;
    [HideInInspector]
    public GUIAnimator animator;
    [HideInInspector]
    private Camera UICamera;

    /// <summary>
    /// Fade progress of the buy button, kept in 0..1; fadeInBuyButton picks whether FixedUpdate
    /// moves it up or down.
    /// </summary>
    private float buyButtonAnimPercent;
    private bool fadeInBuyButton;
    /// <summary>
    /// Index into GameManager.Instance.availableCars of the car on show; it bounds the previous and
    /// next arrows.
    /// </summary>
    private int currentSelectionIndex;
    private Car selectedCar;
    [HideInInspector]
    public Car.Paint selectedPaint;
    [HideInInspector]
    public Hashtable selectedCarData;

    [HideInInspector]
    private float deltaCarRotation = 0.5f;
    [HideInInspector]
    private float oldDeltaCarRotation = 0.5f;

    public enum PurchaseType { Car = 0, Paint = 1 }

    private void Start()
    {
        // Camera looked up by object name, used only to convert touch positions for the garage
        // view hit test in Update.
        UICamera = GameObject.Find("UIcamera").GetComponent<Camera>();

        // Localize texts
        Localize();
    }

    private void Localize()
    {
        textPageTitle.text = LanguageManager.Instance.GetLocalizedString("pr_cars_title");
        textWheels.text = LanguageManager.Instance.GetLocalizedString("pr_label_wheels");
        textSuspension.text = LanguageManager.Instance.GetLocalizedString("pr_label_suspension");
        textBrakes.text = LanguageManager.Instance.GetLocalizedString("pr_label_brakes");
        textAcceleration.text = LanguageManager.Instance.GetLocalizedString("pr_label_acceleration");
        textSpeed.text = LanguageManager.Instance.GetLocalizedString("pr_label_speed");
        // Button labels are upper-cased after lookup; titles and bar labels keep the localized
        // casing.
        textUse.text = LanguageManager.Instance.GetLocalizedString("pr_user_use").ToUpper();
        textSelected.text = LanguageManager.Instance.GetLocalizedString("pr_label_gotogarage").ToUpper();
        textLocked.text = LanguageManager.Instance.GetLocalizedString("locked").ToUpper();
        textBuy.text = LanguageManager.Instance.GetLocalizedString("buy").ToUpper();
        textCharacteristics.text = LanguageManager.Instance.GetLocalizedString("pr_garage_features").ToUpper();
        textOrPurchase.text = LanguageManager.Instance.GetLocalizedString("pr_cars_orbuy");
    }

    private void Awake()
    {
        // The child must exist by this name. FixedUpdate and FadeIn use animator without a null
        // check.
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    private void FixedUpdate()
    {
        // Skips all animation work while the page's animator object is inactive, so the buy button
        // and rays freeze when the page is closed.
        if (!animator.gameObject.activeInHierarchy)
            return;

        // Keeps the status square pinned to its anchor every fixed step.
        statusSquare.position = statusSquareCenter.position;

        if (fadeInBuyButton)
        {
            // With steps of 0.1, a full fade in or out takes ten fixed steps.
            buyButtonAnimPercent += 0.1f;
        }
        else
        {
            buyButtonAnimPercent -= 0.1f;
        }

        buyButtonAnimPercent = Mathf.Clamp01(buyButtonAnimPercent);

        // SmoothStep eases the alpha, so 0.5 progress gives alpha 0.5 but 0.1 gives only about
        // 0.03.
        buttonBuyCanvas.alpha = Mathf.SmoothStep(0f, 1f, buyButtonAnimPercent);

        if (buyButtonAnimPercent <= 0f)
        {
            // Fully faded out: the object is deactivated so it stops drawing. EnableBuyButton
            // reactivates it before fading in.
            buttonBuy.SetActive(false);
        }
        else
        {
            if (buyButtonAnimPercent < 0.95f)
            {
                // Clicks are blocked until the fade is nearly complete (0.95), so a half-visible
                // buy button cannot be pressed.
                if (buttonBuyCanvas.interactable)
                    buttonBuyCanvas.interactable = false;
            }
            else
            {
                if (!buttonBuyCanvas.interactable)
                    buttonBuyCanvas.interactable = true;
            }
        }

        // Ray 1 turns +1.5 degrees per fixed step. Ray 2 subtracts -1, a net +1 degree, so both
        // turn the same way at different speeds.
        if (UI3DRays_1.gameObject.activeInHierarchy)
            UI3DRays_1.localEulerAngles += new Vector3(0f, 0f, 1.5f);

        if (UI3DRays_2.gameObject.activeInHierarchy)
            UI3DRays_2.localEulerAngles -= new Vector3(0f, 0f, -1f);
    }

    private void Update()
    {
        // Only reacts while the first child, the page content, is active.
        if (!transform.GetChild(0).gameObject.activeSelf)
            return;

        // A touch counts only when the first touch falls inside garageView; touches elsewhere let
        // the spin decay.
        if (Input.touchCount > 0 && RectTransformUtility.RectangleContainsScreenPoint(garageView, UICamera.ScreenToWorldPoint(Input.GetTouch(0).position), null))
        {
            oldDeltaCarRotation = deltaCarRotation;
            // Drag speed follows the horizontal finger delta, capped to ±35 so a fast swipe cannot
            // spin the car wildly.
            deltaCarRotation = Mathf.Clamp(Input.GetTouch(0).deltaPosition.x, -35f, 35f);
        }
        else
        {
            // Without a touch, the speed moves 0.5 per frame toward the resting 0.5. For example 3
            // gives 2.5, 2, … 0.5 and then stays; -1 gives -0.5, 0, 0.5 and then stays.
            deltaCarRotation = oldDeltaCarRotation;

            if (deltaCarRotation >= 0.5f)
            {
                deltaCarRotation -= 0.5f;
                deltaCarRotation = Mathf.Clamp(deltaCarRotation, 0.5f, System.Single.PositiveInfinity);
            }
            else
            {
                deltaCarRotation += 0.5f;
                deltaCarRotation = Mathf.Clamp(deltaCarRotation, System.Single.NegativeInfinity, 0.5f);
            }

            oldDeltaCarRotation = deltaCarRotation;
        }

        // At rest (0.5) and 60 fps the step is -0.5 × 0.0167 × 20 ≈ -0.17 degrees per frame, about
        // 10 degrees a second.
        carPivot.transform.localEulerAngles += new Vector3(0f, -deltaCarRotation * Time.deltaTime * 20f, 0f);

        // Handle back button
        GameManager.Instance.HandleAndroidBackButton(animator, delegate ()
        {
            GoBack();
        });
    }

    private void InitCarAndSelection()
    {
        // Opens on the car and paint the user last selected. If no available car has the stored
        // ID, nothing is shown and the index keeps its old value.
        string selectedCarID = ObscuredPrefs.GetString("user_selectedCar");
        string selectedPaintID = ObscuredPrefs.GetString("user_selectedPaint");

        for (int i = 0; i < GameManager.Instance.availableCars.Count; i++)
        {
            Car car = GameManager.Instance.availableCars[i].GetComponent<Car>();

            if (car.ID == selectedCarID)
            {
                currentSelectionIndex = i;

                // Passes the stored paint so the saved paint is shown, not the default one.
                ShowCar(selectedCarID, selectedPaintID);
                return;
            }
        }
    }

    /// <summary>
    /// Arrow handler. At either end of the list it returns without redrawing, although the click
    /// sound has already played.
    /// </summary>
    public void SelectOtherCar(bool forward)
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        if (forward)
        {
            if (currentSelectionIndex < GameManager.Instance.availableCars.Count - 1)
                currentSelectionIndex++;
            else
                return;
        }
        else
        {
            if (currentSelectionIndex > 0)
                currentSelectionIndex--;
            else
                return;
        }

        string id = (string)GameManager.Instance.availableCars[currentSelectionIndex].GetComponent<Car>().ID;

        // A null paint lets ShowCar pick the default paint for the new car.
        ShowCar(id, null);
    }

    /// <summary>
    /// Rebuilds the whole view for one car. It picks a paint, refreshes ownership, resets every
    /// status widget to hidden and then turns on only the ones for the case: owned and selected,
    /// owned other car, locked, or buyable.
    /// </summary>
    private void ShowCar(string carId, string paintId)
    {
        // Stored selection, compared below to choose between the Selected, Use and price buttons.
        string selectedCarID = ObscuredPrefs.GetString("user_selectedCar");
        string selectedPaintID = ObscuredPrefs.GetString("user_selectedPaint");


        // Setup selection arrows
        if (currentSelectionIndex < GameManager.Instance.availableCars.Count - 1)
        {
            buttonSelectNext.SetActive(true);
        }
        else
        {
            buttonSelectNext.SetActive(false);
        }

        if (currentSelectionIndex > 0)
        {
            buttonSelectPrevious.SetActive(true);
        }
        else
        {
            buttonSelectPrevious.SetActive(false);
        }

        // Clean selected car state.
        selectedPaint = null;
        // Old model and thumbnails are cleared before the new car is found, so an unknown carId
        // still leaves the view empty.
        CleanCarModel();
        ClearPaintThumbnails();
        selectedCar = null;

        // Get selected car
        foreach (GameObject c in GameManager.Instance.availableCars)
        {
            Car availableCar = c.GetComponent<Car>();

            if (availableCar.ID == carId)
            {
                selectedCar = availableCar;
                break;
            }
        }

        // Check owning
        bool ownsCar = false;

        selectedCarData = GameManager.Instance.GetUserCarByID(selectedCar.ID);

        if (selectedCarData != null)
            ownsCar = true;

        // Determine paint
        if (!string.IsNullOrEmpty(paintId))
        {
            // An explicit paint ID wins. The loop has no break, so the last paint with that ID is
            // kept.
            foreach (Car.Paint paint in selectedCar.availablePaints)
            {
                if (paint.ID == paintId)
                {
                    selectedPaint = paint;
                }
            }
        }

        // Default paint when none was given or matched. The first paint is used, replaced by the
        // first owned paint if the car is owned, and by the stored selected paint if it matches,
        // which ends the search.
        if (selectedPaint == null)
        {
            bool hasOwnedPaintSelected = false;

            foreach (Car.Paint paint in selectedCar.availablePaints)
            {
                if (selectedPaint == null)
                {
                    // First paint as default
                    selectedPaint = paint;
                }

                // hasOwnedPaintSelected stops later owned paints from overriding the first one
                // found.
                if (ownsCar && !hasOwnedPaintSelected)
                {
                    // Select first owned paint as default
                    ArrayList paints = (ArrayList)selectedCarData["paints"];

                    foreach (string p in paints)
                    {
                        if (p == paint.ID)
                        {
                            selectedPaint = paint;
                            hasOwnedPaintSelected = true;
                            break;
                        }
                    }
                }

                // Matching the stored selected paint outranks the owned-paint default, because the
                // loop breaks right away.
                if (paint.ID == selectedPaintID)
                {
                    selectedPaint = paint;
                    break;
                }
            }
        }

        // True only when the chosen paint is in this car's owned paint list.
        bool ownsPaintOnSelectedCar = false;

        if (ownsCar)
        {
            // Check paint owning
            ArrayList paints = (ArrayList)selectedCarData["paints"];

            foreach (string p in paints)
            {
                if (p == selectedPaint.ID)
                {
                    ownsPaintOnSelectedCar = true;

                    // Assign paint as current user selected paint
                    if (selectedCar.ID == ObscuredPrefs.GetString("user_selectedCar"))
                    {
                        ObscuredPrefs.SetString("user_selectedPaint", p);

                        selectedPaintID = p;
                    }

                    break;
                }
            }
        }

        // Setup component
        if (selectedCar == null)
        {
            GameManager.Instance.Log("Cannot find car id '" + carId + "'; id is wrong or car doesn't exist.");
            return;
        }

        // Each stat fills the first N of nine ticks in its container.
        ApplyCarStat(gripContainer, selectedCar.steer);
        ApplyCarStat(suspsContainer, selectedCar.suspensions);
        ApplyCarStat(accelContainer, selectedCar.acceleration);
        ApplyCarStat(brakeContainer, selectedCar.brake);
        ApplyCarStat(speedContainer, selectedCar.speed);

        // Show status
        buttonBuy.SetActive(false);
        buttonPrice.SetActive(false);
        buttonSelected.SetActive(false);
        buttonUse.SetActive(false);
        buttonLocked.SetActive(false);

        priceIcon.SetActive(false);
        priceIconCoins.SetActive(false);
        priceIconCash.SetActive(false);
        purchaseCarIcon.SetActive(false);
        purchasePaintIcon.SetActive(false);

        ownedCarStatusBar.SetActive(false);
        orPurchaseStatusBar.SetActive(false);

        statusImageCash.SetActive(false);
        statusImageCoin.SetActive(false);
        statusImageSelected.SetActive(false);
        statusImageLock.SetActive(false);
        statusImageIAP.SetActive(false);
        statusImageOwned.SetActive(false);

        // Setup model environment
        backgroundGarage.SetActive(false);
        backgroundShowroom.SetActive(false);
        spotLights.SetActive(false);

        if (ownsCar)
        {
            // Garage car
            textPaintTitle.text = selectedPaint.paintName;
            textCarTitle.text = selectedCar.title;
            ownedCarStatusBar.SetActive(true);

            GeneratePaintThumbnails(selectedCar.availablePaints);

            backgroundGarage.SetActive(true);

            LoadCarModel(carId, selectedPaint.ID, false);

            // Orange border for owned cars, against the grey-blue used in the showroom branch.
            carBorder.color = new Color(1f, 0.66f, 0f, 1f);

            // Stored numbers come back from the JSON decode as double, hence the double-then-int
            // casts. The five setup values are summed for the energy figure.
            int setup = (int)(double)selectedCarData["setup_grip"] + (int)(double)selectedCarData["setup_susp"] + (int)(double)selectedCarData["setup_accel"] + (int)(double)selectedCarData["setup_brake"] + (int)(double)selectedCarData["setup_speed"];
            textCarEnergy.text = setup.ToString("N0");
            // Each part's usage is converted with its own resistance, then summed. For example a
            // total of 2.5 shows as 2.5 / 5 → 50%.
            float totalUsage = GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_grip"], (int)GameManager.Instance.resistance_grip) + GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_susp"], (int)GameManager.Instance.resistance_susp) + GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_accel"], (int)GameManager.Instance.resistance_accel) + GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_brake"], (int)GameManager.Instance.resistance_brake) + GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_speed"], (int)GameManager.Instance.resistance_speed);
            // Five is the max total usage
            textCarRepair.text = (Mathf.Clamp01(totalUsage / 5f) * 100f).ToString("N0") + "%";

            if (carId == selectedCarID)
            {
                // Selected car
                statusImageSelected.SetActive(true);

                // On the selected car, an owned paint was already saved as selected above. So this
                // else branch only handles paints the user doesn't own, which are offered for
                // purchase.
                if (selectedPaint.ID == selectedPaintID)
                {
                    // Selected paint
                    buttonSelected.SetActive(true);

                    spotLights.SetActive(true);
                }
                else
                {
                    // Other paint
                    buttonPrice.SetActive(true);

                    PreparePurchaseButton(PurchaseType.Paint, selectedPaint.buyMode, selectedPaint.price);
                }
            }
            else
            {
                // Other car
                statusImageOwned.SetActive(true);

                // On an owned car that is not selected, an owned paint offers Use and an unowned
                // one offers a paint purchase.
                if (ownsPaintOnSelectedCar)
                {
                    // Owned paint
                    buttonUse.SetActive(true);
                }
                else
                {
                    // Not owned paint
                    buttonPrice.SetActive(true);

                    PreparePurchaseButton(PurchaseType.Paint, selectedPaint.buyMode, selectedPaint.price);
                }
            }
        }
        else
        {
            backgroundShowroom.SetActive(true);

            carBorder.color = new Color(0.44f, 0.54f, 0.62f, 1f);

            // Player level below the car's unlockLevel means locked. The model gets the locked
            // material and the title shows the unlock level.
            if (GameManager.Instance.GetPlayerLevel() < selectedCar.unlockLevel)
            {
                // Locked car

                LoadCarModel(carId, selectedPaint.ID, true);

                textPaintTitle.text = selectedPaint.paintName;
                textCarTitle.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_user_unlockat_1p"), selectedCar.unlockLevel.ToString());

                GeneratePaintThumbnails(selectedCar.availablePaints);

                // A non-empty purchase ID offers buying the locked car by in-app purchase instead
                // of waiting for the level.
                if (!string.IsNullOrEmpty(selectedCar.purchaseId.ToString()))
                {
                    // Purchasable car by IAP
                    orPurchaseStatusBar.SetActive(true);

                    buttonPrice.SetActive(true);

                    statusImageIAP.SetActive(true);

                    PreparePurchaseButton(PurchaseType.Car, Car.BuyMode.iAP, selectedCar.purchaseId);
                }
                else
                {
                    // Unlockable car by level
                    buttonLocked.SetActive(true);

                    statusImageLock.SetActive(true);
                }
            }
            else
            {
                // Custom price
                GeneratePaintThumbnails(selectedCar.availablePaints);

                // Show car model
                LoadCarModel(carId, selectedPaint.ID, false);

                // Show status bar
                textPaintTitle.text = selectedPaint.paintName;
                textCarTitle.text = selectedCar.title;

                buttonPrice.SetActive(true);

                // Status icon matches the car's currency. Any other buy mode shows no icon but
                // still gets the price button.
                switch (selectedCar.buyMode)
                {
                    case Car.BuyMode.Coins:
                        statusImageCoin.SetActive(true);
                        break;
                    case Car.BuyMode.Cash:
                        statusImageCash.SetActive(true);
                        break;
                    case Car.BuyMode.iAP:
                        statusImageIAP.SetActive(true);
                        break;
                    default:
                        break;
                }

                GameManager.Instance.Log("Selected car price" + selectedCar.price);
                PreparePurchaseButton(PurchaseType.Car, selectedCar.buyMode, selectedCar.price);
            }
        }
    }

    /// <summary>
    /// Expects at least nine children, each with an Image on its first child. For value 4, ticks
    /// 0–3 are on and 4–8 are off; values of 9 or more fill all, 0 or less fill none.
    /// </summary>
    private void ApplyCarStat(Transform container, int value)
    {
        for (int s = 0; s < 9; s++)
        {
            Image stat = container.GetChild(s).GetChild(0).GetComponent<Image>();

            if (s < value)
            {
                stat.sprite = tick_on;
            }
            else
            {
                stat.sprite = tick_off;
            }
        }
    }

    private void ClearPaintThumbnails()
    {
        foreach (Transform t in paintThumbnailsContainer)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // the container is allowed.
            Destroy(t.gameObject);
        }
    }

    /// <summary>
    /// One thumbnail per paint, marked owned if any car in the user's saved list has that paint ID.
    /// Hidden paints appear only once owned.
    /// </summary>
    private void GeneratePaintThumbnails(Car.Paint[] paintList)
    {
        ClearPaintThumbnails();

        // Get user cars
        Hashtable allCars = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));

        foreach (Car.Paint paint in paintList)
        {
            bool ownedPaint = false;

            // Ownership is checked across every saved car, not only the shown one, and scanning
            // stops at the first hit.
            foreach (Hashtable h in allCars.Values)
            {
                if (ownedPaint)
                    break;

                ArrayList paints = (ArrayList)h["paints"];

                foreach (string p in paints)
                {
                    if (p == paint.ID)
                    {
                        ownedPaint = true;
                        break;
                    }
                }
            }

            if (paint.hidden && !ownedPaint)
                continue;

            GameObject go = Instantiate(paintThumbnail, paintThumbnailsContainer);
            go.transform.localScale = Vector3.one;

            go.transform.Find("PaintColor_1").GetComponent<Image>().color = new Color(paint.mainColor.r, paint.mainColor.g, paint.mainColor.b, 1f);
            go.transform.Find("PaintColor_2").GetComponent<Image>().color = new Color(paint.secondaryColor.r, paint.secondaryColor.g, paint.secondaryColor.b, 1f);

            if (!ownedPaint)
            {
                go.transform.Find("Checkmark").gameObject.SetActive(false);
            }

            // The current paint's thumbnail shows the selected glass and has no active button.
            // Every other thumbnail redraws this car with its own paint when pressed.
            if (selectedPaint.ID == paint.ID)
            {
                go.transform.Find("GlassIdle").gameObject.SetActive(false);

                go.transform.Find("ButtonArea").gameObject.SetActive(false);
            }
            else
            {
                go.transform.Find("GlassSelected").gameObject.SetActive(false);

                go.transform.Find("ButtonArea").GetComponent<Button>().onClick.AddListener(delegate
                {
                    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

                    ShowCar(selectedCar.ID, paint.ID);
                });
            }
        }
    }

    /// <summary>
    /// Makes a display copy of the matching car prefab under carPivot. Its children are stripped, a
    /// shadow is added, and the renderer gets the UI or locked material textured with the chosen
    /// paint.
    /// </summary>
    private void LoadCarModel(string carId, string paintId, bool locked)
    {
        foreach (GameObject c in GameManager.Instance.availableCars)
        {
            Car car = c.GetComponent<Car>();

            if (car.ID == carId)
            {
                GameObject go = Instantiate(c, carPivot);

                // Layer 18 is applied to both the model and its shadow.
                go.layer = 18;

                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.one;
                // Starting yaw of 155 degrees, from which Update's spin continues.
                go.transform.localEulerAngles = new Vector3(0f, 155f, 0f);

                // Delete garage components
                foreach (Transform t in go.transform)
                {
                    // Removes every child of the copy. The shadow is added after this loop, so it
                    // is not among the destroyed children.
                    Destroy(t.gameObject);
                }

                GameObject shadow = Instantiate(carShadow, go.transform);

                shadow.layer = 18;

                shadow.transform.localPosition = new Vector3(0f, 0f, 0.01f);
                shadow.transform.localEulerAngles = new Vector3(90f, 0f, -90f);
                shadow.transform.localScale = new Vector3(4.075f, 3.96f, 1f);

                Renderer carRenderer = go.GetComponent<Renderer>();

                // Assigning through carRenderer.material creates a per-renderer instance. The
                // texture set below therefore does not change the shared carUI or carUILocked asset.
                carRenderer.material = locked ? carUILocked : carUI;

                foreach (Car.Paint paint in car.availablePaints)
                {
                    if (paint.ID == paintId)
                    {
                        // The paint's texture is shown with the UI material, or the locked one.
                        carRenderer.material.mainTexture = paint.paintMaterial.mainTexture;
                    }
                }

                // The copy keeps its mesh and renderer but loses its Car component.
                Destroy(go.GetComponent<Car>());
            }
        }
    }

    private void CleanCarModel()
    {
        foreach (Transform t in carPivot)
        {
            Destroy(t.gameObject);
        }

        // Asks Unity to unload assets no longer referenced now that the previous model is being
        // removed.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Shows the price on the price button and wires the buy button. Old listeners are removed
    /// first, so only one purchase is ever hooked up.
    /// </summary>
    private void PreparePurchaseButton(PurchaseType type, Car.BuyMode buyMode, string amount)
    {
        buttonBuyComponent.onClick.RemoveAllListeners();

        switch (type)
        {
            case PurchaseType.Car:
                purchaseCarIcon.SetActive(true);

                // Add car listener
                buttonBuyComponent.onClick.AddListener(delegate
                {
                    // The handler reads selectedCar and selectedPaint when clicked, not when the
                    // button was prepared.
                    Purchase(selectedCar.ID, selectedPaint.ID, buyMode, PurchaseType.Car);
                });
                break;
            case PurchaseType.Paint:
                purchasePaintIcon.SetActive(true);

                // Add paint listener
                buttonBuyComponent.onClick.AddListener(delegate
                {
                    Purchase(selectedCar.ID, selectedPaint.ID, buyMode, PurchaseType.Paint);
                });
                break;
            default:
                break;
        }

        switch (buyMode)
        {
            case Car.BuyMode.Coins:
                priceIcon.SetActive(true);
                priceIconCoins.SetActive(true);

                // Coin and cash amounts must parse as whole numbers; int.Parse throws on any other
                // text. For example "12500" shows as 12,500 in a culture that uses commas.
                textPriceButton.text = int.Parse(amount).ToString("N0");
                break;
            case Car.BuyMode.Cash:
                priceIcon.SetActive(true);
                priceIconCash.SetActive(true);

                textPriceButton.text = int.Parse(amount).ToString("N0");
                break;
            case Car.BuyMode.iAP:
                priceIcon.SetActive(false);
                // Get price from IAP
                textPriceButton.text = PurchaseManager.Instance.GetPriceForProduct("it.mitenor.pocketrush." + amount);

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Charges the user and, for coins or cash, records ownership through ValidatePurchase. Not
    /// having enough funds opens the matching shop instead.
    /// </summary>
    public void Purchase(string carId, string paintId, Car.BuyMode buyMode, PurchaseType type)
    {
        CancelInvoke("RevertToPriceButton");
        // Restarts a 0.5 s timer that fades the buy button back out. Cancelling first means
        // repeated clicks never stack timers.
        Invoke("RevertToPriceButton", 0.5f);

        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        int price = 0;

        // Price comes from the shown car or paint, not from the IDs passed in. For iAP it stays 0.
        if (buyMode != Car.BuyMode.iAP)
        {
            if (type == PurchaseType.Car)
            {
                price = int.Parse(selectedCar.price.ToString());
            }
            else if (type == PurchaseType.Paint)
            {
                price = int.Parse(selectedPaint.price.ToString());
            }
        }

        switch (buyMode)
        {
            case Car.BuyMode.Coins:
                if (ObscuredPrefs.GetInt("user_coins") < price)
                {
                    SelectCoins();
                    return;
                }
                else
                {
                    // Re-reads the balance when subtracting, so the saved value is current balance
                    // minus price, e.g. 3000 − 1200 → 1800.
                    ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") - price);
                }
                break;
            case Car.BuyMode.Cash:
                if (ObscuredPrefs.GetInt("user_cash") < price)
                {
                    SelectCash();
                    return;
                }
                else
                {
                    ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") - price);

                    // Cash spends are also reported as a negative local transaction; coin spends
                    // are not.
                    BackendManager.Instance.GenerateLocalTransaction(-price);
                }
                break;
            case Car.BuyMode.iAP:
                // For iAP the method returns after starting the store flow. ValidatePurchase is
                // not called from here.
                PurchaseManager.Instance.StartPurchase(selectedCar.purchaseId.ToString());
                return;
            default:
                break;
        }

        ValidatePurchase(carId, paintId, type);
    }

    /// <summary>
    /// Saves the new ownership, then ShowCar redraws from the updated data and SelectCar saves and
    /// shows it as current. Only after this does selectedCar or selectedPaint describe the bought
    /// item for the analytics event.
    /// </summary>
    public void ValidatePurchase(string carId, string paintId, PurchaseType type)
    {
        if (type == PurchaseType.Car)
        {
            // AddCar must run before ShowCar, because ShowCar decides ownership from the saved
            // user_cars data.
            AddCar(carId, paintId);
            ShowCar(carId, paintId);
            SelectCar();

            GoogleAnalyticsV4.instance.LogEvent("Purchase", "Car: " + selectedCar.title + " (" + selectedCar.ID + ")", GameManager.Instance.GetPlayerLevel().ToString(), 0);
        }
        else if (type == PurchaseType.Paint)
        {
            AddPaint(carId, paintId);
            ShowCar(carId, paintId);
            SelectCar();

            GoogleAnalyticsV4.instance.LogEvent("Purchase", "Paint: " + selectedPaint.paintName + " (" + selectedPaint.ID + ")", GameManager.Instance.GetPlayerLevel().ToString(), 0);
        }

        // Drops the purchase handler so the same button can't buy the item again before it is
        // rebuilt.
        buttonBuyComponent.onClick.RemoveAllListeners();

        GameManager.Instance.RefreshCoins();
        GameManager.Instance.RefreshCash();

        // Started by name, so the coroutine must keep the name PurchaseAnimation.
        StartCoroutine("PurchaseAnimation");

        AkSoundEngine.PostEvent("prize_car", GameManager.Instance.gameObject);
    }

    /// <summary>
    /// Blocks input while the rays grow and fade in, then shrink and fade out. With a step of 0.02
    /// at about 1/60 s each, both halves take roughly 50 frames, or 0.83 s.
    /// </summary>
    private IEnumerator PurchaseAnimation()
    {
        GameManager.Instance.guiElements.inputBlocker.SetActive(true);

        float anim = 0f;

        UI3DRays_1.gameObject.SetActive(true);
        UI3DRays_2.gameObject.SetActive(true);

        while (anim < 1f)
        {
            UI3DRays_1.transform.localScale = Vector3.one * Mathf.SmoothStep(100f, 200f, anim);
            UI3DRays_2.transform.localScale = Vector3.one * Mathf.SmoothStep(50f, 100f, anim);
            Color c = UI3DRaysMaterial.GetColor("_TintColor");
            // Alpha follows anim² × 0.5, so it peaks at 0.5 and rises slowly at first, e.g. 0.5 →
            // 0.125.
            UI3DRaysMaterial.SetColor("_TintColor", new Color(c.r, c.g, c.b, anim * anim * 0.5f));
            anim += 0.02f;
            // Realtime waits keep the animation running even if the time scale is changed.
            yield return new WaitForSecondsRealtime(0.016666668f);
        }

        while (anim > 0f)
        {
            UI3DRays_1.transform.localScale = Vector3.one * Mathf.SmoothStep(100f, 200f, anim);
            UI3DRays_2.transform.localScale = Vector3.one * Mathf.SmoothStep(50f, 100f, anim);
            Color c = UI3DRaysMaterial.GetColor("_TintColor");
            UI3DRaysMaterial.SetColor("_TintColor", new Color(c.r, c.g, c.b, anim * anim * 0.5f));
            anim -= 0.02f;
            yield return new WaitForSecondsRealtime(0.016666668f);
        }

        UI3DRays_1.gameObject.SetActive(false);
        UI3DRays_2.gameObject.SetActive(false);

        // Input is only released here, so stopping this coroutine early would leave the blocker
        // on.
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
    }

    /// <summary>
    /// Saves the shown car and paint as the user's selection and redraws, which turns on the
    /// Selected status and spotlights.
    /// </summary>
    public void SelectCar()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        ObscuredPrefs.SetString("user_selectedCar", selectedCar.ID);
        ObscuredPrefs.SetString("user_selectedPaint", selectedPaint.ID);

        ShowCar(selectedCar.ID, selectedPaint.ID);
    }

    public void SelectCoins()
    {
        // Fades this page out and opens the shop 0.1 s later.
        FadeOut();

        Invoke("OpenCoins", 0.1f);
    }

    private void OpenCoins()
    {
        GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
        // The shop receives this page's object.
        GameManager.Instance.guiElements.shopView.FadeIn(this.gameObject);
        GameManager.Instance.guiElements.shopView.SelectCoinsShop();
    }

    public void SelectCash()
    {
        FadeOut();

        Invoke("OpenCash", 0.1f);
    }

    private void OpenCash()
    {
        GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
        GameManager.Instance.guiElements.shopView.FadeIn(this.gameObject);
        GameManager.Instance.guiElements.shopView.SelectCashShop();
    }

    public void SelectGarage()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        FadeOut();

        Invoke("OpenGarage", 0.1f);
    }

    private void OpenGarage()
    {
        // Flags the garage page before it fades in.
        GameManager.Instance.guiElements.garageView.backToCars = true;
        GameManager.Instance.guiElements.garageView.FadeIn();
    }

    /// <summary>
    /// Activates the buy button and starts the fade in that FixedUpdate carries out. Clickable once
    /// the fade passes 0.95.
    /// </summary>
    public void EnableBuyButton()
    {
        buttonBuy.SetActive(true);
        fadeInBuyButton = true;
    }

    private void RevertToPriceButton()
    {
        fadeInBuyButton = false;
    }

    /// <summary>
    /// Called by name through Invoke from FadeIn and FadeOut, so these method names must stay as
    /// they are.
    /// </summary>
    private void EnableCamera()
    {
        UICamera3D.SetActive(true);
    }

    private void DisableCamera()
    {
        UICamera3D.SetActive(false);
    }

    /// <summary>
    /// Adds a fresh record for the car with one owned paint, zero setup and usage, and full left
    /// energy, then saves the whole table back as JSON. Returns null and saves nothing if the car
    /// is already owned.
    /// </summary>
    public Hashtable AddCar(string carId, string paintId)
    {
        Hashtable userCars;

        try
        {
            // Unreadable stored JSON is treated like a first run and replaced by an empty table.
            userCars = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));
        }
        catch
        {
            // First time catch, generate userCars Hashtable!
            userCars = new Hashtable();
        }

        if (userCars == null)
        {
            // Whatever, just in case...
            userCars = new Hashtable();
        }

        try
        {
            if (userCars.ContainsKey(carId))
            {
                GameManager.Instance.Log("Trying to add car id '" + carId + "' but it already exists.");
                return null;
            }
        }
        catch
        {

        }

        // Field names here must match the keys ShowCar reads back (paints, setup_*, usage_*).
        Hashtable newCar = new Hashtable();

        ArrayList paints = new ArrayList();
        paints.Add(paintId);

        newCar.Add("paints", paints);
        newCar.Add("setup_grip", 0);
        newCar.Add("setup_susp", 0);
        newCar.Add("setup_accel", 0);
        newCar.Add("setup_brake", 0);
        newCar.Add("setup_speed", 0);
        newCar.Add("leftEnergy_grip", 1f);
        newCar.Add("leftEnergy_susp", 1f);
        newCar.Add("leftEnergy_accel", 1f);
        newCar.Add("leftEnergy_brake", 1f);
        newCar.Add("leftEnergy_speed", 1f);
        newCar.Add("usage_grip", 0);
        newCar.Add("usage_susp", 0);
        newCar.Add("usage_accel", 0);
        newCar.Add("usage_brake", 0);
        newCar.Add("usage_speed", 0);

        userCars.Add(carId, newCar);

        ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(userCars));

        return newCar;
    }

    /// <summary>
    /// Appends one paint ID to an already owned car's list and saves. A duplicate is logged and
    /// nothing is written.
    /// </summary>
    public void AddPaint(string carId, string paintId)
    {
        Hashtable userCars = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));

        Hashtable userCar = (Hashtable)userCars[carId];

        ArrayList paints = (ArrayList)userCar["paints"];

        if (paints.Contains(paintId))
        {
            GameManager.Instance.Log("Could not add paint id '" + paintId + "' to car id '" + carId + "'; it already exists.");
            return;
        }

        paints.Add(paintId);

        userCars[carId] = userCar;

        ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(userCars));
    }

    /// <summary>
    /// Opens the page: hides the bars, fades out the last opened page, turns off shadows, starts
    /// the page animation, shows the saved selection, and turns on the 3D camera 0.2 s later.
    /// </summary>
    public void FadeIn()
    {
        GameManager.Instance.guiElements.topBar.FadeOut();
        GameManager.Instance.guiElements.bottomBar.FadeOut();

        GameManager.Instance.guiElements.effectsBGWindow.FadeIn();

        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);

        GameManager.Instance.DisableShadows();

        animationHandle.SetActive(true);
        animator.DoFadeIn();

        AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
        AkSoundEngine.PostEvent("menu_selection", GameManager.Instance.gameObject);

        // Runs after the animation handle is active, so the first ShowCar builds into a visible
        // page.
        InitCarAndSelection();

        Invoke("EnableCamera", 0.2f);
    }

    /// <summary>
    /// Reverses FadeIn: restores the last page and its scroller position, fades this page out, and
    /// turns shadows and environment sound back on. Update also calls it from the back button.
    /// </summary>
    public void GoBack()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();

        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);

        FadeOut();

        GameManager.Instance.EnableShadows();

        AkSoundEngine.PostEvent("menu_main", GameManager.Instance.gameObject);
        AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
    }

    /// <summary>
    /// The 3D camera is turned off 0.3 s after the fade-out starts.
    /// </summary>
    public void FadeOut()
    {
        Invoke("DisableCamera", 0.3f);
        animator.DoFadeOut();
    }
}
