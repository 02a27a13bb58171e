/*
 * Drives the settings screen: music and sound toggles, cycling choices for language, graphics
 * quality and length units, and buttons that open external pages. Every setting is stored in
 * ObscuredPrefs. Each toggle or cycle method writes the new value there and then refreshes the
 * matching sprite or label, and SetupScreen rereads all of them when FadeIn opens the screen.
 * FadeIn also records the graphics quality so that Close, reached from a button or from the Escape
 * key in Update, can tell whether it changed. Only when it changed does DoClose show a wait popup
 * and apply the new quality level before fading out.
 */
#region Using Directives

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

#endregion

/// <summary>
/// GUI screen for the options.
/// </summary>
public class GUIScreenOptions : MonoBehaviour {

  #region Fields

  // Switch sprites
  [Header("Switch sprites")]
  public Sprite switchOn;
  public Sprite switchOff;

  /// <summary>
  /// Which sprite each image shows follows the stored prefs value: 1 shows switchOn, and any other
  /// value, including an unset key, shows switchOff.
  /// </summary>
  [Header("Switch image elements")]
  public Image bgmSwitch;
  public Image sfxSwitch;

  // Text elements
  [Header("Text elements")]
  public Text languageText;
  /// <summary>
  /// Filled by SetQualityLabel from settings_graphicQuality, which is expected to be in the range 0
  /// to 4.
  /// </summary>
  public Text qualityText;
  /// <summary>
  /// Filled by SetUnitsLabel, which shows kilometers only when settings_miles is exactly 0 and
  /// miles for any other value.
  /// </summary>
  public Text lengthText;

  [Header("Restore button")]
  public GameObject restoreButton;

  // Texts
  [Header("Localizable text")]
  public Text textTitleSettings;
  public Text textVersion;
  public Text textMusic;
  public Text textSound;
  public Text textLanguage;
  public Text textQuality;
  public Text textUnits;
  public Text textRestore;
  public Text textRestoreButton;
  public Text textPrivacy;
  public Text textView;
  public Text textContact;
  public Text textGo;

  // Animator
  private CanvasGroup group;
  private GameObject animationHandle;
  private GUIAnimator animator;

  /// <summary>
  /// Graphics quality as it stood when FadeIn last ran, kept so that DoClose can tell whether the
  /// player changed it while the screen was open.
  /// </summary>
  private int currentQuality;

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// Initialize this instance.
  /// </summary>
  private void Awake()
  {
    // Handles setup
    this.animationHandle = this.transform.FindChild("AnimationHandle").gameObject;
    // Update reads the animator every frame, so a missing AnimationHandle child or GUIAnimator
    // shows up as errors there as well as here.
    this.animator = this.animationHandle.GetComponent<GUIAnimator>();

    // Disable restore button for now
    Destroy(this.restoreButton);
  }

  /// <summary>
  /// Localize this instance.
  /// </summary>
  private void Start()
  {
    // Only the static texts and the three value labels are set here; the switch sprites are not
    // set until SetupScreen runs from FadeIn.
    this.Localize();
  }

  #endregion

  #region Methods

  /// <summary>
  /// Localize this instance.
  /// </summary>
  private void Localize()
  {
    this.textTitleSettings.text = LanguageManager.Instance.GetLocalizedString("settings").ToUpper();
    // The localized string is a format template, and GameManager's versionCode is substituted into
    // it.
    this.textVersion.text = string.Format(LanguageManager.Instance.GetLocalizedString("pr_settings_version_1p"), GameManager.Instance.versionCode);
    this.textMusic.text = LanguageManager.Instance.GetLocalizedString("music").ToUpper();
    this.textSound.text = LanguageManager.Instance.GetLocalizedString("audio_effects").ToUpper();
    this.textLanguage.text = LanguageManager.Instance.GetLocalizedString("language").ToUpper();
    this.textQuality.text = LanguageManager.Instance.GetLocalizedString("pr_settings_quality").ToUpper();
    this.textUnits.text = LanguageManager.Instance.GetLocalizedString("pr_settings_unit").ToUpper();
    this.textPrivacy.text = LanguageManager.Instance.GetLocalizedString("pr_settings_privacy").ToUpper();
    this.textView.text = LanguageManager.Instance.GetLocalizedString("pr_settings_view").ToUpper();
    this.textContact.text = LanguageManager.Instance.GetLocalizedString("contact_us").ToUpper();
    this.textGo.text = LanguageManager.Instance.GetLocalizedString("go").ToUpper();

    // Setup language labels
    this.SetLanguageLabel();

    // Setup quality labels
    this.SetQualityLabel();

    // Setup units label
    this.SetUnitsLabel();
  }

