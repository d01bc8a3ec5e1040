/*
 * Drives a three-bone limb toward an IK target, blending animation and IK by a factor read from a
 * shared array at ikFactorIndex. It also switches the target's rigidbody between kinematic and
 * physics-driven. Init and InitPhysics cache rest data and must run before ApplyIk and
 * UpdatePhysicsConnection.
 */
using UnityEngine;

[System.Serializable]
public class Limb
{
	public Transform bone1;
	public Transform bone2;
	public Transform bone3;
	public Transform bone2target;
	public Transform target;
	/// <summary>
	/// Left at -1, this indexes outside the factor array, so it must be set before ApplyIk or
	/// UpdatePhysicsConnection runs.
	/// </summary>
	public int ikFactorIndex = -1;

	Vector3 targetPosition = Vector3.zero;
	Vector3 positionBone2;
	Vector3 positionBone3;
	Quaternion rotationBone3;

	Rigidbody targetRigidbody;

	public void Init()
	{
		positionBone2 = bone2.localPosition;
		positionBone3 = bone3.localPosition;
		// Kept relative to the body above bone1, so the end bone follows the body as it turns.
		rotationBone3 = Quaternion.Inverse(bone1.parent.rotation) * bone3.rotation;

		// On se fiche de voir les IK targets
		Object.Destroy(bone2target.renderer);
		Object.Destroy(bone2target.GetComponent<MeshFilter>());
	}

	public void InitPhysics()
	{
		targetRigidbody = target.GetComponent<Rigidbody>();
		targetPosition = target.transform.localPosition;
	}

	public void ApplyIk(Transform targetOffset, float[] limbsIkFactors)
	{
		float ikFactor = limbsIkFactors[ikFactorIndex];
		if (ikFactor > 0.02) {
			bool fullIk = (ikFactor >= 0.98f);
			// Restoring the cached local positions first means each solve starts from rest offsets
			// rather than from positions left by earlier frames.
			bone2.localPosition = positionBone2;
			bone3.localPosition = positionBone3;
			Vector3 solveTarget = targetOffset.TransformPoint(target.localPosition - new Vector3(0, 0.05f, 0));
			if (!fullIk) {
				// This is a partial blend: at a factor of 0.5, the goal lies halfway between the
				// end bone's current position and the IK target.
				solveTarget = Vector3.Lerp(bone3.position, solveTarget, ikFactor);
			}

			IKSolver.Solve(bone1, bone2, bone3, solveTarget, bone2target.position);

			Quaternion restRotation = bone1.parent.rotation * rotationBone3;
			bone3.rotation = fullIk ? restRotation : Quaternion.Lerp(bone3.rotation, restRotation, ikFactor);
		}
	}

	public void UpdatePhysicsConnection(float[] limbsIkFactors, bool allowConnection, bool allowDisconnection)
	{
		if (targetRigidbody) {
			float ikFactor = limbsIkFactors[ikFactorIndex];
			// The connection flips at 0.5. The allow flags let a caller permit only connecting or
			// only disconnecting on a given call.
			bool shouldBeConnected = (ikFactor > 0.5f);
			if ((allowConnection && shouldBeConnected) || (allowDisconnection && !shouldBeConnected))
				targetRigidbody.isKinematic = shouldBeConnected;

			if (targetRigidbody.isKinematic) {
				// Above 0.98 the target snaps to its cached rest position; otherwise it moves that
				// fraction of the way there on each call.
				target.localPosition = ikFactor > 0.98 ? targetPosition : Vector3.Lerp(target.localPosition, targetPosition, ikFactor);
			}
		}
	}

	public bool IsPhysicsConnected()
	{
		return targetRigidbody.isKinematic;
	}

	public void SetPhysicConnection(bool connected)
	{
		targetRigidbody.isKinematic = connected;
	}
}
