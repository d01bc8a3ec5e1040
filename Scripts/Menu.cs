/*
 * Runs a start menu while game time is frozen, drawn in front of the camera of the given parent.
 * The constructor hides the AR camera, sets the time scale to zero, builds the menu prefab's texts
 * and tutorial pictures, and starts its "Start" animation. Because game time is stopped, Update
 * advances the menu animations itself using real-time deltas, and it ignores input while any of
 * them is playing. Taps are mapped to the How, Tips and About pages by their height in the
 * foreground's local space. On the Tips page a horizontal drag scrolls a row of pictures, which
 * snaps to whole steps on release. Finish destroys the menu and restores the time scale, so it
 * belongs after IsFinished reports the end of the Finish animation.
 */
using UnityEngine;
using System.Collections;

public class Menu {
	/// <summary>
	/// -1 marks that no frame has run yet, so the first Update only records the time and no delta
	/// is measured from startup.
	/// </summary>
	private float lastRealtimeSinceStartup = -1f;
	
	private Camera camera;
	private GameObject arCamera;
	private GameObject menu;
	private Transform button;
	Transform foreground;
	Text2D textNext;
	
	/// <summary>
	/// None means the main list of texts is showing; any other value means a page is open, and the
	/// button then acts as Back.
	/// </summary>
	enum ePhase {None, How, Tips, About};
	private ePhase phase = ePhase.None;
	
	/// <summary>
	/// Holds Picture03 to Picture12 in that order, ten items, built in the constructor.
	/// </summary>
	private ArrayList scrollables = new ArrayList();
	/// <summary>
	/// The blend value is the scroll offset in picture steps: 0 shows the first picture and
	/// scrollablesMinOffset the last. ScrollTutorial multiplies it by scrollablesDistance to get an
	/// x shift.
	/// </summary>
	private Blend scrollablesOffsetBlend = new Blend( 0.1f, 0 );
	private float scrollablesOffsetBlendTarget0 = 0;
	/// <summary>
	/// Screen x where the current drag began, or -1 when no drag is in progress;
	/// scrollablesOffsetBlendTarget0 is the blend target at that moment.
	/// </summary>
	private float scrollablesDragPos0 = -1;
	private float scrollablesMinOffset;
	private float scrollablesDistance;
	/// <summary>
	/// Selects which branch CheckLicense runs. Update repeats the check every frame for every value
	/// except 1.
	/// </summary>
	private int licenseType = 1;
	private GameObject errorScreen;
	
