/*
 * Runs the weekly and daily tournament screen. On FadeIn, InitActiveTournament picks the first
 * tournament whose dates cover today. When ObscuredPrefs shows a new day or week id, it resets the
 * stored progress, pays out any prizes from the previous results, and builds one track entry per
 * tournament track. Server results arrive through FillTournamentData, which sets start and end
 * targets for the "You", "Last" and "Best" markers on the daily distance bar. FixedUpdate then
 * eases the markers toward those targets and fades counters that overlap. Repeating timers started
 * during FadeIn are cancelled together in FadeOut, and within 30 minutes of the week's end the
 * ladder view is shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;

public class GUIScreenTournament : MonoBehaviour {
	private string lengthUnity = "km";
	/// <summary>
	/// Child object named "AnimationHandle". Whether it is active decides if FixedUpdate and Update
	/// do any work.
	/// </summary>
	private GameObject animationHandle;
	private GUIAnimator animator;
	
	[Header ("Header items")]
	public Text title;
	public Text prize;
	public Text weeklyRemainingTime;
	
	[Header ("Track items")]
	public GameObject trackEntry;
	public Transform trackEntryParent;
	
	[Header ("Daily KM Bar")]
	public Text remainingTime;
	public Image noTime;
	public Image kmBar;
	public Image kmBarBG;
	public Sprite kmBarActive;
	public Sprite kmBarInactive;
	public Sprite kmBGActive;
	public Sprite kmBGInactive;
	
	[Header ("Marker - You")]
	public RectTransform markerYou;
	/// <summary>
	/// Marker positions are fractions of the bar width, 0 at the left edge and 1 at the right. Each
	/// new data set starts from the previous end value, so the animation continues from where the
	/// marker was drawn.
	/// </summary>
	private float markerYou_pos;
	private float markerYou_startPos;
	private float markerYou_endPos;
	public Text markerYouKm;
	public Text markerYouCash;
	public GameObject markerYouCashObject;
	public Image markerYouImage;
	public Sprite markerYouActive;
	public Sprite markerYouInactive;
	
	[Header ("Marker - Last")]
	public RectTransform markerLast;
	private float markerLast_pos;
	private float markerLast_startPos;
	private float markerLast_endPos;
	public Text markerLastKm;
	public Text markerLastCash;
	public Image markerLastImage;
	public Sprite markerLastActive;
	public Sprite markerLastInactive;
	
	[Header ("Marker - Best")]
	public RectTransform markerBest;
	public Text markerBestKm;
	public Text markerBestCash;
	public Image markerBestImage;
	public Sprite markerBestActive;
	public Sprite markerBestInactive;
	
	[Header ("Cash counter elements")]
	public RectTransform cashCounterYouTransform;
	public RectTransform cashCounterLastTransform;
	public CanvasGroup cashCounterLastCanvas;
	public RectTransform cashCounterBestTransform;
	public CanvasGroup cashCounterBestCanvas;
	
	[Header ("Km counter elements")]
	public RectTransform kmCounterYouTransform;
	public RectTransform kmCounterLastTransform;
	public CanvasGroup kmCounterLastCanvas;
	public RectTransform kmCounterBestTransform;
	public CanvasGroup kmCounterBestCanvas;
	
	/// <summary>
	/// Shared progress for every SmoothStep below. FillTournamentData resets it to 0 and
	/// FixedUpdate adds 0.008 per step, so one animation takes 125 fixed steps, about 2.5 s at
	/// Unity's default 0.02 s fixed timestep.
	/// </summary>
	private float animTime;
	private float markerYou_cash;
	private float markerYou_startCash;
	private float markerYou_endCash;
	
	private float markerYou_km;
	private float markerYou_startKm;
	private float markerYou_endKm;
	
	private float markerLast_km;
	private float markerLast_startKm;
	private float markerLast_endKm;
	
	private float markerBest_km;
	private float markerBest_startKm;
	private float markerBest_endKm;
	
	/// <summary>
	/// Leaderboard places are 1-based, and 0 means not ranked.
	/// </summary>
	private int playerWeekPosition;
	private int playerDayPosition;
	private int playerWeekPositionPrevious;
	private int playerDayPositionPrevious;
	
	/// <summary>
	/// Time left until the current tournament's end date; InitActiveTournament, CheckIfPlayerWon
	/// and CheckWeeklyTimer each recompute it before reading it.
	/// </summary>
	[HideInInspector]
	public System.TimeSpan span;
	
	[HideInInspector]
	public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool firstInit = false;
	
	/// <summary>
	/// Filled by ReceiveAvatar; FillTournamentData passes this component to
	/// AvatarManager.GetAvatarByID for the weekly leader.
	/// </summary>
	[HideInInspector]
	public Texture2D firstPlayerAvatar;
	/// <summary>
	/// Handed to the ladder view in FadeIn and again by CheckWeeklyTimer when the week is about to
	/// close.
	/// </summary>
	[HideInInspector]
	public Hashtable currentTournamentResults;
	/// <summary>
	/// CheckIfPlayerWon reads its "week_result" and "day_result" lists, so it must be set before a
	/// prize check runs.
	/// </summary>
	[HideInInspector]
	public Hashtable previousTournamentResults;

	/// <summary>
	/// Chosen by InitActiveTournament. No tournament may cover today; in that case the value from
	/// the previous selection is kept.
	/// </summary>
	[HideInInspector]
	public Tournament currentTournament;
	
	/// <summary>
	/// Read from "settings_miles" on each FadeIn; selects the unit used for the marker distance
	/// texts.
	/// </summary>
	private bool miles;

	// Records for each track
	[HideInInspector]
	public float bestTime_1;
	[HideInInspector]
	public float bestTime_2;
	[HideInInspector]
	public float bestTime_3;

	[Header ("Tutorial sprites")]
	public Sprite tutorialIntro;
	public Sprite tutorialDaily;
	public Sprite tutorialWeekly;
	public Sprite tutorialBubbles;

	[Header ("Texts")]
	public Text textDaily;

	/// <summary>
	/// Caches the animator here because FadeIn, FadeOut, FixedUpdate and Update all use it without
	/// a null check.
	/// </summary>
	void Awake () {
		animationHandle = transform.FindChild("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}

	void Start () {
		Localize();
	}

	void Localize () {
		textDaily.text = LanguageManager.Instance.GetLocalizedString("pr_tour_daily");
	}

	/// <summary>
	/// Invoked every 30 s while the screen is open; InitActiveTournament makes the same request
	/// with false when a new week starts.
	/// </summary>
	void UpdateTournamentData () {
		BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults( true ));
	}

	/// <summary>
	/// Returns -1 after the full screen setup, or a positive number of seconds when the week is
	/// about to end. Tournaments are tried in list order, and the first one with startDate &lt;=
	/// today &lt;= endDate wins.
	/// </summary>
	int InitActiveTournament () {

		System.DateTime today = TimeManager.Instance.GetDateTime();
		
		foreach(Tournament t in GameManager.Instance.tournamentList) {
			if(today >= t.startDate && today <= t.endDate) {
				currentTournament = t;
				break;
			}
		}

		// When fewer than 30 minutes remain, the rest of setup is skipped and the caller gets the
		// seconds left plus one, always at least 1, so FadeIn takes this as a signal to show the
		// ladder instead of the track list. Between weeks no tournament covers today and the one
		// shown last stays, so its ended week shows the ladder.
		span = currentTournament.endDate - TimeManager.Instance.GetDateTime();

		if ( span.TotalMinutes < 30 ) {
			return Mathf.Max((int)span.TotalSeconds + 1, 1);
		}
		
		// Check if this is a new day
		if(today.DayOfYear != ObscuredPrefs.GetInt("tour_lastDayID"))
		{
			// The day is keyed only by DayOfYear. On rollover the daily score and its timestamp go
			// back to 0. This runs before CheckIfPlayerWon, so that method sees today's id in
			// tour_lastDayID.
			ObscuredPrefs.SetInt("tour_lastDayID", today.DayOfYear);
			ObscuredPrefs.SetFloat("tour_dayScore", 0);
			ObscuredPrefs.SetInt("tour_dayScoreTimestamp", 0);
			
			GameManager.Instance.Log("Daily tournament id "+today.DayOfYear+" has started!");
		} else {
			GameManager.Instance.Log("Daily tournament id "+today.DayOfYear+" is going on.");
		}

		// Check if this is a new week
		Hashtable weekData = null;
		// A new week is detected when the tournament id differs from the stored one. Fresh week
		// data then gets one entry per track, keyed by track id, with zero times and an empty
		// ghost.
		if((int)currentTournament.id != ObscuredPrefs.GetInt("tour_lastWeekID")) {
			
			weekData = new Hashtable();
			
			// Track numbers are 1-based in track order. For tracks a, b, c the numbers are 1, 2,
			// 3, and FillTournamentData subtracts 1 to index tourGhosts.
			int iTempCounter = 1;
			foreach(string trackId in currentTournament.tracks) {
				
				Hashtable subHash = new Hashtable();
				
				subHash.Add("number", iTempCounter);
				subHash.Add("time", "0");
				subHash.Add("lastTime", "0");
				subHash.Add("ghost", string.Empty);


				weekData.Add(trackId, subHash);
				iTempCounter++;
			}
			
			ObscuredPrefs.SetString("tour_weekData", JSON.JsonEncode(weekData));
			// The new week id is stored before CheckIfPlayerWon, which compares
			// tour_lastWeekCheckPrize against it.
			ObscuredPrefs.SetInt("tour_lastWeekID", (int)currentTournament.id);
			ObscuredPrefs.SetInt("tour_weekScoreTimestamp", 0);
			
			// true makes CheckIfPlayerWon show the new tournament page plus both previous-result
			// pages.
			this.CheckIfPlayerWon(true);

			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_GetTournamentResults( false ));
			
			GameManager.Instance.Log("Weekly tournament id "+currentTournament.id+" has started.");
		} else {
			// Same week as before: the stored week data is decoded. The prize check runs with
			// false, so at most the daily result page is shown.
			weekData = (Hashtable)JSON.JsonDecode(new string(ObscuredPrefs.GetString("tour_weekData").ToCharArray() ));
			
			GameManager.Instance.Log("Weekly tournament id "+currentTournament.id+" is going on.");
			
			this.CheckIfPlayerWon(false);
		}
		
		// Cleanup track list
		foreach( Transform item in trackEntryParent ) {
			Destroy(item.gameObject);
		}
		
		int iTrackCounter = 0;
		
		// tourTracks is rebuilt in the same order as the entries below, so a track's index here
		// matches the index passed to its GUITournamentTrack.Init.
		GameManager.Instance.guiElements.singleRaceView.tourTracks.Clear();
		GameManager.Instance.guiElements.singleRaceView.tourTimes.Clear();
		
		foreach(string trackId in currentTournament.tracks) {
			
			GameObject obj = Instantiate( trackEntry );
			
			// SetParent keeps world scale by default, which changes localScale under a scaled
			// canvas; the next line resets it.
			obj.transform.SetParent( trackEntryParent );
			obj.transform.localScale = Vector3.one;
			obj.name = "TourTrack_"+iTrackCounter;
			
			obj.GetComponent<GUITournamentTrack>().Init( trackId, (int)currentTournament.colorValue, iTrackCounter );
			
			GameManager.Instance.guiElements.singleRaceView.tourTracks.Add( trackId );
			
			iTrackCounter++;	
		}
		
		title.text = (string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_week_1p"), currentTournament.id) + ": " + (string)currentTournament.title);
		
		// The header shows the first-place weekly prize, or nothing if no prizes are loaded.
		if( GameManager.Instance.weeklyPrizesList.Count > 0 ) {
			prize.text = GameManager.Instance.weeklyPrizesList[0].ToString();
		} else {
			prize.text = string.Empty;
		}
		
		// Starts at once and repeats every second; FadeOut cancels it, and so does
		// CheckWeeklyTimer itself through FadeOut once under 30 minutes remain.
		InvokeRepeating("CheckWeeklyTimer", 0f, 1.0f);
		
		// Negative tells FadeIn to open this screen rather than the ladder.
		return -1;
	}

	/// <summary>
	/// The last checked week and day ids are compared with the current ones. When they differ and
	/// the checked id is non-zero, the player's place in the previous top 20 is looked up and the
	/// prize is credited. Either way the checked id then catches up, so each week's and day's
	/// payout runs at most once. A stored 0, as on first run, only logs.
	/// </summary>
	void CheckIfPlayerWon(bool newTourStarted) {
		string playerEmail = ObscuredPrefs.GetString("user_idLogin");
		// Set to false whenever a real check was made, even if the player did not place; it
		// decides whether the new-week pages are shown.
		bool noWins = true;

		playerWeekPosition = 0;
		playerDayPosition = 0;

		int iPrize = 0;
		int iPrizeDay = 0;

		// Check to see if the player won the previous weekly tournament
		if( ObscuredPrefs.GetInt("tour_lastWeekCheckPrize") != ObscuredPrefs.GetInt("tour_lastWeekID") ) {
			if( ObscuredPrefs.GetInt("tour_lastWeekCheckPrize") == 0 ) {
				GameManager.Instance.Log("No previous weekly wins to check now.");
			} else {

				noWins = false;
				
				GameManager.Instance.Log("Checking if player has won weekly torunament...");
				float pScore = 0;
				// The player is matched by comparing the stored login id with each entry's "id".
				ArrayList week_result = (ArrayList)previousTournamentResults["week_result"];
				// Only the top 20 places are scanned, and weeklyPrizesList is indexed by the same
				// position; a place past its end wins nothing. If an entry is missing, the catch
				// leaves pId as "-1", so that index cannot match a player id.
				for( int i = 0; i < 20; i++ ) {
					
					Hashtable item = new Hashtable();
					
					string pId = "-1";
					
					try {
						item = ( Hashtable )week_result[i];
						pId = ( string )item["id"];
					} catch {
						GameManager.Instance.Log("Previous weekly leaderboard is empty.");
					}
					
					if(pId == playerEmail) {
						playerWeekPosition = i+1;
						// Prize values are unboxed as double, then truncated to int. For example,
						// i = 2 means third place and the prize is weeklyPrizesList[2].
						iPrize = i < GameManager.Instance.weeklyPrizesList.Count ? (int)(double)GameManager.Instance.weeklyPrizesList[i] : 0;
						// Scores arrive as strings with '.' decimals, hence the invariant culture.
						pScore = float.Parse( (string)item["week_score"], CultureInfo.InvariantCulture );
						
						// The prize is added to user_cash and to the lifetime prize counters, and
						// a local transaction is recorded with the same amount.
						ObscuredPrefs.SetInt("user_cash", (ObscuredPrefs.GetInt("user_cash") + iPrize) );
						ObscuredPrefs.SetInt("log_cashAbsolute", (ObscuredPrefs.GetInt("log_cashAbsolute") + iPrize));
						ObscuredPrefs.SetInt("log_tourWeekPrizeAbsolute", (ObscuredPrefs.GetInt("log_tourWeekPrizeAbsolute") + iPrize));
						ObscuredPrefs.SetInt("log_tourWeekWon", (ObscuredPrefs.GetInt("log_tourWeekWon") + 1));

						BackendManager.Instance.GenerateLocalTransaction(iPrize);

						GameManager.Instance.Log("User placed "+playerWeekPosition+" and won "+iPrize+" cash in the weekly tournament, with a total time of "+GameManager.Instance.ConvertSecondsToTime(pScore)+".");
						
						break;
					}
				}
				
				if(playerWeekPosition == 0) {
				GameManager.Instance.Log("Player didn't rank in the weekly tournament.");
				}
			}

			// Written whether or not the player placed, so the same previous week is not paid
			// again.
			ObscuredPrefs.SetInt("tour_lastWeekCheckPrize", ObscuredPrefs.GetInt("tour_lastWeekID"));
		}
		else {
			GameManager.Instance.Log("Possible win of previous weekly tournament has already been checked.");
		}

		// Becomes true only when the daily result was already checked; in the same-week case the
		// popup is then skipped.
		bool skip = false;

		// Check to see if the player won the previous daily tournament
		if( ObscuredPrefs.GetInt("tour_lastDayCheckPrize") != ObscuredPrefs.GetInt("tour_lastDayID") ) {
			if( ObscuredPrefs.GetInt("tour_lastDayCheckPrize") == 0 ) {
				GameManager.Instance.Log("No previous daily wins to check now.");
			} else {

				noWins = false;
				
				GameManager.Instance.Log("Checking if player has won daily torunament...");
				float pScore = 0;
				ArrayList day_result = (ArrayList)previousTournamentResults["day_result"];
				// Same scan as the weekly one, over day_result and dailyPrizesList.
				for( int i = 0; i < 20; i++ ) {
					
					Hashtable item = new Hashtable();
					
					string pId = "-1";
					
					try {
						item = ( Hashtable )day_result[i];
						pId = ( string )item["id"];
					} catch {
						GameManager.Instance.Log("Previous daily leaderboard is empty.");
					}
					
					if(pId == playerEmail) {
						playerDayPosition = i+1;
						iPrizeDay = i < GameManager.Instance.dailyPrizesList.Count ? (int)(double)GameManager.Instance.dailyPrizesList[i] : 0;
						pScore = float.Parse( (string)item["day_score"], CultureInfo.InvariantCulture );
						
						ObscuredPrefs.SetInt("user_cash", (ObscuredPrefs.GetInt("user_cash") + iPrizeDay) );
						ObscuredPrefs.SetInt("log_cashAbsolute", (ObscuredPrefs.GetInt("log_cashAbsolute") + iPrizeDay));
						ObscuredPrefs.SetInt("log_tourDayPrizeAbsolute", (ObscuredPrefs.GetInt("log_tourDayPrizeAbsolute") + iPrizeDay));
						ObscuredPrefs.SetInt("log_tourDayWon", (ObscuredPrefs.GetInt("log_tourDayWon") + 1));

						BackendManager.Instance.GenerateLocalTransaction(iPrizeDay);

						GameManager.Instance.Log("User placed "+playerDayPosition+" and won "+iPrizeDay+" cash in the daily tournament, with a score of "+pScore.ToString("N3")+" kms.");
						
						break;
					}
				}
				
				if(playerDayPosition == 0) {
					GameManager.Instance.Log("Player didn't rank in the daily tournament.");
				}
			}

			ObscuredPrefs.SetInt("tour_lastDayCheckPrize", ObscuredPrefs.GetInt("tour_lastDayID"));
		}
		else {
			skip = true;
			GameManager.Instance.Log("Possible win of previous daily tournament has already been checked.");
		}

		string strWeek = string.Empty;

		// Each placing in the top 20, weekly or daily, calls UpdatePlayerPerformance(2) and adds
		// one to user_wonTournaments.
		if ( playerWeekPosition > 0 ) {
			strWeek = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_position_2p"), playerWeekPosition, iPrize);

			GameManager.Instance.UpdatePlayerPerformance(2);
			
			ObscuredPrefs.SetInt("user_wonTournaments", ObscuredPrefs.GetInt("user_wonTournaments") + 1);
		} else {
			// 20 is the number of places scanned above.
			strWeek = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_notranked_1p"), "20");
		}

		string strDay = string.Empty;

		if ( playerDayPosition > 0 ) {
			strDay = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_position_2p"), playerDayPosition, iPrizeDay);

			GameManager.Instance.UpdatePlayerPerformance(2);
			
			ObscuredPrefs.SetInt("user_wonTournaments", ObscuredPrefs.GetInt("user_wonTournaments") + 1);
		} else {
			strDay = string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_notranked_1p"), "20");

			// Recomputed against the current tournament. With less than 24 hours of the week left,
			// an extra note is added to the daily message.
			span = currentTournament.endDate - TimeManager.Instance.GetDateTime();

			if ( span.TotalHours < 24 ) {
				strDay += "\n\n" + LanguageManager.Instance.GetLocalizedString("pr_tour_lessaday");
			}
		}

		// For a new week the three pages appear only if a check actually ran, and closing them
		// refreshes the top bar values after 0.4 s.
		if(newTourStarted) {
			if(!noWins) {
				GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Format(LanguageManager.Instance.GetLocalizedString("pr_tour_newtour_1p"), currentTournament.title), string.Empty, null, string.Empty);
				GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tour_prevweek_1p") + "\n\n" + strWeek, string.Empty, null, string.Empty);
				GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tour_prevday_1p") + "\n\n" + strDay, string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
				
				GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Manager, delegate {
					this.Invoke("RefreshAllBars", 0.4f);
				});
			}
		} else {
			// For an ongoing week only the daily page is shown, and only when the daily check ran
			// just now.
			if(!skip) {
				GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tour_prevday_1p") + "\n\n" + strDay, string.Empty, null, LanguageManager.Instance.GetLocalizedString("ok"));
				
				GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Manager, delegate {
					GameManager.Instance.guiElements.topBar.Invoke("RefreshCash", 0.4f);
				});
			}
		}
	}
	
	/// <summary>
	/// A placed player gets 2 experience. If AddExperience returns true the level-up screen opens
	/// after 0.4 s; otherwise, as for an unplaced player, only the bars refresh.
	/// </summary>
	void AssignExperience (int playerWeekPosition) {

		if(playerWeekPosition > 0) {
			
			if(GameManager.Instance.AddExperience( 2f )) {
				Invoke("OpenLevelUpScreen", 0.4f);
			}
			else {
				Invoke("RefreshAllBars", 0.4f);
			}
		}
		else {
			Invoke("RefreshAllBars", 0.4f);
		}
	}
	
	/// <summary>
	/// Shows the level-up page, and the bars refresh 0.4 s after it closes.
	/// </summary>
	void OpenLevelUpScreen () {
		GameManager.Instance.guiElements.infoView.AddPageLevelUp();
		
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Girl, delegate {
			Invoke("RefreshAllBars", 0.4f);
		});
	}

	/// <summary>
	/// Reloads the cash, coin and energy displays on the top bar.
	/// </summary>
	void RefreshAllBars() {
		GameManager.Instance.guiElements.topBar.RefreshCash();
		GameManager.Instance.guiElements.topBar.RefreshCoins();
		GameManager.Instance.guiElements.topBar.RefreshEnergy();
	}

	// Fill the tournament values with data from server
	public void FillTournamentData(Hashtable data) {
		
		// The local daily score is scaled by metersMultiplier, the same as every server score
		// below, so all marker values share one unit. lastScore starts at -1 to mean no score seen
		// yet.
		float playerScore = (ObscuredPrefs.GetFloat("tour_dayScore") * GameManager.Instance.metersMultiplier);
		float lastScore = -1;
		float topScore = 0;

		ArrayList day_leaderboard = ( ArrayList )data[ "day_leaderboard" ];
		
		try {
			// A missing or non-numeric "day_position" counts as not ranked (0).
			playerDayPosition = (int)( double )data[ "day_position" ];
		} catch {
			playerDayPosition = 0;
		}

		// topScore is the highest and lastScore the lowest daily score on the board. Scores 12.5,
		// 8 and 3.2 give top 12.5 and last 3.2; an empty board leaves 0 and -1.
		foreach( Hashtable item in day_leaderboard ) {
			float score = float.Parse( (string)item["day_score"], CultureInfo.InvariantCulture ) * GameManager.Instance.metersMultiplier;

			if(score > topScore) {
				topScore = score;
			}
			if(score < lastScore || lastScore < 0) {
				lastScore = score;
			}
		}

		int iPrizeDay = 0;

		// Only places 1 to 20 earn a prize, and the index is clamped to the list's end. Place 15
		// with 10 prizes gives clamp(14, 0, 9) = 9, the last prize.
		if( playerDayPosition >= 1 && playerDayPosition <= 20 ) {
			int prizeId = Mathf.Clamp( playerDayPosition-1, 0, GameManager.Instance.dailyPrizesList.Count-1 );
			iPrizeDay = (int)( double )GameManager.Instance.dailyPrizesList[ prizeId ];
		}

		// Best and Last markers show the first and last daily prize, so dailyPrizesList must hold
		// at least one entry here.
		markerBestCash.text = ((int)( double )GameManager.Instance.dailyPrizesList[0]).ToString("N0");
		markerLastCash.text = ((int)( double )GameManager.Instance.dailyPrizesList[GameManager.Instance.dailyPrizesList.Count - 1]).ToString("N0");

		int iCounter = 1;

		ArrayList week_leaderboard = ( ArrayList )data[ "week_leaderboard" ];

		// Set the best time that everyone can beat
		if(week_leaderboard.Count > 0)  {
			// One empty ghost slot per track. The weekly leader's "custom" field is decompressed,
			// URL-unescaped and JSON-decoded; its stored tour_weekData supplies the ghosts.
			GameManager.Instance.guiElements.singleRaceView.tourGhosts = new ArrayList() { string.Empty, string.Empty, string.Empty };

			Hashtable bestPlayer = ( Hashtable )week_leaderboard[0];
			Hashtable customStatsBest = (Hashtable)JSON.JsonDecode( UnityEngine.WWW.UnEscapeURL( GameManager.Instance.DecompressString((string)bestPlayer["custom"]) ) );

			AvatarManager.Instance.GetAvatarByID( (string)bestPlayer["id_fb"], this );

			foreach( Transform item in trackEntryParent ) {
				// Track entries are visited in child order and read week_score_1, week_score_2 and
				// so on from the leader's entry.
				float score = float.Parse( (string)bestPlayer["week_score_" + iCounter], CultureInfo.InvariantCulture );
				
				float playerWeekTimeForTrack = GameManager.Instance.GetPlayerTimeForTournamentTrackId(item.GetComponent<GUITournamentTrack>()._trackID);
				
				// Set the time as best track time
				item.GetComponent<GUITournamentTrack>().bestTimeText.text = GameManager.Instance.ConvertSecondsToTime(score);
				
				// Decypher the ghosts
				Hashtable ghostList = (Hashtable)JSON.JsonDecode( (string)customStatsBest["tour_weekData"]);
				
				// Each stored track's 1-based "number" picks its slot. When no ghost data decodes,
				// the slots stay empty strings.
				if(ghostList != null) {
					foreach (Hashtable i in ghostList.Values) {
						int trackNr = (int)( double )i["number"]-1;
						
						GameManager.Instance.guiElements.singleRaceView.tourGhosts[trackNr] = (string)i["ghost"];
					}
				}
				
				iCounter++;
			}
			
		} else {
			// With no weekly results, every track shows a placeholder instead of a best time.
			foreach( Transform item in trackEntryParent ) {
				item.GetComponent<GUITournamentTrack>().bestTimeText.text = "-'--\"---";
			}
		}
		
		// Raising topScore to the player's score keeps the player's marker at or below 1. With top
		// 10, player 12 and last 3, top becomes 12, You sits at 1.0 and Last at 0.25.
		if(topScore < playerScore) {
			topScore = playerScore;
		}
		
		// Assign the current values
		animTime = 0;
		
		// Start values are the values drawn last, so a refresh every 30 s animates from the
		// current screen state rather than from zero.
		markerYou_startKm = markerYou_km;
		markerYou_startPos = markerYou_endPos;
		markerYou_startCash = markerYou_cash;
		
		markerLast_startKm = markerLast_km;
		markerLast_startPos = markerLast_endPos;
		
		markerBest_startKm = markerBest_km;	
		
		// Assign the correct values
		markerYou_endKm = playerScore;
		// If both topScore and playerScore are 0, this is 0/0 = NaN, which FixedUpdate replaces
		// with 0.
		markerYou_endPos = playerScore / topScore;
		markerYou_endCash = iPrizeDay;
		
		// Turns the -1 "no score" marker from an empty board into 0.
		lastScore = Mathf.Clamp( lastScore, 0, float.PositiveInfinity ); 
		
		markerLast_endKm = lastScore;
		markerLast_endPos = lastScore / topScore;
		
		markerBest_endKm = topScore;
	}
	
	public void ReceiveAvatar(Texture2D avatar) {
		firstPlayerAvatar = avatar;
	}
	
	/// <summary>
	/// Moves every marker value from its start to its end by SmoothStep on animTime, then places
	/// the markers and fades counters. Nothing runs while the animation handle is inactive.
	/// </summary>
	void FixedUpdate () {
		if(!animator.gameObject.activeInHierarchy) {
			return;
		}
		
		markerYou_km = Mathf.SmoothStep( markerYou_startKm, markerYou_endKm, animTime );
		markerYou_pos = Mathf.SmoothStep( markerYou_startPos, markerYou_endPos, animTime );
		markerYou_cash = Mathf.SmoothStep( markerYou_startCash, markerYou_endCash, animTime );
		
		markerLast_km = Mathf.SmoothStep( markerLast_startKm, markerLast_endKm, animTime );
		markerLast_pos = Mathf.SmoothStep( markerLast_startPos, markerLast_endPos, animTime );
		
		markerBest_km = Mathf.SmoothStep( markerBest_startKm, markerBest_endKm, animTime );

		// Catches NaN or infinity from a zero topScore so texts and positions fall back to 0.
		if( float.IsNaN(markerYou_km) || markerYou_km == float.PositiveInfinity ) {
			markerYou_km = 0f;
		}
		if( float.IsNaN(markerYou_pos) || markerYou_pos == float.PositiveInfinity ) {
			markerYou_pos = 0f;
		}
		if( float.IsNaN(markerLast_km) || markerLast_km == float.PositiveInfinity ) {
			markerLast_km = 0f;
		}
		if( float.IsNaN(markerLast_pos) || markerLast_pos == float.PositiveInfinity ) {
			markerLast_pos = 0f;
		}
		if( float.IsNaN(markerBest_km) || markerBest_km == float.PositiveInfinity ) {
			markerBest_km = 0f;
		}
		
		// Clamped at 1, so once the animation finishes every value stays at its end target.
		animTime += 0.008f;
		animTime = Mathf.Clamp01( animTime );
		
		kmBar.fillAmount = markerYou_pos;
		
		Vector3[] v = new Vector3[ 4 ];
		// World corner 0 is bottom-left and corner 2 is top-right, so fDistance is the bar's width
		// in world units.
		kmBar.gameObject.GetComponent<RectTransform>().GetWorldCorners( v );	
		
		Vector3 vecStart = v[0];
		Vector3 vecEnd = v[2];
		
		float fDistance = Mathf.Abs( vecEnd.x - vecStart.x );
		
		// A marker's x is the left edge plus width times fraction: left 100, width 400, fraction
		// 0.25 gives 200. Both markers use markerLast's y, so they stay on one line.
		markerYou.position = new Vector2(vecStart.x + (fDistance * Mathf.Clamp01(markerYou_pos)), markerLast.position.y);
		markerLast.position = new Vector2(vecStart.x +(fDistance * Mathf.Clamp01(markerLast_pos)), markerLast.position.y);

		// Set km texts based on unit
		if(miles) {
			markerYouKm.text = GameManager.Instance.KmToMile(markerYou_km).ToString("N1")+" "+LanguageManager.Instance.GetLocalizedString("pr_label_mi");
			markerLastKm.text = GameManager.Instance.KmToMile(markerLast_km).ToString("N1")+" "+LanguageManager.Instance.GetLocalizedString("pr_label_mi");
			markerBestKm.text = GameManager.Instance.KmToMile(markerBest_km).ToString("N1")+" "+LanguageManager.Instance.GetLocalizedString("pr_label_mi");
		} else {
			markerYouKm.text = markerYou_km.ToString("N1")+" "+LanguageManager.Instance.GetLocalizedString("pr_label_km");
			markerLastKm.text = markerLast_km.ToString("N1")+" "+LanguageManager.Instance.GetLocalizedString("pr_label_km");
			markerBestKm.text = markerBest_km.ToString("N1")+" "+LanguageManager.Instance.GetLocalizedString("pr_label_km");
		}
		
		// The You cash bubble appears only when the player is at or past the Last marker and has
		// covered some distance.
		if(markerYou_pos >= markerLast_pos && markerYou_km > 0) {
			markerYouCashObject.SetActive(true);
			markerYouCash.text = markerYou_cash.ToString("N0");
		} else {
			markerYouCashObject.SetActive(false);
		}
		
		// Counters closer than 80 units in x fade out by 0.07 per step, about 15 steps to vanish,
		// and fade back in once apart. The You counters are never faded.
		if(Mathf.Abs(cashCounterYouTransform.position.x - cashCounterLastTransform.position.x) < 80) {
			cashCounterLastCanvas.alpha -= 0.07f;
		}
		else {
			cashCounterLastCanvas.alpha += 0.07f;
		}
		
		// Best hides when it overlaps either of the other two counters.
		if(Mathf.Abs(cashCounterYouTransform.position.x - cashCounterBestTransform.position.x) < 80 || Mathf.Abs(cashCounterLastTransform.position.x - cashCounterBestTransform.position.x) < 80) {
			cashCounterBestCanvas.alpha -= 0.07f;
		}
		else {
			cashCounterBestCanvas.alpha += 0.07f;
		}

		cashCounterBestCanvas.alpha = Mathf.Clamp01 (cashCounterBestCanvas.alpha);
		cashCounterLastCanvas.alpha = Mathf.Clamp01 (cashCounterLastCanvas.alpha);
		
		if(Mathf.Abs(kmCounterYouTransform.position.x - kmCounterLastTransform.position.x) < 80) {
			kmCounterLastCanvas.alpha -= 0.07f;
		}
		else {
			kmCounterLastCanvas.alpha += 0.07f;
		}
		
		if(Mathf.Abs(kmCounterYouTransform.position.x - kmCounterBestTransform.position.x) < 80 || Mathf.Abs(kmCounterLastTransform.position.x - kmCounterBestTransform.position.x) < 80) {
			kmCounterBestCanvas.alpha -= 0.07f;
		}
		else {
			kmCounterBestCanvas.alpha += 0.07f;
		}

		kmCounterBestCanvas.alpha = Mathf.Clamp01 (kmCounterBestCanvas.alpha);
		kmCounterLastCanvas.alpha = Mathf.Clamp01 (kmCounterLastCanvas.alpha);
	}

	/// <summary>
	/// Runs every second and hands over to the ladder when fewer than 30 minutes remain.
	/// </summary>
	void CheckWeeklyTimer () {
		span = currentTournament.endDate - TimeManager.Instance.GetDateTime();
		// Shown time is 1800 s short of the real end, so the countdown hits zero just as the
		// ladder takes over. Two hours left displays as 1h30m.
		weeklyRemainingTime.text = GameManager.Instance.ConvertSecondsToRemainingTime( (int)span.TotalSeconds - 1800 );

		// FadeOut also cancels this repeating call, so the handover happens once.
		if ( span.TotalMinutes < 30 ) {
			
			GameManager.Instance.guiElements.tournamentLadderView.FillLeaderboardData( currentTournamentResults );
			GameManager.Instance.guiElements.tournamentLadderView.FadeIn();

			FadeOut();
		}
	}

	/// <summary>
	/// Updates the daily countdown and switches the bar and marker sprites between active and
	/// inactive looks.
	/// </summary>
	void CheckDailyTimer () {
		System.DateTime now = TimeManager.Instance.GetDateTime();
		// The daily round closes at 23:29:59 on the current date from TimeManager. At 22:00 this
		// gives 5399 s.
		System.TimeSpan remaining = new System.DateTime(now.Year, now.Month, now.Day, 23, 29, 59) - TimeManager.Instance.GetDateTime();


		// After the cutoff until midnight, the bar shows inactive sprites and the noTime image.
		if(remaining.TotalSeconds > 0) {
			remainingTime.text = GameManager.Instance.ConvertSecondsToRemainingTime((int)remaining.TotalSeconds);
			noTime.enabled = false;
			kmBar.sprite = kmBarActive;
			kmBarBG.sprite = kmBGActive;
			markerYouImage.sprite = markerYouActive;
			markerLastImage.sprite = markerLastActive;
			markerBestImage.sprite = markerBestActive;
		} else {
			remainingTime.text = string.Empty;
			noTime.enabled = true;
			kmBar.sprite = kmBarInactive;
			kmBarBG.sprite = kmBGInactive;
			markerYouImage.sprite = markerYouInactive;
			markerLastImage.sprite = markerLastInactive;
			markerBestImage.sprite = markerBestInactive;
		}
	}
		
	/// <summary>
	/// Plays the click sound, then runs the fade-out, level load and race opening as a coroutine.
	/// </summary>
	public void SelectTrack(string id, int index) {
		AkSoundEngine.PostEvent( "click_play", GameManager.Instance.gameObject);
		StartCoroutine(DoSelectBeginRace(id, index));
	}
	
	IEnumerator DoSelectBeginRace(string id, int index) {
		
		GameManager.Instance.guiElements.effectsBGSolid.FadeOut();
		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.tournamentView.FadeOut();
		this.FadeOut();

		GameManager.Instance.currentGameMode = GameManager.GameMode.Tournament;
		
		AkSoundEngine.PostEvent( "menu_end", GameManager.Instance.gameObject );
		AkSoundEngine.PostEvent( "environment_on", GameManager.Instance.gameObject );
		
		// No break here, so the last matching track wins. If none matches, selectedTrack keeps its
		// earlier value.
		foreach(ITEMTrack track in GameManager.Instance.availableTracks) {
			if(track.trackID == id) {
				GameManager.Instance.selectedTrack = track;
			}
		}
		
		// Waits for the level to load before closing the loading screen and opening the race view
		// in Begin mode with the chosen track index.
		yield return StartCoroutine( GameManager.Instance.DoLoadLevel( GameManager.Instance.selectedTrack.trackID, false, true, true ) );
		
		GameManager.Instance.CloseLoadingScreen( true );
		
		GUIScreenRace singleRace = GameManager.Instance.guiElements.singleRaceView;
		singleRace.tourIndex = index;
		
		singleRace.viewMode = GUIScreenRace.ViewMode.Begin;
		singleRace.FadeIn();
	}

	/// <summary>
	/// Opens the tournament screen. If InitActiveTournament reports the week is about to end, only
	/// the ladder is shown.
	/// </summary>
	public void FadeIn() {
		GameManager.Instance.guiElements.topBar.AddTutorialPage( this.gameObject );

		GameManager.Instance.DisableShadows();

		if( ObscuredPrefs.GetInt("settings_miles") == 1 ) {
			miles = true;
		} else {
			miles = false;
		}

		// The ladder gets its data before InitActiveTournament, which may show the ladder straight
		// away.
		GameManager.Instance.guiElements.tournamentLadderView.FillLeaderboardData( currentTournamentResults );

		AkSoundEngine.PostEvent( "environment_off", GameManager.Instance.gameObject );

		GameManager.Instance.guiElements.lastOpenedPage = this.gameObject;
		GameManager.Instance.guiElements.effectsBGSolid.FadeIn();
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut();
		GameManager.Instance.guiElements.scrollerMainMenu.FadeOut();
		
		// Non-negative means fewer than 30 minutes remain, so the ladder takes over.
		int reconnect = InitActiveTournament();
		
		if(reconnect >= 0) {
			GameManager.Instance.guiElements.tournamentLadderView.FadeIn();
		} else {
			GameManager.Instance.guiElements.topBar.FadeIn();
			GameManager.Instance.guiElements.bottomBar.FadeIn();
			GameManager.Instance.guiElements.bottomBar.EnableLadderButton();
				
			GameManager.Instance.guiElements.topBar.EnableBackButton();
			// Clearing first means repeated FadeIn calls do not attach GoBack more than once.
			GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
			GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener( ()=>{ GoBack(); } );

			animator.gameObject.SetActive(true);
			animator.DoFadeIn();

			// Both timers fire at once and then repeat; FadeOut cancels them.
			InvokeRepeating("CheckDailyTimer", 0f, 1.0f);
			
			InvokeRepeating("UpdateTournamentData", 0f, 30f);
				
			// The tutorial flag is set right away, so the tutorial is offered only once. Input
			// stays blocked for the 1 s until OpenTutorial releases it.
			if(ObscuredPrefs.GetInt("tutorial_tournament") == 0) {
				GameManager.Instance.guiElements.inputBlocker.SetActive( true );
				Invoke("OpenTutorial", 1.0f);
				ObscuredPrefs.SetInt("tutorial_tournament", 1);
			}
		}
	}

	/// <summary>
	/// Releases the input blocker and queues the four tutorial pages, ending with the OK button.
	/// </summary>
	public void OpenTutorial() {
		GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_1"), LanguageManager.Instance.GetLocalizedString("pr_tut_tour_2"), tutorialIntro, string.Empty);
		// The daily page names the unit chosen in settings, in lower case.
		if(ObscuredPrefs.GetInt("settings_miles") == 0) {
			GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Format(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_3_1p"), LanguageManager.Instance.GetLocalizedString("pr_settings_kilometers").ToLower()), string.Empty, tutorialDaily, string.Empty);
		} else {
			GameManager.Instance.guiElements.infoView.AddPageTextImage(string.Format(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_3_1p"), LanguageManager.Instance.GetLocalizedString("pr_settings_miles").ToLower()), string.Empty, tutorialDaily, string.Empty);
		}
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_4"), string.Empty, tutorialWeekly, string.Empty);
		GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_tour_5"), string.Empty, tutorialBubbles, LanguageManager.Instance.GetLocalizedString("ok"));
		
		GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Manager, null);
	}
	
	/// <summary>
	/// CancelInvoke does nothing for names not scheduled, so this also works on the ladder path,
	/// where only some timers were started.
	/// </summary>
	public void FadeOut() {
		CancelInvoke("UpdateTournamentData");
		CancelInvoke("CheckWeeklyTimer");
		CancelInvoke("CheckDailyTimer");

		GameManager.Instance.guiElements.topBar.CleanTutorialPage();

		animator.DoFadeOut();
	}

	/// <summary>
	/// Returns to the main menu scroller. It re-enables the shadows that FadeIn disabled.
	/// </summary>
	public void GoBack() {
		AkSoundEngine.PostEvent( "click_play", GameManager.Instance.gameObject);

		AkSoundEngine.PostEvent( "environment_on", GameManager.Instance.gameObject);
		
		GameManager.Instance.guiElements.scrollerMainMenu.FadeIn ( 2 );
		GameManager.Instance.guiElements.bottomBar.EnableLinkButton();

		// Undoes DisableShadows from FadeIn.
		GameManager.Instance.EnableShadows();
		
		FadeOut();
	}

	/// <summary>
	/// Escape acts as the back button, but only once the screen has finished animating in.
	/// </summary>
	void Update () {
		
		if(animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget) {

			// Ignored while the input blocker is active, such as the second before the tutorial
			// opens.
			if(Input.GetKeyDown(KeyCode.Escape) && !GameManager.Instance.guiElements.inputBlocker.activeSelf) {
				GoBack();
			}
		}
	}
}