  /// <summary>
  /// Setups the screen.
  /// </summary>
  private void SetupScreen()
  {
    // Setup BGM
    if (ObscuredPrefs.GetInt("settings_music") == 1)
    {
      // SetupScreen only mirrors the stored values onto the UI and posts no sound events, so
      // reopening the screen does not toggle any audio.
      this.bgmSwitch.sprite = this.switchOn;
    }
    else
    {
      this.bgmSwitch.sprite = this.switchOff;
    }

    // Setup SFX
    if (ObscuredPrefs.GetInt("settings_sound") == 1)
    {
      this.sfxSwitch.sprite = this.switchOn;
    }
    else
    {
      this.sfxSwitch.sprite = this.switchOff;
    }

    // Setup language labels
    this.SetLanguageLabel();

    // Setup quality labels
    this.SetQualityLabel();

    // Setup units label
    this.SetUnitsLabel();
  }

  /// <summary>
  /// Switchs the BGM.
  /// </summary>
  public void SwitchBGM()
  {
    // The click sound is posted before the setting flips, so it plays even when music is being
    // turned off.
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    // The stored value flips between 0 and 1. An unset or unexpected value counts as off, so the
    // first press stores 1 and posts bgm_on.
    if (ObscuredPrefs.GetInt("settings_music") == 1)
    {
      this.bgmSwitch.sprite = this.switchOff;
      ObscuredPrefs.SetInt("settings_music", 0);
      AkSoundEngine.PostEvent("bgm_off", GameManager.Instance.gameObject);
    }
    else
    {
      this.bgmSwitch.sprite = this.switchOn;
      ObscuredPrefs.SetInt("settings_music", 1);
      AkSoundEngine.PostEvent("bgm_on", GameManager.Instance.gameObject);
    }
  }

  /// <summary>
  /// Switchs the SFX.
  /// </summary>
  public void SwitchSFX()
  {
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    // Same flip as SwitchBGM, but when sound is turned on, an environment_off event is posted as
    // well as sfx_on.
    if (ObscuredPrefs.GetInt("settings_sound") == 1)
    {
      this.sfxSwitch.sprite = this.switchOff;
      ObscuredPrefs.SetInt("settings_sound", 0);
      AkSoundEngine.PostEvent("sfx_off", GameManager.Instance.gameObject);
    }
    else
    {
      this.sfxSwitch.sprite = this.switchOn;
      ObscuredPrefs.SetInt("settings_sound", 1);
      AkSoundEngine.PostEvent("sfx_on", GameManager.Instance.gameObject);
      AkSoundEngine.PostEvent("environment_off", GameManager.Instance.gameObject);
    }
  }

  /// <summary>
  /// Switchs the language.
  /// </summary>
  public void SwitchLanguage()
  {
    // The language rotates in a fixed order: en, de, fr, es, it, ru, zh, ja, then back to en. A
    // stored code outside this list matches no case and is left unchanged.
    switch (ObscuredPrefs.GetString("settings_language"))
    {
      case "en":
        ObscuredPrefs.SetString("settings_language","de");
        break;

      case "de":
        ObscuredPrefs.SetString("settings_language","fr");
        break;

      case "fr":
        ObscuredPrefs.SetString("settings_language","es");
        break;

      case "es":
        ObscuredPrefs.SetString("settings_language","it");
        break;

      case "it":
        ObscuredPrefs.SetString("settings_language","ru");
        break;

      case "ru":
        ObscuredPrefs.SetString("settings_language","zh");
        break;

      case "zh":
        ObscuredPrefs.SetString("settings_language","ja");
        break;

      case "ja":
        ObscuredPrefs.SetString("settings_language","en");
        break;
    }

    // Setup language labels
    this.SetLanguageLabel();

    // Set new language
    LanguageManager.Instance.SetLanguage();

  }