	public Menu( Transform parent, GameObject menuPrefab, Text2D textPrefab, Material tutorialMaterial )
	{
		// The AR camera should be invisible during the menu
		arCamera = GameObject.FindGameObjectWithTag( "MainCamera" );
		if ( arCamera == null ) 
			Debug.LogError( "ARCamera not found" );
		arCamera.active = false;
		
		// With game time frozen, Update measures time with Time.realtimeSinceStartup and drives
		// the menu animations by hand.
		Time.timeScale = 0;
		
		camera = parent.camera;
		
		menu = (GameObject)Object.Instantiate( menuPrefab );
		Transform t = menu.transform;
		t.parent = parent;
		t.localScale = Vector3.one*2;
		// The menu sits 2 units in front of the parent camera at twice its prefab scale.
		t.localPosition = new Vector3( 0, 0, 2 );
		
		foreground = t.Find( "Foreground" );
			
		button = t.Find( "Button" );
		
		Text2D proto;

		// Next text		
		Text2D nextText = Screenshot.DisplayText( textPrefab, foreground.Find( "TextNext" ).gameObject );
		nextText.transform.localScale = Vector3.one*0.4f;
		nextText.text = "Paparazzi";
		textNext = nextText;

		Vector3 textScale = Vector3.one*0.75f;
		float charSpacing = 0.005f; 
		
		// How to play text
		proto = Screenshot.DisplayText( textPrefab, foreground.Find( "TextHow" ).gameObject );
		proto.charSpacing = charSpacing;
		proto.transform.localScale = textScale;
		proto.text = "How to play";
		
		// Create new green material
		Material textMaterial = (Material)Object.Instantiate( proto.material );
		textMaterial.color = new Color( 102.0f/255.0f, 134.0f/255.0f, 35.0f/255.0f);
		proto.renderer.material = textMaterial;

		// Tips and tricks text
		proto = Screenshot.DisplayText( textPrefab, foreground.Find( "TextTips" ).gameObject );
		proto.charSpacing = charSpacing;
		proto.transform.localScale = textScale;
		proto.text = "Tips & tricks";
		proto.renderer.material = textMaterial;

		// Spoiler alert
		proto = Screenshot.DisplayText( textPrefab, foreground.Find( "TextTips" ).gameObject );
		proto.transform.localPosition = new Vector3( -0.005f, -0.05f, 0 );
		proto.charSpacing = 0.04f;
		proto.transform.localScale = Vector3.one*0.25f;
		proto.text = "(spoiler   alert!)";
		proto.renderer.material = textMaterial;

		// About text
		proto = Screenshot.DisplayText( textPrefab, foreground.Find( "TextAbout" ).gameObject );
		proto.charSpacing = charSpacing;
		proto.transform.localScale = textScale;
		proto.text = "About";
		proto.renderer.material = textMaterial;
		
		
		// The tutorial texture is treated as a 4 by 3 grid, and each xOffset and yOffset pair
		// picks a column and row. For example, column 3, row 2 gives a texture offset of (0.75,
		// 0.667).
		Vector2 scale = new Vector2( 0.25f, 1.0f/3.0f );
		
		SetupImage( t, "Picture01", tutorialMaterial, scale, 0, 2 );
		SetupImage( t, "Picture02", tutorialMaterial, scale, 1, 2 );
		SetupImage( t, "Picture03", tutorialMaterial, scale, 3, 0 );
		SetupImage( t, "Picture04", tutorialMaterial, scale, 3, 2 );
		SetupImage( t, "Picture05", tutorialMaterial, scale, 3, 1 );
		SetupImage( t, "Picture06", tutorialMaterial, scale, 2, 2 );
		SetupImage( t, "Picture07", tutorialMaterial, scale, 0, 1 );
		SetupImage( t, "Picture08", tutorialMaterial, scale, 1, 1 );
		SetupImage( t, "Picture09", tutorialMaterial, scale, 2, 1 );
		SetupImage( t, "Picture10", tutorialMaterial, scale, 0, 0 );
		SetupImage( t, "Picture11", tutorialMaterial, scale, 1, 0 );
		SetupImage( t, "Picture12", tutorialMaterial, scale, 2, 0 );
		
		// Only Picture03 to Picture12 scroll; Picture01 and Picture02 are not added to
		// scrollables.
		for ( int n = 3; n <= 12; ++n ) {
			string index = n.ToString( "00" );
			Transform picTransform = t.Find( "Picture" + index );
			scrollables.Add( new Scrollable( picTransform ) );
			
			// Delete original tutorial picture
			Transform testObject = picTransform.Find( "TutorialPicture" + index );
			if ( testObject ) {
				Object.Destroy( testObject.gameObject );
			}
		}
		// With ten pictures the minimum offset is -9, so the offset runs from 0 for the first
		// picture to -9 for the last.
		scrollablesMinOffset = -(scrollables.Count-1);
		
		// Compute scrollablesDistance
		int off0 = 3;
		// off0 is 3 and off1 is 9, so the spacing is averaged over six gaps: 0.985 times the x
		// distance between items 3 and 9, divided by 6.
		int off1 = scrollables.Count-1;

		// The factor is to indicate how spaced the pictures should look like. 
		// If 1.0 - so that the number of pictures would exactly fit the area -
		// the first and last ones wouldn't be visible.
		scrollablesDistance = 0.985f*(((Scrollable)(scrollables[off1])).initialPosition.x-((Scrollable)(scrollables[off0])).initialPosition.x)/(off1-off0);
		
		Renderer[] renderers = menu.GetComponentsInChildren<Renderer>();
		foreach ( Renderer r in renderers ) {
			// Reading r.material gives each renderer its own material instance, so the menu's
			// queue value is set per renderer.
			r.material.renderQueue = 3003;
		}
		
		// The cross-fade only starts the state; Update advances it, since time scale is zero.
		menu.animation.CrossFade( "Start", 0.1f );
		
		// CheckLicense either shows this screen or destroys it, depending on licenseType and the
		// check's result.
		errorScreen = parent.Find( "_AndroidPit-ErrorScreen" ).gameObject;
		CheckLicense();
	}
	
