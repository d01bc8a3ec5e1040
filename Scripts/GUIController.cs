/*
 * Controls the camera overlay through the whole session: logo, menu, recording HUD, hit damage and
 * the final score. `Start` finds the child objects it needs, sets a static instance used by the
 * static click sound, and corrects layout for aspect and simulated portrait. `Update` hands
 * control to whichever stage is active, in this order: menu, logo, gameplay, game-over. During
 * play it ticks the timer, blink, noise, shake, screenshot and score. Broken-lens hits lower
 * cameraHealth, and at zero they trigger the noise. When the noise is done, a `FinalScore` is
 * created and updated each frame until it reloads the level.
 */
using UnityEngine;
using System.Collections;

public class GUIController : MonoBehaviour
{
	static private GUIController instance;
	/// <summary>
	/// Static, so only the first `Start` in the process shows the logo; reloaded levels go straight
	/// to the menu.
	/// </summary>
	static bool displayLogoScreen = true;
	
	public Score score;
	public Screenshot screenshot;
	public Shake shake;
	public GameObject badScorePrefab;
	private GameObject badScoreInstance;
	
	public GameObject finalScorePrefab;
	FinalScore finalScore;
	
	public GameObject menuPrefab;
	Menu menu;
	
	public Material tutorialMaterial;
	
	Material photoButtonMaterial;
	GameObject[] corners;
	GameObject recDot;
	Text2D timer;
	GameObject blackScreen;
	GameObject reload;
	GameObject brokenGlassDecal;
	
	GameObject instruction;
	GameObject[] visibleUI;
	GameObject logoScreen;
	float logoScreenStartTime;
	
	Noise noise;
	
	public AudioClip buttonClickSound;
	
	float time;
	float badScoreTimeout = -1.0f;
	/// <summary>
	/// Ranges down from 1. Zero or below counts as a broken camera.
	/// </summary>
	float cameraHealth = 1.0f;
	bool lastHasTrackingObject = true;
	
	public float GetCameraHealth() { return cameraHealth; }
	
	public bool IsBrokenCamera() { return cameraHealth<=0; }
	
	public static void PlayClickSound()
	{
		instance.audio.PlayOneShot(instance.buttonClickSound, 0.15f);
	}
	
	private static void CompensateAspectPosition(Transform transform, Transform instruction)
	{
		// In simulated portrait this ratio is inverted, so the layout math uses landscape
		// proportions.
		float correctAspect = ((float)Screen.height)/Screen.width; 
		if(Game.SimulatePortrait())
			correctAspect = (1.0f/correctAspect);
		
		// The width is expressed in a 320-unit-high frame, and its excess over 320, in 480ths, pushes
		// off-centre children outward: 0.333 at 480x320; for 16:9 the width is 568.9 and the shift 0.518.
		// Children within 0.01 of the centre, and the instruction, do not move.
		float width = 320 / correctAspect;
		float correctFactor = (width-320)/480;
		
		foreach(Transform child in transform)
		{
			Vector3 pos = child.localPosition;
			if(Mathf.Abs(pos.x)>0.01 && child != instruction)
			{
				pos.x += pos.x>0? correctFactor : -correctFactor;
				child.localPosition = pos;
			}
		}
	}
	
	private static void CompensateAspectWidth(Transform transform)
	{
		Vector3 scale = transform.localScale;
		scale.x *= ScreenUtils.GetAspectFactorFromNexusOne();
		transform.localScale = scale;
	}
	
	void CheckDate()
	{
		System.DateTime expirationTime = new System.DateTime(2011, 03, 20);
		System.DateTime now = System.DateTime.Now;
		
		if(expirationTime.CompareTo(now)<0)
		{
			Debug.Log("Fatal error!");
			Application.Quit();
		}
	}
	