  /// <summary>
  /// Switchs the quality.
  /// </summary>
  public void SwitchGraphicsQuality()
  {
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    // The quality cycles 0, 1, 2, 3, 4 and then back to 0. A value outside 0 to 4 matches no case,
    // so it is not changed and the label is not updated.
    switch (ObscuredPrefs.GetInt("settings_graphicQuality"))
    {
      case 0:
        ObscuredPrefs.SetInt("settings_graphicQuality",1);
        break;

      case 1:
        ObscuredPrefs.SetInt("settings_graphicQuality",2);
        break;

      case 2:
        ObscuredPrefs.SetInt("settings_graphicQuality",3);
        break;
          
      case 3:
        ObscuredPrefs.SetInt("settings_graphicQuality",4);
        break;

      case 4:
        ObscuredPrefs.SetInt("settings_graphicQuality",0);
        break;
    }

    // Setup quality labels
    this.SetQualityLabel();
  }

  /// <summary>
  /// Switchs the length unit.
  /// </summary>
  public void SwitchLengthUnit()
  {
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);

    // Switch units
    if (ObscuredPrefs.GetInt("settings_miles") == 1)
    {
      // Only a stored 1 is switched to 0; any other value becomes 1.
      ObscuredPrefs.SetInt("settings_miles", 0);
    }
    else
    {
      ObscuredPrefs.SetInt("settings_miles", 1);
    }

