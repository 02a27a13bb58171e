using UnityEngine;

/// <summary>
/// carTrail is filled in by CarTrail.Awake right after this component is added.
/// </summary>
public class CarTrailParent : MonoBehaviour {
	
	//This script is applied to the CarTrail game object, so we know what car makes the trail
	public CarTrail carTrail;
	
}
