/*
 * On waking, copies the bottom bar's player avatar texture onto this page's image.
 */
using UnityEngine;

using UnityEngine.UI;

public class PAGESingleAvatar : MonoBehaviour {
	
	public RawImage avatar;
	
	void Awake () {
		avatar.texture = GameManager.Instance.guiElements.bottomBar.playerAvatar.texture;
	}
	
}
