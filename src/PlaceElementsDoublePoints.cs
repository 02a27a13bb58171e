/*
 * Edit-mode component holding a text asset, a prefab and flags; it defines no methods.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlaceElementsDoublePoints : MonoBehaviour
{
	public TextAsset text;
	public GameObject prefab;
	public bool execute;
	public bool clean;
	
	GameObject element;
	
}
