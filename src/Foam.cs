/*
 * Shifts, turns and sometimes mirrors its child foam pieces once at random, and registers itself
 * with the GameManager. On quality levels above 1 it activates the group and adds each child to
 * the scenery list. Every physics step it scrolls the foam material's two texture offsets at
 * different rates, so the two layers drift against each other.
 */
using UnityEngine;

public class Foam : MonoBehaviour {
	public Material foamMaterial;
	public float speed = 0.002f;

	float increment_A;
	float increment_B;

	void Awake () {
		GameManager.Instance.foamGroup = this;
		foreach (Transform child in transform) {
			child.localPosition += new Vector3(Random.Range(-2f, 2f), 0f, Random.Range(-2f, 2f));
			child.localEulerAngles += new Vector3(0f, Random.Range(-5f, 5f), 0f);
			if (Random.Range(0f, 1f) > 0.5f) {
				child.localScale = new Vector3(-child.localScale.x, child.localScale.y, child.localScale.z);
			}
		}

		// check the graphical level
		if (QualitySettings.GetQualityLevel() > 1) {
			EnableFoam();
		}
	}

	public void EnableFoam () {
		gameObject.SetActive(true);
		foreach (Transform child in transform) {
			if (GameManager.Instance) {
				GameManager.Instance.sceneryElements.Add(child.gameObject);
			}
		}
	}

	public void DisableFoam () {
		gameObject.SetActive(false);
	}

	void FixedUpdate () {
		increment_A -= speed * 1.3f;
		increment_B -= speed;
		// Repeat wraps both offsets into the range 0 to 1, so the repeated subtraction never grows
		// without bound.
		increment_A = Mathf.Repeat(increment_A, 1f);
		increment_B = Mathf.Repeat(increment_B, 1f);

		foamMaterial.SetTextureOffset("_MainTex", new Vector2(increment_A, increment_A));
		foamMaterial.SetTextureOffset("_SecondTex", new Vector2(-increment_B, increment_B));
	}
}
