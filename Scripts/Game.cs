/*
 * Runs the per-frame game flow: FixedUpdate samples device motion into GameInput, Update hands
 * that input to behaviour, and ProcessInput turns camera position and motion into state requests
 * on characterStateController. Each state change returns through OnStateChange, registered in
 * Start, which resets the motion history on Hang, forwards the state to behaviour and sets the GUI
 * shake prompts. In the editor, the t, r and z keys and assumed tracking replace the device.
 */
using System.Collections;
using UnityEngine;

public class Game : MonoBehaviour 
{	
	public Camera mainCamera;
	public CharacterStateController characterStateController;
    public MaterialBlendController materialBlend;
	AnimationController animationController;
	public GUIController guiController;
	
	/// <summary>
	/// Last tracking value pushed to materialBlend, so UpdateVisibility starts a fade only when
	/// tracking actually changes.
	/// </summary>
	private bool lastHasTrackingObject = false;
	/// <summary>
	/// A shot fires on button release only if the press was seen here; presses made while paused or
	/// after the game ended are ignored.
	/// </summary>
	private bool hadButtonDown = false;
	
	GameInput input = new GameInput();
	
    CharacterBehaviour behaviour = new CharacterBehaviour();
	
	ArrayList delayedActions = new ArrayList();
		
	public static bool SimulatePortrait()
	{
		return false;
	}

	public static bool SwapCameraXY()
	{
		return false;
	}
	
	// Use this for initialization
	void Start () 
	{
		Debug.Log("Simulate portrait: " + SimulatePortrait());
		if (SwapCameraXY()) {
			mainCamera.transform.localRotation = mainCamera.transform.localRotation * Quaternion.AngleAxis(-90, Vector3.forward);
			mainCamera.transform.Find("PortraitRoot").localRotation = Quaternion.AngleAxis(90, Vector3.forward);
		}
		// The editor has no tracked target, so tracking is treated as present from the start.
		if (Application.isEditor) {
			TrackableEventHandler.hasTrackingObject = true;
		}
		characterStateController.SetOnStateChangeCallback(OnStateChange);
		
		behaviour.Init(materialBlend.gameObject, characterStateController, mainCamera);
			
		animationController = materialBlend.gameObject.GetComponent<AnimationController>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (guiController.IsGameDone()) {
			return;
		}
		behaviour.Update(input);
		ProcessInput();
	}
	
	void FixedUpdate()
	{
		input.FixedUpdate();
		AnimationDebugOutput.inputIsStable = input.IsStableAcceleration(1.0f);
		AnimationDebugOutput.inputIsUnstable = input.IsUnstableAcceleration();
		AnimationDebugOutput.inputIsShaking = input.IsShaking();
	}
	
	void OnStateChange()
	{
		eGameState s = characterStateController.GetState();
		// Refilling the history with Vector3.forward stamped now keeps IsStableAcceleration(1.0f)
		// false for about a second unless the real reading is within 0.05 of that vector.
		if (s == eGameState.Hang) {
			input.ResetCounters(0f);
		}
		behaviour.SetState(s);
		guiController.SetShakeActive(s == eGameState.Hit, s == eGameState.Hang && !animationController.AreBothHandsConnected());
		if (s == eGameState.RunJump) {
			materialBlend.SetVisible(true);
		}
	}
	
	void SetState(eGameState s)
	{
		delayedActions.Clear();
		characterStateController.SetState(s);
	}
					
