/*
 * Applies one of four fixed lighting presets for the time of day to the sun light and global
 * render settings. It posts a matching sound event, switches car lights, tunes shadow bias to the
 * ground size and then applies the season. CalculateLighting ends by calling CalculateSeason,
 * which ends by calling SetFog, so one call refreshes all three. SwitchTime and SwitchSeason step
 * their enums cyclically and recompute.
 */
using UnityEngine;

/// <summary>
/// Update also runs in the editor, so ticking apply there previews the lighting without entering
/// play mode.
/// </summary>
[ExecuteInEditMode]
public class LightingManager : MonoBehaviour {
	
	[HideInInspector]
	public enum DayTime : int {
		Sunrise	= 0,
		Day		= 1,
		Sunset	= 2,
		Night	= 3
	}
	public DayTime dayTime = DayTime.Day;

	[HideInInspector]
	public enum Season : int {
		Summer	= 0,
		Autumn	= 1,
		Winter	= 2,
		Spring	= 3
	}
	public Season season = Season.Summer;

	[HideInInspector]
	public enum Weather : int {
		Clear	= 0,
		Cloudy	= 1,
		Foggy	= 2,
		Rainy	= 3,
		Snowy	= 4
	}
	public Weather weather = Weather.Clear;

	/// <summary>
	/// One-shot trigger: Update clears it before calling CalculateLighting, so each tick causes
	/// exactly one recompute.
	/// </summary>
	public bool apply = false;
	
	/// <summary>
	/// Each preset's static fields are initialized when that class is first used, which is also
	/// when its skybox is loaded from Resources.
	/// </summary>
	private static class Sunrise {
		public static Vector3 lightAngle = new Vector3 (40, 100, 0);
		public static float lightPower = 1;
		public static float shadowPower = 0.15f;
		public static Color lightColor = new Color (0.82f, 0.65f, 0.9f, 1);
		public static Color ambientColor = Color.black;
		public static Color fogColor = new Color (0.4f, 0.5f, 0.55f, 1);
		public static float fogStart = 70;
		public static float fogEnd = 200;
		public static Material skybox = (Material) Resources.Load ("Skyboxes/Skybox_Sunrise");
		public static bool headLightsOn = false;
	}
	private static class Day {
		public static Vector3 lightAngle = new Vector3 (30, 250, 0);
		public static Color lightColor = new Color (1f, 0.75f, 0.85f, 1);
		public static Color fogColor = new Color (0.5f, 0.23f, 0.28f, 1);
		public static float lightPower = 1;
		public static float shadowPower = 0.3f;
		public static Color ambientColor = Color.black;
		public static float fogStart = 70;
		public static float fogEnd = 200;
		public static Material skybox = (Material) Resources.Load ("Skyboxes/Skybox_Day");
		public static bool headLightsOn = false;
	}
	private static class Sunset {
		public static Vector3 lightAngle = new Vector3 (14, 230, 0);
		public static float lightPower = 1;
		public static float shadowPower = 0.25f;
		public static Color lightColor = new Color (1f, 0.7f, 0.7f, 1);
		public static Color ambientColor = Color.black;
		public static Color fogColor = new Color (0.75f, 0.5f, 0.4f, 1);
		public static float fogStart = 70;
		public static float fogEnd = 200;
		public static Material skybox = (Material) Resources.Load ("Skyboxes/Skybox_Sunset");
		public static bool headLightsOn = false;
	}
	private static class Night {	
		public static Vector3 lightAngle = new Vector3 (90, 180, 0);
		public static float lightPower = 1;
		public static float shadowPower = 0.2f;
		public static Color lightColor = new Color (0.15f, 0.15f, 0.3f, 1);
		public static Color ambientColor = Color.black;
		public static Color fogColor = new Color (0.1f, 0.2f, 0.3f, 1);
		public static float fogStart = 70;
		public static float fogEnd = 200;
		public static Material skybox = (Material) Resources.Load ("Skyboxes/Skybox_Night");
		public static bool headLightsOn = true;
	}

	public Light sunLight;

	public Material[] seasonalMaterials;

	private float skyRotation;

	private void Awake () {
		skyRotation = Random.Range (0f, 360f);
	}

	private void Update () {
		if (apply) {
			apply = false;
			CalculateLighting ();
		}
	}

