/*
 * Edit-mode tool that, when execute is ticked, drops each direct child onto the highest hit
 * surface below it in the masked layers and logs how many moved.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AlignChildToTrack : MonoBehaviour 
{
	public bool execute;
	void Awake()
	{
		Destroy(this);
	}
	
	void Update()
	{
		if(execute)
		{
			execute = false;
			int counter = 0;
			
			RaycastHit hit;
			LayerMask layer = 525312;
			
			foreach(Transform child in transform)
			{
				if(Physics.Linecast(new Vector3(child.position.x,1000,child.position.z),
					                new Vector3(child.position.x,-1000,child.position.z), out hit, layer))
				{
					child.transform.position = hit.point;
					counter++;
				}
			}
			Debug.Log("Processed "+counter+" objects");
		}
	}
}
