/*
 * Drives one scenery bubble in a selection list. PrepareBubble works out from the stored star
 * total and two unlock overrides whether the scenery is locked. It then tints the bubble and loads
 * either the main page or the locked page into its page manager. SelectThis later passes an
 * unlocked scenery to GameManager and the scenery scroller. Stored values are read and written
 * through ObscuredPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ITEMScenery : MonoBehaviour {

	[Header("Object references")]
	public GUIItemPageManager pageManager;
	public Text title;
	public Image bubbleBG;
	public Image background;
	public Image foreground;
	public Image shadow;
	public Sprite icon;

	[HideInInspector]
	public Color backgroundColor;
	[HideInInspector]
	public Color foregroundColor;

	[Header("Scenery data")]
	public ObscuredString sceneryID = "100";
	public ObscuredString sceneryName = "Scenery";
	public ObscuredInt sceneryNumber = 1;
	
	[Header("Reward prizes")]
	public ObscuredInt sceneryFirstPrize = 100;
	public ObscuredInt scenerySecondPrize = 50;
	public ObscuredInt sceneryThirdPrize = 25;
	
	[Header("Unlock conditions")]
	public ObscuredInt starsNeeded = 30;
	[HideInInspector]
	public ObscuredBool locked = true;

	public void PrepareBubble () {
		Localize ();
		// Check if player has stars to unlock
		int starsAvailable = ObscuredPrefs.GetInt ("user_stars");
		// The stored total meets the threshold inclusively: 30 stars with starsNeeded 30 unlocks
		// the scenery.
		if (starsAvailable >= starsNeeded) {
			locked = false;
		} else {
			locked = true;
		}
		// Overrides
		if (ObscuredPrefs.GetInt ("scn_all_unlocked") == 1) {
			locked = false;
		}
		if (GameManager.Instance.unlockAll) {
			locked = false;
		}
		// Apply locked look if needed
		if (!locked) {
			bubbleBG.color = Color.white;
			background.color = backgroundColor;
			foreground.color = foregroundColor;

			// Logo and ID are set on the loaded page before Init, so Init can use them.
			PAGESceneryMain sceneryMain = pageManager.LoadFirstPage ("Page_SceneryMain").GetComponent<PAGESceneryMain> ();
			sceneryMain.sceneryLogo.sprite = icon;

			sceneryMain.sceneryID = sceneryID;
			sceneryMain.Init ();
			// Records the single-race count at the moment scenery 200 to 500 is first seen
			// unlocked; a stored 0 counts as not yet recorded and is written again on later calls.
			switch ((string)sceneryID) {
			case "200":
				if (ObscuredPrefs.GetInt ("log_unlockedScn2") == 0) {
					ObscuredPrefs.SetInt ("log_unlockedScn2", ObscuredPrefs.GetInt ("log_totalRacesSingle"));
				}
				break;
			case "300":
				if (ObscuredPrefs.GetInt ("log_unlockedScn3") == 0) {
					ObscuredPrefs.SetInt ("log_unlockedScn3", ObscuredPrefs.GetInt ("log_totalRacesSingle"));
				}
				break;
			case "400":
				if (ObscuredPrefs.GetInt ("log_unlockedScn4") == 0) {
					ObscuredPrefs.SetInt ("log_unlockedScn4", ObscuredPrefs.GetInt ("log_totalRacesSingle"));
				}
				break;
			case "500":
				if (ObscuredPrefs.GetInt ("log_unlockedScn5") == 0) {
					ObscuredPrefs.SetInt ("log_unlockedScn5", ObscuredPrefs.GetInt ("log_totalRacesSingle"));
				}
				break;
			}
		} else {
			// The locked look greys the bubble and halves the colors, so background (0.8, 0.4,
			// 0.2) becomes (0.4, 0.2, 0.1, 1).
			bubbleBG.color = new Color (0.5f, 0.5f, 0.5f, 1);
			background.color = new Color (backgroundColor.r / 2, backgroundColor.g / 2, backgroundColor.b / 2, 1);
			foreground.color = new Color (foregroundColor.r / 2, foregroundColor.g / 2, foregroundColor.b / 2, 1);
			
			PAGESceneryLocked sceneryLocked = pageManager.LoadFirstPage ("Page_SceneryLocked").GetComponent<PAGESceneryLocked> ();
			// Shows the threshold after a slash, for example "/30".
			sceneryLocked.sceneryUnlockStars.text = "/" + starsNeeded;
			sceneryLocked.Init ();
		}
	}

	// Localization
	private void Localize () {
		// sceneryName is used as the lookup key, so the title shows the localized text rather than
		// the raw name.
		title.text = LanguageManager.Instance.GetLocalizedString (sceneryName);
	}

	public void SelectThis () {

		// The click sound is posted before the lock check, so locked bubbles still click.
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);

		if (locked) {
			return;
		}

		// Set the current scenery
		GameManager.Instance.selectedScenery = this;

		GameManager.Instance.guiElements.scrollerSelectScenery.SelectScenery (sceneryID);
	}

	private void RevertToLocked () {
		// Unlike PrepareBubble, this pushes the locked page with a downward transition instead of
		// loading it as the first page.
		PAGESceneryLocked sceneryLocked = pageManager.LoadNewPage ("Page_SceneryLocked", GUIItemPageManager.TransitionDirection.Down).GetComponent<PAGESceneryLocked> ();
		sceneryLocked.sceneryUnlockStars.text = "/" + starsNeeded;
		sceneryLocked.Init ();
	}
}
