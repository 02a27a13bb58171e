using UnityEngine;



/// <summary>
/// Runs in edit mode and exposes a text asset, three toggles and a test percent. It declares no
/// methods.
/// </summary>
[ExecuteInEditMode()]
public class GenerateSpline : MonoBehaviour {
	
	public TextAsset text;
	
	public bool execute;
	public bool clean;
	public bool reverse;
	
	public float testPercent;
	
	Spline spline;
}