	void Start ()
	{
		instance = this;

		shake.Init(transform);
		screenshot.Init(transform);
		noise = new Noise(transform.Find("Noise"), this);
		score.Init(transform, this);
		
		GameObject photoButton = transform.Find("GameUI/Button").gameObject;
		photoButtonMaterial = (Material)Instantiate(photoButton.renderer.material);
		photoButton.renderer.material = photoButtonMaterial;
		
		corners = new GameObject[] 
		{
			transform.Find("Corner0").gameObject,
			transform.Find("Corner1").gameObject,
			transform.Find("Corner2").gameObject,
			transform.Find("Corner3").gameObject
		};
		
		recDot = transform.Find("RecDot").gameObject;
		brokenGlassDecal = transform.Find("BrokenGlass").gameObject;
		
		timer = transform.Find("Timer").gameObject.GetComponent<Text2D>();
		if(timer==null)
			Debug.LogError("Couldn't find timer object");
		
		screenshot.SetGUIController(this);
		
		GameObject recObject = transform.Find("Rec").gameObject;
		visibleUI = new GameObject[]
		{
			photoButton, recDot, recObject, timer.gameObject, 
			transform.Find("GameUI/Foreground").gameObject,
			transform.Find("TotalScore").gameObject
		};
		
		#region Disable corners
		
		foreach(GameObject corner in corners)
			corner.active = false;
		
		#endregion
		
		logoScreen = transform.Find("LogoScreen").gameObject;
		if(displayLogoScreen)
		{
			logoScreen.active = true;
			
			// Time is frozen under the logo, so its six-second limit is measured in real time.
			Time.timeScale = 0;
			logoScreenStartTime = Time.realtimeSinceStartup;
			
			displayLogoScreen = false;
			
			CompensateAspectWidth(logoScreen.transform);
		}
		else
		{
			Destroy(logoScreen);
			logoScreen = null;
			
			menu = new Menu(transform, menuPrefab, screenshot.textPrefab, tutorialMaterial);
		}
		
		instruction = transform.Find("Instruction").gameObject;
		
		CompensateAspectPosition(transform, instruction.transform);
		
		if(Game.SimulatePortrait())
		{
			// In simulated portrait every direct child is rotated 90° about Z, and its position
			// and scale are scaled by width/height.
			float scale = (float)Screen.width / Screen.height;
			float margin = ((Screen.width/480.0f*320.0f - Screen.height)/2) / Screen.width;
			
			Debug.Log(margin);
			
			Vector3 scaleVector = new Vector3(scale, scale, 1);
			
			Quaternion rotationOffset = Quaternion.AngleAxis(90, Vector3.forward);
			
			Matrix4x4 matrix = new Matrix4x4();
			matrix.SetTRS(Vector3.zero, rotationOffset, scaleVector);
			
			foreach(Transform trans in transform)
			{
				trans.localPosition = matrix.MultiplyPoint(trans.localPosition);
				trans.localRotation = rotationOffset*trans.localRotation;
				trans.localScale *= scale;
			}
		}
	}
	
	/// <summary>
	/// Hiding also removes any penalty popup and the shake display. Showing turns the noise off.
	/// </summary>
	public void SetVisibleUI(bool v)
	{
		foreach(GameObject obj in visibleUI)
			obj.active = v;
		
		if(!v && badScoreInstance!=null)
			Destroy(badScoreInstance);
		
		if(!v)
			shake.Hide();
		
		
		if(instruction!=null)
			instruction.active = v;
		
		
		if(v)
			noise.Deactivate();
	}
	
