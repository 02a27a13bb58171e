/*
 * Replays a recorded run as a ghost car along the track spline. Awake destroys the object when
 * there is no GameManager or in Demo and Simulation modes; otherwise it adds a floating mark,
 * detaches to the scene root and finds "TrackSpline". InitGhost must come next: it picks the color
 * and label from its mode argument, decompresses the data and parses it into posList. StartGhost
 * checks the ghostMode field, which InitGhost does not set, then places the ghost and starts
 * stepping. FixedUpdate moves to a new recorded point every stepGain physics steps, fading the
 * ghost, and StopGhost hides it and halts.
 */
using UnityEngine;
using System.Globalization;

public class GhostBehavior : MonoBehaviour
{

	/// <summary>
	/// Its color is set at 70 percent alpha in InitGhost, its alpha is rewritten each step, and
	/// StopGhost sets it fully transparent.
	/// </summary>
	public Material ghostMaterial;

	public GameObject effects;

	[HideInInspector]
	public bool active;

	[HideInInspector]
	public Color mainColor;

	[HideInInspector]
	public enum GhostMode
	{
		LocalBest,
		LocalPrize,
		LocalTour,
		WorldBest,
		Next,
		Rival,
		Off
	}

	[HideInInspector]
	public GhostMode ghostMode;

	/// <summary>
	/// One spline position for each recorded step; FixedUpdate wraps the offset values into 0 to 1.
	/// </summary>
	[HideInInspector]
	public float[] posList;

	[HideInInspector]
	public bool initialized;

    // POSITION
    float spaceGain = 1f;
    /// <summary>
    /// Each recorded point is held for this many FixedUpdate calls, and stepping starts at this
    /// index after SetGhostToFirstPosition used index 0.
    /// </summary>
    int stepGain = 3;
    int posCount;

    // DATA
    string ghostData = string.Empty;    

    /// <summary>
    /// Counts FixedUpdate calls; a new point is taken whenever it wraps to 0.
    /// </summary>
    int timer = 0;   

    /// <summary>
    /// Starts at 0 so the ghost fades in from invisible.
    /// </summary>
    float alpha;

    bool ghostFixedUpdate;
    Spline spline;
    Quaternion targetRotation;

    PlayerMark playerMark;
    
    Vector3 nextPoint;
    Vector3 targetPosition;
    Vector3 smoothVelocity;
    
    //  INIT
    void Awake()
    {    		
		// Enforce correct startup flow
		if (!GameManager.Instance)
		{
			Destroy (gameObject);
			return;
		}
		
		// No ghost exists in Demo or Simulation, so StartGhost is never reached there.
		if (GameManager.Instance.currentGameMode == GameManager.GameMode.Demo || GameManager.Instance.currentGameMode == GameManager.GameMode.Simulation)
		{
			Destroy (gameObject);
			return;
		}

        // Created here because InitGhost writes to playerMark.
        AddPlayerMark();

        // Remove GhostBehavior from children to keep ghost always on Hierarchy root
        transform.SetParent(null);
        // The scene needs an object named "TrackSpline" with a Spline component.
        spline = GameObject.Find("TrackSpline").GetComponent<Spline>();

    }

    // Set ghost to initial spline position
    public void InitGhost(GhostMode mode, Texture2D avatar, string data)
    {
        
        // GhostMode.Off has no case, so mainColor keeps its earlier value and the label is not
        // set.
        switch (mode)
        {
            case GhostMode.LocalBest:
                mainColor = new Color(1f, 0.66f, 0f, 1f);
                playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_local").ToUpper());
                break;
            case GhostMode.LocalPrize:
                mainColor = new Color(0.1f, 0.5f, 0f, 1f);
                playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_local").ToUpper());
                break;
            case GhostMode.LocalTour:
                mainColor = new Color(1f, 0.66f, 0f, 1f);
                playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_tour").ToUpper());
                break;
            case GhostMode.WorldBest:
                mainColor = new Color(1f, 0f, 0f, 1f);
                playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_best").ToUpper());
                break;
            case GhostMode.Next:
                mainColor = new Color(0f, 0.2f, 1f, 1f);
                playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_next").ToUpper());
                break;
            case GhostMode.Rival:
                mainColor = new Color(1f, 0f, 0f, 1f);
                playerMark.SetText(LanguageManager.Instance.GetLocalizedString("pr_race_ghost_rival").ToUpper());
                break;
        }

        if (string.IsNullOrEmpty(data))
        {
            ghostData = string.Empty;
        }
        else
        {
            ghostData = GameManager.Instance.DecompressString(data.Replace(' ', '+')); //Uncompress Data.
        }

        playerMark.ReceiveAvatar(avatar);
        playerMark.SetColor(mainColor);                       
		// The material takes the mode color; the 0.7 alpha lasts only until FixedUpdate writes its
		// own alpha.
		ghostMaterial.color = new Color(mainColor.r, mainColor.g, mainColor.b, 0.7f);

        // Re-sync some points
        posList = new float[0];

        // Each comma-separated entry must parse as a dot-decimal float. If one does not,
        // float.Parse throws here and initialized stays false.
        if (!string.IsNullOrEmpty(data))
        {
            // Split data
            string[] stringList = ghostData.Split(new char[] { ',' });
            // The split runs on the decompressed ghostData, so "0.1,0.1002" yields two steps.
            posList = new float[stringList.Length];

            for (int i = 0; i < stringList.Length; i++)
            {
                posList[i] = float.Parse(stringList[i], CultureInfo.InvariantCulture);
            }          
        }

        // Reached only if every entry parsed; StartGhost refuses to run otherwise.
        initialized = true;

        if (string.IsNullOrEmpty(ghostData))
        {
            GameManager.Instance.Log("No ghost or rival data for this racetrack.");
        }
        else
        {
            GameManager.Instance.Log("Ghost correctly initialized with " + posList.Length + " total steps.");
        }     
        

	}

