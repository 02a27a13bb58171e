/*
 * Places parked traffic cars as obstacles along a track for numbered challenges, then starts them
 * driving or dissolves them as a group. Awake loads the obstacle prefab and a pool of generic car
 * models. InitGroup stores the lane settings, then picks a fixed layout from challengeType (1 to
 * 10) and groupNumber (0 to 3); each layout calls SpawnObstacle with track fractions and a reverse
 * flag. Spawned obstacles start with driving disabled and collect in one list, which InitObstacles
 * switches to driving and DissolveObstacles dissolves. The list is never cleared, so repeated
 * InitGroup calls add to the same set.
 */
using UnityEngine;
using System.Collections;

public class ObstaclesManager : MonoBehaviour {

	/// <summary>
	/// Holds every obstacle spawned by any InitGroup call on this component. InitObstacles and
	/// DissolveObstacles act on all of them.
	/// </summary>
	private ArrayList obstacles = new ArrayList();
	private GameObject obstacleTemplate;

	/// <summary>
	/// Pool of model prefabs. Each pick removes its prefab, so no model repeats among this
	/// manager's obstacles.
	/// </summary>
	private ArrayList availableGenericCars = new ArrayList();

	bool invertedDrive;
	bool circuit;

	void Awake() {
		obstacleTemplate = (GameObject)Resources.Load("Prefabs/Cars/Car_Obstacle");
		Object[] genericCars = Resources.LoadAll("Prefabs/Cars/Generic");
		foreach(Object option in genericCars) {
			availableGenericCars.Add((GameObject)option);
		}
	}

	/// <summary>
	/// A challengeType outside 1 to 10, or a groupNumber outside 0 to 3, spawns nothing. The lane
	/// flags are stored before dispatch because SpawnObstacle reads them for every car it creates.
	/// </summary>
	public void InitGroup(int challengeType, int groupNumber, bool hasInvertedDrive, bool isCircuit) {
		invertedDrive = hasInvertedDrive;
		circuit = isCircuit;

		switch(challengeType) {
			case 1:
				InitChallengeOne(groupNumber);
				break;
			
			case 2:
				InitChallengeTwo(groupNumber);
				break;

			case 3:
				InitChallengeThree(groupNumber);
				break;

			case 4:
				InitChallengeFour(groupNumber);
				break;

			case 5:
				InitChallengeFive(groupNumber);
				break;

			case 6:
				InitChallengeSix(groupNumber);
				break;

			case 7:
				InitChallengeSeven(groupNumber);
				break;

			case 8:
				InitChallengeEight(groupNumber);
				break;

			case 9:
				InitChallengeNine(groupNumber);
				break;

			case 10:
				InitChallengeTen(groupNumber);
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// A single car that moves forward 0.15 of the layout range per group, from 0.0 up to 0.45.
	/// </summary>
	private void InitChallengeOne(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.0f, false);
				break;
			
			case 1:
				SpawnObstacle(0.15f, false);
				break;

			case 2:
				SpawnObstacle(0.3f, false);
				break;

			case 3:
				SpawnObstacle(0.45f, false);
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// The same single-car pattern as challenge one offset by 0.5, so group 3 sits at 0.95, which
	/// maps to 0.815 of the track.
	/// </summary>
	private void InitChallengeTwo(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.5f, false);
				break;
			
			case 1:
				SpawnObstacle(0.65f, false);
				break;

			case 2:
				SpawnObstacle(0.8f, false);
				break;

			case 3:
				SpawnObstacle(0.95f, false);
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Two cars half the range apart. As in challenge four, each group adds 0.1 to both positions.
	/// </summary>
	private void InitChallengeThree(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.0f, false);
				SpawnObstacle(0.5f, false);
				break;
			
			case 1:
				SpawnObstacle(0.1f, false);
				SpawnObstacle(0.6f, false);
				break;

			case 2:
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.7f, false);
				break;

			case 3:
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.8f, false);
				break;

