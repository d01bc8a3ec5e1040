/*
 * Plays the whole game through the Play helper and checks what the player would see: tracking
 * found and lost, the HUD timer and blinking record dot, the character's rage and state changes,
 * device motion, the back key, the morph between the two looks and the editor's key shortcuts.
 * Each test starts with Play.Start or Play.Load, which reset the engine. It then steps frames and
 * reads state through Play's lookups and reflection.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
	/// <summary>
	/// Looked up anew on every use, so after a reload they find the new level's objects.
	/// </summary>
	static MaterialBlendController Blend => Play.Find<MaterialBlendController>();
	static Transform Character => Play.Find<AnimationController>().transform;
	static Transform ArCamera => Play.Game.mainCamera.transform;

	/// <summary>
	/// Steps one frame at a time until the state machine reports state or about seconds of game
	/// time have passed, then asserts the state, so a timeout fails showing expected and actual
	/// states; if the state already holds, no frame is stepped.
	/// </summary>
	static void Wait(eGameState state, float seconds = 10)
	{
		for (float t = 0; t < seconds && Play.State.GetState() != state; t += Engine.frameTime) {
			Play.Frames(1);
		}
		Assert.Equal(state, Play.State.GetState());
	}

	[Fact]
	public void Tracking_FoundAndLostShowAndHideTheMarkerAndFadeTheCharacter()
	{
		// Started untracked, so the marker plane is hidden, the instruction is shown and the
		// character is fully faded out.
		Play.Start(tracked: false);
		Renderer markerPlane = Play.Find("MarkerPlane").GetComponent<Renderer>();
		Assert.False(markerPlane.enabled);
		Assert.NotNull(Play.Find("Instruction"));
		Assert.Equal(0, Blend.GetVisibilityAlpha());

		// One frame lets the tracking handler react; the 0.3 seconds after it are enough for the
		// fade to reach full alpha.
		Play.Track(TrackableBehaviour.Status.DETECTED);
		Play.Frames(1);
		Assert.True(TrackableEventHandler.hasTrackingObject);
		Assert.True(markerPlane.enabled);
		Play.Seconds(0.3f);
		Assert.Equal(1, Blend.GetVisibilityAlpha());
		Assert.Null(Play.Find("Instruction"));
		Assert.Equal(Color.white, Play.Get<GameObject>(Play.Gui, "recDot").renderer.material.color);

		Play.Track(TrackableBehaviour.Status.NOT_FOUND);
		Play.Frames(1);
		Assert.False(TrackableEventHandler.hasTrackingObject);
		Assert.False(markerPlane.enabled);
		Play.Seconds(0.3f);
		Assert.Equal(0, Blend.GetVisibilityAlpha());
		// On loss the record dot turns grey, where tracking had left it white.
		Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1), Play.Get<GameObject>(Play.Gui, "recDot").renderer.material.color);
		Play.NoErrors();
	}

	[Fact]
	public void Hud_TimerCountsMinutesAndSecondsCappedAt99AndTheRecDotBlinks()
	{
		Play.Start();
		Play.Seconds(2);
		Text2D timer = Play.Get<Text2D>(Play.Gui, "timer");
		// Two or three whole seconds are accepted, so the check does not depend on the frame the
		// timer began counting on.
		Assert.Matches("^00:0[23]$", timer.text);
		// 100 minutes and 5 seconds, 6005 seconds, would read 100:05; the minutes are capped,
		// giving 99:05.
		typeof(GUIController).GetField("time", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
			.SetValue(Play.Gui, 100 * 60 + 5f);
		Play.Frames(1);
		Assert.Equal("99:05", timer.text);

		GameObject recDot = Play.Get<GameObject>(Play.Gui, "recDot");
		// The dot's visibility over 80 frames is reduced to its distinct values; two means it was
		// both shown and hidden in that window.
		bool[] seen = Enumerable.Range(0, 80).Select(i => { Play.Frames(1); return recDot.active; }).Distinct().ToArray();
		Assert.Equal(2, seen.Length);
		Play.NoErrors();
	}

	[Fact]
	public void Behaviour_ACloseCameraRaisesRageAndTheCharacterActsOnIt()
	{
		Play.Start();
		// Two units up and 2.5 in front of the origin, aimed at the point (0, 1, 0), close enough
		// to raise the character's rage.
		ArCamera.position = new Vector3(0, 2, -2.5f);
		ArCamera.rotation = Quaternion.LookRotation(new Vector3(0, -1, 2.5f));
		Animation looks = Play.State.GetComponent<Animation>();
		Animation character = Play.Find<AnimationController>().GetComponent<Animation>();
		System.Collections.Generic.HashSet<string> seen = new System.Collections.Generic.HashSet<string>();
		// Gathers labels over 3000 frames; Subset then requires every listed label to be among
		// them, the state names coming from state.ToString().
		for (int i = 0; i < 3000; i++) {
			Play.Frames(1);
			eGameState state = Play.State.GetState();
			if (character["StandIdle3"].enabled) {
				seen.Add("cut throat");
			}
			if (looks["StandLook3"].enabled) {
				// The look animation while sitting counts as looking back.
				seen.Add(state == eGameState.SitIdle ? "look back" : "look");
			}
			if (AnimationDebugOutput.rage > 0) {
				seen.Add("rage");
			}
			seen.Add(state.ToString());
			seen.Add(Blend.GetShowCharacter1() ? "first look" : "second look");
		}
		Assert.Subset(seen, new System.Collections.Generic.HashSet<string> {
			"rage", "cut throat", "look", "look back", "RunJump", "Hang", "SitIdle", "second look", "first look" });
		Play.NoErrors();
	}

	[Fact]
	public void States_ThrowRunJumpHangJumpUpSitHitJumpBackPunchAndFall()
	{
		Play.Start();
		// A steady reading; a tilted one, as set further down, sends the character from SitIdle
		// back to Hang.
		Input.acceleration = new Vector3(0, 0, -1);
		Play.SetState(eGameState.Throw);
		Wait(eGameState.Stand);

		Play.SetState(eGameState.RunJump);
		Wait(eGameState.Hang);
		// While hanging, the character is 2 below and 1.1 ahead of the AR camera in the camera's
		// frame, to within 0.1.
		Assert.True((Character.position - ArCamera.TransformPoint(new Vector3(0, -2, 1.1f))).magnitude < 0.1f);
		Wait(eGameState.JumpUp, 2);
		Wait(eGameState.SitIdle);
		Play.Frames(1);
		// Once sitting, the third limb is no longer joined to the physics.
		Assert.False(Play.Find<AnimationController>().limbs[2].IsPhysicsConnected());
		// An unstable reading sends the character from SitIdle back to Hang within 0.1 seconds,
		// and it climbs up to sit again.
		Input.acceleration = new Vector3(0, 0.5f, -1);
		Wait(eGameState.Hang, 0.1f);
		Wait(eGameState.JumpUp, 2);
		Wait(eGameState.SitIdle);

		Play.SetState(eGameState.Hit);
		float health = Play.Gui.GetCameraHealth();
		// Steps until the hit lowers the camera health; at that frame the hand's viewport point in
		// the AR camera must match the spawned broken glass, seen by the GUI camera, to 0.01.
		while (Play.Gui.GetCameraHealth() == health) {
			Play.Frames(1);
		}
		Vector3 hand = Play.Game.mainCamera.WorldToViewportPoint(Play.Find<AnimationController>().GetLimbPosition(0));
		Vector3 shown = Play.Gui.camera.WorldToViewportPoint(Play.Find("BrokenGlass(Clone)").position);
		Assert.True(new Vector2(hand.x - shown.x, hand.y - shown.y).magnitude < 0.01f, hand + " " + shown);
		Wait(eGameState.SitIdle);
		Assert.True(Play.Gui.GetCameraHealth() < 1);

		Play.SetState(eGameState.JumpBack);
		Wait(eGameState.Stand);
		Assert.Equal(Vector3.zero, Character.position);

		// A camera almost on top of the character provokes a punch within a second, which half a
		// second later has broken the camera or ended the game.
		ArCamera.position = new Vector3(0, 1.5f, -0.1f);
		Wait(eGameState.Punch, 1);
		Play.Seconds(0.5f);
		Assert.True(Play.Gui.IsBrokenCamera() || Play.Gui.IsGameDone());

		// A fresh game: the final score appears between 0.9 and 1.1 seconds after the fall.
		Play.Start();
		Play.SetState(eGameState.Fall);
		Play.Seconds(0.9f);
		Assert.Null(Play.Get<FinalScore>(Play.Gui, "finalScore"));
		Play.Seconds(0.2f);
		Assert.NotNull(Play.Get<FinalScore>(Play.Gui, "finalScore"));
		Play.NoErrors();
	}

	/// <summary>
	/// Cycles four strong readings, plus and minus 2 on x and then on y, one per frame, for seconds
	/// divided by the frame time frames.
	/// </summary>
	static void ShakeDevice(float seconds)
	{
		Vector3[] readings = { new Vector3(2, 0, 0), new Vector3(-2, 0, 0), new Vector3(0, 2, 0), new Vector3(0, -2, 0) };
		for (int i = 0; i < seconds / Engine.frameTime; i++) {
			Input.acceleration = readings[i % 4];
			Play.Frames(1);
		}
	}

	[Fact]
	public void DeviceMotion_StableUnstableShakingAndTheirEffectsWhileHanging()
	{
		Play.Start();
		Input.acceleration = new Vector3(0, 0, -1);
		Play.Seconds(1.1f);
		// 1.1 seconds of one reading make input stable; a 0.1 tilt is neither stable nor unstable,
		// a 0.5 tilt is unstable but not shaking, and a second of ShakeDevice is shaking.
		Assert.True(AnimationDebugOutput.inputIsStable);
		Input.acceleration = new Vector3(0, 0.1f, -1);
		Play.Frames(1);
		Assert.False(AnimationDebugOutput.inputIsStable);
		Assert.False(AnimationDebugOutput.inputIsUnstable);
		Input.acceleration = new Vector3(0, 0.5f, -1);
		Play.Frames(1);
		Assert.True(AnimationDebugOutput.inputIsUnstable);
		Assert.False(AnimationDebugOutput.inputIsShaking);
		ShakeDevice(1);
		Assert.True(AnimationDebugOutput.inputIsShaking);

		Play.SetState(eGameState.RunJump);
		Wait(eGameState.Hang);
		// Six seconds of shaking while hanging score the camera body scratches but do not shake
		// the character off.
		ShakeDevice(6);
		Assert.Contains(Play.Gui.score.GetAchievements().Cast<Score.ScoreInfo>(), i => i.info == Achievements.kCameraBodyScratches);
		Assert.Equal(eGameState.Hang, Play.State.GetState());

		Input.acceleration = new Vector3(0, 0, -1);
		Play.Seconds(0.3f);
		Play.SetState(eGameState.SitIdle);
		// Sitting with the hands' IK target moved, 2.5 seconds of shaking make the character fall.
		Play.Find("HandsIK").localPosition = new Vector3(0.2f, 0, 1);
		Play.Frames(2);
		ShakeDevice(2.5f);
		Assert.Equal(eGameState.Fall, Play.State.GetState());
		Play.NoErrors();
	}

	[Fact]
	public void BackKey_QuitsDuringPlayUnlessAScoreScreenIsUp()
	{
		Play.Start();
		// The centre tap takes a photo whose score screen is up two frames later; the first escape
		// only resumes time, and the second quits.
		Play.Tap(0, 0);
		Play.Frames(2);
		Play.Key("escape");
		Assert.False(Engine.hasQuit);
		Assert.Equal(1, Time.timeScale);
		Play.Key("escape");
		Assert.True(Engine.hasQuit);
	}

	[Fact]
	public void MorphAndBlink_BetweenTheTwoLooks()
	{
		Play.Start();
		Blend.SetCharacter(false);
		// Partway through the morph the factor is between 0.2 and 0.8; a second later it is 0 and
		// only the second look's body is shown.
		Play.Seconds(0.8f);
		float morph = Blend.GetMorphFactor();
		Assert.InRange(morph, 0.2f, 0.8f);
		Play.Seconds(1);
		Assert.Equal(0, Blend.GetMorphFactor());
		Assert.False(Blend.GetShowCharacter1());
		Assert.False(Character.Find("Char_Body").gameObject.active);
		Assert.True(Character.Find("Char02_Body").gameObject.active);

		// A blink shows the first body for a moment and hides it again within 0.4 seconds.
		Blend.SetBlink();
		Play.Frames(2);
		Assert.True(Character.Find("Char_Body").gameObject.active);
		Play.Seconds(0.4f);
		Assert.False(Character.Find("Char_Body").gameObject.active);
		Play.NoErrors();
	}

	[Fact]
	public void EditorKeys_StandInForTrackingStatesAndTheAccelerometer()
	{
		Play.Load();
		// Editor mode is set after loading; the start tap then finds tracking with no report from
		// the tracker.
		Application.isEditor = true;
		Play.Seconds(1.1f);
		Play.Tap(0.6f, -0.6f);
		Play.Seconds(1.5f);
		Assert.True(TrackableEventHandler.hasTrackingObject);
		// In the editor, t toggles tracking, y switches to the second look, r moves SitIdle to
		// Hang and then to JumpUp, and z ends the game.
		Play.Key("t");
		Assert.False(TrackableEventHandler.hasTrackingObject);
		Play.Key("t");

		Play.Key("y");
		Play.Seconds(2);
		Assert.False(Blend.GetShowCharacter1());

		Play.SetState(eGameState.SitIdle);
		Play.Key("r");
		Assert.Equal(eGameState.Hang, Play.State.GetState());
		Play.Key("r");
		Assert.Equal(eGameState.JumpUp, Play.State.GetState());

		// A mouse move reads as an unstable device; 1.1 seconds without moving make it stable.
		Input.mousePosition = new Vector3(100, 100, 0);
		Play.Frames(1);
		Assert.True(AnimationDebugOutput.inputIsUnstable);
		Play.Seconds(1.1f);
		Assert.True(AnimationDebugOutput.inputIsStable);

		Play.Key("z");
		Assert.NotNull(Play.Get<FinalScore>(Play.Gui, "finalScore"));
		Play.NoErrors();
	}
}
