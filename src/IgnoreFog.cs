/*
 * At start, switches this renderer's material instance to a ramp shader without fog.
 */
using UnityEngine;

public class IgnoreFog : MonoBehaviour {

	void Start () {
		GetComponent<Renderer>().material.shader = Shader.Find ("VD Vertex Color Mobile/Ramp No Fog");    
	}
}