	static public void ProcessApplicationInput() 
	{
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Home)) {
			Application.Quit();
		}
	}
	
	/// <summary>
	/// Tests a vertical cylinder of radius distR around the character, capped by world y distY with
	/// no lower bound; e.g. with the character at the origin, point (0.2, 1.5, 0.1) is 0.22 across,
	/// so it is inside.
	/// </summary>
	private bool IsInCharacterCylinder(Vector3 point, float distY, float distR)
	{
		if (point.y > distY) { 
			return false;
		}
		Vector3 characterCenter = animationController.transform.position;
		Vector3 distV = point - characterCenter;
		distV.y = 0f;
		return (distV.magnitude < distR); 
	}
	
	void UpdateVisibility()
	{
		if (lastHasTrackingObject != TrackableEventHandler.hasTrackingObject) {
			materialBlend.SetVisible(TrackableEventHandler.hasTrackingObject);
			lastHasTrackingObject = TrackableEventHandler.hasTrackingObject;			
		}
	}
	
	void ProcessInput ()
	{
		if (Application.isEditor) {
			if (Input.GetKeyDown("t")) {
				TrackableEventHandler.hasTrackingObject = !TrackableEventHandler.hasTrackingObject;
			
			}
		}
		
		// Everything below, including the editor z key, stops while paused or after the game ends.
		if (guiController.IsGameDone() || Time.timeScale == 0) {
			return;
		}
		
		if (Input.GetMouseButtonDown (0)) {
			guiController.PrepareTakeShot();
			hadButtonDown = true;
		}
		if (Input.GetMouseButtonUp (0) && hadButtonDown) {
			guiController.TakeShot();
			behaviour.TakeShot();
			hadButtonDown = false;
		}

		eGameState state = characterStateController.GetState();
		
		if (state == eGameState.Stand)
		{
			UpdateVisibility();
			if (lastHasTrackingObject) {
				
				Vector3 camPos = mainCamera.transform.position; 
				Vector3 camPos2 = camPos + mainCamera.transform.forward * 0.3f; 
				
				float distY = 2.0f;
				float distR = 0.3f;
				// The camera, or a point 0.3 ahead of it, inside the radius 0.3, height 2 cylinder
				// triggers a punch; that point inside the wider radius 0.8, height 3 cylinder
				// starts a long look.
				if (	IsInCharacterCylinder(camPos, distY, distR) 
						|| IsInCharacterCylinder(camPos2, distY, distR)) {
							
					SetState(eGameState.Punch);
				} else if ( IsInCharacterCylinder(camPos2, distY + 1.0f, distR + 0.5f)) {
					characterStateController.ActivateLongLook();
				} else {
					characterStateController.DeactivateLongLook(false);
				} 
			}
	    } else if (state == eGameState.Hang) {
			if (input.IsStableAcceleration(1.0f) || (Application.isEditor && Input.GetKeyDown("r"))) {				
				SetState(eGameState.JumpUp);
			} else if (input.IsShaking()) {
				if (characterStateController.GetGameStateTime() > 1.0f && !animationController.AreBothHandsConnected()) {
					SetState(eGameState.Fall);
				} else if (Rand.RandFloat(1.0f) < Time.deltaTime * 0.5f) {
					guiController.ScoreCameraBodyScratches();
				}
			}
		} else if (state == eGameState.SitIdle) {
			if (input.IsUnstableAcceleration() || (Application.isEditor && Input.GetKeyDown("r"))) {
				SetState(eGameState.Hang);
			}
		} else if (state == eGameState.Hit) {
			if (input.IsUnstableAcceleration()) {
				SetState(eGameState.Hang);
			}
			if (Application.isEditor && Input.GetKeyDown("r")) {
				SetState(eGameState.Hang);
			}
		} else if (state == eGameState.Fall) {
			if (characterStateController.GetGameStateTime() > 1.0f) {
				guiController.ActivateGameDone();
			}
		} else if (state == eGameState.JumpBack) {
			if (animationController.IsJumpBackOnCamera() && input.IsUnstableAcceleration()) {
				SetState(eGameState.Hang);
			}
		} else if (state == eGameState.Punch) {
			// OnPunch is called on every frame after 0.45 seconds in Punch, not once.
			if (characterStateController.GetGameStateTime() > 0.45f) {
				guiController.OnPunch();
			}
		} else if (state == eGameState.Throw) {
			UpdateVisibility();
		}
		
		if (Application.isEditor && Input.GetKeyDown("z")) {
			guiController.ActivateGameDone();
		}
	}		
}
