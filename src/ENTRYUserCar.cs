/*
 * Builds and drives one entry of a scrolling car list. SetupCarEntry copies a Car's values and
 * fills a child scroller in one of three ways: a single textured model with an energy and repair
 * panel for the player's car, a single model drawn with the hidden material, or one model plus one
 * color dot for each shop car sharing the title. UpdateEntry is called from outside, needs Start
 * to have run first, and turns the scroll position into snappedPosition and selectedCarID. Select
 * and Deselect then light or reset the turntable of the snapped model. availableIDs, scroller
 * children and color dots share one index order.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class ENTRYUserCar : MonoBehaviour {

	[HideInInspector]
	public ObscuredString selectedCarID = "101";
	
	[HideInInspector]
	public ObscuredBool playerCar = false;
	
	[HideInInspector]
	public ObscuredBool hiddenCar = false;	

	[Header("Basic UI")]
	public Text carTitle;
	public Text carLevel;
	public Sprite backgroundOn;
	public Sprite backgroundOff;
	public GameObject entryGroup;
	public GameObject bgGroup;

	[Header("Model group")]
	public GameObject hiddenGroup;
	public GameObject modelEntry;
	public Transform scroller;
	public Material carMaterial;
	/// <summary>
	/// Start links this to the user view's scroll rect through OtherScrollRect.
	/// </summary>
	public SecondScrollRect secondScrollRect;

	[Header("Energy group")]
	public GameObject infoGroup;
	public Transform energyContainer;
	public Text energyText;
	public Text repairText;
	public Sprite energy_on;
	public Sprite energy_off;

	[Header("Colors group")]
	public GameObject colorsGroup;
	public Transform colorsContainer;
	public GameObject colorEntry;

	/// <summary>
	/// These plain ints are copied from the Car in SetupCarEntry.
	/// </summary>
	[HideInInspector]
	public int coinPrice;

	[HideInInspector]
	public int cashPrice;

	[HideInInspector]
	public int wheelStat;

	[HideInInspector]
	public int suspsStat;

	[HideInInspector]
	public int brakeStat;

	[HideInInspector]
	public int accelStat;

	[HideInInspector]
	public int speedStat;

	[HideInInspector]
	public Car.UNLOCK_MODE unlockMode;

	[HideInInspector]
	public ObscuredInt index;	
	

	//////////////////////////////////////////////////////
	//Selfhoming
	int snappedPosition;
	int unlockLevel;
	Car thisCar;
    GameObject carModel;
    Texture2D tempTexture;
	RectTransform myContainer;
	ScrollRect scrollRect;
	/// <summary>
	/// Filled only in the variant branch, in the same order as the models and color dots are
	/// created, so one index picks the matching ID, model and dot as long as scroller starts empty.
	/// </summary>
	ArrayList availableIDs = new ArrayList();
	//////////////////////////////////////////////////////


	void Start(){
		// The grandparent's position is the reference point for the 600-unit culling in
		// UpdateEntry.
		myContainer = transform.parent.parent.GetComponent<RectTransform>();
		// entryGroup needs a child named "ModelGroup" carrying a ScrollRect; UpdateEntry reads its
		// horizontal position.
		scrollRect = entryGroup.transform.FindChild ("ModelGroup").GetComponent<ScrollRect>();
		secondScrollRect.OtherScrollRect = GameManager.Instance.guiElements.userView.scrollRect;
	}
		
	void OnEnable(){
		// Rebuilds the unlock label on every enable from the stored unlockLevel, which is 0 until
		// SetupCarEntry runs.
		Localize ();
	}

	void Localize(){
		// The localized pattern gets one argument, the level with N0 grouping, so 1200 shows as
		// "1,200" under an English culture.
		carLevel.text = string.Format (LanguageManager.Instance.GetLocalizedString("pr_user_unlockat_1p"), unlockLevel.ToString("N0"));
	}

    // Car<Entry> that will set Hierarchy
    public void SetupCarEntry(Car carEntry, int entryIndex, bool isPlayerCar, bool isHiddenCar)
	{		
		// Sync on GameManager
		hiddenCar = isHiddenCar;
		playerCar = isPlayerCar;
		index = entryIndex;
		
		carTitle.text = carEntry.title;
		unlockLevel = carEntry.unlockLevel;
		// Runs after unlockLevel is assigned so the label shows this car's level and not the
		// previous value.
		Localize ();
		coinPrice = carEntry.coinPrice;
        cashPrice = carEntry.cashPrice;
		wheelStat = carEntry.steer;
        suspsStat = carEntry.suspensions;
        brakeStat = carEntry.brake;
        accelStat = carEntry.acceleration;
        speedStat = carEntry.speed;
		unlockMode = carEntry.unlockMode;

        // Instantiate Active Car Model
        if (playerCar)
        {
			// The modelEntry prefab must have "ColorContainer" and "Pivot" children whose first
			// child holds a Text and a MeshFilter with a Renderer; the same lookups are repeated
			// in every branch and in Select.
			hiddenGroup.SetActive(false);
			colorsGroup.SetActive(false);
			infoGroup.SetActive(true);
			bgGroup.SetActive(true);
			
            GameObject entry = Instantiate(modelEntry);
            // SetParent keeps world scale by changing local scale, so local scale is reset to one
            // to match the scroller.
            entry.transform.SetParent(scroller);
            entry.transform.localScale = Vector3.one;
			
			// Set as selected car for UserManager
			selectedCarID = carEntry.ID;
			
			// Assign Color
			entry.transform.FindChild ("ColorContainer").GetChild(0).GetComponent<Text>().text = carEntry.colorName;
			
			// Set Mesh
			entry.transform.FindChild ("Pivot").GetChild(0).GetComponent <MeshFilter>().mesh = carEntry.GetComponent <MeshFilter>().sharedMesh;
			entry.transform.FindChild ("Pivot").GetChild(0).GetComponent <Renderer>().material = GameManager.Instance.guiElements.userView.carStandard;
			entry.transform.FindChild ("Pivot").GetChild(0).GetComponent <Renderer>().material.mainTexture = carEntry.GetComponent <Renderer>().sharedMaterial.mainTexture;

            // Called last because it needs playerCar and selectedCarID, both set above.
            RefreshUserCarData();
			
        // Instantiate Hidden Car Model
	} else if (hiddenCar) {
			// The title is cleared and the model gets only the car's mesh with the hidden
			// material, no texture or color label.
			hiddenGroup.SetActive(true);
			colorsGroup.SetActive(false);
			infoGroup.SetActive(false);
			bgGroup.SetActive(false);
			
            carTitle.text = string.Empty;
            GameObject entry = Instantiate(modelEntry);
            entry.transform.SetParent(scroller);
            entry.transform.localScale = Vector3.one;

            // Set Mesh
            entry.transform.FindChild ("Pivot").GetChild(0).GetComponent <MeshFilter>().mesh = carEntry.GetComponent <MeshFilter>().sharedMesh;
            entry.transform.FindChild ("Pivot").GetChild(0).GetComponent <Renderer>().material = GameManager.Instance.guiElements.userView.carHidden;
			
        // Instantiate All Car Variants
			} else {
			// Every shop car with the same title, the given car included if it is in shopCars,
			// becomes one swipeable model and one dot.
			hiddenGroup.SetActive(false);
			colorsGroup.SetActive(true);		
			infoGroup.SetActive(false);
			bgGroup.SetActive(false);
			
			foreach (GameObject shopCar in GameManager.Instance.shopCars) {
				
				Car tempCar = shopCar.GetComponent<Car>();
				
				if (tempCar.title != carEntry.title)
					continue;

				// The cast reads the plain string out of the ObscuredString before storing it in
				// the untyped list.
				availableIDs.Add((string)tempCar.ID);
				
				GameObject entry = Instantiate (modelEntry);
				entry.transform.SetParent (scroller);
				entry.transform.localScale = Vector3.one;
				// Assign Color
				entry.transform.FindChild ("ColorContainer").GetChild (0).GetComponent<Text> ().text = tempCar.colorName;
				
				// Set Mesh
				entry.transform.FindChild ("Pivot").GetChild (0).GetComponent <MeshFilter>().mesh = shopCar.GetComponent <MeshFilter>().sharedMesh;
				// Only the prefab material's texture is replaced here; the player branch swaps in
				// the standard material first.
				entry.transform.FindChild ("Pivot").GetChild (0).GetComponent <Renderer>().material.mainTexture = shopCar.GetComponent <Renderer>().sharedMaterial.mainTexture;

				// Create Color Entry
				GameObject colorEntryMod = Instantiate (colorEntry);
				// The dot holds no color of its own; UpdateEntry highlights it only by its
				// position in colorsContainer.
				colorEntryMod.transform.SetParent(colorsContainer);
				colorEntryMod.transform.localScale = Vector3.one;
			}
			
        }		
    }

    public void RefreshUserCarData()
    {
        // Only the player's own car has usage and setup data to show.
        if (!playerCar)
            return;

        // The Hashtable holds numbers as boxed doubles, so each value is unboxed as double before
        // the int cast; a value of another type would throw InvalidCastException.
        Hashtable userCarData = GameManager.Instance.GetUserCarByID(selectedCarID);
        float statusTotal = 0f;

        // Each usage value is converted against its matching resistance; the five results are
        // averaged below.
        statusTotal += GameManager.Instance.ConvertUsageValue((int)(double)userCarData["usage_speed"], GameManager.Instance.resistance_speed);
        statusTotal += GameManager.Instance.ConvertUsageValue((int)(double)userCarData["usage_accel"], GameManager.Instance.resistance_accel);
        statusTotal += GameManager.Instance.ConvertUsageValue((int)(double)userCarData["usage_grip"], GameManager.Instance.resistance_grip);
        statusTotal += GameManager.Instance.ConvertUsageValue((int)(double)userCarData["usage_brake"], GameManager.Instance.resistance_brake);
        statusTotal += GameManager.Instance.ConvertUsageValue((int)(double)userCarData["usage_susp"], GameManager.Instance.resistance_susp);

        // The sum over five is turned into a floored percentage, for example a total of 4.33 gives
        // 86.6 and shows "86%".
        repairText.text = Mathf.FloorToInt(statusTotal / 5f * 100) + "%";

        // Calc energy 0 - 75
        int energyProgress = (int)(double)userCarData["setup_grip"] + (int)(double)userCarData["setup_susp"] + (int)(double)userCarData["setup_brake"] + (int)(double)userCarData["setup_accel"] + (int)(double)userCarData["setup_speed"];
        energyText.text = energyProgress.ToString();

        // All pips are turned off first so a lower value after a refresh clears pips lit before;
        // energyContainer needs at least five children.
        foreach (Transform entry in energyContainer)
        {
            entry.GetComponent<Image>().sprite = energy_off;
        }

        // Thresholds light pips cumulatively: 0 lights none, 1 to 14 lights one, and 32 lights the
        // first three.
        if (energyProgress > 0)
        {
            energyContainer.GetChild(0).GetComponent<Image>().sprite = energy_on;
        }

        if (energyProgress >= 15)
        {
            energyContainer.GetChild(1).GetComponent<Image>().sprite = energy_on;
        }

        if (energyProgress >= 30)
        {
           energyContainer.GetChild(2).GetComponent<Image>().sprite = energy_on;
        }

        if (energyProgress >= 45)
        {
            energyContainer.GetChild(3).GetComponent<Image>().sprite = energy_on;
        }

        if (energyProgress >= 60)
        {
            energyContainer.GetChild(4).GetComponent<Image>().sprite = energy_on;
        }
    }
		
	/// <summary>
	/// Entries more than 600 world units from the container hide their whole group and return
	/// early, so nothing below updates while far away.
	/// </summary>
	public void UpdateEntry(){
    
		// Hide on distance - 600
		if (Vector3.Distance (transform.position, myContainer.transform.position) > 600f) {
			entryGroup.SetActive(false);
			return;
		} else {
			entryGroup.SetActive(true);
		}
		
		// Each model's Pivot is toggled separately so models scrolled far off inside a visible
		// entry are not drawn.
		foreach (Transform carInstance in scroller){
			
			if (Vector3.Distance (carInstance.transform.position, myContainer.transform.position) > 600f) {
				carInstance.transform.FindChild("Pivot").gameObject.SetActive(false);
			} else {
				carInstance.transform.FindChild("Pivot").gameObject.SetActive(true);
			}
			

		}
		
		// Player and hidden entries have no IDs, so they keep their car ID and snappedPosition.
		if (scroller.childCount > 0 && availableIDs.Count > 0) {
			// The 0 to 1 scroll value is scaled to a child index and rounded, for example 0.7 with
			// four variants gives 2.1, so index 2; the clamp covers elastic overscroll outside 0
			// to 1.
			snappedPosition = Mathf.Clamp ( Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * (scroller.childCount - 1)), 0, scroller.childCount - 1);
			selectedCarID = (string)availableIDs[snappedPosition];
		}
		
		// Color selector only on children
		if (colorsGroup.activeSelf) {
			// The dot at snappedPosition is drawn opaque and every other dot at 20 percent alpha.
			for (int i = 0; i < colorsContainer.childCount; i++) {
				Transform entry = colorsContainer.GetChild(i);
				if (snappedPosition == i) {
					entry.GetComponent <Image>().color = Color.white;
				} else {
					entry.GetComponent <Image>().color = new Color (1f, 1f, 1f, 0.2f);
				}
			}
		}
		
		// Check active slot, if current is owned, stop manual swipe, else enable it.
		if (playerCar || hiddenCar) {			
			// Single-model entries use clamped scrolling; variant entries scroll elastically.
			scrollRect.movementType = ScrollRect.MovementType.Clamped;
		} else {
			scrollRect.movementType = ScrollRect.MovementType.Elastic;
		}
	
	}

    // External call from UserCar.Select();
    public void Select()
    {        
		// Uses snappedPosition from the last UpdateEntry, so that child must still exist; the
		// model spins at speed 1 from a yaw of 150 degrees.
		scroller.transform.GetChild(snappedPosition).FindChild("TurntableImage").GetComponent<Image>().sprite = backgroundOn;
        scroller.transform.GetChild(snappedPosition).FindChild("Pivot").GetChild(0).GetComponent<GUICarTurntable>().speed = 1f;
        scroller.transform.GetChild(snappedPosition).FindChild("Pivot").GetChild(0).transform.localEulerAngles = new Vector3(0f, 150f, 0f);

	}
	
	public void Deselect() {
		// Every model gets the off background, zero spin and the same 150-degree yaw, so after
		// Select only one model turns.
		foreach (Transform carInstance in scroller) {
			carInstance.FindChild("TurntableImage").GetComponent<Image>().sprite = backgroundOff;
			carInstance.FindChild("Pivot").GetChild(0).GetComponent<GUICarTurntable>().speed = 0f;
			carInstance.FindChild("Pivot").GetChild(0).transform.localEulerAngles = new Vector3(0f, 150f, 0f);
		}
	}
		
}
