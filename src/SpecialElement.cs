/*
 * On Start, adds this GameObject to the GameManager scenery list when a GameManager is present.
 */
using UnityEngine;

public class SpecialElement : MonoBehaviour {
	
	void Start () {
		if (GameManager.Instance != null)
			AddElementToList();	
	}

	public void AddElementToList () {
		GameManager.Instance.sceneryElements.Add(gameObject);
	}
}