			default:
				break;
		}
	}

	private void InitChallengeFour(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.4f, false);
				break;
			
			case 1:
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.5f, false);
				break;

			case 2:
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.6f, false);
				break;

			case 3:
				SpawnObstacle(0.5f, false);
				SpawnObstacle(0.7f, false);
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// From here on, layouts mix both reverse values. In challenges five to eight, each group adds
	/// 0.1 to every position of group 0.
	/// </summary>
	private void InitChallengeFive(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.0f, false);
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.4f, true);
				break;
			
			case 1:
				SpawnObstacle(0.1f, false);
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.5f, true);
				break;

			case 2:
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.6f, true);
				break;

			case 3:
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.5f, false);
				SpawnObstacle(0.7f, true);
				break;

			default:
				break;
		}
	}

	private void InitChallengeSix(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.0f, false);
				SpawnObstacle(0.4f, true);
				SpawnObstacle(0.7f, true);
				break;
			
			case 1:
				SpawnObstacle(0.1f, false);
				SpawnObstacle(0.5f, true);
				SpawnObstacle(0.8f, true);
				break;

			case 2:
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.6f, true);
				SpawnObstacle(0.9f, true);
				break;

			case 3:
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.7f, true);
				SpawnObstacle(1.0f, true);
				break;

			default:
				break;
		}
	}

	private void InitChallengeSeven(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.0f, false);
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.6f, true);
				break;
			
			case 1:
				SpawnObstacle(0.1f, false);
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.7f, true);
				break;

			case 2:
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.5f, false);
				SpawnObstacle(0.8f, true);
				break;

			case 3:
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.5f, false);
				SpawnObstacle(0.6f, false);
				SpawnObstacle(0.9f, true);
				break;

			default:
				break;
		}
	}

	private void InitChallengeEight(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.0f, false);
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.2f, true);
				SpawnObstacle(0.6f, true);
				break;
			
			case 1:
				SpawnObstacle(0.1f, false);
				SpawnObstacle(0.5f, false);
				SpawnObstacle(0.3f, true);
				SpawnObstacle(0.7f, true);
				break;

			case 2:
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.6f, false);
				SpawnObstacle(0.4f, true);
				SpawnObstacle(0.8f, true);
				break;

			case 3:
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.7f, false);
				SpawnObstacle(0.5f, true);
				SpawnObstacle(0.9f, true);
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Groups 0 and 1 follow the 0.1 shift. Groups 2 and 3 use a different arrangement with two
	/// reverse cars, and group 3 is group 2 shifted by 0.1.
	/// </summary>
	private void InitChallengeNine(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.0f, false);
				SpawnObstacle(0.1f, false);
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.5f, false);
				SpawnObstacle(0.7f, true);
				break;
			
			case 1:
				SpawnObstacle(0.1f, false);
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.6f, false);
				SpawnObstacle(0.8f, true);
				break;

			case 2:
				SpawnObstacle(0.2f, false);
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.8f, false);
				SpawnObstacle(0.1f, true);
				SpawnObstacle(0.5f, true);
				break;

			case 3:
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.9f, false);
				SpawnObstacle(0.2f, true);
				SpawnObstacle(0.6f, true);
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Every group here places five cars, the most of any layout, so one call needs at least five
	/// models left in the pool. Groups 0 and 1, and groups 2 and 3, each form a pair shifted by
	/// 0.1.
	/// </summary>
	private void InitChallengeTen(int groupNumber) {
		switch(groupNumber) {
			case 0:
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.7f, false);
				SpawnObstacle(0.9f, false);
				SpawnObstacle(0.0f, true);
				SpawnObstacle(0.2f, true);
				break;
			
			case 1:
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.8f, false);
				SpawnObstacle(1.0f, false);
				SpawnObstacle(0.1f, true);
				SpawnObstacle(0.3f, true);
				break;

			case 2:
				SpawnObstacle(0.0f, false);
				SpawnObstacle(0.3f, false);
				SpawnObstacle(0.2f, true);
				SpawnObstacle(0.4f, true);
				SpawnObstacle(0.7f, true);
				break;

			case 3:
				SpawnObstacle(0.1f, false);
				SpawnObstacle(0.4f, false);
				SpawnObstacle(0.3f, true);
				SpawnObstacle(0.5f, true);
				SpawnObstacle(0.8f, true);
				break;
			
			default:
				break;
		}
	}

	/// <summary>
	/// percent is a fraction of the layout range, not of the whole track.
	/// </summary>
	private void SpawnObstacle(float percent, bool reverse) {
		CarObstacle obs = Instantiate(obstacleTemplate).GetComponent<CarObstacle>();
		obs.canDrive = false;
		obs.carModel = GetRandomTrafficModel();

		// Maps 0..1 into 0.15..0.85 of the track: 0.0 gives 0.15, 0.45 gives 0.465 and 1.0 gives
		// 0.85.
		obs.percent = 0.15f + (percent * 0.70f);

		// invertedDrive picks the left lane over the right. Circuit races then override the lane
		// with Center.
		if(invertedDrive) obs.lane = CarObstacle.Lane.Left;
		else obs.lane = CarObstacle.Lane.Right;

		if(circuit) {
			obs.reverse = false; // Ignore attribute for circuit races
			obs.lane = CarObstacle.Lane.Center;
		} else {
			obs.reverse = reverse;
		}

		// Each obstacle is recorded so later calls reach it. Driving stays off until
		// InitObstacles.
		obstacles.Add(obs);
	}

	private GameObject GetRandomTrafficModel() {
		// The integer Random.Range excludes the upper bound, so every pooled index can be chosen.
		// With an empty pool it returns 0 and the lookup throws, so one manager can spawn no more
		// obstacles than the prefabs loaded in Awake.
		int index = Random.Range(0, availableGenericCars.Count);
		// Each pick is instantiated, so every obstacle receives its own model object as carModel.
		GameObject option = Instantiate((GameObject)availableGenericCars[index]);
		availableGenericCars.RemoveAt(index);
		return option;
	}

	public void InitObstacles() {
		foreach(CarObstacle obs in obstacles) {
			obs.canDrive = true;
		}
	}

	/// <summary>
	/// Dissolves every recorded obstacle but leaves them all in the list.
	/// </summary>
	public void DissolveObstacles() {
		foreach(CarObstacle obs in obstacles) {
			obs.Dissolve();
		}
	}
}
