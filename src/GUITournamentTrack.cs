/*
 * Shows one track bubble in the tournament view. Init looks up the track by ID, colors the bubble
 * by a 1 to 12 value and shows the player's time. PressThis hands the stored ID and index to the
 * tournament view.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class GUITournamentTrack : MonoBehaviour
{
	public Image bubbleBG;
	public Image bubbleFG;
	public Image bubbleShadow;
	public Text bestTimeText;
	public Text playerTimeText;
	public Text trackNumber;
	public int index;
	
	public GUIItemPageManager pageManager;
	
	public ObscuredString _trackID;
	
	public void Init(string trackID, int color, int trackIndex){
		//Set reference to track prefab object
		ITEMTrack selectedTour = null;
		// The loop doesn't stop at a match, so the last track with that ID wins. The found track
		// stays as GameManager's selected track after Init returns.
		foreach(ITEMTrack i in GameManager.Instance.availableTracks){
			if(i.trackID == trackID){
				selectedTour = i;
			}
		}
		GameManager.Instance.selectedTrack = selectedTour;
		
		//TourID
		_trackID = trackID;
		
		//Set track bubble details
		bubbleFG.sprite = GameManager.Instance.selectedTrack.foreground.sprite;
		bubbleShadow.sprite = GameManager.Instance.selectedTrack.shadow.sprite;
		ColorizeByValue(color);
		
		// Display player's best time on this track
		trackNumber.text = GameManager.Instance.selectedTrack.trackSequential.ToString();
		float pTime = GameManager.Instance.GetPlayerTimeForTournamentTrackId(trackID.ToString());

		// A time of zero or less leaves the text as set in the scene. The time is still appended
		// to tourTimes, so that list follows the order of Init calls.
		if(pTime > 0){
			playerTimeText.text = GameManager.Instance.ConvertSecondsToTime(pTime);
		}
		GameManager.Instance.guiElements.singleRaceView.tourTimes.Add(pTime);

		index = trackIndex;
	}
	
	public void PressThis(){
        GameManager.Instance.guiElements.tournamentView.SelectTrack(_trackID, index);
	}
	

	//Set background color according to the track's rank %
	public void ColorizeByValue(int colorValue){
		// Values outside 1 to 12 keep the current colors, which are still copied to singleRaceView
		// below.
		switch (colorValue){
			case 1:
				bubbleBG.color = RGB(158,152,121);
				bubbleFG.color = RGB(229,227,211);
				break;
			case 2:
				bubbleBG.color = RGB(173,104,5);
				bubbleFG.color = RGB(254,191,0);
				break;
			case 3:
				bubbleBG.color = RGB(1,127,1);
				bubbleFG.color = RGB(168,255,0);
				break;
			case 4:
				bubbleBG.color = RGB(0,118,83);
				bubbleFG.color = RGB(0,254,120);
				break;
			case 5:
				bubbleBG.color = RGB(29,94,203);
				bubbleFG.color = RGB(72,168,249);
				break;
			case 6:
				bubbleBG.color = RGB(67,76,162);
				bubbleFG.color = RGB(168,176,255);
				break;
			case 7:
				bubbleBG.color = RGB(107,10,130);
				bubbleFG.color = RGB(212,32,255);
				break;
			case 8:
				bubbleBG.color = RGB(135,0,61);
				bubbleFG.color = RGB(0,99,113);
				break;
			case 9:
				bubbleBG.color = RGB(162,0,0);
				bubbleFG.color = RGB(99,0,0);
				break;
			case 10: 
				bubbleBG.color = RGB(45,43,43);
				bubbleFG.color = RGB(140,137,135);
				break;
			case 11:
				bubbleBG.color = RGB(117,101,93);
				bubbleFG.color = RGB(194,171,150);
				break;
			case 12:
				bubbleBG.color = RGB(29,135,0);
				bubbleFG.color = RGB(0,255,108);
				break;
		}
		GameManager.Instance.guiElements.singleRaceView.bgColorTour = bubbleBG.color;
		GameManager.Instance.guiElements.singleRaceView.fgColorTour = bubbleFG.color;
	}
	
	public Color RGB(int R, int G, int B){
		R = Mathf.Clamp(R,0,256);
		G = Mathf.Clamp(G,0,256);
		B = Mathf.Clamp(B,0,256);
		// Converts 0 to 255 channels to Unity's 0 to 1 range, so 158 becomes about 0.62; alpha is
		// always opaque.
		return new Color(R/255f, G/255f, B/255f, 1f);
	}
}