    // Setup units label
    this.SetUnitsLabel();
  }

  /// <summary>
  /// Selects the restore transactions.
  /// </summary>
  public void SelectRestoreTransactions()
  {
    PurchaseManager.Instance.RestorePurchases();
  }

  /// <summary>
  /// Selects the privacy policy.
  /// </summary>
  public void SelectPrivacyPolicy()
  {
    Application.OpenURL("http://www.studio.example/privacy-policy");
  }

  /// <summary>
  /// Selects the contact us.
  /// </summary>
  public void SelectContactUs()
  {
    Application.OpenURL("http://www.studio.example/contact-us/");
  }

  #endregion

  #region Private methods

  /// <summary>
  /// Sets the graphics quality label.
  /// </summary>
  private void SetQualityLabel()
  {
    // There is no default case, so an out-of-range value leaves the label showing its previous
    // text.
    switch (ObscuredPrefs.GetInt("settings_graphicQuality"))
    {
      case 0:
        this.qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_low").ToUpper();
        break;
      
      case 1:
        this.qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_simple").ToUpper();
        break;
      
      case 2:
        this.qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_medium").ToUpper();
        break;
      
      case 3:
        this.qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_high").ToUpper();
        break;

      case 4:
        this.qualityText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_super").ToUpper();
        break;
    }
  }

  /// <summary>
  /// Sets the language label.
  /// </summary>
  private void SetLanguageLabel()
  {
    // The lookup key is built from the stored code; for example, "de" gives "language_name_de".
    this.languageText.text = LanguageManager.Instance.GetLocalizedString("language_name_" + ObscuredPrefs.GetString("settings_language")).ToUpper();
  }

  /// <summary>
  /// Sets the units label.
  /// </summary>
  private void SetUnitsLabel()
  {
    // For example, a stored 2 shows miles here, and the next SwitchLengthUnit stores 1, so the
    // label still shows miles.
    if (ObscuredPrefs.GetInt("settings_miles") == 0)
    {
      this.lengthText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_kilometers").ToUpper();
    }
    else
    {
      this.lengthText.text = LanguageManager.Instance.GetLocalizedString("pr_settings_miles").ToUpper();
    }
  }

  #endregion

  #region Public methods

  /// <summary>
  /// Fades in this instance.
  /// </summary>
  public void FadeIn()
  {
    // Classic elements setup
    GameManager.Instance.guiElements.topBar.FadeOut();
    GameManager.Instance.guiElements.bottomBar.FadeOut();
    GameManager.Instance.guiElements.effectsBGWindow.FadeIn();
    // The last opened page may be null, in which case the screen opens with no page to fade out.
    if (GameManager.Instance.guiElements.lastOpenedPage != null)
    {
      GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeOut", SendMessageOptions.DontRequireReceiver);
    }

    // Fade in
    this.animationHandle.SetActive(true);
    // The animation handle is activated before DoFadeIn, and Update's back-button check also
    // depends on it being active in the hierarchy.
    this.animator.DoFadeIn();

    // Setup screen
    this.SetupScreen();

    // Track settings
    this.currentQuality = ObscuredPrefs.GetInt("settings_graphicQuality");
  }

  /// <summary>
  /// Close this instance.
  /// </summary>
  public void Close()
  {
    // The coroutine is started by its method name, so renaming DoClose breaks closing the screen
    // without any compile error.
    this.StartCoroutine("DoClose");
  }

  private IEnumerator DoClose()
  {
    AkSoundEngine.PostEvent("click_play", GameManager.Instance.gameObject);
    int newQuality = ObscuredPrefs.GetInt("settings_graphicQuality");

    // The quality that the options buttons wrote to prefs is compared with the snapshot from
    // FadeIn. Only a change pays the cost of the popup and the graphics refresh; otherwise the
    // screen fades out at once.
    if (this.currentQuality != newQuality)
    {
      // Show popup
      GameManager.Instance.guiElements.customPopup.Init(LanguageManager.Instance.GetLocalizedString("pr_label_pleasewait"), false);

      // This pause, the 1.5 second wait after the refresh and the 0.3 second wait after closing
      // the popup add up to 2.4 seconds before the screen fades out. WaitForSeconds runs on scaled
      // time, so a time scale of zero would stall it.
      yield return new WaitForSeconds(0.6f);

      // Apply settings
      QualitySettings.SetQualityLevel(newQuality);

      // Apply graphics
      GameManager.Instance.SetupGraphics();
      // UpdateGraphicElements runs on GameManager rather than on this screen, so it keeps running
      // even after this screen fades out.
      GameManager.Instance.StartCoroutine(GameManager.Instance.UpdateGraphicElements());

      yield return new WaitForSeconds(1.5f);

      // Close popup
      GameManager.Instance.guiElements.customPopup.FadeOut();
      
      yield return new WaitForSeconds(0.3f);

      // Fade out
      this.FadeOut();
    }
    else
    {
      // Fade out
      this.FadeOut();
    }

  }

  /// <summary>
  /// Fades out this instance.
  /// </summary>
  public void FadeOut()
  {
    // Classic elements setup
    if (GameManager.Instance.guiElements.lastOpenedPage != null)
    {
      // This undoes FadeIn by bringing the previous page back and hiding the effects window.
      GameManager.Instance.guiElements.lastOpenedPage.SendMessage("FadeIn", SendMessageOptions.DontRequireReceiver);
    }
    GameManager.Instance.guiElements.effectsBGWindow.FadeOut();

    // Fade out
    this.animator.DoFadeOut();
  }

  #endregion

  #region Private methods, designed by Unity

  /// <summary>
  /// This function is called every frame, if the MonoBehaviour is enabled.
  /// </summary>
  private void Update()
  {
    // Check for back button and conditions
    if (this.animator.gameObject.activeInHierarchy && this.animator.animStatus == GUIAnimator.AnimStatus.IdleTarget && Input.GetKeyDown(KeyCode.Escape) && !GameManager.Instance.guiElements.inputBlocker.activeSelf)
    {
      // Escape is acted on only while the screen is fully shown and the input blocker is inactive,
      // so a half-finished fade or an open popup ignores the back button.
      this.Close();
    }
  }

  #endregion
}
