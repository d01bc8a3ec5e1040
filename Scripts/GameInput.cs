/*
 * Keeps a ring buffer of the last 100 acceleration readings with their Time.time stamps, filled by
 * FixedUpdate, and answers stability and shaking queries by comparing the current reading with
 * each stored sample inside a time window, newest first. In the editor the mouse movement since
 * the last FixedUpdate, divided by 10, serves as the acceleration.
 */
using UnityEngine;

public class GameInput 
{
	
	private int index = 0;
	private const int kSize = 100;
	
	private Vector3 [] accelerations = new Vector3[kSize];
	private float [] times = new float[kSize];
	
	private static Vector3 lastMousePosition = Vector3.zero;
	private static Vector3 Acceleration()
	{
		if (Application.isEditor) {
			Vector3 result = Input.mousePosition - lastMousePosition;
			result /= 10;
			return result;
		} else {
			return Input.acceleration;			
		}
	}
	
	public void Init() 
	{
		ResetCounters(0f);
	}
	
	public bool IsStableAcceleration(float deltaTime)
	{
		float timeBound = Time.time - deltaTime;
		
		Vector3 currentAcceleration = Acceleration ();
		
		for (int i = 0; i < accelerations.Length; ++i) {
			// Walks back from the newest slot with wraparound, e.g. index 2 and i 5 give slot 97;
			// the first sample older than the window ends the scan.
			int k = index - i;
			if (k < 0) {
				k += accelerations.Length;
			}
			if (times[k] < timeBound) {
				break;
			}
			float d = (currentAcceleration - accelerations[k]).magnitude;
			if (d > 0.05f)
			{
				return false;
			}
		}
		return true;
	}
	
	
	void GetShaking (float deltaTime, float shakingThreshold, out int shakingCount, out int totalCount)
	{
		float timeBound = Time.time - deltaTime;
		
		Vector3 currentAcceleration = Acceleration ();
		
		shakingCount = totalCount = 0;
		
		for (int i = 0; i < accelerations.Length; ++i) {
			int k = index - i;
			if (k < 0) {
				k += accelerations.Length;
			}
			if (times[k] < timeBound) {
				break;
			}
			++totalCount;
			float d = (currentAcceleration - accelerations[k]).magnitude;
			if (d > shakingThreshold)
			{
				++shakingCount;
			}
		}
	}
	
	public bool IsShaking() 
	{
		return IsShaking(1f);
	}
	
	bool IsShaking(float deltaTime)
	{
		int shakingCount, totalCount;
		GetShaking(deltaTime,  1.2f, out shakingCount, out totalCount);
		// E.g. 60 of 80 samples differing by more than 1.2 gives 0.75, so shaking; an empty window
		// gives 0/0, which is NaN and compares false.
		return ((float) shakingCount / totalCount) > 0.7f;
	}	
	
	public bool IsUnstableAcceleration()
	{
		int shakingCount, totalCount;
		GetShaking(0.2f,  0.3f, out shakingCount, out totalCount);
		return shakingCount > 0;
	}	
	
	public void ResetCounters(float deltaTime)
	{
		Vector3 currentAcceleration = Vector3.forward;
		// A positive deltaTime stamps the fill in the future, keeping it inside later windows
		// longer.
		float currentTime = Time.time + deltaTime;
		for (int i = 0; i < accelerations.Length; ++i) {
			accelerations[i] = currentAcceleration;
			times[i] = currentTime;
		}
	}
	
	public void FixedUpdate()
	{
		++index;
		if (index == accelerations.Length) {
			index = 0;
		}
		accelerations[index] = Acceleration();
		times[index] = Time.time;
		
		lastMousePosition = Input.mousePosition;
	}
}
