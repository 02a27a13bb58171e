#region Using Directives

using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

#endregion

/// <summary>
/// Singleton client of the game's own server. Every call is a POST of a JSON object to
/// serverUrl + path (one path per call: "version", "time", "gamedata", "login", "score",
/// "leaderboard", "tournament/results", "challenges/refresh|new|direct|update|close|decline"); the
/// answer is a JSON object whose "result" is "ok", or "error" with a "message". Each request is
/// watched by NET_Timeout; a call that fails leaves the local data as it was.
/// </summary>
public class BackendManager : MonoBehaviour {

  #region Fields

  /// <summary>
  /// Static so a second copy created by a later scene load can see that one already exists and
  /// destroy itself.
  /// </summary>
  private static bool _instantiated = false;

  [HideInInspector]
  public static BackendManager Instance = null;

  /// <summary>
  /// Address of the game's server, e.g. "http://127.0.0.1:5000/". Set before start-up; while it is
  /// empty every call fails at once, as when offline.
  /// </summary>
  public string serverUrl = string.Empty;

  /// <summary>
  /// Seconds a request may take before NET_Timeout drops it.
  /// </summary>
  public float timeoutLength = 10f;

  /// <summary>
  /// True while NET_Login runs; a second login is not started meanwhile.
  /// </summary>
  [HideInInspector]
  public bool doingLogin = false;

  /// <summary>
  /// Set right before a login whose answer should replace the local save values (coins, cash,
  /// experience, energy, cars) with the server's; the login clears it.
  /// </summary>
  [HideInInspector]
  public bool overwriteSaveData = false;

  /// <summary>
  /// Facebook ids whose avatars are on screen (leaderboards, ladder, challenges, friends), so
  /// AvatarManager keeps their cached pictures.
  /// </summary>
  [HideInInspector]
  public List<string> usedFbIDs = new List<string>();

  /// <summary>
  /// Coins bet by challenge type 1 to 10, as the bet buttons of GUIScreenChallenge name them.
  /// </summary>
  private static readonly int[] challengeValues = { 50, 200, 1000, 5000, 10000, 20000, 100000, 200000, 1000000, 5000000 };

  /// <summary>
  /// Requests sent and not read yet, so DisposeAllRequests can drop them.
  /// </summary>
  private List<WWW> activeRequests = new List<WWW>();

  /// <summary>
  /// False once the server has answered that this version is no longer accepted.
  /// </summary>
  private bool versionAccepted = true;

  /// <summary>
  /// One blank texture per country code: the flag art is a placeholder.
  /// </summary>
  private Dictionary<string, Texture2D> flags = new Dictionary<string, Texture2D>();

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Initializes this instance. It must run before GameManager.Awake, which asks for
  /// GetUniqueIdentifier.
  /// </summary>
  private void Awake()
  {
    if (_instantiated)
    {
      Destroy(this.gameObject);
      return;
    }
    _instantiated = true;
    Instance = this;
  }

  #endregion

  #region Requests

  /// <summary>
  /// Waits in unscaled game time until the request is done; after timeout seconds it disposes
  /// it, so reading its error throws, which the callers take as a timeout.
  /// </summary>
  public IEnumerator NET_Timeout(WWW request, float timeout)
  {
    float elapsed = 0f;
    while (request != null && !request.isDone)
    {
      if (elapsed >= timeout)
      {
        request.Dispose();
        this.activeRequests.Remove(request);
        this.Log("Request timeout after " + timeout + " seconds.");
        yield break;
      }
      elapsed += Time.unscaledDeltaTime;
      yield return null;
    }
  }

  /// <summary>
  /// Drops every request in flight (called when a race begins, after StopAllCoroutines, so a
  /// login stopped halfway no longer counts as running).
  /// </summary>
  public void DisposeAllRequests()
  {
    foreach (WWW request in this.activeRequests)
    {
      request.Dispose();
    }
    this.activeRequests.Clear();
    this.doingLogin = false;
  }

  /// <summary>
  /// Sends data as JSON to serverUrl + path and starts its timeout; null when no server address
  /// is set.
  /// </summary>
  private WWW Post(string path, Hashtable data)
  {
    if (string.IsNullOrEmpty(this.serverUrl))
    {
      this.Log("No server address set: cannot call '" + path + "'.");
      return null;
    }

    Dictionary<string, string> headers = new Dictionary<string, string>();
    headers.Add("Content-Type", "application/json; charset=utf-8");
    WWW request = new WWW(this.serverUrl.TrimEnd('/') + "/" + path, Encoding.UTF8.GetBytes(JSON.JsonEncode(data)), headers);
    this.activeRequests.Add(request);
    this.StartCoroutine(this.NET_Timeout(request, this.timeoutLength));
    return request;
  }

  /// <summary>
  /// The answer of a finished request, or null on a timeout, a network error or an answer whose
  /// "result" is not "ok".
  /// </summary>
  private Hashtable ReadAnswer(WWW request, string path)
  {
    if (request == null) { return null; }
    this.activeRequests.Remove(request);

    string error;
    try
    {
      error = request.error;
    }
    catch
    {
      this.Log("Server call '" + path + "' timed out.");
      return null;
    }
    if (!string.IsNullOrEmpty(error))
    {
      this.Log("Server call '" + path + "' failed. Error:\n" + error);
      return null;
    }

    Hashtable answer = JSON.JsonDecode(request.text) as Hashtable;
    if (answer == null || (answer["result"] as string) != "ok")
    {
      this.Log("Server call '" + path + "' refused: " + (answer == null ? request.text : answer["message"]));
      return null;
    }
    return answer;
  }

