/*
 * Runs the screen shown before and after a race. It fills the track bubble, ribbon buttons, repair
 * panel, ghost selector and online leaderboard from GameManager state and ObscuredPrefs. FadeIn is
 * the entry point, and viewMode decides whether it builds the begin view or starts
 * EndRaceSequence. That sequence hands off through IncrementExperience, LevelUp and
 * GetSingleRacePrizeSequence, each started by name. Leaderboard rows are built only once both
 * FillLeaderboardGlobal and FillLeaderboardAround have stored their lists, and the ghost
 * availability flags set along the way decide what InitGhost loads. Starting, retrying and
 * next/previous all end in RaceManager.BeginRace or a reloaded level followed by a fresh setup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;

public class GUIScreenRace : MonoBehaviour
{
	[Header("Reward times")]
	public GameObject entryFirst;
	public GameObject entrySecond;
	public GameObject entryThird;
	public GameObject entryPlayer;
	public Text entryPlayerTime;

	[Header("Local score and user data")]
	public Text playerName;
	public Text playerLevel;
	public Text playerTime;
	public RawImage playerFlag;
	public RawImage playerAvatar;
	public Transform leaderboardParent;
	public ScrollRect scrollLocal;
	public GameObject leaderboardEntry;
	public GameObject firstData;

	[Header("Leaderboard and top player")]
	public Text firstName;
	public Text firstLevel;
	public Text firstTime;
	public Text noConnection;
	public Text emptyLeaderboard;
	public RawImage firstFlag;
	public RawImage firstAvatar;
	public Image spinnerList;
	public ScrollRect scrollOnline;

	[Header("Ribbon elements")]
	public Text ribbonText;
	public GameObject ribbonContentText;
	public GameObject ribbonContentButtons;
	public GameObject bigButton;
	public GameObject nextButton;
	public GameObject nextButtonBG;
	public GameObject menuButton;
	public GameObject prevButton;
	public GameObject buttonRetry;
	public GameObject buttonGo;

	[Header("Repair elements")]
	public Text repairStatus;
	public Text repairCost;
	public RectTransform repairFill;
	public GameObject repairAllButton;

	[Header("Bubble objects")]
	public Image leafCrown;
	public Image foregreound;
	public Image background;
	public Image shadow;
	public Image border;
	public Text title;
	public GUIItemPageManager pageManager;

	[Header("Bubble border sprites")]
	public Sprite bubbleBorderSingle;
	public Sprite bubbleBorderChallenge;
	public Sprite bubbleBorderTournament;

	[Header("Experience bar")]
	public Image currentExpBar;
	public Text starLevel;
	public ParticleSystem expGain;
	public RectTransform expGainTransform;

	[Header("Ghost setup")]
	public GameObject ghostButton;
	public Image ghostButtonImage;
	public Image ghostButtonBorder;

	[Header("Ghost sprites")]
	public Sprite ghostSpriteLocal;
	public Sprite ghostSpriteBest;
	public Sprite ghostSpriteNext;
	public Sprite ghostSpriteOff;
	/// <summary>
	/// Ghost source availability flags. UpdateGhostButton recomputes them and InitGhost reads them.
	/// They start true, so an InitGhost that runs before any UpdateGhostButton tries the stored
	/// sources.
	/// </summary>
	private ObscuredBool showLocal = true;
	private ObscuredBool showNext = true;
	private ObscuredBool showBest = true;

	[Header("Parts animators")]
	public GUIAnimator localTimesAnimator;
	public GUIAnimator leaderboardAnimator;
	public GUIAnimator repairAnimator;
	public GUIAnimator ghostAnimator;
	public GUIAnimator garageAnimator;
	public GUIAnimator ribbonAnimator;
	public GUIAnimator levelUpAnimator;
	public GUIAnimator trackNameAnimator;
	public GUIAnimator expBarAnimator;
	public GUIAnimator leafCrownAnimator;
	public GUIAnimator bubbleDecoAnimator;

	[Header("Texts")]
	public Text textFirstPlace;
	public Text textSecondPlace;
	public Text textThirdPlace;
	public Text textRepairAll;
	public Text textLeaderboardEmpty;
	public Text textNoConnection;
	public Text textLevelUp;
	public Text textGo;

	private GhostBehavior ghost;
	/// <summary>
	/// Replay string for the top leaderboard entry, read from its score_custom JSON. It is null
	/// when that field is missing or not a string.
	/// </summary>
	private string ghostBest;
	/// <summary>
	/// Replay string of the entry one place above the player. It is copied from ghostBest when that
	/// entry is the top one.
	/// </summary>
	private string ghostNext;

	/// <summary>
	/// The ghost mode that InitGhost uses. SwitchGhost cycles it, LoadGhostSelection restores it
	/// from prefs, and FadeIn resets it first.
	/// </summary>
	[HideInInspector] public GhostBehavior.GhostMode ghostMode;
	/// <summary>
	/// Experience already inside the current level before the race. IncrementExperience sets it to
	/// 0 once the bar crosses into a new level during the animation.
	/// </summary>
	[HideInInspector] public int startingExp;
	[HideInInspector] public int expGained;
	[HideInInspector] public bool didLevelUp;
	[HideInInspector]
	public enum ViewMode
	{
		Begin,
		Finish
	};
	[HideInInspector] public ViewMode viewMode;
	[HideInInspector] public bool showLevelUpScreen;
	/// <summary>
	/// Child object named AnimationHandle, looked up in Awake. FadeIn activates it before starting
	/// the fade.
	/// </summary>
	private GameObject animationHandle;
	[HideInInspector] public GUIAnimator animator;
	[HideInInspector] public int coinsWon;
	[HideInInspector] public int currentStars;
	[HideInInspector] public int previousStars;
	[HideInInspector] public bool newRecord;
	[HideInInspector] public Texture2D nextAvatar;
	private bool hasNextRival;
	/// <summary>
	/// True only after FillLeaderboardData has found at least one entry. GetLeaderboard clears it,
	/// and the world-best and next ghosts depend on it.
	/// </summary>
	private bool leaderboardReady;
	private bool playerInLeaderboard;
	/// <summary>
	/// Stops EndRaceSequence from replaying when FadeIn runs again in Finish mode.
	/// GetSingleRacePrizeSequence sets it, and starting a race clears it.
	/// </summary>
	private bool finalSequenceShown;
	/// <summary>
	/// Tournament lists indexed by tourIndex. SetupRibbonButtons only offers next and previous for
	/// indexes 0 to 2, so three entries are read.
	/// </summary>
	[HideInInspector] public ArrayList tourTracks = new ArrayList();
	[HideInInspector] public ArrayList tourGhosts = new ArrayList();
	[HideInInspector] public ArrayList tourTimes = new ArrayList();
	[HideInInspector] public int tourIndex;
	[HideInInspector] public Color fgColorTour;
	[HideInInspector] public Color bgColorTour;
	/// <summary>
	/// The repair panel and its button appear when the garage status is at or below this fraction.
	/// For example, 0.85 shows them and 0.9 does not.
	/// </summary>
	private float repairThreshold = 0.85f;
	/// <summary>
	/// Snapshot taken by RefreshCarStatus. FixedUpdate animates the displayed cost and percent from
	/// these values toward 0 and 1.
	/// </summary>
	private float originalRepairCost;
	private float originalRepairPercent;
	private float dynamicRepairCost;
	private float dynamicRepairPercent;
	/// <summary>
	/// Repair animation progress from 0 to 1. RepairAllAnimation advances it, and setting it to 0
	/// shows the snapshot unchanged.
	/// </summary>
	private float repairAnimValue;
	/// <summary>
	/// Normalized scroll target for the online list, computed in FillLeaderboardData.
	/// </summary>
	private float playerPercentPosition;
	/// <summary>
	/// True while the no-fuel page is showing. The next Go press then opens an ad or the fuel
	/// purchase view instead of starting a race.
	/// </summary>
	private bool showNoFuel;

	/// <summary>
	/// Both lists stay null until their callback stores a copy, and GetLeaderboard resets them to
	/// null, so FillLeaderboardData waits for two fresh responses.
	/// </summary>
	private ArrayList globalTrackLeaderboard;
	private ArrayList aroundPlayerLeaderboard;
	
	/// <summary>
	/// Resolves the animation handle and its GUIAnimator. FadeIn, FadeOut, Update and FixedUpdate
	/// all go through animator.
	/// </summary>
	void Awake()
	{
		animationHandle = transform.FindChild("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator>();
	}

	void Start()
	{
		Localize();
	}

	/// <summary>
	/// Fills the static labels once at Start. Labels that change at runtime, such as ribbonText,
	/// are overwritten later by the sequences.
	/// </summary>
	void Localize()
	{
		textFirstPlace.text = LanguageManager.Instance.GetLocalizedString("pr_race_first");
		textSecondPlace.text = LanguageManager.Instance.GetLocalizedString("pr_race_second");
		textThirdPlace.text = LanguageManager.Instance.GetLocalizedString("pr_race_third");
		textRepairAll.text = LanguageManager.Instance.GetLocalizedString("pr_race_repairall").ToUpper();
		textLeaderboardEmpty.text = LanguageManager.Instance.GetLocalizedString("pr_race_emptyladder");
		textNoConnection.text = LanguageManager.Instance.GetLocalizedString("pr_label_noconnection");
		textLevelUp.text = LanguageManager.Instance.GetLocalizedString("pr_race_levelup");
		ribbonText.text = LanguageManager.Instance.GetLocalizedString("go").ToUpper();	
		textGo.text = LanguageManager.Instance.GetLocalizedString("go").ToUpper();	
	}

	/// <summary>
	/// Swaps the page back to the track page after the no-fuel page. It is called through Invoke by
	/// name. In Begin mode it shows previousStars with no earlier value to animate from. In Finish
	/// mode it passes both star counts so the page shows the change.
	/// </summary>
	private void RevertToTrackNumber()
	{
		PAGETrackMain temp = pageManager.LoadNewPage("Page_SingleMain", GUIItemPageManager.TransitionDirection.Down).GetComponent<PAGETrackMain>();
		temp.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
		if (viewMode == ViewMode.Begin)
		{
			temp.trackStars = previousStars;
			temp.trackStarsPrevious = 0;
		}
		else
		{
			temp.trackStars = currentStars;
			temp.trackStarsPrevious = previousStars;
		}
		showNoFuel = false;
		temp.Init();
	}

	/// <summary>
	/// Clears the back button listeners before the menu load starts, so the back button cannot
	/// start DoSelectMenu a second time while it runs.
	/// </summary>
	public void SelectMenu()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		StartCoroutine("DoSelectMenu");
	}

	/// <summary>
	/// Saves the game mode before the level load. The branch after the load uses it to pick which
	/// menu view to reopen.
	/// </summary>
	private IEnumerator DoSelectMenu()
	{
		GameManager.GameMode lastGameMode = GameManager.Instance.currentGameMode;
		expBarAnimator.DoFadeOut();
		FadeOut();
		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.inGameView.FadeOut();
		GameManager.Instance.lastPalette = -1;
		// Loads a random racetrack, waits until DoLoadLevel finishes, then closes the loading
		// screen.
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.GetRandomRacetrack(), true, true, false));
		GameManager.Instance.CloseLoadingScreen(false);
		AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
		GameManager.Instance.guiElements.effectsVignette.FadeIn();
		if (lastGameMode == GameManager.GameMode.SingleRace)
		{
			GameManager.Instance.guiElements.bottomBar.FadeIn();
			// The scroller gets the last track number minus one. For example, track 3 opens the
			// scroller at position 2.
			GameManager.Instance.guiElements.scrollerSelectTrack.FadeIn(GameManager.Instance.lastTrackNumberPlayed - 1);
		}
		else if (lastGameMode == GameManager.GameMode.Challenge)
		{
			GameManager.Instance.guiElements.challengeView.FadeOut();
			GameManager.Instance.guiElements.challengeDetailView.viewMode = GUIScreenChallengeDetail.ViewMode.Standard;
			GameManager.Instance.guiElements.challengeDetailView.FadeIn();
			GameManager.Instance.guiElements.effectsBGSolid.FadeIn();
		}
		else if (lastGameMode == GameManager.GameMode.Tournament)
		{
			GameManager.Instance.guiElements.tournamentView.FadeIn();
			GameManager.Instance.guiElements.topBar.FadeIn();
			GameManager.Instance.guiElements.effectsBGSolid.FadeIn();
		}
	}

	/// <summary>
	/// Handles three cases. If the no-fuel page is already up, a second press opens an ad or the
	/// fuel view. If there is no fuel, it shows that page for 2.5 seconds. Otherwise it starts or
	/// retries the race.
	/// </summary>
	public void SelectBeginRace()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

		if (showNoFuel)
		{
			// Cancels the pending 2.5 second revert and schedules a 0.3 second one, so the track
			// page returns shortly after the ad or fuel view opens.
			CancelInvoke("RevertToTrackNumber");
			Invoke("RevertToTrackNumber", 0.3f);
			if (UnityAdsManager.Instance.CheckAdReady())
			{
				UnityAdsManager.Instance.ShowAd(UnityAdsManager.Prize.Fuel);
			}
			else
			{
				GameManager.Instance.guiElements.topBar.SelectFuel();	
			}
			return;
		}
		if (!FuelManager.Instance.FuelAvailable())
		{
			showNoFuel = true;
			// The video group is shown only when an ad is ready. Otherwise the standard group is
			// shown, which matches the branch taken on the next press.
			GameObject tempPage = pageManager.LoadNewPage("Page_SingleFuelAd", GUIItemPageManager.TransitionDirection.Up);
			if (UnityAdsManager.Instance.CheckAdReady())
			{
				tempPage.GetComponent<PAGESingleFuelAd>().videoGroup.SetActive(true);
				tempPage.GetComponent<PAGESingleFuelAd>().standardGroup.SetActive(false);
			}
			else
			{
				tempPage.GetComponent<PAGESingleFuelAd>().videoGroup.SetActive(false);
				tempPage.GetComponent<PAGESingleFuelAd>().standardGroup.SetActive(true);
			}

			Invoke("RevertToTrackNumber", 2.5f);
			return;
		}
	
		finalSequenceShown = false;
		// In Finish mode the big button acts as Retry, which reloads the track before beginning.
		if (viewMode == ViewMode.Begin)
		{
			FadeOut();
			GameManager.Instance.guiElements.topBar.FadeOut();
			StartCoroutine("DoSelectBeginRace");
		}
		else
		{
			StartCoroutine("DoSelectRetry");
		}
	}

	/// <summary>
	/// Only single race and tournament set up a ghost here. Challenge goes straight to BeginRace
	/// after the half-second wait.
	/// </summary>
	private IEnumerator DoSelectBeginRace()
	{
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace || GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			InitGhost();
		}
		yield return new WaitForSeconds(0.5f);
		GameObject.Find("StartGrid").GetComponent<RaceManager>().BeginRace();
	}

	/// <summary>
	/// Makes the screen non-interactive, fades everything, and resets GameManager's
	/// previousOpponents and previousProbability. It then reloads the selected track and begins
	/// again. Unlike DoSelectBeginRace, it calls InitGhost in every game mode.
	/// </summary>
	private IEnumerator DoSelectRetry()
	{
		animator.GetComponent<CanvasGroup>().interactable = false;
		expBarAnimator.DoFadeOut();
		GameManager.Instance.guiElements.inGameView.FadeOut();
		GameManager.Instance.guiElements.topBar.FadeOut();
		FadeOut();
		AkSoundEngine.PostEvent("restart", GameManager.Instance.gameObject);		
		GameManager.Instance.previousOpponents.Clear();
		GameManager.Instance.previousProbability = -1f;
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.selectedTrack.trackID, false, true, true));
		GameManager.Instance.CloseLoadingScreen(true);
		InitGhost();
		yield return new WaitForSeconds(0.5f);
		GameObject.Find("StartGrid").GetComponent<RaceManager>().BeginRace();
	}

	public void SelectNext()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		StartCoroutine(DoSelectOther(true));
	}

	public void SelectPrevious()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		StartCoroutine(DoSelectOther(false));
	}

	/// <summary>
	/// Moves to the neighbouring track and rebuilds the begin view without leaving the screen.
	/// Single race looks up the track with trackNumber one higher or lower in the same scenery.
	/// Tournament moves tourIndex and takes tourTracks at that index. Interaction stays disabled
	/// until the new view is in place.
	/// </summary>
	private IEnumerator DoSelectOther(bool forward)
	{
		// If the no-fuel page is showing, this cancels its timed revert and restores the track
		// page at once, so the page change below starts from the track page.
		if (showNoFuel)
		{
			CancelInvoke("RevertToTrackNumber");
			RevertToTrackNumber();
		}
		animator.GetComponent<CanvasGroup>().interactable = false;
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
		{
			leaderboardAnimator.DoFadeOut();
			localTimesAnimator.DoFadeOut();
		}
		trackNameAnimator.DoFadeOut();
		repairAnimator.DoFadeOut();
		garageAnimator.DoFadeOut();
		ghostAnimator.DoFadeOut();
		expBarAnimator.DoFadeOut();
		ribbonContentButtons.SetActive(false);
		ribbonContentText.SetActive(true);
		if (forward)
		{
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("pr_race_next");
			// tourIndex changes before the lookup below. For example, index 1 going forward reads
			// tourTracks[2].
			tourIndex++;
		}
		else
		{
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("pr_race_previous");
			tourIndex--;	
		}
		GameManager.Instance.guiElements.topBar.FadeOut();
		AkSoundEngine.PostEvent("restart", GameManager.Instance.gameObject);		
		GameManager.Instance.previousOpponents.Clear();
		GameManager.Instance.previousProbability = -1f;

		ITEMTrack otherTrack = null;
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
		{
			// Offset added to the current trackNumber. For example, track 4 going back looks for
			// track 3 with the same sceneryID.
			int multiplier = 1;
			if (!forward)
			{
				multiplier = -1;
			}
			foreach (ITEMTrack item in GameManager.Instance.availableTracks)
			{
				if (item.trackNumber == GameManager.Instance.selectedTrack.trackNumber + multiplier && item.sceneryID == GameManager.Instance.selectedTrack.sceneryID)
				{
					otherTrack = item;
					break;
				}
			}
		}
		else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			foreach (ITEMTrack track in GameManager.Instance.availableTracks)
			{
				if (track.trackID == (string)tourTracks[tourIndex])
				{
					otherTrack = track;
					break;
				}
			}
		}
		// selectedTrack is replaced before the load, because DoLoadLevel and every setup call
		// after it read GameManager.Instance.selectedTrack.
		GameManager.Instance.lastPalette = -1;
		GameManager.Instance.selectedTrack = otherTrack;
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.selectedTrack.trackID, false, true, forward));
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
		{
			viewMode = ViewMode.Begin;
			// Passing 0 keeps the player row hidden, because SetupPlayerPlacement only shows it
			// for a positive time in Finish mode.
			SetupPlayerPlacement(0);
			GetLeaderboard();
			SetupUserData();
			SetupBubble();
			SetupRibbonButtons();
			RefreshCarStatus();
			GameManager.Instance.CloseLoadingScreen(forward);
			leaderboardAnimator.DoFadeIn();
			localTimesAnimator.DoFadeIn();
			trackNameAnimator.DoFadeIn();
			garageAnimator.DoFadeIn();
			ghostAnimator.DoFadeIn();
			// The repair panel fades in only below the threshold. repairAnimValue is reset so
			// FixedUpdate shows the new snapshot from RefreshCarStatus unanimated.
			if (GameManager.Instance.guiElements.garageView.totalStatusPercent <= repairThreshold)
			{
				repairAnimValue = 0;
				repairAnimator.DoFadeIn();
				repairAllButton.SetActive(true);
			}
			ribbonContentButtons.SetActive(true);
			ribbonContentText.SetActive(false);
			GameManager.Instance.guiElements.topBar.FadeIn();
			// Rebinds the back button to SelectMenu, replacing any earlier listener so only one is
			// attached.
			GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
			GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => SelectMenu());
			GameManager.Instance.lastTrackNumberPlayed = GameManager.Instance.selectedTrack.trackNumber;
			buttonGo.SetActive(true);
			buttonRetry.SetActive(false);
			PAGETrackMain tempTrackPage = null;
			if (forward)
			{
				// The page slides left when going forward and right when going back, matching the
				// direction passed to CloseLoadingScreen.
				tempTrackPage = pageManager.LoadNewPage("Page_SingleMain", GUIItemPageManager.TransitionDirection.Left).GetComponent<PAGETrackMain>();
			}
			else
			{
				tempTrackPage = pageManager.LoadNewPage("Page_SingleMain", GUIItemPageManager.TransitionDirection.Right).GetComponent<PAGETrackMain>();
			}
			tempTrackPage.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
			// Stars come from the saved pref for the new track. trackStarsPrevious is 0, so there
			// is no star-change animation.
			tempTrackPage.trackStars = ObscuredPrefs.GetInt("trk_" + GameManager.Instance.selectedTrack.trackID + "_stars");
			tempTrackPage.trackStarsPrevious = 0;
			tempTrackPage.Init();
			StartCoroutine("SetupScrollers");
			yield return new WaitForSeconds(0.5f);		
		}
		else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			viewMode = ViewMode.Begin;
			SetupBubble();
			SetupRibbonButtons();
			RefreshCarStatus();
			GameManager.Instance.CloseLoadingScreen(forward);
			trackNameAnimator.DoFadeIn();
			garageAnimator.DoFadeIn();
			ghostAnimator.DoFadeIn();
			if (GameManager.Instance.guiElements.garageView.totalStatusPercent <= repairThreshold)
			{
				repairAnimValue = 0;
				repairAnimator.DoFadeIn();
				repairAllButton.SetActive(true);
			}
			ribbonContentButtons.SetActive(true);
			ribbonContentText.SetActive(false);
			GameManager.Instance.guiElements.topBar.FadeIn();
			GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
			GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => SelectMenu());
			GameManager.Instance.lastTrackNumberPlayed = GameManager.Instance.selectedTrack.trackNumber;
			buttonGo.SetActive(true);
			buttonRetry.SetActive(false);
			PAGEChallengeMain tempChallengePage = null;
			if (forward)
			{
				tempChallengePage = pageManager.LoadNewPage("Page_ChallengeTournament", GUIItemPageManager.TransitionDirection.Left).GetComponent<PAGEChallengeMain>();
			}
			else
			{
				tempChallengePage = pageManager.LoadNewPage("Page_ChallengeTournament", GUIItemPageManager.TransitionDirection.Right).GetComponent<PAGEChallengeMain>();
			}
			tempChallengePage.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
			StartCoroutine("SetupScrollers");
			yield return new WaitForSeconds(0.5f);
		}
		// Interaction returns only after the half-second wait. A pending score upload for the new
		// track is sent if its update flag is set.
		animator.GetComponent<CanvasGroup>().interactable = true;
		TrySendBestScore();
	}

	/// <summary>
	/// Copies name, level and avatar from the bottom bar and the flag from BackendManager, then
	/// shows the saved best time. A saved time below the track's minimumValidTime is rejected: the
	/// time and ghost prefs are cleared, log_cheater is set, and the text falls back to the
	/// no-record label.
	/// </summary>
	public void SetupUserData()
	{
		playerName.text = GameManager.Instance.guiElements.bottomBar.playerName.text;
		playerLevel.text = GameManager.Instance.guiElements.bottomBar.playerLevel.text;
		playerAvatar.texture = GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;
		playerFlag.texture = BackendManager.Instance.GetPlayerFlag();

		float tempTime = ObscuredPrefs.GetFloat("trk_" + GameManager.Instance.selectedTrack.trackID + "_time");
		if (tempTime < GameManager.Instance.selectedTrack.minimumValidTime)
		{
			tempTime = 0;
			ObscuredPrefs.SetFloat("trk_" + GameManager.Instance.selectedTrack.trackID + "_time", 0);
			ObscuredPrefs.SetString("ghost_" + GameManager.Instance.selectedTrack.trackID, string.Empty);
			ObscuredPrefs.SetInt("log_cheater", 1);
			GameManager.Instance.Log("Detected invalid time on track '" + GameManager.Instance.selectedTrack.trackID + "'. Saved time and ghost have been deleted.");
		}
		// A time of 0 means no record. That covers both a never-set pref and a time just cleared
		// above.
		if (tempTime > 0)
		{
			playerTime.text = GameManager.Instance.ConvertSecondsToTime(tempTime);
		}
		else
		{
			playerTime.text = LanguageManager.Instance.GetLocalizedString("pr_race_norecord");
		}
	}

	/// <summary>
	/// Shows the three reward rows and, in Finish mode with a positive time, inserts the player's
	/// row by currentStars. The row takes the slot of the star rank it matches and hides that
	/// rank's entry. For example, 2 stars gives sibling index 1 and hides entrySecond. Any other
	/// star count, such as 0, puts it at index 3 below the three rows.
	/// </summary>
	public void SetupPlayerPlacement(float time)
	{
		entryFirst.SetActive(true);
		entrySecond.SetActive(true);
		entryThird.SetActive(true);
		entryPlayer.SetActive(false);
		if (viewMode == ViewMode.Finish && time > 0)
		{
			entryPlayer.SetActive(true);
			entryPlayerTime.text = GameManager.Instance.ConvertSecondsToTime(time);
			switch (currentStars)
			{
				default:
					entryPlayer.GetComponent<RectTransform>().SetSiblingIndex(3);
				break;
				case 1:
					entryPlayer.GetComponent<RectTransform>().SetSiblingIndex(2);
					entryThird.SetActive(false);
					break;
				case 2:
					entryPlayer.GetComponent<RectTransform>().SetSiblingIndex(1);
					entrySecond.SetActive(false);
					break;
				case 3:
					entryPlayer.GetComponent<RectTransform>().SetSiblingIndex(0);
					entryFirst.SetActive(false);
					break;
			}
		}
	}

	/// <summary>
	/// Copies colours, sprites and name from the selected track. It then picks the border by game
	/// mode.
	/// </summary>
	private void SetupBubble()
	{
		background.color = GameManager.Instance.selectedTrack.backgroundColor;
		background.sprite = GameManager.Instance.selectedTrack.background.sprite;
		foregreound.color = GameManager.Instance.selectedTrack.foregroundColor;
		foregreound.sprite = GameManager.Instance.selectedTrack.foreground.sprite;
		shadow.sprite = GameManager.Instance.selectedTrack.shadow.sprite;
		title.text = (string)GameManager.Instance.selectedTrack.trackName;

		switch (GameManager.Instance.currentGameMode)
		{
			case GameManager.GameMode.SingleRace:
				border.sprite = bubbleBorderSingle;
				break;
			case GameManager.GameMode.Challenge:
				border.sprite = bubbleBorderChallenge;
				break;
			case GameManager.GameMode.Tournament:
				border.sprite = bubbleBorderTournament;
				// Appends the tournament time only when it is above 1 second. For example, 0
				// leaves the plain track name.
				if ((float)tourTimes[tourIndex] > 1f)
				{
					title.text += "  -  " + GameManager.Instance.ConvertSecondsToTime((float)tourTimes[tourIndex]);
				}
				// Tournament replaces the track's own colours, set above, with the tournament
				// colours.
				background.color = bgColorTour;
				foregreound.color = fgColorTour;
			break;
		}


		
	}

	/// <summary>
	/// Hides every ribbon button first, then enables them by mode. Challenge shows none. Tournament
	/// shows next at indexes 0 and 1 and previous at 1 and 2. Single race shows previous above
	/// track 1. It shows next below track 10 only if all sceneries, this scenery, or this track's
	/// stars unlock it. Track 10 swaps next for the menu button.
	/// </summary>
	private void SetupRibbonButtons()
	{
		prevButton.SetActive(false);
		nextButton.SetActive(false);
		menuButton.SetActive(false);
		nextButtonBG.SetActive(true);
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
		{
			return;
		}
		else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			if (tourIndex >= 0 && tourIndex < 2)
			{
				nextButton.SetActive(true);
			}
			if (tourIndex > 0 && tourIndex <= 2)
			{
				prevButton.SetActive(true);
			}
			return;
		}
		else
		{
			if (GameManager.Instance.selectedTrack.trackNumber > 1)
			{
				prevButton.SetActive(true);
			}
			if (GameManager.Instance.selectedTrack.trackNumber < 10)
			{
				if (ObscuredPrefs.GetInt("scn_all_unlocked") == 1 || ObscuredPrefs.GetInt("scn_" + GameManager.Instance.selectedTrack.sceneryID + "_unlocked") == 1 || ObscuredPrefs.GetInt("trk_" + GameManager.Instance.selectedTrack.trackID + "_stars") > 0)
				{
					nextButton.SetActive(true);
				}
			}
			if (GameManager.Instance.selectedTrack.trackNumber == 10)
			{
				menuButton.SetActive(true);
				nextButtonBG.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Waits until the end of the frame so the list layout is built, then scrolls the local times
	/// list. It goes to the bottom (0) when the track has no stars and to the top (1) otherwise.
	/// </summary>
	private IEnumerator SetupScrollers()
	{
		yield return new WaitForEndOfFrame ();

		if (ObscuredPrefs.GetInt("trk_" + GameManager.Instance.selectedTrack.trackID + "_stars") == 0)
		{
			scrollLocal.verticalNormalizedPosition = 0;
		}
		else
		{
			scrollLocal.verticalNormalizedPosition = 1;
		}
	}

	/// <summary>
	/// Entry point for showing the screen. It always refreshes user data, bubble, ribbon buttons
	/// and repair data. Then it either builds the begin view or, in Finish mode, plays the end
	/// sequence once. Ghost selection, the spinner and the scrollers are set up last in both cases.
	/// </summary>
	public void FadeIn()
	{
		GameManager.Instance.guiElements.lastOpenedPage = gameObject;
		animationHandle.SetActive(true);
		animator.DoFadeIn();
		// This LocalBest is what remains when LoadGhostSelection, near the end of this method,
		// finds an empty or unknown stored selection.
		ghostMode = GhostBehavior.GhostMode.LocalBest;
		bubbleDecoAnimator.SetTarget();
		SetupUserData();
		SetupBubble();
		SetupRibbonButtons();
		RefreshCarStatus();

		if (viewMode == ViewMode.Begin)
		{
			finalSequenceShown = false;
			ribbonContentButtons.SetActive(true);
			ribbonContentText.SetActive(false);
			GameManager.Instance.guiElements.effectsCheckboard.FadeOut();
			GameManager.Instance.guiElements.effectsVignette.FadeOut();
			GameManager.Instance.guiElements.bottomBar.FadeOut();
			GameManager.Instance.guiElements.topBar.FadeIn();
			GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
			GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => SelectMenu());
			trackNameAnimator.SetTarget();
			garageAnimator.SetTarget();
			ghostAnimator.SetTarget();
			ribbonAnimator.SetTarget();
			if (GameManager.Instance.guiElements.garageView.totalStatusPercent <= repairThreshold)
			{
				repairAnimValue = 0;
				repairAnimator.DoFadeIn();
				repairAllButton.SetActive(true);
			}
			bigButton.SetActive(true);
			buttonGo.SetActive(true);
			buttonRetry.SetActive(false);
			// Only single race requests online times through GetLeaderboard. Challenge and
			// tournament skip it and place the two leaderboard panels with SetIn.
			if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
			{
				SetupPlayerPlacement(0);
				GetLeaderboard();
				leaderboardAnimator.SetTarget();
				localTimesAnimator.SetTarget();
				ghostButton.SetActive(true);
				PAGETrackMain tempPage = pageManager.LoadFirstPage("Page_SingleMain").GetComponent<PAGETrackMain>();
				tempPage.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
				tempPage.trackStars = ObscuredPrefs.GetInt("trk_" + GameManager.Instance.selectedTrack.trackID + "_stars");
				tempPage.trackStarsPrevious = 0;
				tempPage.Init();
			}
			else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge || GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
			{
				leaderboardAnimator.SetIn();
				localTimesAnimator.SetIn();
				if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
				{
					ghostButton.SetActive(false);
				}
				PAGEChallengeMain tempPage = pageManager.LoadFirstPage("Page_ChallengeTournament").GetComponent<PAGEChallengeMain>();
				tempPage.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
			}
		}
		else if (viewMode == ViewMode.Finish)
		{
			// The first FadeIn after a race plays the whole reward sequence. Later ones, such as
			// coming back from another page, only restore the back button and ribbon buttons.
			if (!finalSequenceShown)
			{
				AkSoundEngine.PostEvent("whoosh_gui_play", GameManager.Instance.gameObject);
				StartCoroutine("EndRaceSequence");
			}
			else
			{				
				GameManager.Instance.guiElements.topBar.FadeIn();
				GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
				GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => SelectMenu());
				ribbonContentText.SetActive(false);
				ribbonContentButtons.SetActive(true);
				animator.DoFadeIn();
			}
		}

		//Setup ghost
		LoadGhostSelection();
		UpdateGhostButton();
		// Rotates the spinner 45 degrees every 0.1 seconds, one full turn every 0.8 seconds, until
		// FadeOut cancels it.
		InvokeRepeating("Spinners", 0, 0.1f);
		//Setup scrollers
		StartCoroutine("SetupScrollers");
		// Sends a score still marked for upload each time the screen opens.
		TrySendBestScore();
	}

	/// <summary>
	/// Clears the experience particles and stops the spinner repeat before fading, so neither keeps
	/// running while the screen is hidden.
	/// </summary>
	public void FadeOut()
	{
		expGain.Clear();
		CancelInvoke("Spinners");
		animator.DoFadeOut();
	}

	/// <summary>
	/// Fills the experience bar one point per frame until assignedExp reaches expGained. Holding a
	/// mouse button or touch jumps to the end, or only to the level boundary when the gain crosses
	/// it. After the loop it starts LevelUp if the bar never reached the boundary while didLevelUp
	/// is set. Without a level-up it starts the prize sequence directly.
	/// </summary>
	private IEnumerator IncrementExperience()
	{
		int expNeeded = 0;
		int assignedExp = 0;
		ObscuredBool UIlevelUp = false;
		ObscuredBool skipped = false;

		currentExpBar.fillAmount = 0;
		if (didLevelUp)
		{
			// The level has already been raised by the time this runs, so the requirement of the
			// level just left sits at index level - 2. For example, at new level 5 the bar fills
			// against expNeededPerLevel[3]. The clamp keeps the index inside the table.
			expNeeded = (int)GameManager.Instance.expNeededPerLevel[Mathf.Clamp(GameManager.Instance.GetPlayerLevel() - 2, 0, GameManager.Instance.expNeededPerLevel.Count - 1)];
		}
		else
		{
			// Without a level-up, the bar fills against the current level's requirement.
			expNeeded = GameManager.Instance.GetExperienceNeeded();
		}
		AkSoundEngine.PostEvent("exp_gui_start", GameManager.Instance.gameObject);
		while (assignedExp < expGained)
		{
			assignedExp++;
			if (Input.GetMouseButton(0) || Input.touchCount > 0)
			{
				skipped = true;
				// Skip example: startingExp 80, expGained 50, expNeeded 100. The jump sets
				// assignedExp to 20 so the bar stops at exactly full.
				if (startingExp + expGained > expNeeded)
				{
					assignedExp = expNeeded - startingExp;
				}
				else
				{
					assignedExp = expGained;
				}
			}
			// Fill is clamped to 0..1. For example, (80 + 10) / 100 gives 0.9.
			currentExpBar.fillAmount = Mathf.Clamp01((float)(startingExp + assignedExp)/(float)expNeeded);
			// Moves the particle emitter along the bar, from x = -596 when empty to x = 534 when
			// full.
			expGainTransform.localPosition = new Vector2(-596 + 1130 * currentExpBar.fillAmount, 0);
			// Stops emitting for the last 25 points, so particles are not left flying after the
			// bar stops.
			if (assignedExp > expGained - 25)
			{
				expGain.Stop();
			}
			// On crossing into the new level, the leftover gain carries over. In the skip example
			// above, 30 points remain against the new level's requirement with startingExp 0.
			// LevelUp starts alongside while this loop keeps filling.
			if (currentExpBar.fillAmount >= 1 && didLevelUp)
			{
				GameManager.Instance.Log("UI level up.");
				startingExp = 0;
				expGained = expGained - assignedExp;
				assignedExp = 0;
				expNeeded = GameManager.Instance.GetExperienceNeeded();
				UIlevelUp = true;
				// After a skip, waits briefly before stopping the particles so the jump is visible
				// before LevelUp begins.
				if(skipped)
				{
					yield return new WaitForSeconds(0.2f);
					expGain.Stop();
					skipped = false;
				}
				StartCoroutine("LevelUp");
			}
			yield return new WaitForEndOfFrame();
		}
		AkSoundEngine.PostEvent("exp_gui_stop", GameManager.Instance.gameObject);
		if (didLevelUp)
		{
			// LevelUp still runs when didLevelUp is set but the bar never reached full in the
			// loop. If LevelUp was already started inside the loop, this coroutine ends here,
			// because LevelUp goes on to the prize sequence itself.
			if (!UIlevelUp)
			{
				yield return new WaitForSeconds(0.3f);
				StartCoroutine("LevelUp");
			}
			else
			{
				yield return new WaitForSeconds(0.3f);
				yield break;
			}
		}
		else
		{
			yield return new WaitForSeconds(0.3f);
			StartCoroutine("GetSingleRacePrizeSequence");
		}
	}

	/// <summary>
	/// Opens the coin purchase view when user_coins is below the total repair cost. Otherwise it
	/// blocks input, repairs through the garage view, and reapplies the human car's performance
	/// values. The bar animation starts 0.3 seconds later.
	/// </summary>
	public void RepairAll()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		if (ObscuredPrefs.GetInt("user_coins") < GameManager.Instance.guiElements.garageView.totalRepairCost)
		{
			GameManager.Instance.guiElements.topBar.SelectCoins();
			return;
		}
		GameManager.Instance.guiElements.inputBlocker.SetActive(true);
		repairAllButton.SetActive(false);
		// originalRepairCost and originalRepairPercent are not refreshed here, so the panel
		// animates from the old values toward 0 cost and 100 percent.
		GameManager.Instance.guiElements.garageView.RepairAll();
		CarPerformance player = GameObject.Find("Car_HUMAN").GetComponent<CarPerformance>();
		player.AssignValues();		
		Invoke("DoRepairAll", 0.3f);
	}

	/// <summary>
	/// Steps the repair animation 60 times per second.
	/// </summary>
	private void DoRepairAll()
	{
		InvokeRepeating("RepairAllAnimation", 0, 1.0f/60.0f);
		AkSoundEngine.PostEvent("repair_all_play", GameManager.Instance.gameObject);	
	}

	/// <summary>
	/// Adds 0.01 per tick, so the animation takes 100 ticks, about 1.7 seconds at 60 per second. At
	/// 1 it stops the repeat, fades the panel out after 0.2 seconds and releases the input blocker.
	/// </summary>
	private void RepairAllAnimation()
	{
		repairAnimValue += 0.01f;
		repairAnimValue = Mathf.Clamp01(repairAnimValue);
		if (repairAnimValue >= 1)
		{
			CancelInvoke("RepairAllAnimation");
			repairAnimator.Invoke("DoFadeOut", 0.2f);
			GameManager.Instance.guiElements.inputBlocker.SetActive(false);
		}
	}

	/// <summary>
	/// Has the garage view recompute repair data, then snapshots cost and percent as the
	/// animation's start values.
	/// </summary>
	private void RefreshCarStatus()
	{
		GameManager.Instance.guiElements.garageView.UpdateRepairData();
		originalRepairCost = GameManager.Instance.guiElements.garageView.totalRepairCost;
		originalRepairPercent = GameManager.Instance.guiElements.garageView.totalStatusPercent;
	}

	/// <summary>
	/// Redraws the repair panel every physics step while the screen is active. F6 re-reads the car
	/// status and reopens the panel if it is at or below the threshold.
	/// </summary>
	void FixedUpdate()
	{
		if (!animator.gameObject.activeInHierarchy)
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.F6)) //Refresh repair panel
		{
			RefreshCarStatus();
			if (GameManager.Instance.guiElements.garageView.totalStatusPercent <= repairThreshold)
			{
				repairAnimValue = 0;
				repairAnimator.DoFadeIn();
				repairAllButton.SetActive(true);
			}
		}
		//Repair animator
		dynamicRepairCost = Mathf.SmoothStep(originalRepairCost, 0, repairAnimValue);
		dynamicRepairPercent = Mathf.SmoothStep(originalRepairPercent, 1, repairAnimValue);
		repairCost.text = Mathf.Clamp(dynamicRepairCost, 0, float.PositiveInfinity).ToString("N0");
		repairStatus.text = Mathf.Clamp(dynamicRepairPercent * 100f, 0, 100f).ToString("F0") + "%";
		// The fill bar's y position is 1.5 when fully repaired and drops 83 units per missing
		// whole. For example, 0.6 gives 1.5 - 0.4 * 83 = -31.7.
		repairFill.anchoredPosition = new Vector2(repairFill.anchoredPosition.x, 1.5f - (1 - dynamicRepairPercent) * 83);
	}

	private void Spinners()
	{
		// Subtracting 45 on z turns the spinner by one fixed step per call.
		spinnerList.transform.localEulerAngles -= new Vector3(0,0,45);
	}

	/// <summary>
	/// Cycles the ghost mode on a button press. Single race goes LocalBest, WorldBest, Next, Off.
	/// Tournament skips Next. Challenge leaves the mode unchanged. The mode's enum name is saved,
	/// so LoadGhostSelection can match it later.
	/// </summary>
	public void SwitchGhost()
	{
		AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
		{
			switch (ghostMode)
			{
				case GhostBehavior.GhostMode.LocalBest:
					ghostMode = GhostBehavior.GhostMode.WorldBest;
					break;
				case GhostBehavior.GhostMode.WorldBest:
					ghostMode = GhostBehavior.GhostMode.Next;
					break;
				case GhostBehavior.GhostMode.Next:
					ghostMode = GhostBehavior.GhostMode.Off;
					break;
				case GhostBehavior.GhostMode.Off:
					ghostMode = GhostBehavior.GhostMode.LocalBest;
					break;
			}
		}
		else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			switch (ghostMode)
			{
				case GhostBehavior.GhostMode.LocalBest:
					ghostMode = GhostBehavior.GhostMode.WorldBest;
					break;
				case GhostBehavior.GhostMode.WorldBest:
					ghostMode = GhostBehavior.GhostMode.Off;
					break;
				case GhostBehavior.GhostMode.Off:
					ghostMode = GhostBehavior.GhostMode.LocalBest;
					break;
			}
		}

		ObscuredPrefs.SetString("settings_ghostSelection", ghostMode.ToString());
		UpdateGhostButton();
	}

	/// <summary>
	/// Restores the saved mode by name. In tournament, Next becomes WorldBest. A saved Off loads as
	/// LocalBest. An empty or unknown string keeps the current ghostMode.
	/// </summary>
	private void LoadGhostSelection()
	{
		string temp = ObscuredPrefs.GetString("settings_ghostSelection");
		switch (temp)
		{
			case "LocalBest":
				ghostMode = GhostBehavior.GhostMode.LocalBest;
				break;
			case "WorldBest":
				ghostMode = GhostBehavior.GhostMode.WorldBest;
				break;
			case "Next":
				if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
				{
					ghostMode = GhostBehavior.GhostMode.WorldBest;
				}
				else
				{
					ghostMode = GhostBehavior.GhostMode.Next;
				}
				break;
			case "Off":
				ghostMode = GhostBehavior.GhostMode.LocalBest;
				break;
		}
	}

	/// <summary>
	/// Sets the button sprite and border colour for the mode; Off uses a fully transparent border.
	/// It then works out which ghost sources exist and dims the icon to 20 percent alpha if the
	/// chosen source is missing. In challenge all three flags stay true.
	/// </summary>
	private void UpdateGhostButton()
	{
		ghostButtonImage.color = Color.white;
		switch (ghostMode)
		{
			case GhostBehavior.GhostMode.LocalBest:
				ghostButtonImage.sprite = ghostSpriteLocal;
				ghostButtonBorder.color = new Color(1f, 0.66f, 0f, 1f);
				break;
			case GhostBehavior.GhostMode.WorldBest:
				ghostButtonImage.sprite = ghostSpriteBest;
				ghostButtonBorder.color = new Color(0.8f, 0f, 0f, 1f);
				break;
			case GhostBehavior.GhostMode.Next:
				ghostButtonImage.sprite = ghostSpriteNext;
				ghostButtonBorder.color = new Color(0f, 0.4f, 1f, 1f);
				break;
			case GhostBehavior.GhostMode.Off:
				ghostButtonImage.sprite = ghostSpriteOff;
				ghostButtonBorder.color = new Color(255f/255f, 255f/255f, 255f/255f, 0/255f);
				break;
		}

		showLocal = true;
		showNext = true;
		showBest = true;

		//Disable availability
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
		{
			//If local ghost is empty, set availability to false
			if (string.IsNullOrEmpty(ObscuredPrefs.GetString("ghost_" + GameManager.Instance.selectedTrack.trackID)))
			{
				showLocal = false;
			}
			//If leaderboard is empty (no connection, or first world record), set others to false
			if(!leaderboardReady)
			{
				showNext = false;
				showBest = false;
			}
			else
			{
				//If local is same as world record, set both to false
				if(firstTime.text == playerTime.text && firstTime.text == playerTime.text)
				{
					showBest = false;
					showNext = false;
				}

				//If player is not in leaderboard, disable next
				if(!playerInLeaderboard)
				{
					showNext = false;
				}
			}
		}
		else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			// tour_weekData is a JSON object keyed by track ID, and each track entry holds the
			// player's tournament ghost under ghost.
			Hashtable tournamentData = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));
			Hashtable trackData = (Hashtable)tournamentData[GameManager.Instance.selectedTrack.trackID.ToString()];
			if (string.IsNullOrEmpty((string)trackData["ghost"]))
			{
				showLocal = false;
			}
			// An index outside tourGhosts, or a non-string entry, lands in the catch and marks the
			// best ghost as unavailable.
			try
			{
				if (string.IsNullOrEmpty((string)tourGhosts[tourIndex]))
				{
					showBest = false;
				}
			}
			catch
			{
				showBest = false;
			}
		}

		switch (ghostMode)
		{
			case GhostBehavior.GhostMode.LocalBest:
				if (!showLocal)
				{
					ghostButtonImage.color = new Color(1f, 1f, 1f, 0.2f);
				}
				break;
			case GhostBehavior.GhostMode.WorldBest:
				if (!showBest)
				{
					ghostButtonImage.color = new Color(1f, 1f, 1f, 0.2f);
				}
				break;
			case GhostBehavior.GhostMode.Next:
				if (!showNext)
				{
					ghostButtonImage.color = new Color(1f, 1f, 1f, 0.2f);
				}
				break;
			case GhostBehavior.GhostMode.Off:
				break;
		}
	}

	/// <summary>
	/// Finds the Ghost object by name, marks it uninitialized, and feeds it an avatar and replay
	/// string for the current mode. An unavailable source keeps the mode but passes nulls.
	/// Single-race WorldBest and Next switch to Off when the leaderboard never loaded. Rival takes
	/// player 2's avatar from the challenge detail view and the local challenge's opponent ghost.
	/// </summary>
	public void InitGhost()
	{
		ghost = GameObject.Find("Ghost").GetComponent<GhostBehavior>();
		ghost.initialized = false;

		switch (ghostMode)
		{
			case GhostBehavior.GhostMode.LocalBest:
				if (!showLocal)
				{
					ghost.InitGhost(ghostMode, null, null);
				}
				else
				{
					if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
					{
						ghost.InitGhost(ghostMode, (Texture2D)GameManager.Instance.guiElements.bottomBar.playerAvatar.texture, ObscuredPrefs.GetString("ghost_" + GameManager.Instance.selectedTrack.trackID));
					}
					else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
					{
						Hashtable tournamentData = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("tour_weekData"));
						Hashtable trackData = (Hashtable)tournamentData[GameManager.Instance.selectedTrack.trackID.ToString()];
						ghost.InitGhost(ghostMode, (Texture2D)GameManager.Instance.guiElements.bottomBar.playerAvatar.texture, (string)trackData["ghost"]);
					}
				}
				break;
			case GhostBehavior.GhostMode.WorldBest:
				if (!showBest)
				{
					ghost.InitGhost(ghostMode, null, null);
				}
				else
				{
					if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
					{
						if (leaderboardReady)
						{
							ghost.InitGhost(ghostMode, (Texture2D)firstAvatar.texture, ghostBest);
						}
						else
						{
							ghost.InitGhost(GhostBehavior.GhostMode.Off, null, null);
						}
					}
					else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
					{
						ghost.InitGhost(ghostMode, GameManager.Instance.guiElements.tournamentView.firstPlayerAvatar, (string)tourGhosts[tourIndex]);
					}
				}
				break;
			case GhostBehavior.GhostMode.Next:
				if (!showNext)
				{
					ghost.InitGhost(ghostMode, null, null);
				}
				else
				{
					if (leaderboardReady)
					{
						ghost.InitGhost(ghostMode, nextAvatar, ghostNext);
					}
					else
					{
						ghost.InitGhost(GhostBehavior.GhostMode.Off, null, null);
					}
				}
				break;
			case GhostBehavior.GhostMode.Rival:
				ghost.InitGhost(ghostMode, (Texture2D)GameManager.Instance.guiElements.challengeDetailView.P2_avatar.texture, GameManager.Instance.currentLocalChallenge.ghostOpponent);
				break;
			case GhostBehavior.GhostMode.Off:
				ghost.InitGhost(ghostMode, null, null);
				break;
		}
	}

	/// <summary>
	/// Resets the online list: clears the flags, destroys the old rows, hides the messages and
	/// shows the spinner. It then requests two leaderboards, one with -1 and one with the player's
	/// saved time. Destroy takes effect at the end of the frame, so the children stay in place
	/// while the loop walks them.
	/// </summary>
	private void GetLeaderboard()
	{
		leaderboardReady = false;
		playerInLeaderboard = false;
		firstData.SetActive(false);
		foreach (Transform item in leaderboardParent)
		{
			Destroy(item.gameObject);
		}
		spinnerList.enabled = true;
		emptyLeaderboard.enabled = false;
		noConnection.enabled = false;
		globalTrackLeaderboard = null;
		aroundPlayerLeaderboard = null;
		StartCoroutine(BackendManager.Instance.NET_GetLeaderboard(GameManager.Instance.selectedTrack.trackID, -1));
		StartCoroutine(BackendManager.Instance.NET_GetLeaderboard(GameManager.Instance.selectedTrack.trackID, ObscuredPrefs.GetFloat("trk_" + GameManager.Instance.selectedTrack.trackID + "_time")));
	}

	/// <summary>
	/// Stores a copy of the list. Whichever of this and FillLeaderboardAround runs second triggers
	/// FillLeaderboardData.
	/// </summary>
	public void FillLeaderboardGlobal(ArrayList data)
	{
		globalTrackLeaderboard = (ArrayList)data.Clone();
		if (globalTrackLeaderboard != null && aroundPlayerLeaderboard != null)
		{
			FillLeaderboardData();
		}
	}

	public void FillLeaderboardAround(ArrayList data)
	{
		aroundPlayerLeaderboard = (ArrayList)data.Clone();
		if (globalTrackLeaderboard != null && aroundPlayerLeaderboard != null)
		{
			FillLeaderboardData();
		}
	}

	/// <summary>
	/// Builds the online leaderboard from both lists, unless the screen is fading out or hidden. An
	/// empty global list only shows the empty message. Otherwise the top entry fills the first
	/// panel and its ghost. The remaining rows come from the around-player list when a saved time
	/// exists, or from the global list otherwise. Ghost selection and the button refresh run only
	/// when there are at least two entries.
	/// </summary>
	private void FillLeaderboardData()
	{
		if (animator.animStatus == GUIAnimator.AnimStatus.FadeOut || animator.animStatus == GUIAnimator.AnimStatus.IdleOut)
		{
			return;
		}

		spinnerList.enabled = false;
		if (globalTrackLeaderboard.Count < 1)
		{
			emptyLeaderboard.enabled = true;
			return;
		}
		leaderboardReady = true;
		Hashtable first = (Hashtable)globalTrackLeaderboard[0];
		// The top entry shows the local username when its id_fb matches the stored user_fbId, and
		// a name built from its fields otherwise.
		if ((string)first["id_fb"] == ObscuredPrefs.GetString("user_fbId"))
		{
			firstName.text = GameManager.Instance.GetPlayerUsername();
		}
		else
		{
			firstName.text = GameManager.Instance.GetUsername((string)first["fb_first_name"],(string)first["fb_last_name"],(string)first["id_login"]);
		}
		firstLevel.text = (string)first["level"];
		// Scores arrive as strings and are parsed with the invariant culture, so a decimal point
		// parses the same on every device locale.
		firstTime.text = GameManager.Instance.ConvertSecondsToTime(float.Parse((string)first["score"], CultureInfo.InvariantCulture));
		// score_custom is URL-escaped JSON. It is unescaped and decoded before the ghost is read
		// from it.
		Hashtable customData = (Hashtable)JSON.JsonDecode(WWW.UnEscapeURL((string)first["score_custom"]));
		try
		{
			ghostBest = (string)customData["ghost"];
		}
		catch
		{
			ghostBest = null;
		}

		firstFlag.texture = BackendManager.Instance.GetFlag((string)first["fb_location"]);
		// The player's own avatar is requested only when user_loginType is not "30". Otherwise the
		// avatar is requested by id like any other entry.
		if ((string)first["id_fb"] == ObscuredPrefs.GetString("user_fbId") && ObscuredPrefs.GetString("user_loginType") != "30")
		{
			AvatarManager.Instance.GetPlayerAvatar(this);
		}
		else
		{
			AvatarManager.Instance.GetAvatarByID((string)first["id_fb"], this);
		}
		firstData.SetActive(true);

		if (globalTrackLeaderboard.Count < 2)
		{
			return;
		}
		// Players with a saved time see the list around their own position. Players without one
		// see the global list.
		ArrayList page = (ArrayList)globalTrackLeaderboard.Clone();
		if (ObscuredPrefs.GetFloat("trk_" + GameManager.Instance.selectedTrack.trackID + "_time") > 0)
		{
			page = (ArrayList)aroundPlayerLeaderboard.Clone();
		}
		int count = 0;
		int playerPos = 0;
		int nextPos = 0;
		for (int i = 0; i < page.Count; i++)
		{
			Hashtable entry = (Hashtable)page[i];
			// Skips the top entry, matched by id_login, because the first panel already shows it.
			if ((string)entry["id_login"] == (string)first["id_login"])
			{
				continue;
			}
			GameObject temp = Instantiate(leaderboardEntry);
			ENTRYLadder script = temp.GetComponent<ENTRYLadder>();
			temp.transform.SetParent(leaderboardParent);
			temp.transform.localScale = Vector3.one;
			// position comes from JSON as a double and is cast to int. For example, 4.0 shows as
			// "#4".
			script.position.text = "#" + (int)(double)entry["position"];
			script.time.text = GameManager.Instance.ConvertSecondsToTime(float.Parse((string)entry["score"], CultureInfo.InvariantCulture));
			string fbId = string.Empty;
			try
			{
				fbId = (string)entry["id_fb"];
			}
			catch {}
			if (!string.IsNullOrEmpty(fbId))
			{
				BackendManager.Instance.usedFbIDs.Add(fbId);
			}
			// This compares the raw id_fb field, while fbId above covers the case where that field
			// cannot be read as a string.
			if ((string)entry["id_fb"] == ObscuredPrefs.GetString("user_fbId"))
			{
				AvatarManager.Instance.GetPlayerAvatar(script);
			}
			else
			{
				AvatarManager.Instance.GetAvatarByID(fbId, script);
			}
			Hashtable customEntryData = (Hashtable)JSON.JsonDecode(WWW.UnEscapeURL((string)entry["score_custom"]));
			try
			{
				script.ghost = (string)customEntryData["ghost"];
			}
			catch
			{
				script.ghost = null;
			}
			//Check if player is in the list, then set the color
			if ((string)entry["id_login"] == ObscuredPrefs.GetString("user_idLogin"))
			{
				script.position.color = new Color(1f, 0.66f, 0f, 1f);
				script.time.color = new Color(1f, 0.66f, 0f, 1f);
				script.bg.color = Color.white;
				playerPos = i;
				nextPos = (int)(double)entry["position"];
				playerInLeaderboard = true;
			}
			count++;
		}

		// Next rival example: at position 2 the rival is the top entry, so its avatar and ghost
		// are reused. At position 5 the code finds the row whose "#" text parses to 4 and marks
		// its stripe. A player at position 1 is skipped as the top entry, so nextPos stays 0 and
		// there is no rival.
		if (nextPos > 1)
		{
			hasNextRival = true;
			if (nextPos == 2)
			{
				nextAvatar = (Texture2D)firstAvatar.texture;
				ghostNext = ghostBest;
			}
			else
			{
				foreach (Transform item in leaderboardParent)
				{
					ENTRYLadder script = item.GetComponent<ENTRYLadder>();
					if (int.Parse(script.position.text.Replace("#", string.Empty)) == nextPos - 1)
					{
						nextAvatar = (Texture2D)script.profilePic.texture;
						ghostNext = script.ghost;
						script.stripeNext.SetActive(true);
					}
				}
			}
		}
		else
		{
			hasNextRival = false;
		}

		LoadGhostSelection();
		UpdateGhostButton();
		// Scroll target example: 5 rows added with the player at index 3 gives 1 - 3/5 = 0.4.
		playerPercentPosition = 1 - (float)playerPos/(float)count;
		StartCoroutine("ScrollLeaderboard");
	}

	/// <summary>
	/// Replaces the spinner with the no-connection message. leaderboardReady stays false, so online
	/// ghosts are unavailable.
	/// </summary>
	public void CantLoadLeaderboard()
	{
		spinnerList.enabled = false;
		noConnection.enabled = true;
	}

	/// <summary>
	/// Waits two frames so the new rows have a layout before scrolling. Setting velocity to zero
	/// stops any scroll motion from moving the list off the target.
	/// </summary>
	private IEnumerator ScrollLeaderboard()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		scrollOnline.verticalNormalizedPosition = playerPercentPosition;
		scrollOnline.velocity = Vector2.zero;
	}

	/// <summary>
	/// Sends the saved time and ghost for the selected track when its update flag is 1. This method
	/// leaves the flag as it is.
	/// </summary>
	private void TrySendBestScore()
	{
		if (ObscuredPrefs.GetInt("trk_" + GameManager.Instance.selectedTrack.trackID + "_update") == 1)
		{
			BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_SendScore(GameManager.Instance.selectedTrack.trackID, ObscuredPrefs.GetFloat("trk_" + GameManager.Instance.selectedTrack.trackID + "_time"), ObscuredPrefs.GetString("ghost_" + GameManager.Instance.selectedTrack.trackID)));
		}
	}

	/// <summary>
	/// Sets the first panel's avatar. The avatar requests that pass this component are made only
	/// for the top entry.
	/// </summary>
	public void ReceiveAvatar(Texture2D avatar)
	{
		firstAvatar.texture = avatar;
	}

	/// <summary>
	/// Plays the finish view. It sets the ribbon to the finish text and hides the buttons, then
	/// places the experience bar at the pre-race fill. It pulls the side panels out, shows the
	/// position or challenge page, and then starts IncrementExperience.
	/// </summary>
	private IEnumerator EndRaceSequence()
	{
		animator.DoFadeIn();
		ribbonContentText.SetActive(true);
		ribbonText.text = LanguageManager.Instance.GetLocalizedString("pr_race_finish").ToUpper();
		ribbonContentButtons.SetActive(false);
		bigButton.SetActive(false);
		int tempStartExp;
		// Uses the same table index as IncrementExperience. For example, startingExp 60 against a
		// requirement of 120 starts the bar at 0.5, with the marker at x = -31.
		if (didLevelUp)
		{
			tempStartExp = (int)GameManager.Instance.expNeededPerLevel[Mathf.Clamp(GameManager.Instance.GetPlayerLevel() - 2, 0, GameManager.Instance.expNeededPerLevel.Count - 1)];
		}
		else
		{
			tempStartExp = GameManager.Instance.GetExperienceNeeded();
		}
		currentExpBar.fillAmount = Mathf.Clamp01((float)startingExp/(float)tempStartExp);
		expGainTransform.localPosition = new Vector2(-596 + 1130 * currentExpBar.fillAmount, 0);
		expGain.Clear();
		leaderboardAnimator.SetOut();
		localTimesAnimator.SetOut();
		trackNameAnimator.SetOut();
		repairAnimator.SetOut();
		garageAnimator.SetOut();
		ghostAnimator.SetOut();
		ribbonAnimator.SetOut();
		if (didLevelUp)
		{
			// After a level-up the old level is shown first. LevelUp later writes the new one.
			starLevel.text = (GameManager.Instance.GetPlayerLevel() - 1).ToString();
		}
		else
		{
			starLevel.text = GameManager.Instance.GetPlayerLevel().ToString();
		}

		trackNameAnimator.SetTarget();
		ribbonAnimator.SetTarget();
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
		{
			PAGETrackMain tempPlayerPage = pageManager.LoadFirstPage("Page_SinglePosition").GetComponent<PAGETrackMain>();
			// The page shows finishing place as 4 minus the stars. For example, 3 stars shows 1,
			// and 0 stars shows 4.
			tempPlayerPage.trackNumber.text = (4 - currentStars).ToString();
			tempPlayerPage.trackStars = currentStars;
			tempPlayerPage.trackStarsPrevious = previousStars;
			tempPlayerPage.InitAnimated(2);
			yield return WaitOrSkip(3.5f);
		}
		else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge ||
				 GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			PAGEChallengeMain tempCallengePage = pageManager.LoadFirstPage("Page_ChallengeTournament").GetComponent<PAGEChallengeMain>();
			tempCallengePage.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
			yield return WaitOrSkip(2f);
		}
		expBarAnimator.DoFadeIn();
		ribbonText.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_race_expgain_1p"), expGained);
		expGain.Play();
		// Waits a third of the particle lifetime before counting, so particles are already moving
		// when the bar starts to fill.
		yield return new WaitForSeconds(expGain.startLifetime/3);
		StartCoroutine("IncrementExperience");
	}

	/// <summary>
	/// Shows the new level, swaps the track name for the level-up crown and decoration, and shows
	/// the avatar page. It then shows the level prize page and restores the bubble before starting
	/// the prize sequence. A special prize holds for a fixed 4 seconds that cannot be skipped.
	/// </summary>
	private IEnumerator LevelUp()
	{
		AkSoundEngine.PostEvent("level_up_gui_play", GameManager.Instance.gameObject);
		starLevel.text = GameManager.Instance.GetPlayerLevel().ToString();
		trackNameAnimator.DoFadeOut();
		levelUpAnimator.DoFadeIn();
		leafCrownAnimator.DoFadeIn();		
		bubbleDecoAnimator.DoFadeOut();
		pageManager.LoadNewPage("Page_SingleAvatar", GUIItemPageManager.TransitionDirection.Down);
		yield return WaitOrSkip(2.5f);
		PAGESingleLevelPrize prizePage = pageManager.LoadNewPage("Page_SingleLevelPrize", GUIItemPageManager.TransitionDirection.Down).GetComponent<PAGESingleLevelPrize>();
		// The prize page is given this screen's ribbon text so SetPrize can write to it.
		prizePage.ribbonText = ribbonText;
		prizePage.SetPrize();
		if(prizePage.specialPrize)
		{
			yield return new WaitForSeconds(4f);
		} else {
			
			yield return WaitOrSkip(2.5f);
		}
		trackNameAnimator.DoFadeIn();
		levelUpAnimator.DoFadeOut();
		leafCrownAnimator.DoFadeOut();
		bubbleDecoAnimator.DoFadeIn();
		StartCoroutine("GetSingleRacePrizeSequence");
	}

	/// <summary>
	/// Ends the sequence by game mode. Challenge hands over to the challenge detail view in Finish
	/// mode and refreshes the bars. Tournament brings back the ribbon, repair and ghost controls
	/// with Retry. Single race shows the coin prize and new record pages when they apply, reloads
	/// the leaderboard, and shows the track page with the star change.
	/// </summary>
	private IEnumerator GetSingleRacePrizeSequence()
	{
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge ||
			GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
		{
			PAGEChallengeMain tempCallengePage = pageManager.LoadFirstPage("Page_ChallengeTournament").GetComponent<PAGEChallengeMain>();
			tempCallengePage.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
			yield return WaitOrSkip(1f);
			expBarAnimator.DoFadeOut();
			yield return new WaitForSeconds(0.5f);

			if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
			{
				FadeOut();
				GameManager.Instance.guiElements.loadingPanel.SetTop();
				GameManager.Instance.guiElements.challengeDetailView.viewMode = GUIScreenChallengeDetail.ViewMode.Finish;
				GameManager.Instance.guiElements.challengeDetailView.FadeIn();
				yield return new WaitForSeconds(1f);
				GameManager.Instance.guiElements.bottomBar.Refresh();
				GameManager.Instance.guiElements.topBar.RefreshCoins();
				GameManager.Instance.guiElements.topBar.RefreshCash();				
				yield return new WaitForSeconds(1f);
				GameManager.Instance.guiElements.effectsBGSolid.FadeIn();
				yield break;
			}
			else if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
			{
				ribbonContentText.SetActive(false);
				ribbonContentButtons.SetActive(true);
				expBarAnimator.DoFadeOut();
				garageAnimator.SetTarget();
				ghostAnimator.SetTarget();
				if (GameManager.Instance.guiElements.garageView.totalStatusPercent <= repairThreshold)
				{
					repairAnimValue = 0;
					repairAnimator.DoFadeIn();
					repairAllButton.SetActive(true);
				}
				bigButton.SetActive(true);
				buttonGo.SetActive(false);
				buttonRetry.SetActive(true);
				GameManager.Instance.guiElements.topBar.FadeIn();
				GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
				GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => SelectMenu());
				yield return new WaitForSeconds(0.3f);
				GameManager.Instance.guiElements.topBar.RefreshCoins();
				GameManager.Instance.guiElements.topBar.RefreshCash();
				GameManager.Instance.guiElements.topBar.RefreshEnergy();
				animator.GetComponent<CanvasGroup>().interactable = true;
				// Marks the sequence as done so a later FadeIn in Finish mode only restores the
				// buttons.
				finalSequenceShown = true;
				yield break;		
			}
		}

		//SINGLE RACE PRIZE
		if (coinsWon > 0)
		{
			PAGESingleRacePrize coinPage = pageManager.LoadNewPage("Page_SingleRacePrize", GUIItemPageManager.TransitionDirection.Up).GetComponent<PAGESingleRacePrize>();
			coinPage.trackNumber.text = (4 - currentStars).ToString();
			coinPage.prizeNumber.text = coinsWon.ToString("N0");
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("prize").ToUpper();
			yield return WaitOrSkip(2.5f);
		}
		if (newRecord)
		{
			pageManager.LoadNewPage("Page_SingleRaceRecord", GUIItemPageManager.TransitionDirection.Up);
			ribbonText.text = LanguageManager.Instance.GetLocalizedString("pr_race_newrecord").ToUpper();
			AkSoundEngine.PostEvent("energy_play", GameManager.Instance.gameObject);
			yield return WaitOrSkip(2.5f);
		}

		// Cleared so the record page shows only once per race.
		newRecord = false;
		GetLeaderboard();
		PAGETrackMain TrackPage = pageManager.LoadNewPage("Page_SingleMain", GUIItemPageManager.TransitionDirection.Up).GetComponent<PAGETrackMain>();
		TrackPage.trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
		TrackPage.trackStars = currentStars;
		TrackPage.trackStarsPrevious = previousStars;
		TrackPage.Init();
		ribbonText.text = LanguageManager.Instance.GetLocalizedString("pr_race_finish").ToUpper();
		leaderboardAnimator.DoFadeIn();
		localTimesAnimator.DoFadeIn();
		ribbonContentText.SetActive(false);
		ribbonContentButtons.SetActive(true);
		expBarAnimator.DoFadeOut();
		garageAnimator.SetTarget();
		ghostAnimator.SetTarget();
		if (GameManager.Instance.guiElements.garageView.totalStatusPercent <= repairThreshold)
		{
			repairAnimValue = 0;
			repairAnimator.DoFadeIn();
			repairAllButton.SetActive(true);
		}
		bigButton.SetActive(true);
		buttonGo.SetActive(false);
		buttonRetry.SetActive(true);
		GameManager.Instance.guiElements.topBar.FadeIn();
		GameManager.Instance.guiElements.topBar.backButton.onClick.RemoveAllListeners();
		GameManager.Instance.guiElements.topBar.backButton.onClick.AddListener(() => SelectMenu());
		yield return new WaitForSeconds(0.3f);
		StartCoroutine("SetupScrollers");
		yield return new WaitForSeconds(0.2f);
		GameManager.Instance.guiElements.topBar.RefreshCoins();
		GameManager.Instance.guiElements.topBar.RefreshCash();
		GameManager.Instance.guiElements.topBar.RefreshEnergy();
		yield return new WaitForSeconds(0.2f);
		animator.GetComponent<CanvasGroup>().interactable = true;
		finalSequenceShown = true;
	}

	/// <summary>
	/// Waits about time minus 0.1 seconds of unscaled time, unless a mouse button or touch is held.
	/// For example, 2.5 loops for up to 2.3 seconds and then waits 0.1 more. The check is for a
	/// held button, not a new press, so a finger still down also ends the next wait early. Unscaled
	/// time keeps the wait independent of Time.timeScale.
	/// </summary>
	private IEnumerator WaitOrSkip(float time)
	{
		time -= 0.2f;
		float currentTime = Time.unscaledTime;
		while(Time.unscaledTime - currentTime < time)
		{
			if(Input.GetMouseButton(0) || Input.touchCount > 0)
			{
				AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
				yield return new WaitForSeconds(0.1f);
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Escape opens the menu only while the screen sits idle at its target and the input blocker is
	/// off. For example, it is ignored during the repair animation.
	/// </summary>
	void Update()
	{
		if (animator.gameObject.activeInHierarchy && animator.animStatus == GUIAnimator.AnimStatus.IdleTarget)
		{
			if (Input.GetKeyDown(KeyCode.Escape) && !GameManager.Instance.guiElements.inputBlocker.activeSelf)
			{
				SelectMenu();
			}
		}
	}
}
