/*
 * Drives one race car, either the player's or an AI's, on a track spline. Init wires up child
 * objects, stats and the spline, and Start reads several of those fields, so Init must run first.
 * StartCalculations then starts repeating calls to CheckSurface, the pivot update and SlowUpdate.
 * Each FixedUpdate steers toward the CarPivot's pivot, applies drive, grip and gravity forces,
 * tilts the model, and every few steps updates the spline percent. Laps, race progress, ghost
 * samples and the AI rubber-band value AIcheat all come from that percent. CheckSurface turns
 * AIcheat and the ground type into per-step limits, and trigger contacts count laps and run the
 * finish.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Globalization;

public class CarBehavior : MonoBehaviour
{
	#region Private vars

	/// <summary>
	/// Set by AIPivotRoutine: GHOST while following a ghost, GO when AIcheat is positive, STOP
	/// otherwise.
	/// </summary>
	private enum AIstatus
	{
		GO,
		STOP,
		GHOST
	};

	//Audio
	[Header ("Audio")]
	public AnimationCurve rpmAtSpeed;

	/// <summary>
	/// EvaluateDopplerEffect uses these. It stores the distance to a point 50 units below the
	/// listener and the change in that distance since its last call.
	/// </summary>
	private float dopplerDistance;
	private float newDistance;
	private float prevDopplerDistance;

	/// <summary>
	/// Counted down once per SlowUpdate. An impact sound posts only when this is zero and then
	/// resets it to impactWait, so one impact sound plays at most every 25 SlowUpdate calls.
	/// </summary>
	private int impactTimer;

	private GameObject wwiseListener;

	private ChaseCamera cam;
	private Camera cameraComponent;
	/// <summary>
	/// Set in SlowUpdate for the player only. It is the screen position of a point just ahead of
	/// the car, measured from the screen centre.
	/// </summary>
	[HideInInspector]public Vector3 screenRefPoint;

	//AI
	[Header ("AI")]
	public bool recorderAI;

	/// <summary>
	/// x is an angle in degrees and y a height difference. AIshift compares the car with the near
	/// pivot, and AIshiftFar compares the near pivot with the far one. Update uses both to decide
	/// when an AI lifts off the gas.
	/// </summary>
	private ObscuredVector2 AIshift;
	private ObscuredVector2 AIshiftFar;

	[HideInInspector]public ObscuredBool AI;
	[HideInInspector]public ObscuredBool isDemoAI;

	private ObscuredFloat playerDistance;
	/// <summary>
	/// Multiplies all of an AI car's movement force. It is kept between 1 and 2.
	/// </summary>
	private ObscuredFloat movementForceAI;
	/// <summary>
	/// Taken from the scene's Ghost object and read at ghostIndex. AIPivotRoutine scales each value
	/// by trackLength/300, the same scaling used to turn percent plus loops into raceProgress.
	/// </summary>
	private float[] ghostToFollowPos;
	private ObscuredInt ghostIndex;

	/// <summary>
	/// The nearest car or obstacle ahead, found by SlowUpdate. At most one of the two is non-null
	/// after a scan.
	/// </summary>
	private CarBehavior previousCar;
	private CarObstacle previousObstacle;
	/// <summary>
	/// Other cars read this in their own SlowUpdate to decide whether to overtake this car.
	/// </summary>
	[HideInInspector]public OvertakeStatus overtakeStatus;
	
	private AIstatus aiStatus;
	
	private Ray ray;
	private RaycastHit hit;
	
	//Physics
	[Header ("Physics")]
	public LayerMask rayMask;
	
	private Rigidbody myRigidbody;
	
	/// <summary>
	/// Position at the last SlowUpdate. A linecast from here to the current position catches
	/// movement through rayMask geometry between scans.
	/// </summary>
	private Vector3 prevPosition;

	/// <summary>
	/// Velocity at the finish crossing. FinishAnimation scales it down as the car nears its end
	/// spot.
	/// </summary>
	private Vector3 finishDelta;
	private Vector3 VY;
	
	private Quaternion finishRotation;
	
	private Transform finishTarget;

	/// <summary>
	/// Extra drag on top of topBrake while off the gas. It starts at 150, so a car sits still until
	/// it first accelerates.
	/// </summary>
	private ObscuredFloat additiveDrag;
	
	private ObscuredFloat prevSpeed;
	
	/// <summary>
	/// Horizontal distance to the finish spot at the moment of crossing. FinishAnimation divides by
	/// it to get a 0 to 1 fraction.
	/// </summary>
	private ObscuredFloat distanceToFinishTarget;
	private ObscuredFloat prevDistance;

	//Top performance values
	[Header ("Top performance values")]
	public float topSpeed = 70f;
	/// <summary>
	/// Base performance values. CheckSurface copies them into the temp fields each time and adjusts
	/// the copies, so these base values stay unchanged.
	/// </summary>
	public float topAccel = 1f;
	public float topGrip = 40f;
	public float topBrake = 1.5f;
	public float topSuspensions = 13f;
	/// <summary>
	/// Scales the sideways grip force in FixedUpdate.
	/// </summary>
	[HideInInspector]public float deltaMultiplier = 1f;
	
	//Specifics
	[Header ("Specifics")]
	public ObscuredInt statGrip = 1;
	/// <summary>
	/// Filled from the Car component in Init. Here only their mean, statAverage, is used.
	/// </summary>
	public ObscuredInt statSusp = 1;
	public ObscuredInt statBrake = 1;
	public ObscuredInt statAccel = 1;
	public ObscuredInt statSpeed = 1;
	
	//Time
	[HideInInspector]public ObscuredFloat speed;
	/// <summary>
	/// Update rebuilds this every frame as the sum of lapTimes plus the running lap, less pause
	/// time.
	/// </summary>
	[HideInInspector]public float totalTime;
	[HideInInspector]public float lapTime;
	[HideInInspector]public float lapStartTime;
	[HideInInspector]public float totalPauseTime;
	[HideInInspector]public float currentPauseTime;
	[HideInInspector]public float pauseStartingTime;
	[HideInInspector]public ArrayList lapTimes;
	/// <summary>
	/// 1-based finish order: the size of finishGrid right after this car adds itself.
	/// </summary>
	private ObscuredInt arrivePosition;
	/// <summary>
	/// SlowUpdate clears this once race time passes 300 seconds, which stops ghost sampling.
	/// </summary>
	[HideInInspector]public bool canRecordGhost;
	
	//Track
	[HideInInspector]public Spline trackSpline;
	
	/// <summary>
	/// A separate GameObject that AIPivotRoutine places ahead on the spline. OnDestroy removes it.
	/// </summary>
	private GameObject AIpivotPosition;
	private Vector3 AIpivotPositionFar;

	[HeaderAttribute("AI Pivot Distance")]
	private ObscuredFloat AIPivotNear = 42f;
	private ObscuredFloat AIPivotFar = 34f;

	[HideInInspector]public CarPivot carPivot;

	/// <summary>
	/// FixedUpdate step counter. GetSplinePercent runs when it is zero, which is every 6th step for
	/// AI and every 3rd step for the player.
	/// </summary>
	private int timer;
	
	/// <summary>
	/// False until StartCalculations, so FixedUpdate does not update the spline percent before
	/// then.
	/// </summary>
	private bool splineFixedUpdate;
	
	/// <summary>
	/// Counts wraps of percent from above 0.9 to below 0.1. It is reset while currentLap is 0.
	/// </summary>
	private ObscuredInt splineLoops;
	
	private ObscuredFloat oldPercent;
	/// <summary>
	/// Position along the spline from 0 to 1. raceProgress is (percent + splineLoops) * trackLength
	/// / 300.
	/// </summary>
	[HideInInspector]public ObscuredFloat percent;
	[HideInInspector]public ObscuredFloat raceProgress;

	[HideInInspector]public ObscuredFloat AIpercent;
	[HideInInspector]public ObscuredFloat AIpercentFar;

	[HideInInspector]public ObscuredFloat trackLength;
	
	//Particles
	private ParticleSystem particleDrift;
	private ParticleSystem particleDust;
	private ParticleSystem particleSpark;
	
	//Effects
	[Header ("Effects")]
	public GameObject carShadow;
	public GameObject[] skidmarkEmitters;
	
	//Game objects
	[HideInInspector]public GameObject carServiceLights;
	[HideInInspector]public GameObject carBrakeLights;
	
	/// <summary>
	/// These angles ease toward their targets in FixedUpdate and are applied to carModel's local
	/// rotation.
	/// </summary>
	private ObscuredFloat vehicleRoll;		//Side tilt
	private ObscuredFloat vehiclePitch;		//Front tilt
	private ObscuredFloat vehicleFall;		//Falling whe not grounded
	
	/// <summary>
	/// Guards the skidmark methods so the start and stop sounds post only once per change of state.
	/// </summary>
	[HideInInspector]private bool skidActivated;
	
	/// <summary>
	/// World parent that keeps finished skid trails in place after their emitters are replaced.
	/// </summary>
	[HideInInspector]public GameObject skidmarkGroup;
	
	private Vector3 shadowV;

	private CarBehavior playerCar;
	
	private RaceManager raceManager;

	/// <summary>
	/// Speed over maxSpeedAllowed, smoothed. It drives the player's rpm gauge.
	/// </summary>
	private ObscuredFloat speedIndicator;

	[HideInInspector]public ObscuredFloat speedSetup;
	[HideInInspector]public ObscuredFloat speedUsage;
	[HideInInspector]public ObscuredFloat maxSpeedAllowed;

	[HideInInspector]public PlayerMark playerMark;
	
	[HideInInspector]public GameObject carModel;
	[HideInInspector]public GameObject carCollider;
	
	//Helper vars
	private int impactWait = 25;

	[HeaderAttribute("AI Settings")]
	private ObscuredFloat speedNear = 49f;
	private ObscuredFloat angleNear = 38f;
	private ObscuredFloat heightNear = -12f;
	
	private ObscuredFloat speedFar = 53f;
	private ObscuredFloat angleFar = 29f;
	private ObscuredFloat heightFar = -16f;
	
	/// <summary>
	/// A recorderAI car uses this directly as its AIcheat, in place of the rubber-band value.
	/// </summary>
	public float AImultiplier = 1f;

	/// <summary>
	/// Set for 0.2 s by slowdown triggers. While set, Update keeps an AI's gas off.
	/// </summary>
	private ObscuredBool forcedBrake = false;

	private ObscuredFloat statAverage = 1f;

	/// <summary>
	/// Selects the rubber-band offset in AIPivotRoutine. Values 1 and 2 have their own cases, and
	/// any other value uses the default.
	/// </summary>
	[HideInInspector]public ObscuredInt AInumber = 0;
	/// <summary>
	/// Divided by 35 and subtracted from the rubber-band value.
	/// </summary>
	[HideInInspector]public ObscuredFloat helpValue = 0f;
	[HideInInspector]public ObscuredFloat AIcheat = 0f;
	/// <summary>
	/// When set, AIPivotRoutine uses the smaller rubber-band offsets.
	/// </summary>
	[HideInInspector]public ObscuredBool hasMalus = false;

	[HideInInspector]public ObscuredBool followGhost = false;
	
	[HideInInspector]public ObscuredBool overtaking = false;
	[HideInInspector]public ObscuredBool drifting = false;
	[HideInInspector]public ObscuredBool canDrive = false;
	[HideInInspector]public ObscuredBool gas = false;

	public enum OvertakeStatus
	{
		None,
		Overtake,
		Obstacle
	};
	
	/// <summary>
	/// Rebuilt from zero on every grounded FixedUpdate before it is applied.
	/// </summary>
	private Vector3 movementForce = Vector3.zero;
	private Vector3 torqueForce = Vector3.zero;
	
	private Vector3 movementDelta = Vector3.zero;
	
	/// <summary>
	/// Per-step limits set by CheckSurface. tempAccel is the exception: it builds up across steps
	/// and is clamped to the range 0 to pushForce.
	/// </summary>
	private float tempTopSpeed;
	private float tempAccel;
	private float tempTopAccel;
	private float tempTopGrip;
	private float tempTopSuspensions;
	private float tempDrift;
	private float tempSteer;
	
	private ObscuredFloat topSteer = 1.6f;
	/// <summary>
	/// Replaced in Init by the rigidbody's own drag.
	/// </summary>
	private ObscuredFloat topDrag = 0.2f;
	private ObscuredFloat drift = 10f;
	private ObscuredFloat pushForce = 50f;
	private ObscuredFloat gravityGrounded = 40f;
	private ObscuredFloat gravityJumping = 120f;
	
	/// <summary>
	/// Starts at infinity so the first measured fraction is always accepted. After that it never
	/// grows.
	/// </summary>
	private ObscuredFloat targetDistance = Mathf.Infinity;
	
	private ObscuredBool goToFinishTarget = false;
	private ObscuredBool grounded = false;
	private ObscuredBool jumped = false;
	private ObscuredBool offroad = false;

	/// <summary>
	/// Keeps the overtake scan off until the car first touches a waypoint trigger while able to
	/// drive.
	/// </summary>
	private ObscuredBool justStarted = true;

	[HideInInspector]public ObscuredFloat calcStartTime = 0f;
	
	private ObscuredInt currentLap = 0;
	/// <summary>
	/// Starts true so the first start-line crossing is counted. After that it re-arms only in the
	/// middle band of the lap.
	/// </summary>
	private ObscuredBool halfTrackDone = true;
	
	/// <summary>
	/// Comma-separated ghost samples that FinishRace sends on, compressed.
	/// </summary>
	private string ghostData = string.Empty;

	/// <summary>
	/// Search window for the spline lookup in GetSplinePercent.
	/// </summary>
	private ObscuredFloat minPercent = 0f;
	private ObscuredFloat maxPercent = 1f;
	private float percentCalcRadius = 0.01f;

	[HideInInspector]private bool hasEmitter = true;
	/// <summary>
	/// Flipped on each step that may emit, so drift and dust particles emit on every other such
	/// step.
	/// </summary>
	[HideInInspector]private bool emitParticle = true;
	
	#endregion
	
	/// <summary>
	/// Creates the AI pivot object for every car, sets a per-kind sound parameter, looks up the
	/// player and ghost for AI cars, and runs a first surface check and spline lookup.
	/// </summary>
	private void Start ()
	{
		AIpivotPosition = new GameObject ();
		AIpivotPosition.name = this.name + "_AI_pivot";

		if (!AI)
		{
			AkSoundEngine.SetRTPCValue ("enabler_3D", 0, gameObject);
		}
		else
		{
			AkSoundEngine.SetRTPCValue ("enabler_3D", 2, gameObject);
		}

		if (AI)
		{
			// AI cars lose the light source under their service lights.
			Destroy (carServiceLights.transform.FindChild ("LightCone/Lightsource").gameObject);

			if (!isDemoAI)
			{
				// A non-demo AI compares its progress with the object named Car_HUMAN. When that
				// object is missing, playerCar stays null and the player-based rubber band is
				// skipped.
				if (GameObject.Find ("Car_HUMAN"))
				{
					playerCar = GameObject.Find ("Car_HUMAN").GetComponent<CarBehavior> ();
				}
				else
				{
					playerCar = null;
				}
			}
		}
		
		trackLength = trackSpline.Length;
		
		additiveDrag = 150f;
		
		// Invoked rather than called, so PivotInit runs after Start has returned, on a later
		// frame.
		Invoke ("PivotInit", 0.002f);
		
		// Running this once now sets grounded and the temp limits before the first FixedUpdate.
		CheckSurface ();
		
		carPivot.UpdatePivotPosition ();
		GetSplinePercent ();
		
		DeactivateSkidmarks ();
		
		if (AI && GameObject.Find ("Ghost"))
		{
			ghostToFollowPos = GameObject.Find ("Ghost").GetComponent<GhostBehavior> ().posList;
		}

		prevPosition = transform.position;

		// Dust colour is sampled from the first object whose name contains env_def. With season
		// cast to 1 and a 1024-pixel texture, x is round(1024 * 0.26) = 266 and y is round(1024 -
		// 71.68) = 952. The colour is brightened by 1.3 with alpha 1.
		LightingManager lightingManager = GameObject.Find ("LightingManager").GetComponent<LightingManager> ();
		GameObject[] sceneObjects = (GameObject[])FindObjectsOfType (typeof (GameObject)); 

		foreach (GameObject obj in sceneObjects)
		{
			if (obj.name.Contains ("env_def"))
			{
				Texture2D tex = (Texture2D)obj.GetComponent<Renderer> ().sharedMaterial.mainTexture;

				Color terrainColor = tex.GetPixel 
				(
					Mathf.RoundToInt (tex.width * (0.025f + ((int)lightingManager.season * 0.235f))),
					Mathf.RoundToInt (tex.height - (tex.height * 0.07f))
				);

				particleDust.startColor = new Color (terrainColor.r * 1.3f, terrainColor.g * 1.3f, terrainColor.b * 1.3f, 1);

				break;
			}
		}
	}
	
	/// <summary>
	/// Finds child objects by fixed names, copies the car's stats, and sets up the player mark,
	/// camera and HUD for the player car. A demo AI car starts its engine at once.
	/// </summary>
	public void Init ()
	{
		raceManager = GameObject.Find ("StartGrid").GetComponent<RaceManager> ();

		carPivot = gameObject.GetComponent<CarPivot> ();
		carPivot.carPivot.name = this.name + "_pivot";

		carCollider = transform.FindChild ("Car_Collider").gameObject;
		carModel = carCollider.transform.FindChild ("Car_Model").gameObject;

		carServiceLights = carModel.transform.FindChild ("ServiceLights").gameObject;
		carBrakeLights = carModel.transform.FindChild ("BrakeLights").gameObject;

		particleDrift = carCollider.transform.FindChild ("PRT_Drift").GetComponent<ParticleSystem> ();
		particleDust = carCollider.transform.FindChild ("PRT_Dust").GetComponent<ParticleSystem> ();
		particleSpark = carCollider.transform.FindChild ("PRT_Spark").GetComponent<ParticleSystem> ();

		myRigidbody = GetComponent<Rigidbody> ();

		if (!AI)
		{
			cam = GameObject.Find ("ChaseCamera").GetComponent<ChaseCamera> ();
			cameraComponent = cam.cam.GetComponent<Camera>();
		}

		Car carObj = carModel.GetComponent<Car> ();
		
		statGrip = carObj.steer;
		statSusp = carObj.suspensions;
		statBrake = carObj.brake;
		statAccel = carObj.acceleration;
		statSpeed = carObj.speed;

		// Mean of the five stats as a float. Stats of 2, 3, 3, 4 and 3 give 3.
		statAverage = ((int)statGrip + (int)statSusp + (int)statBrake + (int)statAccel + (int)statSpeed) / 5f;

		speedNear = speedNear + (statAverage / 1.6f);
		angleNear = angleNear + (statAverage / 1.6f);
		
		speedFar = speedFar + (statAverage / 1.6f);
		angleFar = angleFar + (statAverage / 1.6f);

		if (!AI)
		{
			// The mark is parented to carCollider, so it follows the collider's drift yaw.
			GameObject markObject = Instantiate ((GameObject)Resources.Load ("Prefabs/Cars/PlayerMark")) as GameObject;
			markObject.transform.SetParent (carCollider.transform);
			markObject.transform.localPosition = Vector3.zero;

			playerMark = markObject.GetComponent<PlayerMark> ();

			playerMark.heightFromCar = 4.5f;
			playerMark.size = 5;
		}

		trackSpline = GameObject.Find ("TrackSpline").GetComponent<Spline> ();
		
		topDrag = myRigidbody.drag;
		
		lapTimes = new ArrayList ();
		
		skidmarkGroup = new GameObject ();
		skidmarkGroup.name = this.name + "_skidmarks";
		
		foreach (GameObject skidmarkEmitter in skidmarkEmitters)
		{
			skidmarkEmitter.GetComponent<CarSkidmark> ().trailParent = skidmarkGroup.transform;		//each emitter need parent transform defined
		}

		if (!AI)
		{
			totalTime = 0;
			totalPauseTime = 0;
			GameManager.Instance.guiElements.inGameView.raceTime.text = GameManager.Instance.ConvertSecondsToTime (0);
		}
		else if (isDemoAI)
		{
			StartEngine ();
		}

		wwiseListener = GameObject.Find ("Wwise_Listener");
	}
	
	/// <summary>
	/// Begins the race-time loops. It does a full spline search for the start percent, runs
	/// CheckSurface and the pivot update every 4 physics steps (the pivot update starts after
	/// calcStartTime), and runs SlowUpdate every 3 steps.
	/// </summary>
	public void StartCalculations ()
	{
		oldPercent = -1;
		percent = trackSpline.GetClosestPointParam (carCollider.transform.position, 3);
		
		InvokeRepeating ("CheckSurface", 0, Time.fixedDeltaTime * 4);
		
		carPivot.UpdatePivotPosition ();
		carPivot.InvokeRepeating ("UpdatePivotPosition", calcStartTime, Time.fixedDeltaTime * 4);
		
		splineFixedUpdate = true;
		
		InvokeRepeating ("SlowUpdate", 0, Time.fixedDeltaTime * 3);
	}

	/// <summary>
	/// Picks one of three engine-start events from the quality level and whether the car is an AI.
	/// A demo AI always uses the first event, and levels outside 0 to 4 use the middle event.
	/// </summary>
	public void StartEngine ()
	{
		if (AI && isDemoAI)
		{
			AkSoundEngine.PostEvent ("engine_panda_start_l", gameObject);
		}
		else
		{
			switch (QualitySettings.GetQualityLevel ())
			{
				case 0:
					if (!AI)
					{
						AkSoundEngine.PostEvent ("engine_panda_start_l", gameObject);
					}
					else
					{
						AkSoundEngine.PostEvent ("engine_panda_start_l", gameObject);
					}
					break;
				case 1:
					if (!AI)
					{
						AkSoundEngine.PostEvent ("engine_panda_start_l", gameObject);
					}
					else
					{
						AkSoundEngine.PostEvent ("engine_panda_start_m", gameObject);
					}
					break;
				case 2:
					if (!AI)
					{
						AkSoundEngine.PostEvent ("engine_panda_start_m", gameObject);
					}
					else
					{
						AkSoundEngine.PostEvent ("engine_panda_start_m", gameObject);
					}
					break;
				case 3:
					if (!AI)
					{
						AkSoundEngine.PostEvent ("engine_panda_start_h", gameObject);
					}
					else
					{
						AkSoundEngine.PostEvent ("engine_panda_start_m", gameObject);
					}
					break;
				case 4:
					if (!AI)
					{
						AkSoundEngine.PostEvent ("engine_panda_start_h", gameObject);
					}
					else
					{
						AkSoundEngine.PostEvent ("engine_panda_start_h", gameObject);
					}
					break;
				default:
					if (!AI)
					{
						AkSoundEngine.PostEvent ("engine_panda_start_m", gameObject);
					}
					else
					{
						AkSoundEngine.PostEvent ("engine_panda_start_m", gameObject);
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Sets the current lateral offset to the negative of the pivot's local x, so the car holds the
	/// lane it spawned in. That lane becomes firstStrafe, the lane that overtakes return to.
	/// </summary>
	private void PivotInit ()
	{
		carPivot.currentStrafe = -transform.InverseTransformPoint (carPivot.carPivot.transform.position).x;
		carPivot.firstStrafe = carPivot.currentStrafe;
		carPivot.secondStrafe = 0f;
	}
	
	private void Update ()
	{
		// Uses unscaled time, so slowing Time.timeScale does not change race time.
		if (GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation && lapTimes != null)
		{
			totalTime = 0;
			
			foreach (float lapTime in lapTimes)
			{
				totalTime += lapTime;
			}
			
			if (canDrive)
			{
				totalTime += Time.unscaledTime - lapStartTime - totalPauseTime;
			}
		}
		
		if (!AI)
		{
			gas = false;
			
			// The player accelerates while any touch is down or Space is held.
			if (Input.touchCount > 0)
			{
				gas = true;
			}
			else if (Input.GetKey (KeyCode.Space))
			{
				gas = true;
			}
		}
		else
		{
			// An AI keeps the gas on unless it is too fast, or the pivot is far below it, while
			// the road ahead turns too sharply. For example, speed 55 above speedNear 50.9 and
			// AIshift.x of 45 above angleNear 39.9 lift the gas. Off road, the limits are 10%
			// lower.
			gas = true;
			
			if (!offroad)
			{
				if (speed > speedNear || AIshift.y < heightNear)
				{
					if (AIshift.x > angleNear)
					{
						gas = false;
					}
				}
				
				if (speed > speedFar || AIshiftFar.y < heightFar)
				{
					if (AIshiftFar.x > angleFar)
					{
						gas = false;
					}
				}
			}
			else
			{
				if (speed > speedNear * 0.9f || AIshift.y < heightNear)
				{
					if (AIshift.x > angleNear * 0.9f)
					{
						gas = false;
					}
				}
				
				if (speed > speedFar * 0.9f || AIshiftFar.y < heightFar)
				{
					if (AIshiftFar.x > angleFar * 0.9f)
					{
						gas = false;
					}
				}
			}
			
			if (forcedBrake)
			{
				gas = false;
			}
		}
		
		// Brake lights go on whenever the car is not driving with gas, except during a pause.
		if ((gas && canDrive) || GameManager.Instance.isRacePaused)
		{
			carBrakeLights.SetActive (false);
		}
		else
		{
			carBrakeLights.SetActive (true);
		}
	}
	
	private void GetSplinePercent ()
	{
		// Progress is searched only in a short window from the last percent forward, which keeps
		// the lookup cheap and stops a jump to a nearby part of the track.
		oldPercent = percent;

		minPercent = Mathf.Clamp01 (percent);
		maxPercent = Mathf.Clamp01 (percent + percentCalcRadius);

		// At the end of the lap the window would clamp to [1,1], so it wraps to the start of the
		// spline instead. The window starts at the last percent, so a car that stands keeps it.
		if (minPercent >= 1 - (percentCalcRadius / trackLength))
		{
			minPercent = 0;
			maxPercent = percentCalcRadius / trackLength;
		}

		// The AI and player calls differ only in the second argument.
		if (AI)
			percent = trackSpline.GetClosestPointParam (carCollider.transform.position, 1, minPercent, maxPercent, 0.04f);
		else
			percent = trackSpline.GetClosestPointParam (carCollider.transform.position, 2, minPercent, maxPercent, 0.04f);
		
		// Backward movement is refused unless it is a wrap. Going from 0.95 to 0.02 counts a loop,
		// while going from 0.50 to 0.49 keeps 0.50.
		if (oldPercent > percent)
		{
			if (oldPercent > 0.9f && percent < 0.1f)
			{
				splineLoops++;
			}
			else
			{
				percent = oldPercent;
			}
		}
		
		// Re-arms the lap trigger only after the car has passed the middle of the lap.
		if (percent > 0.4f && percent < 0.6f)
		{
			halfTrackDone = true;
		}
		
		if (canRecordGhost && !AI)
		{
			if (ghostData == string.Empty)
			{
				// Each ghost sample is percent plus completed loops, with three dot decimals on any
				// device culture. For example, loop 2 at 0.4567 is stored as "2.457". The first
				// sample has no leading comma, so the string stays a plain comma-separated list.
				ghostData += ((float)percent + (int)splineLoops).ToString ("F3", CultureInfo.InvariantCulture);
			}
			else
			{
				ghostData += "," + ((float)percent + (int)splineLoops).ToString ("F3", CultureInfo.InvariantCulture);
			}
		}
		
		// Before the first start-line crossing, progress and loops stay at zero. Percent is also
		// forced to 0 outside Simulation.
		if (currentLap == 0)
		{
			raceProgress = 0;
			splineLoops = 0;
			if (GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation)
				percent = 0;
		}
		else
		{
			// For example, percent 0.5 after 1 loop on a 1200-unit spline gives 1.5 * 1200 / 300 =
			// 6. The clamp removes negative values.
			raceProgress = Mathf.Clamp (((float)percent + (int)splineLoops) * (float)trackLength / 300, 0f, Mathf.Infinity);
		}
		
		if (AI)
		{
			AIPivotRoutine ();
		}
	}
	
	/// <summary>
	/// Places the near and far look-ahead pivots on the spline, measures the AI's angle and height
	/// against them, and sets the rubber-band value AIcheat. Mathf.Repeat wraps past the end. With
	/// trackLength 2000, percent 0.99 and speed 50, AIpercent is 0.99 + 47/2000 = 1.0135, which
	/// wraps to 0.0135.
	/// </summary>
	private void AIPivotRoutine ()
	{
		AIpercent = Mathf.Repeat (percent + (AIPivotNear + (speed / 10)) / trackLength, 1);
		AIpercentFar = Mathf.Repeat (AIpercent + AIPivotFar / trackLength, 1);
		
		AIpivotPosition.transform.position = trackSpline.GetPositionOnSpline (AIpercent);
		AIpivotPosition.transform.rotation = trackSpline.GetOrientationOnSpline (AIpercent);
		
		AIpivotPositionFar = trackSpline.GetPositionOnSpline (AIpercentFar);
		
		// This is 0 when the near pivot is straight ahead. AIshiftFar.x is 0 when the far pivot
		// lies straight along the near pivot's forward, so it grows with the bend between the two
		// pivots.
		AIshift.x = Vector3.Angle (-transform.forward, transform.position - AIpivotPosition.transform.position);
		AIshiftFar.x = Vector3.Angle (-AIpivotPosition.transform.forward, AIpivotPosition.transform.position - AIpivotPositionFar);
		
		AIshift.y = AIpivotPosition.transform.position.y - transform.position.y;
		AIshiftFar.y = AIpivotPositionFar.y - transform.position.y;

		// No rubber band for the first 0.3 of progress. After the first lap, the target is either
		// a ghost sample or the player's progress. Otherwise the later else branch may set a fixed
		// 0.06.
		if (!isDemoAI && raceProgress < 0.3f)
		{
			AIcheat = 0;
		}
		else if (!isDemoAI && currentLap > 0)
		{
			if (followGhost && ghostToFollowPos != null)
			{
				aiStatus = AIstatus.GHOST;
				float tmpCheckProgress = Mathf.Clamp (ghostToFollowPos[ghostIndex] * (float)trackLength / 300, 0f, Mathf.Infinity);
				// The target lies 0.02 ahead of the ghost's progress at the current sample.
				AIcheat = tmpCheckProgress - raceProgress + 0.02f;
			}
			else if (playerCar)
			{
				if (hasMalus)
				{
					switch (AInumber)
					{
						default:
							AIcheat = (playerCar.raceProgress - raceProgress) + 0.02f;
							break;
						case 1:
							AIcheat = (playerCar.raceProgress - raceProgress);
							break;
						case 2:
							AIcheat = (playerCar.raceProgress - raceProgress) - 0.02f;
							break;
					}
				}
				else
				{
					switch (AInumber)
					{
						default:
							// For example, the player at 5.00 and this AI at 4.90 with AInumber 1
							// and no malus give 0.10 + 0.06 = 0.16 before helpValue is applied.
							// SetTempPerformanceValues later clamps the result.
							AIcheat = (playerCar.raceProgress - raceProgress) + 0.04f;
							break;
						case 1:
							AIcheat = (playerCar.raceProgress - raceProgress) + 0.06f;
							break;
						case 2:
							AIcheat = (playerCar.raceProgress - raceProgress) + 0.08f;
							break;
					}
				}
				
				AIcheat -= helpValue / 35;
				
				if (AIcheat > 0)
				{
					aiStatus = AIstatus.GO;
				}
				else
				{
					aiStatus = AIstatus.STOP;
				}
			}
		}
		else if (GameManager.Instance.currentGameMode != GameManager.GameMode.SingleRace || raceProgress * GameManager.Instance.metersMultiplier < 100)
		{
			AIcheat = 0f + 0.06f;
		}
	}
	
	/// <summary>
	/// Starts stepping through the ghost samples, or turns followGhost off when there is no ghost.
	/// The IsInvoking check stops a second call from doubling the step rate. The player records a
	/// ghost sample every third FixedUpdate, the same rate at which this index advances.
	/// </summary>
	public void StartAIGhost ()
	{
		if (ghostToFollowPos == null)
		{
			followGhost = false;
			return;
		}
		
		ghostIndex = 0;
		
		if (!IsInvoking ("UpdateAIGhost"))
		{
			InvokeRepeating ("UpdateAIGhost", 0, Time.fixedDeltaTime * 3);
		}
	}
	
	private void StopAIGhost ()
	{
		CancelInvoke ("UpdateAIGhost");
	}
	
	/// <summary>
	/// Stops once the index reaches the last element, so ghostToFollowPos[ghostIndex] stays in
	/// range.
	/// </summary>
	private void UpdateAIGhost ()
	{
		ghostIndex ++;
		
		if (ghostIndex >= ghostToFollowPos.Length - 1)
		{
			StopAIGhost ();
		}
	}
	
	private void UnforceBrake ()
	{
		forcedBrake = false;
	}
	
	/// <summary>
	/// Resets the temp limits, then casts a 0.9-long ray down from a point half a unit up and 1/1.7
	/// units behind the collider centre. The surface hit adjusts the limits and switches sounds and
	/// skidmarks, and a miss marks the car as airborne.
	/// </summary>
	private void CheckSurface ()
	{
		SetTempPerformanceValues ();
		
		ray = new Ray (carCollider.transform.position + (carCollider.transform.up / 2) - carCollider.transform.forward / 1.7f, -carCollider.transform.up);
		
		if (Physics.Raycast (ray, out hit, 0.9f, rayMask))
		{
			//Road
			if (hit.collider.gameObject.layer == 10)
			{
				// Ground sounds post only when the surface changes, not on every check.
				if (offroad)
				{
					AkSoundEngine.PostEvent ("dirt_off", gameObject);
				}
				
				// Landing on road after a jump emits sparks and an impact sound.
				if (jumped)
				{
					jumped = false;
					particleSpark.Emit (5);
					AkSoundEngine.PostEvent ("impact_ground", gameObject);
				}
				
				grounded = true;
				
				offroad = false;
			}
			
			//Dirt
			else if (hit.collider.gameObject.layer == 19)
			{
				if (!offroad)
				{
					AkSoundEngine.PostEvent ("dirt_on", gameObject);
				}
				
				if (jumped)
				{
					jumped = false;
				}
				
				DeactivateSkidmarks ();
				
				grounded = true;
				
				offroad = true;
			}
			
			//Gravel
			else if (hit.collider.gameObject.layer == 24)
			{
				if (!offroad)
				{
					AkSoundEngine.PostEvent ("dirt_on", gameObject);
				}
				
				// For example, a topSpeed of 70 becomes about 63.6 on gravel.
				tempTopSpeed /= 1.1f;
				
				if (jumped)
				{
					jumped = false;
				}
				
				DeactivateSkidmarks ();
				
				grounded = true;
				
				offroad = true;
			}
			
			//Water
			else if (hit.collider.gameObject.layer == 11)
			{
				if (!offroad)
				{
					AkSoundEngine.PostEvent ("dirt_on", gameObject);
				}
				
				// On water, 70 becomes 17.5, and suspension (used as angular drag) rises by 80%.
				tempTopSpeed /= 4f;
				tempTopSuspensions *= 1.8f;
				grounded = true;
				
				if (jumped)
				{
					jumped = false;
				}
				
				DeactivateSkidmarks ();
				
				grounded = true;
				
				offroad = true;
			}
		}
		else
		{
			grounded = false;
			
			DeactivateSkidmarks ();

			if (!jumped)
			{
				jumped = true;
			}
		}
	}
	
	/// <summary>
	/// Derives the per-step limits. For the player, grip falls and angular drag rises with speed:
	/// at speed 32, grip is 40 - 2 and suspension 13 + 2. An AI's limits come from AIcheat, and a
	/// ghost-following AI uses wider ranges.
	/// </summary>
	private void SetTempPerformanceValues ()
	{
		if (!AI)
		{
			AIcheat = 0;
			tempTopSpeed = topSpeed;
			tempTopAccel = topAccel;
			tempTopGrip = topGrip - (speed / 16);
			tempTopSuspensions = topSuspensions + (speed / 16);
			movementForceAI = 1;
		}
		else
		{
			if (!followGhost)
			{
				// For example, with topSpeed 70 and AIcheat at its 0.18 cap: top speed 71.8 (cap
				// 73.5), accel plus 0.189, grip plus 21.6, force times 1.18. At -0.16: top speed
				// 68.4, accel unchanged, grip minus only 0.48, force 1.
				AIcheat = Mathf.Clamp (AIcheat, -0.16f, 0.18f);

				if (recorderAI)
				{
					// Assigned after the clamp, so a recorder's value is not limited.
					AIcheat = AImultiplier;
				}

				tempTopSpeed = Mathf.Clamp (topSpeed + (AIcheat * 10), topSpeed / 10, topSpeed * 1.05f);
				tempTopAccel = topAccel + Mathf.Clamp (AIcheat * 1.05f, 0, Mathf.Infinity);
				tempTopGrip = topGrip - (speed / 16) + (Mathf.Clamp (AIcheat, -0.004f, Mathf.Infinity) * 120);
				tempTopSuspensions = topSuspensions + (speed / 16) - (AIcheat * 10);
				movementForceAI = Mathf.Clamp (1 + (AIcheat * 1.003f), 1, 2);
			}
			else
			{
				AIcheat = Mathf.Clamp (AIcheat, -0.5f, 0.35f);
				tempTopSpeed = Mathf.Clamp (topSpeed + (AIcheat * 100), 0, topSpeed *2);
				tempTopAccel = topAccel + Mathf.Clamp (AIcheat * 40, 0, Mathf.Infinity);
				tempTopGrip = topGrip - (speed / 32) + (AIcheat * 400);
				tempTopSuspensions = topSuspensions + (speed / 32) - (AIcheat * 16);
				movementForceAI = Mathf.Clamp (1 + (AIcheat * 1.5f), 1, 2 );
			}
		}
	}
	
	/// <summary>
	/// Runs the finish animation once the finish has begun. Otherwise it turns pivot offset and gas
	/// into forces, updates skidmarks, particles, body tilt and drag, and every few steps refreshes
	/// the spline percent.
	/// </summary>
	private void FixedUpdate ()
	{
		// prevSpeed is kept before speed is updated, so the pitch below can react to the change in
		// speed.
		prevSpeed = speed;
		speed = myRigidbody.velocity.magnitude;

		if (goToFinishTarget)
		{
			FinishAnimation ();
			
			if (cam && !AI)
			{
				cam.ManualUpdate ();
			}
			
			// While finishing, no drive forces or spline updates run.
			return;
		}
		
		myRigidbody.angularDrag = tempTopSuspensions;
		
		Vector3 pivotDistance = transform.InverseTransformPoint (carPivot.carPivot.transform.position);
		
		tempSteer = pivotDistance.x;
		// Steering scales with speed up to 1, so a stopped car does not turn.
		tempSteer *= Mathf.Clamp01 (speed) * topSteer;
		
		if (!canDrive)
		{
			gas = false;
			tempAccel = 0f;
			vehicleFall = 0f;
		}
		else if (gas)
		{
			// Acceleration builds by tempTopAccel each step with gas and falls by 1.5 each step
			// without. With topAccel 1, it takes 50 steps to reach pushForce.
			tempAccel += tempTopAccel;
		}
		else
		{
			tempAccel -= 1.5f;
		}
		
		tempAccel = Mathf.Clamp (tempAccel, 0f, pushForce);
		speedIndicator = Mathf.SmoothStep (speedIndicator, speed / maxSpeedAllowed, 0.1f);

		if (!AI)
		{
			// For example, speedSetup 1 and speedUsage 0.5 give a full-scale fill factor of 0.29 +
			// 0.15 + 0.075 = 0.515.
			GameManager.Instance.guiElements.inGameView.rpmImage.fillAmount = speedIndicator * (0.29f + ((float)speedSetup * 0.15f) + ((1 - (float)speedUsage) * 0.15f));
		}
		
		movementForce = Vector3.zero;
		torqueForce = Vector3.zero;
		
		if (grounded)
		{
			carShadow.transform.localScale = Vector3.SmoothDamp (carShadow.transform.localScale, new Vector3 (4.075985f, 3.960099f, 1f), ref shadowV, 0.1f);
			
			// Local velocity: x is sideways slip and z is forward speed.
			movementDelta = transform.InverseTransformDirection (myRigidbody.velocity);
			
			// VelocityChange adds directly to angular velocity without regard to mass. The last
			// factor fades the turn in below speed 9.
			torqueForce += transform.up * tempSteer / 9 * Mathf.Clamp01 (speed / 9);
			
			if (gas && canDrive)
			{
				if (speed < tempTopSpeed)
				{
					movementForce += transform.forward * (tempAccel + 5);
					
					// When sliding sideways faster than moving forward, part of the slip is turned
					// into forward push. Sliding right (positive x) takes some forward force away.
					if (Mathf.Abs (movementDelta.z) < Mathf.Abs (movementDelta.x))
					{
						movementForce -= transform.right * (movementDelta.x * 3);
						movementForce += transform.forward * Mathf.Abs (movementDelta.x * 3);
					}
					
					if (movementDelta.x > 0)
					{
						movementForce -= transform.forward * Mathf.Abs (movementDelta.x / 2);
					}
				}
			}
			
			// Grip pushes against sideways slip. Above tempTopGrip the push is divided by
			// speed/grip: at speed 80 with grip 35, it is divided by about 2.29.
			movementForce += -transform.right * (movementDelta.x * 5 * deltaMultiplier) / Mathf.Clamp (speed / tempTopGrip, 1, Mathf.Infinity);
			
			if (AI)
			{
				// Applied after grip, so the multiplier scales drive and grip alike.
				movementForce *= movementForceAI;
			}
			
			if (hasEmitter)
			{
				if (!offroad)
				{
					if (speed > 15)
					{
						// On road above speed 15, sideways slip over 14 counts as a drift. Below
						// 15 with gas, skid marks and drift particles show wheelspin.
						if (Mathf.Abs (movementDelta.x) > 14f)
						{
							drifting = true;
							
							ActivateSkidmarks ();
							
							if (emitParticle && GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation)
							{
								particleDrift.Emit (2);
								emitParticle = false;
							}
							else
							{
								emitParticle = true;
							}
						}
						else
						{
							drifting = false;
							
							DeactivateSkidmarks ();
						}
					}
					else if (gas && canDrive)
					{
						ActivateSkidmarks ();
						
						if (emitParticle && GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation)
						{
							particleDrift.Emit (1);
							emitParticle = false;
						}
						else
						{
							emitParticle = true;
						}
					}
					else
					{
						DeactivateSkidmarks ();
					}
				}
				else if (speed > 5)
				{
					if (emitParticle && GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation)
					{
						particleDust.Emit (1);
						emitParticle = false;
					}
					else
					{
						emitParticle = true;
					}
				}
			}

			float desiredDrift = 0;
			
			if (drifting)
			{
				// The visual drift yaw follows yaw rate, and is damped when the yaw rate is close
				// to 1.
				desiredDrift = myRigidbody.angularVelocity.y * drift * Mathf.Clamp01 (Mathf.Abs (myRigidbody.angularVelocity.y - 1));
			}
			
			tempDrift = Mathf.SmoothStep (tempDrift, desiredDrift, 0.12f);
			
			vehicleFall = Mathf.SmoothStep (vehicleFall, 0, 0.7f);
			vehicleRoll = Mathf.Clamp (Mathf.SmoothStep (vehicleRoll, (speed / 2 * tempSteer / 10), 0.1f), -35f, 35f);
			// Pitch follows the drop in speed over one step: a drop of 0.5 aims at 2 degrees,
			// clamped to plus or minus 7.
			vehiclePitch = Mathf.Clamp (Mathf.SmoothStep (vehiclePitch, (prevSpeed - speed) * 4, 0.2f), -7f, 7f);
			
			carCollider.transform.localEulerAngles = new Vector3 (0, tempDrift * Mathf.Clamp01 (topSpeed / 15), 0);
			carModel.transform.localEulerAngles = new Vector3 (vehiclePitch + vehicleFall, 0, vehicleRoll);
			
			if (!gas)
			{
				if (speed < 15)
				{
					// Off the gas below speed 15, extra drag rises 0.175 per step, up to 150,
					// which brings the car to rest. Pressing the gas resets it.
					additiveDrag += 0.175f;
					additiveDrag = Mathf.Clamp (additiveDrag, 0, 150);
				}
				
				myRigidbody.drag = (topBrake + additiveDrag);
			}
			else
			{
				myRigidbody.drag = topDrag;
				additiveDrag = 0;
			}
			
			// Extra gravity keeps the car on the road. In the air, a stronger downward force is
			// used.
			movementForce -= Vector3.up * gravityGrounded;
			
			myRigidbody.AddForce (movementForce, ForceMode.Force);
			myRigidbody.AddTorque (torqueForce, ForceMode.VelocityChange);
		}
		else
		{
			DeactivateSkidmarks ();
			
			carShadow.transform.localScale = Vector3.SmoothDamp (carShadow.transform.localScale, Vector3.zero, ref shadowV, 0.1f);
			
			// In the air, the model noses over toward 90 degrees while roll and pitch settle.
			vehicleFall = Mathf.SmoothStep (vehicleFall, 90, 0.065f);
			vehicleRoll = Mathf.SmoothStep (vehicleRoll, 0, 0.3f);
			vehiclePitch = Mathf.SmoothStep (vehiclePitch, 0, 0.3f);
			
			carCollider.transform.localEulerAngles = new Vector3 (0, tempDrift * Mathf.Clamp01 (topSpeed / 15), 0);
			carModel.transform.localEulerAngles = new Vector3 (vehiclePitch + vehicleFall, 0, vehicleRoll);
			
			myRigidbody.AddForce (-Vector3.up * gravityJumping, ForceMode.Force);
		}
		
		carModel.transform.localPosition = new Vector3 (0f, Mathf.Abs (vehiclePitch * 1.8f + vehicleRoll) / 100, 0f);
		// Rights the car 10% per step toward upright, while keeping its heading.
		Quaternion desiredRotation = Quaternion.LookRotation (transform.forward, Vector3.up);
		transform.rotation = Quaternion.Slerp (transform.rotation, desiredRotation, 0.1f);
		
		if (cam && !AI)
		{
			cam.ManualUpdate ();
		}
		
		// timer is wrapped before it is tested, so the spline lookup runs on steps 0, 6, 12 and so
		// on for AI, and every 3 steps for the player.
		if (splineFixedUpdate)
		{
			if (AI)
				timer = (int)Mathf.Repeat (timer, 6f);
			else
				timer = (int)Mathf.Repeat (timer, 3f);
			
			if (timer == 0)
			{
				GetSplinePercent ();
			}
			
			timer ++;
		}
	}
	
	/// <summary>
	/// Eases the finished car into its end spot. The remaining distance fraction can only shrink,
	/// and rotation and velocity both follow it. Halfway there, rotation is half blended toward the
	/// target and velocity is half the crossing velocity. Once the car is slower than 1, it is
	/// frozen as kinematic.
	/// </summary>
	private void FinishAnimation ()
	{
		carShadow.transform.localScale = Vector3.SmoothDamp (carShadow.transform.localScale, new Vector3 (4.075985f, 3.960099f, 1f), ref shadowV, 0.1f);
		
		prevDistance = targetDistance;
		
		float tempTargetDistance = Mathf.Clamp01 (Vector2.Distance (new Vector2 (transform.position.x, transform.position.z), new Vector2 (finishTarget.position.x, finishTarget.position.z)) / distanceToFinishTarget);
		
		if (tempTargetDistance < prevDistance)
		{
			targetDistance = tempTargetDistance;
		}
		else
		{
			targetDistance = prevDistance;
		}
		
		transform.rotation = Quaternion.Slerp (finishRotation, finishTarget.rotation, 1 - targetDistance);
		
		myRigidbody.velocity = finishDelta * targetDistance;
		
		// Turns the velocity to face the target while keeping its length.
		myRigidbody.velocity = Vector3.RotateTowards (myRigidbody.velocity, (finishTarget.position - transform.position).normalized, 1, 0);
		
		if (speed > 8)
		{
			drifting = true;
			ActivateSkidmarks ();
		}
		else
		{
			drifting = false;
			DeactivateSkidmarks ();
		}
		
		vehicleFall = Mathf.SmoothStep (vehicleFall, 0, 0.7f);
		vehicleRoll = Mathf.SmoothStep (vehicleRoll, 0f, 0.3f);
		vehiclePitch = Mathf.SmoothStep (vehiclePitch, 0f, 0.3f);
		
		carModel.transform.localEulerAngles = new Vector3 (vehiclePitch + vehicleFall, 0, vehicleRoll);
		
		if (speed < 1 && !myRigidbody.isKinematic)
		{
			myRigidbody.velocity = Vector3.zero;
			myRigidbody.angularVelocity = Vector3.zero;
			myRigidbody.isKinematic = true;
		}
	}
	
	/// <summary>
	/// Turns the emitters on and posts the skid sound once. It does nothing in Simulation, off
	/// road, in the air, or when already active.
	/// </summary>
	private void ActivateSkidmarks ()
	{
		if (skidActivated || GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation || offroad || !grounded)
		{
			return;
		}

		AkSoundEngine.PostEvent ("skid_start", gameObject);

		foreach (GameObject skidmarkEmitter in skidmarkEmitters)
		{
			skidmarkEmitter.SetActive (true);
		}

		skidActivated = true;
	}
	
	/// <summary>
	/// Leaves the current trails behind under skidmarkGroup, with emission stopped. Inactive
	/// clones, set up for the quality level, take their places under carCollider, ready for the
	/// next ActivateSkidmarks. Quality levels outside 0 to 4 keep the cloned settings.
	/// </summary>
	private void DeactivateSkidmarks ()
	{
		if (!skidActivated)
		{
			return;
		}

		AkSoundEngine.PostEvent ("skid_stop", gameObject);

		ArrayList instances = new ArrayList ();
		
		foreach (GameObject skidmarkEmitter in skidmarkEmitters)
		{
			//Parent skidmark Emitter to his skidmark parent
			skidmarkEmitter.transform.SetParent (skidmarkGroup.transform);
			
			//Stop the emitter
			CarSkidmark oldSkidmark = skidmarkEmitter.GetComponent<CarSkidmark> ();
			oldSkidmark.trailParent = skidmarkGroup.transform;
			oldSkidmark.emit = false;
			
			//Put emitter at spawnpoint
			GameObject instance = Instantiate (skidmarkEmitter);
			// The clone takes the original name before the original is renamed with the _finished
			// suffix.
			instance.name = skidmarkEmitter.name;
			
			//Check quality
			CarSkidmark newSkidmark = instance.GetComponent<CarSkidmark> ();
			newSkidmark.emit = true;
			
			switch (QualitySettings.GetQualityLevel ())
			{
				case 4:
					newSkidmark.lifeTime = 5;
					newSkidmark.minVertexDistance = 1;
					newSkidmark.maxVertexDistance = 2;
					break;
				case 3:
					newSkidmark.lifeTime = 4;
					newSkidmark.minVertexDistance = 1.25f;
					newSkidmark.maxVertexDistance = 2.25f;
					break;
				case 2:
					newSkidmark.lifeTime = 3;
					newSkidmark.minVertexDistance = 1.5f;
					newSkidmark.maxVertexDistance = 2.5f;
					break;
				case 1:
					newSkidmark.lifeTime = 2;
					newSkidmark.minVertexDistance = 1.75f;
					newSkidmark.maxVertexDistance = 2.75f;
					break;
				case 0:
					newSkidmark.lifeTime = 2;
					newSkidmark.minVertexDistance = 2;
					newSkidmark.maxVertexDistance = 3;
					break;
			}
			
			//Set same position as original emitter but child of car
			instance.transform.position = skidmarkEmitter.transform.position;
			
			instance.transform.SetParent (carCollider.transform);
			
			instance.SetActive (false);
			
			//Replace emitter in array
			instances.Add (instance);
			skidmarkEmitter.name = skidmarkEmitter.gameObject.name + "_finished";
		}
		
		// Replacing the slots makes the next activation use the fresh clones.
		for (int i = 0; i < instances.Count; i ++)
		{
			skidmarkEmitters[i] = (GameObject)instances[i];
		}
		
		skidActivated = false;
	}
	
	/// <summary>
	/// Runs every 3 physics steps. It feeds speed to the sound engine, picks a lane from the
	/// nearest car or obstacle ahead, updates the timer display, stops tunnelling through walls,
	/// and updates the camera reference point.
	/// </summary>
	private void SlowUpdate ()
	{
		// For example, speed 20 gives 800 + 1200 = 2000.
		AkSoundEngine.SetRTPCValue ("rpm_panda", 800 + (speed * 60), gameObject);
		AkSoundEngine.SetRTPCValue ("speed", Mathf.Clamp (speed, 0f, 70f), gameObject);
		
		//Check overtake status by raycast
		if (!justStarted && GameManager.Instance.currentGameMode != GameManager.GameMode.Simulation)
		{
			previousCar = null;
			previousObstacle = null;
			float maxDistance = 70f;
			
			foreach (CarBehavior car in raceManager.carScripts)
			{
				Vector2 otherCar = new Vector2 (car.gameObject.transform.position.x, car.gameObject.transform.position.z);
				Vector3 localOtherCar = transform.InverseTransformPoint (car.gameObject.transform.position);
				// The look-ahead shrinks with the other car's speed: a car at 36.5 gives 1 - 0.25,
				// so 0.75 * 70 = 52.5. Each hit lowers maxDistance, so the nearest one wins. The z
				// > 1 test excludes this car itself.
				float speedFactor = 1 - Mathf.Clamp01 (Mathf.Pow (car.speed, 2) / Mathf.Pow (73, 2));
				float tempDistance = Vector2.Distance (new Vector2 (transform.position.x, transform.position.z), otherCar);
				
				if (tempDistance < speedFactor * maxDistance && localOtherCar.z > 1 && Mathf.Abs (localOtherCar.x) < 5 && Mathf.Abs (localOtherCar.y) < 5)
				{
					previousCar = car;
					previousObstacle = null;
					maxDistance = tempDistance;
				}
			}
			
			// Obstacles are checked after cars and count up to 2 units behind, so a closer
			// obstacle replaces a car found earlier.
			foreach (CarObstacle obstacle in raceManager.carObstacles)
			{
				Vector2 otherCar = new Vector2 (obstacle.gameObject.transform.position.x, obstacle.gameObject.transform.position.z);
				Vector3 localOtherCar = transform.InverseTransformPoint (obstacle.gameObject.transform.position);
				float speedFactor = 1 - Mathf.Clamp01 (Mathf.Pow (obstacle.speed, 2) / Mathf.Pow (73, 2));
				float tempDistance = Vector2.Distance (new Vector2 (transform.position.x, transform.position.z), otherCar);
				
				if (tempDistance < speedFactor * maxDistance && localOtherCar.z > -2 && Mathf.Abs (localOtherCar.x) < 5 && Mathf.Abs (localOtherCar.y) < 5)
				{
					previousCar = null;
					previousObstacle = obstacle;
					maxDistance = tempDistance;
				}
			}
			
			if (previousCar != null)
			{
				// If the car ahead is not overtaking, this car moves to the second lane. If it is
				// overtaking, this car returns to its own lane.
				switch (previousCar.overtakeStatus)
				{
					case OvertakeStatus.None:
						ActivateOvertakeHelper (OvertakeStatus.Overtake);
						overtakeStatus = OvertakeStatus.Overtake;
						carPivot.currentStrafe = carPivot.secondStrafe;
						break;
					case OvertakeStatus.Overtake:
						ActivateOvertakeHelper (OvertakeStatus.None);
						overtakeStatus = OvertakeStatus.None;
						carPivot.currentStrafe = carPivot.firstStrafe;
						break;
				}
			}
			else if (previousObstacle != null)
			{
				// Lane dodging needs two distinct lanes. A side obstacle only blocks one side of
				// zero offset, and the reverse flag swaps the sides.
				if (carPivot.firstStrafe != carPivot.secondStrafe)
				{
					switch (previousObstacle.lane)
					{
						case CarObstacle.Lane.Center:
							ActivateOvertakeHelper (OvertakeStatus.Obstacle);
							carPivot.currentStrafe = carPivot.secondStrafe;
							break;
						case CarObstacle.Lane.Left:
							ActivateOvertakeHelper (OvertakeStatus.Obstacle);
							
							if (previousObstacle.reverse)
							{
								if (carPivot.currentStrafe > 0f)
								{
									carPivot.currentStrafe = 0;
								}
							}
							else
							{
								if (carPivot.currentStrafe < 0f)
								{
									carPivot.currentStrafe = 0;
								}
							}
							
							break;
						case CarObstacle.Lane.Right:
							ActivateOvertakeHelper (OvertakeStatus.Obstacle);
							
							if (previousObstacle.reverse)
							{
								if (carPivot.currentStrafe < 0f)
								{
									carPivot.currentStrafe = 0;
								}
							}
							else
							{
								if (carPivot.currentStrafe > 0f)
								{
									carPivot.currentStrafe = 0;
								}
							}
							break;
					}
				}
			}
			else
			{
				overtakeStatus = OvertakeStatus.None;
				carPivot.currentStrafe = carPivot.firstStrafe;
			}
		}
		
		if (!AI && !GameManager.Instance.isRacePaused)
		{
			GameManager.Instance.guiElements.inGameView.raceTime.text = GameManager.Instance.ConvertSecondsToTime (totalTime - currentPauseTime);
		}

		if (!recorderAI)
		{
			RaycastHit hit;
		
			// If rayMask geometry lies between the last and current positions, one unit up, the
			// car is put back and slowed.
			if (Physics.Linecast (prevPosition + Vector3.up, transform.position + Vector3.up, out hit, rayMask))
			{
				transform.position = prevPosition;
				myRigidbody.velocity /= 1.5f;
			}

			prevPosition = transform.position;
		}
		
		if (impactTimer > 0)
		{
			impactTimer --;
		}
		
		if (!AI && cam)
		{
			// The point lies along horizontal velocity, at least 1 unit and speed/9 units ahead.
			// At zero velocity, it is the car's own position.
			Vector3 refPointPos = transform.position + (new Vector3 (myRigidbody.velocity.x, 0, myRigidbody.velocity.z).normalized * Mathf.Clamp (speed / 9, 1, Mathf.Infinity));
			screenRefPoint = cameraComponent.WorldToScreenPoint (refPointPos);
			screenRefPoint = new Vector3 (screenRefPoint.x - Screen.width / 2, screenRefPoint.y - Screen.height / 2, 0);
		}
		
		if (totalTime - currentPauseTime > 300)
		{
			canRecordGhost = false;
		}
	}
	
	/// <summary>
	/// Positive while the car moves away from the listener point between calls.
	/// </summary>
	private void EvaluateDopplerEffect ()
	{
		prevDopplerDistance = newDistance;
		
		newDistance = Vector3.Distance (transform.position, wwiseListener.transform.position - Vector3.up * 50);
		
		dopplerDistance = newDistance - prevDopplerDistance;
		
		AkSoundEngine.SetRTPCValue ("doppler", dopplerDistance, gameObject);
	}
	
	/// <summary>
	/// Briefly raises the pivot's overtakeHelper (12 for obstacles, 8 otherwise) for 0.3 s. It
	/// skips the change when the status is unchanged or both lanes are the same.
	/// </summary>
	private void ActivateOvertakeHelper (OvertakeStatus newStatus)
	{
		if (overtakeStatus == newStatus || carPivot.firstStrafe == carPivot.secondStrafe)
		{
			return;
		}
		
		if (newStatus == OvertakeStatus.Obstacle)
		{
			carPivot.overtakeHelper = 12;
			Invoke ("StopOvertakeHelper", 0.3f);
		}
		else
		{
			carPivot.overtakeHelper = 8;
			Invoke ("StopOvertakeHelper", 0.3f);
		}
	}
	
	private void StopOvertakeHelper ()
	{
		carPivot.overtakeHelper = 0;
		// Also cancels any other pending clear, so one helper burst ends with a single clear.
		CancelInvoke ("StopOvertakeHelper");
	}
	
	/// <summary>
	/// Every hit sets additiveDrag to 0 and divides tempAccel, and the first two cases also slow
	/// the car. Sounds are rate-limited by impactTimer.
	/// </summary>
	private void OnCollisionEnter (Collision coll)
	{
		//Car collision
		if (coll.gameObject.layer == 13)
		{
			additiveDrag = 0f;
			myRigidbody.velocity /= 1.05f;
			tempAccel /= 1.5f;
		}
		//Static crash
		else if (coll.gameObject.layer == 22)
		{
			if (impactTimer == 0)
			{
				AkSoundEngine.PostEvent ("impact_environment", gameObject);
				impactTimer = impactWait;
			}
			
			particleSpark.transform.position = coll.contacts[0].point;
			particleSpark.Emit (1);
			
			additiveDrag = 0f;
			myRigidbody.velocity /= 1.05f;
			tempAccel /= 1.5f;
		}
		//Player collision from AI car
		else if (coll.gameObject.layer == 9)
		{
			additiveDrag = 0f;
			tempAccel /= 1.1f;
			
			if (impactTimer == 0)
			{
				AkSoundEngine.PostEvent ("impact_car", gameObject);
				impactTimer = impactWait;
			}
			
			particleSpark.transform.position = coll.contacts[0].point;
			particleSpark.Emit (1);
			
			Vector3 diff = coll.rigidbody.position - myRigidbody.position;
			diff.y = 0;
			
			// The other body is pushed away horizontally with a fixed force.
			coll.rigidbody.AddForce (diff.normalized * 200);
		}
	}
	
	private void OnTriggerEnter (Collider coll)
	{
		//inGame
		if (coll.gameObject.layer == 12)
		{
			// Unscaled time matches the lap clock used in Update.
			float crossTime = Time.unscaledTime;
			
			if (isDemoAI)
			{
				// A demo AI is teleported back to the start at EndLine and its percent is
				// re-found, so it laps forever.
				if (coll.gameObject.name == "EndLine")
				{
					Transform newPosition = GameObject.Find ("Position_0").transform;
					transform.position = newPosition.position;
					transform.rotation = newPosition.rotation;
					prevPosition = newPosition.position;
					
					myRigidbody.velocity = Vector3.zero;
					myRigidbody.angularVelocity = Vector3.zero;
					
					oldPercent = -1;
					percent = trackSpline.GetClosestPointParam (carCollider.transform.position, 3);
				}
			}
			else if (halfTrackDone)
			{
				// Counts only after halfTrackDone was re-armed, so touching the line twice in a
				// row adds no lap.
				halfTrackDone = false;
				
				lapTime = crossTime - lapStartTime - totalPauseTime;

				// The crossing at lap 0 adds nothing to lapTimes. Only later crossings close a lap
				// and restart the lap clock.
				if (currentLap > 0)
				{
					lapStartTime = crossTime;
					totalPauseTime = 0f;
					
					lapTimes.Add (lapTime);
				}
				
				if (currentLap < GameManager.Instance.selectedTrack.trackLaps)
				{
					currentLap ++;

					if (!AI)
					{
						if (GameManager.Instance.selectedTrack.trackLaps == ITEMTrack.TrackLaps.OneLapOneWay)
						{
							GameManager.Instance.guiElements.inGameView.UpdateLaps (1, 1, true);
						}
						else
						{
							GameManager.Instance.guiElements.inGameView.UpdateLaps (currentLap, GameManager.Instance.selectedTrack.trackLaps, false);
						}

						if (currentLap == GameManager.Instance.selectedTrack.trackLaps && GameManager.Instance.selectedTrack.trackLaps > 1)
							AkSoundEngine.PostEvent ("final_lap", gameObject);
					}

				}
				else
				{
					// A recorder AI never finishes. At EndLine it restarts like a demo car.
					if (recorderAI)
					{
						if (coll.gameObject.name == "EndLine")
						{
							Transform newPosition = GameObject.Find ("Position_0").transform;
							transform.position = newPosition.position;
							transform.rotation = newPosition.rotation;
							prevPosition = newPosition.position;
							
							myRigidbody.velocity = Vector3.zero;
							myRigidbody.angularVelocity = Vector3.zero;
							
							oldPercent = -1;
							percent = trackSpline.GetClosestPointParam (carCollider.transform.position, 3);
						}

						return;
					}

					canDrive = false;
					
					float finishTime = 0f;
					
					foreach (float tmpTime in lapTimes)
					{
						finishTime += tmpTime;
					}
					
					// Finish order is the size of the grid after this car is added.
					GameManager.Instance.finishGrid.Add (this);
					
					arrivePosition = GameManager.Instance.finishGrid.Count;
					
					if (GameObject.Find ("FinishStage"))
					{
						// Finishers past the fourth share the spot EndPosition_4.
						finishTarget = GameObject.Find ("EndPosition_" + Mathf.Clamp (arrivePosition, 0, 4)).transform;
						
						finishDelta = myRigidbody.velocity;
						
						finishRotation = transform.rotation;
						
						distanceToFinishTarget = Vector2.Distance (new Vector2 (transform.position.x, transform.position.z), new Vector2 (finishTarget.position.x, finishTarget.position.z));
						
						goToFinishTarget = true;
						// Moving to another layer and disabling the mesh collider keep the parked
						// car out of contacts.
						gameObject.layer = 21;
						carCollider.GetComponent<MeshCollider> ().enabled = false;
					}
					
					Invoke ("StopEngine", 2.5f);
					
					// finishTime is the sum of the recorded laps.
					if (AI && GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)
					{
						GameObject.Find ("GameManager").GetComponent<SimulationSystem> ().Arrived (finishTime);
					}
					else if (!AI)
					{
						GameManager.Instance.pauseManager.canPause = false;
						GameManager.Instance.pauseManager.isPaused = false;
						
						AkSoundEngine.PostEvent ("race_end", GameManager.Instance.gameObject);

						GameManager.Instance.guiElements.inGameView.animCount_finish.DoFadeIn ();

						if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
						{
							GameManager.Instance.guiElements.inGameView.pauseButtonAnimator.DoFadeOut ();
						}

						// Kilometres are saved and performance is consumed at 1.8 s, before
						// FinishRace runs at 2.2 s.
						if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
						{
							Invoke ("SaveKMs", 1.8f);
						}
						
						if (GameManager.Instance.currentGameMode != GameManager.GameMode.Tutorial)
						{
							GetComponent<CarPerformance> ().Invoke ("ConsumeValues", 1.8f);
						}

						raceManager.StopObstacles ();

						Invoke ("FinishRace", 2.2f);
						
						cam.finishTarget = GameObject.Find ("CameraFinish");
					}
				}
			}
		}
		else
		{
			// A waypoint sets both lanes and ends the start phase that blocks the overtake scan.
			if (coll.gameObject.layer == 8 && canDrive)
			{
				justStarted = false;
				
				TrackWaypoint tempWaypoint = coll.gameObject.GetComponent<TrackWaypoint> ();
				
				carPivot.DoStrafe (tempWaypoint.firstLane, tempWaypoint.secondLane);
			}
			//Slowdowns
			else if (coll.gameObject.layer == 20)
			{
				if (AI)
				{
					if (speed > 25)
					{
						// A new slowdown restarts the 0.2 s release timer rather than adding a
						// second one.
						forcedBrake = true;
						
						CancelInvoke ("UnforceBrake");
						Invoke ("UnforceBrake", 0.2f);
					}
				}
			}
			else if (coll.gameObject.layer == 14 && !AI)
			{
				cam.StartRotationTowards (coll.GetComponent<TrackCamera> ().camAngle);
			}
			else if (coll.gameObject.layer == 23)
			{
				// The event is chosen by whether the trigger's name contains ON.
				if (coll.name.Contains ("ON"))
				{
					AkSoundEngine.PostEvent ("wood_on", gameObject);
				}
				else
				{
					AkSoundEngine.PostEvent ("wood_off", gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Adds this race's progress to the stored total and stores it as the last race value.
	/// </summary>
	public void SaveKMs ()
	{
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat ("user_kms", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat ("user_kms") + raceProgress);
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat ("user_lastKms", raceProgress);
	}
	
	private void FinishRace ()
	{
		canRecordGhost = false;

		// Ghost recording stops before the compressed ghost string is sent, so no sample is added
		// after it.
		GameObject.Find ("StartGrid").GetComponent<RaceManager> ().PlayerFinished (totalTime, GameManager.Instance.CompressString (ghostData), arrivePosition);
	}
	
	private void StopEngine ()
	{
		AkSoundEngine.PostEvent ("engine_panda_stop", gameObject);
	}
	
	void OnDrawGizmos ()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawRay (ray);

		if (!trackSpline)
		{
			return;
		}
		
		// Draws the AI look-ahead pivots, or the player's current spline point.
		if (AI && AIpivotPosition)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere (AIpivotPosition.transform.position, 0.4f);
			Gizmos.DrawWireSphere (AIpivotPositionFar, 0.4f);
		}
		else
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere (trackSpline.GetPositionOnSpline (percent), 0.4f);
		}
	}
	
	/// <summary>
	/// Removes the objects this car created at runtime and posts stop events for its sounds.
	/// </summary>
	void OnDestroy ()
	{
		Destroy (carPivot.gameObject);
		Destroy (AIpivotPosition.gameObject);
		
		Destroy (skidmarkGroup);
		AkSoundEngine.PostEvent ("engine_panda_stop", gameObject);
		AkSoundEngine.PostEvent ("dirt_off", gameObject);
		AkSoundEngine.PostEvent ("skid_stop", gameObject);
	}
}
