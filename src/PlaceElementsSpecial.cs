/*
 * Edit-mode component holding an execute flag, a material and prefabs; it defines no methods.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlaceElementsSpecial : MonoBehaviour 
{
	[Header("Options")]
	public bool execute;
	[Header("References")]
	public Material mat;
	public GameObject[] prefabCollection;
}
