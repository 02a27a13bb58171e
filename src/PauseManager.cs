/*
 * Pauses and resumes a race by setting the time scale to 0 or 1 and mirroring that state in the
 * GameManager. It measures paused time in unscaled seconds so the player car can subtract it.
 * EnterPause stamps the start, Update refreshes the running pause length each frame while paused,
 * and ExitPause adds that length to the car's total. Both Escape and the app going to background
 * lead into EnterPause.
 */
using UnityEngine;

public class PauseManager : MonoBehaviour {
	[HideInInspector]
	public CarBehavior playerCar;
	[HideInInspector]
	public bool canPause;
	[HideInInspector]
	public bool isPaused;

	#region PAUSE

	public void EnterPause (bool systemPause) {
		if (!canPause || isPaused) {
			return;
		}

		isPaused = true;
		GameManager.Instance.isRacePaused = true;
		Time.timeScale = 0;

		AkSoundEngine.PostEvent("pause_start", GameManager.Instance.gameObject);

		if (playerCar) {
			// Unscaled time is used for the stamp because scaled time stops once the time scale is
			// 0.
			playerCar.pauseStartingTime = Time.unscaledTime;
		}

		if (systemPause) {
			GameManager.Instance.guiElements.pauseView.FadeIn();
		}
	}

	public void ExitPause () {
		if (playerCar) {
			// Example: paused at unscaled 10.0 and resumed at 13.5, Update has left 3.5 here,
			// which is added to the total.
			playerCar.totalPauseTime += playerCar.currentPauseTime;
		}
		isPaused = false;
		GameManager.Instance.isRacePaused = false;
		Time.timeScale = 1;
	}

	void Update () {
		if (!playerCar) {
			return;
		}

		// Escape toggles pause outside the tutorial, only when no input blocker is active and the
		// pause view animation is idle.
		if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial && Input.GetKeyDown(KeyCode.Escape) && canPause && !GameManager.Instance.guiElements.inputBlocker.activeSelf) {
			if (isPaused && GameManager.Instance.guiElements.pauseView.animator.gameObject.activeInHierarchy && GameManager.Instance.guiElements.pauseView.animator.animStatus == GUIAnimator.AnimStatus.IdleTarget) {
				 GameManager.Instance.guiElements.pauseView.SelectContinue();
			}
			else if (!isPaused) {
				if (GameManager.Instance.guiElements.pauseView.animator.animStatus == GUIAnimator.AnimStatus.IdleOut || GameManager.Instance.guiElements.pauseView.animator.animStatus == GUIAnimator.AnimStatus.IdleIn) {
					GameManager.Instance.guiElements.pauseView.EnterPause();
				}
			}
		}

		if (canPause) {
			if (isPaused) {
				// store current pause time to subtract from elapsed time
				playerCar.currentPauseTime = Time.unscaledTime - playerCar.pauseStartingTime;
			}
			else {
				playerCar.currentPauseTime = 0;
			}
		}
	}

	void OnApplicationPause (bool pauseStatus) {
		if (pauseStatus) {
			EnterPause(true);
		}
	}

	#endregion
}