	void SetupImage( Transform t, string objectName, Material tutorialMaterial, Vector2 textureScale, int xOffset, int yOffset )
	{
		GameObject pic = t.Find( objectName ).gameObject;
		pic.renderer.material = tutorialMaterial;
		pic.renderer.material.mainTextureScale = textureScale;
		// The offset is the scale times the grid index, so index 1 moves by exactly one cell.
		pic.renderer.material.mainTextureOffset = new Vector2( textureScale.x*xOffset, textureScale.y*yOffset );
	}
	
	void CheckLicense()
	{
		// For type 1 the application quits unless the genuine check is available and also passes.
		if ( licenseType == 1 ) {
			if ( !iPhoneUtils.isApplicationGenuineAvailable || !iPhoneUtils.isApplicationGenuine ) {
				Application.Quit();
			}
		}
		else if ( licenseType == 2 || licenseType == 3 ) {
			// errorScreen is set to null after a positive result, so later calls from Update
			// return here.
			if ( errorScreen == null ) return; // License already ok (checks only once)
			
			errorScreen.active = true;

			Renderer[] renderers = errorScreen.GetComponentsInChildren<Renderer>();
			foreach ( Renderer r in renderers ) {
				// 3004 is one above the menu's 3003, so the error screen draws over the menu.
				r.material.renderQueue = 3004;
			}

			// JNI stuff for Android license check
			AndroidJNI.AttachCurrentThread();
			System.IntPtr c = AndroidJNI.FindClass( "com/calnevan/utils/LicenseCheck" );  
			System.IntPtr mid = AndroidJNI.GetStaticMethodID( c, "checkLicense", "()I" );  
			System.IntPtr mid2 = AndroidJNI.GetStaticMethodID( c, "getLastError", "()Ljava/lang/String;" );  
			// A negative result falls through both branches below, leaving the error screen as it
			// is.
			int licenseResult = AndroidJNI.CallStaticIntMethod  (c, mid, new jvalue[]{} );  
			string statusString = AndroidJNI.CallStaticStringMethod( c, mid2, new jvalue[]{} );
			if ( licenseResult == 0 ) { // Waiting server response
				// The first child of the error screen holds the message. The text is written only
				// while that child is inactive, so it is filled in once and then shown.
				Transform t = null;
				foreach ( Transform tx in errorScreen.transform ) {
					t = tx;
					break;
				}
				if ( !t.gameObject.active ) {
					Text2D textObj = t.GetComponent<Text2D>();
					string textString = "  ERROR! \n\nMake sure you have \nlicensed version of \nthe game.";
					// The status from getLastError is appended only when it is non-empty.
					if ( statusString != null && statusString.Length > 0 ) {
						textString += "\n\nErr: "+statusString;
					}
					textObj.text = textString;
					t.gameObject.active = true;
				}
			} else if ( licenseResult > 0 ) { // We got it, no error screen necessary anymore
				Object.Destroy( errorScreen );
				errorScreen = null;
			}
		}
		else if ( licenseType == 4 ) {
			if ( System.DateTime.Now >= new System.DateTime( 2011, 6, 22 ) ) { // Date to limit the demo
				Application.Quit();
			}
		}
		
	}
	
	
	void SetupTutorialText( Text2D textPrefab, Transform t, int index, Vector3 leftTop, string str, float scale )
	{
		float angle = 11;
		float colorFactor = 0.55f;
		Color colorBack = new Color( colorFactor, colorFactor, colorFactor );
		
		string strIndex = index.ToString( "00" );
		
		GameObject obj = t.Find( "Picture"+strIndex ).gameObject;
		obj.renderer.material.color = colorBack;
		
		SetupText( textPrefab, obj, str, leftTop, scale, angle );
		
		Transform pic = obj.transform.Find( "TutorialPicture"+strIndex ); 
		if ( pic ) {
			pic.localPosition = new Vector3( 0, 0.17f, -0.05f );
			pic.localEulerAngles = new Vector3( 0, 0, angle );
		}
	}
	
