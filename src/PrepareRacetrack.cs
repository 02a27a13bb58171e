using UnityEngine;

// script added to the Racetrack Gameobject in the garage Editor scene.
[ExecuteInEditMode]
public class PrepareRacetrack : MonoBehaviour {
	public bool execute;
	private string trackHandle = string.Empty;


	/// <summary>
	/// ExecuteInEditMode makes this run in the editor too, so it is removed there as well.
	/// </summary>
	void Awake() {
		// removes script circle icon in Scene view.
		DestroyImmediate(this);
	}
}
