/*
 * Each frame while active, sets every listed Text to the smallest font size among them.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIUniformTexts : MonoBehaviour
{
	public Text[] texts;

	private int minSize;

	void LateUpdate () {
		if (!gameObject.activeInHierarchy) {
			return;
		}

		// With an empty array there is nothing to resize.
		minSize = 99999;

		foreach (Text t in texts) {
			if (t.fontSize < minSize) minSize = t.fontSize;
		}

		foreach (Text tt in texts) {
			tt.fontSize = minSize;
		}
	}
}
