/*
 * Runs the in-game store on Unity IAP. It registers every sellable product, starts purchases and
 * Apple restores, and sends each delivered receipt to a remote validator. Only a validated reply
 * grants coins, cash, energy, fuel, a car or ad removal, and then the shop bars update. A purchase
 * goes StartPurchase, then the store, then ProcessPurchase (which returns Pending), then a receipt
 * coroutine, then OnReceiptValidated, OnReceiptInvalid or OnReceiptWillResume, then AssignItem,
 * then a Get method. It also runs a timed rotation of discounted bundle offers, kept across
 * sessions in ObscuredPrefs keys (shop_offersId, shop_offerEndDate, shop_offerNextDate,
 * shop_offerDiscountProgress) and shown as pages in bundleScroller. Store state is static, and UI
 * steps are timed with Invoke and coroutines, so their order and delays matter.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

/// <summary>
/// Implements IStoreListener, and this instance is the one passed to UnityPurchasing.Initialize.
/// Unity IAP therefore calls OnInitialized, OnInitializeFailed, ProcessPurchase and
/// OnPurchaseFailed on it.
/// </summary>
public class PurchaseManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Set in Awake to the first instance only; later copies destroy themselves, so this stays the
    /// object that receives store callbacks and runs the timers.
    /// </summary>
    [HideInInspector] public static PurchaseManager Instance;
    /// <summary>
    /// Filled from outside the class with GUIShopEntry objects; RetrievePrices casts every element
    /// to GUIShopEntry and writes its price, so entries added after OnInitialized get no store
    /// price from this class.
    /// </summary>
    [HideInInspector] public ArrayList productList = new ArrayList();
    /// <summary>
    /// Static guard read by Awake: once it is true, every later PurchaseManager destroys its own
    /// GameObject before touching any shared state.
    /// </summary>
    private static bool _instantiated = false;
    /// <summary>
    /// Set only in OnInitialized. IsInitialized needs both this and extensionProvider non-null, and
    /// the price, purchase and receipt code dereferences the controller.
    /// </summary>
    private static IStoreController storeController = null;
    private static IExtensionProvider extensionProvider = null;
    /// <summary>
    /// Holds the product catalogue built in InitPurchasing and handed to
    /// UnityPurchasing.Initialize.
    /// </summary>
    private static ConfigurationBuilder builder = null;

    // Long process restore is absolute so save it in memory
    private static ObscuredBool isRestoring = false;

    // Special offer
    [Header("Offer items")]
    public GameObject bundlePage;
    /// <summary>
    /// Instantiated once for each offer page in AddBundlePage and parented to the shop's dot
    /// container, one dot per page.
    /// </summary>
    public GameObject bundleDot;
    /// <summary>
    /// Parent of the offer pages; DisableOffer destroys all its children when the offer window
    /// ends.
    /// </summary>
    public Transform bundleScroller;

    [Header("Coin offer sprites")]
    public Sprite coin12k;
    public Sprite coin33k;
    public Sprite coin72k;
    public Sprite coin150k;
    public Sprite coin500k;
    public Sprite coin1m250k;

    [Header("Cash offer sprites")]
    public Sprite cash100;
    public Sprite cash300;
    public Sprite cash700;
    public Sprite cash1500;
    public Sprite cash5000;
    public Sprite cash12k500;

    [Header("Energy offer sprites")]
    public Sprite energy5;
    public Sprite energy15;
    public Sprite energy30;
    public Sprite energy50;
    public Sprite energy80;

    [Header("Fuel offer sprites")]
    public Sprite fuel2h;
    public Sprite fuelUnlimited;

    /// <summary>
    /// The Offer that GetOffer grants. No method here assigns it, so it must already hold the
    /// bundle being bought when the store reports an offer purchase.
    /// </summary>
    [HideInInspector] public Offer boughtOffer;
    /// <summary>
    /// When true, GetCoin, GetCash, GetEnergy and GetOffer take the instant-offer path: they
    /// refresh counters through GameManager and skip the shop bar flashing and the delayed
    /// unblocking used in the shop.
    /// </summary>
    [HideInInspector] public ObscuredBool isInstantOffer = false;
    /// <summary>
    /// Set true either by the coin flip in Awake or after TriggerInstantOffer shows something. The
    /// automatic instant offer therefore appears at most once per run, and in roughly half of runs
    /// only when forced.
    /// </summary>
    [HideInInspector] public ObscuredBool alreadySeenInstantOffer = false;
    /// <summary>
    /// Static list of discount levels, filled in Awake and indexed by the persisted
    /// shop_offerDiscountProgress value.
    /// </summary>
    private static ArrayList discountTable = new ArrayList();
    /// <summary>
    /// Full catalogue of bundle offers built by AddOffers. EnableOffer filters it by discount, and
    /// EvaluateOffers looks up saved ids in it.
    /// </summary>
    [HideInInspector] public ArrayList offers = new ArrayList();
    /// <summary>
    /// Offers currently shown as pages. AddBundlePage appends to it, DisableOffer clears it, and
    /// TriggerInstantOffer does nothing while it is empty.
    /// </summary>
    [HideInInspector] public ArrayList currentOffers = new ArrayList();

    // Stock IAP
    private ObscuredString productNoAds = "it.mitenor.pocketrush.remove_ads";

    /// <summary>
    /// Each id must match a registered store product and also a case label in AssignItem, because
    /// the id string the store hands back is what selects the reward.
    /// </summary>
    private ObscuredString productCoin1 = "it.mitenor.pocketrush.coin_1";
    private ObscuredString productCoin2 = "it.mitenor.pocketrush.coin_2";
    private ObscuredString productCoin3 = "it.mitenor.pocketrush.coin_3";
    private ObscuredString productCoin4 = "it.mitenor.pocketrush.coin_4";
    private ObscuredString productCoin5 = "it.mitenor.pocketrush.coin_5";
    private ObscuredString productCoin6 = "it.mitenor.pocketrush.coin_6";

    // Bucks IAP
    private ObscuredString productBuck1 = "it.mitenor.pocketrush.buck_1";
    private ObscuredString productBuck2 = "it.mitenor.pocketrush.buck_2";
    private ObscuredString productBuck3 = "it.mitenor.pocketrush.buck_3";
    private ObscuredString productBuck4 = "it.mitenor.pocketrush.buck_4";
    private ObscuredString productBuck5 = "it.mitenor.pocketrush.buck_5";
    private ObscuredString productBuck6 = "it.mitenor.pocketrush.buck_6";

    // Fuel IAP
    private ObscuredString productFuel1 = "it.mitenor.pocketrush.fuel_1";
    /// <summary>
    /// The field numbers and id suffixes do not line up here. AssignItem maps fuel_1, fuel_6,
    /// fuel_7 and fuel_5 to GetFuel types 1, 2, 3 and 4 respectively.
    /// </summary>
    private ObscuredString productFuel2 = "it.mitenor.pocketrush.fuel_6";
    private ObscuredString productFuel3 = "it.mitenor.pocketrush.fuel_7";
    private ObscuredString productFuel4 = "it.mitenor.pocketrush.fuel_5";

    // Offers IAP
    private ObscuredString productOfferSparrowS = "it.mitenor.pocketrush.sparrow_22";
    private ObscuredString productOfferSparrowM = "it.mitenor.pocketrush.sparrow_36";
    private ObscuredString productOfferSparrowL = "it.mitenor.pocketrush.sparrow_54";
    private ObscuredString productOfferSparrowXL = "it.mitenor.pocketrush.sparrow_77";

    private ObscuredString productOfferOwlS = "it.mitenor.pocketrush.owl_23";
    private ObscuredString productOfferOwlM = "it.mitenor.pocketrush.owl_36";
    private ObscuredString productOfferOwlL = "it.mitenor.pocketrush.owl_53";
    private ObscuredString productOfferOwlXL = "it.mitenor.pocketrush.owl_74";

    private ObscuredString productOfferHawkS = "it.mitenor.pocketrush.hawk_23";
    private ObscuredString productOfferHawkM = "it.mitenor.pocketrush.hawk_37";
    private ObscuredString productOfferHawkL = "it.mitenor.pocketrush.hawk_53";
    private ObscuredString productOfferHawkXL = "it.mitenor.pocketrush.hawk_75";

    private ObscuredString productOfferWolfS = "it.mitenor.pocketrush.wolf_23";
    private ObscuredString productOfferWolfM = "it.mitenor.pocketrush.wolf_33";
    private ObscuredString productOfferWolfL = "it.mitenor.pocketrush.wolf_55";
    private ObscuredString productOfferWolfXL = "it.mitenor.pocketrush.wolf_72";

    private ObscuredString productOfferBullS = "it.mitenor.pocketrush.bull_22";
    private ObscuredString productOfferBullM = "it.mitenor.pocketrush.bull_34";
    private ObscuredString productOfferBullL = "it.mitenor.pocketrush.bull_54";
    private ObscuredString productOfferBullXL = "it.mitenor.pocketrush.bull_72";

    private ObscuredString productOfferTigerS = "it.mitenor.pocketrush.tiger_22";
    private ObscuredString productOfferTigerM = "it.mitenor.pocketrush.tiger_36";
    private ObscuredString productOfferTigerL = "it.mitenor.pocketrush.tiger_52";
    private ObscuredString productOfferTigerXL = "it.mitenor.pocketrush.tiger_73";

    // Cars IAP
    private ObscuredString carFunkman = "it.mitenor.pocketrush.funkman_1100";
    private ObscuredString carCavalier = "it.mitenor.pocketrush.cavalier_1200";
    private ObscuredString carHemingway = "it.mitenor.pocketrush.hemingway_1300";
    private ObscuredString carDetroit = "it.mitenor.pocketrush.detroit_1700";
    private ObscuredString carAdmiral = "it.mitenor.pocketrush.admiral_1800";
    private ObscuredString carTriton = "it.mitenor.pocketrush.triton_2000";
    private ObscuredString carCrossland = "it.mitenor.pocketrush.crossland_2100";
    private ObscuredString carTuner = "it.mitenor.pocketrush.tuner_2300";
    private ObscuredString carEvolve = "it.mitenor.pocketrush.evolve_2800";
    private ObscuredString carFiresprite = "it.mitenor.pocketrush.firesprite_3000";
    private ObscuredString carVenom = "it.mitenor.pocketrush.venom_3200";
    private ObscuredString carForza = "it.mitenor.pocketrush.forza_3400";
    private ObscuredString carMoebius = "it.mitenor.pocketrush.moebius_3600";
    private ObscuredString carZenit = "it.mitenor.pocketrush.zenit_3800";
    private ObscuredString carFormula = "it.mitenor.pocketrush.formula_v12";

    /// <summary>
    /// Keeps a single instance alive and delays store setup by one second. It fills the discount
    /// table with 11 entries: 0 four times, 1 four times, 2 twice and 3 once. A uniform index
    /// therefore gives levels 0 to 3 with weights 4/11, 4/11, 2/11 and 1/11. It then builds the
    /// offer catalogue and draws the instant-offer coin flip.
    /// </summary>
    private void Awake()
    {
        if (_instantiated)
        {
            Destroy(gameObject);
            return;
        }

        _instantiated = true;
        Instance = this;

        if (storeController == null)
        {
            // Invoke calls by method name, so this string must stay in step with InitPurchasing.
            // Store setup is skipped when a static controller already exists.
            Invoke("InitPurchasing", 1);
        }

        // Probabilities must be weighted 1/11
        discountTable.Add(0);
        discountTable.Add(1);

        discountTable.Add(0);
        discountTable.Add(1);
        discountTable.Add(2);

        discountTable.Add(0);
        discountTable.Add(1);

        discountTable.Add(0);
        discountTable.Add(1);
        discountTable.Add(2);
        discountTable.Add(3);

        // Must run before EvaluateOffers, which resolves saved offer ids against the list this
        // fills.
        AddOffers();

        // Random.Range(0f, 1f) is inclusive on floats; a draw of 0.5 or less marks the instant
        // offer as already seen for this run.
        if (UnityEngine.Random.Range(0f, 1f) <= 0.5f)
            alreadySeenInstantOffer = true;
    }

    /// <summary>
    /// Builds the fixed bundle catalogue: six families of four offers each, ids x01 to x04 per
    /// family. Every Offer carries a product id that must match the suffix of a product registered
    /// in InitPurchasing. Its content dictionary uses the keys GetOffer understands: coin, cash,
    /// energy and fuel.
    /// </summary>
    private void AddOffers()
    {
        // Sparrow - coins
        offers.Add(new Offer("101", "sparrow_22", "Sparrow Pack (S)", 22, 0, 0, new Dictionary<string, int>() { { "coin", 4000 }, { "energy", 10 } }));
        offers.Add(new Offer("102", "sparrow_36", "Sparrow Pack (M)", 36, 0, 1, new Dictionary<string, int>() { { "coin", 5000 }, { "energy", 20 } }));
        offers.Add(new Offer("103", "sparrow_54", "Sparrow Pack (L)", 54, 0, 2, new Dictionary<string, int>() { { "coin", 8000 }, { "energy", 25 } }));
        offers.Add(new Offer("104", "sparrow_77", "Sparrow Pack (XL)", 77, 0, 3, new Dictionary<string, int>() { { "coin", 20000 }, { "energy", 50 } }));

        // Owl - cash
        offers.Add(new Offer("201", "owl_23", "Owl Pack (S)", 23, 1, 0, new Dictionary<string, int>() { { "cash", 100 }, { "energy", 15 } }));
        offers.Add(new Offer("202", "owl_36", "Owl Pack (M)", 36, 1, 1, new Dictionary<string, int>() { { "cash", 80 }, { "energy", 80 } }));
        offers.Add(new Offer("203", "owl_53", "Owl Pack (L)", 53, 1, 2, new Dictionary<string, int>() { { "cash", 100 }, { "energy", 120 } }));
        offers.Add(new Offer("204", "owl_74", "Owl Pack (XL)", 74, 1, 3, new Dictionary<string, int>() { { "cash", 300 }, { "energy", 150 } }));

        // Hawk - mixed
        offers.Add(new Offer("301", "hawk_23", "Hawk Pack (S)", 23, 2, 0, new Dictionary<string, int>() { { "coin", 18000 }, { "cash", 150 }, { "energy", 20 } }));
        offers.Add(new Offer("302", "hawk_37", "Hawk Pack (M)", 37, 2, 1, new Dictionary<string, int>() { { "coin", 20000 }, { "cash", 150 }, { "energy", 100 } }));
        offers.Add(new Offer("303", "hawk_53", "Hawk Pack (L)", 53, 2, 2, new Dictionary<string, int>() { { "coin", 20000 }, { "cash", 200 }, { "energy", 200 } }));
        offers.Add(new Offer("304", "hawk_75", "Hawk Pack (XL)", 75, 2, 3, new Dictionary<string, int>() { { "coin", 50000 }, { "cash", 540 }, { "energy", 250 } }));

        // Wolf - mixed
        offers.Add(new Offer("401", "wolf_23", "Wolf Pack (S)", 23, 3, 0, new Dictionary<string, int>() { { "coin", 70000 }, { "cash", 100 }, { "energy", 50 } }));
        offers.Add(new Offer("402", "wolf_33", "Wolf Pack (M)", 33, 3, 1, new Dictionary<string, int>() { { "coin", 34000 }, { "cash", 300 }, { "energy", 250 } }));
        offers.Add(new Offer("403", "wolf_55", "Wolf Pack (L)", 55, 3, 2, new Dictionary<string, int>() { { "coin", 72000 }, { "cash", 500 }, { "energy", 250 } }));
        offers.Add(new Offer("404", "wolf_72", "Wolf Pack (XL)", 72, 3, 3, new Dictionary<string, int>() { { "coin", 200000 }, { "cash", 350 }, { "energy", 200 } }));

        // Bull - mixed
        offers.Add(new Offer("501", "bull_22", "Bull Pack (S)", 22, 4, 0, new Dictionary<string, int>() { { "coin", 120000 }, { "cash", 500 }, { "energy", 100 } }));
        offers.Add(new Offer("502", "bull_34", "Bull Pack (M)", 34, 4, 1, new Dictionary<string, int>() { { "coin", 150000 }, { "cash", 500 }, { "energy", 150 } }));
        offers.Add(new Offer("503", "bull_54", "Bull Pack (L)", 54, 4, 2, new Dictionary<string, int>() { { "coin", 240000 }, { "cash", 460 }, { "energy", 350 } }));
        offers.Add(new Offer("504", "bull_72", "Bull Pack (XL)", 72, 4, 3, new Dictionary<string, int>() { { "coin", 400000 }, { "cash", 1500 }, { "energy", 350 } }));

        // Tiger - mixed
        offers.Add(new Offer("601", "tiger_22", "Tiger Pack (S)", 22, 5, 0, new Dictionary<string, int>() { { "coin", 150000 }, { "cash", 2000 }, { "energy", 300 } }));
        offers.Add(new Offer("602", "tiger_36", "Tiger Pack (M)", 36, 5, 1, new Dictionary<string, int>() { { "coin", 200000 }, { "cash", 2500 }, { "energy", 300 } }));
        offers.Add(new Offer("603", "tiger_52", "Tiger Pack (L)", 52, 5, 2, new Dictionary<string, int>() { { "coin", 200000 }, { "cash", 5000 }, { "energy", 400 } }));
        offers.Add(new Offer("604", "tiger_73", "Tiger Pack (XL)", 73, 5, 3, new Dictionary<string, int>() { { "coin", 500000 }, { "cash", 10000 }, { "energy", 500 } }));
    }

    /// <summary>
    /// Restores or rotates the offer window, called with offers already built. Saved ids with an
    /// end date not yet passed are reloaded as pages. Saved ids whose end date has passed go to
    /// DisableOffer, which schedules the next window two or three days out. With no saved ids, a
    /// new set is enabled once shop_offerNextDate has passed; otherwise the main-menu bubble is
    /// removed.
    /// </summary>
    public void EvaluateOffers()
    {
        // Default off
        GameManager.Instance.guiElements.shopView.offerButton.SetActive(false);

        // Developer reset
        if (!GameManager.Instance.productionBuild)
        {
            ObscuredPrefs.SetString("shop_offersId", string.Empty);
            ObscuredPrefs.SetInt("shop_offerNextDate", 0);
            ObscuredPrefs.SetInt("shop_offerDiscountProgress", UnityEngine.Random.Range(0, discountTable.Count));
        }

        if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("shop_offersId")))
        {
            // Already enabled offers
            if (TimeManager.Instance.GetTimestamp() > ObscuredPrefs.GetInt("shop_offerEndDate"))
            {
                DisableOffer(2, 3);
            }
            else
            {
                // Saved ids are comma-joined offerIds, for example "101,303,502". Each is matched
                // against the catalogue and re-added as a page. An id with no match adds no page
                // but still counts in the logged total.
                string[] splitted = ObscuredPrefs.GetString("shop_offersId").Split(',');

                foreach (string s in splitted)
                {
                    foreach (Offer o in offers)
                    {
                        if (o.offerId == (ObscuredString)s)
                        {
                            AddBundlePage(o);
                            break;
                        }
                    }
                }

                GameManager.Instance.Log(splitted.Length + " offers have been loaded back.");

                // Set trigger
                GameManager.Instance.guiElements.shopView.offerButton.SetActive(true);
            }

            return;
        }

        // Seconds until the next window. For example, a next date 1000 seconds ahead gives 1000,
        // so only the bubble removal and the log below run.
        int secondsLeft = ObscuredPrefs.GetInt("shop_offerNextDate") - TimeManager.Instance.GetTimestamp();

        // Enable new offers
        if (secondsLeft <= 0)
        {
            // The persisted progress indexes discountTable, so successive windows walk the table
            // in order instead of drawing a new level each time.
            EnableOffer((int)discountTable[ObscuredPrefs.GetInt("shop_offerDiscountProgress")]);
            return;
        }

        // With no window active, the main-menu offer bubble is destroyed for this session.
        Destroy(GameManager.Instance.guiElements.scrollerMainMenu.offerBubble);
        GameManager.Instance.Log("No offers active in this moment; next offer in " + GameManager.Instance.ConvertSecondsToRemainingTime(secondsLeft, false) + ".");
    }

    /// <summary>
    /// Opens a new window with offers of one discount level. It keeps catalogue offers whose
    /// discountValue matches and trims them to a random count. The window ends at 23:59:59 today.
    /// Each offer gets a page and its id is appended to shop_offersId, then the discount index
    /// advances. EvaluateOffers only calls this when shop_offersId is empty, so the saved list
    /// starts fresh.
    /// </summary>
    public void EnableOffer(int discountValue)
    {
        // Set trigger
        GameManager.Instance.guiElements.shopView.offerButton.SetActive(true);

        // Get number of bundles
        int max = UnityEngine.Random.Range(3, 6);

        // Create temporary lists of offers
        ArrayList newOffers = new ArrayList();

        // Filter by discount
        foreach (Offer o in offers)
        {
            // Compared as int because the Offer fields are read through casts; each family has
            // offers at several discount levels, so a match typically yields one offer per family.
            if ((int)o.discountValue == discountValue)
                newOffers.Add(o);
        }

        // Adjust specific offers
        while (newOffers.Count > max)
        {
            int index = UnityEngine.Random.Range(0, newOffers.Count - 1);
            Offer o = (Offer)newOffers[index];
            if ((int)o.priceTier != 1)
                newOffers.RemoveAt(index);
        }

        // Sets bundles own limit date

        DateTime now = TimeManager.Instance.GetDateTime();
        int nowTimestamp = TimeManager.Instance.GetTimestamp();
        // End of the current local day. At 20:00:00, for example, the difference is 14399 seconds,
        // added to the current timestamp to give shop_offerEndDate.
        DateTime nowMidnight = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);

        ObscuredPrefs.SetInt("shop_offerEndDate", nowTimestamp + (int)(nowMidnight - now).TotalSeconds);

        // Add to scroller and store IDs
        foreach (Offer o in newOffers)
        {
            AddBundlePage(o);

            // The first id starts the list and later ids are appended after a comma, which is the
            // format EvaluateOffers splits on.
            if (string.IsNullOrEmpty(ObscuredPrefs.GetString("shop_offersId")))
            {
                ObscuredPrefs.SetString("shop_offersId", o.offerId);
            }
            else
            {
                ObscuredPrefs.SetString("shop_offersId", ObscuredPrefs.GetString("shop_offersId") + "," + o.offerId);
            }
        }

        // Advance discount progress array
        ObscuredPrefs.SetInt("shop_offerDiscountProgress", (int)Mathf.Repeat(ObscuredPrefs.GetInt("shop_offerDiscountProgress") + 1, discountTable.Count - 1));

        GameManager.Instance.Log(newOffers.Count + " new offers have been enabled.");
    }

    /// <summary>
    /// Ends the current window. It clears the shown list and its pages, hides the shop button and
    /// main-menu bubble, and empties shop_offersId. It then schedules the next window a whole
    /// number of days ahead. Random.Range on ints excludes the upper bound, hence maxDays + 1: with
    /// (2, 3) the next date lands 172800 or 259200 seconds after now.
    /// </summary>
    public void DisableOffer(int minDays, int maxDays)
    {
        // Clear in-memory list
        currentOffers.Clear();

        // Clear GUI
        foreach (Transform t in bundleScroller)
        {
            // Unity defers Destroy to the end of the frame, so destroying children while iterating
            // the Transform does not disturb this loop.
            Destroy(t.gameObject);
        }

        // Set trigger
        GameManager.Instance.guiElements.shopView.offerButton.SetActive(false);
        Destroy(GameManager.Instance.guiElements.scrollerMainMenu.offerBubble);

        // Update parameters
        ObscuredPrefs.SetString("shop_offersId", string.Empty);
        ObscuredPrefs.SetInt("shop_offerNextDate", TimeManager.Instance.GetTimestamp() + (86400 * UnityEngine.Random.Range(minDays, maxDays + 1)));

        GameManager.Instance.Log("Shop offers disabled.");
    }

    /// <summary>
    /// Shows the instant-offer popup when the player qualifies, or whenever force is true.
    /// Qualifying means trk_103_stars above zero, at least three races today, and no instant offer
    /// seen yet. It never shows while currentOffers is empty, even when forced. Showings alternate
    /// through settings_showOffer: 1 shows the offer page and stores 0; any other value shows the
    /// remove-ads page and stores 1.
    /// </summary>
    public void TriggerInstantOffer(ObscuredBool force)
    {
        // Must have at least one offer
        if (currentOffers.Count == 0)
            return;

        if ((ObscuredPrefs.GetInt("trk_103_stars") > 0 && (int)GameManager.Instance.guiElements.singleRaceView.racesToday >= 3 && !alreadySeenInstantOffer) || force)
        {
            if (ObscuredPrefs.GetInt("settings_showOffer") == 1)
            {
                GameManager.Instance.guiElements.infoView.AddPageInstantOffer();
                GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, null);
                ObscuredPrefs.SetInt("settings_showOffer", 0);
            }
            else
            {
                GameManager.Instance.guiElements.infoView.AddPageRemoveAds();
                GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, null);
                ObscuredPrefs.SetInt("settings_showOffer", 1);
            }
            alreadySeenInstantOffer = true;
        }
    }

    /// <summary>
    /// Adds one offer page under bundleScroller and a matching dot. The Offer is assigned before
    /// Init so the page can read it, and is then recorded in currentOffers. The page prefab must
    /// carry a GUIBundlePage component.
    /// </summary>
    private void AddBundlePage(Offer offer)
    {
        // Add page to scroller
        GameObject page = Instantiate(bundlePage);
        page.transform.SetParent(bundleScroller);
        // SetParent keeps the world transform by default, so the local scale is reset to one after
        // reparenting.
        page.transform.localScale = Vector3.one;

        // Add dot
        GameObject dot = Instantiate(bundleDot);
        dot.transform.SetParent(GameManager.Instance.guiElements.shopView.dotContainer);
        dot.transform.localScale = Vector3.one;

        // Initialize offer
        GUIBundlePage g = page.GetComponent<GUIBundlePage>();
        g.offer = offer;
        g.Init();

        currentOffers.Add(offer);
    }

    /// <summary>
    /// Registers every product id with its type and starts Unity IAP, which answers later through
    /// OnInitialized or OnInitializeFailed. Consumables can be bought again once confirmed.
    /// Non-consumables are owned once and are what an Apple restore returns: remove_ads, three fuel
    /// products and the cars.
    /// </summary>
    private void InitPurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            GameManager.Instance.LogShop("In-app purchase system already initialized.");
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        GameManager.Instance.LogShop("Initializing in-app purchase system...");
        // StandardPurchasingModule picks the store for the current platform; the builder is kept
        // in a static field with the other store state.
        builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier,
        // associating the general identifier with its store-specific identifiers.
        builder.AddProduct(productNoAds, ProductType.NonConsumable);
        builder.AddProduct(productCoin1, ProductType.Consumable);
        builder.AddProduct(productCoin2, ProductType.Consumable);
        builder.AddProduct(productCoin3, ProductType.Consumable);
        builder.AddProduct(productCoin4, ProductType.Consumable);
        builder.AddProduct(productCoin5, ProductType.Consumable);
        builder.AddProduct(productCoin6, ProductType.Consumable);
        builder.AddProduct(productBuck1, ProductType.Consumable);
        builder.AddProduct(productBuck2, ProductType.Consumable);
        builder.AddProduct(productBuck3, ProductType.Consumable);
        builder.AddProduct(productBuck4, ProductType.Consumable);
        builder.AddProduct(productBuck5, ProductType.Consumable);
        builder.AddProduct(productBuck6, ProductType.Consumable);

        builder.AddProduct(productFuel1, ProductType.Consumable);
        builder.AddProduct(productFuel2, ProductType.NonConsumable);
        builder.AddProduct(productFuel3, ProductType.NonConsumable);
        builder.AddProduct(productFuel4, ProductType.NonConsumable);

        builder.AddProduct(productOfferSparrowS, ProductType.Consumable);
        builder.AddProduct(productOfferSparrowM, ProductType.Consumable);
        builder.AddProduct(productOfferSparrowL, ProductType.Consumable);
        builder.AddProduct(productOfferSparrowXL, ProductType.Consumable);

        builder.AddProduct(productOfferOwlS, ProductType.Consumable);
        builder.AddProduct(productOfferOwlM, ProductType.Consumable);
        builder.AddProduct(productOfferOwlL, ProductType.Consumable);
        builder.AddProduct(productOfferOwlXL, ProductType.Consumable);

        builder.AddProduct(productOfferHawkS, ProductType.Consumable);
        builder.AddProduct(productOfferHawkM, ProductType.Consumable);
        builder.AddProduct(productOfferHawkL, ProductType.Consumable);
        builder.AddProduct(productOfferHawkXL, ProductType.Consumable);

        builder.AddProduct(productOfferWolfS, ProductType.Consumable);
        builder.AddProduct(productOfferWolfM, ProductType.Consumable);
        builder.AddProduct(productOfferWolfL, ProductType.Consumable);
        builder.AddProduct(productOfferWolfXL, ProductType.Consumable);

        builder.AddProduct(productOfferBullS, ProductType.Consumable);
        builder.AddProduct(productOfferBullM, ProductType.Consumable);
        builder.AddProduct(productOfferBullL, ProductType.Consumable);
        builder.AddProduct(productOfferBullXL, ProductType.Consumable);

        builder.AddProduct(productOfferTigerS, ProductType.Consumable);
        builder.AddProduct(productOfferTigerM, ProductType.Consumable);
        builder.AddProduct(productOfferTigerL, ProductType.Consumable);
        builder.AddProduct(productOfferTigerXL, ProductType.Consumable);

        builder.AddProduct(carFunkman, ProductType.NonConsumable);
        builder.AddProduct(carCavalier, ProductType.NonConsumable);
        builder.AddProduct(carHemingway, ProductType.NonConsumable);
        builder.AddProduct(carDetroit, ProductType.NonConsumable);
        builder.AddProduct(carAdmiral, ProductType.NonConsumable);
        builder.AddProduct(carTriton, ProductType.NonConsumable);
        builder.AddProduct(carCrossland, ProductType.NonConsumable);
        builder.AddProduct(carTuner, ProductType.NonConsumable);
        builder.AddProduct(carEvolve, ProductType.NonConsumable);
        builder.AddProduct(carFiresprite, ProductType.NonConsumable);
        builder.AddProduct(carVenom, ProductType.NonConsumable);
        builder.AddProduct(carForza, ProductType.NonConsumable);
        builder.AddProduct(carMoebius, ProductType.NonConsumable);
        builder.AddProduct(carZenit, ProductType.NonConsumable);
        builder.AddProduct(carFormula, ProductType.NonConsumable);

        // Initialization is asynchronous. Until OnInitialized runs, storeController stays null and
        // StartPurchase and RetrievePrices take their not-initialized branches.
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return storeController != null && extensionProvider != null;
    }

    /// <summary>
    /// Expects the full store id including the shared prefix, unlike StartPurchase, and returns the
    /// store's localized price text. A miss returns "0". It reads storeController without a check,
    /// so it belongs after OnInitialized.
    /// </summary>
    public string GetPriceForProduct(string id)
    {
        // Look for specific product among all industry ones
        foreach (Product p in storeController.products.all)
        {
            // Found product
            if (p.definition.id == id)
                return p.metadata.localizedPriceString;
        }

        // Not found, return placeholder
        return "0";
    }

    /// <summary>
    /// Takes the short id and prepends the shared prefix, so "coin_3" selects the coin_3 product
    /// registered in InitPurchasing. On success it shows the please-wait popup and schedules
    /// PopupTimeout for 15 seconds; ProcessPurchase and OnPurchaseFailed cancel that timer. Each
    /// failure path inserts a short reason into the localized pr_shop_error_1p text.
    /// </summary>
    public void StartPurchase(string id)
    {
        try
        {
            // If the stores throw an unexpected exception, use try..catch to protect my logic here.
            if (IsInitialized())
            {
                // Lookup the product
                Product product = storeController.products.WithID("it.mitenor.pocketrush." + id);

                // If the look up found a product for this device's store and that product is ready to be sold ... 
                if (product != null && product.availableToPurchase)
                {
                    GameManager.Instance.LogShop("Attempting to purchase product id '" + id + "'...");
                    // InitiatePurchase returns at once; the outcome arrives later through
                    // ProcessPurchase or OnPurchaseFailed.
                    storeController.InitiatePurchase(product);
                    GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);

                    // Cancel popup if no process callback in 15 seconds
                    Invoke("PopupTimeout", 15);
                }
                // Otherwise ...
                else
                {
                    GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_shop_error_1p"), "product '" + id + "' not available"), true);
                    GameManager.Instance.LogShop("Product id '" + id + "' not available, or not ready for purchase.");
                }
            }
            // Otherwise ...
            else
            {
                GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_shop_error_1p"), "shop not yet initialized"), true);
                GameManager.Instance.LogShop("Cannot purchase product id '" + id + "', in-app purchase system is not yet initialized.");
            }
        }
        catch (Exception e)
        {
            // Unexpected exception
            GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_shop_error_1p"), "server error"), true);
            GameManager.Instance.LogShop("Error when purchasing product id '" + id + "'. Log: " + e.ToString() + "");
        }
    }

    /// <summary>
    /// Only iPhone and macOS players restore; other platforms just log. The callback only says
    /// whether restoring started. On true it shows a progress popup, sets isRestoring and gives
    /// RestoreTimeout 10 seconds. Restored items then arrive one by one through ProcessPurchase and
    /// go through the same receipt validation as new purchases.
    /// </summary>
    public void RestorePurchases()
    {
        // If we haven't initialized the IAP system...
        if (!IsInitialized())
        {
            GameManager.Instance.LogShop("Cannot restore purchases now, in-app purchase system is not yet initialized.");
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            try
            {
                GameManager.Instance.LogShop("Restoring purchases...");

                // Fetch the Apple store-specific subsystem.
                var extensions = extensionProvider.GetExtension<IAppleExtensions>();

                // Begin the asynchronous process of restoring purchases.
                extensions.RestoreTransactions((result) =>
                {
                    // Runs when the Apple subsystem answers, which can be after this method has
                    // returned.
                    if (result)
                    {
                        GameManager.Instance.LogShop("Restore purchase started. Further messages will be logged in case there are restored products.");
                        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_settings_restore_progress"), false);

                        // Start timeout
                        Invoke("RestoreTimeout", 10);
                        isRestoring = true;
                    }
                    else
                    {
                        GameManager.Instance.LogShop("Could not start purchase restoring process.");
                        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_settings_restore_failed"), true);
                        CancelInvoke("RestoreTimeout");
                        isRestoring = false;
                    }
                });
            }
            // Unexpected exception
            catch
            {
                GameManager.Instance.LogShop("Error in restoring purchases.");
                GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_settings_restore_failed"), true);
            }
        }
        // Otherwise ...
        else
        {
            GameManager.Instance.LogShop("Restore purchase is not supported on this platform.");
        }
    }

    // Called when Unity IAP is ready to make purchases
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing.
        GameManager.Instance.LogShop("Successfully initialized in-app purchase system.");

        // Overall Purchasing system, configured with products for this application
        storeController = controller;

        // Store-specific Purchasing subsystems
        extensionProvider = extensions;

        // Read local prices
        RetrievePrices();
    }

    // Called when Unity IAP encounters an unrecoverable initialization error.
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // No retry is scheduled. Awake invokes InitPurchasing once per process, so after this
        // storeController stays null and every purchase attempt gets the not-initialized error.
        GameManager.Instance.LogShop("Initialization of in-app purchase system has failed and will not retry due to lagginess of the process. Error: " + error.ToString() + "");
    }

    // Called when a purchase completes
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // The store delivered a purchase or a restored item, so the 15-second wait timer from
        // StartPurchase is dropped. The popup switches to restore-progress or processing text
        // depending on isRestoring.
        CancelInvoke("PopupTimeout");

        if (isRestoring)
        {
            GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_settings_restore_progress"), false);
        }
        else
        {
            GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_shop_processing"), false);
        }

        // A product has been purchased by this user.
        GameManager.Instance.LogShop("Purchase confirmed for product '" + args.purchasedProduct.definition.id + "'. Now checking if receipt is valid... [Click to view receipt]\n\n" + args.purchasedProduct.receipt);

        // The receipt is decoded as JSON, and its Payload is URL-unescaped and decoded again. Its
        // json and signature fields go to ValidateAndroidReceipt, so this path expects the nested
        // receipt shape with both fields.
        Hashtable data = (Hashtable)JSON.JsonDecode(args.purchasedProduct.receipt);
        string payload = WWW.UnEscapeURL((string)data["Payload"]);
        Hashtable payloadData = (Hashtable)JSON.JsonDecode(payload);

        StartCoroutine(ValidateAndroidReceipt((string)payloadData["json"], (string)payloadData["signature"], args.purchasedProduct));

        // Pending keeps the transaction open until a handler calls ConfirmPendingPurchase. Unity
        // IAP delivers unconfirmed transactions to ProcessPurchase again after a later
        // initialization, so a purchase left open by OnReceiptWillResume comes back.
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// Posts the receipt, product id, transaction id and a timestamp to the iOS validator. The
    /// purchase is accepted only if the reply's status is "0" and its hmac matches an HMAC-SHA1
    /// computed here over transactionID|timestamp. Timeouts, HTTP errors and unreadable JSON go to
    /// OnReceiptWillResume, which leaves the purchase pending. Missing, empty or mismatched fields
    /// go to OnReceiptInvalid, which confirms it with no reward.
    /// </summary>
    private IEnumerator ValidateiOSReceipt(ObscuredString receipt, ObscuredString transactionID, Product product)
    {
        GameManager.Instance.LogShop("Attempting to send iOS validation request to symeFen server. [Click to read data]\n\nReceipt: " + receipt + "\nTransaction ID: " + transactionID + "\nProduct ID: " + product.definition.id);

        // The same timestamp string is sent as t and used in the check string, so the expected
        // hmac is tied to this one request.
        string timestamp = TimeManager.Instance.GetTimestamp().ToString();

        // Create hashtable
        Hashtable data = new Hashtable();
        data.Add("receipt-data", (string)receipt);
        data.Add("debug", false);
        data.Add("n", "PCKRSH");
        data.Add("t", timestamp);
        data.Add("product_id", product.definition.id);
        data.Add("transaction_id", (string)transactionID);

        // Encode into JSON
        string json = JSON.JsonEncode(data);
        // A WWW built with a body sends a POST carrying the UTF-8 JSON.
        WWW request = new WWW("http://cloud3.example/product/IAP/validator.php", Encoding.UTF8.GetBytes(json));

        // Timeout coroutine
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request, 30));

        // Start request
        yield return request;

        // Check for request timeout
        try
        {
            // The value is discarded; the read exists only to see whether touching the request
            // throws.
            string fkick = request.error;
        }
        catch
        {
            GameManager.Instance.LogShop("Will resume receipt: validation request timeout.");
            OnReceiptWillResume();
            yield break;
        }

        if (string.IsNullOrEmpty(request.error))
        {
            // No error
            GameManager.Instance.LogShop("Successfully sent validation request. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text + "");

            // The check string is the HMAC of, for example, "abc|12345" for transaction abc at
            // timestamp 12345. An empty result is treated as an invalid receipt.
            ObscuredString checkString = GameManager.Instance.GenerateHMACSHA1(transactionID + "|" + timestamp, "IOS_VALIDATION_KEY_PLACEHOLDER", true);
            GameManager.Instance.LogShop("Check string is: " + checkString);

            // HMAC validation
            if (string.IsNullOrEmpty(checkString.ToString()))
            {
                // Error in check string, actively invalid receipt
                GameManager.Instance.LogShop("Invalid receipt: check string is null or empty.");
                OnReceiptInvalid(product);
                yield break;
            }

            // Read data
            Hashtable result = new Hashtable();
            try
            {
                result = (Hashtable)JSON.JsonDecode(request.text);
            }
            catch
            {
                GameManager.Instance.LogShop("Will resume receipt: could not read JSON response of verification server.");
                OnReceiptWillResume();
                yield break;
            }

            ObscuredString hmac = string.Empty;

            // Read HMAC field
            try
            {
                // A cast failure on the hmac field counts as an invalid receipt, not as a network
                // problem, so the purchase is confirmed.
                hmac = (string)result["hmac"];
            }
            catch
            {
                GameManager.Instance.LogShop("Invalid receipt: could not read 'hmac' field from JSON response of verification server.");
                OnReceiptInvalid(product);
                yield break;
            }

            string status = string.Empty;

            // Read status field
            try
            {
                status = result["status"].ToString();
            }
            catch
            {
                GameManager.Instance.LogShop("Invalid receipt: could not read 'status' field from JSON response of verification server.");
                OnReceiptInvalid(product);
                yield break;
            }

            // Validate
            if (string.IsNullOrEmpty(hmac.ToString()))
            {
                GameManager.Instance.LogShop("Invalid receipt: field 'hmac' is null or empty.");
                OnReceiptInvalid(product);
                yield break;
            }

            // Status is compared as text, so a numeric 0 in the reply passes once ToString turns
            // it into "0".
            if (status != "0")
            {
                GameManager.Instance.LogShop("Invalid receipt: field 'status' is not 0 (value: " + status + ").");
                OnReceiptInvalid(product);
                yield break;
            }

            // Checked last, after status, so a reply with a bad status is reported as a status
            // failure even if its hmac also differs.
            if (hmac.ToString() != checkString.ToString())
            {
                GameManager.Instance.LogShop("Invalid receipt: field 'hmac' is different from check string.");
                OnReceiptInvalid(product);
                yield break;
            }

            // Validated
            OnReceiptValidated(product);
            yield break;
        }
        else
        {
            // Error
            GameManager.Instance.LogShop("Will resume receipt: " + request.error);
            OnReceiptWillResume();
            yield break;
        }
    }

    /// <summary>
    /// Android counterpart of the iOS validator. It posts the purchase json and signature with a
    /// timestamp. Acceptance needs a JSON status of "OK" and an HMAC response header that equals an
    /// HMAC-SHA1 computed here over the raw response body. Failures split the same way: transport
    /// and parsing problems leave the purchase pending; missing or mismatched fields confirm it
    /// without a reward.
    /// </summary>
    private IEnumerator ValidateAndroidReceipt(ObscuredString googleJson, ObscuredString signature, Product product)
    {
        GameManager.Instance.LogShop("Attempting to send Android validation request to symeFen server. [Click to read data]\n\nGoogle JSON: " + googleJson + "\nSignature: " + signature + "\nProduct ID: " + product.definition.id);

        string timestamp = TimeManager.Instance.GetTimestamp().ToString();

        // Create hashtable
        Hashtable data = new Hashtable();
        data.Add("receipt", (string)googleJson);
        // URL unescaping in ProcessPurchase turns '+' into spaces, and base64 signatures use '+',
        // so spaces are turned back before sending.
        data.Add("signature", signature.ToString().Replace(" ", "+"));
        data.Add("c", "PCKRSH");
        data.Add("t", timestamp);

        // Encode into JSON
        string json = JSON.JsonEncode(data);
        WWW request = new WWW("http://cloud3.example/product/IAP/validator_google.php", Encoding.UTF8.GetBytes(json));

        // Timeout coroutine
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request, 30));

        // Start request
        yield return request;

        // Check for request timeout
        try
        {
            string fkick = request.error;
        }
        catch
        {
            GameManager.Instance.LogShop("Will resume receipt: validation request timeout.");
            OnReceiptWillResume();
            yield break;
        }
        
        if (string.IsNullOrEmpty(request.error))
        {
            // No error
            GameManager.Instance.LogShop("Successfully sent validation request. [Click to view JSONs]\n\nSENT JSON:\n" + json + "\n\nRECEIVED JSON:\n" + request.text + "");

            // Hashing request.text ties the expected value to the exact reply body; any change to
            // the body changes what the HMAC header must equal.
            ObscuredString checkString = GameManager.Instance.GenerateHMACSHA1(request.text, "ANDROID_VALIDATION_KEY_PLACEHOLDER", false);
            GameManager.Instance.LogShop("Check string is: " + checkString);

            // HMAC validation
            if (string.IsNullOrEmpty(checkString.ToString()))
            {
                // Error in check string, actively invalid receipt
                GameManager.Instance.LogShop("Invalid receipt: check string is null or empty.");
                OnReceiptInvalid(product);
                yield break;
            }

            // Read headers
            Dictionary<string, string> headers = new Dictionary<string, string>();
            try
            {
                headers = request.responseHeaders;
            }
            catch
            {
                GameManager.Instance.LogShop("Will resume receipt: could not read response headers of verification server.");
                OnReceiptWillResume();
                yield break;
            }

            ObscuredString hmac = string.Empty;

            // Read HMAC field
            try
            {
                // A missing HMAC header makes the dictionary indexer throw KeyNotFoundException,
                // which is handled as an invalid receipt.
                hmac = headers["HMAC"];
            }
            catch
            {
                GameManager.Instance.LogShop("Invalid receipt: could not read 'HMAC' field from header response of verification server.");
                OnReceiptInvalid(product);
                yield break;
            }

            // Read data
            Hashtable result = new Hashtable();
            try
            {
                result = (Hashtable)JSON.JsonDecode(request.text);
            }
            catch
            {
                GameManager.Instance.LogShop("Will resume receipt: could not read JSON response of verification server.");
                OnReceiptWillResume();
                yield break;
            }

            string status = string.Empty;

            // Read status field
            try
            {
                status = result["status"].ToString();
            }
            catch
            {
                GameManager.Instance.LogShop("Invalid receipt: could not read 'status' field from JSON response of verification server.");
                OnReceiptInvalid(product);
                yield break;
            }

            // Validate
            if (string.IsNullOrEmpty(hmac.ToString()))
            {
                GameManager.Instance.LogShop("Invalid receipt: field 'hmac' is null or empty.");
                OnReceiptInvalid(product);
                yield break;
            }
            
            GameManager.Instance.LogShop("HMAC field: " + hmac);

            // Unlike the iOS path, success here is the text "OK"; any other status, including "0",
            // is rejected.
            if (status != "OK")
            {
                GameManager.Instance.LogShop("Invalid receipt: field 'status' is not OK (value: " + status + ").");
                OnReceiptInvalid(product);
                yield break;
            }

            if (hmac.ToString() != checkString.ToString())
            {
                GameManager.Instance.LogShop("Invalid receipt: field 'hmac' is different from check string.");
                OnReceiptInvalid(product);
                yield break;
            }

            // Validated
            OnReceiptValidated(product);
            yield break;
        }
        else
        {
            // Error
            GameManager.Instance.LogShop("Will resume receipt: " + request.error);
            OnReceiptWillResume();
            yield break;
        }
    }

    /// <summary>
    /// Confirms the pending purchase without granting anything, so the store stops redelivering it.
    /// During a restore it only closes the popup and leaves restore mode; otherwise it shows
    /// pr_shop_invalid.
    /// </summary>
    private void OnReceiptInvalid(Product product)
    {
        if (isRestoring)
        {
            GameManager.Instance.guiElements.customPopup.FadeOut();
            CancelInvoke("RestoreTimeout");
            isRestoring = false;
        }
        else
        {
            GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_shop_invalid"), true);
        }

        storeController.ConfirmPendingPurchase(product);
    }

    /// <summary>
    /// Does not confirm, so the transaction stays pending and can return through ProcessPurchase
    /// later. Only the popup and the restore state change.
    /// </summary>
    private void OnReceiptWillResume()
    {
        if (isRestoring)
        {
            GameManager.Instance.guiElements.customPopup.FadeOut();
            CancelInvoke("RestoreTimeout");
            isRestoring = false;
        }
        else
        {
            GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_shop_willresume"), true);
        }
    }

    /// <summary>
    /// Confirms the transaction before granting. During a restore it shows success, stops the
    /// restore timer and grants without sound. For a purchase it logs analytics in production
    /// builds and appends to log_iAPList. It then locks input and the shop canvas until a Get
    /// method, or OfferSequence, calls DisableBlocker.
    /// </summary>
    private void OnReceiptValidated(Product product)
    {
        GameManager.Instance.LogShop("Successfully validated product " + product.definition.id + ".");
        storeController.ConfirmPendingPurchase(product);

        if (isRestoring)
        {
            GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_settings_restore_success"), true);
            CancelInvoke("RestoreTimeout");
            isRestoring = false;
            StartCoroutine(AssignItem(product.definition.id, false));
        }
        else
        {
            // Analytics and purchase log
            if (GameManager.Instance.productionBuild)
            {
                FacebookManager.Instance.LogPurchase(product.definition.id, (float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode);
                GoogleAnalyticsV4.instance.LogEvent("IAP verificato", product.definition.id, GameManager.Instance.GetPlayerLevel().ToString(), 0L);

                // log_iAPList is a semicolon-joined list of short ids, for example
                // "coin_1;remove_ads".
                string iapList = ObscuredPrefs.GetString("log_iAPList");
                string shortId = product.definition.id.Replace("it.mitenor.pocketrush.", string.Empty);

                if (iapList.Length == 0)
                {
                    ObscuredPrefs.SetString("log_iAPList", shortId);
                }
                else
                {
                    ObscuredPrefs.SetString("log_iAPList", ObscuredPrefs.GetString("log_iAPList") + ";" + shortId);
                }
            }

            // Invoke on the popup component calls its FadeOut by name half a second later.
            GameManager.Instance.guiElements.customPopup.Invoke("FadeOut", 0.5f);

            // Prevent purchasing another item while ours is ongoing, and prevent exit button exit since we have not completed
            GameManager.Instance.guiElements.inputBlocker.SetActive(true);
            GameManager.Instance.guiElements.shopView.canvas.interactable = false;
            StartCoroutine(AssignItem(product.definition.id, true));
        }
    }
    
    /// <summary>
    /// With doSound it waits 0.3 s of real time, plays the cash-register event and waits 0.3 s
    /// more; real-time waits keep running when timeScale is 0. It then maps the full product id to
    /// a reward, and ids not listed grant nothing. Every bundle id calls GetOffer, which grants
    /// boughtOffer rather than anything read from the id.
    /// </summary>
    private IEnumerator AssignItem(string id, bool doSound)
    {
        // Play sound
        if (doSound)
        {
            yield return new WaitForSecondsRealtime(0.3f);
            AkSoundEngine.PostEvent("cash_register_play", GameManager.Instance.gameObject);
            yield return new WaitForSecondsRealtime(0.3f);
        }

        switch (id)
        {
            case "it.mitenor.pocketrush.remove_ads": GetNoAds(); break;

            case "it.mitenor.pocketrush.coin_1": GetCoin(12000); break;
            case "it.mitenor.pocketrush.coin_2": GetCoin(33000); break;
            case "it.mitenor.pocketrush.coin_3": GetCoin(72000); break;
            case "it.mitenor.pocketrush.coin_4": GetCoin(150000); break;
            case "it.mitenor.pocketrush.coin_5": GetCoin(500000); break;
            case "it.mitenor.pocketrush.coin_6": GetCoin(1250000); break;

            case "it.mitenor.pocketrush.buck_1": GetCash(100); break;
            case "it.mitenor.pocketrush.buck_2": GetCash(300); break;
            case "it.mitenor.pocketrush.buck_3": GetCash(700); break;
            case "it.mitenor.pocketrush.buck_4": GetCash(1500); break;
            case "it.mitenor.pocketrush.buck_5": GetCash(5000); break;
            case "it.mitenor.pocketrush.buck_6": GetCash(12500); break;

            // Types follow the order of this list, not the numeric suffix of the id.
            case "it.mitenor.pocketrush.fuel_1": GetFuel(1); break;
            case "it.mitenor.pocketrush.fuel_6": GetFuel(2); break;
            case "it.mitenor.pocketrush.fuel_7": GetFuel(3); break;
            case "it.mitenor.pocketrush.fuel_5": GetFuel(4); break;

            case "it.mitenor.pocketrush.sparrow_22": GetOffer(); break;
            case "it.mitenor.pocketrush.sparrow_36": GetOffer(); break;
            case "it.mitenor.pocketrush.sparrow_54": GetOffer(); break;
            case "it.mitenor.pocketrush.sparrow_77": GetOffer(); break;

            case "it.mitenor.pocketrush.owl_23": GetOffer(); break;
            case "it.mitenor.pocketrush.owl_36": GetOffer(); break;
            case "it.mitenor.pocketrush.owl_53": GetOffer(); break;
            case "it.mitenor.pocketrush.owl_74": GetOffer(); break;

            case "it.mitenor.pocketrush.hawk_23": GetOffer(); break;
            case "it.mitenor.pocketrush.hawk_37": GetOffer(); break;
            case "it.mitenor.pocketrush.hawk_53": GetOffer(); break;
            case "it.mitenor.pocketrush.hawk_75": GetOffer(); break;

            case "it.mitenor.pocketrush.wolf_23": GetOffer(); break;
            case "it.mitenor.pocketrush.wolf_33": GetOffer(); break;
            case "it.mitenor.pocketrush.wolf_55": GetOffer(); break;
            case "it.mitenor.pocketrush.wolf_72": GetOffer(); break;

            case "it.mitenor.pocketrush.bull_22": GetOffer(); break;
            case "it.mitenor.pocketrush.bull_34": GetOffer(); break;
            case "it.mitenor.pocketrush.bull_54": GetOffer(); break;
            case "it.mitenor.pocketrush.bull_72": GetOffer(); break;

            case "it.mitenor.pocketrush.tiger_22": GetOffer(); break;
            case "it.mitenor.pocketrush.tiger_36": GetOffer(); break;
            case "it.mitenor.pocketrush.tiger_52": GetOffer(); break;
            case "it.mitenor.pocketrush.tiger_73": GetOffer(); break;

            case "it.mitenor.pocketrush.funkman_1100": GetCar("500"); break;
            case "it.mitenor.pocketrush.cavalier_1200": GetCar("600"); break;
            case "it.mitenor.pocketrush.hemingway_1300": GetCar("700"); break;
            case "it.mitenor.pocketrush.detroit_1700": GetCar("800"); break;
            case "it.mitenor.pocketrush.admiral_1800": GetCar("900"); break;
            case "it.mitenor.pocketrush.triton_2000": GetCar("1000"); break;
            case "it.mitenor.pocketrush.crossland_2100": GetCar("1100"); break;
            case "it.mitenor.pocketrush.tuner_2300": GetCar("1200"); break;
            case "it.mitenor.pocketrush.evolve_2800": GetCar("1300"); break;
            case "it.mitenor.pocketrush.firesprite_3000": GetCar("1400"); break;
            case "it.mitenor.pocketrush.venom_3200": GetCar("1500"); break;
            case "it.mitenor.pocketrush.forza_3400": GetCar("1600"); break;
            case "it.mitenor.pocketrush.moebius_3600": GetCar("1700"); break;
            case "it.mitenor.pocketrush.zenit_3800": GetCar("1800"); break;
            case "it.mitenor.pocketrush.formula_v12": GetCar("1900"); break;
        }
    }

    /// <summary>
    /// Runs 10 seconds after a restore started unless a validated or rejected restored item
    /// cancelled it first. It reports that nothing was restored and leaves restore mode.
    /// </summary>
    private void RestoreTimeout()
    {
        GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_settings_restore_nothing"), true);
        isRestoring = false;
    }

    /// <summary>
    /// Closes the wait popup when neither ProcessPurchase nor OnPurchaseFailed arrived within 15
    /// seconds. A late ProcessPurchase opens its own popup again.
    /// </summary>
    private void PopupTimeout()
    {
        GameManager.Instance.guiElements.customPopup.FadeOut();
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // The store answered, so the wait timeout is dropped. The failure reason's enum name is
        // shown inside pr_shop_failed_1p, and nothing is granted.
        CancelInvoke("PopupTimeout");
        GameManager.Instance.guiElements.customPopup.Init(String.Format(LanguageManager.Instance.GetLocalizedString("pr_shop_failed_1p"), failureReason.ToString()), true);
        GameManager.Instance.LogShop("Purchase failed. " + failureReason.ToString() + "");
    }

    /// <summary>
    /// Runs from OnInitialized. For each store product it strips the shared prefix from the id. The
    /// localized price is then copied to every GUIShopEntry and every Offer with that short id.
    /// counter counts matches, so the final log can show a different number than the product total.
    /// </summary>
    private void RetrievePrices()
    {
        // If we haven't initialized the IAP system...
        if (!IsInitialized())
        {
            GameManager.Instance.LogShop("Cannot retrieve product prices, in-app purchase system is not yet initialized.");
            return;
        }

        // Successful counter
        int counter = 0;

        // Get every product
        foreach (Product p in storeController.products.all)
        {
            // StockIAP?
            foreach (GUIShopEntry g in productList)
            {
                // The cast turns the stripped id into an ObscuredString so it compares against the
                // entry's id of that type.
                if (g.id == (ObscuredString)p.definition.id.Replace("it.mitenor.pocketrush.", string.Empty))
                {
                    try
                    {
                        g.price = p.metadata.localizedPriceString;
                        GameManager.Instance.LogShop("Product " + g.id + " has price of " + g.price);
                        counter++;
                    }
                    catch
                    {
                        // Wrong product prices
                    }
                }
            }

            foreach (Offer o in offers)
            {
                if (o.offerProductId == (ObscuredString)p.definition.id.Replace("it.mitenor.pocketrush.", string.Empty))
                {
                    try
                    {
                        // Builds a currency label by deleting digits, spaces, commas and periods
                        // from the localized text; for example "1,99 €" gives "€".
                        string localCurrency = Regex.Replace(p.metadata.localizedPriceString, @"[0-9]", "").Replace(" ", "").Replace(",", "").Replace(".", "");

                        // Price before discount
                        float priceBeforeDiscount = (float)p.metadata.localizedPrice + ((float)p.metadata.localizedPrice * ((int)o.discountPercent / 100f));

                        // The previous price adds discountPercent on top of the current one: 4.00
                        // with 25 gives 5.00. It is formatted with two decimals in the current
                        // culture.
                        o.offerPrice = p.metadata.localizedPrice + " " + localCurrency;
                        o.offerPreviousPrice = priceBeforeDiscount.ToString("N2") + " " + localCurrency;

                        GameManager.Instance.LogShop("Offer product " + o.offerProductId + " has price " + p.metadata.localizedPriceString);
                        counter++;
                    }
                    catch
                    {
                        // Wrong product prices
                    }
                }
            }
        }

        GameManager.Instance.LogShop("Successfully retrieved price for " + counter + " products out of " + storeController.products.all.Length + ".");
    }

    /// <summary>
    /// Sets the remove-ads flag and its log flag, then hides the shop's remove-ads button. Input is
    /// unblocked at once, since there is no bar to animate.
    /// </summary>
    private void GetNoAds()
    {
        // Log
        ObscuredPrefs.SetInt("log_removeAds", 1);
        
        // Remove ads
        ObscuredPrefs.SetInt("user_removeAds", 1);
        GameManager.Instance.guiElements.shopView.removeAdsShopButton.SetActive(false);

        DisableBlocker();
    }

    /// <summary>
    /// Adds to the coin balance and to two running totals. On the instant-offer path it only
    /// refreshes the counter half a second later and returns, leaving unblocking to GetOffer. In
    /// the shop it flashes the coin bar after 1 s and unblocks at 1.5 s; GetOffer cancels both
    /// timers and uses OfferSequence instead.
    /// </summary>
    private void GetCoin(int quantity)
    {
        // Add coins
        ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + quantity);

        // Log
        ObscuredPrefs.SetInt("log_shopBuyCoin", ObscuredPrefs.GetInt("log_shopBuyCoin") + quantity);
        ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + quantity);

        // Beep small bar
        if (isInstantOffer)
        {
            GameManager.Instance.Invoke("RefreshCoins", 0.5f);
            return;
        }

        Invoke("UpdateCoin", 1);
        Invoke("DisableBlocker", 1.5f);
    }

    /// <summary>
    /// Works like GetCoin for cash. It also reports the amount through GenerateLocalTransaction
    /// before any UI timing.
    /// </summary>
    private void GetCash(int quantity)
    {
        // Add cash
        ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + quantity);

        // Log
        ObscuredPrefs.SetInt("log_shopBuyCash", ObscuredPrefs.GetInt("log_shopBuyCash") + quantity);
        ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + quantity);

        // Backend log
        BackendManager.Instance.GenerateLocalTransaction(quantity);

        // Beep small bar
        if (isInstantOffer)
        {
            GameManager.Instance.Invoke("RefreshCash", 0.5f);
            return;
        }

        Invoke("UpdateCash", 1);
        Invoke("DisableBlocker", 1.5f);
    }

    /// <summary>
    /// Only GetOffer calls this. On the instant-offer path it refreshes energy and emits an energy
    /// flow toward the race screen's end point over 1.5 s, then returns. Otherwise it flashes the
    /// energy bar after 1 s and unblocks at 1.5 s.
    /// </summary>
    private void GetEnergy(int quantity)
    {
        // Add energy
        ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + quantity);

        // Log
        ObscuredPrefs.SetInt("log_shopBuyEnergy", ObscuredPrefs.GetInt("log_shopBuyEnergy") + quantity);
        ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + quantity);

        // Beep small bar
        if (isInstantOffer)
        {
            GameManager.Instance.Invoke("RefreshEnergy", 0.5f);
            GameManager.Instance.guiElements.flow.Emit(GUIValueContainer.ValueItem.Energy, GameManager.Instance.guiElements.singleRaceView.energyAdEndPoint,
                                                       1.5f, quantity, GUIFlow.EmitType.DownIn, 1, GameManager.Instance.guiElements.singleRaceView.animator);
            return;
        }

        Invoke("UpdateEnergy", 1);
        Invoke("DisableBlocker", 1.5f);
    }

    /// <summary>
    /// Maps a type to a fuel product. Type 1 calls ActivateFreePlay with 7200 and counts it in
    /// log_fuel2h. Types 2 to 4 call the XL, half-time and free-play purchases and set one-off log
    /// flags, and type 4 also returns the shop to its main page. Any other type grants nothing, but
    /// fuel availability, the bar and unblocking are still scheduled.
    /// </summary>
    private void GetFuel(int type)
    {
        switch (type)
        {
            case 1:
                FuelManager.Instance.ActivateFreePlay(7200);
                ObscuredPrefs.SetInt("log_fuel2h", ObscuredPrefs.GetInt("log_fuel2h") + 1);
                break;

            case 2:
                FuelManager.Instance.BuyXL();
                ObscuredPrefs.SetInt("log_fuelXL", 1);
                break;

            case 3:
                FuelManager.Instance.BuyHalfTime();
                ObscuredPrefs.SetInt("log_fuelFast", 1);
                break;

            case 4:
                FuelManager.Instance.BuyFreePlay();
                GameManager.Instance.guiElements.shopView.SelectMainShop();
                ObscuredPrefs.SetInt("log_fuelUnl", 1);
                break;
        }
        
        GameManager.Instance.guiElements.shopView.CheckFuelAvailability();
        Invoke("UpdateFuel", 1);
        Invoke("DisableBlocker", 1.5f);
    }

    /// <summary>
    /// Grants every entry of boughtOffer's content through the matching Get method. On the
    /// instant-offer path it re-logs into the backend, closes the info popup and unblocks after 2
    /// s. In the shop it cancels the timers the Get methods scheduled and returns to the main shop.
    /// It then ends the offer window with DisableOffer(2, 3) and lets OfferSequence flash each
    /// received bar once in turn.
    /// </summary>
    private void GetOffer()
    {
        // Bundles are given independently from center shop
        if (isInstantOffer)
        {
            foreach (KeyValuePair<string, int> pair in boughtOffer.content)
            {
                switch (pair.Key)
                {
                    case "coin": GetCoin(pair.Value); break;
                    case "cash": GetCash(pair.Value); break;
                    case "energy": GetEnergy(pair.Value); break;
                    case "fuel": GetFuel(pair.Value); break;
                }
            }

            // Re-login due to currency amounts changed
            BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false));

            // Close popup; receive
            GameManager.Instance.guiElements.infoView.Close();

            Invoke("DisableBlocker", 2);
            return;
        }

        bool coin = false;
        bool cash = false;
        bool energy = false;
        bool fuel = false;

        // Deliver offer
        foreach (KeyValuePair<string, int> pair in boughtOffer.content)
        {
            switch (pair.Key)
            {
                case "coin": GetCoin(pair.Value); coin = true; break;
                case "cash": GetCash(pair.Value); cash = true; break;
                case "energy": GetEnergy(pair.Value); energy = true; break;
                case "fuel": GetFuel(pair.Value); fuel = true; break;
            }
        }

        // Stop beeping
        CancelInvoke("UpdateCoin");
        CancelInvoke("UpdateCash");
        CancelInvoke("UpdateFuel");
        CancelInvoke("UpdateEnergy");
        CancelInvoke("DisableBlocker");

        // Refresh shop
        GameManager.Instance.guiElements.shopView.SelectMainShop();

        // User already saw this
        DisableOffer(2, 3);

        // Update labels once per element
        StartCoroutine(OfferSequence(coin, cash, energy, fuel));
    }

    /// <summary>
    /// Passes the currently selected paint together with the car id, so ValidatePurchase receives a
    /// complete car choice, then unblocks input 1.5 s later.
    /// </summary>
    private void GetCar(string id)
    {
        string currentPaint = GameManager.Instance.guiElements.carsView.selectedPaint.ID;
        GameManager.Instance.guiElements.carsView.ValidatePurchase(id, currentPaint, GUIScreenCars.PurchaseType.Car);
        Invoke("DisableBlocker", 1.5f);
    }

    /// <summary>
    /// Undoes the lock set in OnReceiptValidated. Several methods call or schedule it by name, so
    /// the name must stay as it is.
    /// </summary>
    private void DisableBlocker()
    {
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
        GameManager.Instance.guiElements.shopView.canvas.interactable = true;
    }

    /// <summary>
    /// Flashes the bars of the resource types received, one after another, then unblocks. For
    /// example, coin, cash and energy take 2 + 2 + 2 seconds plus the final 1.5, so input returns
    /// after 7.5 seconds of real time.
    /// </summary>
    private IEnumerator OfferSequence(bool gotCoin, bool gotCash, bool gotEnergy, bool gotFuel)
    {
        if (gotCoin)
        {
            UpdateCoin();
            yield return new WaitForSecondsRealtime(2);
        }

        if (gotCash)
        {
            UpdateCash();
            yield return new WaitForSecondsRealtime(2);
        }

        if (gotEnergy)
        {
            UpdateEnergy();
            yield return new WaitForSecondsRealtime(2);
        }

        if (gotFuel)
        {
            UpdateFuel();
            yield return new WaitForSecondsRealtime(1);
        }

        yield return new WaitForSecondsRealtime(1.5f);
        DisableBlocker();
    }

    /// <summary>
    /// Flashes the shop's coin bar and has GameManager refresh the coin counter half a second
    /// later. GetCoin and OfferSequence reach it by name or directly.
    /// </summary>
    private void UpdateCoin()
    {
        GameManager.Instance.guiElements.shopView.ActivateBar(GameManager.Instance.guiElements.shopView.coinBar);
        GameManager.Instance.Invoke("RefreshCoins", 0.5f);
    }

    private void UpdateCash()
    {
        GameManager.Instance.guiElements.shopView.ActivateBar(GameManager.Instance.guiElements.shopView.cashBar);
        GameManager.Instance.Invoke("RefreshCash", 0.5f);
    }

    private void UpdateEnergy()
    {
        GameManager.Instance.guiElements.shopView.ActivateBar(GameManager.Instance.guiElements.shopView.energyBar);
        GameManager.Instance.Invoke("RefreshEnergy", 0.5f);
    }

    /// <summary>
    /// Flashes the fuel bar and plays the fuel sound half a second later through SoundFuel.
    /// </summary>
    private void UpdateFuel()
    {
        GameManager.Instance.guiElements.shopView.ActivateBar(GameManager.Instance.guiElements.shopView.fuelBar);
        Invoke("SoundFuel", 0.5f);
    }

    private void SoundFuel()
    {
        // Posts the fuel_play sound event on GameManager's object, which stays alive independently
        // of the shop view.
        AkSoundEngine.PostEvent("fuel_play", GameManager.Instance.gameObject);
    }
}
