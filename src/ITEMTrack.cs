/*
 * Drives one track bubble. PrepareBubble unlocks the first track of a scenery, or any track whose
 * predecessor in the same scenery has at least one stored star. It also unlocks tracks through
 * global, per-scenery or GameManager overrides. It then tints the bubble and loads the main or
 * locked page. SelectThis passes an unlocked track, and its sequential number, to GameManager and
 * the track scroller.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ITEMTrack : MonoBehaviour {

	[Header("Object references")]
	public GUIItemPageManager pageManager;
	public Text title;
	public Image bubbleBG;
	public Image background;
	public Image foreground;
	public Image shadow;

	[Header("Sprite references")]
	public Sprite starOn;
	public Sprite starOff;

	[HideInInspector]
	public Color backgroundColor;
	[HideInInspector]
	public Color foregroundColor;

	[Header("Track data")]
	public ObscuredString trackID = "101";
	public ObscuredString trackName = "Racetrack";
	public ObscuredString sceneryID = "100";
	public ObscuredInt trackNumber = 1;
	public ObscuredInt trackSequential = 1;
	public ObscuredInt trackLaps = 3;
	// Lap counts with a name: one lap on an open (point-to-point) track.
	public static class TrackLaps { public const int OneLapOneWay = 1; }
	public ObscuredInt trackOpponents = 3;
	public ObscuredInt trackMusic = 0;
	public ObscuredInt trackAmbient = 0;
	public ObscuredFloat minimumValidTime = 999999f;

	[HideInInspector]
	public ObscuredBool locked = true;

	public void PrepareBubble () {
		title.text = trackName;
		if (trackNumber == 1) {
			locked = false;
		} else {
			// Example: track 3 of scenery "100" unlocks when the available track with trackNumber
			// 2 and sceneryID "100" has trk_<its trackID>_stars of 1 or more.
			foreach (ITEMTrack a in GameManager.Instance.availableTracks) {
				if (a.trackNumber == (trackNumber - 1) && (a.sceneryID == sceneryID)) {
					if (ObscuredPrefs.GetInt ("trk_" + a.trackID + "_stars") >= 1) {
						locked = false;
						break;
					}
				}
			}
		}
		// Overrides
		if ((ObscuredPrefs.GetInt ("scn_all_unlocked") == 1) || (ObscuredPrefs.GetInt ("scn_" + sceneryID + "_unlocked") == 1)) {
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
			
			// The page number shown is trackSequential, not trackNumber; the stored stars are
			// passed in before Init.
			PAGETrackMain trackPage = pageManager.LoadFirstPage ("Page_TrackMain").GetComponent<PAGETrackMain> ();
			trackPage.trackNumber.text = trackSequential.ToString ();
			trackPage.trackStars = ObscuredPrefs.GetInt ("trk_" + trackID + "_stars");
			trackPage.Init ();
		} else {
			// Same locked look as scenery bubbles: grey bubble and colors halved per channel at
			// full alpha.
			bubbleBG.color = new Color (0.5f, 0.5f, 0.5f, 1);
			background.color = new Color (backgroundColor.r / 2, backgroundColor.g / 2, backgroundColor.b / 2, 1);
			foreground.color = new Color (foregroundColor.r / 2, foregroundColor.g / 2, foregroundColor.b / 2, 1);
			pageManager.LoadFirstPage ("Page_TrackLocked");
		}
	}

	public void SelectThis () {

		// The sound is posted before the lock check, so locked bubbles still click.
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);

		if (locked) {
			return;
		}

		// Set the current track
		GameManager.Instance.selectedTrack = this;
		// Stores trackSequential, the same value shown on the track page.
		GameManager.Instance.lastTrackNumberPlayed = trackSequential;

		GameManager.Instance.guiElements.scrollerSelectTrack.SelectTrack ();
	}

	private void RevertToLocked () {
		pageManager.LoadNewPage ("Page_TrackLocked", GUIItemPageManager.TransitionDirection.Down);
	}
}
