/*
 * Wraps Unity's Random.value to draw integers or floats over a size or a from-to span.
 */
using UnityEngine;

public class Rand {
	#region int 

	public static int RandInt(int from, int to) {
		return from + RandInt(to - from);
	}
	
	public static int RandInt(int size) {
		// Scaling by 0.9999 keeps a value of 1 below size, e.g. size 5 gives 4.9995, floored to 4.
		return (int)Mathf.Floor((Random.value * size) * 0.9999f);
	}
	#endregion

	#region float 
	public static float RandFloat(float from, float to) {
		return from + RandFloat(to - from);
	}	

	public static float RandFloat(float size) {
		return (Random.value * size) * 1f;
	}
	#endregion

}
