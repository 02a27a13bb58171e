#region Using Directives

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;

#endregion

/// <summary>
/// Pause screen for the game.
/// </summary>
public class GUIScreenPause : MonoBehaviour {

  #region Fields

  private GameObject animationHandle;

  /// <summary>
  /// The animator.
  /// </summary>
  [HideInInspector]
  public GUIAnimator animator;

  /// <summary>
  /// The restart button.
  /// </summary>
  public GameObject restartButton;

  // Texts
  [Header("Texts")]
  public Text textExit;
  public Text textRestart;
  public Text textContinue;

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Initializes this instance.
  /// </summary>
  private void Awake()
  {
    // Cached once here; EnterPause, FadeIn and DoSelectContinue all depend on these two
    // references.
    this.animationHandle = this.transform.FindChild("AnimationHandle").gameObject;
    this.animator = this.animationHandle.GetComponent<GUIAnimator>();
  }

  /// <summary>
  /// Localize this instance.
  /// </summary>
  private void Start()
  {
    this.Localize();
  }

  #endregion

  #region Methods

  /// <summary>
  /// Localize this instance.
  /// </summary>
  private void Localize()
  {
    // Set text
    this.textExit.text = LanguageManager.Instance.GetLocalizedString("exit_title").ToUpper();
    this.textRestart.text = LanguageManager.Instance.GetLocalizedString("retry").ToUpper();
    this.textContinue.text = LanguageManager.Instance.GetLocalizedString("continue").ToUpper();
  }

  /// <summary>
  /// Enters the pause.
  /// </summary>
  public void EnterPause()
  {
    // Play is paused before the menu fades in.
    GameManager.Instance.pauseManager.EnterPause(false);
    this.FadeIn();
  }

  /// <summary>
  /// Selects the exit.
  /// </summary>
  public void SelectExit()
  {
    if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
    {
      // Select yes delegate
      UnityEngine.Events.UnityAction selectYes = delegate {
        // The decline request runs as a coroutine on this screen, so it stops if this object is
        // disabled before the request finishes.
        this.StartCoroutine(BackendManager.Instance.NET_DeclineChallengeFromRace(GameManager.Instance.currentLocalChallenge.idChallenge));
      };

      // Select no delegate
      UnityEngine.Events.UnityAction selectNo = delegate {
        GameManager.Instance.guiElements.customPopup.FadeOut();
      };

      // Show message
      GameManager.Instance.guiElements.customPopup.Init(selectYes, LanguageManager.Instance.GetLocalizedString("yes"), selectNo, LanguageManager.Instance.GetLocalizedString("no"), LanguageManager.Instance.GetLocalizedString("pr_chal_askretire"), false);
    }
    else 
    {
      // In modes other than Challenge, exit happens at once without a confirmation popup.
      this.Exit();
    }
  }

  /// <summary>
  /// Exit this instance.
  /// </summary>
  public void Exit()
  {
    // Fade out stuff
    this.FadeOut();

    // Reset previous opponents
    GameManager.Instance.previousOpponents.Clear();

    // Reset previous target probability
    GameManager.Instance.previousProbability = -1.0f;

    // Fade out ingame
    GameManager.Instance.guiElements.inGameView.FadeOut();

    // Load level async
    this.StartCoroutine("DoSelectExit");
  }

  /// <summary>
  /// Do select exit.
  /// </summary>
  private IEnumerator DoSelectExit()
  {
    // Save player KM's
    this.SavePlayerKMs();

    // Send log
    LogManager.Instance.SendLog(true, false, false);

    // Play SFX
    AkSoundEngine.PostEvent("race_end", GameManager.Instance.gameObject);

    // Add a begin to the stats
    if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
    {
      ObscuredPrefs.SetInt("log_totalRacesSingle", ObscuredPrefs.GetInt("log_totalRacesSingle") + 1);
      // Single races count the quit as a started race and log the player level with a value of 0.
      GoogleAnalyticsV4.instance.LogEvent("Game Single", "Quit", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }

    // Reset last palette for next time
    GameManager.Instance.lastPalette = -1;

    // The mode is copied before the load, because the menu to restore is chosen after the level
    // change.
    GameManager.GameMode currentGameMode = GameManager.Instance.currentGameMode;

    // Load level async
    yield return this.StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.GetRandomRacetrack(), true, true, false));
    // The menu elements fade in only after the track load has finished and the loading screen has
    // closed.
    GameManager.Instance.CloseLoadingScreen(false);

