using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bends chains of joints (segments) so the character looks at target. HeadAim sets effect, the
/// segments' effect and target every frame, then calls ExternalLateUpdate after the pose is set.
/// </summary>
public class HeadLookController : MonoBehaviour
{
	public Transform rootNode;
	public BendingSegment[] segments;
	public NonAffectedJoints[] nonAffectedJoints;
	public Vector3 target = Vector3.zero;
	public float effect = 1f;

	void Start()
	{
		if (rootNode == null) {
			rootNode = transform;
		}
		foreach (BendingSegment segment in segments) {
			Transform[] chain = GetChain(segment);
			segment.chainLength = chain.Length;
			segment.origRotations = new Quaternion[chain.Length];
			for (int i = 0; i < chain.Length; i++) {
				segment.origRotations[i] = chain[i].localRotation;
			}
			// The segment looks along the root's forward at rest. Kept in the last joint's space so
			// it turns with the joint.
			Quaternion toLast = Quaternion.Inverse(segment.lastTransform.rotation);
			segment.referenceLookDir = toLast * rootNode.forward;
			segment.referenceUpDir = toLast * rootNode.up;
			segment.angleH = 0f;
			segment.angleV = 0f;
		}
	}

	/// <summary>
	/// The joints from firstTransform down to lastTransform, first one first.
	/// </summary>
	static Transform[] GetChain(BendingSegment segment)
	{
		List<Transform> chain = new List<Transform>();
		for (Transform t = segment.lastTransform; t != null; t = t.parent) {
			chain.Insert(0, t);
			if (t == segment.firstTransform) {
				break;
			}
		}
		return chain.ToArray();
	}

	public void ExternalLateUpdate()
	{
		Quaternion[] keptRotations = new Quaternion[nonAffectedJoints.Length];
		for (int i = 0; i < nonAffectedJoints.Length; i++) {
			keptRotations[i] = nonAffectedJoints[i].joint.rotation;
		}

		foreach (BendingSegment segment in segments) {
			Transform[] chain = GetChain(segment);
			// Bends start from the recorded pose each frame, so they do not add up.
			for (int i = 0; i < chain.Length; i++) {
				chain[i].localRotation = segment.origRotations[i];
			}

			Vector3 lookDir = segment.lastTransform.rotation * segment.referenceLookDir;
			Vector3 upDir = segment.lastTransform.rotation * segment.referenceUpDir;
			Vector3 rightDir = Vector3.Cross(upDir, lookDir);
			segment.dirUp = upDir;

			Vector3 toTarget = target - segment.lastTransform.position;
			float x = Vector3.Dot(toTarget, rightDir);
			float y = Vector3.Dot(toTarget, upDir);
			float z = Vector3.Dot(toTarget, lookDir);
			float targetH = Mathf.Atan2(x, z) * Mathf.Rad2Deg;
			float targetV = Mathf.Atan2(y, Mathf.Sqrt(x * x + z * z)) * Mathf.Rad2Deg;

			// A target further than maxAngleDifference beyond the bending range is not followed; the
			// segment turns back to rest instead.
			if (Vector3.Angle(lookDir, toTarget) > segment.maxBendingAngle + segment.maxAngleDifference) {
				targetH = targetV = 0f;
			}
			float bend = Mathf.Sqrt(targetH * targetH + targetV * targetV);
			if (bend > segment.maxBendingAngle) {
				targetH *= segment.maxBendingAngle / bend;
				targetV *= segment.maxBendingAngle / bend;
			}

			float follow = Mathf.Clamp01(segment.responsiveness * Time.deltaTime);
			segment.angleH = Follow(segment.angleH, targetH, segment.thresholdAngleDifference, follow);
			segment.angleV = Follow(segment.angleV, targetV, segment.thresholdAngleDifference, follow);

			float weight = Mathf.Clamp01(segment.effect * effect);
			Quaternion rotation = Quaternion.AngleAxis(segment.angleH * weight, upDir)
				* Quaternion.AngleAxis(-segment.angleV * weight, rightDir);
			float angle;
			Vector3 axis;
			rotation.ToAngleAxis(out angle, out axis);

			// Each joint takes bendingMultiplier of what is left, and the last joint the rest. The
			// axis is in world space, so a parent's share carries its children along.
			float left = 1f;
			for (int i = 0; i < chain.Length; i++) {
				float share = (i == chain.Length - 1) ? left : left * segment.bendingMultiplier;
				chain[i].rotation = Quaternion.AngleAxis(angle * share, axis) * chain[i].rotation;
				left -= share;
			}
		}

		for (int i = 0; i < nonAffectedJoints.Length; i++) {
			Transform joint = nonAffectedJoints[i].joint;
			joint.rotation = Quaternion.Slerp(joint.rotation, keptRotations[i], nonAffectedJoints[i].effect);
		}
	}

	/// <summary>
	/// Moves current toward target by the given fraction once they are more than threshold apart;
	/// only the part past the threshold is followed.
	/// </summary>
	static float Follow(float current, float target, float threshold, float fraction)
	{
		float difference = target - current;
		if (Mathf.Abs(difference) <= threshold) {
			return current;
		}
		difference -= (difference > 0 ? threshold : -threshold);
		return current + difference * fraction;
	}
}
