using UnityEngine;

/// <summary>
/// Invisible ragdoll whose root follows the camera-space root, blending in when tracking is gained
/// or lost.
/// </summary>
public class RagdollController : MonoBehaviour 
{
	public GameObject cubeLeft;
	public GameObject cubeRight;
	public GameObject characterRoot;
	
	public CharacterJoint rightLowerArm;
	public CharacterJoint leftLowerArm;
	
	public GameObject head;
	public Transform cameraSpaceRoot;

	bool lastHasTrackingObject;
	Blend rotationBlend = new Blend( 0.3f, 1 );

	/// <summary>
	/// Recursively enables continuous collision detection on every rigidbody in the hierarchy so
	/// fast limbs do not pass through colliders.
	/// </summary>
	void SetSimulationType( Transform t )
	{
		Rigidbody rigidbody = (Rigidbody)t.gameObject.GetComponent( typeof( Rigidbody ) );
		if ( rigidbody != null ) {
			rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
		}    

		foreach ( Transform x in t )
			SetSimulationType( x );
    }
    
	void Awake()
	{
		// We destroy the head first -- this way we ensure that we have only ONE character joint left at the end!
		Destroy( head.GetComponent( typeof( CharacterJoint ) ) );
		Destroy( head.GetComponent( typeof( Rigidbody ) ) );
		Destroy( head.GetComponent( typeof( SphereCollider ) ) );

		// Position of the two cubes.
		float xoffset = -0.4f;
		float zoffset = 1;
		float yoffset = 0.3f;
		// Cubes are mirrored in x about the root.
		cubeLeft.transform.localPosition = new Vector3( xoffset, yoffset, zoffset );
		cubeRight.transform.localPosition = new Vector3( -xoffset, yoffset, zoffset );
		
		// Disable all rendering components so that the skeleton is invisible
		Renderer[] renderers = characterRoot.GetComponentsInChildren<Renderer>();
		foreach ( Renderer r in renderers ) {
			Destroy( r );
		}
		Destroy( cubeLeft.renderer );
		Destroy( cubeRight.renderer );
	}
	
	void Start()
	{
		Destroy( characterRoot.GetComponent( typeof( BoxCollider ) ) );

		SetSimulationType( characterRoot.transform );
		
		// Sunmmon may get strange postures (parallel arms, etc) due to ik. Let fix that.
		// By default, the swing1 limit of CharacterJoints is so conservative that the arms can't be
		// parallel to their upper arms.
		SoftJointLimit swing1Limit = rightLowerArm.swing1Limit;
		// Both lower arms share one limit copied from the right arm, set to 100 degrees.
		swing1Limit.limit = 100;
		rightLowerArm.swing1Limit = swing1Limit;
		leftLowerArm.swing1Limit = swing1Limit;

		// Even more than that, default swing2Limit doesn't let the character raise its arms, which
		// is worse. To fix both the arms' and the head swinging, go to the RightUpperArm and increase
		// its swing1Limit too.
		CharacterJoint rightUpperArm = (CharacterJoint)rightLowerArm.transform.parent.gameObject.GetComponent( typeof( CharacterJoint ) );
		CharacterJoint leftUpperArm = (CharacterJoint)leftLowerArm.transform.parent.gameObject.GetComponent( typeof( CharacterJoint ) );
		SoftJointLimit newLimit = rightUpperArm.swing1Limit;
		newLimit.limit = 180;
		// Upper arm swings widened to 180 degrees so the arms can be raised.
		rightUpperArm.swing1Limit = leftUpperArm.swing1Limit = newLimit;
		
		SoftJointLimit newLimit2 = rightUpperArm.swing2Limit;
		newLimit2.limit = 180;
		rightUpperArm.swing2Limit = leftUpperArm.swing2Limit = newLimit2;
	}

	void Update () 
	{
		rotationBlend.Update();
		// A change in tracking restarts the blend from 0 so the ragdoll turns smoothly instead of
		// snapping.
		if ( lastHasTrackingObject != TrackableEventHandler.hasTrackingObject ) {
			rotationBlend.value = 0;
			lastHasTrackingObject = TrackableEventHandler.hasTrackingObject;
		}
		
		if ( rotationBlend.finished )
			transform.rotation = cameraSpaceRoot.rotation;
		else {
			Quaternion startRotation = transform.rotation;
			Quaternion endRotation = cameraSpaceRoot.rotation;
			// Target rotation is matched to the current direction before the lerp.
			endRotation = MathUtils.MatchDirection( endRotation, startRotation );
			transform.rotation = Quaternion.Lerp( startRotation, endRotation, rotationBlend.value );
		}
	}
}
