/*
 * Runs the garage screen, where the player spends energy on five car parts (grip, suspensions,
 * brake, acceleration, speed) and pays coins to repair their wear. Button handlers change the
 * selected car's table from GameManager and the ObscuredPrefs balances, save the car, and then
 * redraw the energy, performance or repair widgets. UpdateRepairData turns the stored usage values
 * into percents and coin costs, which the repair and payment methods read back from shared fields.
 * UpdateRepairInterface sets target fill values that FixedUpdate eases the arrows and logos toward
 * while the screen is shown. FadeIn fills every widget and, on the first visit, runs a timed
 * tutorial that ends by granting energy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUIScreenGarage : MonoBehaviour 
{
    // Text containers
    [Header("Usage percent")]
    public Text gripText;
    public Text suspText;
    public Text brakeText;
    public Text accelText;
    public Text speedText;

    // Images paired with text values
    [Header("Usage logo fill")]
    public Image gripLogoFill;
    public Image suspLogoFill;
    public Image brakeLogoFill;
    public Image accelLogoFill;
    public Image speedLogoFill;

    // Arrows filled by the usage values
    [Header("Usage arrow fill")]
    public Image gripArrow;
    public Image suspArrow;
    public Image brakeArrow;
    public Image accelArrow;
    public Image speedArrow;

    // Texts showing the repair costs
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

    // Containers for the performance ticks
    [Header("Spec ticks")]
    public Transform gripTicks;
    public Transform suspTicks;
    public Transform brakeTicks;
    public Transform accelTicks;
    public Transform speedTicks;

    // Containers for the energy ticks
    [Header("Energy ticks")]
    public Transform gripEnergy;
    public Transform suspEnergy;
    public Transform brakeEnergy;
    public Transform accelEnergy;
    public Transform speedEnergy;

    // Buttons
    [Header("Add buttons")]
    public GameObject gripAdd;
    public GameObject suspAdd;
    public GameObject brakeAdd;
    public GameObject accelAdd;
    public GameObject speedAdd;

    // Buttons
    [Header("Subtract buttons")]
    public GameObject gripSubtract;
    public GameObject suspSubtract;
    public GameObject brakeSubtract;
    public GameObject accelSubtract;
    public GameObject speedSubtract;

    // Usage status of each part
    private ObscuredFloat brakePercent;
    private ObscuredFloat suspPercent;
    private ObscuredFloat gripPercent;
    private ObscuredFloat accelPercent;
    private ObscuredFloat speedPercent;

    // Points set by the configuration
    private ObscuredFloat gripSetupPercent;
    private ObscuredFloat suspSetupPercent;
    private ObscuredFloat brakeSetupPercent;
    private ObscuredFloat accelSetupPercent;
    private ObscuredFloat speedSetupPercent;

    // Repair cost of each part
    private ObscuredInt gripCost;
    private ObscuredInt suspCost;
    private ObscuredInt brakeCost;
    private ObscuredInt accelCost;
    private ObscuredInt speedCost;

    // Used to optimize animations
    private float gripTempFill;
    private float suspTempFill;
    private float brakeTempFill;
    private float accelTempFill;
    private float speedTempFill;

    // Sprites
    [Header("Tick sprites")]
    public Sprite tick_orange;
    public Sprite tick_green;
    public Sprite tick_empty;
    public Sprite tick_vial;

    // Reference text
    [Header("Texts")]
    public Text textVigogreen;
    public Text textRepair;
    public Text[] textsFull;

    // Reference handles
    [HideInInspector]
    public GameObject animationHandle; GUIAnimator animator;

    // Repair calculation
    [HideInInspector] public ObscuredInt totalRepairCost = 0;
    /// <summary>
    /// UpdateRepairData rewrites both totals on every call. totalStatusPercent is the plain mean of
    /// the five usage percents: for example, 1, 1, 0.5, 0.8 and 0.7 average to 0.8.
    /// </summary>
    [HideInInspector] public ObscuredFloat totalStatusPercent = 1.0f;

    /// <summary>
    /// The five repairable parts, used to select which cost field to charge and which usage key to
    /// reset.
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

    /// <summary>
    /// Scratch value shared by PaySinglePart and RepairWithCoins; each sets it from a per-part cost
    /// field just before charging it.
    /// </summary>
    private ObscuredInt currentCost = 0;

    /// <summary>
    /// Text is localized in Start, after Awake has already resolved the animator.
    /// </summary>
    private void Start () 
    {
        Localize();
    }

    /// <summary>
    /// Fills the energy label, the repair label and every "full" label from LanguageManager,
    /// upper-cased; an empty textsFull array just skips the loop.
    /// </summary>
    private void Localize()
    {
        textVigogreen.text = LanguageManager.Instance.GetLocalizedString("pr_label_energy").ToUpper();
        textRepair.text = LanguageManager.Instance.GetLocalizedString("pr_garage_repair").ToUpper();

        for (int i = 0; i < textsFull.Length; i++)
        {
            textsFull[i].text = LanguageManager.Instance.GetLocalizedString("full").ToUpper();
        }
    }

    /// <summary>
    /// Resolves the animation handle by its direct child name, so a renamed child breaks it.
    /// Update, FixedUpdate and FadeOut all read animator, so this must run before any of them.
    /// </summary>
    private void Awake()
    {
        animationHandle = transform.FindChild("AnimationHandle").gameObject;
        animator = animationHandle.GetComponent<GUIAnimator>();
    }

    /// <summary>
    /// The ten Up/Down handlers only choose the part key that SetupPart combines into the "setup_"
    /// table key ("speed" gives "setup_speed").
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
    /// Moves one energy point between the player's pool in ObscuredPrefs and the chosen part's
    /// setup value. It then saves the car and repaints the energy ticks and buttons.
    /// </summary>
    private void SetupPart(string part, bool increment)
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        // =======================
        // EDITING THE ENERGY PART
        // =======================

        if(increment) // If the value is supposed to be increased
        {
            // An increase needs at least one energy point and a setup value below 15. For example,
            // with user_energy 2 and setup_grip 14, grip becomes 15 and energy drops to 1; a
            // further tap then only logs.
            if(ObscuredPrefs.GetInt("user_energy") > 0 && (int) (double) selectedCar["setup_" + part] < 15) // If there's enough energy and the setup part is less than the max
            {
                selectedCar["setup_" + part] = (int)(double) selectedCar["setup_" + part] + 1;
                ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") - 1);
            }
            else
            {
                GameManager.Instance.Log("No Energy available, or car part already maxed out! Please check for Energy before calling this function.");
            }
        }
        else // Item is decreasing
        {
            // A decrease always gives one point back to the pool and adds one to
            // log_energyAbsolute. This method has no lower bound of its own; CalculateEnergyTicks
            // disables the subtract button when the value cannot drop.
            selectedCar["setup_" + part] = (int) (double) selectedCar["setup_" + part] - 1;
            ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + 1);
            ObscuredPrefs.SetInt ("log_energyAbsolute", ObscuredPrefs.GetInt ("log_energyAbsolute") + 1);
        }

        // The car is saved in both branches, even when nothing changed, and the interface is
        // redrawn from the saved table.
        GameManager.Instance.SaveCar(selectedCar);
        UpdateEnergyInterface();
    }

    /// <summary>
    /// Each single-part repair handler first reads the part's raw usage. A value of zero means
    /// there is nothing to repair, so it returns without the click sound or any charge.
    /// </summary>
    public void RepairSpeed()
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        if ((int)(double) selectedCar["usage_speed"] == 0)
            return;

        RepairWithCoins(Part.Speed);
    }

    public void RepairAccel()
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        if ((int)(double) selectedCar["usage_accel"] == 0)
            return;

        RepairWithCoins(Part.Acceleration);
    }

    public void RepairGrip()
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        if ((int)(double) selectedCar["usage_grip"] == 0)
            return;

        RepairWithCoins(Part.Grip);
    }

    public void RepairSusp()
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        if ((int)(double) selectedCar["usage_susp"] == 0)
            return;

        RepairWithCoins (Part.Suspensions);
    }

    public void RepairBrake()
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        if ((int)(double) selectedCar["usage_brake"] == 0)
            return;

        RepairWithCoins (Part.Brake);
    }

    /// <summary>
    /// Charges all five parts using the costs last computed by UpdateRepairData, so those fields
    /// must already be current (FadeIn fills them through UpdateRepairInterface). It then zeroes
    /// every usage, redraws the repair widgets, and refreshes the bottom bar.
    /// </summary>
    public void RepairAll()
    {
        // This function uses a different approach to pay for the repairs
        PaySinglePart (Part.Acceleration);
        PaySinglePart (Part.Brake);
        PaySinglePart (Part.Grip);
        PaySinglePart (Part.Speed);
        PaySinglePart (Part.Suspensions);

        // We call this function since off the update data function evaluates the total repair cost
        DoRepairAll();

        UpdateRepairInterface();

        GoogleAnalyticsV4.instance.LogEvent("Purchase", "Repair all", GameManager.Instance.GetPlayerLevel().ToString(), 0);
        GameManager.Instance.guiElements.bottomBar.Refresh();
    }

    /// <summary>
    /// Subtracts one part's cost from user_coins and adds it to the log_repairAbsolute running
    /// total. It does not compare the cost against the balance.
    /// </summary>
    private void PaySinglePart(Part repairPart)
    {
        // Sets the cost associated with the event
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

        ObscuredPrefs.SetInt ("user_coins", ObscuredPrefs.GetInt ("user_coins") - currentCost);

        // Saves the absolute value of in-game coins the user has repaired
        ObscuredPrefs.SetInt ("log_repairAbsolute", ObscuredPrefs.GetInt ("log_repairAbsolute") + currentCost);
    }

    /// <summary>
    /// Sets all five usage keys to 0 in one save, then recomputes percents and costs so later reads
    /// see the repaired car.
    /// </summary>
    private void DoRepairAll()
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        selectedCar ["usage_speed"] = 0;
        selectedCar ["usage_accel"] = 0;
        selectedCar ["usage_grip"] = 0;
        selectedCar ["usage_susp"] = 0;
        selectedCar ["usage_brake"] = 0;

        GameManager.Instance.SaveCar (selectedCar);
        UpdateRepairData();
    }

    /// <summary>
    /// Charges one part's repair only when user_coins covers its current cost. The usage reset
    /// happens inside DoRepair, started as a coroutine.
    /// </summary>
    public void RepairWithCoins(Part repairPart)
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        // The cost comes from the fields filled by the last UpdateRepairData, not from a fresh
        // calculation.
        switch(repairPart)
        {
            case Part.Speed : currentCost = speedCost; break;
            case Part.Acceleration : currentCost = accelCost; break;
            case Part.Grip : currentCost = gripCost; break;
            case Part.Suspensions : currentCost = suspCost; break;
            case Part.Brake : currentCost = brakeCost; break;
        }

        // Coins are taken and the usage value is reset in DoRepair at once; the car shows the old
        // wear until the interface is redrawn 0.1 s later.
        if (ObscuredPrefs.GetInt ("user_coins") >= currentCost) 
        {
            ObscuredPrefs.SetInt ("user_coins", ObscuredPrefs.GetInt ("user_coins") - currentCost);
            
            // Saves the absolute value of in-game coins the user has repaired
            ObscuredPrefs.SetInt ("log_repairAbsolute", ObscuredPrefs.GetInt ("log_repairAbsolute") + currentCost);

            // The top bar shows the new balance at once, before the delayed interface redraw in
            // DoRepair.
            GameManager.Instance.guiElements.topBar.RefreshCoins();

            GoogleAnalyticsV4.instance.LogEvent("Purchase", "Repair " + repairPart.ToString(), GameManager.Instance.GetPlayerLevel().ToString(), 0);

            StartCoroutine(DoRepair(repairPart));
        } 
        else 
        {
            // When coins are short, the top bar's SelectCoins is called, except in the SingleRace,
            // Challenge and Tournament modes, where nothing happens.
            if(GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace
                && GameManager.Instance.currentGameMode != GameManager.GameMode.Challenge
                && GameManager.Instance.currentGameMode != GameManager.GameMode.Tournament)
                    GameManager.Instance.guiElements.topBar.SelectCoins();
        }
    }

    /// <summary>
    /// The usage value is set to zero and saved at payment, so a second tap finds the part
    /// repaired; the repair sound and the interface follow 0.1 s later.
    /// </summary>
    private IEnumerator DoRepair(Part repairPart)
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        switch (repairPart) 
        {
            case Part.Speed : selectedCar["usage_speed"] = 0; break;
            case Part.Acceleration : selectedCar["usage_accel"] = 0; break;
            case Part.Grip : selectedCar["usage_grip"] = 0; break;
            case Part.Suspensions : selectedCar["usage_susp"] = 0; break;
            case Part.Brake : selectedCar["usage_brake"] = 0; break;
        }
        
        GameManager.Instance.SaveCar(selectedCar);

        yield return new WaitForSeconds(0.1f);

        AkSoundEngine.PostEvent("repair_play", GameManager.Instance.gameObject);

        // UpdateRepairInterface already calls UpdateRepairData, so the following call recomputes
        // the same values a second time.
        UpdateRepairInterface();
        UpdateRepairData();
    }

    /// <summary>
    /// Converts the five raw usage values into percents with GameManager.ConvertUsageValue and each
    /// part's resistance. It then derives each part's coin cost and the totals. A percent of 1
    /// counts as fully intact elsewhere in this class.
    /// </summary>
    public void UpdateRepairData()
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        gripPercent = GameManager.Instance.ConvertUsageValue((int)(double) selectedCar["usage_grip"], GameManager.Instance.resistance_grip);
        suspPercent = GameManager.Instance.ConvertUsageValue((int)(double) selectedCar["usage_susp"], GameManager.Instance.resistance_susp);
        brakePercent = GameManager.Instance.ConvertUsageValue((int)(double) selectedCar["usage_brake"], GameManager.Instance.resistance_brake);
        accelPercent = GameManager.Instance.ConvertUsageValue((int)(double) selectedCar["usage_accel"], GameManager.Instance.resistance_accel);
        speedPercent = GameManager.Instance.ConvertUsageValue((int)(double) selectedCar["usage_speed"], GameManager.Instance.resistance_speed);

        totalStatusPercent = ((float) speedPercent + (float) accelPercent + (float) gripPercent + (float) brakePercent + (float) suspPercent) / 5;

        // Calculating repair cost multiplier
        float multiplier = 1f;
            
        // Car IDs are compared as strings, so the stored integer selection is turned into text to
        // match Car.ID.
        string currentSelectedCar = ObscuredPrefs.GetInt("user_selectedCar").ToString();

        // The multiplier stays at 1 when the car list is null or no car has a matching ID.
        if(GameManager.Instance.availableCars != null)
        {
            foreach(GameObject entry in GameManager.Instance.availableCars)
            {
                Car currentCar = entry.GetComponent<Car>();
                if(currentCar.ID == currentSelectedCar)
                {
                    multiplier = currentCar.repairMultiplier;
                    break;
                }
            }
        }
        else
        {
            GameManager.Instance.Log ("Can't generate repair cost multiplier: available cars list is null.");
        }

        // The cost is the part price truncated to int, times the missing fraction, times the car
        // multiplier, with a floor of 16. For example, price 1000, percent 0.75 and multiplier 1.2
        // give 1000 × 0.25 × 1.2 = 300. A fully intact part gives 0, which is raised to 16.
        gripCost = Mathf.RoundToInt (Mathf.Clamp((int) GameManager.Instance.car_price_grip * (1 - gripPercent) * multiplier, 16f, Mathf.Infinity));
        suspCost = Mathf.RoundToInt (Mathf.Clamp((int) GameManager.Instance.car_price_susp * (1 - suspPercent) * multiplier, 16f, Mathf.Infinity));
        brakeCost = Mathf.RoundToInt (Mathf.Clamp((int) GameManager.Instance.car_price_brake * (1 - brakePercent) * multiplier, 16f, Mathf.Infinity));
        accelCost = Mathf.RoundToInt (Mathf.Clamp((int) GameManager.Instance.car_price_accel * (1 - accelPercent) * multiplier, 16f, Mathf.Infinity));
        speedCost = Mathf.RoundToInt (Mathf.Clamp((int) GameManager.Instance.car_price_speed * (1 - speedPercent) * multiplier, 16f, Mathf.Infinity));

        // The sum of the five rounded costs, so it always equals what RepairAll charges through
        // PaySinglePart.
        totalRepairCost = (int) speedCost + (int) accelCost + (int) gripCost + (int) suspCost + (int) brakeCost;
    }

    /// <summary>
    /// Paints each stat's tick children for the selected car: ticks at indexes below the car's stat
    /// turn orange and the rest turn empty. Grip ticks follow car.steer. If no car matches, nothing
    /// changes.
    /// </summary>
    private void UpdatePerformanceInterface()
    {
        string selectedCar = ObscuredPrefs.GetInt("user_selectedCar").ToString();
        foreach(GameObject availableCar in GameManager.Instance.availableCars)
        {
            Car car = availableCar.GetComponent<Car>();
            if(car.ID == selectedCar)
            {
                int counter = 0;
                // Example: with car.steer 3 and five child ticks, ticks 0 to 2 are orange and
                // ticks 3 and 4 are empty. A stat larger than the tick count just fills them all.
                foreach(Transform tick in gripTicks)
                {
                    if(counter < car.steer) tick.GetComponent<Image>().sprite = tick_orange;
                    else tick.GetComponent<Image>().sprite = tick_empty;
                    counter++;
                }

                counter = 0;
                foreach(Transform tick in suspTicks)
                {
                    if(counter < car.suspensions) tick.GetComponent<Image>().sprite = tick_orange;
                    else tick.GetComponent<Image>().sprite = tick_empty;
                    counter++;
                }

                counter = 0;
                foreach(Transform tick in brakeTicks)
                {
                    if(counter < car.brake) tick.GetComponent<Image>().sprite = tick_orange;
                    else tick.GetComponent<Image>().sprite = tick_empty;
                    counter++;
                }

                counter = 0;
                foreach(Transform tick in accelTicks)
                {
                    if(counter < car.acceleration) tick.GetComponent<Image>().sprite = tick_orange;
                    else tick.GetComponent<Image>().sprite = tick_empty;
                    counter++;
                }

                counter = 0;
                foreach(Transform tick in speedTicks)
                {
                    if(counter < car.speed) tick.GetComponent<Image>().sprite = tick_orange;
                    else tick.GetComponent<Image>().sprite = tick_empty;
                    counter++;
                }

                break;
            }
        }
    }

    /// <summary>
    /// Redraws the five energy bars and their add/subtract buttons from the saved car, then
    /// refreshes the energy count in the top bar.
    /// </summary>
    private void UpdateEnergyInterface()
    {
        Hashtable selectedCar = GameManager.Instance.GetSelectedCar();

        // Calculating the amount of points for each configuration
        CalculateEnergyTicks(selectedCar, "grip", gripEnergy, gripAdd, gripSubtract);
        CalculateEnergyTicks(selectedCar, "susp", suspEnergy, suspAdd, suspSubtract);
        CalculateEnergyTicks(selectedCar, "brake", brakeEnergy, brakeAdd, brakeSubtract);
        CalculateEnergyTicks(selectedCar, "accel", accelEnergy, accelAdd, accelSubtract);
        CalculateEnergyTicks(selectedCar, "speed", speedEnergy, speedAdd, speedSubtract);

        GameManager.Instance.guiElements.topBar.RefreshEnergy();
    }

    /// <summary>
    /// Reads the part's setup value and leftEnergy fraction and draws one vial per setup point.
    /// Only the last vial shows the partial fill. It then sets both buttons active and dims
    /// whichever cannot be used.
    /// </summary>
    private void CalculateEnergyTicks(Hashtable selectedCar, string part, Transform container, GameObject addButton, GameObject subtractButton)
    {
        int value = (int) (double) selectedCar["setup_" + part];
        float leftEnergy = (float) (double) selectedCar["leftEnergy_" + part];

        for(int i = 0; i < container.childCount; i++)
        {
            Transform tick = container.GetChild(i);

            // Example: value 3 and leftEnergy 0.4 make ticks 0 and 1 full vials, tick 2 a vial
            // filled to 0.4, and every later tick empty with zero fill.
            if(i < value)
            {
                tick.GetComponent<Image>().sprite = tick_vial;
                if(i == value - 1) tick.GetChild(0).GetComponent<Image>().fillAmount = leftEnergy;
                else tick.GetChild(0).GetComponent<Image>().fillAmount = 1f;
            }
            else
            {
                tick.GetComponent<Image>().sprite = tick_empty;
                tick.GetChild(0).GetComponent<Image>().fillAmount = 0f;
            }
        }

        // Enable both buttons by default
        subtractButton.GetComponent<Image>().color = Color.white;
        subtractButton.transform.GetChild(0).GetComponent<Button>().interactable = true;

        addButton.GetComponent<Image>().color = Color.white;
        addButton.transform.GetChild(0).GetComponent<Button>().interactable = true;

        // Disables the subtract button if the value can't be subtracted
        if(value <= 0 || (value == 1 && leftEnergy < 1)) 
        {
            // This covers a value of 0, or a value of 1 whose only vial is partly used. For
            // example, value 1 with leftEnergy 0.4 cannot be lowered, while value 1 with
            // leftEnergy 1 can.
            subtractButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.15f);
            subtractButton.transform.GetChild(0).GetComponent<Button>().interactable = false;
        }

        // Disables the add button if the part is maxed out or there's no energy left
        if(value >= 15 || ObscuredPrefs.GetInt("user_energy") <= 0) 
        {
            // 15 matches the cap in SetupPart, and the energy check reads the same user_energy
            // pref that SetupPart spends. Dimming sets alpha to 0.15 and turns off the child
            // Button.
            addButton.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.15f);
            addButton.transform.GetChild(0).GetComponent<Button>().interactable = false;
        }
    }

    /// <summary>
    /// Recomputes repair data first, so every text below uses fresh percents and costs. Each part
    /// with a percent under 1 shows its cost group, and every other part shows its "full" group
    /// instead.
    /// </summary>
    private void UpdateRepairInterface()
    {
        UpdateRepairData();

        // Setting repair values
        if((float) speedPercent < 1f)
        {
            // "N0" formats with group separators and no decimals, for example 1250 as "1,250"
            // under an English culture.
            speedCostText.text = speedCost.ToString("N0");

            speedCostGroup.SetActive (true);
            speedFullGroup.SetActive (false);
        }
        else
        {
            speedCostGroup.SetActive (false);
            speedFullGroup.SetActive (true);
        }

        if((float) accelPercent < 1f)
        {
            accelCostText.text = accelCost.ToString("N0");

            accelCostGroup.SetActive (true);
            accelFullGroup.SetActive (false);
        }
        else
        {
            accelCostGroup.SetActive (false);
            accelFullGroup.SetActive (true);
        }

        if((float) gripPercent < 1f)
        {
            gripCostText.text = gripCost.ToString("N0");

            gripCostGroup.SetActive (true);
            gripFullGroup.SetActive (false);
        }
        else
        {
            gripCostGroup.SetActive (false);
            gripFullGroup.SetActive (true);
        }

        if((float) brakePercent < 1f)
        {
            brakeCostText.text = brakeCost.ToString("N0");

            brakeCostGroup.SetActive (true);
            brakeFullGroup.SetActive (false);
        }
        else
        {
            brakeCostGroup.SetActive (false);
            brakeFullGroup.SetActive (true);
        }

        if((float) suspPercent < 1f)
        {
            suspCostText.text = suspCost.ToString("N0");

            suspCostGroup.SetActive (true);
            suspFullGroup.SetActive (false);
        }
        else
        {
            suspCostGroup.SetActive (false);
            suspFullGroup.SetActive (true);
        }

        // Above 0.5 the percent is floored and at or below 0.5 it is ceiled. So 0.997 shows 99%
        // rather than 100% while not full, and 0.003 shows 1% rather than 0%.
        if((float) speedPercent > 0.5f)
            speedText.text = Mathf.FloorToInt((float) speedPercent * 100f) + "%";
        else
            speedText.text = Mathf.CeilToInt((float) speedPercent * 100f) + "%";

        if((float) accelPercent > 0.5f)
            accelText.text = Mathf.FloorToInt((float) accelPercent * 100f) + "%";
        else
            accelText.text = Mathf.CeilToInt((float) accelPercent * 100f) + "%";

        if((float) gripPercent > 0.5f)
            gripText.text = Mathf.FloorToInt((float) gripPercent * 100f) + "%";
        else
            gripText.text = Mathf.CeilToInt((float) gripPercent * 100f) + "%";

        if((float) brakePercent > 0.5f)
            brakeText.text = Mathf.FloorToInt((float) brakePercent * 100f) + "%";
        else
            brakeText.text = Mathf.CeilToInt((float) brakePercent * 100f) + "%";

        if((float) suspPercent > 0.5f)
            suspText.text = Mathf.FloorToInt((float) suspPercent * 100f) + "%";
        else
            suspText.text = Mathf.CeilToInt((float) suspPercent * 100f) + "%";

        // These become the targets that FixedUpdate eases the arrow and logo fills toward; the
        // images are not set directly here.
        speedTempFill = (float) speedPercent;
        accelTempFill = (float) accelPercent;
        gripTempFill = (float) gripPercent;
        brakeTempFill = (float) brakePercent;
        suspTempFill = (float) suspPercent;

        GameManager.Instance.guiElements.topBar.RefreshCoins();
    }

    /// <summary>
    /// Runs only while the screen's animation object is active. Each step uses Mathf.SmoothStep
    /// with t 0.25, which smooths to 0.25² × (3 − 2 × 0.25) = 0.15625. Each fill therefore covers
    /// about 15.6% of its remaining gap per fixed step: 0 toward 1 goes 0.156, then 0.288, and so
    /// on.
    /// </summary>
    private void FixedUpdate()
    {
        if(!animator.gameObject.activeInHierarchy) return;

        // Usage arrow fill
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

    /// <summary>
    /// Starts the garage fade-out, then opens the shop on its coins tab 0.1 s later through Invoke,
    /// which looks up OpenCoins by name.
    /// </summary>
    public void SelectCoins()
    {
        FadeOut();
        Invoke("OpenCoins", 0.1f);
    }

    /// <summary>
    /// Activates the shop view before calling its FadeIn, passing this screen's object, then
    /// selects the coins tab.
    /// </summary>
    private void OpenCoins()
    {
        GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
        GameManager.Instance.guiElements.shopView.FadeIn(this.gameObject);
        GameManager.Instance.guiElements.shopView.SelectCoinsShop();
    }

    public void SelectEnergy()
    {
        FadeOut();
        Invoke("OpenEnergy", 0.1f);
    }

    private void OpenEnergy()
    {
        GameManager.Instance.guiElements.shopView.gameObject.SetActive(true);
        GameManager.Instance.guiElements.shopView.FadeIn(this.gameObject);
        GameManager.Instance.guiElements.shopView.SelectEnergyShop();
    }

    /// <summary>
    /// Shows the garage. It hides the top and bottom bars and the last opened page, starts the fade
    /// animation, and then redraws the performance, energy and repair widgets so the fills have
    /// targets. The checkerboard, vignette and start sound are skipped in Demo mode.
    /// </summary>
    public void FadeIn()
    {
        if(GameManager.Instance.currentGameMode != GameManager.GameMode.Demo)
        {
            GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
            GameManager.Instance.guiElements.effectsVignette.FadeIn();
        }

        GameManager.Instance.guiElements.topBar.FadeOut();
        GameManager.Instance.guiElements.bottomBar.FadeOut();
        GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
        
        // With DontRequireReceiver, a last page that has no FadeOut method raises no error.
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);

        // The handle must be active before DoFadeIn, and its activity also gates FixedUpdate and
        // Update.
        animationHandle.SetActive(true);
        animator.DoFadeIn();

        UpdatePerformanceInterface();
        UpdateEnergyInterface();
        UpdateRepairInterface();

        AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
        AkSoundEngine.PostEvent("menu_selection", GameManager.Instance.gameObject);

        if(!(GameManager.Instance.currentGameMode == GameManager.GameMode.Demo))
            AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);

        GameManager.Instance.guiElements.singleRaceView.repairAnimator.DoFadeOut();

        // On the first visit, input is blocked. The five Up handlers then fire half a second
        // apart, from 1 s to 3 s, and each spends one energy point only if one is available. The
        // tutorial opens at 3.5 s.
        if(ObscuredPrefs.GetInt("tutorial_garage") == 0) // The garage tutorial hasn't been shown yet
        {
            GameManager.Instance.guiElements.inputBlocker.SetActive(true);

            Invoke("GripUp", 1f);
            Invoke("SuspUp", 1.5f);
            Invoke("BrakeUp", 2f);
            Invoke("AccelUp", 2.5f);
            Invoke("SpeedUp", 3f);
            Invoke("OpenTutorial", 3.5f);

            // The flag is stored at once, so the timed sequence is not queued again on the next
            // FadeIn.
            ObscuredPrefs.SetInt("tutorial_garage", 1);
        }
    }

    /// <summary>
    /// Lifts the input block and queues four tutorial pages; only the last page gets a localized
    /// "ok" label.
    /// </summary>
    public void OpenTutorial()
    {
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_garage_1") + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_garage_2"), string.Empty, null, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_garage_3") + "\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_garage_4"), string.Empty, null, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_garage_5") + "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tut_garage_6"), string.Empty, null, string.Empty);
        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_garage_7"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
        // When the info view's callback runs, AddTutorialEnergy is invoked 0.5 s later.
        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, () => Invoke("AddTutorialEnergy", 0.5f));
    }

    /// <summary>
    /// Adds 3 energy points to the pool and repaints the top bar and the energy bars so the add
    /// buttons become usable.
    /// </summary>
    private void AddTutorialEnergy()
    {
        ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + 3);
        GameManager.Instance.guiElements.topBar.RefreshEnergy();
        UpdateEnergyInterface();
    }

    /// <summary>
    /// Leaves the garage by reversing FadeIn. The last opened page fades back in, its scroller is
    /// restored to the saved position, and the environment sound is turned back on.
    /// </summary>
    public void GoBack()
    {
        AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

        if(GameManager.Instance.currentGameMode != GameManager.GameMode.Demo)
        {
            GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
            GameManager.Instance.guiElements.effectsVignette.FadeOut();
        }

        GameManager.Instance.guiElements.effectsBGWindow.FadeOut();

        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
        GameManager.Instance.guiElements.lastOpenedPage.SendMessage("SetScrollerPosition", (int) GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);

        FadeOut();

        AkSoundEngine.PostEvent("menu_main", GameManager.Instance.gameObject);

        if(!(GameManager.Instance.currentGameMode == GameManager.GameMode.Demo))
            AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);

        AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
    }

    /// <summary>
    /// Only starts the exit animation; the widgets and saved data are left as they are.
    /// </summary>
    public void FadeOut()
    {
        animator.DoFadeOut();
    }

    /// <summary>
    /// Escape acts as back only when the screen is shown, its animation is idle at the target
    /// state, and the input blocker is off, so it does nothing during the timed tutorial.
    /// </summary>
    private void Update()
    {
        if(animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                if(!GameManager.Instance.guiElements.inputBlocker.activeSelf)
                {
                    GoBack();
                }
            }
        }
    }
}
