/*
 * Boots the game and keeps one persistent object that holds the save data, the UI references and
 * scene loading. Awake enforces a single instance and wipes saves on the very first launch. It
 * then sets frame timing and audio and starts the Initializaztion coroutine, which runs backend
 * checks, parses the level tables, sets up the save, rebuilds the car list and loads the first
 * scene, raising initLoadingPercent at each step. Scene changes go through ExecuteDoLoadLevel,
 * which reports sceneLoadingPercent; Update smooths both percentages into the loading bars.
 * Experience, cars, tournament times and recent performance live as JSON or comma-separated
 * strings in ObscuredPrefs, so the level tables must be parsed before any level or car query.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System;
using System.Linq;
using Unity.IO.Compression;
using Facebook.Unity;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;
using UnityEngine.CrashLog;

/**********************************
 * This class acts as the game manager;
 * use this script for static variables (always-available);
 * also stores unchangeable game lists;
 * this script will never close down.
 **********************************/

public class GameManager : MonoBehaviour 
{
	/// <summary>
	/// When productionBuild is true, Awake forces unlockAll off, and Log and LogShop print nothing
	/// unless forceGameLogs is also true.
	/// </summary>
	[Header("Debug")]
	public ObscuredBool productionBuild = false;
	/// <summary>
	/// When true, InitSavedGame enables free fuel play, adds 72 cars and rebuilds the car list, and
	/// GenerateNewSaveGame skips adding the locked starter rows.
	/// </summary>
	public ObscuredBool unlockAll = false;
	public ObscuredBool forceGameLogs = false;
	
	[Header("Game informations")]
	public ObscuredString versionCode = "1.0.0";
	/// <summary>
	/// Only these values are set in the inspector; the beta flag below is worked out at startup
	/// from versionCode.
	/// </summary>
	public ObscuredInt netVersion = 0;
	public ObscuredFloat metersMultiplier = 0.12f;
	/// <summary>
	/// Set to true in Initializaztion when versionCode starts with the character '0', for example
	/// "0.9.1"; "1.0.0" gives a release build.
	/// </summary>
	[HideInInspector] public ObscuredBool betaVersion = false;
	
	[HideInInspector] public ArrayList previousOpponents = new ArrayList();
	[HideInInspector] public float previousProbability = -1;	
	/// <summary>
	/// levelValues holds one line per level of the form gain,needed,prizeType,prizeQuantity, and
	/// the first two fields must parse as integers; levelDescriptions holds one description per
	/// line.
	/// </summary>
	public TextAsset levelValues, levelDescriptions, difficultyLevels;
	[HideInInspector] public float tutorialTime = 40;
	
	[HideInInspector] public bool isRacePaused;
	[HideInInspector] public int lastTrackNumberPlayed = 1;
	[HideInInspector] public int lastSceneryNumberPlayed = 1;
	[HideInInspector] public int lastPalette = -1;
	[HideInInspector] public float performanceAverage = -1;
	[HideInInspector] public float vegetationMultiplier = 1f;
	
	[HideInInspector] public ITEMTrack selectedTrack;
	[HideInInspector] public ITEMScenery selectedScenery;
	[HideInInspector] public LocalChallengeData currentLocalChallenge = new LocalChallengeData();
	[HideInInspector] public int lastFuelCount, lastRacePos, lastRaceRecord;
	[HideInInspector] public float lastRaceTime;
	[HideInInspector] public bool lastFreeFuelStatus;
	
	[HideInInspector] public ObscuredBool didCheckTimestamp = false;
	[HideInInspector] public ObscuredBool isPlayerTurn = true;

	[Header("LoadingBar")]
	public Image splashLoadingBar;

	/// <summary>
	/// Set to Tutorial during the first-run branch of Initializaztion and to Demo by
	/// ExecuteDoLoadLevel when a demo load is requested; other loads leave it as it was.
	/// </summary>
	[HideInInspector] public GameMode currentGameMode;
	/// <summary>
	/// Startup progress from 0 to 1, raised in steps by Initializaztion; Update turns it into the
	/// splash bar fill.
	/// </summary>
	[HideInInspector] public float initLoadingPercent;
	/// <summary>
	/// Progress of the current scene load from 0 to 1, written by ExecuteDoLoadLevel and read by
	/// Update for both the loading circle and the splash bar.
	/// </summary>
	[HideInInspector] public float sceneLoadingPercent;
	
	/// <summary>
	/// Filled in Awake from components on this same GameObject, so these components must sit beside
	/// GameManager.
	/// </summary>
	[HideInInspector] public PauseManager pauseManager;
	[HideInInspector] public PurchaseManager purchaseManager;
	[HideInInspector] public UnityAdsManager unityAdsManager;
	[HideInInspector] public SceneryTrackList sceneryTrackList;
	/// <summary>
	/// Kept across scenes; ExecuteDoLoadLevel detaches it before the old scene is cleaned and
	/// reattaches it under the new scene's AudioListener object.
	/// </summary>
	[HideInInspector] public GameObject wwiseListener;

	/// <summary>
	/// GetRandomRacetrack picks from this array for the first demo load, so it must hold at least
	/// one scene name.
	/// </summary>
	[Header("List of tracks for dynamic background")]
	public string[] demoTracks;
	
	/// <summary>
	/// Per-part resistance values; ConvertUsageValue takes a resistance like these as its second
	/// argument.
	/// </summary>
	[Header("Car setup values")]
	public ObscuredInt resistance_grip = 25;			//0-11
	public ObscuredInt resistance_susp = 40;			//12-21
	public ObscuredInt resistance_brake = 60;			//22-31
	public ObscuredInt resistance_accel = 80;			//32-46
	public ObscuredInt resistance_speed = 100;			//47-61

	[Header("Maximum repair cost")]
	public ObscuredInt car_price_grip = 220;
	public ObscuredInt car_price_susp = 276;
	public ObscuredInt car_price_brake = 441;
	public ObscuredInt car_price_accel = 661;
	public ObscuredInt car_price_speed = 1102;

	[Header("Standard game setting values")]
	public ArrayList fuel_timeStamps = new ArrayList();

	/// <summary>
	/// Filled by the scenery track generator; the tutorial branch of Initializaztion takes element
	/// 0 of each list, so both must be non-empty by then.
	/// </summary>
	[HideInInspector] public ArrayList availableSceneries = new ArrayList();
	[HideInInspector] public ArrayList availableTracks = new ArrayList();
	[HideInInspector] public ArrayList sceneryElements = new ArrayList();
	[HideInInspector] public List<CarBehavior> finishGrid;
	[HideInInspector] public List<GameObject> _eventSubscribers;
	
	[Header("List of interface elements")]
	public GuiElements guiElements;
	/// <summary>
	/// Inspector-assigned references to every screen, bar and overlay, grouped so GameManager can
	/// reach any view through guiElements.
	/// </summary>
	[Serializable]
	public class GuiElements
	{
		public GUISplashScreen splashSceen;
		public GUIBarTop topBar;
		public GUIBarBottom bottomBar;
		
		public GUIIntro introView;
		public GUIScreenGarage garageView;
		public GUIScreenMailbox mailboxView;
		public GUIScreenOptions optionsView;
		public GUIScreenPause pauseView;
		public GUIScreenShop shopView;		
		
		public GUIScreenRace singleRaceView;
		public GUIScreenChallenge challengeView;
		public GUIScreenChallengeDetail challengeDetailView;
		public GUIScreenTournament tournamentView;
		public GUIScreenTournamentLadder tournamentLadderView;
		
		public GUIScreenUser userView;
		public GUIScreenInGame inGameView;
		public GUIScreenFriendList friendListView;
		public GUICustomizablePopup customPopup;
		public GUIInfo infoView;
		
		public GUIBackgroundElement effectsVignette;
		public GUIBackgroundElement effectsBGSolid;
		public GUIBackgroundElement effectsBGWindow;
		public GUIBackgroundElement effectsCheckboard;
		public GUILoading loadingPanel;	
		public GameObject inputBlocker;
		public GUIFlow flow;
		
		public Text betaText;
		
		//HighLighter - for horizontal scrollers
		public GUIScrollerMainMenu scrollerMainMenu;
		public GUIScrollerSelectScenery scrollerSelectScenery;
		public GUIScrollerSelectTrack scrollerSelectTrack;
		
        /// <summary>
        /// Not shown in the inspector.
        /// </summary>
        [HideInInspector] public GameObject lastOpenedPage;
        [HideInInspector] public ObscuredInt lastScrollerPosition;
    }
	
	/// <summary>
	/// Screen size captured in Awake before any resolution changes are applied.
	/// </summary>
	[HideInInspector] public Vector2 originalRes;
	[HideInInspector] public float settings_resolution;
	[HideInInspector] public float settings_density;

	[Header("Tutorial sprites")]
	public Sprite tutorialWon;
	public Sprite tutorialRace;
	public Sprite tutorialAcceleration;
	public Sprite tutorialBrake;
	public Sprite tutorialSlot;

	[Header("Various")]
	public Material adsMaterial;
	public Material lightMaterial;
	[HideInInspector] public List<GameObject> availableCars;
	[HideInInspector] public List<GameObject> userCars;
	[HideInInspector] public List<GameObject> shopCars;
	[HideInInspector] public List<GameObject> hiddenCars;
	/// <summary>
	/// When set, UpdateGraphicElements turns foam on above quality level 1 and off otherwise.
	/// </summary>
	[HideInInspector] public Foam foamGroup;