	public void CalculateLighting () {

		// Carries the chosen preset's headLightsOn into the car loop; of the four presets only
		// Night sets it true.
		bool switchLightsAfter = false;

		// Apply daytime
		switch (dayTime) {
		case DayTime.Sunrise:
			sunLight.transform.localEulerAngles = Sunrise.lightAngle;
			sunLight.intensity = Sunrise.lightPower;
			sunLight.shadowStrength = Sunrise.shadowPower;
			sunLight.color = Sunrise.lightColor;
			RenderSettings.ambientLight = Sunrise.ambientColor;
			RenderSettings.fogColor = Sunrise.fogColor;
			RenderSettings.fogStartDistance = Sunrise.fogStart;
			RenderSettings.fogEndDistance = Sunrise.fogEnd;
			RenderSettings.skybox = Sunrise.skybox;
			switchLightsAfter = Sunrise.headLightsOn;

			// When GameManager.Instance is null only the sound event is skipped; the lighting is
			// still applied.
			if (GameManager.Instance != null) {
				AkSoundEngine.PostEvent ("set_sunrise", GameManager.Instance.gameObject);
			}
			break;
		case DayTime.Day:
			sunLight.transform.localEulerAngles = Day.lightAngle;
			sunLight.intensity = Day.lightPower;
			sunLight.shadowStrength = Day.shadowPower;
			sunLight.color = Day.lightColor;
			RenderSettings.ambientLight = Day.ambientColor;
			RenderSettings.fogColor = Day.fogColor;
			RenderSettings.fogStartDistance = Day.fogStart;
			RenderSettings.fogEndDistance = Day.fogEnd;
			RenderSettings.skybox = Day.skybox;
			switchLightsAfter = Day.headLightsOn;

			if (GameManager.Instance != null) {
				AkSoundEngine.PostEvent ("set_day", GameManager.Instance.gameObject);
			}
			break;
		case DayTime.Sunset:
			sunLight.transform.localEulerAngles = Sunset.lightAngle;
			sunLight.intensity = Sunset.lightPower;
			sunLight.shadowStrength = Sunset.shadowPower;
			sunLight.color = Sunset.lightColor;
			RenderSettings.ambientLight = Sunset.ambientColor;
			RenderSettings.fogColor = Sunset.fogColor;
			RenderSettings.fogStartDistance = Sunset.fogStart;
			RenderSettings.fogEndDistance = Sunset.fogEnd;
			RenderSettings.skybox = Sunset.skybox;
			switchLightsAfter = Sunset.headLightsOn;

			if (GameManager.Instance != null) {
				AkSoundEngine.PostEvent ("set_sunset", GameManager.Instance.gameObject);
			}
			break;
		case DayTime.Night:
			sunLight.transform.localEulerAngles = Night.lightAngle;
			sunLight.intensity = Night.lightPower;
			sunLight.shadowStrength = Night.shadowPower;
			sunLight.color = Night.lightColor;
			RenderSettings.ambientLight = Night.ambientColor;
			RenderSettings.fogColor = Night.fogColor;
			RenderSettings.fogStartDistance = Night.fogStart;
			RenderSettings.fogEndDistance = Night.fogEnd;
			RenderSettings.skybox = Night.skybox;
			switchLightsAfter = Night.headLightsOn;

			if (GameManager.Instance != null) {
				AkSoundEngine.PostEvent ("set_night", GameManager.Instance.gameObject);
			}
			break;
		}

		// Runs after the preset switch, so in Demo mode the fog distances become 50 to 700 instead
		// of the presets' 70 to 200.
		if ((GameManager.Instance != null) && (GameManager.Instance.currentGameMode == GameManager.GameMode.Demo)) {
			RenderSettings.fogStartDistance = 50f;
			RenderSettings.fogEndDistance = 700f;
		}

		// Set shadows on or off for other objects like this lightsource
		if (sunLight.shadowStrength > 0) {
			sunLight.shadows = LightShadows.Soft;
		} else {
			sunLight.shadows = LightShadows.None;
		}

		// Switch car lights for the current daytime
		GameObject[] cars = GameObject.FindGameObjectsWithTag ("Car");
		// A Car-tagged object may carry CarBehavior, CarObstacle or both, and each one present
		// gets its lights switched. The headlight shader is set on the shared material, so the
		// change reaches every renderer using that material.
		foreach (GameObject car in cars) {
			if (car.GetComponent <CarBehavior>() != null) {
				CarBehavior cb = car.GetComponent <CarBehavior>();
				if (switchLightsAfter) {
					cb.carServiceLights.SetActive (true);

					if (cb.isDemoAI) {
						cb.carServiceLights.transform.FindChild ("LightCone").GetComponent <Renderer>().sharedMaterial.shader = Shader.Find ("FX/Headlights Demo");
					} else {
						cb.carServiceLights.transform.FindChild ("LightCone").GetComponent <Renderer>().sharedMaterial.shader = Shader.Find ("FX/Headlights");
					}
				} else {
					cb.carServiceLights.SetActive (false);
				}
			}
			if (car.GetComponent <CarObstacle>() != null) {
				CarObstacle co = car.GetComponent <CarObstacle>();
				if (switchLightsAfter) {
					co.carServiceLights.SetActive (true);
				} else {
					co.carServiceLights.SetActive (false);
				}
			}
		}

		// Set as a default first, so the bias is 0.3 whenever ChangeBias returns early for lack of
		// a Racetrack or a rendered ground object.
		sunLight.shadowBias = 0.3f;
		ChangeBias ();
		CalculateSeason ();
	}

