/*
 * Holds references to a standard group and a video group object.
 */
using UnityEngine;
using UnityEngine.UI;

public class PAGESingleFuelAd : MonoBehaviour {

	public GameObject standardGroup;
	public GameObject videoGroup;
}
