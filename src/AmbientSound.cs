/*
 * Starts a Wwise event on this object when an event name is set, and draws nested blue spheres
 * around it in the editor. Start adds a kinematic Rigidbody without gravity and a disabled
 * BoxCollider, and marks the object static. It then finds the listener object and posts the event.
 * EvaluateDopplerEffect sends the change in distance between calls as the "doppler" RTPC.
 */
using UnityEngine;

public class AmbientSound : MonoBehaviour {
    
    public string eventName;
    float newDistance;
    float dopplerDistance;
    float prevDopplerDistance;
    GameObject wwiseListener;
    
    void Start()
    {
        // With no event name, nothing is added or posted and wwiseListener stays null.
        if (string.IsNullOrEmpty(eventName))
        {
            return;
        }
        var addRigidBody = gameObject.AddComponent<Rigidbody>();
        addRigidBody.useGravity = false;
        addRigidBody.isKinematic = true;
        var col = gameObject.AddComponent<BoxCollider>();
        col.enabled = false;
        gameObject.isStatic = true;
       
        wwiseListener = GameObject.Find("Wwise_Listener");
        AkSoundEngine.PostEvent(eventName,gameObject);        
    }
    
    void EvaluateDopplerEffect()
    {
        prevDopplerDistance = newDistance;
        // The distance is measured to a point 50 units below the listener. The listener must have
        // been found in Start. For example, 120 then 115 sends -5.
        newDistance = Vector3.Distance(transform.position,wwiseListener.transform.position - Vector3.up * 50);
        dopplerDistance = newDistance - prevDopplerDistance;
        AkSoundEngine.SetRTPCValue("doppler",dopplerDistance, gameObject);
    }

	void OnDrawGizmos() {
		Gizmos.color = new Color (0,0,1f,0.5f);
		Gizmos.DrawWireSphere(transform.position,2f);
		Gizmos.color = new Color (0,0,1f,0.2f);
		Gizmos.DrawSphere(transform.position,6f);
		Gizmos.color = new Color (0,0,1f,0.15f);
		Gizmos.DrawSphere(transform.position,12f); 
		Gizmos.color = new Color (0,0,1f,0.1f);
		Gizmos.DrawSphere(transform.position,18f);
	}
}
