#region KeepStart
using UnityEngine;
#endregion

/// @brief Environment Portals allow Unity or Script authors to specify environment changes for a large area of space.
///
/// Environment Portals allow Unity or Script authors to specify environment changes for a large area of space. An environment 
/// portal describes an infinite plane and a "front" and a "back" of that plane. Each plane has an axis and an extent are defined 
/// statically in the editor. A portal prioritises Listeners based on their distance to the plane and Listeners on the "front" of the plane
/// will be routed to the Aux Sends of the environment that have been assigned to the "front". 
/// Sounds that have been overridden in this way can be passed to an Aux Send rather than played in their natural 
/// position.
#region KeepEnd
[RequireComponent (typeof(BoxCollider)),
 RequireComponent (typeof(Rigidbody)), 
 ExecuteInEditMode, 
 AddComponentMenu("Wwise/AkEnvironmentPortal")]
#endregion
public class AkEnvironmentPortal : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the front environment and index 1 is the back, matching the index in
    /// GetAuxSendValueForPosition.
    /// </summary>
    public AkEnvironment[] environments = new AkEnvironment[2];	/// The two environments between which the portal switches.
	
	/// <summary>
	/// Local-space axis. The depth below uses it unnormalized while the normal is normalized, so a
	/// unit axis keeps both in the same units.
	/// </summary>
	public Vector3 axis = new Vector3(1.0f, 0, 0);		/// The axis that the portal plane is aligned with.

	/// Returns the strength of the aux send volume of one of the two environments based on this emitter's position.
	/// \return the strength of the aux send connection determined by the position of an emitter relative to an environment portal, 0.0f represents zero and 1.0f represents full strength.
	/// \param in_position the position to calculate the auxiliary send value based on.
	/// \param index 0 for the environment on the "front" of the plane and 1 for the environment on the "back" of the plane.
	public float GetAuxSendValueForPosition( Vector3 in_position, int index )
	{
		// Portal depth D is the scaled box size along the axis. A zero D divides by zero below.
		float lScalarPlaneProjection = Vector3.Dot( Vector3.Scale( GetComponent<BoxCollider>().size, transform.lossyScale ), axis );
		Vector3 lPlaneNormal = Vector3.Normalize( transform.rotation * axis );
		// Distance p of the point from the box face at centre minus D/2 along the normal.
		float lPointScalarProjection = Vector3.Dot(in_position - ( transform.position - ( lScalarPlaneProjection * 0.5f * lPlaneNormal )), lPlaneNormal );
		// Returns ((D-p)/D)^2 for the front and (p/D)^2 for the back. With D = 10 and the point at
		// the centre (p = 5), each is 0.25 and their sum is only 0.5. Nothing is clamped, so
		// points outside the box give values above 1.
		if ( index == 0 )
		{
			return ( lScalarPlaneProjection - lPointScalarProjection ) * ( lScalarPlaneProjection - lPointScalarProjection ) / ( lScalarPlaneProjection * lScalarPlaneProjection );
		} 
		else
		{
			return lPointScalarProjection * lPointScalarProjection / ( lScalarPlaneProjection * lScalarPlaneProjection );
		}
	}
};