	/// <summary>
	/// Parallel lists with one entry per line of levelValues, so index i describes level i + 1.
	/// </summary>
	[HideInInspector] public ArrayList expGainPerLevel = new ArrayList();
	[HideInInspector] public ArrayList expNeededPerLevel = new ArrayList();
	[HideInInspector] public ArrayList descriptionPerlevel = new ArrayList();
	[HideInInspector] public ArrayList prizeTypePerLevel = new ArrayList();
	[HideInInspector] public ArrayList prizeQuantityPerLevel = new ArrayList();
	
	[HideInInspector] public ArrayList tournamentList = new ArrayList();
	[HideInInspector] public ArrayList weeklyPrizesList = new ArrayList();
	[HideInInspector] public ArrayList dailyPrizesList = new ArrayList();
	
	/// <summary>
	/// Static guard set by the first Awake; later copies of this object see it and destroy
	/// themselves.
	/// </summary>
	static bool _instantiated;
	/// <summary>
	/// Global access point, assigned only by the instance that survives Awake.
	/// </summary>
	[HideInInspector] public static GameManager Instance = null;
	
	/// <summary>
	/// Game modes stored in currentGameMode.
	/// </summary>
	[HideInInspector]
	public enum GameMode
    {
		Demo,
		SingleRace,
		Challenge,
		Tournament,
		Simulation,
		Tutorial
	}


	/// <summary>
	/// Runs before Start on every copy of the GameManager object, including duplicates brought in
	/// by a scene reload.
	/// </summary>
	void Awake ()
	{
		// Called ahead of the singleton check, so it runs even on a copy that is about to be
		// destroyed.
		DownloadObb();
		
		// A second GameManager arriving with a reloaded scene is removed here, leaving the
		// original instance and its state in place.
		if (_instantiated)
		{	
			Destroy(gameObject);
			return;
		}
		
		_instantiated = true;		
		// Keeps this object and the EventSystem alive across scene loads; CleanScene also skips
		// both by name.
		DontDestroyOnLoad (gameObject);
		DontDestroyOnLoad(GameObject.Find("EventSystem"));
		Instance = this;

		//Make sure splash screen is loaded
		guiElements.splashSceen.gameObject.SetActive(true);
		
		//*** first time ever running
		if (ObscuredPrefs.GetInt("user_beganNewGame") == 0)
		{
			// Runs only while user_beganNewGame is 0, which is before the flag is set below; the
			// two plain PlayerPrefs strings are read before the wipe and written back after it.
			Log ("Starting new game; all previous save data will be deleted (except for IDFV and country).");
			
			//conserve IFDV before deleting saved data (in case user deleted app, come back and create a guest account)
			string tempIDFV = PlayerPrefs.GetString("IDFV");
			string tempCountry = PlayerPrefs.GetString("country");
			
			ObscuredPrefs.DeleteAll();
			ObscuredPrefs.Save();
			
			ObscuredPrefs.SetInt ("user_beganNewGame", 1);
			PlayerPrefs.SetString("IDFV", tempIDFV);
			PlayerPrefs.SetString("country", tempCountry);
			ObscuredPrefs.Save();
		}

		// Reads BackendManager.Instance here, so that singleton must already exist when Awake
		// runs.
		CrashReporting.Init("YOUR_CRASH_REPORTING_APP_ID", versionCode, BackendManager.Instance.GetUniqueIdentifier());

		// This check sits after the first-run wipe and before InitSavedGame reads unlockAll, so
		// production builds never add the extra cars.
		if (productionBuild == true)
			unlockAll = false;
		
		// Blocks input until Initializaztion finishes and turns it off again.
		guiElements.inputBlocker.SetActive(true);

		originalRes = new Vector2 (Screen.width, Screen.height);
		Input.multiTouchEnabled = false;
		Application.targetFrameRate = 60;
		// A 1/60 s physics step, matching the 60 fps target set above.
		Time.fixedDeltaTime = 0.016666668f;
		// Screen sleep timeout, in seconds.
		Screen.sleepTimeout = 90;
		
		purchaseManager = Instance.GetComponent<PurchaseManager>();
		unityAdsManager = Instance.GetComponent<UnityAdsManager>();
		sceneryTrackList = Instance.GetComponent<SceneryTrackList>();
		pauseManager = Instance.GetComponent<PauseManager>();
		
		//Wwise init
		uint bankID;
		// The sound bank is loaded before any PostEvent call, so the events below can resolve.
		AkSoundEngine.LoadBank("symefen_race_01.bnk", AkSoundEngine.AK_DEFAULT_POOL_ID, out bankID);
		wwiseListener = GameObject.Find("Wwise_Listener");
		DontDestroyOnLoad(wwiseListener);
		
		//start environment SFX (will stop on scene change)
		AkSoundEngine.PostEvent("environment_off", gameObject);
	
		// Started by name, so the coroutine's exact method name (spelling included) must match
		// this string.
		StartCoroutine("Initializaztion");
	}
	
	/// <summary>
	/// On Android, fetches the expansion files when either the main or the patch OBB path is
	/// missing; on other platforms it only logs and returns.
	/// </summary>
	private void DownloadObb()
	{
		if (!GooglePlayDownloader.RunningOnAndroid())
		{
			Debug.Log("Trying to start OBB downloader, but apparently not running on Android.");
			return;
		}
		
		Debug.Log("OBB downloader: starting process...");
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		if (!string.IsNullOrEmpty(expPath))	//external storage is available (SD card mounted)
		{
			string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
			string patchPath = GooglePlayDownloader.GetPatchOBBPath (expPath);
			// The path is logged with the storage prefix cut off, using Substring(expPath.Length).
			Debug.Log ("OBB downloader: Main path:..." + (mainPath == null ? " Not available." : mainPath.Substring (expPath.Length)));
			Debug.Log ("OBB downloader: Patch path: ..." + (patchPath == null ? " Not available." : patchPath.Substring (expPath.Length)));
			
			// Also triggers when only one of the two files is present.
			if (string.IsNullOrEmpty (mainPath) || string.IsNullOrEmpty (patchPath))	//neither OBB is available, we do need to download it
			{
				//Will popup downloader overlay and run coroutine to check if OBB are correctly downloaded (GooglePlayDownloader.cs).
				//NOTE: you have to manually upload OBB to Google Developer Console first (test channel at least), and manually download
				//main and patch
				Debug.Log("OBB downloader: will now attempt to fetch OBB file...");
				GooglePlayDownloader.FetchOBB();
			}

		}
		else
		{
			Debug.Log("OBB downloader: external storage not available.");
		}
	}
	
	/// <summary>
	/// Runs after Awake, so the language is already stored by the time LanguageManager applies it.
	/// </summary>
	void Start ()
	{
		//Language
		if (string.IsNullOrEmpty(ObscuredPrefs.GetString("settings_language")))
		{
			// Only fills an empty setting; InitSavedGame and GenerateNewSaveGame call SaveLanguage
			// again on a first run.
			SaveLanguage();	//language management
		}
		
		LanguageManager.Instance.SetLanguage();
	}
	
	/// <summary>
	/// Short default unit labels for ConvertSecondsToRemainingTime; Localize replaces them with
	/// translated strings.
	/// </summary>
	private string textTimeD = "d";
	private string textTimeH = "h";
	private string textTimeM = "m";
	private string textTimeS = "s";
	
	private void Localize()
	{
		textTimeD = LanguageManager.Instance.GetLocalizedString("pr_label_days");
		textTimeH = LanguageManager.Instance.GetLocalizedString("pr_label_hours");
		textTimeM = LanguageManager.Instance.GetLocalizedString("pr_label_minutes");
		textTimeS = LanguageManager.Instance.GetLocalizedString("pr_label_seconds");
	}
	
	#region ***** INITIALIZAZTION ***** //
	
