/*
 * Groups the inspector-editable settings for a transform chain from firstTransform to
 * lastTransform with internal working fields, which Unity does not serialize, for other code to
 * fill.
 */
using System;
using UnityEngine;

[Serializable]
public class BendingSegment
{
	public Transform firstTransform;
	public Transform lastTransform;
	public float thresholdAngleDifference;
	public float bendingMultiplier = 0.6f;
	public float maxAngleDifference = 30f;
	public float maxBendingAngle = 80f;
	public float responsiveness = 5f;
	public float effect = 1f;
	
	internal float angleH;
	internal float angleV;
	internal Vector3 dirUp;
	internal Vector3 referenceLookDir;
	internal Vector3 referenceUpDir;
	internal int chainLength;
	internal Quaternion[] origRotations;
}
