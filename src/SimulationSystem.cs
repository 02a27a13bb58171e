/*
 * Runs automated races, 20 attempts per track over tracks 101–110, 201–210, 301–310, 401–410 and
 * 501–510, and appends each attempt's minimum, average and maximum finish times to totalText.
 * Control loops from StartSimulation through LoadNewTrack, the race start, Arrived for each car,
 * EndCurrentSimulation and StartNewSimulation back to LoadNewTrack. A 240 s timeout ends a race
 * that does not finish. currentSimulationFinished makes sure each race ends only once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class SimulationSystem : MonoBehaviour
{
	public int cars = 50;
	public ArrayList times = new ArrayList();
	bool currentSimulationFinished;
	
	int selectedTrackID = 101;
	string totalText;
	[HideInInspector]public int attempt;
	int arrivedCars;

	//CALLED BY MAIN MENU PLAY BUTTON
	public void StartSimulation ()
	{
		GameManager.Instance.guiElements.scrollerMainMenu.FadeOut();
		GameManager.Instance.guiElements.topBar.FadeOut();
		GameManager.Instance.guiElements.bottomBar.FadeOut();
		GameManager.Instance.guiElements.inputBlocker.SetActive(true);
		
		AkSoundEngine.PostEvent("menu_end", GameManager.Instance.gameObject);
		GameManager.Instance.currentGameMode = GameManager.GameMode.Simulation;

		selectedTrackID = 101;
		attempt = 0;
		totalText = string.Empty;
		StartCoroutine("LoadNewTrack");
	}
	
	IEnumerator LoadNewTrack ()
	{
		foreach (ITEMTrack track in GameManager.Instance.availableTracks)
		{
			if (track.trackID == selectedTrackID.ToString())
			{
				GameManager.Instance.selectedTrack = track;
				break;
			}
		}
		
		// The level loads first; the loading panel fades and a one-second wait passes before the
		// race begins.
		yield return StartCoroutine(GameManager.Instance.DoLoadLevel(selectedTrackID.ToString(), false, true, true));
		
		GameManager.Instance.guiElements.loadingPanel.FadeOutLeft();

		arrivedCars = 0;

		yield return new WaitForSeconds(1f);

		currentSimulationFinished = false;
		GameObject.Find("StartGrid").GetComponent<RaceManager>().BeginSimulation();
		
		// Cancelled in Arrived once every car is in; otherwise ForceStopSimulation ends the race.
		Invoke("ForceStopSimulation", 240f); //4 minutes

		// The track's sequential number is written once per track, before its first result.
		if (attempt == 0)
			totalText += GameManager.Instance.selectedTrack.trackSequential;
	}

	//IF THE SIMULATION NEVER FINISHES DUE TO UNFORSEEN REASONS, 
	//FINISHES AUTOMATICALLY IN X SECONDS
	void ForceStopSimulation ()
	{
		GameManager.Instance.Log("SIMULATION SKIPPED. Track: " + GameManager.Instance.selectedTrack.trackID + " -- Cars arrived: " + arrivedCars + "/" + cars);
		currentSimulationFinished = true;
		EndCurrentSimulation();
	}
	
	//CALLED BY THE PLAYER MANAGER WHEN A CAR ARRIVES THE FINISH LINE
	public void Arrived (float time)
	{
		// Arrivals after a timeout, or before the next race resets the flag, are ignored so they
		// do not count toward the next attempt.
		if (currentSimulationFinished)
			return;

		arrivedCars++;
		times.Add(time);
		
		// With the default of 50, the 50th arrival ends the attempt.
		if (arrivedCars >= cars)
		{
			CancelInvoke("ForceStopSimulation");
			currentSimulationFinished = true;
			EndCurrentSimulation();
		}
	}

	/// <summary>
	/// Appends "-min-average-max" to totalText.
	/// </summary>
	void EndCurrentSimulation ()
	{
		float maxLap = 0;
		float minLap = Mathf.Infinity;
		float allLaps = 0;
		
		foreach (float lap in times)
		{
			if (lap < minLap)
				minLap = lap;
			if (lap > maxLap)
				maxLap = lap;
			allLaps += lap;
		}
		
		// With no arrivals times.Count is zero and the average becomes NaN, while minLap stays
		// Infinity.
		float avr = allLaps / times.Count;
		// Times 60, 62 and 64 append "-60.000-62.000-64.000".
		totalText += "-" + minLap.ToString("F3") + "-" + avr.ToString("F3") + "-" + maxLap.ToString("F3");

		arrivedCars = 0;
		times.Clear();
		StartCoroutine("StartNewSimulation");
	}

	IEnumerator StartNewSimulation ()
	{
		// The attempt is counted here; after the 20th, a line break closes the track's row and the
		// next track is chosen.
		attempt++;
		
		if (attempt < 20)
		{
			yield return new WaitForSeconds(1f);
			StartCoroutine("LoadNewTrack");
		}
		else
		{
			totalText += "\n";
			attempt = 0;
			
			// The last track of each block (110, 210, 310, 410) jumps to the next hundred; the
			// increment below then makes it 201, 301, 401 or 501.
			if (selectedTrackID == 110)
				selectedTrackID = 200;
			else
				if (selectedTrackID == 210)
					selectedTrackID = 300;
				else
					if (selectedTrackID == 310)
						selectedTrackID = 400;
					else
						if (selectedTrackID == 410)
							selectedTrackID = 500;

			// Track 510 is the last: after its 20th attempt, level 101 is reloaded and the menu is
			// restored.
			if (selectedTrackID == 510)
			{
				yield return new WaitForSeconds(1f);
				yield return StartCoroutine(GameManager.Instance.DoLoadLevel("101", true, true, false));
				
				GameManager.Instance.guiElements.inputBlocker.SetActive(false);
				GameManager.Instance.guiElements.topBar.FadeIn();
				GameManager.Instance.guiElements.bottomBar.FadeIn();
				GameManager.Instance.guiElements.scrollerMainMenu.FadeIn(0);
				GameManager.Instance.guiElements.loadingPanel.FadeOutRight();
				GameManager.Instance.guiElements.customPopup.Init("Simulations complete!", true);
				
				AkSoundEngine.PostEvent("menu_start", GameManager.Instance.gameObject);
			}
			else
			{
				selectedTrackID++;
				yield return new WaitForSeconds(1f);
				StartCoroutine("LoadNewTrack");
			}
		}
	}
	
	void OnGUI ()
	{
		if (GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation)
			return;

		if (GameManager.Instance.selectedTrack)
		{
			GUI.skin.label.alignment = TextAnchor.UpperLeft;
			// attempt starts at 0, so it is shown one higher.
			GUI.Label(new Rect(10, Screen.height - 50, 1000f, 100f), "Attempt " + (attempt + 1) + "/20\n" + "Track " + GameManager.Instance.selectedTrack.trackSequential + "/50");
		}
	}
}