	void Update ()
	{
		// While a menu exists it is the only thing updated. The logo stays behind it until the
		// menu's opening has finished.
		if(menu!=null)
		{
			menu.Update();
			
			if(logoScreen!=null && menu.IsStartFinished())
			{
				Destroy(logoScreen);
				logoScreen = null;
			}
			
			if(menu.IsFinished())
			{
				menu.Finish();
				menu = null;
			}
			
			return;
		}
		
		if(logoScreen!=null)
		{
			float logoScreenDuration = 6.0f;
			// The logo gives way to the menu after six real seconds or on a click; only a click
			// plays the sound.
			if(Time.realtimeSinceStartup-logoScreenStartTime>logoScreenDuration ||
				Input.GetMouseButtonDown(0))
			{
				if(Input.GetMouseButtonDown(0))
					PlayClickSound();
				
				if(menu!=null)
					Debug.LogError("Already has menu");
				
				menu = new Menu(transform, menuPrefab, screenshot.textPrefab, tutorialMaterial);
			}
			return;
		}
		
		if(instruction!=null && TrackableEventHandler.hasTrackingObject)
		{
			Destroy(instruction);
			instruction = null;
		}
		
		#region Timer
		
		time += Time.deltaTime;
		
		// Minutes are capped at 99. For example, 125.7 s shows as "02:05".
		int timeTotalSeconds = Mathf.FloorToInt(time);
		int timeMinutes = timeTotalSeconds/60;
		
		if(timeMinutes>=100)
			timeMinutes = 99;
		
		int timeSeconds = timeTotalSeconds%60;
		
		timer.text = timeMinutes.ToString("00")+":"+timeSeconds.ToString("00");
		
		#endregion
		
		#region RecDot
		
		// Blinks on a 1.6 s cycle, visible for the last 1.0 s, and only while time runs and the
		// game is not done.
		recDot.active = Time.timeScale!=0 && Mathf.Repeat(Time.time, 1.6f)>0.6f && !IsGameDone();
		
		#region RecDot color
		
		// The color is set only when tracking changes: white while tracking, grey otherwise.
		if(lastHasTrackingObject!=TrackableEventHandler.hasTrackingObject)
		{
			recDot.renderer.material.color = TrackableEventHandler.hasTrackingObject? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
			lastHasTrackingObject = TrackableEventHandler.hasTrackingObject;
		}
		
		#endregion
		
		#endregion
		
		noise.Update();
		
		if(!IsGameDone())
		{
			// Read before screenshot.Update, so Back quits only if no screenshot was active at the
			// start of the frame.
			bool isScreenshotActive = screenshot.IsActive();
			
			shake.Update();
			screenshot.Update();
			score.Update();
			
			// After the timeout, the popup's clip is played backwards at 1.5× speed. It is
			// destroyed once its time reaches zero.
			if(badScoreInstance!=null && Time.time>badScoreTimeout)
			{
				Animation anim = badScoreInstance.animation;
				AnimationState animState = anim[anim.clip.name];
				
				if(animState.speed>0)
				{
					animState.speed = -1.5f;
					anim.Play(animState.name);
				}
				else
				{
					if(animState.time<=0)
					{
						Destroy(badScoreInstance);
						badScoreInstance = null;
					}
					
				}
			}
			
			if(IsBackPressed() && !isScreenshotActive)
				QuitGame();
		}
		else
		{
			if(finalScore!=null)
			{
				finalScore.Update();
			}
			else
			{
				// After the final noise, the score screen is created once the noise reports it is
				// done.
				if(noise.IsNoiseDone())
					ActivateGameDone();
			}
		}
	}
	
	public static bool IsBackPressed()
	{
		return Input.GetKeyDown(KeyCode.Escape);
	}
	
	public static void QuitGame()
	{
		Debug.Log("Backspace pressed - Quiting");
		Application.Quit();
	}
	
	public void PrepareTakeShot()
	{
		foreach(GameObject corner in corners)
			corner.active = true;
		
		photoButtonMaterial.mainTextureOffset = new Vector2(0.1855f, 0.0f);
	}
	
	public void TakeShot()
	{
		foreach(GameObject corner in corners)
			corner.active = false;
		
		photoButtonMaterial.mainTextureOffset = Vector2.zero;
		
		audio.Play();
		
		score.TakeShot();
		screenshot.TakeShot();
	}
	
	public bool IsGameDone()
	{
		// The game counts as done from the start of the final noise, before the score screen
		// exists.
		return noise.IsFinalNoiseActive() || finalScore!=null;
	}
	
	#region On camera destroyed
	
	public void ActivateNoise()
	{
		SetVisibleUI(false);
		
		noise.ActivateNoise();
		score.ScoreBrokenCamera();
	}
	
	#endregion
	
	public void ActivateGameDone()
	{
		// Camera tracking is removed before the score screen freezes time.
		Destroy(Camera.mainCamera.GetComponent<TrackerBehaviour>());
		
		finalScore = new FinalScore(transform, finalScorePrefab, score, screenshot.GetTextures(), screenshot.GetStars(),
			screenshot.textPrefab);
	}
	
