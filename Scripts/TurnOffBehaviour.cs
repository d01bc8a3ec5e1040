/*
 * Removes the object's mesh renderer and mesh filter on Awake, which hides it.
 */
using UnityEngine;

public class TurnOffBehaviour : MonoBehaviour
{
	void Awake ()
	{
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		Destroy(meshRenderer);

		MeshFilter meshFilter = GetComponent<MeshFilter>();
		Destroy(meshFilter);
	}
}