	void SetupText( Text2D textPrefab, GameObject parentGameObject, string str, Vector3 pos, 
	                float scale, float rotation )
	{
		Text2D text = Screenshot.DisplayText( textPrefab, parentGameObject, false );
		
		text.charSpacing = 0;
		text.horizontalAlignment = Text2D.eHorizontalAlignment.Left;
		text.verticalAlignment = Text2D.eVerticalAlignment.Top;
		text.text = str;
		text.transform.localPosition = pos;
		text.transform.localScale = Vector3.one*scale;
		text.transform.localEulerAngles = new Vector3( 0, 0, rotation );
		
		text.renderer.material.color = Color.white;
	}
	
	/// <summary>
	/// Advances a state by normalizedSpeed times the real delta, clamped to 0..1, because Unity
	/// does not move it while time scale is zero. With disable set, a state that reaches the end is
	/// pinned at 1 and sampled so its final pose is applied. It is then disabled, which is what
	/// IsStartFinished and Update test.
	/// </summary>
	void UpdateAnimation( AnimationState state, float deltaTime, bool disable )
	{
		if ( state.enabled ) {
			// Setting these fixed values looks unnecessary, but it fixed a previous GUI problem
			state.weight = 1;
			state.normalizedTime = Mathf.Clamp( state.normalizedTime+state.normalizedSpeed*deltaTime, 0, 1 );
			if ( disable && state.normalizedTime >= 1 ) {
				state.normalizedTime = 1;
				menu.animation.Sample();
				state.enabled = false;
			}
		}
	}
	
	public bool IsStartFinished()
	{
		AnimationState anim = menu.animation[ "Start" ];
		return !anim.enabled;
	}
	
	public bool IsFinished()
	{		
		// The animation might be removed after it ends, so checking just "enabled"
		// doesn't work here. Instead, check the end time.
		AnimationState anim = menu.animation[ "Finish" ];
		// Update passes disable as false for "Finish", so that state stays enabled and stays
		// clamped at 1 once it has played out.
		return anim.enabled && anim.normalizedTime >= 1;
	}
	
	// Called when the animation has been finished
	public void Finish()
	{
		GameObject.Destroy( menu );
		Time.timeScale = 1;
	}
	