    // Start menu stuff
    AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);

    // Fade in stuff
    if (currentGameMode == GameManager.GameMode.SingleRace)
    {
      GameManager.Instance.guiElements.topBar.FadeIn();
      GameManager.Instance.guiElements.bottomBar.FadeIn();
      GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
      GameManager.Instance.guiElements.effectsVignette.FadeIn();
      // The track scroller index is zero-based while lastTrackNumberPlayed is one-based, so track
      // 3 opens scroller item 2.
      GameManager.Instance.guiElements.scrollerSelectTrack.FadeIn(GameManager.Instance.lastTrackNumberPlayed - 1);
    }
    else if (currentGameMode == GameManager.GameMode.Challenge)
    {
      GameManager.Instance.guiElements.topBar.FadeIn();
      GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
      GameManager.Instance.guiElements.effectsVignette.FadeIn();
      GameManager.Instance.guiElements.challengeView.FadeIn();
    }
    else if (currentGameMode == GameManager.GameMode.Tournament)
    {
      GameManager.Instance.guiElements.topBar.FadeIn();
      GameManager.Instance.guiElements.effectsCheckboard.FadeIn();
      GameManager.Instance.guiElements.effectsVignette.FadeIn();
      GameManager.Instance.guiElements.tournamentView.FadeIn();
    }
  }

  /// <summary>
  /// Selects the restart.
  /// </summary>
  public void SelectRestart()
  {
    // Add a begin to the stats
    if (GameManager.Instance.currentGameMode == GameManager.GameMode.SingleRace)
    {
      // A restart counts as a new single race.
      ObscuredPrefs.SetInt("log_totalRacesSingle", ObscuredPrefs.GetInt("log_totalRacesSingle") + 1);
    }

    // Fade out stuff
    this.FadeOut();

    // Fade out ingame
    GameManager.Instance.guiElements.inGameView.FadeOut();

    // Load level async
    this.StartCoroutine("DoSelectRestart");
  }

  /// <summary>
  /// Saves player KMs.
  /// </summary>
  private void SavePlayerKMs()
  {
    // Send last save KM's to server
    GameObject player = GameObject.Find("Car_HUMAN");
    // This needs an object named Car_HUMAN with a CarBehavior in the scene; both the exit and
    // restart paths call here before the level changes.
    CarBehavior carBehaviorScript = player.GetComponent<CarBehavior>();
    carBehaviorScript.SaveKMs();

    // Add km's to total
    if (GameManager.Instance.currentGameMode == GameManager.GameMode.Tournament)
    {
      // Tournament kilometres are stamped with the current time, then a login is run on
      // BackendManager so the coroutine survives the scene change.
      GameObject.Find("StartGrid").GetComponent<RaceManager>().UpdateTourKMs(TimeManager.Instance.GetTimestamp());

      // Refresh ticker
      BackendManager.Instance.StartCoroutine(BackendManager.Instance.NET_Login(false, false));
    }
  }

  /// <summary>
  /// Do select restart.
  /// </summary>
  private IEnumerator DoSelectRestart()
  {
    // Save player KM's
    this.SavePlayerKMs();

    // Send log
    LogManager.Instance.SendLog(false, true, false);

    // Play SFX
    AkSoundEngine.PostEvent("pause_end", GameManager.Instance.gameObject);
    AkSoundEngine.PostEvent("restart", GameManager.Instance.gameObject);

    // Load level async
    yield return this.StartCoroutine(GameManager.Instance.DoLoadLevel(GameManager.Instance.selectedTrack.trackID, false, true, true));
    // Restart loads the selected track again rather than a random one, and the race view reopens
    // at its Begin state.
    GameManager.Instance.CloseLoadingScreen(true);

    // Fade in elements
    GUIScreenRace singleRace = GameManager.Instance.guiElements.singleRaceView;
    singleRace.viewMode = GUIScreenRace.ViewMode.Begin;
    singleRace.FadeIn();

    // Update last track variable
    GameManager.Instance.lastTrackNumberPlayed = GameManager.Instance.selectedTrack.trackNumber;

    // Start environment sound
    AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
  }

  /// <summary>
  /// Selects the continue.
  /// </summary>
  public void SelectContinue()
  {
    // Confirm and exit pause
    this.StartCoroutine("DoSelectContinue");
  }

  /// <summary>
  /// The pause ends only after the fade has had its full duration. The wait counts real seconds,
  /// presumably because the game is paused.
  /// </summary>
  private IEnumerator DoSelectContinue()
  {
    // Fade out
    this.FadeOut();

    // Active delay
    yield return this.StartCoroutine(GameManager.Instance.WaitForRealSeconds(this.animator.time));

    // Exit pause
    GameManager.Instance.pauseManager.ExitPause();

    // Play SFX
    AkSoundEngine.PostEvent("pause_end", GameManager.Instance.gameObject);
  }

  /// <summary>
  /// Fades in this instance.
  /// </summary>
  public void FadeIn()
  {
    // Handle restart button
    if (GameManager.Instance.currentGameMode == GameManager.GameMode.Challenge)
    {
      // Challenges cannot be restarted, so the restart button is hidden and the player can only
      // continue or retire.
      this.restartButton.SetActive(false);
    }
    else
    {
      this.restartButton.SetActive(true);
    }

    // Fade in
    this.animationHandle.SetActive(true);
    this.animator.DoFadeIn();
  }

  /// <summary>
  /// Fades out this instance.
  /// </summary>
  public void FadeOut()
  {
    // Fade out
    this.animator.DoFadeOut();
  }

  #endregion
}
