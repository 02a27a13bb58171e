/*
 * On wake makes the object non-static and enables its AkGameObj, and draws a faint blue wire
 * sphere of radius 30 as a gizmo.
 */
using UnityEngine;

public class WaterEmitter : MonoBehaviour 
{
	void Awake()
	{
		gameObject.isStatic = false;
		GetComponent<AkGameObj>().enabled = true;
	}
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 0, 1, 0.2f);
        Gizmos.DrawWireSphere(transform.position, 30);
    }
}