	public void Update()
	{
		if ( licenseType != 1 )
			CheckLicense();
		
		if ( lastRealtimeSinceStartup < 0 ) { // First frame
			lastRealtimeSinceStartup = Time.realtimeSinceStartup;
			return;
		}
		
		// Real elapsed time since the previous frame; game time would give zero here.
		float deltaTime = Time.realtimeSinceStartup-lastRealtimeSinceStartup;
		lastRealtimeSinceStartup = Time.realtimeSinceStartup;
		
		// Update animations
		bool isPlaying = false;
		bool animSetEnabled = false;
		// The loop stops at the first state still enabled after its update, so one running
		// animation is enough to block input. animSetEnabled records whether any visited state was
		// enabled before its update. If that is true while isPlaying is false, an animation
		// finished during this frame.
		foreach ( AnimationState anim in menu.animation ) {
			animSetEnabled |= anim.enabled;
			UpdateAnimation( anim, deltaTime, anim.name != "Finish" );
			if ( anim.enabled ) {
				isPlaying = true;
				break;
			}
		}
		if ( isPlaying ) { // Doesn't accept input while animating
			return;
		}
		else if ( animSetEnabled && phase != ePhase.None ) { // Animation just ended: show "Back" button
			textNext.text = "Back";
			// In 512-pixel texture units: offset 384/512 = 0.75 and 162/512 ≈ 0.316, scale 512/376
			// ≈ 1.36. PressBack restores zero offset and unit scale.
			button.renderer.material.mainTextureOffset = new Vector2( 384.0f, 162 )/512.0f;
			button.renderer.material.mainTextureScale = Vector2.one*512.0f/376.0f;
			
			// Once the Tips opening animation ends, the pictures' current positions become the
			// base that ScrollTutorial shifts from.
			if ( phase == ePhase.Tips ) {
				foreach ( Scrollable s in scrollables ) {
					s.initialPosition = s.obj.localPosition;
				}
			}
		}
		
		
		if ( phase == ePhase.Tips ) { // Blend tutorial images
			ScrollTutorial( deltaTime );
		}
		
		// Simple touch input
		if ( Input.GetMouseButtonDown( 0 ) ) {
			// A tap within 0.2 world units of the button, ignoring depth, counts as a button
			// press.
			Vector3 touchPos = camera.ScreenToWorldPoint(Input.mousePosition);
			
			Vector3 deltaTouch = touchPos-button.position;
			deltaTouch.z = 0;
			if ( deltaTouch.magnitude < 0.2f ) {
				GUIController.PlayClickSound();
				// On the main list the button starts the Finish animation and turns the AR camera
				// back on; on a page it acts as Back.
				if ( phase == ePhase.None ) {
					menu.animation.CrossFade( "Finish", 0.1f );
					arCamera.active = true;
				} else {
					PressBack();
				}
			} else {
				// All other taps are judged by their height in the foreground's local space.
				Vector3 textTouchPos = foreground.InverseTransformPoint( touchPos );
				float touchY = textTouchPos.y;
				Debug.Log( textTouchPos.y );
				
				if ( phase != ePhase.None ) { // Show texts
					// On any page, a tap in the band from 0.18 to 0.33 acts as Back.
					if ( touchY > 0.18f && touchY < 0.33f ) {
						GUIController.PlayClickSound();
						PressBack();
					} else {
						if ( phase == ePhase.Tips ) {
							// Starts a drag on the Tips page. The mouse-held block below then
							// moves the target relative to this start point.
							scrollablesDragPos0 = Input.mousePosition.x;
							scrollablesOffsetBlendTarget0 = scrollablesOffsetBlend.target;
						}
						else if ( phase == ePhase.About && touchY > 0.75f && touchY < 1 ) {
							GUIController.PlayClickSound();
							Application.OpenURL( "http://studio.example" );
						}
					}
				}
				else { // Check which text is pressed
					// Height bands from top to bottom: 0.04 to 0.19 opens How, -0.12 to 0.04 opens
					// Tips, and -0.26 to -0.12 opens About. Anything outside is ignored; for
					// example, y = 0.1 opens How.
					if ( touchY < -0.26f || touchY > 0.19f ) { // Outside the large text area
					} 
					else if ( touchY > 0.04f ) {
						phase = ePhase.How;
						StartAnimation( "HowStart" );
					} else if ( touchY > -0.12f ) {
						phase = ePhase.Tips;
						StartAnimation( "TipsStart" );
					} else {
						phase = ePhase.About;
						StartAnimation( "AboutStart" );
					}
					// phase is still None only when the tap missed every band, so the click sound
					// plays only on a hit.
					if ( phase != ePhase.None ) {
						textNext.text = "Back";
						GUIController.PlayClickSound();
					}
				}
			}
		}
		
		if ( Input.GetMouseButton( 0 ) && scrollablesDragPos0 >= 0 && phase == ePhase.Tips ) {
			float mousePosX = Input.mousePosition.x;
			// Drag distance is divided by screen height and doubled. For example, on a
			// 480-pixel-high screen, a 120-pixel drag to the right adds 0.5 steps to the starting
			// target.
			float deltaTouchXinTexCoords = (mousePosX-scrollablesDragPos0)/Screen.height;
			scrollablesOffsetBlend.target = scrollablesOffsetBlendTarget0+deltaTouchXinTexCoords*2;
		}
		
		if ( Input.GetMouseButtonUp( 0 ) && phase == ePhase.Tips ) {
			float target = scrollablesOffsetBlend.target;
			if ( scrollablesDragPos0 >= 0 ) { // Scrolling was being done
				float threshold = 0.4f;
				// A drag toward negative offsets snaps with floor(target + 0.4), and otherwise
				// with ceil(target - 0.4), so a drag must pass 0.6 of a step to advance. From 0,
				// reaching -0.7 gives floor(-0.3) = -1, while -0.3 gives floor(0.1) = 0.
				if ( target < scrollablesOffsetBlendTarget0 ) 
					target = Mathf.Floor( target+threshold );
				else
					target = Mathf.Ceil( target-threshold );
			}
			// Clamped to the range -9 to 0, whether or not a drag was in progress.
			target = Mathf.Clamp( target, scrollablesMinOffset, 0 );
			scrollablesOffsetBlend.target = target;
			scrollablesDragPos0 = -1;
		}
		
		// Android back button
		if ( GUIController.IsBackPressed() ) {
			GUIController.PlayClickSound();
			if ( phase != ePhase.None ) { // Show texts
				PressBack();
			} else {
				GUIController.QuitGame();
			}
		}		
	}
	
