/*
 * Drives the garage screen for the currently selected car, covering three panels: stat ticks,
 * energy vials that tune each of five parts, and per-part repair costs. Button handlers change the
 * car's hashtable fields ("setup_*", "usage_*") and the ObscuredPrefs balances ("user_energy",
 * "user_coins"), save through GameManager, and then redraw. UpdateRepairData turns wear into
 * percentages and costs and caches them in fields. Both the repair handlers and
 * UpdateRepairInterface read those cached costs, so the data must be recomputed before anyone
 * pays. FadeIn builds every panel. FixedUpdate eases the usage bars toward targets that
 * UpdateRepairInterface sets.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;

public class GUIScreenGarage : MonoBehaviour
{
    #region REFERENCES

    /// <summary>
    /// Percentage labels written by UpdateRepairInterface. Values above 50% are floored and the
    /// rest are ceiled.
    /// </summary>
    [Header("Usage percent")]
    public Text gripText;

    public Text suspText;
    public Text brakeText;
    public Text accelText;
    public Text speedText;

    /// <summary>
    /// Images whose fillAmount FixedUpdate eases toward the part's current usage percent, together
    /// with the arrow images below.
    /// </summary>
    [Header("Usage logo fill")]
    public Image gripLogoFill;

    public Image suspLogoFill;
    public Image brakeLogoFill;
    public Image accelLogoFill;
    public Image speedLogoFill;

    [Header("Usage arrow fill")]
    public Image gripArrow;

    public Image suspArrow;
    public Image brakeArrow;
    public Image accelArrow;
    public Image speedArrow;

    /// <summary>
    /// Cost labels and the groups below are toggled per part. The cost group shows while the part
    /// is below 100%; otherwise the "full" group shows instead.
    /// </summary>
    [Header("Cost text")]
    public Text gripCostText;

    public Text suspCostText;
    public Text brakeCostText;
    public Text accelCostText;
    public Text speedCostText;

    [Header("Cost group")]
    public GameObject gripCostGroup;

    public GameObject suspCostGroup;
    public GameObject brakeCostGroup;
    public GameObject accelCostGroup;
    public GameObject speedCostGroup;

    [Header("Full group")]
    public GameObject gripFullGroup;

    public GameObject suspFullGroup;
    public GameObject brakeFullGroup;
    public GameObject accelFullGroup;
    public GameObject speedFullGroup;

    /// <summary>
    /// Each child is one spec tick. UpdatePerformanceInterface paints the first N children orange,
    /// where N is the car's stat for that part.
    /// </summary>
    [Header("Spec ticks")]
    public Transform gripTicks;

    public Transform suspTicks;
    public Transform brakeTicks;
    public Transform accelTicks;
    public Transform speedTicks;

    /// <summary>
    /// Each child is one energy vial. Its own first child is an Image whose fillAmount shows how
    /// much of that vial remains.
    /// </summary>
    [Header("Energy ticks")]
    public Transform gripEnergy;

    public Transform suspEnergy;
    public Transform brakeEnergy;
    public Transform accelEnergy;
    public Transform speedEnergy;

    /// <summary>
    /// Each button object carries an Image, which is dimmed when disabled, and its first child
    /// holds the actual Button component.
    /// </summary>
    [Header("Add buttons")]
    public GameObject gripAdd;

    public GameObject suspAdd;
    public GameObject brakeAdd;
    public GameObject accelAdd;
    public GameObject speedAdd;

    [Header("Subtract buttons")]
    public GameObject gripSubtract;

    public GameObject suspSubtract;
    public GameObject brakeSubtract;
    public GameObject accelSubtract;
    public GameObject speedSubtract;

    /// <summary>
    /// tick_orange and tick_empty paint the spec ticks, while tick_vial and tick_empty paint the
    /// energy vials.
    /// </summary>
    [Header("Tick sprites")]
    public Sprite tick_orange;

    public Sprite tick_green;
    public Sprite tick_empty;
    public Sprite tick_vial;

    /// <summary>
    /// textsFull entries all receive the same localized "full" string in Localize.
    /// </summary>
    [Header("Texts")]
    public Text textVigogreen;

    public Text textRepair;
    public Text[] textsFull;

    // Support variables
    private ObscuredFloat brakePercent;

    /// <summary>
    /// Condition of each part as returned by GameManager.ConvertUsageValue from its integer usage
    /// and resistance. They are refreshed only by UpdateRepairData.
    /// </summary>
    private ObscuredFloat suspPercent;
    private ObscuredFloat gripPercent;
    private ObscuredFloat accelPercent;
    private ObscuredFloat speedPercent;
    private ObscuredFloat gripSetupPercent;
    private ObscuredFloat suspSetupPercent;
    private ObscuredFloat brakeSetupPercent;
    private ObscuredFloat accelSetupPercent;
    private ObscuredFloat speedSetupPercent;
    /// <summary>
    /// Repair price per part, cached by UpdateRepairData. RepairWithCoins and PaySinglePart charge
    /// these stored values and do not recompute them.
    /// </summary>
    private ObscuredInt gripCost;
    private ObscuredInt suspCost;
    private ObscuredInt brakeCost;
    private ObscuredInt accelCost;
    private ObscuredInt speedCost;
    /// <summary>
    /// Target fill for the usage bars. UpdateRepairInterface copies the percents here, and
    /// FixedUpdate moves the visible fills toward them.
    /// </summary>
    private float gripTempFill;
    private float suspTempFill;
    private float brakeTempFill;
    private float accelTempFill;
    private float speedTempFill;

    /// <summary>
    /// Child object named "AnimationHandle", located in Awake. Its GUIAnimator runs the screen's
    /// fade in and fade out.
    /// </summary>
    [HideInInspector]
    public GameObject animationHandle;

    /// <summary>
    /// Sum of the five cached part costs, rewritten on every UpdateRepairData call.
    /// </summary>
    [HideInInspector]
    public ObscuredInt totalRepairCost = 0;

    /// <summary>
    /// Mean of the five part percents. For example, parts at 1, 1, 0.5, 0.5 and 0 give 3 / 5 = 0.6.
    /// </summary>
    [HideInInspector]
    public ObscuredFloat totalStatusPercent = 1f;

    /// <summary>
    /// When true, GoBack sends the player to the cars view instead of the last opened page, and
    /// clears the flag so that this happens only once.
    /// </summary>
    [HideInInspector]
    public ObscuredBool backToCars = false;

    private GUIAnimator animator;
    /// <summary>
    /// Scratch holder for the cost picked by the Part switch. It is shared by PaySinglePart and
    /// RepairWithCoins.
    /// </summary>
    private ObscuredInt currentCost = 0;

    #endregion REFERENCES

    /// <summary>
    /// The five tunable and repairable parts. They are used to pick a cost field and a "usage_*"
    /// key.
    /// </summary>
    [HideInInspector]
    public enum Part
    {
        Speed,
        Acceleration,
        Grip,
        Suspensions,
        Brake
    }

    #region INIT

    private void Start()
    {
        // Runs after Awake, so the Text references are set, but it still relies on
        // LanguageManager.Instance already existing.
        Localize();
    }

    private void Localize()
    {
        // Each label is looked up by key and upper-cased. Every "full" text is given the same
        // string.
        textVigogreen.text = LanguageManager.Instance.GetLocalizedString("pr_label_energy").ToUpper();
        textRepair.text = LanguageManager.Instance.GetLocalizedString("pr_garage_repair").ToUpper();
        for (int i = 0; i < textsFull.Length; i++)
        {
            textsFull[i].text = LanguageManager.Instance.GetLocalizedString("full").ToUpper();
        }
    }

    /// <summary>
    /// Awake runs before Start, FixedUpdate and Update, all of which use animator. A missing
    /// "AnimationHandle" child would throw here and leave animator null.
    /// </summary>
    private void Awake()
    {
        animationHandle = transform.Find("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    #endregion INIT

    /// <summary>
    /// Public one-line handlers for the ten add and subtract buttons. FadeIn also calls the Up
    /// variants by string name through Invoke during the tutorial, so renaming them would silently
    /// break that sequence.
    /// </summary>
    public void SpeedUp()
    {
        SetupPart("speed", true);
    }

    public void SpeedDown()
    {
        SetupPart("speed", false);
    }

    public void AccelUp()
    {
        SetupPart("accel", true);
    }

    public void AccelDown()
    {
        SetupPart("accel", false);
    }

    public void GripUp()
    {
        SetupPart("grip", true);
    }

    public void GripDown()
    {
        SetupPart("grip", false);
    }

    public void BrakeUp()
    {
        SetupPart("brake", true);
    }

    public void BrakeDown()
    {
        SetupPart("brake", false);
    }

    public void SuspUp()
    {
        SetupPart("susp", true);
    }

    public void SuspDown()
    {
        SetupPart("susp", false);
    }

    /// <summary>
    /// Moves one energy point between the player's pool and the car's "setup_&lt;part&gt;" slot.
    /// The part string must match the suffix of the car's hashtable keys.
    /// </summary>
    private void SetupPart(string part, bool increment)
    {
        var selectedCar = GameManager.Instance.GetSelectedCar();

        if (increment)
        {
            // An increment needs both a spare point in "user_energy" and a slot level below 15,
            // which is the same cap CalculateEnergyTicks uses to disable the add button. The
            // hashtable value is unboxed as a double before it is truncated to int.
            if (ObscuredPrefs.GetInt("user_energy") > 0 && (int)(double)selectedCar["setup_" + part] < 15)
            {
                selectedCar["setup_" + part] = (int)(double)selectedCar["setup_" + part] + 1;
                ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") - 1);
            }
            else
            {
                GameManager.Instance.Log("No Energy available, or car part already maxed out! Please check for Energy before calling this function.");
            }
        }
        else
        {
            // The decrement path does no bounds test of its own. It refunds one energy point and
            // counts it in "log_energyAbsolute", and the subtract button's interactable state set
            // in CalculateEnergyTicks is what gates it.
            selectedCar["setup_" + part] = (int)(double)selectedCar["setup_" + part] - 1;
            ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + 1);
            ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + 1);
        }

        // The car is saved on both paths, including a refused increment, and then every vial row
        // and button is redrawn.
        GameManager.Instance.SaveCar(selectedCar);
        UpdateEnergyInterface();
    }

    // REPAIR
    public void RepairSpeed()
    {
        // A part with exactly zero usage is skipped before RepairWithCoins, so no click sound
        // plays and no shop opens for it. The same check appears in each of the five repair
        // handlers.
        var selectedCar = GameManager.Instance.GetSelectedCar();
        if ((int)(double)selectedCar["usage_speed"] == 0)
        {
            return;
        }

        RepairWithCoins(Part.Speed);
    }

    public void RepairAccel()
    {
        var selectedCar = GameManager.Instance.GetSelectedCar();
        if ((int)(double)selectedCar["usage_accel"] == 0)
        {
            return;
        }
        RepairWithCoins(Part.Acceleration);
    }

    public void RepairGrip()
    {
        var selectedCar = GameManager.Instance.GetSelectedCar();
        if ((int)(double)selectedCar["usage_grip"] == 0)
        {
            return;
        }

        RepairWithCoins(Part.Grip);
    }

    public void RepairSusp()
    {
        var selectedCar = GameManager.Instance.GetSelectedCar();
        if ((int)(double)selectedCar["usage_susp"] == 0)
        {
            return;
        }

        RepairWithCoins(Part.Suspensions);
    }

    public void RepairBrake()
    {
        var selectedCar = GameManager.Instance.GetSelectedCar();
        if ((int)(double)selectedCar["usage_brake"] == 0)
        {
            return;
        }

        RepairWithCoins(Part.Brake);
    }

    /// <summary>
    /// Deducts all five cached costs first, and only then resets wear. DoRepairAll ends with
    /// UpdateRepairData, which overwrites the costs, so reversing the order would charge
    /// post-repair prices.
    /// </summary>
    public void RepairAll()
    {
        PaySinglePart(Part.Acceleration);
        PaySinglePart(Part.Brake);
        PaySinglePart(Part.Grip);
        PaySinglePart(Part.Speed);
        PaySinglePart(Part.Suspensions);

        DoRepairAll();
        UpdateRepairInterface();

        // Analytics event labelled with the player's level. The bottom bar is refreshed afterwards
        // so that it shows the new coin balance.
        GoogleAnalyticsV4.instance.LogEvent("Purchase", "Repair all", GameManager.Instance.GetPlayerLevel().ToString(), 0);

        // Update bottom bar coins
        GameManager.Instance.guiElements.bottomBar.Refresh();
    }

    /// <summary>
    /// Subtracts the part's cached cost from "user_coins" and adds it to "log_repairAbsolute".
    /// Unlike RepairWithCoins, it does not compare the cost with the balance.
    /// </summary>
    private void PaySinglePart(Part repairPart)
    {
        switch (repairPart)
        {
            case Part.Speed:
                currentCost = speedCost;
                break;

            case Part.Acceleration:
                currentCost = accelCost;
                break;

            case Part.Grip:
                currentCost = gripCost;
                break;

            case Part.Suspensions:
                currentCost = suspCost;
                break;

            case Part.Brake:
                currentCost = brakeCost;
                break;
        }

        ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") - (int)currentCost);
        ObscuredPrefs.SetInt("log_repairAbsolute", ObscuredPrefs.GetInt("log_repairAbsolute") + (int)currentCost);
    }

    /// <summary>
    /// Zeros all five usage counters, saves the car, and recomputes percents and costs. With zero
    /// usage, each cost falls to its floor of 16 coins.
    /// </summary>
    private void DoRepairAll()
    {
        var selectedCar = GameManager.Instance.GetSelectedCar();
        selectedCar["usage_speed"] = 0;
        selectedCar["usage_accel"] = 0;
        selectedCar["usage_grip"] = 0;
        selectedCar["usage_susp"] = 0;
        selectedCar["usage_brake"] = 0;

        GameManager.Instance.SaveCar(selectedCar);
        UpdateRepairData();
    }

    /// <summary>
    /// Charges for one part and starts the timed repair. The cost comes from the values cached by
    /// the last UpdateRepairData, which FadeIn provides through UpdateRepairInterface.
    /// </summary>
    public void RepairWithCoins(Part repairPart)
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        switch (repairPart)
        {
            case Part.Speed:
                currentCost = speedCost;
                break;

            case Part.Acceleration:
                currentCost = accelCost;
                break;

            case Part.Grip:
                currentCost = gripCost;
                break;

            case Part.Suspensions:
                currentCost = suspCost;
                break;

            case Part.Brake:
                currentCost = brakeCost;
                break;
        }

        // Pays only when the balance covers the cost. For example, with 120 coins and a cost of 75
        // the player is left with 45, and 75 is added to the repair log.
        if (ObscuredPrefs.GetInt("user_coins") >= (int)currentCost)
        {
            ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") - (int)currentCost);
            ObscuredPrefs.SetInt("log_repairAbsolute", ObscuredPrefs.GetInt("log_repairAbsolute") + (int)currentCost);
            GameManager.Instance.RefreshCoins();

            GoogleAnalyticsV4.instance.LogEvent("Purchase", "Repair " + repairPart, GameManager.Instance.GetPlayerLevel().ToString(), 0);

            // The repair is applied by a coroutine after a short delay, so the coins are already
            // gone before the usage counter is zeroed.
            StartCoroutine(DoRepair(repairPart));
        }
        else
        {
            // When coins are short, the coin shop opens except in the SingleRace, Challenge and
            // Tournament modes, where nothing further happens.
            if (GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace && GameManager.Instance.currentGameMode != GameManager.GameMode.Challenge && GameManager.Instance.currentGameMode != GameManager.GameMode.Tournament)
            {
                SelectCoins();
            }
        }
    }

    private IEnumerator DoRepair(Part repairPart)
    {
        // Realtime wait, so the delay still passes when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(0.1f);

        AkSoundEngine.PostEvent("repair_play", GameManager.Instance.gameObject);

        var selectedCar = GameManager.Instance.GetSelectedCar();
        switch (repairPart)
        {
            case Part.Speed:
                selectedCar["usage_speed"] = 0;
                break;

            case Part.Acceleration:
                selectedCar["usage_accel"] = 0;
                break;

            case Part.Grip:
                selectedCar["usage_grip"] = 0;
                break;

            case Part.Suspensions:
                selectedCar["usage_susp"] = 0;
                break;

            case Part.Brake:
                selectedCar["usage_brake"] = 0;
                break;
        }

        // After the save, UpdateRepairInterface redraws the labels and fill targets, and it
        // already calls UpdateRepairData itself. The extra UpdateRepairData call below recomputes
        // the same values from the saved car.
        GameManager.Instance.SaveCar(selectedCar);
        UpdateRepairInterface();

        UpdateRepairData();
    }

    #region HELPER

    /// <summary>
    /// Recomputes each part's percent from its usage and resistance, then derives the average
    /// condition and the five repair prices. Every price reader depends on this having run for the
    /// current car.
    /// </summary>
    public void UpdateRepairData()
    {
        var selectedCar = GameManager.Instance.GetSelectedCar();
        gripPercent = GameManager.Instance.ConvertUsageValue((int)(double)selectedCar["usage_grip"], GameManager.Instance.resistance_grip);
        suspPercent = GameManager.Instance.ConvertUsageValue((int)(double)selectedCar["usage_susp"], GameManager.Instance.resistance_susp);
        brakePercent = GameManager.Instance.ConvertUsageValue((int)(double)selectedCar["usage_brake"], GameManager.Instance.resistance_brake);
        accelPercent = GameManager.Instance.ConvertUsageValue((int)(double)selectedCar["usage_accel"], GameManager.Instance.resistance_accel);
        speedPercent = GameManager.Instance.ConvertUsageValue((int)(double)selectedCar["usage_speed"], GameManager.Instance.resistance_speed);

        totalStatusPercent = ((float)speedPercent + (float)accelPercent + (float)gripPercent + (float)brakePercent + (float)suspPercent) / 5f;

        // Defaults to 1 when the selected car is not found or the car list is null, so prices then
        // use the base part price.
        float repairMultiplier = 1;

        ObscuredString selectedCarID = ObscuredPrefs.GetString("user_selectedCar");
        if (GameManager.Instance.availableCars != null)
        {
            foreach (GameObject carObj in GameManager.Instance.availableCars)
            {
                Car carData = carObj.GetComponent<Car>();
                if (carData.ID == selectedCarID)
                {
                    repairMultiplier = carData.repairMultiplier;
                    break;
                }
            }
        }
        else
        {
            GameManager.Instance.Log("Can't generate repair cost multiplier: available cars list is null.");
        }

        // Price is base part price × missing fraction × car multiplier, floored at 16 and rounded.
        // For example, a price of 200, a percent of 0.75 and a multiplier of 1.5 give 200 × 0.25 ×
        // 1.5 = 75. A part at 1.0 gives 0, which is clamped up to 16.
        gripCost = (ObscuredInt)Mathf.RoundToInt(Mathf.Clamp((int)GameManager.Instance.car_price_grip * (1 - (float)gripPercent) * repairMultiplier, 16f, float.PositiveInfinity));
        suspCost = (ObscuredInt)Mathf.RoundToInt(Mathf.Clamp((int)GameManager.Instance.car_price_susp * (1 - (float)suspPercent) * repairMultiplier, 16f, float.PositiveInfinity));
        brakeCost = (ObscuredInt)Mathf.RoundToInt(Mathf.Clamp((int)GameManager.Instance.car_price_brake * (1 - (float)brakePercent) * repairMultiplier, 16f, float.PositiveInfinity));
        accelCost = (ObscuredInt)Mathf.RoundToInt(Mathf.Clamp((int)GameManager.Instance.car_price_accel * (1 - (float)accelPercent) * repairMultiplier, 16f, float.PositiveInfinity));
        speedCost = (ObscuredInt)Mathf.RoundToInt(Mathf.Clamp((int)GameManager.Instance.car_price_speed * (1 - (float)speedPercent) * repairMultiplier, 16f, float.PositiveInfinity));
        // The total is summed from the rounded integers, so it can differ by a few coins from
        // rounding the raw sum.
        totalRepairCost = (ObscuredInt)((int)speedCost + (int)accelCost + (int)gripCost + (int)suspCost + (int)brakeCost);
    }

    /// <summary>
    /// Paints the static stat ticks for the selected car. Only the first car whose ID matches the
    /// "user_selectedCar" pref is used, and nothing is drawn if no car matches.
    /// </summary>
    private void UpdatePerformanceInterface()
    {
        string selectedCarID = ObscuredPrefs.GetString("user_selectedCar");
        foreach (GameObject carObj in GameManager.Instance.availableCars)
        {
            Car carData = carObj.GetComponent<Car>();
            if (carData.ID == selectedCarID)
            {
                // The counter compares each child's position with the stat. A stat of 3 over 6
                // ticks gives three orange and three empty, and it is reset before each part's
                // row.
                int index = 0;

                // Skills
                foreach (Transform tick in gripTicks)
                {
                    // The grip row is driven by the car's steer value.
                    if (index < (int)carData.steer)
                    {
                        tick.GetComponent<Image>().sprite = tick_orange;
                    }
                    else
                    {
                        tick.GetComponent<Image>().sprite = tick_empty;
                    }

                    index++;
                }

                index = 0;
                foreach (Transform tick in suspTicks)
                {
                    if (index < (int)carData.suspensions)
                    {
                        tick.GetComponent<Image>().sprite = tick_orange;
                    }
                    else
                    {
                        tick.GetComponent<Image>().sprite = tick_empty;
                    }

                    index++;
                }

                index = 0;
                foreach (Transform tick in brakeTicks)
                {
                    if (index < (int)carData.brake)
                    {
                        tick.GetComponent<Image>().sprite = tick_orange;
                    }
                    else
                    {
                        tick.GetComponent<Image>().sprite = tick_empty;
                    }

                    index++;
                }

                index = 0;
                foreach (Transform tick in accelTicks)
                {
                    if (index < (int)carData.acceleration)
                    {
                        tick.GetComponent<Image>().sprite = tick_orange;
                    }
                    else
                    {
                        tick.GetComponent<Image>().sprite = tick_empty;
                    }

                    index++;
                }

                index = 0;
                foreach (Transform tick in speedTicks)
                {
                    if (index < (int)carData.speed)
                    {
                        tick.GetComponent<Image>().sprite = tick_orange;
                    }
                    else
                    {
                        tick.GetComponent<Image>().sprite = tick_empty;
                    }

                    index++;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Redraws all five vial rows and their buttons from one fetched car hashtable, then asks
    /// GameManager to refresh its energy display.
    /// </summary>
    private void UpdateEnergyInterface()
    {
        var selectedCar = GameManager.Instance.GetSelectedCar();
        CalculateEnergyTicks(selectedCar, "grip", gripEnergy, gripAdd, gripSubtract);
        CalculateEnergyTicks(selectedCar, "susp", suspEnergy, suspAdd, suspSubtract);
        CalculateEnergyTicks(selectedCar, "brake", brakeEnergy, brakeAdd, brakeSubtract);
        CalculateEnergyTicks(selectedCar, "accel", accelEnergy, accelAdd, accelSubtract);
        CalculateEnergyTicks(selectedCar, "speed", speedEnergy, speedAdd, speedSubtract);
        GameManager.Instance.RefreshEnergy();
    }

    /// <summary>
    /// Fills the vials for one part from its "setup_&lt;part&gt;" level and
    /// "leftEnergy_&lt;part&gt;" fraction. It also enables or disables that part's add and subtract
    /// buttons.
    /// </summary>
    private void CalculateEnergyTicks(System.Collections.Hashtable selectedCar, string part, Transform container, GameObject addButton, GameObject subtractButton)
    {
        int energyLevel = (int)(double)selectedCar["setup_" + part];
        float leftOverEnergy = (float)(double)selectedCar["leftEnergy_" + part];
        for (int i = 0; i < container.childCount; i++)
        {
            Transform tick = container.GetChild(i);
            // With a level of 3, a leftover of 0.4 and 15 children, vials 0–1 are full, vial 2 is
            // filled to 0.4, and vials 3–14 use the empty sprite with zero fill.
            if (i < energyLevel)
            {
                tick.GetComponent<Image>().sprite = tick_vial;
                if (i == energyLevel - 1)
                {
                    tick.GetChild(0).GetComponent<Image>().fillAmount = leftOverEnergy;
                }
                else
                {
                    tick.GetChild(0).GetComponent<Image>().fillAmount = 1f;
                }
            }
            else
            {
                tick.GetComponent<Image>().sprite = tick_empty;
                tick.GetChild(0).GetComponent<Image>().fillAmount = 0f;
            }
        }

        // Pulsanti
        subtractButton.GetComponent<Image>().color = Color.white;
        subtractButton.transform.GetChild(0).GetComponent<Button>().interactable = true;

        addButton.GetComponent<Image>().color = Color.white;
        addButton.transform.GetChild(0).GetComponent<Button>().interactable = true;

        // Subtract is disabled at level 0, and also at level 1 when that single vial is partly
        // used (leftover below 1).
        if (energyLevel <= 0 || (energyLevel == 1 && leftOverEnergy < 1f))
        {
            subtractButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.15f);
            subtractButton.transform.GetChild(0).GetComponent<Button>().interactable = false;
        }

        // Add is disabled at the cap of 15, the same limit SetupPart checks, or when the player
        // has no energy left.
        if (energyLevel >= 15 || ObscuredPrefs.GetInt("user_energy") <= 0)
        {
            addButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.15f);
            addButton.transform.GetChild(0).GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Recomputes repair data, then updates, for each part, the cost-or-full groups, the percent
    /// labels and the bar targets.
    /// </summary>
    private void UpdateRepairInterface()
    {
        UpdateRepairData();

        // Cost text and costFull group display
        if ((float)speedPercent < 1f)
        {
            speedCostText.text = speedCost.ToString("N0");
            speedCostGroup.SetActive(true);
            speedFullGroup.SetActive(false);
        }
        else
        {
            speedCostGroup.SetActive(false);
            speedFullGroup.SetActive(true);
        }

        if ((float)accelPercent < 1f)
        {
            accelCostText.text = accelCost.ToString("N0");
            accelCostGroup.SetActive(true);
            accelFullGroup.SetActive(false);
        }
        else
        {
            accelCostGroup.SetActive(false);
            accelFullGroup.SetActive(true);
        }

        if ((float)gripPercent < 1f)
        {
            gripCostText.text = gripCost.ToString("N0");
            gripCostGroup.SetActive(true);
            gripFullGroup.SetActive(false);
        }
        else
        {
            gripCostGroup.SetActive(false);
            gripFullGroup.SetActive(true);
        }

        if ((float)brakePercent < 1f)
        {
            brakeCostText.text = brakeCost.ToString("N0");
            brakeCostGroup.SetActive(true);
            brakeFullGroup.SetActive(false);
        }
        else
        {
            brakeCostGroup.SetActive(false);
            brakeFullGroup.SetActive(true);
        }

        if ((float)suspPercent < 1f)
        {
            suspCostText.text = suspCost.ToString("N0");
            suspCostGroup.SetActive(true);
            suspFullGroup.SetActive(false);
        }
        else
        {
            suspCostGroup.SetActive(false);
            suspFullGroup.SetActive(true);
        }

        // Percent text
        if ((float)speedPercent > 0.5f)
        {
            speedText.text = (Mathf.FloorToInt(speedPercent * 100)) + "%";
        }
        else
        {
            speedText.text = (Mathf.CeilToInt(speedPercent * 100)) + "%";
        }
        if ((float)accelPercent > 0.5f)
        {
            accelText.text = (Mathf.FloorToInt(accelPercent * 100)) + "%";
        }
        else
        {
            accelText.text = (Mathf.CeilToInt(accelPercent * 100)) + "%";
        }
        if ((float)gripPercent > 0.5f)
        {
            gripText.text = (Mathf.FloorToInt(gripPercent * 100)) + "%";
        }
        else
        {
            gripText.text = (Mathf.CeilToInt(gripPercent * 100)) + "%";
        }
        if ((float)brakePercent > 0.5f)
        {
            brakeText.text = (Mathf.FloorToInt(brakePercent * 100)) + "%";
        }
        else
        {
            brakeText.text = (Mathf.CeilToInt(brakePercent * 100)) + "%";
        }
        if ((float)suspPercent > 0.5f)
        {
            suspText.text = (Mathf.FloorToInt(suspPercent * 100)) + "%";
        }
        else
        {
            suspText.text = (Mathf.CeilToInt(suspPercent * 100)) + "%";
        }

        // Fill arrow
        speedTempFill = (float)speedPercent;
        accelTempFill = (float)accelPercent;
        gripTempFill = (float)gripPercent;
        brakeTempFill = (float)brakePercent;
        suspTempFill = (float)suspPercent;

        // Refreshes the coin display, since a repair may have just changed "user_coins".
        GameManager.Instance.RefreshCoins();
    }

    // Update usage bars
    private void FixedUpdate()
    {
        // Bars animate only while the garage's animation handle is active in the hierarchy.
        if (!animator.gameObject.activeInHierarchy)
        {
            return;
        }

        // SmoothStep with t = 0.25 uses an eased weight of 0.15625. Each fixed step therefore
        // closes about 15.6% of the remaining gap, so a bar moving from 0 to 1 reads about 0.156
        // after one step.
        speedArrow.fillAmount = Mathf.SmoothStep(speedArrow.fillAmount, speedTempFill, 0.25f);
        speedLogoFill.fillAmount = Mathf.SmoothStep(speedLogoFill.fillAmount, speedTempFill, 0.25f);

        accelArrow.fillAmount = Mathf.SmoothStep(accelArrow.fillAmount, accelTempFill, 0.25f);
        accelLogoFill.fillAmount = Mathf.SmoothStep(accelLogoFill.fillAmount, accelTempFill, 0.25f);

        gripArrow.fillAmount = Mathf.SmoothStep(gripArrow.fillAmount, gripTempFill, 0.25f);
        gripLogoFill.fillAmount = Mathf.SmoothStep(gripLogoFill.fillAmount, gripTempFill, 0.25f);

        brakeArrow.fillAmount = Mathf.SmoothStep(brakeArrow.fillAmount, brakeTempFill, 0.25f);
        brakeLogoFill.fillAmount = Mathf.SmoothStep(brakeLogoFill.fillAmount, brakeTempFill, 0.25f);

        suspArrow.fillAmount = Mathf.SmoothStep(suspArrow.fillAmount, suspTempFill, 0.25f);
        suspLogoFill.fillAmount = Mathf.SmoothStep(suspLogoFill.fillAmount, suspTempFill, 0.25f);
    }

    // Select either buy energy or buy coins
    public void SelectCoins()
    {
        // The garage fades out first, and the shop opens 0.1 s later. Invoke looks the method up
        // by name, so "OpenCoins" must keep that exact name.
        FadeOut();
        Invoke("OpenCoins", 0.1f);
    }

    private void OpenCoins()
    {
        // The shop object is activated before FadeIn, and this screen is passed in as the page the
        // shop belongs to.
        GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
        GameManager.Instance.guiElements.shopView.FadeIn(gameObject);
        GameManager.Instance.guiElements.shopView.SelectCoinsShop();
    }

    public void SelectEnergy()
    {
        // Same sequence as SelectCoins, except that it lands on the energy tab through OpenEnergy.
        FadeOut();
        Invoke("OpenEnergy", 0.1f);
    }

    private void OpenEnergy()
    {
        GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
        GameManager.Instance.guiElements.shopView.FadeIn(gameObject);
        GameManager.Instance.guiElements.shopView.SelectEnergyShop();
    }

    /// <summary>
    /// Final step of the first-visit tutorial. It grants 20 energy, lifts the input blocker set in
    /// FadeIn, and queues four localized mechanic pages.
    /// </summary>
    public void OpenTutorial()
    {
        ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + 20);
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_garage_1") + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_garage_2"), "", null, "");
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_garage_3") + "\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_garage_4"), "", null, "");
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_garage_5") + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_garage_6"), "", null, "");
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_garage_7"), "", null, LanguageManager.Instance.GetLocalizedString("ok"));
        // When the info view finishes, the energy display and vial rows are refreshed 0.5 s later
        // so that the granted points appear.
        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, delegate { Invoke("RefreshTutorialEnergy", 0.5f); });
    }

    private void RefreshTutorialEnergy()
    {
        GameManager.Instance.RefreshEnergy();
        UpdateEnergyInterface();
    }

    #endregion HELPER

    /// <summary>
    /// Opens the garage. It swaps the background effects and bars, fades out the page underneath,
    /// and rebuilds all three panels before the first frame of the fade.
    /// </summary>
    public void FadeIn()
    {
        // Switch effects
        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Arcade)
        {
            GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
            GameManager.Instance.guiElements.effectsVignette.FadeIn();
        }
        GameManager.Instance.guiElements.topBar.FadeOut();
        GameManager.Instance.guiElements.bottomBar.FadeOut();
        GameManager.Instance.guiElements.effectsBGWindow.FadeIn();

        // SendMessage with DontRequireReceiver lets any page type sit in lastOpenedPage, even one
        // without a FadeOut method.
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);

        // Shadows are turned off here and restored by GoBack on the normal exit path.
        GameManager.Instance.DisableShadows();
        // Garage
        animationHandle.SetActive(true);
        animator.DoFadeIn();

        UpdatePerformanceInterface();
        UpdateEnergyInterface();
        UpdateRepairInterface();

        AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
        AkSoundEngine.PostEvent("menu_selection", GameManager.Instance.gameObject);
        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Arcade)
        {
            AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
        }
        // Hides the single-race view's repair animation while the garage is open.
        GameManager.Instance.guiElements.singleRaceView.repairAnimator.DoFadeOut();

        // First visit only. With input blocked, one energy point is placed in each part at 0.5 s
        // steps, and then the tutorial opens. The flag is set immediately, so reopening during the
        // sequence does not restart it.
        if (ObscuredPrefs.GetInt("tutorial_garage") == 0)
        {
            GameManager.Instance.guiElements.inputBlocker.SetActive(true);
            Invoke("GripUp", 1f);
            Invoke("SuspUp", 1.5f);
            Invoke("BrakeUp", 2f);
            Invoke("AccelUp", 2.5f);
            Invoke("SpeedUp", 3f);
            Invoke("OpenTutorial", 3.5f);
            ObscuredPrefs.SetInt("tutorial_garage", 1);
        }
    }

    /// <summary>
    /// Leaves the garage either to the cars view, when backToCars is set, or back to the page that
    /// was open before FadeIn.
    /// </summary>
    public void GoBack()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
        if (backToCars)
        {
            backToCars = false;

            // The garage fades out first, and the cars view opens 0.1 s later through the
            // name-based Invoke.
            FadeOut();
            Invoke("OpenCars", 0.1f);
        }
        else
        {
            if (GameManager.Instance.currentGameMode != GameManager.GameMode.Arcade)
            {
                GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
                GameManager.Instance.guiElements.effectsVignette.FadeOut();
            }
            GameManager.Instance.guiElements.effectsBGWindow.FadeOut();

            // Restores the previous page and its scroll position. The position is stored on the
            // shared GUI elements and passed as an int.
            GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
            GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);

            FadeOut();

            // Re-enables the shadows that FadeIn disabled.
            GameManager.Instance.EnableShadows();

            AkSoundEngine.PostEvent("menu_main", GameManager.Instance.gameObject);
            if (GameManager.Instance.currentGameMode != GameManager.GameMode.Arcade)
            {
                AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
            }
            AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
        }
    }

    private void OpenCars()
    {
        GameManager.Instance.guiElements.carsView.FadeIn();
    }

    // FADE AND TRANSITION
    public void FadeOut()
    {
        animator.DoFadeOut();
    }

    #region ANDROID BACK BUTTON

    /// <summary>
    /// Polls every frame. The animator is handed over so that GameManager can tell whether this
    /// screen should react, and GoBack runs when it does.
    /// </summary>
    private void Update()
    {
        GameManager.Instance.HandleAndroidBackButton(animator, delegate
        {
            GoBack();
        });
    }

    #endregion ANDROID BACK BUTTON
}