    // Add Handling for character mark.
    void AddPlayerMark()
    {
        // Create PlayerMark
        GameObject mark = (GameObject)Instantiate(Resources.Load("Prefabs/Cars/PlayerMark"));
        playerMark = mark.GetComponent<PlayerMark>();
        playerMark.heightFromCar = 2.5f;
        mark.transform.SetParent(transform);
        mark.transform.localPosition = new Vector3(-4.3f, 2.5f, 0f);
    }

    // External call, called from lapManager.IndicationPanel
    public void StartGhost()
    {
		// Each guard destroys the ghost instead of leaving an idle object in the race.
		if (!initialized)
		{
			GameManager.Instance.Log("Cannot start non initialized ghost.");
			Destroy(gameObject);
			return;
		}

		if (ghostMode == GhostMode.Off)
		{
			Destroy(gameObject);
			return;
		}
        if (string.IsNullOrEmpty(ghostData))
        {
            Destroy(gameObject);
            return;
        }

        // FixedUpdate reads posList[stepGain] on its first step, so the data needs more than
        // stepGain entries.
        posCount = stepGain;
        SetGhostToFirstPosition();        
       
        active = true;
        ghostFixedUpdate = true;

    }

    public void StopGhost()
    {
        if (playerMark)
            playerMark.FadeOut();

        ghostFixedUpdate = false;
        // The ghost turns fully transparent at once; with active false the next FixedUpdate turns
        // effects off and stops movement.
        ghostMaterial.color = new Color(0f, 0f, 0f, 0f);
        active = false;
    }

    void SetGhostToFirstPosition()
    {        
        // posList has at least one entry here because StartGhost has already returned on empty
        // ghostData.
        float point1 = posList[0];
        
		targetPosition = spline.GetPositionOnSpline(point1);
        transform.position = targetPosition;

    }

    void FixedUpdate()
    {

        if (ghostFixedUpdate)
        {
            // Calculate delay time
            timer = (int)Mathf.Repeat(timer, stepGain);

            // Since timer starts at 0, the first FixedUpdate takes a step and later steps follow
            // every stepGain calls.
            if (timer == 0)
            {
                ///////////////////////////////       POINT CALCULATIONS        ///////////////////////////////

                float point1 = posList[posCount];
                // The position sits one spaceGain ahead of the recording and the look target two
                // ahead, both wrapped past 1, so 0.999 plus 0.002 becomes 0.001.
                float actualPoint = Mathf.Repeat(point1 + (spaceGain / spline.Length), 1f);
                float nextBestPoint = Mathf.Repeat(posList[posCount] + (spaceGain * 2f / spline.Length), 1f);


                ///////////////////////////////       APPLY POSITION & ROTATION          ///////////////////////////////

                targetPosition = spline.GetPositionOnSpline(actualPoint);
                nextPoint = spline.GetPositionOnSpline(nextBestPoint);

                // Semi-wipe ghost when gets near finish
                posCount++;
                
                // The rest of this step still runs after StopGhost; the next FixedUpdate no longer
                // steps, so posList is not read past its end.
                if (posCount >= posList.Length)
                    StopGhost();

                // In the last 30 steps alpha drops 0.2 a step, reaching 0 in five; elsewhere, once
                // past the spline start, it rises 0.1 a step.
                bool nearFinish = posCount > posList.Length - 30;
                if (nearFinish)
                {
                    // The exact comparison works because Clamp01 caps the summed 0.1 steps at
                    // exactly 1.
                    if (alpha == 1f && playerMark)
                        playerMark.FadeOut();

                    alpha -= 0.2f;
                }
                else if (point1 > 0.0001f)
                {
                    // When the ghost first appears the mark fades in and a fade-out is scheduled
                    // five seconds later.
                    if (alpha == 0f && playerMark)
                    {
                        playerMark.FadeIn();
                        playerMark.Invoke("FadeOut", 5f);
                    }

                    alpha += 0.1f;
                }

                alpha = Mathf.Clamp01(alpha);
                Color currentColor = ghostMaterial.color;
                ghostMaterial.color = new Color(currentColor.r, currentColor.g, currentColor.b, alpha);

                // With 1000 points the mark fades in at step 900 and starts fading out at step
                // 971.
                if (posCount == posList.Length - 100)
                {
                    playerMark.FadeIn();
                }
            }
            // Increment timer for delay time
            timer++;
        }

        if (active)
		{	
			effects.SetActive(true);
			
			// Apply
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(nextPoint - transform.position), 0.35f);
			transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);		
			transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref smoothVelocity, 0.12f);

		} else {
			effects.SetActive(false);
		}

    }
}