	/// <summary>
	/// Startup sequence. Each stage raises initLoadingPercent for the splash bar, and the stages
	/// must run in this order because later steps read data set by earlier ones.
	/// </summary>
	private IEnumerator Initializaztion ()
	{
		// Lets Awake and Start finish, including the language setup, before startup work begins.
		yield return new WaitForSeconds(0.1f);
		
        //***** SETUP FOR BETA VERSION (check front '0')
		string version = versionCode;
		// Reset first so the flag reflects only the current versionCode.
		betaVersion = false;
		if (version.Substring(0,1) == "0")
		{	
			betaVersion = true;
		}

		if (!betaVersion)
		{
			guiElements.betaText.transform.parent.gameObject.SetActive(false);
			GoogleAnalyticsV4.instance.StartSession();
			Log ("Playing release version.");
		}
		else
		{
			// In beta builds the analytics component is set to dry run and disabled, so no session
			// is started.
			GoogleAnalyticsV4.instance.dryRun = true;
			GoogleAnalyticsV4.instance.enabled = false;
			
			Log("Playing beta version.");
			guiElements.betaText.transform.parent.gameObject.SetActive(true);
			guiElements.betaText.text = "Pocket Rush - BETA v" + versionCode + "\nCopyright symeFen games";
		}
		
		Log ("Waiting FB plugin initialization to complete...");
		float fbTimeout = 0;
		// Polls until the plugin reports it is initialised or two seconds of unscaled time pass.
		// Each pass adds the frame's unscaled delta to fbTimeout, so time passes even with
		// timeScale at 0. On timeout, startup goes on without the plugin.
		while (!FacebookManager.Instance.IsInited())
		{
			fbTimeout += Time.unscaledDeltaTime;
			
			if (fbTimeout >= 2f)
			{
				Log ("FB plugin initializazion timeout; will continue in background.");
				break;
			}
			
			yield return new WaitForSeconds(0.01f);
		}
		
		initLoadingPercent = 0.1f;
		
		Log ("Waiting for FB login sequence to complete...");
		fbTimeout = 0;
		// Same polling as above, with a five-second limit, waiting for the login sequence to
		// finish.
		while (!FacebookManager.Instance.loginSequenceComplete)
		{
			fbTimeout += Time.unscaledDeltaTime;
			
			if (fbTimeout >= 5f)
			{
				Log ("FB login sequence timeout; will continue in background.");
				break;
			}
			
			yield return new WaitForSeconds(0.01f);
		}
		
		initLoadingPercent = 0.2f;
		
		//***** CHECK IF GAME VERSION IS STILL ACCEPTED & GET TIMESTAMP
		yield return BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_CheckVersion());
		// The version check and the timestamp fetch are each awaited in turn before anything reads
		// save data.
		yield return BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTimestamp());
		
		// Started without waiting, so avatar refresh runs alongside the rest of startup.
		AvatarManager.Instance.StartCoroutine("RefreshAllAvatars");
		
		initLoadingPercent = 0.3f; //***** 0.3 for game experience values (levels increase)

		// Every line must have four comma-separated fields whose first two parse as integers. The
		// lists are appended to, not cleared, so this parse must run only once.
		string[] entries = levelValues.text.Split(new char[] {'\n'} );
		foreach (string level in entries)
		{ 
			string[] data = level.Split(new char[] {','});
			expGainPerLevel.Add(int.Parse(data[0]));
			expNeededPerLevel.Add(int.Parse(data[1]));
			prizeTypePerLevel.Add(data[2]);
			prizeQuantityPerLevel.Add(data[3]);
		}
		
		string[] descriptions = levelDescriptions.text.Split(new char[] {'\n'} );
		foreach (string entry in descriptions)
		{
			descriptionPerlevel.Add(entry);
		}

		// Must come after the level tables are filled, because the save setup and the car list
		// below use GetPlayerLevel and the prize lists.
		InitSavedGame();
		
		yield return new WaitForSeconds(0.1f);
		
		
		initLoadingPercent = 0.4f;
		
		//***** GET GAME DATA
		yield return BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetGameData());
		
		//*****UPDATE FUEL/ENERGY
		yield return new WaitForSeconds(0.1f);
		
		initLoadingPercent = 0.5f;
		
		// FuelManager must sit on this same GameObject.
		GetComponent<FuelManager>().Init();
		
		// Rebuilds the garage from the saved cars using the current level, so any level-prize cars
		// the player missed are added.
		UpdateCarList();		

		// Fills availableSceneries and availableTracks, which the tutorial branch and
		// LoadFirstDemoTrack read next.
		yield return StartCoroutine(sceneryTrackList.GenerateSceneryTracks());
		
		//******** TUTORIAL ********//
		if (ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
		{
			// First-run branch: loads the tutorial scene on the first scenery and track. Unlike
			// the other branch, it skips the login, the week data and the repeating login.
			currentGameMode = GameMode.Tutorial;
			selectedScenery = (ITEMScenery)availableSceneries[0];
			selectedTrack = (ITEMTrack)availableTracks[0];
			// DoLoadLevel's argument order is (scene, demo, doLoading, forward).
			yield return StartCoroutine(DoLoadLevel("101", false, true, true));
			yield return new WaitForSeconds(0.3f);
		
			// Jumps straight to full, because the login and tournament steps of the other branch
			// are skipped.
			initLoadingPercent = 1;
			guiElements.topBar.RefreshCoins();
			guiElements.topBar.RefreshCash();
			guiElements.topBar.RefreshEnergy();
		
			guiElements.loadingPanel.ForceOpen ();
			guiElements.introView.ForceOpen();
		
			yield return new WaitForSeconds(0.7f);
			// The splash fades only after the loading panel and intro are open underneath it, so
			// no blank frame shows.
			guiElements.splashSceen.FadeOut();
		
			AkSoundEngine.PostEvent("game_start", gameObject);
		
			yield return new WaitForSeconds(0.3f);			
			
			guiElements.introView.FadeInButtons();
		
			guiElements.inputBlocker.SetActive(false);
			
			// When TriggerVersionPopup returns false, the coroutine ends here.
			if (!BackendManager.Instance.TriggerVersionPopup()) { yield break; }
			
			yield return true;
		}
		else
		{
			//***** LOAD FIRST LEVEL
			yield return StartCoroutine(LoadFirstDemoTrack(GetRandomRacetrack()));
			// Normal branch: a random demo track is loaded behind the intro before login.
			yield return new WaitForSeconds(0.1f);

			initLoadingPercent = 0.7f; //***** 0.7f for shop ad check

			guiElements.shopView.CheckAd();

			//***** LOGIN (sets initLoadingPercent 0.8f)
			BackendManager.Instance.overwriteSaveData = true;
			// overwriteSaveData is set just before the login, so the data from this login replaces
			// local save values.
			yield return BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false, true));
			yield return new WaitForSeconds(0.1f);
			
			initLoadingPercent = 0.8f;



			//***** Get week data (sets initLoadingPercent 0.9f)
			if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("user_idLogin")))
			{
				// Both tournament result requests and the challenge refresh are started without
				// waiting, and only for players with a stored login ID.
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(true));
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults(false));
				BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_RefreshChallenges());
			}
			
			initLoadingPercent = 0.9f; //***** 0.9f for avatar cache cleanup
			
			// Runs after the avatar refresh started earlier, so only avatars the refresh no longer
			// uses are removed.
			AvatarManager.Instance.DeleteUnusedAvatars();
			
			initLoadingPercent = 1;

		
			guiElements.topBar.RefreshCoins();
			guiElements.topBar.RefreshCash();
			guiElements.topBar.RefreshEnergy();
			
			
			guiElements.loadingPanel.ForceOpen();
			guiElements.introView.ForceOpen();
		
			yield return new WaitForSeconds(0.7f);
			guiElements.splashSceen.FadeOut();
		
			AkSoundEngine.PostEvent("game_start", gameObject);
		
			yield return new WaitForSeconds(0.3f);
			
			guiElements.introView.FadeInButtons();
		
			guiElements.inputBlocker.SetActive(false);
			
			// The repeating login below is scheduled only when TriggerVersionPopup returns true.
			if (!BackendManager.Instance.TriggerVersionPopup()) { yield break; }
		
			// Calls ContinuousLogin by name on BackendManager every 120 seconds, starting 120
			// seconds from now.
			BackendManager.Instance.InvokeRepeating("ContinuousLogin", 120, 120);
			
			yield return true;
		}
	}
	
	#endregion
	
	#region ***** GAME DATA ***** //
	
	/// <summary>
	/// First-run defaults plus applying the stored settings. It is called on every start, but its
	/// first block runs only while settings_hasAlreadyPlayed is 0.
	/// </summary>
	private void InitSavedGame()
	{
		if (ObscuredPrefs.GetInt("settings_hasAlreadyPlayed") == 0)
		{
			// The flag is saved right away, so the first-run block below runs once even if setup
			// is cut short later.
			ObscuredPrefs.SetInt("settings_hasAlreadyPlayed", 1);
			ObscuredPrefs.Save();
				
			Log ("First time playing.");
						
			//genera save game
			GenerateNewSaveGame();

			//reset settings
			ObscuredPrefs.SetInt("settings_music", 1);
			ObscuredPrefs.SetInt("settings_sound", 1);
			// Stores quality level 2; SetupGraphics below applies it.
			InitGraphicsQuality();
			SaveLanguage();
			
		}
		
		//SETTINGS - apply music and sound on/off states
		if (ObscuredPrefs.GetInt("settings_music") == 0)
		{
			// The music and sound settings are stored as 1 for on and 0 for off; 0 posts the
			// matching mute event on every start.
			AkSoundEngine.PostEvent("bgm_off", gameObject);
		}
		
		if (ObscuredPrefs.GetInt("settings_sound") == 0)
		{
			AkSoundEngine.PostEvent("sfx_off", gameObject);
		}
		
		SetupGraphics();
		
		//debug
		if (unlockAll == true)
		{
			// Debug path: adds cars 01 to 04 of rows 2 through 19, which is 72 cars, then rebuilds
			// the list so they show.
			ObscuredPrefs.SetInt("user_fuelFreePlay", 1);
			
			guiElements.userView.AddCar("201", 1, 0);
			guiElements.userView.AddCar("202", 1, 0);
			guiElements.userView.AddCar("203", 1, 0);
			guiElements.userView.AddCar("204", 1, 0);
			
			guiElements.userView.AddCar("301", 1, 0);
			guiElements.userView.AddCar("302", 1, 0);
			guiElements.userView.AddCar("303", 1, 0);
			guiElements.userView.AddCar("304", 1, 0);
			
			guiElements.userView.AddCar("401", 1, 0);
			guiElements.userView.AddCar("402", 1, 0);
			guiElements.userView.AddCar("403", 1, 0);
			guiElements.userView.AddCar("404", 1, 0);
			
			guiElements.userView.AddCar("501", 1, 0);
			guiElements.userView.AddCar("502", 1, 0);
			guiElements.userView.AddCar("503", 1, 0);
			guiElements.userView.AddCar("504", 1, 0);
			
			guiElements.userView.AddCar("601", 1, 0);
			guiElements.userView.AddCar("602", 1, 0);
			guiElements.userView.AddCar("603", 1, 0);
			guiElements.userView.AddCar("604", 1, 0);
			
			guiElements.userView.AddCar("701", 1, 0);
			guiElements.userView.AddCar("702", 1, 0);
			guiElements.userView.AddCar("703", 1, 0);
			guiElements.userView.AddCar("704", 1, 0);
			
			guiElements.userView.AddCar("801", 1, 0);
			guiElements.userView.AddCar("802", 1, 0);
			guiElements.userView.AddCar("803", 1, 0);
			guiElements.userView.AddCar("804", 1, 0);
			
			guiElements.userView.AddCar("901", 1, 0);
			guiElements.userView.AddCar("902", 1, 0);
			guiElements.userView.AddCar("903", 1, 0);
			guiElements.userView.AddCar("904", 1, 0);
			
			guiElements.userView.AddCar("1001", 1, 0);
			guiElements.userView.AddCar("1002", 1, 0);
			guiElements.userView.AddCar("1003", 1, 0);
			guiElements.userView.AddCar("1004", 1, 0);
			
			guiElements.userView.AddCar("1101", 1, 0);
			guiElements.userView.AddCar("1102", 1, 0);
			guiElements.userView.AddCar("1103", 1, 0);
			guiElements.userView.AddCar("1104", 1, 0);
			
			guiElements.userView.AddCar("1201", 1, 0);
			guiElements.userView.AddCar("1202", 1, 0);
			guiElements.userView.AddCar("1203", 1, 0);
			guiElements.userView.AddCar("1204", 1, 0);
			
			guiElements.userView.AddCar("1301", 1, 0);
			guiElements.userView.AddCar("1302", 1, 0);
			guiElements.userView.AddCar("1303", 1, 0);
			guiElements.userView.AddCar("1304", 1, 0);
			
			guiElements.userView.AddCar("1401", 1, 0);
			guiElements.userView.AddCar("1402", 1, 0);
			guiElements.userView.AddCar("1403", 1, 0);
			guiElements.userView.AddCar("1404", 1, 0);
			
			guiElements.userView.AddCar("1501", 1, 0);
			guiElements.userView.AddCar("1502", 1, 0);
			guiElements.userView.AddCar("1503", 1, 0);
			guiElements.userView.AddCar("1504", 1, 0);
			
			guiElements.userView.AddCar("1601", 1, 0);
			guiElements.userView.AddCar("1602", 1, 0);
			guiElements.userView.AddCar("1603", 1, 0);
			guiElements.userView.AddCar("1604", 1, 0);
				
			guiElements.userView.AddCar("1701", 1, 0);
			guiElements.userView.AddCar("1702", 1, 0);
			guiElements.userView.AddCar("1703", 1, 0);
			guiElements.userView.AddCar("1704", 1, 0);

			guiElements.userView.AddCar("1801", 1, 0);
			guiElements.userView.AddCar("1802", 1, 0);
			guiElements.userView.AddCar("1803", 1, 0);
			guiElements.userView.AddCar("1804", 1, 0);

			guiElements.userView.AddCar("1901", 1, 0);
			guiElements.userView.AddCar("1902", 1, 0);
			guiElements.userView.AddCar("1903", 1, 0);
			guiElements.userView.AddCar("1904", 1, 0);

			UpdateCarList();
		}
	}
	
	/// <summary>
	/// Writes "en" first so any language without a case keeps English. The three Chinese system
	/// languages all map to "zh", and a later call overwrites any earlier choice.
	/// </summary>
	public void SaveLanguage()
	{
		//language detection (always override last choice if different)
		ObscuredPrefs.SetString("settings_language", "en"); //default language
		switch (Application.systemLanguage)
		{
			case SystemLanguage.English: ObscuredPrefs.SetString("settings_language", "en"); break;
			case SystemLanguage.Spanish: ObscuredPrefs.SetString("settings_language", "es"); break;
			case SystemLanguage.German: ObscuredPrefs.SetString("settings_language", "de"); break;
			case SystemLanguage.Italian: ObscuredPrefs.SetString("settings_language", "it"); break;
			case SystemLanguage.French: ObscuredPrefs.SetString("settings_language", "fr"); break;
			case SystemLanguage.Russian: ObscuredPrefs.SetString("settings_language", "ru"); break;
			case SystemLanguage.ChineseSimplified: ObscuredPrefs.SetString("settings_language", "zh"); break;
			case SystemLanguage.ChineseTraditional: ObscuredPrefs.SetString("settings_language", "zh"); break;
			case SystemLanguage.Chinese: ObscuredPrefs.SetString("settings_language", "zh"); break;
			case SystemLanguage.Japanese: ObscuredPrefs.SetString("settings_language", "ja"); break;
		}
	}
	
	/// <summary>
	/// Resets every save key to a fresh account: no login, zero experience, 2300 coins, full fuel,
	/// default ghost mode and an empty car list with the starter cars added.
	/// </summary>
	public void GenerateNewSaveGame()
	{
		//BACKEND
		ObscuredPrefs.SetString("user_loginType", string.Empty);
		// Empty login keys mark the player as a guest; GetPlayerUsername then returns "Guest", and
		// Initializaztion skips the week data requests.
		ObscuredPrefs.SetString("user_idLogin", string.Empty);
		ObscuredPrefs.SetString("user_fbId", string.Empty);
		
		//progress
		ObscuredPrefs.SetFloat("user_exp", 0);
		
		//give offline money
		ObscuredPrefs.SetInt("user_coins", 2300);
		// The log_ absolute counters start equal to the starting balances.
		ObscuredPrefs.SetInt("user_cash", 0);
		ObscuredPrefs.SetInt("log_coinsAbsolute", 2300);
		ObscuredPrefs.SetInt("log_cashAbsolute", 0);
		
		//fuel/energy
		ObscuredPrefs.SetInt ("user_fuel", 10);
		ObscuredPrefs.SetInt ("user_energy", 5);
		
		//server communication flags
		ObscuredPrefs.SetInt ("user_transactionsCount", 1);
        // Transaction and last-login flags start at 1 for a new account.
        ObscuredPrefs.SetInt("user_lastLoginCompleted", 1);
		
		//best ghosts and performance
		ObscuredPrefs.SetString("user_lastRaces", "0.5,0.5,0.5,0.5,0.5,0.5,0.5,0.5,0.5,0.5");
		// Ten entries of 0.5 set the window length that UpdatePlayerPerformance keeps, because it
		// shifts the list rather than growing it.
		ObscuredPrefs.SetString("settings_ghostSelection", GhostBehavior.GhostMode.LocalBest.ToString());

		//MAX FUEL & ENERGY
		ObscuredPrefs.SetInt("fuel_maxQuantity", 10);			//max fuel (before energy) storage
		ObscuredPrefs.SetInt("fuel_refillTime", 960);			//max refill time: 16m (960 seconds)
		ObscuredPrefs.SetInt("fuel_maxTanksForPack", 10);		//max quantity of tanks in pack
		ObscuredPrefs.SetInt("fuel_maxPacks", 1);				//max quantity of packs for tank refill
		ObscuredPrefs.SetInt("user_energyResistance", 5);		//max energy before start consuming
		// Called after every fuel_ and energy key above is written, so the recalculation sees the
		// new limits.
		FuelManager.Instance.RecalculateMaxFuel();
		
		//CARS
		Hashtable carsList = new Hashtable();
		// The car list is reset to an empty JSON object before any car is added.
		ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(carsList));
		
		//make sure TrackMaster cars (first of each row) are unlocked always
		guiElements.userView.AddCar("101", 1, 1);
		
		// Rows 2 to 4 are added locked unless unlockAll is on; in that case InitSavedGame adds
		// them purchased.
		if (unlockAll == false)
		{
			guiElements.userView.AddCar("201", 0, 0);
			guiElements.userView.AddCar("202", 0, 0);
			guiElements.userView.AddCar("203", 0, 0);
			guiElements.userView.AddCar("204", 0, 0);
			
			guiElements.userView.AddCar("301", 0, 0);
			guiElements.userView.AddCar("302", 0, 0);
			guiElements.userView.AddCar("303", 0, 0);
			guiElements.userView.AddCar("304", 0, 0);
			
			guiElements.userView.AddCar("401", 0, 0);
			guiElements.userView.AddCar("402", 0, 0);
			guiElements.userView.AddCar("403", 0, 0);
			guiElements.userView.AddCar("404", 0, 0);
		}
		
		// Matches the key of the starter car added above, so GetSelectedCar finds it.
		ObscuredPrefs.SetInt("user_selectedCar", 101);
			
		SaveLanguage();
	}
	
	/// <summary>
	/// Repairs the saved car list and rebuilds the garage scroller. It removes unwanted IDs, marks
	/// gift cars as purchased, adds cars earned by level, saves the list, then sorts every
	/// non-special car prefab into owned, shop or hidden groups. Owned cars get one UI entry each;
	/// shop and hidden cars get one locked entry per run of cars with the same title.
	/// </summary>
	public void UpdateCarList()
	{
		foreach (Transform entry in guiElements.userView.carScroller.transform)
		{
			// Destroy takes effect at the end of the frame, so the old entries are gone before the
			// new ones are drawn.
			Destroy(entry.gameObject);
		}
		
		Log ("Removing glitched cars and trying to add missing cars...");
		
		Hashtable carsList = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));
		
		// These IDs are always dropped from the saved list before it is saved again.
		try { carsList.Remove("5"); } catch {}
		try { carsList.Remove("6"); } catch {}
		try { carsList.Remove("7"); } catch {}
		try { carsList.Remove("8"); } catch {}
		try { carsList.Remove("800"); } catch {}

		//remove all 'gift' from garage cars
		foreach (Hashtable entry in carsList.Values)
		{
			// The catch skips entries that lack a gift value or hold it as a non-string.
			try
			{
				// Any gift car becomes purchased here, so the grouping below puts it in the owned
				// group.
				if ((string)entry["gift"] == "1")
				{
					entry["purchased"] = "1";
				}
			}
			catch {}
		}
		
		//compare player level vs prize list to add missed cars
		int level = GetPlayerLevel();
		for (int i = 0; i < prizeTypePerLevel.Count; i++)
		{
			// Only levels already passed count. At level 5, indices 0 to 3 (levels 1 to 4) are
			// checked, and the current level's prize is not given here.
			if (level > (i + 1))
			{
				string prizeType = (string)prizeTypePerLevel[i];
				if (prizeType == "unlock" || prizeType == "car")
				{
					string carId = (string)prizeQuantityPerLevel[i];
					if (prizeType == "unlock")
					{
						//add 4 cars in the same category (level, e.g. 120 -> 12001-12004 added)
						for (int j = 1; j < 5; j++)
						{
							// For prize quantity "12", the IDs "1201" to "1204" are added.
							guiElements.userView.AddCar(carId + "0" + j, 0, 0, carsList);
						}
					}
					else
					{
						//add 1 specific purchased and selected car (e.g. 120 -> 120 added)
						guiElements.userView.AddCar(carId, 1, 1, carsList);
					}
				}
			}
		}

		//save
		ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(carsList));
		
		//USER CAR LIST		
		UnityEngine.Object[] cars = Resources.LoadAll("Prefabs/Cars/Models");
        // Rebuilt on every call; only special-category prefabs are left out.
        availableCars = new List<GameObject>(); //static list

		for (int i = 0; i < cars.Length; i++)
		{
			GameObject car = (GameObject)cars[i]; //target current car prefab
			if (car.GetComponent<Car>().category != Car.CATEGORY.Special)
			{
				availableCars.Add((GameObject)cars[i]);
			}
		}
		
		availableCars.Sort(delegate(GameObject a, GameObject b)
		{
			// Every prefab's Car.ID must parse as an integer. The numeric order puts cars with the
			// same title next to each other, which the grouping by title below relies on.
			return int.Parse( a.GetComponent<Car>().ID ).CompareTo( int.Parse( b.GetComponent<Car>().ID ) );	//STRING IS THE 3D CAR PREFAB FILENAME
		});
		
		userCars = new List<GameObject>();	//personal garage (includes purchased)
		shopCars = new List<GameObject>();	//shop (not purchased)
		hiddenCars = new List<GameObject>();//not in initial list at all (for lvl up increase)
		foreach (GameObject car in availableCars)
		{
			Car script = car.GetComponent<Car>();
			bool isHidden = true;
			// A car is hidden only when its ID is missing from the saved list. A listed car with
			// purchased not "1" and gift not "0" ends up in none of the three groups.
			foreach (string key in carsList.Keys)
			{
				if (key == script.ID)
				{
					Hashtable data = (Hashtable)carsList[key];
					if ((string)data["purchased"] == "1")
					{
						userCars.Add (car);
					}
					else if ((string)data["gift"] == "0")
					{
						shopCars.Add (car);
					}
					isHidden = false;
				}
			}
			
			if (isHidden == true)
			{
				hiddenCars.Add (car);
			}
		}
		
		Log ("Regenerating car list. Player cars: " + userCars.Count + ", shop cars: " + shopCars.Count + ", hidden cars: " + hiddenCars.Count + ".");
		
		//add entries to car list view
		int entryId = 0;
		// entryId counts up across all three groups, so each entry's index matches its car's
		// position in the combined order.
		foreach (GameObject data in userCars)
		{
			Car script = data.GetComponent<Car>();
			GameObject prefabEntry = Instantiate(guiElements.userView.carEntry) as GameObject;
			prefabEntry.transform.SetParent(guiElements.userView.carScroller.transform, false);
			prefabEntry.transform.localScale = Vector3.one;
			prefabEntry.GetComponent<ENTRYUserCar>().SetupCarEntry(script, entryId, true, false);
			entryId++;
		}
		
		//shop cars
		string lastCategory = string.Empty;
		// Only the first car of each run of same-title cars gets a locked entry, but entryId still
		// rises for every car. Shop titles A, A, B starting at index 5 give entries 5 and 7.
		foreach (GameObject data in shopCars)
		{
			Car script = data.GetComponent<Car>();
			
			if (script.title != lastCategory)
			{
				//add lock for new category, but overwrite title
				GameObject prefabEntry = Instantiate(guiElements.userView.carEntry) as GameObject;
				prefabEntry.transform.SetParent(guiElements.userView.carScroller.transform, false);
				prefabEntry.transform.localScale = Vector3.one;
				prefabEntry.GetComponent<ENTRYUserCar>().SetupCarEntry(script, entryId, false, false);
			}
			
			lastCategory = script.title;
			entryId++;
		}
		
		//hidden cars
		lastCategory = string.Empty;
		foreach (GameObject data in hiddenCars)
		{
			Car script = data.GetComponent<Car>();
			
			// Gift cars never get a hidden entry, but they still reset lastCategory and advance
			// entryId.
			if (script.title != lastCategory && !script.gift)
			{
				//add lock for new category, but overwrite title
				GameObject prefabEntry = Instantiate(guiElements.userView.carEntry) as GameObject;
				prefabEntry.transform.SetParent(guiElements.userView.carScroller.transform, false);
				prefabEntry.transform.localScale = Vector3.one;
				prefabEntry.GetComponent<ENTRYUserCar>().SetupCarEntry(script, entryId, false, true);
			}
			
			lastCategory = script.title;
			entryId++;
		}
		
		//clear lists
		try { userCars.Clear(); } catch {}
		// Only the temporary groups are cleared; availableCars keeps the sorted prefabs.
		try { shopCars.Clear(); } catch {}
		try { hiddenCars.Clear(); } catch {}
		try { carsList.Clear(); } catch {}
		
	}
	
	/// <summary>
	/// Returns the saved data of the car whose ID is stored in user_selectedCar. It returns null
	/// when that ID has no entry or the stored JSON cannot be read as a table.
	/// </summary>
	public Hashtable GetSelectedCar()
	{
		//find car by its default id (which indicates the 3d filename) in the car list
		string id;
		int index = ObscuredPrefs.GetInt("user_selectedCar");
		id = index.ToString();
		try
		{
			Hashtable carsList = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));
			// A Hashtable returns null for a missing key, so the catch only handles decode or cast
			// failures.
			return (Hashtable)carsList[id];			
		}
		catch
		{
			Log ("Could not get car id '" + id + "' from cars list. The game may crash.");
		}
		
		return null;
	}
	
	/// <summary>
	/// Same lookup as GetSelectedCar, for any ID passed in.
	/// </summary>
	public Hashtable GetUserCarByID(string id)
	{
		try
		{
			Hashtable carsList = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));
			return (Hashtable)carsList[id];			
		}
		catch
		{
			Log ("Could not get car id '" + id + "' from cars list. The game may crash.");
		}
		
		return null;
	}
	
	#endregion
	
	#region ***** EXPERIENCE MANAGEMENT ***** //
	
	/// <summary>
	/// Levels use cumulative thresholds. With needs of 100 and 200, experience 150 passes 100 but
	/// is under 300, so the level is 2; past every threshold it is the last level. The result is
	/// clamped to 1-101.
	/// </summary>
	public int GetPlayerLevel()
	{
		ObscuredFloat experience = ObscuredPrefs.GetInt("user_exp");
		float progressiveNeededExperience = 0;
		// Goes through the needs in order and adds each to the running total, stopping at the
		// first total above the stored experience.
		for (int i = 0; i < expNeededPerLevel.Count; i++)
		{
			progressiveNeededExperience += (int)expNeededPerLevel[i];
			if (experience < progressiveNeededExperience)
			{
				return Mathf.Clamp(i + 1, 1, 101);
			}
		}
		
		return Mathf.Clamp(expNeededPerLevel.Count, 1, 101);	//past every threshold: the last level
	}
	
	/// <summary>
	/// Both getters index their table by level - 1, so the tables must be loaded and hold an entry
	/// for the current level.
	/// </summary>
	public int GetExperienceGain()
	{
		int level = GetPlayerLevel();
		return (int)expGainPerLevel[level - 1]; //list doesn't start from level 0
	}
	
	public int GetExperienceNeeded()
	{
		int level = GetPlayerLevel();
		return (int)expNeededPerLevel[level - 1]; //list doesn't start from level 0
	}
	
	/// <summary>
	/// Experience earned inside the current level. With needs 100 and 200, experience 150 is level
	/// 2: after index 0 the subtraction is 100, at index 1 the total 300 is above 150, so it
	/// returns 50.
	/// </summary>
	public int GetCurrentLevelExperience()
	{
		ObscuredInt mainExperience = ObscuredPrefs.GetInt("user_exp");
		
		//edge case - if lvl1, return exp as is
		if (GetPlayerLevel() == 1) return mainExperience;
		
		//other levels: return exp only of current level (remove all exp from previous levels)
		float progressiveNeededExperience = 0;
		float subTraction = 0;
		for (int i = 0; i < expNeededPerLevel.Count; i++)
		{
			progressiveNeededExperience += (int)expNeededPerLevel[i];
			// The i > 0 check skips level 1, which is handled above.
			if (mainExperience < progressiveNeededExperience && i > 0)
			{
				return Mathf.RoundToInt( mainExperience - subTraction ); //return normalized exp by subtracting prev exp
			}
			subTraction = progressiveNeededExperience;
		}
		
		// Past every threshold it returns 0.
		return 0;
	}
	
	//returns true if player is levelling up
	public bool AddExperience(float multiplier = 1)
	{
		// The gain comes from the level held before the award. A gain of 40 with multiplier 1.5
		// adds 60, rounded to the nearest integer.
		float secureGain = GetExperienceGain();
		secureGain *= multiplier;
		int level = GetPlayerLevel();
		
		ObscuredPrefs.SetInt("user_exp", ObscuredPrefs.GetInt("user_exp") + Mathf.RoundToInt(secureGain));
		
		// A jump across several levels still returns true once, and the log shows only the final
		// level.
		if (GetPlayerLevel() > level)
		{			
			Log ("Level up! New level: " + GetPlayerLevel() + ".");
			return true;
		}
		
		return false;
	}
	
	#endregion
	
	#region ***** CAR & TRACK MANAGEMENT ***** //
	
	//returns player's current time as shown in weekly ladder
	public float GetPlayerTimeForTournamentTrackId(string trackId)
	{
		// The week data is a JSON object keyed by track ID. Each value holds a "time" string,
		// parsed with the invariant culture so a dot is always the decimal separator. When the
		// track is not found, the result is 0.
		Hashtable weekData = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));
		
		foreach (DictionaryEntry entry in weekData)
		{
			if (entry.Key.ToString() == trackId)
			{
				Hashtable track = (Hashtable)entry.Value;
				return float.Parse((string)track["time"], CultureInfo.InvariantCulture);
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// Stores the table under the key in user_selectedCar, not under any ID inside the table, so
	/// callers must pass the selected car's data.
	/// </summary>
	public void SaveCar(Hashtable car)
	{
		Hashtable carsList = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));
		carsList[ObscuredPrefs.GetInt("user_selectedCar").ToString()] = car;
		ObscuredPrefs.SetString("user_cars", JSON.JsonEncode(carsList));
	}

	#endregion	
	
	//loads desired track and game mode
	
	#region ***** LEVELS & SCENES ***** //
	
	public IEnumerator DoLoadLevel (string sceneName, bool demo, bool doLoading, bool forward)
	{
		// Public entry for scene loads.
		guiElements.loadingPanel.loadingCircle.enabled = true;
	
		// The arguments are reordered here: ExecuteDoLoadLevel takes (scene, demo, forward,
		// doLoading, forceLoading, activateEnvironment), and this path never force-opens the panel
		// but always allows the environment sound.
		yield return StartCoroutine(ExecuteDoLoadLevel (sceneName, demo, forward, doLoading, false, true));
	}
	
	/// <summary>
	/// Selects the track whose trackID equals the scene name, then loads it as a demo. The loading
	/// panel opens immediately, and the environment sound is not started.
	/// </summary>
	private IEnumerator LoadFirstDemoTrack (string sceneName)
	{
		foreach (ITEMTrack track in availableTracks)
		{			
			if(track.trackID == sceneName)
			{
				selectedTrack = track;
				break;
			}
		}
				
		yield return StartCoroutine(ExecuteDoLoadLevel (sceneName, true, true, true, true, false));
	}
	
	/// <summary>
	/// Scene swap. It blocks input, shows the loading screen, destroys the old root objects,
	/// unloads unused assets and loads the new scene additively. It then merges the scene into
	/// TrackSelect, sets up the track and moves the audio listener. Progress is reported in
	/// sceneLoadingPercent in bands: 0 to 0.1 during the first cleanup, 0.2 to 0.9 during the load
	/// and 0.9 to 1 during the final cleanup.
	/// </summary>
	private IEnumerator ExecuteDoLoadLevel (string sceneName, bool demo, bool forward, bool doLoading, bool forceLoading, bool activateEnvironment)
	{
		guiElements.inputBlocker.SetActive(true);
		sceneLoadingPercent = 0;
		guiElements.loadingPanel.loadingCircle.fillAmount = 0;
		//stop environment SFX
		AkSoundEngine.PostEvent("environment_stop", gameObject);
		// Both sound groups are stopped before the old scene is torn down.
		AkSoundEngine.PostEvent("cars_stop", gameObject);
		
		//sometimes loading screen is used during intro — forceLoading opens it immediately
		if (forceLoading)
		{
			// forceLoading takes priority over doLoading; with neither set, no loading screen is
			// shown.
			guiElements.loadingPanel.ForceOpen();
		}
		else if (doLoading)
		{
			EnterLoadingScreen(forward);
		}
		
		// Waits in unscaled time, so the delay still passes when timeScale is 0 during a pause.
		yield return StartCoroutine(WaitForRealSeconds(0.6f));
		
		sceneryElements.Clear();
		
		// The listener is unparented before CleanScene runs so that it stays alive; it is
		// reattached to the new scene further down.
		wwiseListener.transform.parent = null;
		wwiseListener.transform.localPosition = Vector3.zero;
		
		// Started by name, so the method name must match this string exactly.
		yield return StartCoroutine("CleanScene");
		AsyncOperation preClean = Resources.UnloadUnusedAssets();
		while (!preClean.isDone)
		{
			sceneLoadingPercent = preClean.progress * 0.1f; //this is the first part of loading progress bar (0.0f - 0.1f remaining)
			yield return new WaitForEndOfFrame();
		}
		
		sceneLoadingPercent = 0.1f; 
			
		if (demo)
		{
			currentGameMode = GameMode.Demo;
		}
		
		// Restored to 1 so a load started from a paused race does not leave the new scene frozen.
		Time.timeScale = 1;
		
		AsyncOperation loading = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
	 	while (!loading.isDone)
		{
			sceneLoadingPercent = 0.2f + (loading.progress * 0.7f); //this is the main part of loading progress bar (0.2f - 0.9f remaining)
			yield return new WaitForEndOfFrame();
		}

		// The new scene is merged into the scene named "TrackSelect", which must already be
		// loaded.
		UnityEngine.SceneManagement.SceneManager.MergeScenes(UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName), UnityEngine.SceneManagement.SceneManager.GetSceneByName("TrackSelect"));
		
		sceneLoadingPercent = 0.9f;
		
		yield return StartCoroutine(WaitForRealSeconds(0.2f));

		//if we are in trackmode or tutorial
		InitRacetrack init = GameObject.Find("InitRacetrack").GetComponent<InitRacetrack>();
		// The loaded scene must contain objects named InitRacetrack, LightingManager,
		// AudioListener and StartGrid, because each lookup below is used without a null check.
		LightingManager light = GameObject.Find("LightingManager").GetComponent<LightingManager>();

		// Cleared before the track set-up so the new race does not start paused.
		isRacePaused = false;
		init.InitTrackMode();

		wwiseListener.transform.parent = GameObject.Find("AudioListener").transform;
		wwiseListener.transform.localPosition = Vector3.zero;
		wwiseListener.transform.localEulerAngles = Vector3.zero;
		wwiseListener.transform.localScale = Vector3.one;
		
		AsyncOperation postClean = Resources.UnloadUnusedAssets();
		while (!postClean.isDone)
		{
			sceneLoadingPercent = 0.9f + postClean.progress * 0.1f; //this is the second part of loading progress bar (0.9f - 1.0f remaining)
			yield return new WaitForEndOfFrame();
		}
		
		sceneLoadingPercent = 1f;
		yield return StartCoroutine(WaitForRealSeconds(0.2f));
		
		if (activateEnvironment)
		{
			//start environment SFX
			if (Instance.currentGameMode != GameMode.Tutorial)
			{
				// Environment sound starts for every mode except the tutorial.
				AkSoundEngine.PostEvent("environment_on", gameObject);
			}
		}
		
		//start ambient
		GameObject.Find("StartGrid").GetComponent<RaceManager>().StartAmbient();
		
		// Input stays blocked until the whole load finishes.
		guiElements.inputBlocker.SetActive(false);
	}
	
	/// <summary>
	/// Destroys every root GameObject except the persistent ones named below. Children go with
	/// their parents, so only roots are checked.
	/// </summary>
	private IEnumerator CleanScene ()
	{
		GameObject[] oldSceneObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
		foreach (GameObject obj in oldSceneObjects)
		{
			// A persistent object must sit at the root and keep its exact name to be spared.
			if (obj.transform.parent == null)
			{
				//conserve the following GameObjects
                if ("GameManager" != obj.gameObject.name &&
						"EventSystem" != obj.gameObject.name &&
						"IOSNotificationController" != obj.gameObject.name &&
						"UM_NotificationController" != obj.gameObject.name &&
						"WP8AdMobController" != obj.gameObject.name &&
						"UM_GameServiceManager" != obj.gameObject.name &&
						"UM_InAppPurchaseManager" != obj.gameObject.name &&
						"GAv4" != obj.gameObject.name &&
						"GooglePlayConnection" != obj.gameObject.name &&
						"GooglePlayManager" != obj.gameObject.name &&
						"GooglePlayQuests" != obj.gameObject.name &&
						"UltimateMobileSettings" != obj.gameObject.name &&
						"Wwise_Listener" != obj.gameObject.name &&
						"WwiseGlobal" != obj.gameObject.name &&
						"UnityAdsPluginBridgeObject" != obj.gameObject.name &&
					"IOSInAppPurchaseManager" != obj.gameObject.name &&
					"UnityFacebookSDKPlugin" != obj.gameObject.name &&
					"SPFacebook" != obj.gameObject.name &&
					"IAPUtil" != obj.gameObject.name)
				{
					Destroy(obj);
				}
			}
		}
		// Destroy takes effect at the end of the frame, so the caller's next step runs after the
		// old objects are gone.
		yield return true;
	}
	
	/// <summary>
	/// Reloads the selected track, closes the loading screen, starts the environment sound and
	/// starts the race after one more second.
	/// </summary>
	private IEnumerator RestartTutorialRace()
	{
		AkSoundEngine.PostEvent("restart", gameObject); //whoosh sfx temp
		
		yield return StartCoroutine(Instance.DoLoadLevel(Instance.selectedTrack.trackID.ToString(), false, true, true));
		Instance.CloseLoadingScreen(true);
		AkSoundEngine.PostEvent("environment_on", gameObject);
		yield return new WaitForSeconds(1);
		GameObject.Find("StartGrid").GetComponent<RaceManager>().BeginRace();
	}

	#endregion

	#region ***** LOADING ****** //

	/// <summary>
	/// Forward moves come in from the right and leave to the left; backward moves mirror this.
	/// </summary>
	public void EnterLoadingScreen(bool forward)
	{
		if (forward)
		{
            guiElements.loadingPanel.FadeInFromRight();
		}
		else
		{
            guiElements.loadingPanel.FadeInFromLeft();
		}
	}
	
	public void CloseLoadingScreen(bool forward)
	{
		if (forward)
		{
			guiElements.loadingPanel.FadeOutLeft();
		}
		else
		{
			guiElements.loadingPanel.FadeOutRight();
		}
	}
	
	#endregion
	
	#region ***** TIME & MATH FUNCTIONS ***** //
	
    //formatting time string: 90 seconds is converted to '1'30"000'
	public string ConvertSecondsToTime (float time)
	{
		// Negative input is treated as 0.
		time = Mathf.Clamp(time, 0, float.PositiveInfinity);
		TimeSpan t = TimeSpan.FromSeconds(time);
		string MilliSeconds = t.Milliseconds.ToString("000");
		string Seconds = t.Seconds.ToString("00");
		// Only the minutes part of the TimeSpan is shown, so the cap below keeps hours from being
		// hidden.
		string Minutes = t.Minutes.ToString("0");
		
		// 600 seconds has TotalMinutes 10 and shows 9'59"999; 599.5 seconds shows 9'59"500.
		if ((int)t.TotalMinutes > 9) return "9'59\"999"; // more than 9 minutes: cap at maximum displayable time
		
		return Minutes + "'" + Seconds + "\"" + MilliSeconds;
	}
	
	//converts time into gap value only: 90 seconds are converted to '30"000'
	public string ConvertSecondsToGap (float time)
	{
		time = Mathf.Clamp(time, 0, float.PositiveInfinity);
		TimeSpan t = TimeSpan.FromSeconds(time);
		string MilliSeconds = t.Milliseconds.ToString("000");
		// Seconds are not zero-padded and minutes are dropped, so 65.25 seconds gives 5"250.
		string Seconds = t.Seconds.ToString();
						
		return Seconds + "\"" + MilliSeconds;
	}
	
	//formatting time string for chat: 90 seconds is converted to '1m 30s'
	public string ConvertSecondsToRemainingTime (float time)
	{
		time = Mathf.Clamp(time, 0, float.PositiveInfinity);
		TimeSpan t = TimeSpan.FromSeconds(time);
		string D = t.Days.ToString();
		string S = t.Seconds.ToString();
		string M = t.Minutes.ToString();
		string H = t.Hours.ToString();
		
		// Only the two largest non-zero units are shown. 90000 seconds (one day and one hour)
		// gives "1d 1h" with the default labels, and 45 seconds gives "45s".
		if (t.Days > 0) return D + textTimeD + " " + H + textTimeH;
		if (t.Hours > 0) return H + textTimeH + " " + M + textTimeM;
		if (t.Minutes > 0) return M + textTimeM + " " + S + textTimeS;
		return S + textTimeS;
	}
	
	//convert usage values into percentage of their original value (e.g. 380 of 523 is 72%)
	public float ConvertUsageValue(int usage, int resistance)
	{
		// The result is sqrt(1 - (usage / resistance)²). Usage 0 gives 1, usage 60 with resistance
		// 100 gives 0.8, and usage equal to resistance gives 0.
		float result = Mathf.Sqrt(1 - (Mathf.Pow(usage, 2) / Mathf.Pow(resistance, 2)));
		// Usage above resistance makes the square root of a negative number, which is NaN; it is
		// mapped to 0.
		if (float.IsNaN(result))
		{
			result = 0;
		}
		return Mathf.Clamp01(result);
	}
	
	//repair multiplier: 0 with no usage, rising towards 1 as usage approaches the extension
	public float CalculateRepairMultiplier (float x, float extension)
	{
		// x is squared but extension is not, so the result reaches 1 when x equals the square root
		// of extension. With extension 100, x = 6 gives 1 - 0.8 = 0.2, and x = 10 gives 1.
		return 1 - Mathf.Clamp01(Mathf.Sqrt(1 - (Mathf.Pow(x, 2) / extension)));
	}
	
	//convert km value into miles
	public float KmToMile (float km)
	{
		return km * 0.621371f;
	}
	
	#endregion	
	
	#region ***** UTILITIES ***** //
	
	//returns a random demo track name to be loaded by loading screen
	public string GetRandomRacetrack()
	{
		// The integer overload of Random.Range excludes its upper bound, so any index of the array
		// can be chosen; an empty array is not allowed.
		return demoTracks[UnityEngine.Random.Range(0, demoTracks.Length)];
	}
	
	public void Log(string message)
	{
		// Production builds print nothing unless forceGameLogs is set.
		if (productionBuild && !forceGameLogs) return;
		
		// The stack trace is turned off for this one message, then set to ScriptOnly, not to
		// whatever value it had before.
		Application.stackTraceLogType = StackTraceLogType.None;
		Debug.Log("[PocketRush] --->> " + message);
		Application.stackTraceLogType = StackTraceLogType.ScriptOnly;
	}
	
	/// <summary>
	/// Same gating and format as Log, with an extra iAP tag in the prefix.
	/// </summary>
	public void LogShop(string message) //In-App-Purchase logging dedicated debugging method
	{
		if (productionBuild && !forceGameLogs) return;
		
		Application.stackTraceLogType = StackTraceLogType.None;
		Debug.Log("[PocketRush][iAP] --->> " + message);
		Application.stackTraceLogType = StackTraceLogType.ScriptOnly;
	}
	
	/// <summary>
	/// Keeps a fixed-length window of recent race results in user_lastRaces. Each entry moves one
	/// place toward the start, the oldest is dropped, and the new value is written last with one
	/// decimal.
	/// </summary>
	public void UpdatePlayerPerformance(float value)
	{		
		// With the default ten entries of 0.5 and a value of 0.83, the result is nine entries of
		// 0.5 followed by "0.8".
		string[] lastRaces = ObscuredPrefs.GetString("user_lastRaces").Split(',');
		
		string newString = string.Empty;
		for (int i = 0; i < lastRaces.Length; i++)
		{
			//dequeue array by moving all elements towards start (ex. 11 22 33 becomes 22 33 33) and adding new value at end (22.000 33.000 9.000).
			if (i < lastRaces.Length - 1)
			{
				lastRaces[i] = lastRaces[(i + 1)];
				newString = newString + lastRaces[i] + ",";
			}
			else
			{
				// The invariant culture keeps the decimal point a dot, so the comma separator
				// between entries cannot clash with it.
				lastRaces[i] = value.ToString("F1", CultureInfo.InvariantCulture);
				newString = newString + lastRaces[i];
			}
		}
		
		ObscuredPrefs.SetString("user_lastRaces", newString);
		
		Log ("List of last ten races performance has been updated. Current status (from oldest to newest): " + newString + ".");
	}
	
	#endregion
	
	#region ***** GRAPHICS QUALITY & LIGHTING ***** //
	
	/// <summary>
	/// Always stores quality level 2.
	/// </summary>
	private void InitGraphicsQuality()
	{	
		int quality = 2;
		//medium graph without pixel light
		quality = 2;
		
		ObscuredPrefs.SetInt("settings_graphicQuality",quality);
	}
	
	public void SetupGraphics()
	{
		// Applies the stored quality index, then flags the scene's LightingManager (when present)
		// to apply the new settings.
		QualitySettings.SetQualityLevel(ObscuredPrefs.GetInt("settings_graphicQuality"));
		
		if (GameObject.Find("LightingManager"))
		{
			GameObject.Find("LightingManager").GetComponent<LightingManager>().apply = true;
		}
		
		UpdateVegetationMultiplier();
	}
	
	/// <summary>
	/// Coroutine that rebuilds trackside decoration after a quality change. The demo camera's
	/// updates are paused during the rebuild. Each text and locator placer is cleaned, and one
	/// frame later told to execute; special elements are listed again.
	/// </summary>
	public IEnumerator UpdateGraphicElements()
	{
		// The demo camera's element updates stop here and restart once the rebuild below is done.
		if (GameObject.Find("DemoCamera"))
		{
			GameObject.Find("DemoCamera").GetComponent<DemoCamera>().StopUpdateElements();
		}
		
		UpdateVegetationMultiplier();
		
		sceneryElements.Clear();
		
		GameObject[] sceneObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
		foreach (GameObject obj in sceneObjects)
		{
			// Objects can be destroyed during the frames this loop waits, so each one is checked
			// before use.
			if (obj) //may have been destroyed already
			{
				if (obj.GetComponent<PlaceElementsText>()) //add text trackside locators
				{
					PlaceElementsText PET = obj.GetComponent<PlaceElementsText>();
					PET.clean = true;
					
					// One frame passes between setting clean and setting execute on the same
					// component.
					yield return null;
					
					PET.execute = true;
				}
				
				if (obj.GetComponent<PlaceElementsLocators>()) //add normal trackside locators
				{
					PlaceElementsLocators PEL = obj.GetComponent<PlaceElementsLocators>();
					PEL.clean = true;
					
					yield return null;
					
					PEL.execute = true;
				}
				
				if (obj.GetComponent<SpecialElement>()) //add special elements
				{
					obj.GetComponent<SpecialElement>().AddElementToList();
				}
			}
		}
		
		if (GameObject.Find("DemoCamera"))
		{
			GameObject.Find("DemoCamera").GetComponent<DemoCamera>().StartUpdateElements();
		}
		
		if (foamGroup)
		{
			if (QualitySettings.GetQualityLevel() > 1)
			{
				foamGroup.EnableFoam();
			}
			else
			{
				foamGroup.DisableFoam();
			}
		}
	}
	
	private void UpdateVegetationMultiplier()
	{
		// Quality levels 0 to 3 map to 0.3, 0.4, 0.55 and 0.8; any higher level uses the full 1.
		switch (QualitySettings.GetQualityLevel())
		{
			case 0:
				vegetationMultiplier = 0.3f;
				break;
			case 1:	
				vegetationMultiplier = 0.4f;
				break;
			case 2:
				vegetationMultiplier = 0.55f;
				break;
			case 3:
				vegetationMultiplier = 0.8f;
				break;
			default:
				vegetationMultiplier = 1f;
				break;
		}
	}
	
	public void DisableShadows()
	{
		// The shadow change runs 0.5 seconds later, called by name through Invoke.
		Invoke ("DoDisableShadows", 0.5f);
	}
	
	void DoDisableShadows()
	{
		try
		{
			// Needs a Light on the object at LightingManager/Sunlight; if it is missing, the
			// exception is swallowed and nothing changes.
			GameObject.Find("LightingManager/Sunlight").GetComponent<Light>().shadows = LightShadows.None;
		}
		catch
		{}
	}

	public void EnableShadows()
	{
		try
		{
			GameObject.Find("LightingManager/Sunlight").GetComponent<Light>().shadows = LightShadows.Soft;
		}
		catch
		{}
	}
	
	/// <summary>
	/// Only login type "30" uses the stored first and last names; every other type builds the name
	/// from the login ID alone.
	/// </summary>
	public string GetPlayerUsername()
	{
		if (ObscuredPrefs.GetString("user_loginType") != "30")
		{
			return GetUsername(string.Empty, string.Empty, ObscuredPrefs.GetString("user_idLogin"));
		}
		else
		{
			return GetUsername(ObscuredPrefs.GetString("user_fbFirstName"), ObscuredPrefs.GetString("user_fbLastName"), ObscuredPrefs.GetString("user_idLogin"));
		}
	}
	
	/// <summary>
	/// Builds the name shown to other players. With a first name, the last name shrinks to its
	/// first letter and a dot when it is longer than one character. Without a first name, the
	/// result is "Guest", or "Guest_" plus the ID when an ID exists.
	/// </summary>
	public string GetUsername(string first_name, string last_name, string user_id)
	{
		if (!string.IsNullOrEmpty(first_name))
		{
			if (!string.IsNullOrEmpty(last_name))
			{
				if (last_name.Length > 1)
				{
					return first_name + " " + last_name.Remove(1) + ".";
				}
				else
				{
					return first_name + " " + last_name;
				}
			}
			else
			{
				return first_name;
			}
		}
		else
		{
			if (string.IsNullOrEmpty(user_id))
			{
				return "Guest";
			}
			else
			{
				return "Guest_" + user_id;
			}
		}
	}
	
	#endregion
	
	#region ***** RGB TO COLOR SOURCE ***** //
	
	//converts RGB values (0 - 256) to Color value (0 - 1) used by Unity
	public Color RGB (int R, int G, int B)
	{	
		// Each channel is clamped to 0-256 and divided by 255, so 255, 128, 0 gives (1, 0.502, 0)
		// with alpha 1.
		R = Mathf.Clamp(R, 0, 256);
		G = Mathf.Clamp(G, 0, 256);
		B = Mathf.Clamp(B, 0, 256);
		return new Color(R / 255f, G / 255f, B / 255f, 1); //all elements on a scale from 0.0 to 1.0
	}
	
	#endregion
	
	#region ***** GHOST ***** //
	
	public void SendGhostMail(string file, string trackID)
	{
	}
	
	#endregion
	
	#region ***** MONOBEHAVIOUR FUNCTIONS ***** //
	
	/// <summary>
	/// Eases both progress bars toward their targets every frame instead of jumping.
	/// </summary>
	void Update()
	{
		// SmoothStep with t = 0.4 moves the circle about 35% of the remaining gap each frame.
		guiElements.loadingPanel.loadingCircle.fillAmount = Mathf.SmoothStep(guiElements.loadingPanel.loadingCircle.fillAmount, sceneLoadingPercent, 0.4f);
		// The splash bar aims at initLoadingPercent plus a fifth of the scene progress, so init
		// 0.5 with scene 0.5 targets 0.6. With t = 0.09 it closes about 2.3% of the gap per frame.
		if (guiElements.splashSceen != null)
		{
			//0.2f remaining for initialization
			splashLoadingBar.fillAmount = Mathf.SmoothStep(splashLoadingBar.fillAmount, initLoadingPercent + (sceneLoadingPercent * 0.2f), 0.09f);
		}
	}
	
	#endregion
	
	#region ***** .SAV COMPRESSION & DECOMPRESSION ***** //
	
	//used only for ghost & anticheat files
	public string CompressString (string text)
	{
		//reverse string to set tampering as invalid
        char[] charArray = text.ToCharArray();
        // The text is reversed before compressing, and DecompressString reverses it back after
        // decompressing.
        Array.Reverse(charArray);
        text = new string(charArray);
		
        var bytes = UTF8Encoding.UTF8.GetBytes(text);
        var compressStream = new MemoryStream();
        // leaveOpen is true so the memory stream stays usable after disposing the GZip stream,
        // which writes its final bytes.
        using (Unity.IO.Compression.GZipStream compressor = new Unity.IO.Compression.GZipStream (compressStream, Unity.IO.Compression.CompressionMode.Compress, true))
        {
            compressor.Write(bytes, 0, bytes.Length);
        }

        compressStream.Position = 0;
        var compressed = new byte[compressStream.Length];
        compressStream.Read(compressed, 0, compressed.Length);

        // Output layout: a 4-byte length of the uncompressed UTF-8 data, then the GZip bytes, all
        // Base64-encoded.
        var zippedData = new byte[compressed.Length + 4];
        Buffer.BlockCopy(compressed, 0, zippedData, 4, compressed.Length);
        // BitConverter uses the machine's byte order, which DecompressString's ToInt32 reads back
        // the same way.
        Buffer.BlockCopy(BitConverter.GetBytes(bytes.Length), 0, zippedData, 0, 4);
        return Convert.ToBase64String(zippedData);
    }
	
	/// <summary>
	/// Reverses CompressString. It reads the length prefix, decompresses the remaining bytes into a
	/// buffer of that size, decodes them as UTF-8 and reverses the string back.
	/// </summary>
	public string DecompressString (string compressedText)
    {		
        var gZipBuffer = Convert.FromBase64String(compressedText);
        using (var memoryStream = new MemoryStream())
        {
            int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
            // The memory stream gets only the GZip bytes after the 4-byte prefix, and is rewound
            // before decompressing.
            memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

            var buffer = new byte[dataLength];

            memoryStream.Position = 0;
            using (Unity.IO.Compression.GZipStream decompressionStream = new Unity.IO.Compression.GZipStream (memoryStream, Unity.IO.Compression.CompressionMode.Decompress))
            {
                // The buffer size comes from the prefix, so the output has exactly the stored
                // original length.
                decompressionStream.Read(buffer, 0, buffer.Length);
            }
			
			string result = UTF8Encoding.UTF8.GetString(buffer);
			//reverse string to set tampering as invalid
			char[] charArray = result.ToCharArray();
			Array.Reverse(charArray);
			return new string(charArray);
        }
    }
    
	/// <summary>
	/// Signs data with HMAC-SHA1, encoding both key and data as ASCII. The 20-byte hash is returned
	/// either as Base64 or as 40 lowercase hex characters.
	/// </summary>
	public string GenerateHMACSHA1(string data, string key, bool toBase64)
	{
		ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] keyByte = encoding.GetBytes(key);
 
        HMACSHA1 hmacsha1 = new HMACSHA1(keyByte);
 
        byte[] messageBytes = encoding.GetBytes(data);
        byte[] hashmessage = hmacsha1.ComputeHash(messageBytes);
		
		if (toBase64)
		{
			return Convert.ToBase64String(hashmessage);
		}
		else
		{
			string result = string.Empty;
			for(int i = 0; i < hashmessage.Length; i++)
			{
			    // X2 gives two uppercase hex digits per byte, which are lowercased at the end.
			    result += hashmessage[i].ToString("X2");
			}
		
			return result.ToLower();
		}
	}
	
	/// <summary>
	/// Copies src to dest in 4096-byte chunks until Read returns 0.
	/// </summary>
	private void CopyTo (Stream src, Stream dest) {
        byte[] bytes = new byte[4096];

        int cnt;

        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) {
            dest.Write (bytes, 0, cnt);
        }
    }
	
	#endregion

	#region ***** CO-ROUTINES ***** //

	/// <summary>
	/// Waits in unscaled time, so it still finishes while timeScale is 0. It yields once per frame
	/// until the time has passed.
	/// </summary>
	public IEnumerator WaitForRealSeconds (float time)
    {
       float start = Time.unscaledTime; 
       while (Time.unscaledTime < start + time)
       {
           yield return false;
       }
    }

    #endregion
}