	#region On hit
	
	public void OnPunch()
	{
		score.ScoreInstantDeath();
		
		SpawnBrokenGlass();
		
		ActivateNoise();
	}
	
	public Transform SpawnBrokenGlass()
	{
		// The first call uses the inactive template itself. Later calls clone it, so each hit
		// leaves its own decal, with a random rotation and a scale from 0.7 to 1.5.
		GameObject diamonds = brokenGlassDecal.active? (GameObject)Instantiate(brokenGlassDecal) : brokenGlassDecal;
		
		diamonds.active = true;
		diamonds.layer = brokenGlassDecal.layer;
		Transform diamondsTransform = diamonds.transform;
		diamondsTransform.parent = brokenGlassDecal.transform.parent;
		
		diamondsTransform.localRotation = Quaternion.AngleAxis(Rand.RandFloat(360), Vector3.forward);
		
		float localScaleFactor = Rand.RandFloat(0.7f, 1.5f);
		diamondsTransform.localScale = new Vector3(localScaleFactor, localScaleFactor, localScaleFactor);
		
		return diamondsTransform;
	}
	
	public void SpawnBrokenGlass(Vector3 limbViewPosition, float cameraAspect)
	{
		Transform diamondsTransform = SpawnBrokenGlass();
		
		Vector3 diamondsLocalPosition = brokenGlassDecal.transform.localPosition;
		// Maps viewport [0,1] to [-1,1]. X is then scaled by the aspect to match the overlay's
		// local units.
		limbViewPosition = limbViewPosition*2 - Vector3.one;
		
		float factor = cameraAspect;
		diamondsLocalPosition.x = limbViewPosition.x*factor;
		diamondsLocalPosition.y = limbViewPosition.y;
		
		diamondsTransform.localPosition = diamondsLocalPosition;
		
		// Lerp clamps, so the loss runs from 0.6 at the centre down to 0.26 at a remapped
		// magnitude of 1.5 or more (Z included). Two central hits take health from 1 to 0.4 and
		// then to -0.2, which starts the noise.
		float distanceToCenter = limbViewPosition.magnitude/1.5f;
		
		float maxPointsLose = Mathf.Lerp(0.6f, 0.26f, distanceToCenter);
		// The first argument is true only for the first hit, while health is still exactly 1.
		score.ScoreBrokenLenses(cameraHealth==1.0f, maxPointsLose);
		DisplayBadScore();
		
		cameraHealth -= maxPointsLose;
		
		if(cameraHealth<=0.0f)
			ActivateNoise();
		
		AnimationDebugOutput.cameraHealth = cameraHealth;
	}
	
	public void ScoreCameraBodyScratches()
	{
		score.ScoreCameraBodyScratches();
		DisplayBadScore();
	}
	
	void DisplayBadScore()
	{
		// Any existing popup is replaced, so only the latest penalty is shown.
		if(badScoreInstance!=null)
		{
			Destroy(badScoreInstance);
		}
		
		badScoreInstance = (GameObject)Instantiate(badScorePrefab);
		Transform badScoreTransform = badScoreInstance.transform;
		badScoreTransform.parent = transform;
		
		badScoreTransform.localPosition = new Vector3(0, 0, 5); // small hack
		
		badScoreTransform.localScale = Vector3.one*2;
		
		Score.ShotInfo scoreArray = score.GetLastShotInfo();
		int numInlineStars;
		
		Screenshot.DisplayScoreInfo(screenshot.textPrefab, badScoreTransform, scoreArray, 1, out numInlineStars);
		
		// Stars laid out in the popup are also added to the screenshot's star list.
		screenshot.AddStars(numInlineStars);
		
		badScoreTimeout = Time.time + 1.5f;
	}
	
	
	#endregion
	
	#region Misc status
	
	public bool IsNoiseActive()
	{
		return noise.IsActive();
	}
	
	public void SetShakeActive(bool shake_, bool shakeMore)
	{
		shake.SetActive(shake_, shakeMore);
	}
	
	#endregion
}
