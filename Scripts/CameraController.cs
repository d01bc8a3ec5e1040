/*
 * Turns the camera from input while TrackableEventHandler.hasTrackingObject is false: in the
 * editor, mouse movement pans and rotates it, and on Android the smoothed accelerometer sets its
 * orientation while redDotMaterial goes black for weak readings. Whenever tracking is present,
 * firstFrame is reset so that the next input frame starts fresh.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{

	public Material redDotMaterial;


	Vector3 lastPos;
	Vector3 smoothAcceleration;
	bool firstFrame = true;

	void Start()
	{
		// Reset emissions
		redDotMaterial.color = Color.white;
	}
	
	// Update is called once per frame
	void Update()
	{
		if (!TrackableEventHandler.hasTrackingObject)
		{
			ProcessInput();
		}
		else
		{
			// Reset
			firstFrame = true;
		}
	}

	void ProcessInput()
	{
		if (Application.isEditor)
		{
			if (!firstFrame)
			{
				// Skipped on the first frame because lastPos is not yet set; each pixel of mouse
				// movement moves the camera 0.001 units and turns it 0.1°.
				Vector3 mouseDelta = Input.mousePosition - lastPos;

				transform.position += mouseDelta * 0.001f;
				Vector3 eulerAngles = transform.localEulerAngles;
				eulerAngles.x += mouseDelta.y * 0.1f;
				eulerAngles.y += mouseDelta.x * 0.1f;
				transform.localEulerAngles = eulerAngles;
			}

			lastPos = Input.mousePosition;
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			Vector3 accel = Input.acceleration;
			
			// A reading with a squared magnitude below 0.1 is ignored and leaves firstFrame
			// unchanged.
			if (accel.sqrMagnitude < 0.1)
			{
				redDotMaterial.color = new Color(0, 0, 0, 1);
				return;
			}

			redDotMaterial.color = Color.white;

			if (firstFrame)
			{
				// Sync acceleration
				smoothAcceleration = Input.acceleration;
			}

			// Each frame moves 30% of the way toward the new reading.
			smoothAcceleration = Vector3.Lerp(smoothAcceleration, Input.acceleration, 0.3f);
			accel = smoothAcceleration;

			Vector3 front = Vector3.zero;
			front.x = accel.y;
			front.y = accel.x;
			front.z = accel.z;
			
			Vector3 cross1 = -Vector3.Cross(front, Vector3.left);
			Vector3 cross2 = -Vector3.Cross(cross1, front);
			Vector3 crossFront = Vector3.Cross(cross2, cross1);
			
			cross1.Normalize();
			cross2.Normalize();
			crossFront.Normalize();
			
			Quaternion quatMatrix = Quaternion.LookRotation(cross1, crossFront);
			
			Matrix4x4 trsMatrix = new Matrix4x4();
			trsMatrix.SetTRS(Vector3.zero, quatMatrix, Vector3.one);
			trsMatrix = trsMatrix.inverse;
			
			transform.rotation = Quaternion.LookRotation (-trsMatrix.GetColumn(2), trsMatrix.GetColumn(1));
			
			if (Game.SwapCameraXY())
			{
				transform.localRotation = transform.localRotation * Quaternion.AngleAxis(-90, Vector3.forward);
			}
		}

		firstFrame = false;
	}
}
