using UnityEngine;

// script added to the Show Scene CUSTOM Gameobject in the Race scene.
[ExecuteInEditMode]
public class CustomDataConverter : MonoBehaviour {
	[Header("Source files")]
	public string inputCompressedData;
	public string inputJsonData;
	[Header("Commands")]
	public bool convertCompressedData;
	public bool convertInputData;

	
	private void Awake() {
		// removes script circle icon in Scene view.
		Destroy(this);
	}
	
	/// <summary>
	/// A flag is cleared only when its input is non-empty; an empty compressed input returns early
	/// and skips the second check this frame.
	/// </summary>
	private void Update() {
		if (convertCompressedData) {
			if (string.IsNullOrEmpty(inputCompressedData)) {
				return;
			}
			convertCompressedData = false;
		}

		if (convertInputData) {
			if (string.IsNullOrEmpty(inputJsonData)) {
				return;
			}
			convertInputData = false;
		}
	}
}