	void ScrollTutorial( float deltaTime )
	{
		// Update scrolling animation
		float deltaOffset = Mathf.Abs(scrollablesOffsetBlend.value-scrollablesOffsetBlend.target);
		// Speed is set to 4.5 per step of remaining distance, with a tiny floor so it never
		// becomes zero. For example, 2 steps away gives a speed of 9.
		scrollablesOffsetBlend.speed = Mathf.Max( 0.000001f, deltaOffset*4.5f );
		scrollablesOffsetBlend.Update( deltaTime );
		
		// Every picture is shifted by the same amount from the base position stored when the Tips
		// animation ended.
		float deltaX = scrollablesOffsetBlend.value*scrollablesDistance;
		foreach ( Scrollable s in scrollables ) {
			s.obj.transform.localPosition = s.initialPosition+deltaX*Vector3.right;
		}
	}
	
	void StartAnimation( string name )
	{
		AnimationState anim = menu.animation[ name ];
		// Resetting the time makes a page animation play from its start each time it is opened
		// again.
		anim.normalizedTime = 0;
		menu.animation.CrossFade( anim.name );
	}
	
	void PressBack()
	{
		// Plays the closing animation for the open page. When phase is already None, only the text
		// and button are reset.
		if ( phase == ePhase.How ) {
			StartAnimation( "HowEnd" );
		} else if ( phase == ePhase.Tips ) {
			StartAnimation( "TipsEnd" );
		} else if ( phase == ePhase.About ) {
			StartAnimation( "AboutEnd" );
		} 
		
		phase = ePhase.None;
		
		textNext.text = "Paparazzi";
		button.renderer.material.mainTextureOffset = Vector2.zero;
		button.renderer.material.mainTextureScale = Vector2.one;
	}
}
