#region Using Directives

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

#endregion

/// <summary>
/// Intro screen shown over the loading panel after start-up, and again by GUIBarTop.SelectHome.
/// Its play button starts the tutorial race on the first run and opens the main menu otherwise.
/// </summary>
public class GUIIntro : MonoBehaviour {

  #region Fields

  private GameObject animationHandle;

  /// <summary>
  /// The animator.
  /// </summary>
  private GUIAnimator animator;

  /// <summary>
  /// The buttons' animator (an object under AnimationHandle); they appear after the splash.
  /// </summary>
  public GUIAnimator buttonsAnimator;

  // Texts
  [Header("Texts")]
  public Text textPlay;
  public Text textSettings;

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Initializes this instance.
  /// </summary>
  private void Awake()
  {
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
    this.textPlay.text = LanguageManager.Instance.GetLocalizedString("go").ToUpper();
    this.textSettings.text = LanguageManager.Instance.GetLocalizedString("settings").ToUpper();
  }

  /// <summary>
  /// Shows the screen at once without its buttons (start-up, under the splash).
  /// </summary>
  public void ForceOpen()
  {
    this.animationHandle.SetActive(true);
    this.animator.SetTarget();
    this.buttonsAnimator.SetIn();
  }

  /// <summary>
  /// Fades in the buttons.
  /// </summary>
  public void FadeInButtons()
  {
    this.buttonsAnimator.DoFadeIn();
  }

  /// <summary>
  /// Fades in this instance with its buttons (back from the main menu).
  /// </summary>
  public void FadeIn()
  {
    this.animationHandle.SetActive(true);
    this.animator.DoFadeIn();
    this.buttonsAnimator.DoFadeIn();
  }

  /// <summary>
  /// Fades out this instance.
  /// </summary>
  private void FadeOut()
  {
    this.animator.DoFadeOut();
  }

  /// <summary>
  /// The play button. First run: the tutorial pages, then the tutorial race on the track loaded at
  /// start-up. Otherwise the main menu, the way back of GUIBarTop.SelectHome.
  /// </summary>
  public void SelectPlay()
  {
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    this.FadeOut();

    if (ObscuredPrefs.GetInt("tutorial_firstTime") == 0)
    {
      GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_1"), LanguageManager.Instance.GetLocalizedString("pr_tut_intro_2"), GameManager.Instance.tutorialRace, string.Empty);
      GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_3"), LanguageManager.Instance.GetLocalizedString("pr_tut_intro_4"), GameManager.Instance.tutorialAcceleration, string.Empty);
      GameManager.Instance.guiElements.infoView.AddPageTextImage(LanguageManager.Instance.GetLocalizedString("pr_tut_intro_5"), LanguageManager.Instance.GetLocalizedString("pr_tut_intro_6"), GameManager.Instance.tutorialBrake, LanguageManager.Instance.GetLocalizedString("ok"));
      // Runs on GameManager, which stays active while this screen is hidden.
      GameManager.Instance.guiElements.infoView.Init(GUIInfo.Character.Mechanic, delegate {
        GameManager.Instance.StartCoroutine(this.BeginTutorialRace());
      });
    }
    else
    {
      GameManager.Instance.CloseLoadingScreen(true);
      GameManager.Instance.guiElements.scrollerMainMenu.FadeIn();

      // A new day, numbered as the slot saves it, resets the coin price and gives the daily spin.
      System.DateTime today = TimeManager.Instance.GetDateTime();
      string currentDay = (today.Year * 365 + today.DayOfYear).ToString();
      if (ObscuredPrefs.GetString("slot_playDays") != currentDay)
      {
        ObscuredPrefs.SetString("slot_playDays", currentDay);
        ObscuredPrefs.SetInt("slot_coinsToday", 0);
        ObscuredPrefs.SetInt("slot_spins", ObscuredPrefs.GetInt("slot_spins") + 1);
        GameManager.Instance.guiElements.shopView.FadeIn(true);
      }
    }
  }

  /// <summary>
  /// As GameManager.RestartTutorialRace, without reloading the track.
  /// </summary>
  private IEnumerator BeginTutorialRace()
  {
    GameManager.Instance.CloseLoadingScreen(true);
    AkSoundEngine.PostEvent("environment_on", GameManager.Instance.gameObject);
    yield return new WaitForSeconds(1);
    GameObject.Find("StartGrid").GetComponent<RaceManager>().BeginRace();
  }

  /// <summary>
  /// The settings button; the options screen closes back to this one.
  /// </summary>
  public void SelectSettings()
  {
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    GameManager.Instance.guiElements.optionsView.FadeIn();
  }

  #endregion
}