  private void Log(string message)
  {
    if (GameManager.Instance != null)
    {
      GameManager.Instance.Log(message);
    }
  }

  #endregion

  #region Version, time and game data

  /// <summary>
  /// Asks the server whether this game version is still accepted. Without an answer the version
  /// counts as accepted.
  /// </summary>
  public IEnumerator NET_CheckVersion()
  {
    Hashtable data = new Hashtable();
    data.Add("version", (string)GameManager.Instance.versionCode);
    data.Add("net_version", (int)GameManager.Instance.netVersion);

    WWW request = this.Post("version", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "version");
    if (answer == null) { yield break; }

    this.versionAccepted = answer["accepted"] is bool && (bool)answer["accepted"];
    this.Log(this.versionAccepted ? "Game version accepted by the server." : "Game version no longer accepted by the server.");
  }

  /// <summary>
  /// True when the server accepts this version. Otherwise it shows the update pop-up (without a
  /// close button) and returns false, which stops start-up.
  /// </summary>
  public bool TriggerVersionPopup()
  {
    if (this.versionAccepted) { return true; }
    GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_version_update"), false);
    return false;
  }

  /// <summary>
  /// Gives the server's Unix time to TimeManager; without an answer it keeps the device clock.
  /// </summary>
  public IEnumerator NET_GetTimestamp()
  {
    WWW request = this.Post("time", new Hashtable());
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "time");
    if (answer == null)
    {
      this.Log("Could not get the server time; the device clock is used.");
      yield break;
    }

