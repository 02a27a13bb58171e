/*
 * Collects a snapshot of player, device, race, shop and progress data into JSON and posts it to a
 * logging endpoint, keeping failed posts in a compressed on-device queue for later retry. SendLog
 * starts ComposeLog, which fills a nested Hashtable and hands the encoded JSON to DoSendLog. Any
 * post that fails or times out goes through AddLogToSendQueue into the "log_queue" pref. A
 * repeating timer set up in Awake calls SendLogsFromQueue, whose coroutine empties that pref and
 * replays each stored JSON through DoSendLog one at a time. The sendingLogsFromQueue flag keeps
 * two queue drains from running at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

public class LogManager : MonoBehaviour {
	
	[HideInInspector]
	public static LogManager Instance = null;

	/// <summary>
	/// Being static, this flag outlives the object. It is never reset, so once the first instance
	/// has claimed Instance every later copy is destroyed in Awake, even after that first object is
	/// gone.
	/// </summary>
	private static bool _instantiated = false;

	private ArrayList logsToSend;
	/// <summary>
	/// Set while a queue drain is running. DoSendLogsFromQueue waits on it, so overlapping timer
	/// ticks run one after another instead of sending the same stored list twice.
	/// </summary>
	private ObscuredBool sendingLogsFromQueue = false;
	
	private void Awake() {
		if(_instantiated) {
			Destroy(gameObject);
			return;
		}
		
		_instantiated = true;
		Instance = this;

		// The target method is named by string, so renaming SendLogsFromQueue silently stops the
		// retries with no compile error.
		InvokeRepeating("SendLogsFromQueue", 5.0f, 60.0f);
	}

	public void SendLog(bool quit, bool restart, bool antiLag) {
		// Outside production builds nothing is composed or sent.
		if(!GameManager.Instance.productionBuild) return;
		StartCoroutine(ComposeLog(antiLag));
	}

	/// <summary>
	/// Builds {"game_code": ..., "data": {...}}, reading every field at call time from
	/// ObscuredPrefs, GameManager and BackendManager. With antiLag set, thirteen short waits split
	/// the work across frames. Without it, no yield is reached and the whole payload is built in
	/// the frame the coroutine starts.
	/// </summary>
	private IEnumerator ComposeLog(bool antiLag) {
		GameManager.Instance.Log("Attempting to send user log...");
		Hashtable main = new Hashtable();
		Hashtable data = new Hashtable();

		//	GAME INFO
		main.Add("game_code", "PCKRSH");
		
		//	USER INFO
		data.Add("usr_id", ObscuredPrefs.GetString("user_idLogin"));
		data.Add("usr_name", ObscuredPrefs.GetString("user_fbFirstName"));
		data.Add("usr_surname", ObscuredPrefs.GetString("user_fbLastName"));
		data.Add("usr_gender", ObscuredPrefs.GetString("user_fbGender"));
		data.Add("usr_locale", ObscuredPrefs.GetString("settings_language"));
		data.Add("usr_birthday", ObscuredPrefs.GetString("user_fbBirthday"));
		data.Add("usr_mail", ObscuredPrefs.GetString("user_fbEmail"));
		data.Add("usr_loginType", ObscuredPrefs.GetString("user_loginType"));
		data.Add("usr_nation", BackendManager.Instance.GetCountryAlphaTwo());
		if(antiLag) yield return new WaitForSeconds(0.01f);

		//	INSTANCE INFO
		data.Add("i_date", GetLogDate());
		data.Add("i_device", SystemInfo.deviceModel.ToString());		
		data.Add("i_os", SystemInfo.operatingSystem.ToString());
		data.Add("i_uid", BackendManager.Instance.GetUniqueIdentifier());
		data.Add("i_session", GetLogTime());
		data.Add("i_gameVerCode", (string)GameManager.Instance.versionCode);
		data.Add("i_logVer", 2);

		if(antiLag) yield return new WaitForSeconds(0.01f);

		//	RACE INFO
		data.Add("rp_mode", GameManager.Instance.currentGameMode.ToString());
		data.Add("rp_trkId", GameManager.Instance.selectedTrack.trackID.ToString());
		data.Add("rp_diff", ObscuredPrefs.GetInt("log_lastDiff"));
		data.Add("rp_pos", GameManager.Instance.lastRacePos);
		// Converts to decimal and rounds to three places with ties away from zero, so 0.1245
		// becomes 0.125 rather than the to-even 0.124. Car wear, performance and perf_val use the
		// same rounding.
		data.Add("rp_time", System.Math.Round((decimal)GameManager.Instance.lastRaceTime, 3, System.MidpointRounding.AwayFromZero));
		data.Add("rp_record", GameManager.Instance.lastRaceRecord);
		data.Add("rp_carId", ObscuredPrefs.GetInt("user_selectedCar").ToString());
		if(antiLag) yield return new WaitForSeconds(0.01f);

		data.Add("rp_carWear", System.Math.Round((decimal)ObscuredPrefs.GetFloat("log_lastCarWear"), 3, System.MidpointRounding.AwayFromZero));
		data.Add("rp_carEn", ObscuredPrefs.GetInt("log_lastCarEnergy"));
		data.Add("rp_help", ObscuredPrefs.GetFloat("user_help"));
		if(antiLag) yield return new WaitForSeconds(0.01f);

		//	PLR INFO
		data.Add("plr_cheater", ObscuredPrefs.GetInt("log_cheater"));
		data.Add("plr_coin", ObscuredPrefs.GetInt("user_coins"));
		data.Add("plr_cash", ObscuredPrefs.GetInt("user_cash"));
		data.Add("plr_energy", ObscuredPrefs.GetInt("user_energy"));
		// A free-fuel state is reported as -1 in place of the fuel count.
		if(GameManager.Instance.lastFreeFuelStatus) {
			data.Add("plr_fuel", -1);
		}
		else {
			data.Add("plr_fuel", GameManager.Instance.lastFuelCount);
		}
		data.Add("plr_coinAbs", ObscuredPrefs.GetInt("log_coinsAbsolute"));
		data.Add("plr_cashAbs", ObscuredPrefs.GetInt("log_cashAbsolute"));
		data.Add("plr_energyAbs", ObscuredPrefs.GetInt("log_energyAbsolute"));
		data.Add("plr_coinRep", ObscuredPrefs.GetInt("log_repairAbsolute"));
		data.Add("plr_lvl", GameManager.Instance.GetPlayerLevel());
		if(antiLag) yield return new WaitForSeconds(0.01f);

		data.Add("plr_perf", System.Math.Round((decimal)GameManager.Instance.guiElements.userView.CalculatePlayerPerformance(false), 3, System.MidpointRounding.AwayFromZero));
		if(antiLag) yield return new WaitForSeconds(0.01f);
		
		int playerCars = 0;
		// The stored JSON object's values are car tables. A car counts only when its "purchased"
		// field is the string "1". A non-string value there makes the cast throw, which ends the
		// coroutine before anything is sent.
		Hashtable cars = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars").ToString());
		foreach(Hashtable car in cars.Values) {
			if((string)car["purchased"] == "1") {
				playerCars++;
			}
		}
		
		if(antiLag) yield return new WaitForSeconds(0.01f);
		
		data.Add("plr_cars", playerCars);
		// Sends the stored count minus one, so a stored 5 is sent as 4 and a stored 0 as -1.
		data.Add("plr_trns", ObscuredPrefs.GetInt("user_transactionsCount") - 1);
		if(antiLag) yield return new WaitForSeconds(0.01f);

		//	SHOP INFO
		data.Add("shp_ads", ObscuredPrefs.GetInt("log_adsAbsolute"));
		data.Add("shp_coinAbs", ObscuredPrefs.GetInt("log_slotPaidSpins"));
		data.Add("shp_coinWon", ObscuredPrefs.GetInt("log_slotWonCoins"));
		data.Add("shp_cashWon", ObscuredPrefs.GetInt("log_slotWonCash"));
		data.Add("shp_energyWon", ObscuredPrefs.GetInt("log_slotWonEnergy"));
		data.Add("shp_fuelWon", ObscuredPrefs.GetInt("log_slotWonFuel"));
		data.Add("shp_buyCoin", ObscuredPrefs.GetInt("log_shopBuyCoin"));
		data.Add("shp_buyCash", ObscuredPrefs.GetInt("log_shopBuyCash"));
		data.Add("shp_buyEnergy", ObscuredPrefs.GetInt("log_shopBuyEnergy"));
		data.Add("shp_fuel2h", ObscuredPrefs.GetInt("log_fuel2h"));
		data.Add("shp_fuelXL", ObscuredPrefs.GetInt("log_fuelXL"));
		data.Add("shp_fuelFast", ObscuredPrefs.GetInt("log_fuelFast"));
		data.Add("shp_fuelUnl", ObscuredPrefs.GetInt("log_fuelUnl"));
		if(antiLag) yield return new WaitForSeconds(0.01f);

		//	PLR STATUS
		data.Add("scn_2", ObscuredPrefs.GetInt("log_unlockedScn2"));
		data.Add("scn_3", ObscuredPrefs.GetInt("log_unlockedScn3"));
		data.Add("scn_4", ObscuredPrefs.GetInt("log_unlockedScn4"));
		data.Add("scn_5", ObscuredPrefs.GetInt("log_unlockedScn5"));

		data.Add("sng_tot", ObscuredPrefs.GetInt("log_totalRacesSingle"));
		data.Add("sng_won", ObscuredPrefs.GetInt("user_wonRaces"));
		if(antiLag) yield return new WaitForSeconds(0.01f);

		data.Add("chl_tot", ObscuredPrefs.GetInt("log_totalRacesChallenge"));
		data.Add("chl_usr", ObscuredPrefs.GetInt("log_challengeStartedUser"));
		data.Add("chl_fake", ObscuredPrefs.GetInt("log_challengeStartedFake"));
		data.Add("chl_frnd", ObscuredPrefs.GetInt("log_challengeStartedFriend"));
		data.Add("chl_wonUsr", ObscuredPrefs.GetInt("log_challengeWonUser"));
		data.Add("chl_wonFake", ObscuredPrefs.GetInt("log_challengeWonFake"));
		data.Add("chl_wonFrnd", ObscuredPrefs.GetInt("log_challengeWonFriend"));
		data.Add("chl_rematch", ObscuredPrefs.GetInt("log_challengeRematch"));
		data.Add("chl_betAbs", ObscuredPrefs.GetInt("log_challengeBetAbs"));
		data.Add("chl_wonAbs", ObscuredPrefs.GetInt("log_challengePrizeAbs"));
		if(antiLag) yield return new WaitForSeconds(0.01f);
		
		data.Add("tou_tot", ObscuredPrefs.GetInt("log_totalRacesTour"));
		data.Add("tou_week", ObscuredPrefs.GetInt("log_tourJoinWeek"));
		data.Add("tou_day", ObscuredPrefs.GetInt("log_tourJoinDay"));
		data.Add("tou_weekWon", ObscuredPrefs.GetInt("log_tourWeekWon"));
		data.Add("tou_dayWon", ObscuredPrefs.GetInt("log_tourDayWon"));
		data.Add("tou_weekCash", ObscuredPrefs.GetInt("log_tourWeekPrizeAbsolute"));
		data.Add("tou_dayCash", ObscuredPrefs.GetInt("log_tourDayPrizeAbsolute"));
		if(antiLag) yield return new WaitForSeconds(0.01f);

		//	PLR PERFORMANCE
		data.Add("perf_bgm", ObscuredPrefs.GetInt("settings_music"));
		data.Add("perf_sfx", ObscuredPrefs.GetInt("settings_sound"));
		data.Add("perf_qual", ObscuredPrefs.GetInt("settings_graphicQuality"));
		data.Add("perf_val", System.Math.Round((decimal)ObscuredPrefs.GetFloat("log_performanceValue"), 3, System.MidpointRounding.AwayFromZero));
		if(antiLag) yield return new WaitForSeconds(0.01f);

		main.Add("data", data);

		string json = JSON.JsonEncode(main);
		// The send runs as its own coroutine, so ComposeLog ends here without waiting for the
		// result.
		StartCoroutine(DoSendLog(json));
	}

	/// <summary>
	/// Posts one JSON string and decides what happens to it: success is only logged, while an HTTP
	/// error or a timeout passes the same string to AddLogToSendQueue. Both fresh logs and replayed
	/// queue entries come through here, so a replayed log that fails again goes back into the
	/// queue.
	/// </summary>
	private IEnumerator DoSendLog(string json) {
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json; charset=utf-8");
		headers.Add("Content-Encoding", "gzip");

		string timestamp = TimeManager.Instance.GetTimestamp().ToString();

		// The token is the SHA-1 of the body, a fixed key and the timestamp. The identical
		// timestamp string also travels in its own header, so the body must not change after this
		// point or the token no longer matches it.
		headers.Add("authToken", BackendManager.Instance.GetSHA1String(json + "LOG_SECRET_KEY_PLACEHOLDER" + timestamp));
		headers.Add("timestamp", timestamp);

		WWW request = new WWW("https://log.example/app_log.php", new UTF8Encoding().GetBytes(json), headers);
		// The timeout watcher runs on BackendManager with three times its usual length. It is
		// started before the yield so it covers the request while it is in flight.
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Timeout(request, BackendManager.Instance.timeoutLength * 3));
		yield return request;
			
		// If reading error throws, the request is treated as timed out and queued. Only a readable
		// error decides between the success and queueing branches below.
		try {
			string err = request.error;
		}
		catch {
			GameManager.Instance.Log("User log timeout.");
			AddLogToSendQueue(json);
			yield break;
		}

		if(string.IsNullOrEmpty(request.error)){
			GameManager.Instance.Log("Successfully sent user log. [Click to view JSONS]\n\nSENT JSON:\n" + json);
		}
		else {
			GameManager.Instance.Log("Could not send user log. Error:\n" + request.error);
			AddLogToSendQueue(json);
		}
	}

	/// <summary>
	/// Appends one JSON to the stored queue by decompressing, splitting on '|', adding, rejoining
	/// and recompressing. An empty pref gives an empty list, so the first failure stores the JSON
	/// alone. With "A|B" stored and C failing, the pref becomes the compressed form of "A|B|C".
	/// </summary>
	private void AddLogToSendQueue(string json) {
		string tempLogList = ObscuredPrefs.GetString("log_queue");
		string[] storedLogList = new string[0];
		
		if(tempLogList.Length > 0) {
			storedLogList = GameManager.Instance.DecompressString(tempLogList).Split('|');
		}
		
		ArrayList storedLogs = new ArrayList();
		foreach(string s in storedLogList) {
			storedLogs.Add(s);
		}

		storedLogs.Add(json.Replace("|", "\\u007c"));	//'|' only occurs inside strings, where the escape reads the same
		
		string tempComposedList = string.Empty;
		// Separators go only between items, so splitting the queue again yields no empty leading
		// or trailing entry.
		for(int i = 0; i < storedLogs.Count; i++) {
			tempComposedList += storedLogs[i];
			if(i < storedLogs.Count-1) tempComposedList += "|";
		} 

		GameManager.Instance.Log("There are now " + storedLogs.Count + " offline logs. [Click to view JSON]\n\nSAVED JSON:\n" + tempComposedList);

		ObscuredPrefs.SetString("log_queue", GameManager.Instance.CompressString(tempComposedList));			
	}

	/// <summary>
	/// Called every 60 seconds, starting 5 seconds after Awake; it does nothing unless the game
	/// mode is SingleRace.
	/// </summary>
	public void SendLogsFromQueue() {
		if(GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace) return;
		// The coroutine is started by name, so renaming DoSendLogsFromQueue breaks this call only
		// at run time.
		StartCoroutine("DoSendLogsFromQueue");
	}

	/// <summary>
	/// Drains the queue once. It polls every second until no other drain runs, then takes the whole
	/// stored list. The pref is cleared before any send, so logs that fail during this drain are
	/// re-added by DoSendLog and wait for the next tick instead of being retried within this pass.
	/// </summary>
	private IEnumerator DoSendLogsFromQueue() {
		while(sendingLogsFromQueue) {
			yield return new WaitForSeconds(1.0f);
		}
		sendingLogsFromQueue = true;

		string rawLogList = ObscuredPrefs.GetString("log_queue");
		string[] logList = new string[0];

		if(rawLogList.Length > 0) {
			logList = GameManager.Instance.DecompressString(rawLogList).Split('|');
		
		} else {
			// The flag must also be reset on this early exit, or every later drain would wait
			// forever.
			sendingLogsFromQueue = false;
			yield break;
		}

		ObscuredPrefs.SetString("log_queue", string.Empty);

		int count = 0;
		foreach(string json in logList) {
			GameManager.Instance.Log("Attempting to send offline log (" + (count+1) + " out of " + logList.Length + ")...");
			// Sends run one at a time: each finishes, or is queued again, before the next starts.
			yield return StartCoroutine(DoSendLog(json));
			count++;
		}

		sendingLogsFromQueue = false;
	}

	/// <summary>
	/// Local time as yyyy-MM-dd HH:mm:ss, with every part zero-padded.
	/// </summary>
	private string GetLogDate() {
		System.DateTime myDateTime = System.DateTime.Now;
		return myDateTime.Year.ToString("0000") + "-" + myDateTime.Month.ToString("00") + "-" + myDateTime.Day.ToString("00") + " " + myDateTime.Hour.ToString("00") + ":" + myDateTime.Minute.ToString("00") + ":" + myDateTime.Second.ToString("00");
	}

	private string GetLogTime() {
		// Turns seconds since startup into a clock time on a fixed epoch date, so 3725.4 seconds
		// gives 01:02:05. Only hours, minutes and seconds are printed, so 90000 seconds wraps past
		// a day and reads 01:00:00.
		System.DateTime origin = new System.DateTime(1970, 1, 1, 0, 0, 0);
		origin = origin.AddSeconds(Time.unscaledTime);
		return "1970-01-01 " + origin.Hour.ToString("00") + ":" + origin.Minute.ToString("00") + ":" + origin.Second.ToString("00");
	}
}
