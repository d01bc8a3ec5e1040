/*
 * Moves a cup thrown at the camera along a ballistic arc and handles its hit on the camera lens.
 * `SetTarget` must be called before the first `Update`. It stores the camera and the GUI
 * controller and picks a random point on a plane just in front of the camera. It then solves a
 * start velocity that reaches that point under this script's own gravity. `Update` moves the cup
 * each frame. The first time the cup crosses the lens plane, it reflects off the plane and asks
 * the controller for broken glass. The cup is destroyed once it falls below Y -50.
 */
using UnityEngine;

public class FlyingCup : MonoBehaviour
{
	private 
		Transform cameraTransform;
	private GUIController guiController;
	public 
		Vector3 velocity = Vector3.zero;
	/// <summary>
	/// Gravity is one third of Earth's, as a per-second change of the Y velocity.
	/// </summary>
	private float kGravity = -9.8f/3;
	private bool collideWithCamera = true;
	/// <summary>
	/// Distance of the lens plane in front of the camera.
	/// </summary>
	private float kCameraGlassZ = 0.5f;
	
	private Camera GetCamera()
	{
		return cameraTransform.parent.gameObject.camera;
	}
	
	public void SetTarget(Transform cameraTransform_, GUIController guiController_)
	{
		gameObject.tag = "FlyingCup";
		
		this.cameraTransform = cameraTransform_;
		this.guiController = guiController_;
		
		Vector3 cameraPos;
		{
			// The aim point lies within ±0.24 vertically and ±0.24×aspect horizontally, in camera
			// space on the lens plane.
			float kXY = 0.3f;
			float y = kXY*0.8f;
			float xMax = y*GetCamera().aspect;
			cameraPos = new Vector3(Rand.RandFloat(-xMax, xMax), Rand.RandFloat(-y, y), kCameraGlassZ);
			cameraPos = cameraTransform.position + cameraTransform.TransformDirection(cameraPos);
		}
		
		Vector3 direction = cameraPos - transform.position;
		
		velocity = direction.normalized * 10;
		
		float velocityMagnitudeGround = (new Vector2(velocity.x, velocity.z)).magnitude;
		float distanceGround = (new Vector2(direction.x, direction.z)).magnitude;
		
		float timeToGround = distanceGround/velocityMagnitudeGround;
		
		// Solves dy = vy·t + g·t²/2 for vy. With dy = 0 and t = 2 s, vy = -g = 3.27, so the cup
		// rises and falls back to the aim height.
		velocity.y = direction.y/timeToGround - kGravity*timeToGround/2;
		
	}
	
	void Update () 
	{
		velocity.y += kGravity*Time.deltaTime;
		
		transform.localPosition += velocity*Time.deltaTime;
		
		if(transform.localPosition.y<-50.0f)
		{
			Destroy(gameObject);
			return;
		}
		
		if(!collideWithCamera)
			return;
		
		{
			Vector3 camPlaneNormal = cameraTransform.forward;
			Vector3 camPlanePos = cameraTransform.position + camPlaneNormal*kCameraGlassZ;
			Vector3 camPlaneDirToPos = transform.localPosition-camPlanePos;
			float camPlaneDistance = Vector3.Dot(camPlaneDirToPos, camPlaneNormal);
			
			// A negative distance means the cup has moved past the lens plane in this frame.
			if(camPlaneDistance<0)
			{
				Vector3 flyDir = velocity.normalized;
				float cosa = Vector3.Dot(camPlaneNormal, flyDir);
				// This cosine is at least 0.01, so a flight nearly parallel to the plane cannot
				// divide by zero.
				cosa = Mathf.Max(0.01f, -cosa);
				transform.localPosition += flyDir*(camPlaneDistance/cosa);
				camPlaneDirToPos = transform.localPosition-camPlanePos;
				
				camPlaneDistance = Vector3.Dot(velocity, camPlaneNormal);
				if(camPlaneDistance>0)
					Debug.LogError("Unexpected angle");
				// Reflects the velocity about the plane, v - 2(v·n)n, so the cup bounces back off
				// the lens.
				velocity -= camPlaneNormal*camPlaneDistance*2;
				
				Camera camera = GetCamera();
				Vector3 cupViewPosition = camera.WorldToViewportPoint(transform.localPosition);
				
				float kBorder = 0.2f;
				// Glass is spawned only if the hit is within 0.2 of the viewport edges. The
				// collision then turns off, so each cup hits the lens only once.
				if(cupViewPosition.x > -kBorder && cupViewPosition.x < 1+kBorder &&
				    cupViewPosition.y > -kBorder &&cupViewPosition.y<1+kBorder)
				{
					guiController.SpawnBrokenGlass(cupViewPosition, camera.aspect);
				}
				
				collideWithCamera = false;
				
			}
			
		}
	}
}