	/// <summary>
	/// Moves the horizontal texture offset of each seasonal material to one of four fixed x values
	/// and keeps its y offset. Fog settings are then refreshed through SetFog.
	/// </summary>
	public void CalculateSeason () {
		// Apply season to seasonal objects
		foreach (Material mat in seasonalMaterials) {
			switch (season) {
			case Season.Summer:
				mat.mainTextureOffset = new Vector2 (0.001f, mat.mainTextureOffset.y);
				break;
			case Season.Autumn:
				mat.mainTextureOffset = new Vector2 (0.235f, mat.mainTextureOffset.y);
				break;
			case Season.Winter:
				mat.mainTextureOffset = new Vector2 (0.469f, mat.mainTextureOffset.y);
				break;
			case Season.Spring:
				mat.mainTextureOffset = new Vector2 (0.704f, mat.mainTextureOffset.y);
				break;
			}
		}
		SetFog ();
	}

	void SetFog () {
		// Quality level 0 turns fog off. Higher levels use linear fog, which uses the start and
		// end distances set in CalculateLighting.
		if (QualitySettings.GetQualityLevel () > 0) {
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fog = true;
		} else {
			RenderSettings.fog = false;
		}
	}

	/// <summary>
	/// Cycles Day, Sunset, Night, Sunrise and back to Day, then reapplies lighting, season and fog.
	/// </summary>
	public void SwitchTime () {
		switch (dayTime) {
		case DayTime.Day:
			dayTime = DayTime.Sunset;
			break;
		case DayTime.Sunset:
			dayTime = DayTime.Night;
			break;
		case DayTime.Night:
			dayTime = DayTime.Sunrise;
			break;
		case DayTime.Sunrise:
			dayTime = DayTime.Day;
			break;
		}
		CalculateLighting ();
	}

	/// <summary>
	/// Cycles Spring, Summer, Autumn, Winter and back to Spring. Only the season and fog are
	/// reapplied; the lighting is left as it is.
	/// </summary>
	public void SwitchSeason () {
		switch (season) {
		case Season.Spring:
			season = Season.Summer;
			break;
		case Season.Summer:
			season = Season.Autumn;
			break;
		case Season.Autumn:
			season = Season.Winter;
			break;
		case Season.Winter:
			season = Season.Spring;
			break;
		}
		CalculateSeason ();
	}

	// Counter z-fighting
	void ChangeBias () {

		if (GameObject.Find ("Racetrack") == null) {
			return;
		}

		GameObject groundObject = null;

		// Searches only the direct children of Racetrack. The first child containing "_env_bg"
		// wins at once; otherwise the last child containing "_env_def" is used.
		foreach (Transform obj in GameObject.Find ("Racetrack").transform) {
			if (obj.name.ToString ().Contains ("_env_bg")) {
				groundObject = obj.gameObject;
				break;
			} else if (obj.name.ToString ().Contains ("_env_def")) {
				groundObject = obj.gameObject;
			}
		}

		if (groundObject == null || groundObject.GetComponent <Renderer>() == null) {
			return;
		}

		// Takes the largest axis of the world-space render bounds. For a ground object measuring
		// 600 by 40 by 900 this gives 900, so the bias is 900 / 1500 = 0.6.
		float terrainBiggersDimesion = 0;
		if (groundObject.GetComponent <Renderer>().bounds.size.x > terrainBiggersDimesion) {
			terrainBiggersDimesion = groundObject.GetComponent <Renderer>().bounds.size.x;
		}
		if (groundObject.GetComponent <Renderer>().bounds.size.y > terrainBiggersDimesion) {
			terrainBiggersDimesion = groundObject.GetComponent <Renderer>().bounds.size.y;
		}
		if (groundObject.GetComponent <Renderer>().bounds.size.z > terrainBiggersDimesion) {
			terrainBiggersDimesion = groundObject.GetComponent <Renderer>().bounds.size.z;
		}

		// Set values
		sunLight.shadowBias = terrainBiggersDimesion/1500;
	}
}
