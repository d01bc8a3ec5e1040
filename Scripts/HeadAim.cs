/*
 * Sets the HeadLookController's overall and neck effects from the given factors, aims it at the
 * camera position, offset by the smoothed turn of ragdollController's forward while an animation
 * curve drives looking, and then calls its ExternalLateUpdate. lastForward and smoothLookDirection
 * carry over between calls, so each offset depends on the previous call.
 */
using System;
using UnityEngine;

public class HeadAim 
{
	const int kNeckSegmentIndex = 0;
	
	HeadLookController headLookController;
	Transform cameraTransform;
	Transform ragdollControllerTransform;
	Vector3 smoothLookDirection = Vector3.zero;
	Vector3 lastForward = Vector3.zero;
	
	public HeadAim(HeadLookController c, Transform camera, Transform ragdollController)
	{
		headLookController = c;
		cameraTransform = camera;
		ragdollControllerTransform = ragdollController;
		lastForward = ragdollController.forward;
	}
	
	public void LateUpdate (float characterAnimationLookFactor, float animationCurveLookFactor,
	                        float lookAtMarkerFactor, float ragdollFactor) 
    {
		
		float generalLookFactor = characterAnimationLookFactor;
		
		generalLookFactor = Mathf.Max(generalLookFactor, animationCurveLookFactor);
		headLookController.effect = generalLookFactor;
		
		// At ragdollFactor 1 the neck segment gets no effect.
		headLookController.segments[kNeckSegmentIndex].effect = 1f - ragdollFactor;
		
		Vector3 target = cameraTransform.position;

		if (animationCurveLookFactor > 0f) {
			Vector3 currentForward = ragdollControllerTransform.forward;
			Vector3 currentDirection = currentForward - lastForward;
			if (currentDirection.sqrMagnitude > 1.0f) {
				currentDirection.Normalize();
			}
			// Eases 5% per call toward the change scaled by 500; a forward change of 0.01 gives 5,
			// so the first step reaches 0.25.
			smoothLookDirection = Vector3.Lerp(smoothLookDirection, currentDirection * 500f, 0.05f);
			
			Vector3 localSmoothLookDirection = ragdollControllerTransform.InverseTransformDirection(smoothLookDirection);
			// Local y is clamped to [-5, 0.2] and z to [-1, 1], x is left free, then the result is
			// mapped out through the camera's axes rather than the ragdoll's.
			if (localSmoothLookDirection.y > 0.2f) {
				localSmoothLookDirection.y = 0.2f;  
			} else if (localSmoothLookDirection.y < -5.0f) {
				localSmoothLookDirection.y = -5.0f;
			}
			if (localSmoothLookDirection.z < -1.0f) {
				localSmoothLookDirection.z = -1.0f;
			} else if (localSmoothLookDirection.z > 1.0f) {
				localSmoothLookDirection.z = 1.0f;
			}
			localSmoothLookDirection = cameraTransform.TransformDirection(localSmoothLookDirection);
			float invFactor = 1.0f - animationCurveLookFactor;
			if (smoothLookDirection.magnitude > 0.55f) {
			   	target += localSmoothLookDirection * invFactor;
			}
		}
		// Updated even when the curve factor is 0, so re-entering the branch measures only one
		// call's turn.
		lastForward = ragdollControllerTransform.forward;
		
		// A lookAtMarkerFactor of 1 puts the target at the world origin; 0.5 halves the camera
		// position.
		headLookController.target = target * (1.0f - lookAtMarkerFactor);
		headLookController.ExternalLateUpdate();

	}
}
