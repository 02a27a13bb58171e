/*
 * Turns a car's base stats, tuning setup levels and accumulated usage into the driving values on
 * CarBehavior: grip, suspension, brake, acceleration and top speed. For the player car,
 * AssignValues reads usage and setup counts from GameManager's selected car table. For AI cars,
 * ConsumeAIValues and SetAISetup fill the fields directly before recomputing. ConsumeValues,
 * reached through DoDamage, adds one usage to each part, drains setup energy and saves the car.
 * The ranges are only set in Start, so stats computed before Start all come out as 0.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class CarPerformance : MonoBehaviour
{
	/// <summary>
	/// CarBehavior on the same object, fetched in Awake; AssignValues reads its AI flag and base
	/// stats and writes its results back into it.
	/// </summary>
	CarBehavior carData;

	[HideInInspector]
	public ObscuredInt speedUsage;
	[HideInInspector]
	public ObscuredInt accelUsage;
	[HideInInspector]
	public ObscuredInt gripUsage;
	[HideInInspector]
	public ObscuredInt brakeUsage;
	[HideInInspector]
	public ObscuredInt suspUsage;

	/// <summary>
	/// Setup levels. The player path stores whole counts that AssignValues divides by 15, while
	/// SetAISetup stores percent divided by 100.
	/// </summary>
	[HideInInspector]
	public ObscuredFloat speedSetup;
	[HideInInspector]
	public ObscuredFloat accelSetup;
	[HideInInspector]
	public ObscuredFloat gripSetup;
	[HideInInspector]
	public ObscuredFloat brakeSetup;
	[HideInInspector]
	public ObscuredFloat suspSetup;

	/// <summary>
	/// Output range for each stat as (low, high); the computed percentage interpolates inside it,
	/// with suspension inverted.
	/// </summary>
	private ObscuredVector2 speedRange;
	private ObscuredVector2 accelRange;
	private ObscuredVector2 gripRange;
	private ObscuredVector2 brakeRange;
	private ObscuredVector2 suspRange;

	/// <summary>
	/// Percentage bands: every stat starts at perfMinimum, the base stat adds up to perfOptimal
	/// minus perfStandard, and setup adds up to 1 minus perfOptimal.
	/// </summary>
	private ObscuredFloat perfMinimum = 0.2f;
	private ObscuredFloat perfStandard = 0.4f;
	private ObscuredFloat perfOptimal = 0.75f;

	void Awake () {
		carData = GetComponent<CarBehavior>();
	}

	void Start () {
		// These stay zero until this point, which is why AssignValues runs only after they are
		// set.
		gripRange = new Vector2(28f, 42f);
		suspRange = new Vector2(14f, 20f);
		accelRange = new Vector2(0.5f, 0.9f);
		brakeRange = new Vector2(0.2f, 0.7f);
		speedRange = new Vector2(63f, 78f);

		AssignValues();
	}

	public void ConsumeValues() {
		Hashtable currentCar = GameManager.Instance.GetSelectedCar();
		
		// Saved values come back as double, so each is cast to int before one is added.
		currentCar["usage_grip"] = (int)((double) currentCar["usage_grip"]) + 1;
		currentCar["usage_susp"] = (int)((double) currentCar["usage_susp"]) + 1;
		currentCar["usage_brake"] = (int)((double) currentCar["usage_brake"]) + 1;
		currentCar["usage_accel"] = (int)((double) currentCar["usage_accel"]) + 1;
		currentCar["usage_speed"] = (int)((double) currentCar["usage_speed"]) + 1;
		
		// Energy may lower setup counts, so it is drained before the stats are recomputed and the
		// car is saved.
		ConsumeEnergy(ref currentCar);
		
		AssignValues();
		
		GameManager.Instance.SaveCar(currentCar);
	}

	private void ConsumeEnergy (ref Hashtable currentCar) {
		// The index maps to grip, susp, brake, accel and speed; parts with no setup level left are
		// skipped.
		for (int a = 0; a < 5; a++) {
			float leftEnergy;
			string targetType = "grip";

			switch (a) {
				case 0: targetType = "grip"; break;
				case 1: targetType = "susp"; break;
				case 2: targetType = "brake"; break;
				case 3: targetType = "accel"; break;
				case 4: targetType = "speed"; break;
			}

			if ((int)((double) currentCar["setup_" + targetType]) > 0) {
				leftEnergy = 1f;
				
				// leftEnergy can be stored as a double, or as the float written below on an
				// earlier pass, so the catch reads the float form.
				try {
					leftEnergy = (float)((double) currentCar["leftEnergy_" + targetType]);	
				} catch {
					leftEnergy = (float)currentCar["leftEnergy_" + targetType];
				}
				
				// Example: with user_energyResistance 4, each call removes 0.25, so the fourth
				// call reaches 0, drops one setup level and refills energy to 1.
				leftEnergy -= 1f / ObscuredPrefs.GetInt("user_energyResistance");
				
				// The small tolerance lets repeated float subtraction still trigger at zero.
				if (leftEnergy <= 0.001f) {
					currentCar["setup_" + targetType] = (int) ((double) currentCar["setup_" + targetType]) - 1;
					leftEnergy = 1;
                    GameManager.Instance.Log("An Energy bar has been depleted from part '" + targetType + "'.");
					GoogleAnalyticsV4.instance.LogEvent("Energy", targetType.ToString(), GameManager.Instance.GetPlayerLevel().ToString(), 0);
				}
				
				currentCar["leftEnergy_" + targetType] = leftEnergy;
			}
		}
	}

	public void ConsumeAIValues(int grip, int susp, int accel, int brake, int speed) {
		if (!carData.AI) {
			return;
		}
		gripUsage = grip;
		suspUsage = susp;
		accelUsage = accel;
		brakeUsage = brake;
		speedUsage = speed;
		
		AssignValues();
	}
	
	public void AssignValues() {
		if (!carData.AI) {
			Hashtable currentCar = GameManager.Instance.GetSelectedCar();
			
			speedUsage = (int) ((double) currentCar["usage_speed"]);
			accelUsage = (int) ((double) currentCar["usage_accel"]);
			gripUsage = (int) ((double) currentCar["usage_grip"]);
			brakeUsage = (int) ((double) currentCar["usage_brake"]);
			suspUsage = (int) ((double) currentCar["usage_susp"]);
			
			speedSetup = (int) ((double) currentCar["setup_speed"]);
			accelSetup = (int) ((double) currentCar["setup_accel"]);
			gripSetup = (int) ((double) currentCar["setup_grip"]);
			brakeSetup = (int) ((double) currentCar["setup_brake"]);
			suspSetup = (int) ((double) currentCar["setup_susp"]);
		}
		
		// The base stat is divided by 9, so a stat of 9 adds 0.35 and a stat of 0 adds nothing.
		ObscuredFloat carGripPercent = (carData.statGrip / 9f) * (perfOptimal - perfStandard);
		ObscuredFloat carSuspPercent = (carData.statSusp / 9f) * (perfOptimal - perfStandard);
		ObscuredFloat carBrakePercent = (carData.statBrake / 9f) * (perfOptimal - perfStandard);
		ObscuredFloat carAccelPercent = (carData.statAccel / 9f) * (perfOptimal - perfStandard);
		ObscuredFloat carSpeedPercent = (carData.statSpeed / 9f) * (perfOptimal - perfStandard);
		
		// Setup level 15 adds 0.25.
		ObscuredFloat gripSetupUsage = (gripSetup / 15f) * (1f - perfOptimal);
		ObscuredFloat suspSetupUsage = (suspSetup / 15f) * (1f - perfOptimal);
		ObscuredFloat brakeSetupUsage = (brakeSetup / 15f) * (1f - perfOptimal);
		ObscuredFloat accelSetupUsage = (accelSetup / 15f) * (1f - perfOptimal);
		ObscuredFloat speedSetupUsage = (speedSetup / 15f) * (1f - perfOptimal);
		
		ObscuredFloat carPerfMinimum = perfMinimum;
		
		// Example with stat 9, setup 15 and usage factor m: 0.2 + (0.2 + 0.35 + 0.25) * m, which
		// is 1.0 when m is 1 and 0.2 when m is 0.
		ObscuredFloat gripPercent = carPerfMinimum + (perfStandard - perfMinimum + carGripPercent + gripSetupUsage) * GameManager.Instance.ConvertUsageValue(gripUsage, GameManager.Instance.resistance_grip);
		ObscuredFloat suspPercent = carPerfMinimum + (perfStandard - perfMinimum + carSuspPercent + suspSetupUsage) * GameManager.Instance.ConvertUsageValue(suspUsage, GameManager.Instance.resistance_susp);
		ObscuredFloat brakePercent = carPerfMinimum + (perfStandard - perfMinimum + carBrakePercent + brakeSetupUsage) * GameManager.Instance.ConvertUsageValue(brakeUsage, GameManager.Instance.resistance_brake);
		ObscuredFloat accelPercent = carPerfMinimum + (perfStandard - perfMinimum + carAccelPercent + accelSetupUsage) * GameManager.Instance.ConvertUsageValue(accelUsage, GameManager.Instance.resistance_accel);
		ObscuredFloat speedPercent = carPerfMinimum + (perfStandard - perfMinimum + carSpeedPercent + speedSetupUsage) * GameManager.Instance.ConvertUsageValue(speedUsage, GameManager.Instance.resistance_speed);

		// A grip percent of 1.0 maps to 42, and 0.2 maps to 30.8.
		ObscuredFloat gripActualPerf = gripRange.x + (gripRange.y - gripRange.x) * gripPercent;
		// Suspension is inverted, so a higher percent lowers the value: 1.0 gives 14 and 0.2 gives
		// 18.8.
		ObscuredFloat suspActualPerf = suspRange.y - (suspRange.y - suspRange.x) * suspPercent;
		ObscuredFloat brakeActualPerf = brakeRange.x + (brakeRange.y - brakeRange.x) * brakePercent;
		ObscuredFloat accelActualPerf = accelRange.x + (accelRange.y - accelRange.x) * accelPercent;
		ObscuredFloat speedActualPerf = speedRange.x + (speedRange.y - speedRange.x) * speedPercent;

		carData.topGrip = gripActualPerf;
		carData.topSuspensions = suspActualPerf;

		carData.topBrake = brakeActualPerf;
		carData.topAccel = accelActualPerf;
		carData.topSpeed = speedActualPerf;

		// Averages the grip and suspension percents; both at 1.0 give 1.7.
		carData.deltaMultiplier = 1f + (gripPercent + suspPercent) / 2f * 0.7f;
		
		// The cap is the top of the speed range, 78, whatever speed was computed.
		carData.maxSpeedAllowed = speedRange.y;
		
		carData.speedSetup = speedSetup / 15f;
		carData.speedUsage = (int) speedUsage / GameManager.Instance.resistance_speed;
	}
	
	public void SetAISetup(float percent) {
		if (!carData.AI) {
			return;
		}
		// A percent of 100 stores 1, which AssignValues then divides by 15.
		speedSetup = percent / 100f;
		accelSetup = percent / 100f;
		gripSetup = percent / 100f;
		brakeSetup = percent / 100f;
		suspSetup = percent / 100f;
		AssignValues();
	}
	
	void Update() {
		// F4 applies one round of damage through DoDamage.
		if (Input.GetKeyDown(KeyCode.F4)) {
			DoDamage();
		}
	}

	public void DoDamage() {
		// Only the player car takes damage; AI usage comes from ConsumeAIValues instead.
		if (carData.AI) {
			return;
		}
		ConsumeValues();
		GameManager.Instance.guiElements.bottomBar.Refresh();
		// Shows garageView.totalStatusPercent as a whole percentage, so 0.64 is shown as 64%.
		GameManager.Instance.Log("Car damaged, now at " + (((float) GameManager.Instance.guiElements.garageView.totalStatusPercent) *100f).ToString("F0") + "%.");
	}
}
