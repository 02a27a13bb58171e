using UnityEngine;

// script added to the Splines Gameobject in the garage Editor scene.
public class GetSplineLength : MonoBehaviour {
}
