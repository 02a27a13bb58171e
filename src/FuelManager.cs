/*
 * Tracks the player's fuel tanks and keeps the count, the pending refill times and the purchase
 * flags in ObscuredPrefs, so they persist between sessions. Awake sets up one instance and loads
 * the end times of the free play and fast refill windows. Init then loads the queued refill
 * timestamps and starts CheckFuel once per second; CheckFuel credits refills that are due, caps
 * the count and updates the top bar. ConsumeFuel queues each new refill after the latest pending
 * one. The Buy, Activate and Refill methods change the stored values that CheckFuel, FuelAvailable
 * and ConsumeFuel read, all as integer seconds from TimeManager.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;

public class FuelManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; every later instance destroys itself, so Instance keeps pointing at
    /// the first one.
    /// </summary>
    private static bool _instantiated = false;

    [HideInInspector]
    public static FuelManager Instance = null;

    [HideInInspector]
    public ObscuredInt maxFuelTanks = 10;

    [HideInInspector]
    public ArrayList refillTimestamps = new ArrayList();
    /// <summary>
    /// Earliest refill time still in the future, recomputed on every CheckFuel pass; it stays 0
    /// when none is pending.
    /// </summary>
    private ObscuredInt nextRefillTimestamp = 0;
    private ObscuredBool halfTime = false;
    private ObscuredBool freePlay = false;

    /// <summary>
    /// End of the fast refill window; while the clock is below it, ConsumeFuel halves the refill
    /// time of new entries.
    /// </summary>
    private ObscuredInt halfTimeTimestamp = 0;
    /// <summary>
    /// End of the timed free play window, kept equal to "user_freePlayTimestamp" by Awake and
    /// ActivateFreePlay.
    /// </summary>
    private ObscuredInt freePlayTimestamp = 0;

    void Awake()
    {
        // Destroy duplicate singleton instance if needed
        if (_instantiated)
        {
            // The whole GameObject is destroyed before any assignment, so the first instance's
            // state is left untouched.
            Destroy(gameObject);
            return;
        }
        _instantiated = true;
        Instance = this;

        // Only the two window end times are loaded here; the refill queue is read in Init, so
        // CheckFuel sees queued refills only after Init has run.
        halfTimeTimestamp = ObscuredPrefs.GetInt("fuel_halfTimeTimestamp");
        freePlayTimestamp = ObscuredPrefs.GetInt("user_freePlayTimestamp");
        RecalculateMaxFuel();
    }

    void Localize()
    {
        CheckFuel();

        foreach (Text t in GameManager.Instance.guiElements.topBar.fuelQuantites)
        {

        }

        foreach (Text t in GameManager.Instance.guiElements.topBar.fuelTimers)
        {

        }

        foreach (Text t in GameManager.Instance.guiElements.topBar.halfTimeTimers)
        {

        }
    }

    public void Init()
    {
        // Stored as comma-separated seconds, e.g. "1000,1600"; an empty string means no refill is
        // pending.
        string timestampsValue = ObscuredPrefs.GetString("user_fuelTimestamps");
        if (!string.IsNullOrEmpty(timestampsValue))
        {
            string[] timestampsString = timestampsValue.Split(',');
            foreach (string s in timestampsString)
            {
                // int.Parse throws FormatException on an entry that is not a plain integer.
                // Entries are appended without clearing the list first, so a second Init call
                // would add the stored values again.
                refillTimestamps.Add(int.Parse(s));
            }
        }

        // Runs at once (delay 0) and then every second; Unity finds the method by this string
        // name.
        InvokeRepeating("CheckFuel", 0f, 1f);
    }

    public void RecalculateMaxFuel()
    {
        // Example: a base of 5 with 2 packs of 5 tanks each gives 5 + 2 * 5 = 15.
        maxFuelTanks = ObscuredPrefs.GetInt("fuel_maxQuantity") + (ObscuredPrefs.GetInt("user_fuelPacks") * ObscuredPrefs.GetInt("fuel_maxTanksForPack"));
    }

    private void CheckFuel()
    {
        // With bought unlimited play, the bar shows the unlimited label and the standard icon, and
        // the timers and half time icons are hidden. The repeating check is then cancelled, so the
        // bar is not refreshed again until CheckFuel is restarted.
        if(ObscuredPrefs.GetInt("user_fuelFreePlay") == 1)
        {
            foreach (Text t in GameManager.Instance.guiElements.topBar.fuelQuantites)
            {
                t.text = LanguageManager.Instance.GetLocalizedString("pr_shop_unlimited");
            }

            foreach (Text t in GameManager.Instance.guiElements.topBar.fuelTimers)
            {
                t.transform.parent.gameObject.SetActive(false);
            }

            foreach (GameObject t in GameManager.Instance.guiElements.topBar.halfTimeIcons)
            {
                t.SetActive(false);
            }

            foreach (Image i in GameManager.Instance.guiElements.topBar.fuelIcons)
            {
                i.sprite = GameManager.Instance.guiElements.topBar.fuelSpriteStandard;
            }

            CancelInvoke("CheckFuel");
        }
        else
        {
            int timestamp = TimeManager.Instance.GetTimestamp();
            nextRefillTimestamp = 0;
            // Trace: the queue [1000, 1600, 2200] at time 1700 removes 1000 and 1600, adds two
            // tanks and leaves nextRefillTimestamp at 2200, so the timer reads 500 seconds.
            for (int i = 0; i < refillTimestamps.Count; i++)
            {
                int t = int.Parse(refillTimestamps[i].ToString());

                // The minimum is taken over the timestamps that are not due yet, so the countdown
                // goes to the next refill and not to one removed in this pass.
                if (timestamp < t && (t < nextRefillTimestamp || nextRefillTimestamp == 0))
                {
                    nextRefillTimestamp = t;
                }

                if (timestamp >= t)
                {
                    refillTimestamps.RemoveAt(i);
                    // Stepping back keeps the loop on the element that slid into index i after
                    // RemoveAt.
                    i--;
                    ObscuredPrefs.SetInt("user_fuel", ObscuredPrefs.GetInt("user_fuel") + 1);
                    GameManager.Instance.Log("Refilled one fuel tank. Available tanks: " + ObscuredPrefs.GetInt("user_fuel") + ".");
                    // Saved after each removal, so the stored string matches the list even if a
                    // later step throws.
                    SaveTimestamps();
                }
            }

            // The clamp runs after the refills, so credits past the cap are dropped: 9 tanks plus
            // 2 due refills with a cap of 10 leaves 10.
            if (ObscuredPrefs.GetInt("user_fuel") > maxFuelTanks)
            {
                ObscuredPrefs.SetInt("user_fuel", maxFuelTanks);
            }

            // Free play time is active
            if (timestamp < freePlayTimestamp)
            {
                foreach (Text t in GameManager.Instance.guiElements.topBar.fuelQuantites)
                {
                    t.text = LanguageManager.Instance.GetLocalizedString("pr_shop_unlimited");
                }

                foreach (Text t in GameManager.Instance.guiElements.topBar.fuelTimers)
                {
                    t.transform.parent.gameObject.SetActive(true);
                    // Shows the remaining free play seconds in the slot used for the refill
                    // countdown.
                    t.text = GameManager.Instance.ConvertSecondsToRemainingTime(freePlayTimestamp - timestamp);
                }
            }

            // Normal letfover tank check
            else
            {
                foreach (Text t in GameManager.Instance.guiElements.topBar.fuelQuantites)
                {
                    // Count over cap, e.g. "7 / 10"; "N0" adds group separators to large counts.
                    t.text = ObscuredPrefs.GetInt("user_fuel").ToString("N0") + " / " + maxFuelTanks;
                }

                // Tank is not full
                if (ObscuredPrefs.GetInt("user_fuel") < maxFuelTanks)
                {
                    foreach (Text t in GameManager.Instance.guiElements.topBar.fuelTimers)
                    {
                        t.transform.parent.gameObject.SetActive(true);
                        // Counts down to the earliest pending refill found by the loop above.
                        t.text = GameManager.Instance.ConvertSecondsToRemainingTime(nextRefillTimestamp - timestamp);
                    }
                }

                // Tank is full
                else
                {
                    foreach (Text t in GameManager.Instance.guiElements.topBar.fuelTimers)
                    {
                        t.transform.parent.gameObject.SetActive(false);
                    }
                }
            }

            // Fast fuel time is active
            if (timestamp < halfTimeTimestamp)
            {
                foreach (GameObject t in GameManager.Instance.guiElements.topBar.halfTimeIcons)
                {
                    t.SetActive(true);
                }

                // Only show timers when fast refill is not permanent
                if (ObscuredPrefs.GetInt("user_fuelHalfTime") == 0)
                {
                    foreach (Text t in GameManager.Instance.guiElements.topBar.halfTimeTimers)
                    {
                        t.transform.parent.gameObject.SetActive(true);
                        // Remaining window, e.g. an end of 5000 at time 4000 shows 1000 seconds.
                        t.text = GameManager.Instance.ConvertSecondsToRemainingTime(halfTimeTimestamp - timestamp);
                    }
                }

                // Hide timer when permanent half timer is set
                else
                {
                    foreach (Text t in GameManager.Instance.guiElements.topBar.halfTimeTimers)
                    {
                        t.transform.parent.gameObject.SetActive(false);
                    }
                }
            }

            // Hide half time icons when no fast fuel is active
            else
            {
                foreach (GameObject t in GameManager.Instance.guiElements.topBar.halfTimeIcons)
                {
                    t.SetActive(false);
                }
            }

            // Change fuel icons depending on tank size
            if (ObscuredPrefs.GetInt("user_fuelPacks") > 0)
            {
                // The XL icon appears once BuyXL has added at least one pack.
                foreach (Image i in GameManager.Instance.guiElements.topBar.fuelIcons)
                {
                    i.sprite = GameManager.Instance.guiElements.topBar.fuelSpriteXL;
                }
            }
            else
            {
                foreach (Image i in GameManager.Instance.guiElements.topBar.fuelIcons)
                {
                    i.sprite = GameManager.Instance.guiElements.topBar.fuelSpriteStandard;
                }
            }
        }
    }

    /// <summary>
    /// Checks whether a fuel tank or free play is available.
    /// </summary>
    public bool FuelAvailable()
    {
        // Tanks are available
        if (ObscuredPrefs.GetInt("user_fuel") > 0)
        {
            // The stored count is checked first. The other two cases let play start with zero
            // tanks, and ConsumeFuel then skips the deduction through IsFreePlayActive.
            return true;
        }
        // Free play is available
        if (ObscuredPrefs.GetInt("user_fuelFreePlay") == 1)
        {
            return true;
        }
        // Free play is activated
        if (TimeManager.Instance.GetTimestamp() < freePlayTimestamp)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The same two conditions as the last two checks in FuelAvailable, without the tank count.
    /// </summary>
    public bool IsFreePlayActive()
    {
        // Bought unlimited play ("user_fuelFreePlay") or a running free play window.
        if (ObscuredPrefs.GetInt("user_fuelFreePlay") == 1 || TimeManager.Instance.GetTimestamp() < freePlayTimestamp)
        {
            return true;
        }
        return false;
    }

    public void ConsumeFuel()
    {
        // During free play no tank is taken and no refill is queued.
        if (IsFreePlayActive())
        {
            return;
        }

        // Remove one tank
        if (ObscuredPrefs.GetInt("user_fuel") > 0)
        {
            ObscuredPrefs.SetInt("user_fuel", ObscuredPrefs.GetInt("user_fuel") - 1);

            // Calculate new timestamp
            int last = 0;

            // If there are timestamps, get the latest one
            if (refillTimestamps.Count > 0)
            {
                // Refills are chained: a new one is due a full refill time after the latest
                // pending one, not after the current time.
                for (int i = 0; i < refillTimestamps.Count; i++)
                {
                    int t = int.Parse(refillTimestamps[i].ToString());

                    if (t > last)
                    {
                        last = t;
                    }
                }
            }
            // If this is the first timestamp to add, use the current time
            else
            {
                // With an empty queue, the countdown starts from the current time.
                last = TimeManager.Instance.GetTimestamp();
            }

            // Add amount of seconds to refill to the latest timestamp to get the new timestamp
            ObscuredInt refillTime = ObscuredPrefs.GetInt("fuel_refillTime");

            // If permanent half timer is set or fuel half timer is enabled - Otherwise use standart refill timer
            if (ObscuredPrefs.GetInt("user_fuelHalfTime") == 1 || TimeManager.Instance.GetTimestamp() < halfTimeTimestamp)
            {
                // Integer division rounds down, so 601 becomes 300. Either the permanent flag or
                // an open window halves only this new entry; entries already queued are changed by
                // SetPreviousTimestampsAsHalf.
                refillTime = refillTime / 2;
            }

            // Example: refill time 600 with queue [1000, 1600] gives 1600 + 600 = 2200, or 1600 +
            // 300 = 1900 with fast refill.
            int newTimestamp = last + refillTime;

            // Add timestamp
            refillTimestamps.Add(newTimestamp);
            SaveTimestamps();

            // The Unix epoch in UTC; adding the seconds turns the stored timestamp into a date,
            // used only for the log line.
            System.DateTime refillDate = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            refillDate = refillDate.AddSeconds(newTimestamp).ToUniversalTime();

            GameManager.Instance.Log("Consumed one fuel tank, to be refilled on " + refillDate + " (UTC time). Available tanks: " + ObscuredPrefs.GetInt("user_fuel") + ".");
        }
        else
        {
            // With zero tanks nothing is stored and the queue is unchanged.
            GameManager.Instance.Log("No fuel tanks available! Please check for fuel before calling this function.");
        }
    }

    public void BuyFreePlay()
    {
        // CheckFuel reads this flag on its next tick, switches the bar to unlimited and stops its
        // repeating call.
        ObscuredPrefs.SetInt("user_fuelFreePlay", 1);
        // Also fills the tanks to the cap and empties the refill queue.
        DoRefillAll();
        GameManager.Instance.Log("Infinite free play has been bought.");
    }

    public void ActivateFreePlay(int durationInSeconds)
    {
        int timestamp = TimeManager.Instance.GetTimestamp();
        // Reads the stored value rather than the field, then copies the stored result into the
        // field at the end so both agree.
        int previousFreePlayTimestamp = ObscuredPrefs.GetInt("user_freePlayTimestamp");

        // Free play already active
        if (previousFreePlayTimestamp > timestamp)
        {
            // Extends from the current end: an end of 1300 at time 1000 plus 600 gives 1900. An
            // expired end of 800 instead starts fresh at 1000 + 600 = 1600.
            ObscuredPrefs.SetInt("user_freePlayTimestamp", previousFreePlayTimestamp + durationInSeconds);
            GameManager.Instance.Log("" + durationInSeconds + " seconds of free play have been added to previous free play time.");
        }
        // Free play needs to be triggered
        else
        {
            ObscuredPrefs.SetInt("user_freePlayTimestamp", timestamp + durationInSeconds);
            GameManager.Instance.Log("" + durationInSeconds + " seconds of free play have started now.");
        }

        freePlayTimestamp = ObscuredPrefs.GetInt("user_freePlayTimestamp");
    }

    public void BuyHalfTime()
    {
        // The flag is set before the one-day window (86400 seconds) starts. ConsumeFuel keeps
        // halving refill times after the window ends, and CheckFuel hides the window's timer.
        ObscuredPrefs.SetInt("user_fuelHalfTime", 1);
        GameManager.Instance.Log("Infinite fast refill has been bought.");
        ActivateHalfTime(86400);
    }

    public void ActivateHalfTime(int durationInSeconds)
    {
        int timestamp = TimeManager.Instance.GetTimestamp();
        // Same extend-or-start logic as ActivateFreePlay, applied to "fuel_halfTimeTimestamp".
        int previousHalfTimeTimestamp = ObscuredPrefs.GetInt("fuel_halfTimeTimestamp");

        // Half time already active
        if (previousHalfTimeTimestamp > timestamp)
        {
            ObscuredPrefs.SetInt("fuel_halfTimeTimestamp", previousHalfTimeTimestamp + durationInSeconds);
            GameManager.Instance.Log("" + durationInSeconds + " seconds of fast refill have been added to previous fast refill time.");
        }
        // Half time needs to be triggered
        else
        {
            ObscuredPrefs.SetInt("fuel_halfTimeTimestamp", timestamp + durationInSeconds);
            GameManager.Instance.Log("" + durationInSeconds + " seconds of fast refill have started now.");
        }

        halfTimeTimestamp = ObscuredPrefs.GetInt("fuel_halfTimeTimestamp");
        // Runs on each activation, including one that extends an open window, so each call moves
        // every queued refill earlier again.
        SetPreviousTimestampsAsHalf();
    }

    public void BuyXL()
    {
        // Packs accumulate; each one raises the cap by "fuel_maxTanksForPack".
        ObscuredPrefs.SetInt("user_fuelPacks", ObscuredPrefs.GetInt("user_fuelPacks") + 1);
        // The cap is recomputed before DoRefillAll, so the fill uses the new, larger cap.
        RecalculateMaxFuel();
        DoRefillAll();
        GameManager.Instance.Log("XL sized fuel tank has been bought.");
    }

    private void SetPreviousTimestampsAsHalf()
    {
        // Builds a new list instead of changing entries inside foreach, which would invalidate the
        // enumerator.
        ArrayList temp = new ArrayList();
        int count = 0;

        // foreach unboxes each element as int, so every entry must be a boxed int, as Init and
        // ConsumeFuel add them.
        foreach (int i in refillTimestamps)
        {
            // Moves each refill earlier by half the stored refill time, using float division and
            // then truncating toward zero. With 600, 2200 becomes 1900; with 601, 2200 - 300.5 =
            // 1899.5, cast to 1899.
            temp.Add((int)(i - (ObscuredPrefs.GetInt("fuel_refillTime") / 2f)));
            count++;
        }

        refillTimestamps = temp;
        SaveTimestamps();

        if (count > 0)
        {
            GameManager.Instance.Log("" + count + " previous refill timestamps were updated to refill in half the time.");
        }
    }

    private void SaveTimestamps()
    {
        // Builds "a,b,c" with no trailing comma. An empty list stores an empty string, which Init
        // reads back as no refills.
        string saveString = string.Empty;

        for (int i = 0; i < refillTimestamps.Count; i++)
        {
            int t = int.Parse(refillTimestamps[i].ToString());

            saveString += t.ToString();

            if (i < refillTimestamps.Count - 1)
            {
                saveString += ",";
            }
        }

        ObscuredPrefs.SetString("user_fuelTimestamps", saveString);
    }

    /// <summary>
    /// Refills one tank at the moment.
    /// </summary>
    public void DoRefillOne()
    {
        // Remove last timestamp
        if (refillTimestamps.Count > 0)
        {
            // Finds the latest refill, the one furthest from being due, so the earlier ones keep
            // their times. Because the search starts at 0, an entry only wins if it is positive.
            int last = 0;
            int id = 0;
            for (int i = 0; i < refillTimestamps.Count; i++)
            {
                // A direct cast unboxes the element, which relies on it being a boxed int.
                int t = (int)refillTimestamps[i];

                if (t > last)
                {
                    last = t;
                    id = i;
                }
            }

            refillTimestamps.RemoveAt(id);
        }

        // Saves and adds a tank even when no refill was queued, so the count can exceed the cap
        // until the next CheckFuel clamps it.
        SaveTimestamps();

        // Add one fuel tank
        ObscuredPrefs.SetInt("user_fuel", ObscuredPrefs.GetInt("user_fuel") + 1);
    }

    public void DoRefillAll()
    {
        ObscuredPrefs.SetInt("user_fuel", maxFuelTanks);
        refillTimestamps.Clear();
        SaveTimestamps();
    }
}