    TimeManager.Instance.SetServerTimestamp(this.Int(answer, "timestamp"));
    GameManager.Instance.didCheckTimestamp = true;
    this.Log("Server time: " + TimeManager.Instance.GetDateTime() + " (UTC).");
  }

  /// <summary>
  /// Reads the tournaments (into GameManager.tournamentList), the weekly and daily prize lists
  /// (GameManager.weeklyPrizesList / dailyPrizesList, as doubles) and the network version
  /// (settings_netVersion).
  /// </summary>
  public IEnumerator NET_GetGameData()
  {
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));

    WWW request = this.Post("gamedata", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "gamedata");
    if (answer == null) { yield break; }

    ObscuredPrefs.SetInt("settings_netVersion", this.Int(answer, "net_version"));
    ArrayList weeklyPrizes = this.List(answer, "weekly_prizes");
    ArrayList dailyPrizes = this.List(answer, "daily_prizes");

    GameManager.Instance.tournamentList.Clear();
    foreach (Hashtable t in this.List(answer, "tournaments"))
    {
      Tournament tournament = new Tournament();
      tournament.id = this.Int(t, "id");
      tournament.title = this.Str(t, "title");
      tournament.colorValue = this.Int(t, "color");
      tournament.startDate = TimeManager.epoch.AddSeconds(this.Num(t, "start"));
      tournament.endDate = TimeManager.epoch.AddSeconds(this.Num(t, "end"));

      ArrayList tracks = this.List(t, "tracks");
      ArrayList palettes = this.List(t, "palettes");
      tournament.tracks = new string[tracks.Count];
      tournament.palettes = new int[tracks.Count];
      for (int i = 0; i < tracks.Count; i++)
      {
        tournament.tracks[i] = tracks[i].ToString();
        tournament.palettes[i] = i < palettes.Count ? (int)(double)palettes[i] : 1;
      }

      tournament.prizes = new Hashtable();
      tournament.prizes.Add("weekly", weeklyPrizes);
      tournament.prizes.Add("daily", dailyPrizes);
      GameManager.Instance.tournamentList.Add(tournament);
    }

    GameManager.Instance.weeklyPrizesList.Clear();
    GameManager.Instance.weeklyPrizesList.AddRange(weeklyPrizes);
    GameManager.Instance.dailyPrizesList.Clear();
    GameManager.Instance.dailyPrizesList.AddRange(dailyPrizes);

    this.Log("Game data loaded: " + GameManager.Instance.tournamentList.Count + " tournaments.");
  }

  #endregion

  #region Login

  /// <summary>
  /// Logs in: gets the player's id (user_idLogin) or has the server create one (newAccount: a new
  /// save, so no account is looked up by this device), sends the pending transactions
  /// (user_transactions), the save values and the tournament scores, and with overwriteSaveData
  /// takes the server's values. fullLogin (start-up, Facebook): also closes the Facebook
  /// "connecting" pop-up and refreshes the playing friends.
  /// </summary>
  public IEnumerator NET_Login(bool newAccount, bool fullLogin)
  {
    if (this.doingLogin) { yield break; }
    this.doingLogin = true;
    ObscuredPrefs.SetInt("user_lastLoginCompleted", 0);

    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    data.Add("new_account", newAccount);
    data.Add("device", this.GetUniqueIdentifier());
    data.Add("country", this.GetCountryAlphaTwo());
    data.Add("level", GameManager.Instance.GetPlayerLevel());
    data.Add("version", (string)GameManager.Instance.versionCode);

    // A Facebook login sends the user data that FacebookManager has loaded.
    Hashtable fb = this.FacebookData();
    if (fb != null)
    {
      data.Add("fb", fb);
    }

    string pending = ObscuredPrefs.GetString("user_transactions");
    data.Add("transactions", this.ReadTransactions(pending));
    data.Add("save", this.GetSaveData());
    Hashtable tour = this.GetTournamentData();
    if (tour != null)
    {
      data.Add("tour", tour);
    }

    WWW request = this.Post("login", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "login");

    bool overwrite = this.overwriteSaveData;
    this.overwriteSaveData = false;
    this.doingLogin = false;

    if (answer == null)
    {
      if (fb != null && fullLogin)
      {
        FacebookManager.Instance.ClosePopup();
      }
      yield break;
    }

    ObscuredPrefs.SetString("user_idLogin", this.Str(answer, "id_login"));
    ObscuredPrefs.SetString("user_loginType", this.Str(answer, "login_type"));

    // Only the transactions sent are confirmed; any added since stay pending.
    string now = ObscuredPrefs.GetString("user_transactions");
    ObscuredPrefs.SetString("user_transactions", now.Length > pending.Length && now.StartsWith(pending) ? now.Substring(pending.Length).TrimStart(';') : string.Empty);

    if (fb != null && answer["fb"] is Hashtable)
    {
      FacebookManager.Instance.SaveFBUserData((Hashtable)answer["fb"]);
      foreach (Hashtable friend in this.List(answer, "friends"))
      {
        this.AddUsedFbID(this.Str(friend, "id_fb"));
      }
      if (FriendsManager.Instance != null)
      {
        FriendsManager.Instance.RefreshPlayingFriends(this.List(answer, "friends"));
      }
    }

    if (overwrite)
    {
      this.SetSaveData(answer["save"] as Hashtable);
    }

    // The first Facebook login earns the prize shown on the main menu's bubble (after the
    // server's save values, which do not hold it yet).
    int fbPrize = this.Int(answer, "fb_prize");
    if (fbPrize > 0)
    {
      ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + fbPrize);
      ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + fbPrize);
      GameManager.Instance.guiElements.topBar.RefreshCoins();
    }

    ObscuredPrefs.SetInt("user_lastLoginCompleted", 1);
    ObscuredPrefs.Save();

    if (fb != null && fullLogin)
    {
      FacebookManager.Instance.ClosePopup();
    }
    this.Log("Logged in with ID " + ObscuredPrefs.GetString("user_idLogin") + ".");
  }

  /// <summary>
  /// Repeated every 120 s after start-up.
  /// </summary>
  private void ContinuousLogin()
  {
    this.StartCoroutine(this.NET_Login(false, false));
  }

  /// <summary>
  /// After the first-run tutorial: creates the account, loads the online data and starts the
  /// repeated login, which the tutorial start-up path does not schedule.
  /// </summary>
  public IEnumerator PostTutorialLoginPhase()
  {
    this.overwriteSaveData = false;
    yield return this.StartCoroutine(this.NET_Login(true, true));

    if (!string.IsNullOrEmpty(ObscuredPrefs.GetString("user_idLogin")))
    {
      this.StartCoroutine(this.NET_GetTournamentResults(true));
      this.StartCoroutine(this.NET_GetTournamentResults(false));
      this.StartCoroutine(this.NET_RefreshChallenges());
    }

    if (!this.IsInvoking("ContinuousLogin"))
    {
      this.InvokeRepeating("ContinuousLogin", 120, 120);
    }
  }

  /// <summary>
  /// The Facebook user data to send, or null when not logged in with Facebook.
  /// </summary>
  private Hashtable FacebookData()
  {
    if (FacebookManager.Instance == null || !FacebookManager.Instance.IsLoggedIn()) { return null; }
    FacebookManager.UserData user = FacebookManager.Instance.userData;
    if (user == null || string.IsNullOrEmpty(user.id)) { return null; }

    Hashtable fb = new Hashtable();
    fb.Add("id_fb", (string)user.id ?? string.Empty);
    fb.Add("fb_access_token", (string)user.accessToken ?? string.Empty);
    fb.Add("fb_first_name", (string)user.firstName ?? string.Empty);
    fb.Add("fb_last_name", (string)user.lastName ?? string.Empty);
    fb.Add("fb_gender", (string)user.gender ?? string.Empty);
    fb.Add("fb_locale", (string)user.locale ?? string.Empty);
    fb.Add("fb_birthday", (string)user.birthday ?? string.Empty);
    fb.Add("fb_email", (string)user.email ?? string.Empty);
    return fb;
  }

  /// <summary>
  /// The records of user_transactions ("provider,amount,id,timestamp;...") as objects.
  /// </summary>
  private ArrayList ReadTransactions(string pending)
  {
    ArrayList transactions = new ArrayList();
    foreach (string record in pending.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
    {
      string[] fields = record.Split(',');
      if (fields.Length < 4) { continue; }
      Hashtable transaction = new Hashtable();
      transaction.Add("provider", fields[0]);
      transaction.Add("amount", fields[1]);
      transaction.Add("id", fields[2]);
      transaction.Add("timestamp", fields[3]);
      transactions.Add(transaction);
    }
    return transactions;
  }

  /// <summary>
  /// The save values the server keeps for the player.
  /// </summary>
  private Hashtable GetSaveData()
  {
    Hashtable save = new Hashtable();
    save.Add("coins", ObscuredPrefs.GetInt("user_coins"));
    save.Add("cash", ObscuredPrefs.GetInt("user_cash"));
    save.Add("exp", ObscuredPrefs.GetInt("user_exp"));
    save.Add("energy", ObscuredPrefs.GetInt("user_energy"));
    save.Add("cars", ObscuredPrefs.GetString("user_cars"));
    save.Add("selected_car", ObscuredPrefs.GetInt("user_selectedCar"));
    return save;
  }

  /// <summary>
  /// Takes the server's save values and redraws the bars (and the garage, if the cars changed).
  /// </summary>
  private void SetSaveData(Hashtable save)
  {
    if (save == null) { return; }

    if (save.ContainsKey("coins")) ObscuredPrefs.SetInt("user_coins", this.Int(save, "coins"));
    if (save.ContainsKey("cash")) ObscuredPrefs.SetInt("user_cash", this.Int(save, "cash"));
    if (save.ContainsKey("exp")) ObscuredPrefs.SetInt("user_exp", this.Int(save, "exp"));
    if (save.ContainsKey("energy")) ObscuredPrefs.SetInt("user_energy", this.Int(save, "energy"));
    if (save.ContainsKey("selected_car")) ObscuredPrefs.SetInt("user_selectedCar", this.Int(save, "selected_car"));

    string cars = this.Str(save, "cars");
    if (!string.IsNullOrEmpty(cars) && cars != ObscuredPrefs.GetString("user_cars"))
    {
      ObscuredPrefs.SetString("user_cars", cars);
      GameManager.Instance.UpdateCarList();
    }

    GameManager.Instance.guiElements.topBar.RefreshCoins();
    GameManager.Instance.guiElements.topBar.RefreshCash();
    GameManager.Instance.guiElements.topBar.RefreshEnergy();
    GameManager.Instance.guiElements.bottomBar.Refresh();
  }

  /// <summary>
  /// The player's scores of the current tournament (tour_weekData, tour_dayScore), or null before
  /// the first tournament. "custom" carries tour_weekData (with the ghosts) compressed and
  /// URL-escaped, as GUIScreenTournament.FillTournamentData reads it back.
  /// </summary>
  private Hashtable GetTournamentData()
  {
    int week = ObscuredPrefs.GetInt("tour_lastWeekID");
    if (week == 0) { return null; }

    Hashtable tour = new Hashtable();
    tour.Add("week_id", week);
    tour.Add("day_id", ObscuredPrefs.GetInt("tour_lastDayID"));
    tour.Add("day_score", ObscuredPrefs.GetFloat("tour_dayScore"));

    string weekData = ObscuredPrefs.GetString("tour_weekData");
    Hashtable weekTable = JSON.JsonDecode(weekData) as Hashtable;
    if (weekTable != null)
    {
      // Ordered by the track's number (1 to 3), as week_score_1..3 are read back.
      ArrayList scores = new ArrayList() { "0", "0", "0" };
      foreach (DictionaryEntry entry in weekTable)
      {
        Hashtable track = entry.Value as Hashtable;
        int number = track == null ? 0 : this.Int(track, "number");
        if (number >= 1 && number <= 3)
        {
          scores[number - 1] = this.Str(track, "time");
        }
      }
      tour.Add("week_scores", scores);

      Hashtable custom = new Hashtable();
      custom.Add("tour_weekData", weekData);
      tour.Add("custom", GameManager.Instance.CompressString(WWW.EscapeURL(JSON.JsonEncode(custom))));
    }
    return tour;
  }

  #endregion

  #region Leaderboards

  /// <summary>
  /// Sends the player's best time on a track with its ghost; once the server has it, the track's
  /// "update" flag is cleared.
  /// </summary>
  public IEnumerator NET_SendScore(string trackId, float time, string ghostData)
  {
    string idLogin = ObscuredPrefs.GetString("user_idLogin");
    if (string.IsNullOrEmpty(idLogin) || time <= 0f) { yield break; }

    Hashtable custom = new Hashtable();
    custom.Add("ghost", ghostData ?? string.Empty);

    Hashtable data = new Hashtable();
    data.Add("id_login", idLogin);
    data.Add("track", trackId);
    data.Add("score", time);
    data.Add("custom", WWW.EscapeURL(JSON.JsonEncode(custom)));

    WWW request = this.Post("score", data);
    yield return request;
    if (this.ReadAnswer(request, "score") != null)
    {
      ObscuredPrefs.SetInt("trk_" + trackId + "_update", 0);
      this.Log("Best time on track " + trackId + " sent.");
    }
  }

  /// <summary>
  /// Loads a track's leaderboard: the top (time below 0) or the part around the player (time: the
  /// player's best, 0 if none), and hands it to the race screen. Each entry holds id_login, id_fb,
  /// fb_first_name, fb_last_name, fb_location, level (text), score (seconds, text), score_custom
  /// (URL-escaped JSON with the ghost) and position.
  /// </summary>
  public IEnumerator NET_GetLeaderboard(string trackId, float time)
  {
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    data.Add("track", trackId);
    data.Add("score", time);

    WWW request = this.Post("leaderboard", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "leaderboard");

    GUIScreenRace raceView = GameManager.Instance.guiElements.singleRaceView;
    if (answer == null)
    {
      raceView.CantLoadLeaderboard();
      yield break;
    }

    if (time < 0f)
    {
      raceView.FillLeaderboardGlobal(this.List(answer, "leaderboard"));
    }
    else
    {
      raceView.FillLeaderboardAround(this.List(answer, "leaderboard"));
    }
  }

  #endregion

  #region Tournaments

  /// <summary>
  /// Loads the standings of the running tournament (current: week_leaderboard, day_leaderboard,
  /// day_position), or the results of the previous week and day (week_result, day_result), into
  /// GUIScreenTournament; the tournament screen is redrawn when shown, the ladder always. The screen
  /// counts as loaded once both have arrived.
  /// </summary>
  public IEnumerator NET_GetTournamentResults(bool current)
  {
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    data.Add("current", current);

    WWW request = this.Post("tournament/results", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "tournament/results");
    if (answer == null) { yield break; }

    GUIScreenTournament tournamentView = GameManager.Instance.guiElements.tournamentView;
    if (current)
    {
      tournamentView.currentTournamentResults = answer;
      foreach (Hashtable entry in this.List(answer, "week_leaderboard"))
      {
        this.AddUsedFbID(this.Str(entry, "id_fb"));
      }

      if (this.IsShown(tournamentView) && GameManager.Instance.dailyPrizesList.Count > 0)
      {
        tournamentView.FillTournamentData(answer);
      }
      // The ladder is filled at once, shown or not: its FadeIn shows the rows as they are.
      GameManager.Instance.guiElements.tournamentLadderView.FillLeaderboardData(answer);
    }
    else
    {
      tournamentView.previousTournamentResults = answer;
    }

    if (tournamentView.currentTournamentResults != null && tournamentView.previousTournamentResults != null)
    {
      tournamentView.firstInit = true;
    }
  }

  #endregion

  #region Challenges

  /// <summary>
  /// Loads the player's challenges and brings the rows of GUIScreenChallenge in line: new ones are
  /// added through AddNewChallenge, known ones get the new data, and rows of challenges no longer
  /// listed are removed. Pays the coins the server reports, counts the challenges to act on and
  /// marks the list as loaded (firstInit).
  /// </summary>
  public IEnumerator NET_RefreshChallenges()
  {
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    if (string.IsNullOrEmpty((string)data["id_login"])) { yield break; }

    WWW request = this.Post("challenges/refresh", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "challenges/refresh");
    if (answer == null) { yield break; }

    GUIScreenChallenge challengeView = GameManager.Instance.guiElements.challengeView;
    Dictionary<string, ENTRYChallenge> rows = new Dictionary<string, ENTRYChallenge>();
    foreach (Transform t in challengeView.challengeList.transform)
    {
      ENTRYChallenge row = t.GetComponent<ENTRYChallenge>();
      if (row != null && row.challenge != null)
      {
        rows[row.challenge.id] = row;
      }
    }

    int toAct = 0;
    int nextExpire = 0;
    int nextDuration = 1;
    List<string> listed = new List<string>();
    foreach (Hashtable item in this.List(answer, "challenges"))
    {
      Challenge challenge = this.ReadChallenge(item);
      string id = challenge.id;
      listed.Add(id);

      ENTRYChallenge row;
      if (!rows.TryGetValue(id, out row))
      {
        row = challengeView.AddNewChallenge();
      }
      row.challenge = challenge;
      row.Refresh();

      if (row.priority == 0)
      {
        toAct++;
        if (nextExpire == 0 || challenge.expireDate < nextExpire)
        {
          nextExpire = challenge.expireDate;
          nextDuration = Mathf.Max(1, challenge.expireDate - challenge.updateDate);
        }
      }
    }

    foreach (KeyValuePair<string, ENTRYChallenge> pair in rows)
    {
      if (!listed.Contains(pair.Key))
      {
        this.RemoveRow(pair.Value);
      }
    }

    challengeView.SortList();
    challengeView.noChallengesText.SetActive(listed.Count == 0);
    if (challengeView.challengeCounters != null)
    {
      foreach (Text counter in challengeView.challengeCounters)
      {
        counter.text = toAct > 0 ? toAct.ToString() : string.Empty;
      }
    }

    // Drives the challenge timer of the bottom bar: the first challenge the player must race.
    ObscuredPrefs.SetInt("user_lastChallangeExpire", nextExpire);
    ObscuredPrefs.SetInt("user_lastChallangeDuration", nextDuration);

    challengeView.firstInit = true;
  }

  /// <summary>
  /// Starts a challenge of a bet type against a random opponent: the server pairs it with another
  /// player's open challenge of that bet or keeps it open. Takes the bet, adds the row and opens
  /// it (the detail screen then shows the matchmaking).
  /// </summary>
  public IEnumerator NET_NewChallenge(int type)
  {
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    data.Add("type", type);

    WWW request = this.Post("challenges/new", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "challenges/new");
    if (answer == null || !(answer["challenge"] is Hashtable))
    {
      this.ShowNoConnection();
      yield break;
    }

    Challenge challenge = this.ReadChallenge((Hashtable)answer["challenge"]);
    this.TakeBet(challenge);
    this.CountStarted(challenge);

    GUIScreenChallenge challengeView = GameManager.Instance.guiElements.challengeView;
    ENTRYChallenge row = challengeView.AddNewChallenge();
    row.challenge = challenge;
    row.Refresh();
    challengeView.SortList();
    challengeView.noChallengesText.SetActive(false);

    if (this.IsShown(challengeView))
    {
      row.PressThis();
    }
  }

  /// <summary>
  /// Challenges a given player (a friend, or the opponent of a rematch; idSystem names a stand-in
  /// opponent, "0" if none). A rematch hands the new challenge to
  /// GUIScreenChallengeDetail.SentRematchRequest, which closes the old one and takes the bet;
  /// otherwise the bet is taken here.
  /// </summary>
  public IEnumerator NET_DirectChallenge(string opponentId, int type, string idSystem, int opponentLevel)
  {
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    data.Add("opponent", opponentId ?? string.Empty);
    data.Add("type", type);
    data.Add("id_system", idSystem ?? "0");
    data.Add("level", opponentLevel);

    WWW request = this.Post("challenges/direct", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "challenges/direct");
    if (answer == null || !(answer["challenge"] is Hashtable))
    {
      this.ShowNoConnection();
      yield break;
    }

    Challenge challenge = this.ReadChallenge((Hashtable)answer["challenge"]);
    GUIScreenChallengeDetail detailView = GameManager.Instance.guiElements.challengeDetailView;
    this.CountStarted(challenge);
    if (detailView.challenge != null && this.IsShown(detailView))
    {
      detailView.SentRematchRequest(challenge);
    }
    else
    {
      this.TakeBet(challenge);
      GameManager.Instance.guiElements.customPopup.FadeOut();
    }
  }

  /// <summary>
  /// Sends the time and ghost of the challenge round just raced (GameManager.currentLocalChallenge)
  /// and reads the opponent's time of that round from the answer. entry: the row to redraw, if
  /// any.
  /// </summary>
  public IEnumerator NET_UpdateChallenge(float time, string ghostData, ENTRYChallenge entry)
  {
    LocalChallengeData local = GameManager.Instance.currentLocalChallenge;
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    data.Add("id", (string)local.idChallenge ?? string.Empty);
    data.Add("round", (int)local.currentRound);
    data.Add("time", time);
    data.Add("ghost", ghostData ?? string.Empty);

    WWW request = this.Post("challenges/update", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "challenges/update");
    if (answer == null || !(answer["challenge"] is Hashtable)) { yield break; }

    bool opponentKnown = !string.IsNullOrEmpty(local.idOpponent);
    Challenge challenge = this.ReadChallenge((Hashtable)answer["challenge"]);
    int round = local.currentRound - 1;
    if (round >= 0 && round < challenge.rounds.Count)
    {
      ChallengeRound raced = (ChallengeRound)challenge.rounds[round];
      local.timeOpponent = challenge.userIsPlayerOne ? raced.timePlayer2 : raced.timePlayer1;
    }
    local.idOpponent = challenge.opponent.id;
    if (!opponentKnown && !string.IsNullOrEmpty(challenge.opponent.id))
    {
      this.CountStarted(challenge);
    }

    ENTRYChallenge row = entry != null ? entry : this.FindRow(challenge.id);
    if (row != null)
    {
      row.challenge = challenge;
      row.Refresh();
    }
  }

  /// <summary>
  /// Closes a challenge for the player (refusing a request, retiring from a running one) and
  /// removes its row.
  /// </summary>
  public IEnumerator NET_CloseChallenge(string challengeId, ENTRYChallenge entry)
  {
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    data.Add("id", challengeId ?? string.Empty);

    WWW request = this.Post("challenges/close", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "challenges/close");
    if (answer == null) { yield break; }

    if (answer["challenge"] is Hashtable)
    {
      this.ReadChallenge((Hashtable)answer["challenge"]);
    }
    this.RemoveRow(entry != null ? entry : this.FindRow(challengeId));
  }

  /// <summary>
  /// Retires from the challenge whose race the player is leaving (the pause screen's confirmed
  /// exit); the opponent wins it. Once the server has it, the race is left through the pause
  /// screen's Exit, back to the challenge list; without an answer the player stays in the race.
  /// </summary>
  public IEnumerator NET_DeclineChallengeFromRace(string challengeId)
  {
    Hashtable data = new Hashtable();
    data.Add("id_login", ObscuredPrefs.GetString("user_idLogin"));
    data.Add("id", challengeId ?? string.Empty);
    ObscuredPrefs.SetString("user_lastChallengeId", string.Empty);

    WWW request = this.Post("challenges/decline", data);
    yield return request;
    Hashtable answer = this.ReadAnswer(request, "challenges/decline");
    if (answer == null)
    {
      this.ShowNoConnection();
      yield break;
    }

    if (answer["challenge"] is Hashtable)
    {
      this.ReadChallenge((Hashtable)answer["challenge"]);
    }
    this.Log("Retired from challenge " + challengeId + ".");
    GameManager.Instance.guiElements.customPopup.FadeOut();
    GameManager.Instance.guiElements.pauseView.Exit();
  }

  /// <summary>
  /// Coins bet in a challenge of the given type (1 to 10); 0 for any other type.
  /// </summary>
  public int GetChallengeValue(int type)
  {
    if (type < 1 || type > challengeValues.Length) { return 0; }
    return challengeValues[type - 1];
  }

  /// <summary>
  /// Builds a Challenge from the server's object and pays the coins it reports as won or given
  /// back ("prize", sent once). Server codes: see ENTRYChallenge; clientStatusCode holds the
  /// player at fault ("at_fault") of a retired or expired challenge.
  /// </summary>
  private Challenge ReadChallenge(Hashtable item)
  {
    Challenge challenge = new Challenge();
    challenge.id = this.Str(item, "id");
    challenge.idPlayer1 = this.Str(item, "id_player1");
    challenge.idPlayer2 = this.Str(item, "id_player2");
    challenge.idSystem = this.Str(item, "id_system");
    challenge.type = this.Int(item, "type");
    challenge.currentRound = this.Int(item, "current_round");
    challenge.totalRounds = this.Int(item, "total_rounds");
    challenge.challengeStatusCode = this.Int(item, "status");
    challenge.clientStatusCode = this.Int(item, "at_fault");
    challenge.expireDate = this.Int(item, "expire");
    challenge.updateDate = this.Int(item, "update");
    challenge.obstacle = this.Int(item, "obstacle");
    challenge.userIsPlayerOne = this.Str(item, "id_player1") == ObscuredPrefs.GetString("user_idLogin");

    challenge.rounds = new ArrayList();
    foreach (Hashtable r in this.List(item, "rounds"))
    {
      ChallengeRound round = new ChallengeRound();
      round.track = this.Str(r, "track");
      round.timePlayer1 = (float)this.Num(r, "time_player1");
      round.timePlayer2 = (float)this.Num(r, "time_player2");
      round.ghostPlayer1 = this.Str(r, "ghost_player1");
      round.ghostPlayer2 = this.Str(r, "ghost_player2");
      challenge.rounds.Add(round);
    }

    Hashtable o = item["opponent"] as Hashtable ?? new Hashtable();
    ChallengeOpponent opponent = new ChallengeOpponent();
    opponent.id = this.Str(o, "id");
    opponent.idFB = this.Str(o, "id_fb");
    opponent.firstName = this.Str(o, "fb_first_name");
    opponent.lastName = this.Str(o, "fb_last_name");
    opponent.username = string.IsNullOrEmpty(opponent.id) ? string.Empty : GameManager.Instance.GetUsername(opponent.firstName, opponent.lastName, opponent.id);
    string location = this.Str(o, "fb_location");
    opponent.location = string.IsNullOrEmpty(location) ? "unknown" : location;
    opponent.level = this.Int(o, "level");
    opponent.fake = o["fake"] is bool && (bool)o["fake"];
    opponent.friend = this.IsFriend(opponent.id);
    opponent.flag = this.GetFlag(opponent.location);
    challenge.opponent = opponent;
    this.AddUsedFbID(opponent.idFB);

    this.PayChallenge(challenge, this.Int(item, "prize"));
    return challenge;
  }

  /// <summary>
  /// Adds coins the server reports for a challenge; twice the bet is a win.
  /// </summary>
  private void PayChallenge(Challenge challenge, int prize)
  {
    if (prize <= 0) { return; }
    ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + prize);
    ObscuredPrefs.SetInt("log_challengePrizeAbs", ObscuredPrefs.GetInt("log_challengePrizeAbs") + prize);
    if (prize > this.GetChallengeValue(challenge.type))
    {
      ObscuredPrefs.SetInt("user_wonChallenges", ObscuredPrefs.GetInt("user_wonChallenges") + 1);
      string kind = this.OpponentKind(challenge);
      ObscuredPrefs.SetInt("log_challengeWon" + kind, ObscuredPrefs.GetInt("log_challengeWon" + kind) + 1);
    }
    GameManager.Instance.guiElements.topBar.RefreshCoins();
    this.Log("Challenge " + challenge.id + " paid " + prize + " coins.");
  }

  /// <summary>
  /// Takes the bet of a new challenge.
  /// </summary>
  private void TakeBet(Challenge challenge)
  {
    int value = this.GetChallengeValue(challenge.type);
    ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") - value);
    ObscuredPrefs.SetInt("log_challengeBetAbs", ObscuredPrefs.GetInt("log_challengeBetAbs") + value);
    GameManager.Instance.guiElements.topBar.RefreshCoins();
  }

  /// <summary>
  /// Counts a challenge started against a known opponent, by kind of opponent.
  /// </summary>
  private void CountStarted(Challenge challenge)
  {
    if (string.IsNullOrEmpty(challenge.opponent.id)) { return; }
    string kind = this.OpponentKind(challenge);
    ObscuredPrefs.SetInt("log_challengeStarted" + kind, ObscuredPrefs.GetInt("log_challengeStarted" + kind) + 1);
  }

  /// <summary>
  /// The kind of opponent the challenge logs count by: "Fake", "Friend" or "User".
  /// </summary>
  private string OpponentKind(Challenge challenge)
  {
    return challenge.opponent.fake ? "Fake" : (challenge.opponent.friend ? "Friend" : "User");
  }

  /// <summary>
  /// The pop-up of a challenge call the server did not answer.
  /// </summary>
  private void ShowNoConnection()
  {
    GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_noconnection"), true);
  }

  private bool IsFriend(string userId)
  {
    if (string.IsNullOrEmpty(userId) || FriendsManager.Instance == null) { return false; }
    foreach (Hashtable friend in FriendsManager.Instance.linkedFriendsList)
    {
      if ((string)friend["userID"] == userId) return true;
    }
    foreach (Hashtable friend in FriendsManager.Instance.playingFriendsList)
    {
      if ((string)friend["userID"] == userId) return true;
    }
    return false;
  }

  private ENTRYChallenge FindRow(string challengeId)
  {
    foreach (Transform t in GameManager.Instance.guiElements.challengeView.challengeList.transform)
    {
      ENTRYChallenge row = t.GetComponent<ENTRYChallenge>();
      if (row != null && row.challenge != null && (string)row.challenge.id == challengeId) { return row; }
    }
    return null;
  }

  /// <summary>
  /// Takes a row out of the list at once (Destroy only acts at the end of the frame).
  /// </summary>
  private void RemoveRow(ENTRYChallenge row)
  {
    if (row == null) { return; }
    row.transform.SetParent(null);
    Destroy(row.gameObject);
  }

  #endregion

  #region Device, country, flags and transactions

  /// <summary>
  /// A random id made once per installation and kept in the plain PlayerPrefs key "IDFV", which a
  /// new game keeps.
  /// </summary>
  public string GetUniqueIdentifier()
  {
    string id = PlayerPrefs.GetString("IDFV");
    if (string.IsNullOrEmpty(id))
    {
      id = Guid.NewGuid().ToString("N");
      PlayerPrefs.SetString("IDFV", id);
      PlayerPrefs.Save();
    }
    return id;
  }

  /// <summary>
  /// The player's country as an ISO 3166 alpha-2 code, kept in the plain PlayerPrefs key
  /// "country"; taken from the system's region the first time, "unknown" if it has none.
  /// </summary>
  public string GetCountryAlphaTwo()
  {
    string country = PlayerPrefs.GetString("country");
    if (!string.IsNullOrEmpty(country)) { return country; }

    try
    {
      string region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
      if (region.Length == 2 && region != "IV")
      {
        PlayerPrefs.SetString("country", region);
        return region;
      }
    }
    catch
    {
    }
    return "unknown";
  }

  /// <summary>
  /// SHA-1 of the UTF-8 text, as 40 lower-case hex digits.
  /// </summary>
  public string GetSHA1String(string input)
  {
    using (SHA1 sha = SHA1.Create())
    {
      byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
      StringBuilder hex = new StringBuilder(40);
      foreach (byte b in hash)
      {
        hex.Append(b.ToString("x2"));
      }
      return hex.ToString();
    }
  }

  /// <summary>
  /// The flag of a country code ("unknown" for none): a blank texture named after the code.
  /// </summary>
  public Texture2D GetFlag(string location)
  {
    string key = string.IsNullOrEmpty(location) ? "unknown" : location.ToLowerInvariant();
    Texture2D flag;
    if (!this.flags.TryGetValue(key, out flag))
    {
      flag = new Texture2D(2, 2);
      flag.name = key;
      this.flags.Add(key, flag);
    }
    return flag;
  }

  public Texture2D GetPlayerFlag()
  {
    return this.GetFlag(this.GetCountryAlphaTwo());
  }

  /// <summary>
  /// Records a change of cash in user_transactions; the next login sends it to the server.
  /// </summary>
  public void GenerateLocalTransaction(int amount)
  {
    new Transaction().Compile("local", amount);
  }

  private void AddUsedFbID(string fbId)
  {
    if (!string.IsNullOrEmpty(fbId) && !this.usedFbIDs.Contains(fbId))
    {
      this.usedFbIDs.Add(fbId);
    }
  }

  /// <summary>
  /// True while a screen's animated part (its child "AnimationHandle") is shown.
  /// </summary>
  private bool IsShown(MonoBehaviour screen)
  {
    if (screen == null) { return false; }
    Transform handle = screen.transform.FindChild("AnimationHandle");
    return handle != null && handle.gameObject.activeInHierarchy;
  }

  #endregion

  #region JSON values

  private string Str(Hashtable table, string key)
  {
    object value = table == null ? null : table[key];
    if (value == null) { return string.Empty; }
    if (value is double) { return ((double)value).ToString(CultureInfo.InvariantCulture); }
    return value.ToString();
  }

  private double Num(Hashtable table, string key)
  {
    object value = table == null ? null : table[key];
    if (value is double) { return (double)value; }
    double number;
    return value != null && double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
  }

  private int Int(Hashtable table, string key)
  {
    return (int)this.Num(table, key);
  }

  private ArrayList List(Hashtable table, string key)
  {
    return (table == null ? null : table[key] as ArrayList) ?? new ArrayList();
  }

  #endregion
}
