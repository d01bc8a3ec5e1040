/*
 * Pairs a joint transform with an effect weight, serialized for the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public class NonAffectedJoints
{
	public Transform joint;
	public float effect;
}
