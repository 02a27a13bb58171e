/*
 * Builds the racing grid for the current game mode, runs the start countdown, and turns the
 * player's finish into saved results. InitGrid copies GameManager's car prefabs into working lists
 * and sets the lighting season. For each racer it spawns the vehicle prefab, parents a car model
 * under its "Car_Collider" child and sets CarBehavior up as human or AI. BeginRace starts the
 * engines and drives Countdown once a second; the fourth tick calls GreenLight, which lets cars
 * drive and starts ghosts, fuel use and obstacles. PlayerFinished then writes times, stars, prizes
 * and tournament standings to ObscuredPrefs and schedules the finish screen, log upload and login.
 * carModels, carScripts and playerCarBehavior carry state between these phases, so InitGrid has to
 * run before BeginRace or BeginSimulation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using SuperSplines;
using UnityEngine.UI;
using System.Globalization;

/// <summary>
/// Invoke, InvokeRepeating and CancelInvoke below name this class's methods by string, so renaming
/// any of those methods stops the scheduled call without a compile error.
/// </summary>
public class RaceManager : MonoBehaviour
{

    // single player prefabs
    public GameObject vehicle;
    /// <summary>
    /// Index 0 is the spawn point for the one-car modes and for every Simulation car; SingleRace
    /// spawns slot i at index i + 1, so it needs at least racers + 1 entries. RemovePositions
    /// destroys every entry above index 0.
    /// </summary>
    public GameObject[] startPositions;
    /// <summary>
    /// racers is 4 until InitGrid sets it for the mode. demoRacers is how many cars Demo mode
    /// places on the spline. startCount is the Countdown step, reset to 0 in BeginRace.
    /// </summary>
    int racers = 4, demoRacers = 3, startCount;
    /// <summary>
    /// The human car's behavior, set in every mode except Demo and Simulation; BeginRace hands it
    /// to the pause manager.
    /// </summary>
    CarBehavior playerCarBehavior;
    /// <summary>
    /// Only Challenge mode creates this component, so it stays null elsewhere; GreenLight and
    /// StopObstacles both test it first.
    /// </summary>
    ObstaclesManager obstacleHandler;
    /// <summary>
    /// Assigned only when the scene has an object named "Ghost". GreenLight checks it before
    /// starting.
    /// </summary>
    GhostBehavior ghost;
    public ArrayList carObstacles = new ArrayList();
    /// <summary>
    /// Holds every available car prefab for this InitGrid call. Each mode copies some or all of it
    /// into carModels.
    /// </summary>
    ArrayList carModelsTemp = new ArrayList();
    /// <summary>
    /// The pool that opponents are drawn from. GetRandomModel removes what it draws, so the pool
    /// shrinks and the same opponent model is not drawn twice.
    /// </summary>
    ArrayList carModels = new ArrayList();
    /// <summary>
    /// One entry per spawned racer; BeginRace, GreenLight and the player-mark methods loop over it.
    /// Demo mode does not assign it.
    /// </summary>
    public CarBehavior[] carScripts;
    int tempDifficulty;
    float tempWear;
    /// <summary>
    /// Stars already saved for the selected track. In SingleRace it also fixes the player's slot at
    /// racers - trackStars - 1, and PlayerFinished re-reads it as the "previous stars" value.
    /// </summary>
    int tempEnergy, trackStars;

    /// <summary>
    /// The branches cover SingleRace, Challenge, Tournament, Demo, Simulation and Tutorial. Any
    /// other mode only gets the list reset, the finish-stage check, the cleared last-race values
    /// and the delayed lighting call at the end.
    /// </summary>
    public void InitGrid()
    {

        // Both lists are cleared first, so a second call starts again from the full car list and
        // not from a pool that GetRandomModel has already shrunk.
        carModels.Clear(); carModelsTemp.Clear();
        foreach (GameObject obj in GameManager.Instance.availableCars)
        {
            carModelsTemp.Add(obj);
        }

        // Runs before any mode branch: one-lap, one-way tracks lose their "FinishStage" child
        // here.
        VerifyFinishStage();

        // -1 means "no result yet". PlayerFinished overwrites all three only when the time passes
        // the minimum-time check.
        GameManager.Instance.lastRacePos = -1;
        GameManager.Instance.lastRaceRecord = -1;
        GameManager.Instance.lastRaceTime = -1f;

        // If nothing named "Ghost" is found, ghost keeps whatever value it already had.
        if (GameObject.Find("Ghost"))
        {
            ghost = GameObject.Find("Ghost").GetComponent<GhostBehavior>();
        }

        if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
        {

            // get data from selected car
            Hashtable car = GameManager.Instance.GetSelectedCar();
            // The hashtable holds boxed doubles, so each value is unboxed as double and then
            // truncated to int. A direct (int) cast of the boxed object would throw
            // InvalidCastException. Each usage value is paired with its own resistance setting.
            float usageGrip = GameManager.Instance.ConvertUsageValue((int)(double)car["usage_grip"], GameManager.Instance.resistance_grip);
            float usageSusp = GameManager.Instance.ConvertUsageValue((int)(double)car["usage_susp"], GameManager.Instance.resistance_susp);
            float usageBrake = GameManager.Instance.ConvertUsageValue((int)(double)car["usage_brake"], GameManager.Instance.resistance_brake);
            float usageAccel = GameManager.Instance.ConvertUsageValue((int)(double)car["usage_accel"], GameManager.Instance.resistance_accel);
            float usageSpeed = GameManager.Instance.ConvertUsageValue((int)(double)car["usage_speed"], GameManager.Instance.resistance_speed);
            // Plain average of the five converted values. For example, 0.8, 0.6, 1.0, 0.9 and 0.7
            // sum to 4.0 and give 0.8. It is only written to the log key below.
            float carResistance = (usageSpeed + usageAccel + usageGrip + usageBrake + usageSusp) / 5f;
            // Sum of the five setup levels; for example, setups 2, 3, 1, 0 and 4 give 10. It is
            // only stored as log_lastCarEnergy.
            int carEnergyCost = (int)(double)car["setup_grip"] + (int)(double)car["setup_susp"] + (int)(double)car["setup_brake"] + (int)(double)car["setup_accel"] + (int)(double)car["setup_speed"];

            ObscuredPrefs.SetFloat("log_lastCarWear", carResistance);
            ObscuredPrefs.SetInt("log_lastCarEnergy", carEnergyCost);

            // palette
            if (GameManager.Instance.lastPalette < 0)
            {
                // A negative palette means none has been picked. The integer Random.Range excludes
                // its upper bound, so this yields 0 or 1, and the choice stays in GameManager for
                // later single races.
                GameManager.Instance.lastPalette = Random.Range(0, 2);
            }

            LightingManager lmSM = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            // Palette 0 gives summer and any other value gives autumn.
            if (GameManager.Instance.lastPalette == 0)
            {
                lmSM.season = LightingManager.Season.Summer;
            }
            else
            {
                lmSM.season = LightingManager.Season.Autumn;
            }
            // Only the season and the apply flag are set here; the lighting pass itself runs 0.2 s
            // after InitGrid through SetupLightingManager.
            lmSM.apply = true;

            // if set up, grab player data
            PrepareLapsInterface();

            // get track stars
            trackStars = ObscuredPrefs.GetInt("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_stars");

            // get player model from selected car
            int carSMindex = 0;
            GameObject carSM = null;
            // Finds the prefab whose Car.ID string equals the stored selected-car int written as
            // text.
            for (int i = 0; i < carModelsTemp.Count; i++)
            {
                GameObject o = (GameObject)carModelsTemp[i];
                if (o.GetComponent<Car>().ID == (ObscuredString)ObscuredPrefs.GetInt("user_selectedCar").ToString())
                {
                    carSM = o;
                    carSMindex = i;
                    break;
                }
            }
            // Removes the player's model so it can't also be drawn as an opponent. If no ID
            // matched, carSMindex is still 0 and the first entry is removed.
            carModelsTemp.RemoveAt(carSMindex);

            // randomize opponents
            int playerCarID = ObscuredPrefs.GetInt("user_selectedCar");
            // The opponent pool skips Special-category cars, gift cars and cars whose numeric ID
            // is 250 or more away from the player's. With player ID 400, IDs 151 to 649 stay and
            // 150 or 650 are dropped.
            foreach (GameObject model in carModelsTemp)
            {

                // skip if too different
                Car c = model.GetComponent<Car>();
                if (c.category == Car.CATEGORY.Special)
                    continue;
                if (c.gift)
                    continue;
                // int.Parse throws FormatException if a car ID is not a plain integer.
                if (int.Parse(c.ID) <= playerCarID - 250 || int.Parse(c.ID) >= playerCarID + 250)
                    continue;
                carModels.Add(model);
            }

            // amount of racers
            racers = (int)GameManager.Instance.selectedTrack.trackOpponents + 1;
            // One slot per racer: the track's opponents plus the player.
            carScripts = new CarBehavior[racers];

            // sort malus opponents
            int amtOfMalusOpponents = 0;

            // The player's total stars pick the difficulty line below and are also logged as
            // log_lastDiff.
            ObscuredInt currentUserStars = ObscuredPrefs.GetInt("user_stars");
            ObscuredPrefs.SetInt("log_lastDiff", currentUserStars);

            // player chance of winning
            float victoryChance;
            // A fresh roll in 0..1 is replaced by GameManager.previousProbability whenever that is
            // 0 or more, and the result is written back. Once a roll is stored, later races reuse
            // it until that value is set negative again.
            victoryChance = Random.Range(0f, 1f);
            if (GameManager.Instance.previousProbability >= 0)
            {
                victoryChance = GameManager.Instance.previousProbability;
            }
            GameManager.Instance.previousProbability = victoryChance;

            string diffToRead;
            string[] levels = GameManager.Instance.difficultyLevels.text.Split("\n"[0]);
            diffToRead = levels[Mathf.Clamp((int)currentUserStars, 0, levels.Length - 1)];

            // calculate player initial help
            float helpValue = Mathf.Clamp01(1f - Mathf.Sqrt(GameManager.Instance.guiElements.userView.CalculatePlayerPerformance(false)));
            // Help is 1 minus the square root of the player's performance, clamped to 0..1 and
            // rounded to three decimals. For example, performance 0.49 gives 1 - 0.7 = 0.3.
            helpValue = (float)System.Math.Round((decimal)helpValue, 3, System.MidpointRounding.AwayFromZero);
            GameManager.Instance.Log("Help value: " + helpValue + ".");
            // maximum of add until 19 stars
            float helpAdd = (1f - helpValue) / 18f * Mathf.Clamp(18 - (int)currentUserStars, 0, 19);
            // helpAdd closes one eighteenth of the remaining gap to 1 for each star below 18. Help
            // 0.3 with 6 stars adds 0.7 / 18 × 12 ≈ 0.467, giving about 0.767; at 18 stars or more
            // nothing is added.
            if (helpAdd > 0)
            {
                helpValue = Mathf.Clamp01(helpValue + helpAdd);
                GameManager.Instance.Log("Help added: " + helpAdd + ".");
            }
            // Stored for the player; every AI opponent also gets this same value through
            // cb.helpValue.
            ObscuredPrefs.SetFloat("user_help", helpValue);

            GameManager.Instance.Log("Reading victory chance at index " + currentUserStars + "; extracted value: " + victoryChance.ToString("F3") + ".");

            // current opponent selecting
            int currentOpp = 0;
            // These number the AIs separately within the handicapped group and the normal group;
            // the counts become AInumber.
            int malusIndex = 0, goodIndex = 0;
            // i is the grid slot. One slot goes to the player and the rest to AI cars, each
            // spawned at startPositions[i + 1].
            for (int i = 0; i < racers; i++)
            {

                // instantiate car
                GameObject racer;
                racer = (GameObject)Instantiate(vehicle, startPositions[i + 1].transform.position, startPositions[i + 1].transform.rotation);
                racer.transform.parent = null;

                // get script
                carScripts[i] = racer.GetComponent<CarBehavior>();

                // add model
                GameObject chas;
                // FindChild looks up a direct child by name. The vehicle prefab needs a child
                // called "Car_Collider", or .gameObject throws NullReferenceException.
                chas = racer.transform.FindChild("Car_Collider").gameObject;
                GameObject mod;

                // determine model from "previous opponents"
                mod = null;
                // The player's slot is racers - trackStars - 1: with 4 racers, 0 stars gives slot
                // 3 and 2 stars gives slot 1. Opponents replay previousOpponents in order when
                // that list has entries, and otherwise draw at random.
                if (i == racers - trackStars - 1)
                {
                    mod = Instantiate(carSM);
                }
                else if (GameManager.Instance.previousOpponents.Count > 0)
                {
                    // currentOpp indexes previousOpponents, so the list needs at least one entry
                    // per opponent. A stored ID missing from carModels falls back to a random
                    // model.
                    mod = GetModelWithName((string)GameManager.Instance.previousOpponents[currentOpp]);
                }
                else
                {
                    mod = GetRandomModel();
                }
                // The model sits under the collider with zero local position and rotation and unit
                // scale, so it lines up exactly with the physics body it rides on.
                mod.transform.parent = chas.transform;
                mod.transform.localPosition = Vector3.zero;
                mod.transform.localScale = Vector3.one;
                mod.transform.localEulerAngles = Vector3.zero;
                mod.name = "Car_Model";

                // check if player or opponent
                if (i == racers - trackStars - 1)
                {
                    // player
                    playerCarBehavior = racer.GetComponent<CarBehavior>();
                    // The player starts its calculations with no delay, and the AI flag and start
                    // time are set before Init reads them.
                    playerCarBehavior.AI = false;
                    playerCarBehavior.calcStartTime = 0f;
                    racer.name = "Car_HUMAN";
                    playerCarBehavior.Init();
                }
                else
                {
                    // ai
                    CarBehavior cb;
                    cb = racer.GetComponent<CarBehavior>();
                    cb.AI = true;
                    cb.hasMalus = false;
                    // The AI start delay grows by 0.06 per grid slot: slot 0 waits 0.06 and slot 2
                    // waits 0.18. It uses the slot index, not the opponent count.
                    cb.calcStartTime = 0.06f + i * 0.06f;
                    // CPU names count opponents from 1 in spawn order, skipping the player's slot.
                    racer.name = "Car_CPU_" + (currentOpp + 1);

                    cb.helpValue = helpValue;

                    // The count of opponents handled so far picks the threshold field: the first
                    // opponent uses field 2, the second field 1, the third field 0. A fourth or
                    // later opponent matches no case, so it keeps hasMalus false and its existing
                    // AInumber.
                    switch (amtOfMalusOpponents)
                    {

                        case 0:
                            // put malus on cpu fairly
                            float firstThreshold = float.Parse(diffToRead.Split(","[0])[2], CultureInfo.InvariantCulture);
                            // A roll at or below the threshold handicaps this opponent. With the
                            // line "0.2,0.5,0.8" and a chance of 0.6, the first opponent (0.8)
                            // gets a malus and the second (0.5) and third (0.2) do not. A lower
                            // roll therefore handicaps more opponents.
                            if (victoryChance <= firstThreshold)
                            {
                                GameManager.Instance.Log(racer.name + " has low victory chance (" + victoryChance.ToString("F3") + " out of " + firstThreshold + ").");
                                // The first handicapped opponent gets AInumber 0 and the next one
                                // 1; normal opponents count separately through goodIndex.
                                cb.hasMalus = true;
                                cb.AInumber = malusIndex;
                                malusIndex++;
                            }
                            else
                            {
                                GameManager.Instance.Log(racer.name + " has high victory chance (" + victoryChance.ToString("F3") + " out of " + firstThreshold + ").");
                                cb.hasMalus = false;
                                cb.AInumber = goodIndex;
                                goodIndex++;
                            }
                            break;

                        case 1:
                            // put malus on cpu fairly
                            float secondThreshold = float.Parse(diffToRead.Split(","[0])[1], CultureInfo.InvariantCulture);
                            if (victoryChance <= secondThreshold)
                            {
                                GameManager.Instance.Log(racer.name + " has low victory chance (" + victoryChance.ToString("F3") + " out of " + secondThreshold + ").");
                                cb.hasMalus = true;
                                cb.AInumber = malusIndex;
                                malusIndex++;
                            }
                            else
                            {
                                GameManager.Instance.Log(racer.name + " has high victory chance (" + victoryChance.ToString("F3") + " out of " + secondThreshold + ").");
                                cb.hasMalus = false;
                                cb.AInumber = goodIndex;
                                goodIndex++;
                            }
                            break;

                        case 2:
                            // put malus on cpu fairly
                            float thirdThreshold = float.Parse(diffToRead.Split(","[0])[0], CultureInfo.InvariantCulture);
                            if (victoryChance <= thirdThreshold)
                            {
                                GameManager.Instance.Log(racer.name + " has low victory chance (" + victoryChance.ToString("F3") + " out of " + thirdThreshold + ").");
                                cb.hasMalus = true;
                                cb.AInumber = malusIndex;
                                malusIndex++;
                            }
                            else
                            {
                                GameManager.Instance.Log(racer.name + " has high victory chance (" + victoryChance.ToString("F3") + " out of " + thirdThreshold + ").");
                                cb.hasMalus = false;
                                cb.AInumber = goodIndex;
                                goodIndex++;
                            }
                            break;

                    }

                    // increase cpu selection
                    currentOpp++;
                    // Both counters rise only for AI cars, so the player's slot uses up neither a
                    // previousOpponents entry nor a threshold field.
                    amtOfMalusOpponents++;

                    // Init runs only after every AI field above has been set.
                    cb.Init();
                }

            }

        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
        {

            // One-car modes keep only startPositions[0]; every other spawn point is destroyed.
            RemovePositions();

            // NIGHT CHUNG //
            LightingManager lmLC = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            // A new 0-or-1 roll each time: autumn or winter. Unlike the SingleRace palette,
            // nothing is kept between races.
            if (Random.Range(0, 2) == 0)
                lmLC.season = LightingManager.Season.Autumn;
            else
                lmLC.season = LightingManager.Season.Winter;
            lmLC.apply = true;
            // NIGHT CHUNG //

            // if set up, grab player data
            PrepareLapsInterface();

            // prepare cars
            foreach (GameObject obj in carModelsTemp)
            {
                // Challenge uses the full car list with no category or ID filter.
                carModels.Add(obj);
            }

            // amount of racers
            racers = 1;

            // get player model from selected car
            GameObject carLC = null;
            // Same ID match as in single race: the stored selected car as text against each
            // Car.ID.
            for (int i = 0; i < carModels.Count; i++)
            {
                GameObject o = (GameObject)carModels[i];
                if (o.GetComponent<Car>().ID == (ObscuredString)ObscuredPrefs.GetInt("user_selectedCar").ToString())
                {
                    carLC = o;
                    break;
                }
            }

            // instantiate car
            GameObject playerHuman;
            playerHuman = (GameObject)Instantiate(vehicle, startPositions[0].transform.position, startPositions[0].transform.rotation);
            playerHuman.transform.parent = null;
            playerCarBehavior = playerHuman.GetComponent<CarBehavior>();

            // add model
            GameObject chasContainerLC = playerHuman.transform.FindChild("Car_Collider").gameObject;
            GameObject modLC = null;
            modLC = Instantiate(carLC);
            modLC.transform.parent = chasContainerLC.transform;
            modLC.transform.localPosition = Vector3.zero;
            modLC.transform.localScale = Vector3.one;
            modLC.transform.localEulerAngles = Vector3.zero;
            modLC.name = "Car_Model";

            playerCarBehavior.AI = false;
            playerCarBehavior.calcStartTime = 0f;
            playerHuman.name = "Car_HUMAN";
            playerCarBehavior.Init();

            // carScripts holds only the player, so BeginRace and GreenLight loop over a single
            // car.
            carScripts = new CarBehavior[1];
            carScripts[0] = playerCarBehavior;

            bool hasRain = false;
            // Rain and first-person flags come from fixed scenery and track IDs and are passed to
            // InitGroup together with the challenge's type and obstacle values.
            if (GameManager.Instance.selectedTrack.sceneryID == (ObscuredString)"100")
                hasRain = true;

            string trackID = (string)GameManager.Instance.selectedTrack.trackID;
            bool firstPerson = false;
            if (trackID == "107" || trackID == "208" || trackID == "209" || trackID == "210" || trackID == "302" || trackID == "510")
                firstPerson = true;

            // The obstacle component is added at runtime here. InitObstacles waits until
            // GreenLight, and DissolveObstacles runs from StopObstacles.
            obstacleHandler = gameObject.AddComponent<ObstaclesManager>();
            obstacleHandler.InitGroup((int)GameManager.Instance.currentLocalChallenge.type, (int)GameManager.Instance.currentLocalChallenge.obstacle, firstPerson, hasRain);
            // The ghost races as a Rival, using the challenge's ghostOpponent data and the second
            // player's avatar texture. ghost has to be set by the Find in InitGrid for this line
            // to work.
            ghost.InitGhost(GhostBehavior.GhostMode.Rival, (Texture2D)GameManager.Instance.guiElements.challengeDetailView.P2_avatar.texture, (string)GameManager.Instance.currentLocalChallenge.ghostOpponent);
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
        {

            RemovePositions();

            // palette
            int palette = 1;
            // The selected track is looked up in the tournament's tracks array, and palettes is
            // read at the same index, so the two arrays have to line up entry by entry.
            for (int i = 0; i < GameManager.Instance.guiElements.tournamentView.currentTournament.tracks.Length; i++)
            {
                ObscuredString track = (ObscuredString)GameManager.Instance.guiElements.tournamentView.currentTournament.tracks[i];
                if (track == GameManager.Instance.selectedTrack.trackID)
                {
                    // Tournament palettes run from 1 to 4. A track not found in the tournament
                    // keeps palette 1, which is summer. Any other value leaves the season
                    // unchanged.
                    palette = GameManager.Instance.guiElements.tournamentView.currentTournament.palettes[i];
                    break;
                }
            }

            LightingManager lmTO = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            switch (palette)
            {
                case 1:
                    lmTO.season = LightingManager.Season.Summer;
                    break;
                case 2:
                    lmTO.season = LightingManager.Season.Autumn;
                    break;
                case 3:
                    lmTO.season = LightingManager.Season.Winter;
                    break;
                case 4:
                    lmTO.season = LightingManager.Season.Spring;
                    break;
            }
            lmTO.apply = true;

            // if set up, grab player data
            PrepareLapsInterface();

            // prepare cars
            foreach (GameObject obj in carModelsTemp)
            {
                carModels.Add(obj);
            }

            // amount of racers
            racers = 1;

            // get player model from selected car
            GameObject carTO = null;
            // The selected-car ID string is built once here and not on every loop pass.
            ObscuredString playerCarID = ObscuredPrefs.GetInt("user_selectedCar").ToString();
            for (int i = 0; i < carModels.Count; i++)
            {
                GameObject o = (GameObject)carModels[i];
                if (o.GetComponent<Car>().ID == playerCarID)
                {
                    carTO = o;
                    break;
                }
            }

            // instantiate car
            GameObject playerHumanTO;
            playerHumanTO = (GameObject)Instantiate(vehicle, startPositions[0].transform.position, startPositions[0].transform.rotation);
            playerHumanTO.transform.parent = null;
            playerCarBehavior = playerHumanTO.GetComponent<CarBehavior>();

            // add model
            GameObject chasContainerTO = playerHumanTO.transform.FindChild("Car_Collider").gameObject;
            GameObject modTO = null;
            modTO = Instantiate(carTO);
            modTO.transform.parent = chasContainerTO.transform;
            modTO.transform.localPosition = Vector3.zero;
            modTO.transform.localScale = Vector3.one;
            modTO.transform.localEulerAngles = Vector3.zero;
            modTO.name = "Car_Model";

            playerCarBehavior.AI = false;
            playerCarBehavior.calcStartTime = 0f;
            playerHumanTO.name = "Car_HUMAN";
            playerCarBehavior.Init();

            carScripts = new CarBehavior[1];
            carScripts[0] = playerCarBehavior;
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Demo)
        {

            // NIGHT CHUNG //
            LightingManager lmDM = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            // Integer Random.Range(0, 4) yields 0 to 3, one value per season.
            switch (Random.Range(0, 4))
            {
                case 0:
                    lmDM.season = LightingManager.Season.Summer;
                    break;
                case 1:
                    lmDM.season = LightingManager.Season.Autumn;
                    break;
                case 2:
                    lmDM.season = LightingManager.Season.Winter;
                    break;
                case 3:
                    lmDM.season = LightingManager.Season.Spring;
                    break;
            }
            lmDM.apply = true;

            // Demo cars start on the spline instead of at spawn points, so only index 0 is kept.
            RemovePositions();

            // randomize models (no special cars)
            foreach (GameObject model in carModelsTemp)
            {
                // Same Special and gift filter as SingleRace, but without the ID-distance rule.
                Car c = model.GetComponent<Car>();
                if (c.category == Car.CATEGORY.Special)
                    continue;
                if (c.gift)
                    continue;
                carModels.Add(model);
            }

            // randomize spline progress
            Spline spline = GameObject.Find("TrackSpline").GetComponent<Spline>();
            for (int i = 0; i < demoRacers; i++)
            {
                // Offset is i/3 plus a jitter of ±0.15, clamped to 0.1..0.9. Car 0 lands in
                // 0.1..0.15, car 1 in 0.183..0.483 and car 2 in 0.517..0.817, so the three ranges
                // never overlap.
                float offset = ((1f / 3f) * i) + Random.Range(-0.15f, 0.15f);
                offset = Mathf.Clamp(offset, 0.1f, 0.9f);

                // instantiate car
                GameObject racer;
                racer = (GameObject)Instantiate(vehicle, spline.GetPositionOnSpline(offset), spline.GetOrientationOnSpline(offset));
                racer.transform.parent = null;
                // LookRotation keeps the forward direction from the spline and rebuilds up as
                // close to world up as possible, which removes roll while keeping heading and
                // slope.
                racer.transform.rotation = Quaternion.LookRotation(racer.transform.forward, Vector3.up);
                CarBehavior cb = racer.GetComponent<CarBehavior>();

                // add model
                GameObject chas, mod;
                chas = racer.transform.FindChild("Car_Collider").gameObject;
                mod = GetRandomModel();

                mod.transform.parent = chas.transform;
                mod.transform.localPosition = Vector3.zero;
                mod.transform.localScale = Vector3.one;
                mod.transform.localEulerAngles = Vector3.zero;
                mod.name = "Car_Model";

                racer.GetComponent<CarBehavior>().AI = true;
                racer.GetComponent<CarBehavior>().isDemoAI = true;
                // Demo start delays are 0, 0.06 and 0.12.
                racer.GetComponent<CarBehavior>().calcStartTime = i * 0.06f;
                racer.name = "Car_DEMO_" + (i + 1);

                // Demo cars drive at once: canDrive and StartCalculations are called here rather
                // than in GreenLight, and because carScripts is not filled, BeginRace's loops
                // never see them.
                cb.canDrive = true;
                cb.Init();

                cb.StartCalculations();
            }

        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)
        {

            // Simulation always uses summer lighting.
            LightingManager lmSM = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            lmSM.season = LightingManager.Season.Summer;
            lmSM.apply = true;
            // NIGHT CHUNG //

            // prepare cars
            foreach (GameObject obj in carModelsTemp)
            {
                carModels.Add(obj);
            }

            // amount of racers
            racers = GameObject.Find("GameManager").GetComponent<SimulationSystem>().cars;
            carScripts = new CarBehavior[racers];

            // randomize player behavior
            for (int i = 0; i < racers; i++)
            {

                // instantiate car
                GameObject racer;
                // Every simulation car spawns at startPositions[0], the same point.
                racer = (GameObject)Instantiate(vehicle, startPositions[0].transform.position, startPositions[0].transform.rotation);
                racer.transform.parent = null;
                carScripts[i] = racer.GetComponent<CarBehavior>();

                // add model
                GameObject chasContainerLC = racer.transform.FindChild("Car_Collider").gameObject;
                chasContainerLC.gameObject.layer = 21;
                GameObject mod = null;
                // Drawn by index without removal, so models can repeat, unlike GetRandomModel.
                mod = Instantiate((GameObject)carModels[Random.Range(0, carModels.Count)]);
                mod.transform.parent = chasContainerLC.transform;
                mod.transform.localPosition = Vector3.zero;
                mod.transform.localScale = Vector3.one;
                mod.transform.localEulerAngles = Vector3.zero;
                mod.name = "Car_Model";

                CarBehavior cb;
                cb = racer.GetComponent<CarBehavior>();
                cb.AI = true;
                // Start delays are i × fixedDeltaTime × 0.02; with fixedDeltaTime 0.02, car 5
                // waits 0.002 s.
                cb.calcStartTime = i * Time.fixedDeltaTime * 0.02f;
                racer.name = "Car_CPU_" + i;

                CarPerformance cbp = racer.GetComponent<CarPerformance>();
                // The attempt number picks the AI setup. Attempts 0 to 7 call SetAISetup with
                // falling values from 100 down to 12, attempt 8 changes nothing, attempts 9 to 19
                // call ConsumeAIValues with five rising values each, and any other attempt leaves
                // the setup as it is.
                switch (GameObject.Find("GameManager").GetComponent<SimulationSystem>().attempt)
                {
                    case 0:
                        cbp.SetAISetup(100f);
                        break;
                    case 1:
                        cbp.SetAISetup(89);
                        break;
                    case 2:
                        cbp.SetAISetup(76);
                        break;
                    case 3:
                        cbp.SetAISetup(63);
                        break;
                    case 4:
                        cbp.SetAISetup(50);
                        break;

                    case 5:
                        cbp.SetAISetup(37);
                        break;
                    case 6:
                        cbp.SetAISetup(25);
                        break;
                    case 7:
                        cbp.SetAISetup(12);
                        break;
                    case 8:
                        break;

                    case 9:
                        cbp.ConsumeAIValues(8, 13, 19, 26, 30);
                        break;

                    case 10:
                        cbp.ConsumeAIValues(11, 17, 26, 35, 43);
                        break;

                    case 11:
                        cbp.ConsumeAIValues(13, 21, 32, 42, 52);
                        break;

                    case 12:
                        cbp.ConsumeAIValues(15, 24, 36, 48, 60);
                        break;

                    case 13:
                        cbp.ConsumeAIValues(17, 27, 40, 53, 66);
                        break;

                    case 14:
                        cbp.ConsumeAIValues(19, 30, 46, 61, 76);
                        break;

                    case 15:
                        cbp.ConsumeAIValues(21, 34, 52, 69, 86);
                        break;

                    case 16:
                        cbp.ConsumeAIValues(23, 37, 55, 73, 91);
                        break;

                    case 17:
                        cbp.ConsumeAIValues(24, 38, 57, 76, 95);
                        break;

                    case 18:
                        cbp.ConsumeAIValues(24, 39, 59, 78, 98);
                        break;

                    case 19:
                        cbp.ConsumeAIValues(25, 40, 60, 80, 100);
                        break;
                }

                // AIcheat is zeroed before Init so it has no effect on simulated cars.
                cb.AIcheat = 0f;
                cb.Init();
            }
        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial)
        {
            // remove startPositions
            RemovePositions();

            // NIGHT CHUNG //
            LightingManager lmTU = GameObject.Find("LightingManager").GetComponent<LightingManager>();
            lmTU.season = LightingManager.Season.Summer;
            lmTU.apply = true;
            // NIGHT CHUNG //

            // if set up, grab player data
            PrepareLapsInterface();

            // prepare cars
            foreach (GameObject obj in carModelsTemp)
            {
                carModels.Add(obj);
            }

            // amount of racers
            racers = 1;

            // get player model from selected car
            GameObject carN2O = null;
            for (int i = 0; i < carModels.Count; i++)
            {
                GameObject o = (GameObject)carModels[i];
                // Tutorial always uses the car with ID "703", whatever the player has selected.
                if (o.GetComponent<Car>().ID == (ObscuredString)"703")
                {
                    carN2O = o;
                    break;
                }
            }

            // instantiate car
            GameObject playerHumanN2O;
            playerHumanN2O = (GameObject)Instantiate(vehicle, startPositions[0].transform.position, startPositions[0].transform.rotation);
            playerHumanN2O.transform.parent = null;
            playerCarBehavior = playerHumanN2O.GetComponent<CarBehavior>();

            // add model
            GameObject chasContainerN2O = playerHumanN2O.transform.FindChild("Car_Collider").gameObject;
            GameObject modN2O = null;
            modN2O = Instantiate(carN2O);
            modN2O.transform.parent = chasContainerN2O.transform;
            modN2O.transform.localPosition = Vector3.zero;
            modN2O.transform.localScale = Vector3.one;
            modN2O.transform.localEulerAngles = Vector3.zero;
            modN2O.name = "Car_Model";

            playerCarBehavior.AI = false;
            playerCarBehavior.calcStartTime = 0f;
            playerHumanN2O.name = "Car_HUMAN";
            playerCarBehavior.Init();

            carScripts = new CarBehavior[1];
            carScripts[0] = playerCarBehavior;
        }

        // activate lighting manager after everything is done
        Invoke("SetupLightingManager", 0.2f);
    }

    /// <summary>
    /// Runs 0.2 s after InitGrid through Invoke, after the season and apply flag have been set and
    /// the cars spawned.
    /// </summary>
    void SetupLightingManager()
    {
        GameObject.Find("LightingManager").GetComponent<LightingManager>().CalculateLighting();
    }

    /// <summary>
    /// Linear search by Car.ID. A match is instantiated but stays in carModels, so GetRandomModel
    /// can still draw it later. With no match, a random model is drawn and removed instead.
    /// </summary>
    GameObject GetModelWithName(string title)
    {

        foreach (GameObject obj in carModels)
        {
            if (title == obj.GetComponent<Car>().ID)
            {
                return Instantiate(obj);
            }
        }

        return GetRandomModel();

    }

    /// <summary>
    /// Picks a prefab uniformly, returns a new instance and removes that prefab from the pool. On
    /// an empty pool, Random.Range(0, 0) returns 0 and indexing throws ArgumentOutOfRangeException.
    /// </summary>
    GameObject GetRandomModel()
    {
        int index = Random.Range(0, carModels.Count);
        GameObject ret = Instantiate((GameObject)carModels[index]);
        carModels.RemoveAt(index);
        return ret;
    }

    /// <summary>
    /// One-lap, one-way tracks show lap 1 of 1 with the flag true. Other tracks use the trackLaps
    /// enum's numeric value as the total, so a value of 3 shows lap 1 of 3.
    /// </summary>
    void PrepareLapsInterface()
    {
        if ((int)GameManager.Instance.selectedTrack.trackLaps == ITEMTrack.TrackLaps.OneLapOneWay)
        {
            GameManager.Instance.guiElements.inGameView.UpdateLaps(1, 1, true);
        }
        else
        {
            GameManager.Instance.guiElements.inGameView.UpdateLaps(1, (int)GameManager.Instance.selectedTrack.trackLaps, false);
        }
    }

    /// <summary>
    /// Order matters: free-play status is recorded, backend work stops, the pause manager and HUD
    /// are set up, engines start, then the countdown, music and performance sampling are scheduled.
    /// </summary>
    public void BeginRace()
    {
        GameManager.Instance.lastFreeFuelStatus = FuelManager.Instance.IsFreePlayActive();

        // Stops every coroutine on BackendManager and disposes its requests, so no network work
        // from the menus keeps running during the race.
        BackendManager.Instance.StopAllCoroutines();
        BackendManager.Instance.DisposeAllRequests();

        GameManager.Instance.pauseManager.playerCar = playerCarBehavior;

        GameManager.Instance.guiElements.inGameView.FadeIn();

        foreach (CarBehavior behavior in carScripts)
            behavior.StartEngine();

        // Reset so Countdown starts at the get-ready step even when a race begins again on this
        // object.
        startCount = 0;

        GameManager.Instance.guiElements.inGameView.animCount_getReady.DoFadeIn();

        // First tick at 2 s: "3" at t=2, "2" at t=3, "1" at t=4, GreenLight and "GO" at t=5, and
        // the "GO" fade-out and cancel at t=6.
        InvokeRepeating("Countdown", 2f, 1f);
        Invoke("StartMusic", 1f);

        // -1 makes CheckGamePerformance take its first sample as the starting average.
        GameManager.Instance.performanceAverage = -1f;
        // 0.01666667 s is about 1/60 s. Sampling runs until PlayerFinished or OnDestroy cancels
        // it.
        InvokeRepeating("CheckGamePerformance", 0f, 0.01666667f);

        // Analytics start events are sent only for single races and tournaments.
        switch (GameManager.Instance.currentGameMode)
        {
            case GameManager.GameMode.SingleRace:
                GoogleAnalyticsV4.instance.LogEvent("Game Single", "Start", "" + GameManager.Instance.selectedTrack.trackID, 0);
                break;

            case GameManager.GameMode.Tournament:
                GoogleAnalyticsV4.instance.LogEvent("Game Tournament", "Start", "" + GameManager.Instance.guiElements.tournamentView.currentTournament.id, 0);
                break;
        }

        string carName = string.Empty;
        string carID = string.Empty;
        string carSelected = ObscuredPrefs.GetInt("user_selectedCar").ToString();
        // Looks up the selected car's title and ID; if none matches, both stay empty in the event.
        foreach (GameObject validCar in GameManager.Instance.availableCars)
        {
            Car car = validCar.GetComponent<Car>();
            if (car.ID == (ObscuredString)carSelected)
            {
                carName = (string)car.title;
                carID = (string)car.ID;
                break;
            }
        }
        GoogleAnalyticsV4.instance.LogEvent("Cars", "" + carName + " (" + carID + ")", "" + GameManager.Instance.GetPlayerLevel(), 0);

    }

    /// <summary>
    /// Skips engines, countdown and music and goes straight to the green light.
    /// </summary>
    public void BeginSimulation()
    {
        GreenLight();
    }

    void StartMusic()
    {

        // Posts a named AkSoundEngine event on GameManager's object, 1 s after BeginRace.
        AkSoundEngine.PostEvent("race_start_halloween", GameManager.Instance.gameObject);
    }
    public void StartAmbient()
    {
        AkSoundEngine.PostEvent("hallo_amb_play", GameManager.Instance.gameObject);
    }

    /// <summary>
    /// All cars get the same lapStartTime from unscaled time, so the lap clock is not changed by
    /// Time.timeScale.
    /// </summary>
    void GreenLight()
    {

        // start
        float startTime = Time.unscaledTime;

        // clear lists
        GameManager.Instance.finishGrid.Clear();

        // allow pausing
        GameManager.Instance.pauseManager.canPause = true;
        // Pausing becomes possible only from the green light on.
        GameManager.Instance.pauseManager.isPaused = false;

        // activate racers
        foreach (CarBehavior behavior in carScripts)
        {
            behavior.StartCalculations();
            behavior.canDrive = true;
            behavior.lapStartTime = startTime;
            // Only the human car records a ghost.
            if (!behavior.AI)
            {
                behavior.canRecordGhost = true;
            }
            else
            {
                if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
                {
                    // In SingleRace each AI's car ID is appended in grid-slot order, skipping the
                    // player; InitGrid reads this list from index 0 in that same order.
                    GameManager.Instance.previousOpponents.Add((string)behavior.carModel.GetComponent<Car>().ID);
                }
                // AIs flagged followGhost start replaying their ghost at the same moment as the
                // race.
                if (behavior.followGhost)
                {
                    behavior.StartAIGhost();
                }
            }
        }

        // activate ghosts
        if (ghost && GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
        {
            // The Unity object bool test is false for null or destroyed objects. Tutorial never
            // starts the ghost.
            ghost.StartGhost();
        }

        // Fuel is used in every mode except Demo and Tutorial, Simulation included, and
        // lastFuelCount keeps the count from before this race.
        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Demo && GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
        {
            GameManager.Instance.lastFuelCount = ObscuredPrefs.GetInt("user_fuel");
            FuelManager.Instance.ConsumeFuel();
        }

        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
        {
            // The challenge ID saved here is cleared in PlayerFinished's Challenge branch, so it
            // stays set only if that branch never runs.
            ObscuredPrefs.SetString("user_lastChallengeId", (string)GameManager.Instance.currentLocalChallenge.idChallenge);
        }

        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
            GameManager.Instance.guiElements.inGameView.pauseButtonAnimator.DoFadeIn();

        // Challenge obstacles start only at the green light.
        if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge && obstacleHandler != null)
            obstacleHandler.InitObstacles();
    }

    /// <summary>
    /// Editor-only: draws translucent green spheres at the first racers spawn points. Clamp(racers,
    /// 1, racers) draws at least one sphere. Destroyed entries compare equal to null through
    /// Unity's overload and are skipped.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 1, 0, 0.2f);
        for (int i = 0; i < Mathf.Clamp(racers, 1, racers); i++)
        {
            if (startPositions[i] != null)
            {
                Gizmos.DrawWireSphere(startPositions[i].transform.position, 1f);
            }
        }
    }

    /// <summary>
    /// Each repeating call moves one step on startCount. Once it reaches 5, no case matches any
    /// more.
    /// </summary>
    void Countdown()
    {

        switch (startCount)
        {

            case 0:
                startCount = 1;

                // The "YOU" mark appears with the "3" and fades out 3 s later.
                ActivatePlayerMark(3f);

                GameManager.Instance.guiElements.inGameView.animCount_getReady.DoFadeOut();
                GameManager.Instance.guiElements.inGameView.animCount_3.DoFadeIn();
                AkSoundEngine.PostEvent("start_numbers", GameManager.Instance.gameObject);
                break;

            case 1:
                startCount = 2;
                GameManager.Instance.guiElements.inGameView.animCount_3.DoFadeOut();
                GameManager.Instance.guiElements.inGameView.animCount_2.DoFadeIn();
                AkSoundEngine.PostEvent("start_numbers", GameManager.Instance.gameObject);
                break;

            case 2:
                startCount = 3;
                GameManager.Instance.guiElements.inGameView.animCount_2.DoFadeOut();
                GameManager.Instance.guiElements.inGameView.animCount_1.DoFadeIn();
                AkSoundEngine.PostEvent("start_numbers", GameManager.Instance.gameObject);
                break;

            case 3:
                startCount = 4;

                // GreenLight runs on the fourth tick, 5 s after BeginRace, before the "GO" graphic
                // appears.
                GreenLight();

                GameManager.Instance.guiElements.inGameView.animCount_1.DoFadeOut();
                GameManager.Instance.guiElements.inGameView.animCount_go.DoFadeIn();
                AkSoundEngine.PostEvent("start_go", GameManager.Instance.gameObject);
                break;

            case 4:
                startCount = 5;

                GameManager.Instance.guiElements.inGameView.animCount_go.DoFadeOut();
                // Stops the repeating call started in BeginRace.
                CancelInvoke("Countdown");
                break;

        }

    }

    /// <summary>
    /// Does nothing outside SingleRace. The human car's mark is shown orange with "YOU" and the
    /// avatar, and its fade-out is scheduled after the given duration.
    /// </summary>
    void ActivatePlayerMark(float duration)
    {

        if (GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace)
            return;

        foreach (CarBehavior car in carScripts)
        {
            if (!car.AI)
            {
                car.playerMark.FadeIn();
                car.playerMark.heightFromCar = 3.5f;
                car.playerMark.SetColor(new Color(1f, 0.66f, 0f, 1f));
                car.playerMark.SetText("YOU");

                AvatarManager.Instance.GetPlayerAvatar(car.playerMark);
                Invoke("DeactivatePlayerMark", duration);
            }
        }

    }

    /// <summary>
    /// Fades the human mark out, and CancelInvoke also drops any other pending deactivation call.
    /// </summary>
    void DeactivatePlayerMark()
    {
        foreach (CarBehavior car in carScripts)
        {
            if (!car.AI)
            {
                car.playerMark.FadeOut();
            }
        }
        CancelInvoke("DeactivatePlayerMark");
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame. The array keeps its length, and the destroyed
    /// entries then compare equal to null.
    /// </summary>
    void RemovePositions()
    {
        for (int i = 0; i < startPositions.Length; i++)
        {
            if (i > 0)
                Destroy(startPositions[i]);
        }
    }

    /// <summary>
    /// Returns when no track is selected, using Unity's bool test. On one-lap, one-way tracks a
    /// child named "FinishStage" has to exist, or .gameObject throws.
    /// </summary>
    void VerifyFinishStage()
    {

        if (!GameManager.Instance.selectedTrack)
            return;

        if ((int)GameManager.Instance.selectedTrack.trackLaps == ITEMTrack.TrackLaps.OneLapOneWay)
        {
            Destroy(transform.FindChild("FinishStage").gameObject);
        }
    }

    /// <summary>
    /// Sampling stops and the average is logged first. Times below the track minimum then leave the
    /// method before any result is stored. After that, each mode branch writes its own results.
    /// </summary>
    public void PlayerFinished(float time, string ghostData, int arrivePosition)
    {

        CancelInvoke("CheckGamePerformance");
        GameManager.Instance.Log("Average device performance of this race was " + GameManager.Instance.performanceAverage + ".");
        ObscuredPrefs.SetFloat("log_performanceValue", GameManager.Instance.performanceAverage);

        // INVALID TIME
        if (time < GameManager.Instance.selectedTrack.minimumValidTime)
        {
            GameManager.Instance.Log("Invalid time detected, most probably because of cheating.");
            // Too-fast times skip every result write, so lastRacePos, lastRaceRecord and
            // lastRaceTime stay at the -1 set in InitGrid.
            StartCoroutine(InvalidTimeHandler(time));
            return;
        }
        // ------------ //

        GameManager.Instance.lastRacePos = arrivePosition;
        // 0 means finished without a record; the SingleRace branch sets 1 on a new best time.
        GameManager.Instance.lastRaceRecord = 0;
        GameManager.Instance.lastRaceTime = time;

        if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
        {
            // The stored best time; a value under 1 s counts as none saved.
            float lastTime = ObscuredPrefs.GetFloat("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_time");
            bool hasGhost = false;
            if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("ghost_" + (string)GameManager.Instance.selectedTrack.trackID)))
            { hasGhost = true; }

            // First-time save. With lastTime 0 and time 62.5, the time is saved here but the
            // record branch below does not run, because 62.5 < 0 is false.
            if (lastTime < 1f)
            {
                GameManager.Instance.Log("Time saved for the first time in this track.");
                ObscuredPrefs.SetFloat("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_time", time);
                ObscuredPrefs.SetInt("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_update", 1);
            }
            // ghost manage
            if (!hasGhost)
            {
                // A ghost is saved whenever none is stored, whatever the time.
                GameManager.Instance.Log("Ghost saved for the first time in this track.");
                ObscuredPrefs.SetString("ghost_" + (string)GameManager.Instance.selectedTrack.trackID, ghostData);
            }

            ObscuredBool updateGhost = false;
            // Only a time faster than the stored best overwrites time and ghost, sets the update
            // flag and marks lastRaceRecord as 1.
            if (time < lastTime)
            {
                GameManager.Instance.Log("New track record! Time and ghost saved.");
                ObscuredPrefs.SetFloat("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_time", time);
                ObscuredPrefs.SetString("ghost_" + (string)GameManager.Instance.selectedTrack.trackID, ghostData);
                ObscuredPrefs.SetInt("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_update", 1);
                updateGhost = true;
                GameManager.Instance.lastRaceRecord = 1;
            }

            ObscuredPrefs.SetInt("log_totalRacesSingle", ObscuredPrefs.GetInt("log_totalRacesSingle") + 1);

            // SINGLE
            trackStars = ObscuredPrefs.GetInt("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_stars");

            // ENERGY
            if (arrivePosition == 1 && trackStars > 0)
            {
                // Energy rises by 1 only on a win, on a track that already had stars, with a new
                // record.
                if (updateGhost)
                {
                    GameManager.Instance.guiElements.singleRaceView.newRecord = true;
                    ObscuredPrefs.SetInt("user_energy", ObscuredPrefs.GetInt("user_energy") + 1);
                    ObscuredPrefs.SetInt("log_energyAbsolute", ObscuredPrefs.GetInt("log_energyAbsolute") + 1);
                }
            }

            GameManager.Instance.guiElements.singleRaceView.previousStars = trackStars;
            int stars = 0;
            // 1st place gives 3 stars, 2nd gives 2 and 3rd gives 1; any other position gives 0.
            switch (arrivePosition)
            {
                case 1:
                    stars = 3;
                    break;

                case 2:
                    stars = 2;
                    break;

                case 3:
                    stars = 1;
                    break;
            }
            // Saved stars only go up. If the track had 2 stars and the player finishes 3rd, the
            // save keeps 2 while the view shows the 1 star from this race.
            if (stars > trackStars)
            {
                ObscuredPrefs.SetInt("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_stars", stars);
            }
            GameManager.Instance.guiElements.singleRaceView.currentStars = stars;

            // PRIZES
            ObscuredInt coinsWon = 0;
            ObscuredInt lastExperience = ObscuredPrefs.GetInt("user_exp");
            ObscuredInt levelExperience = GameManager.Instance.GetCurrentLevelExperience();
            ObscuredBool leveledUp = false;

            // Stars pick the experience multiplier, the scenery prize and the performance value
            // passed to UpdatePlayerPerformance.
            switch (stars)
            {
                case 0:
                    leveledUp = GameManager.Instance.AddExperience(0.5f);
                    coinsWon = 0;
                    GameManager.Instance.UpdatePlayerPerformance(0f);
                    break;

                case 1:
                    leveledUp = GameManager.Instance.AddExperience(0.7f);
                    coinsWon = GameManager.Instance.selectedScenery.sceneryThirdPrize;
                    GameManager.Instance.UpdatePlayerPerformance(0.3f);
                    break;

                case 2:
                    leveledUp = GameManager.Instance.AddExperience(0.9f);
                    coinsWon = GameManager.Instance.selectedScenery.scenerySecondPrize;
                    GameManager.Instance.UpdatePlayerPerformance(0.6f);
                    break;

                case 3:
                    leveledUp = GameManager.Instance.AddExperience(1.3f);
                    coinsWon = GameManager.Instance.selectedScenery.sceneryFirstPrize;
                    // Wins are counted only for 3 stars, i.e. 1st place.
                    ObscuredPrefs.SetInt("user_wonRaces", ObscuredPrefs.GetInt("user_wonRaces") + 1);
                    GameManager.Instance.UpdatePlayerPerformance(1f);
                    break;
            }

            if (coinsWon > 0)
            {
                ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + coinsWon);
                ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + coinsWon);
            }

            GameManager.Instance.guiElements.singleRaceView.coinsWon = coinsWon;
            GameManager.Instance.guiElements.singleRaceView.didLevelUp = leveledUp;
            GameManager.Instance.guiElements.singleRaceView.startingExp = levelExperience;
            // expGained is user_exp after AddExperience minus the value read before it.
            GameManager.Instance.guiElements.singleRaceView.expGained = ObscuredPrefs.GetInt("user_exp") - lastExperience;

            int totalEarnedInScenery = 0;
            int totalEarnedInAll = 0;

            // Recomputes the stars of the selected scenery as the sum over all available tracks
            // with that scenery ID.
            foreach (ITEMTrack track in GameManager.Instance.availableTracks)
            {
                int trackStars = ObscuredPrefs.GetInt("trk_" + (string)track.trackID + "_stars");
                totalEarnedInAll += trackStars;

                if (track.sceneryID == GameManager.Instance.selectedScenery.sceneryID)
                    totalEarnedInScenery += trackStars;
            }
            ObscuredPrefs.SetInt("scn_" + (string)GameManager.Instance.selectedScenery.sceneryID + "_stars", totalEarnedInScenery);

            int totalEarned = 0;
            // user_stars becomes the sum of all stored scenery totals. Only the selected scenery
            // was refreshed above; the others use their stored values. The next InitGrid reads
            // this total for difficulty and help.
            foreach (ITEMScenery scenery in GameManager.Instance.availableSceneries)
                totalEarned += ObscuredPrefs.GetInt("scn_" + (string)scenery.sceneryID + "_stars");

            ObscuredPrefs.SetInt("user_stars", totalEarned);
            // PRIZES

            Invoke("CloseInGameView", 1f);
            // The in-game view closes at 1 s, and the finish screen opens after its own 1 s wait.
            StartCoroutine(OpenFinishScreen(time));

            // send score
            BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_SendScore(GameManager.Instance.selectedTrack.trackID, ObscuredPrefs.GetFloat("trk_" + (string)GameManager.Instance.selectedTrack.trackID + "_time"), ghostData));

            // Records the finishing position for the track in analytics.
            GoogleAnalyticsV4.instance.LogEvent("Game Single", "Position " + arrivePosition, "" + GameManager.Instance.selectedTrack.trackID, 0);

        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
        {

            // Challenge results don't depend on position; experience always uses 0.7.
            GameManager.Instance.currentLocalChallenge.timePlayer = time;

            ObscuredPrefs.SetInt("log_totalRacesChallenge", ObscuredPrefs.GetInt("log_totalRacesChallenge") + 1);

            // PRIZES
            ObscuredInt lastExperience = ObscuredPrefs.GetInt("user_exp");
            ObscuredInt levelExperience = GameManager.Instance.GetCurrentLevelExperience();
            ObscuredBool leveledUp = GameManager.Instance.AddExperience(0.7f);
            // PRIZES

            GameManager.Instance.guiElements.singleRaceView.didLevelUp = leveledUp;
            GameManager.Instance.guiElements.singleRaceView.startingExp = levelExperience;
            GameManager.Instance.guiElements.singleRaceView.expGained = ObscuredPrefs.GetInt("user_exp") - lastExperience;

            Invoke("CloseInGameView", 1f);
            StartCoroutine(OpenFinishScreen(time));

            // Clears the challenge ID that GreenLight stored.
            ObscuredPrefs.SetString("user_lastChallengeId", string.Empty);
            // This coroutine runs on this component, not on BackendManager, so OnDestroy's
            // StopAllCoroutines also stops it.
            StartCoroutine(BackendManager.Instance.NET_UpdateChallenge(time, ghostData, null));

            FacebookManager.Instance.LogChallengeRace();

        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
        {

            // check joined
            int recordsDoneBefore = 0;
            // tour_weekData decodes to a hashtable keyed by track ID, each entry a hashtable with
            // "time" text. Tracks with a time over 1 s count as done; 0 done before this race
            // sends the "Joined" event.
            Hashtable standingsCheck = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));
            foreach (DictionaryEntry o in standingsCheck)
            {
                Hashtable data = (Hashtable)o.Value;
                if (float.Parse((string)data["time"], CultureInfo.InvariantCulture) > 1f)
                {
                    recordsDoneBefore++;
                }
            }
            if (recordsDoneBefore == 0)
            {
                GoogleAnalyticsV4.instance.LogEvent("Game Tournament", "Joined", "" + GameManager.Instance.guiElements.tournamentView.currentTournament.id, 0);
            }

            ObscuredInt currentTimestamp = TimeManager.Instance.GetTimestamp();

            ObscuredPrefs.SetInt("log_totalRacesTour", ObscuredPrefs.GetInt("log_totalRacesTour") + 1);

            ObscuredInt lastExperience = ObscuredPrefs.GetInt("user_exp");
            ObscuredInt levelExperience = GameManager.Instance.GetCurrentLevelExperience();
            ObscuredBool leveledUp = false;

            // The day score is updated before the weekly standings.
            UpdateTourKMs(currentTimestamp);

            // Tournament
            bool timeUpdated = false;
            float totalTime = 0f;
            // The matching track's lastTime is always updated. Its best time changes when this run
            // is faster or no time was stored (0). Times are stored as invariant "F3" text, so
            // 61.5 becomes "61.500".
            Hashtable standings = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));
            foreach (DictionaryEntry o in standings)
            {
                Hashtable data = (Hashtable)o.Value;

                if (o.Key.ToString() == GameManager.Instance.selectedTrack.trackID.ToString())
                {
                    float lastTimeTour = float.Parse((string)data["time"], CultureInfo.InvariantCulture);
                    data["lastTime"] = time.ToString("F3", CultureInfo.InvariantCulture);

                    if (time < lastTimeTour || lastTimeTour == 0f)
                    {
                        GameManager.Instance.Log("New tournament record on track " + (string)GameManager.Instance.selectedTrack.trackID + " -> " + GameManager.Instance.ConvertSecondsToTime(time) + ".");
                        data["time"] = time.ToString("F3", CultureInfo.InvariantCulture);
                        data["ghost"] = ghostData.ToString();
                        timeUpdated = true;
                    }
                }

                totalTime += float.Parse((string)data["time"], CultureInfo.InvariantCulture);
            }
            // The edited standings are written back as JSON.
            ObscuredPrefs.SetString("tour_weekData", JSON.JsonEncode(standings));

            if (timeUpdated)
            {
                leveledUp = GameManager.Instance.AddExperience(0.7f);

                // Check valid score
                float amount = 0f;
                // amount holds the sum of times only when every track has a positive time; a
                // single zero resets it to 0 and stops the loop. The weekly timestamp is therefore
                // set only once all tracks have times.
                foreach (DictionaryEntry o in standings)
                {
                    Hashtable data = (Hashtable)o.Value;
                    float recordedTime = float.Parse((string)data["time"], CultureInfo.InvariantCulture);
                    if (recordedTime > 0f)
                    {
                        amount += recordedTime;
                    }
                    else
                    {
                        amount = 0f;
                        break;
                    }
                }

                if (amount > 0f)
                {

                    // A zero weekly timestamp counts as the first full entry of the week and
                    // increments log_tourJoinWeek.
                    if (ObscuredPrefs.GetInt("tour_weekScoreTimestamp") == 0)
                    { ObscuredPrefs.SetInt("log_tourJoinWeek", ObscuredPrefs.GetInt("log_tourJoinWeek") + 1); }
                    ObscuredPrefs.SetInt("tour_weekScoreTimestamp", currentTimestamp);
                }

                GameManager.Instance.UpdatePlayerPerformance(1f);
            }
            else
            {
                // A run without a better time still gives 0.5 experience and performance 0.5.
                leveledUp = GameManager.Instance.AddExperience(0.5f);
                GameManager.Instance.UpdatePlayerPerformance(0.5f);
            }

            GameManager.Instance.guiElements.singleRaceView.didLevelUp = leveledUp;
            GameManager.Instance.guiElements.singleRaceView.startingExp = levelExperience;
            GameManager.Instance.guiElements.singleRaceView.expGained = ObscuredPrefs.GetInt("user_exp") - lastExperience;

            // This run's time is stored in the view's slot for the current tournament track.
            GameManager.Instance.guiElements.singleRaceView.tourTimes[GameManager.Instance.guiElements.singleRaceView.tourIndex] = time;
            GameManager.Instance.guiElements.bottomBar.Refresh();
            GameManager.Instance.guiElements.topBar.RefreshCoins();
            GameManager.Instance.guiElements.topBar.RefreshCash();

            Invoke("CloseInGameView", 1f);
            StartCoroutine(OpenFinishScreen(time));

            int totalDone = 0;
            // Decoded again after the save, so the count includes this race.
            Hashtable doneChecker = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));
            foreach (DictionaryEntry o in doneChecker)
            {
                Hashtable data = (Hashtable)o.Value;
                if (float.Parse((string)data["time"], CultureInfo.InvariantCulture) > 1f)
                {
                    totalDone++;
                }
            }

            GoogleAnalyticsV4.instance.LogEvent("Game Tournament", "End " + totalDone, "" + GameManager.Instance.guiElements.tournamentView.currentTournament.id, 0);
            // "Completed" fires only when this race brought the count of done tracks from 2 to 3.
            if (totalDone == 3 && recordsDoneBefore == 2)
            {
                GoogleAnalyticsV4.instance.LogEvent("Game Tournament", "Completed", "" + GameManager.Instance.guiElements.tournamentView.currentTournament.id, 0);
            }

            FacebookManager.Instance.LogTournamentRace();

        }
        else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tutorial)
        {

            // Within tutorialTime the tutorial continues; otherwise it repeats. Both start after 1
            // s.
            if (time <= GameManager.Instance.tutorialTime)
            {
                Invoke("ContinueTutorial", 1f);
            }
            else
            {
                Invoke("RepeatTutorial", 1f);
            }

        }

        // Every mode except Tutorial starts a login 1 s after the finish.
        if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
            Invoke("LaunchLogin", 1f);
    }

    /// <summary>
    /// Coroutine on this component: sets log_cheater to 1 and sends the log with its first flag
    /// true before the five-second wait.
    /// </summary>
    IEnumerator InvalidTimeHandler(float time)
    {
        ObscuredPrefs.SetInt("log_cheater", 1);

        LogManager.Instance.SendLog(true, false, true);

        yield return new WaitForSeconds(5f);

        GameObject[] crashList = new GameObject[0];
        GameObject crasher = crashList[100000];

        Application.Quit();
    }

    /// <summary>
    /// overwriteSaveData is set before NET_Login starts, so this login runs with that flag on. The
    /// coroutine runs on BackendManager.
    /// </summary>
    void LaunchLogin()
    {
        BackendManager.Instance.overwriteSaveData = true;
        BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false, false));
    }

    /// <summary>
    /// Waits 1 s, the same delay as CloseInGameView, before showing the finish view; only
    /// SingleRace also sets up the placement display.
    /// </summary>
    IEnumerator OpenFinishScreen(float time)
    {

        yield return new WaitForSeconds(1f);

        GameManager.Instance.guiElements.singleRaceView.viewMode = GUIScreenRace.ViewMode.Finish;
        GameManager.Instance.guiElements.singleRaceView.FadeIn();

        if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
        {
            GameManager.Instance.guiElements.singleRaceView.SetupPlayerPlacement(time);
        }

    }

    /// <summary>
    /// Hides the HUD and shows the mechanic's page. After OK, ShowSlotTutorial follows 0.3 s later
    /// and then opens the shop in tutorial mode.
    /// </summary>
    void ContinueTutorial()
    {

        // close finish
        GameManager.Instance.guiElements.inGameView.FadeOut();
        GameManager.Instance.guiElements.inGameView.animCount_finish.DoFadeOut();

        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_7"), LanguageManager.Instance.GetLocalizedString("pr_tut_intro_8"), GameManager.Instance.tutorialWon, LanguageManager.Instance.GetLocalizedString("ok"));
        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, () =>
        {
            Invoke("ShowSlotTutorial", 0.3f);
        });

    }

    /// <summary>
    /// The restart coroutine is started by name on GameManager, so it does not depend on this
    /// object staying alive.
    /// </summary>
    void RepeatTutorial()
    {

        // close finish
        GameManager.Instance.guiElements.inGameView.FadeOut();
        GameManager.Instance.guiElements.inGameView.animCount_finish.DoFadeOut();

        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_fail"), string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, () =>
        {

            GameManager.Instance.StartCoroutine("RestartTutorialRace");

        });

    }

    void ShowSlotTutorial()
    {

        GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_9"), string.Empty, GameManager.Instance.tutorialSlot, LanguageManager.Instance.GetLocalizedString("ok"));
        GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Manager, () =>
        {

            GameManager.Instance.guiElements.shopView.FadeInTutorialMode();

        });

    }

    /// <summary>
    /// Adds user_lastKms to tour_dayScore and stamps the day timestamp; 12.5 plus 3.2 gives 15.7. A
    /// zero timestamp counts as the first entry of the day and increments log_tourJoinDay.
    /// </summary>
    public void UpdateTourKMs(ObscuredInt timestamp)
    {
        if (ObscuredPrefs.GetInt("tour_dayScoreTimestamp") == 0)
        { ObscuredPrefs.SetInt("log_tourJoinDay", ObscuredPrefs.GetInt("log_tourJoinDay") + 1); }
        ObscuredPrefs.SetFloat("tour_dayScore", ObscuredPrefs.GetFloat("tour_dayScore") + ObscuredPrefs.GetFloat("user_lastKms"));
        ObscuredPrefs.SetInt("tour_dayScoreTimestamp", timestamp);
    }

    /// <summary>
    /// Only Challenge creates the obstacle handler, so other modes skip this.
    /// </summary>
    public void StopObstacles()
    {
        if (obstacleHandler != null)
        {
            obstacleHandler.DissolveObstacles();
        }
    }

    /// <summary>
    /// Each sample is frame time divided by 1/60 s, clamped to 0..1: about 1 at 60 fps, about 0.5
    /// at 120 fps, and capped at 1 for slower frames. Each new sample is averaged with the old
    /// value at equal weight, so an average of 0.8 and a sample of 1 give 0.9.
    /// </summary>
    void CheckGamePerformance()
    {
        float value = Mathf.Clamp01(Time.unscaledDeltaTime / 0.01666667f); // clamping at 60fps/1s
        // An average below 0.001, including the -1 set in BeginRace, is treated as unset, so the
        // sample replaces it.
        if (GameManager.Instance.performanceAverage < 0.001f)
        {
            GameManager.Instance.performanceAverage = value;
        }
        else
        {
            GameManager.Instance.performanceAverage += value;
            GameManager.Instance.performanceAverage /= 2;
        }
    }

    /// <summary>
    /// Hides the HUD and sends the log 1 s later, 2 s after the finish.
    /// </summary>
    void CloseInGameView()
    {
        GameManager.Instance.guiElements.inGameView.FadeOut();
        GameManager.Instance.guiElements.inGameView.animCount_finish.DoFadeOut();
        Invoke("SendLog", 1f);
    }

    void SendLog()
    {
        LogManager.Instance.SendLog(false, false, true);
    }

    /// <summary>
    /// Stops performance sampling and every coroutine started on this component, such as
    /// OpenFinishScreen and the challenge update.
    /// </summary>
    void OnDestroy()
    {
        CancelInvoke("CheckGamePerformance");
        StopAllCoroutines();
    }

}
