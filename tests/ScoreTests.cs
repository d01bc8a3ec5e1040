/*
 * Tests photos and scoring: a press and release takes a picture and shows its score screen, and
 * the screenshot store keeps the best three. The Score entries depend on visibility, framing, the
 * character's state and the camera's health. Shot scores the current view through Score.TakeShot
 * alone, without a score screen, so several views can be compared in one test. The later tests
 * cover cracked glass, noise bursts, the bad score popup and the final score screen. Private
 * fields are set through reflection to force scores and health.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScoreTests
{
	static Transform ArCamera => Play.Game.mainCamera.transform;

	/// <summary>
	/// Scores the current view without the screenshot or score screen and returns the entries'
	/// names in order.
	/// </summary>
	static string[] Shot()
	{
		Play.Gui.score.TakeShot();
		return Play.Gui.score.GetLastShotInfo().values.Cast<Score.ScoreInfo>().Select(i => i.info).ToArray();
	}

	static void Look(Vector3 from, Vector3 at)
	{
		ArCamera.position = from;
		ArCamera.rotation = Quaternion.LookRotation(at - from);
	}

	/// <summary>
	/// Writes the GUI's private cameraHealth.
	/// </summary>
	static void SetHealth(float health) =>
		typeof(GUIController).GetField("cameraHealth", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(Play.Gui, health);

	[Fact]
	public void Photo_PressShowsCornersReleaseScoresAndShowsTheScoreScreen()
	{
		Play.Start();
		// While pressed, corner marks frame the picture near the left and right edges of the GUI
		// viewport.
		Play.Press(Play.Screen(0, 0));
		Assert.True(Play.Find("Corner0").gameObject.active);
		Assert.InRange(Play.Gui.camera.WorldToViewportPoint(Play.Find("Corner0").position).x, 0, 0.15f);
		Assert.InRange(Play.Gui.camera.WorldToViewportPoint(Play.Find("Corner3").position).x, 0.85f, 1);
		// Release removes the corners and the Rec sign and pauses time; Rec is back two frames
		// later, with the score screen.
		Play.Release();
		Assert.Null(Play.Find("Corner0"));
		Assert.Null(Play.Find("Rec"));
		Assert.Equal(0, Time.timeScale);
		Play.Frames(2);
		Assert.NotNull(Play.Find("Rec"));
		Transform screen = Play.Find("ScoreScreen(Clone)");
		// $15 in all, Mid-shot first, the third entry marked new and no fourth; two stars and not
		// three, so GetStars holds 2.
		Assert.Equal("$15", screen.Find("Foreground/ScoreText").GetComponentsInChildren<Text2D>()[0].text);
		Assert.Equal("Mid-shot", screen.Find("Foreground/ScoreInfoText00").GetComponentsInChildren<Text2D>()[0].text);
		Assert.NotNull(screen.Find("Foreground/ScoreInfoText02/New02"));
		Play.Frames(1);
		Assert.Null(screen.Find("Foreground/ScoreInfoText03"));
		Assert.NotNull(screen.Find("Foreground/Star02"));
		Assert.Null(screen.Find("Foreground/Star03"));
		Assert.Equal(new ArrayList { 2 }, Play.Gui.screenshot.GetStars());
		// Three seconds later the screen is gone, time runs again and only the first picture slot
		// is filled.
		Play.Seconds(3);
		Assert.Null(Play.Find("ScoreScreen(Clone)"));
		Assert.Equal(1, Time.timeScale);
		Assert.NotNull(Play.Gui.screenshot.GetTextures()[0]);
		Assert.Null(Play.Gui.screenshot.GetTextures()[1]);
		Play.NoErrors();
	}

	[Fact]
	public void Photo_TheThreeBestPicturesAreKeptInOrder()
	{
		Play.Start();
		// Each round forces the last shot to a single entry of the given value, takes the
		// screenshot and waits out its score screen.
		foreach (int value in new[] { 10, 50, 20, 30 }) {
			typeof(Score).GetField("lastShotInfo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.SetValue(Play.Gui.score, new Score.ShotInfo(new ArrayList { new Score.ScoreInfo("Shot", (float)value) }));
			Play.Gui.screenshot.TakeShot();
			Play.Frames(2);
			Play.Seconds(3.1f);
		}
		// Only the best three remain, highest first: 10; 50, 10; 50, 20, 10; 50, 30, 20. GetStars
		// lists one count per shot, including the dropped one.
		Assert.Equal(new[] { 50, 30, 20 }, Play.Get<int[]>(Play.Gui.screenshot, "textureScores"));
		Assert.Equal(new ArrayList { 1, 2, 1, 2 }, Play.Gui.screenshot.GetStars());
		Play.NoErrors();
	}

	[Fact]
	public void Photo_AShotWithFourNewEntriesShowsItsScoreScreen()
	{
		// Tracking reported after the start, so the shot five frames later has four entries.
		Play.Start(tracked: false);
		Play.Track(TrackableBehaviour.Status.TRACKED);
		Play.Frames(5);
		Play.Tap(0, 0);
		Play.Frames(2);
		Assert.Equal(4, Play.Gui.score.GetLastShotInfo().values.Count);
		Assert.NotNull(Play.Find("ScoreScreen(Clone)"));
		Assert.Single(Play.Gui.screenshot.GetStars());
		Play.NoErrors();
	}

	[Fact]
	public void Shot_VisibilityEntries_MarkerOffOffScreenAndFading()
	{
		Play.Start(tracked: false);
		// An untracked shot has only the marker-off entry, worth -10.
		Assert.Equal(new[] { Achievements.kMarkerOff }, Shot());
		Assert.Equal(-10, Play.Gui.score.GetLastShotInfo().totalValue);

		Play.Track(TrackableBehaviour.Status.TRACKED);
		Play.Frames(5);
		// Five frames after tracking, the character is still fading in.
		Assert.Contains(Achievements.kFading, Shot());

		Play.Seconds(0.5f);
		// First aimed far to the side, then from in front of the character looking away from it;
		// both leave it off screen.
		Look(new Vector3(0, 3, -8.5f), new Vector3(20, 3, -5));
		Assert.Equal(new[] { Achievements.kCharacterOffScreen }, Shot());
		Look(new Vector3(0, 1, -8), new Vector3(0, 1, -16));
		Assert.Equal(new[] { Achievements.kCharacterOffScreen }, Shot());
		Play.NoErrors();
	}

	[Fact]
	public void Shot_Framing_LongCloseUpMidCenteredAndFrameFit()
	{
		Play.Start();
		// From 16 back: a long shot with the full body, centred.
		Look(new Vector3(0, 1, -16), new Vector3(0, 1, 0));
		string[] entries = Shot();
		Assert.Contains(Achievements.kLongShot, entries);
		Assert.Contains(Achievements.kBodyPartFullBody, entries);
		Assert.Contains(Achievements.kCentered, entries);

		// From 1.95 back at 0.95 high: a close-up that fits the frame.
		Look(new Vector3(0, 0.95f, -1.95f), new Vector3(0, 0.95f, 0));
		entries = Shot();
		Assert.Contains(Achievements.kCloseUp, entries);
		Assert.Contains(Achievements.kFramefit, entries);

		// From 1 back at 2.2 high: the face and not the full body.
		Look(new Vector3(0, 2.2f, -1f), new Vector3(0, 2.2f, 0));
		entries = Shot();
		Assert.Contains(Achievements.kBodyPartFace, entries);
		Assert.DoesNotContain(Achievements.kBodyPartFullBody, entries);

		// From 8 back aimed 2 to the right: a mid-shot, not centred.
		Look(new Vector3(0, 1, -8), new Vector3(2, 1, 0));
		entries = Shot();
		Assert.Contains(Achievements.kMidShot, entries);
		Assert.DoesNotContain(Achievements.kCentered, entries);
		Play.NoErrors();
	}

	[Fact]
	public void Shot_StateAndViewEntries()
	{
		Play.Start();
		// With the HandsIK target at (1, 1, 1) the shot has eye contact; it is then set to (1, 0,
		// 1).
		Play.Find("HandsIK").localPosition = new Vector3(1, 1, 1);
		Assert.Contains(Achievements.kEyeContact, Shot());
		Play.Find("HandsIK").localPosition = new Vector3(1, 0, 1);

		// From the +z side, behind the character.
		Look(new Vector3(0, 2, 8), new Vector3(0, 1, 0));
		Assert.Contains(Achievements.kFromBack, Shot());

		Look(new Vector3(0, 3, -8.5f), new Vector3(0, 1, 0));
		// At half health the photo entry for broken lenses carries factor 0.075.
		SetHealth(0.5f);
		Shot();
		Score.ShotInfo info = Play.Gui.score.GetLastShotInfo();
		Assert.Contains(info.values.Cast<Score.ScoreInfo>(), i => i.info == Achievements.kBrokenLensesPhoto && i.factor == 0.075f);

		Input.acceleration = new Vector3(0, 0, -1);
		Play.SetState(eGameState.RunJump);
		// Up to 200 frames for RunJump to reach Hang.
		for (int i = 0; i < 200 && Play.State.GetState() != eGameState.Hang; i++) {
			Play.Frames(1);
		}
		Assert.Contains(Achievements.kHang, Shot());
		Play.SetState(eGameState.Fall);
		Assert.Contains(Achievements.kFall, Shot());
		Play.NoErrors();
	}

	[Fact]
	public void ShotInfo_OnlyPositiveEntriesAreScaledByAllFactors()
	{
		ArrayList values = new ArrayList {
			new Score.ScoreInfo("a", 20f), new Score.ScoreInfo("b", -10f),
			new Score.ScoreInfo("c", 0, 1.5f), new Score.ScoreInfo("d", 0, 2f)
		};
		// Positive entries are 20 scaled by both factors, 20 × 1.5 × 2 = 60; the -10 is added
		// unscaled, giving 50.
		Assert.Equal(50, new Score.ShotInfo(values).totalValue);
		// A zero-value entry counts as positive with factor 2 but not with factor 1.
		Assert.True(((Score.ScoreInfo)values[3]).IsPositive());
		Assert.False(new Score.ScoreInfo("e", 0, 1f).IsPositive());
	}

	[Fact]
	public void FlyingCup_CracksTheGlassAndAtZeroHealthBreaksTheCamera()
	{
		Play.Start();
		// In the second look the thrown cup is Cup02. It is in flight 2.5 seconds after the throw,
		// and 0.4 seconds later a shot catches it. By 1.1 seconds more it has cracked the lens,
		// shown the decal and the bad score popup, and scored broken lenses below -200.
		Play.Find<MaterialBlendController>().SetCharacter(false);
		Play.Seconds(2);
		Play.SetState(eGameState.Throw);
		Play.Seconds(2.5f);
		Assert.True(GameObject.FindGameObjectsWithTag("FlyingCup").Single().transform.Find("Cup02").gameObject.active);
		Play.Seconds(0.4f);
		Assert.Contains(Achievements.kFlyingCup, Shot());
		Play.Seconds(1.1f);
		Assert.InRange(Play.Gui.GetCameraHealth(), 0.3f, 0.75f);
		Assert.True(Play.Get<GameObject>(Play.Gui, "brokenGlassDecal").active);
		Assert.NotNull(Play.Find("BadScore(Clone)"));
		Assert.Contains(Play.Gui.score.GetAchievements().Cast<Score.ScoreInfo>(), i => i.info == Achievements.kBrokenLenses && i.value < -200);

		Play.Seconds(3);
		// At 0.2 health one more cup breaks the camera and starts the final noise.
		SetHealth(0.2f);
		Play.SetState(eGameState.Throw);
		Play.Seconds(4);
		Assert.True(Play.Gui.IsBrokenCamera());
		Assert.True(Play.Get<Noise>(Play.Gui, "noise").IsFinalNoiseActive());
		Play.NoErrors();
	}

	[Fact]
	public void CameraHealth_ACrackCostsMoreNearTheCentre()
	{
		Play.Start();
		// A centre crack of size 1.5 takes health to 0.4 and scores -320. One to the right, at x
		// 1.25, takes it to 0.14, a 0.26 loss, and scores -55. A third centre crack ends the game.
		Play.Gui.SpawnBrokenGlass(new Vector3(0.5f, 0.5f, 0.5f), 1.5f);
		Assert.Equal(0.4f, Play.Gui.GetCameraHealth(), 4);
		Assert.Equal(-320, Play.Gui.score.GetLastShotInfo().totalValue);
		Play.Gui.SpawnBrokenGlass(new Vector3(1.25f, 0.5f, 0.5f), 1.5f);
		Assert.Equal(0.14f, Play.Gui.GetCameraHealth(), 4);
		Assert.Equal(-55, Play.Gui.score.GetLastShotInfo().totalValue);
		Assert.False(Play.Gui.IsGameDone());
		Play.Gui.SpawnBrokenGlass(new Vector3(0.5f, 0.5f, 0.5f), 1.5f);
		Assert.True(Play.Gui.IsGameDone());
	}

	[Fact]
	public void Noise_BurstsComeOftenerAsHealthFallsAndTheFinalNoiseEndsTheGame()
	{
		Play.Start();
		Noise noise = Play.Get<Noise>(Play.Gui, "noise");
		Play.Seconds(1);
		// With no damage no burst is scheduled (-1); at half health the next comes 11.5 to 20
		// seconds on.
		Assert.Equal(-1, Play.Get<float>(noise, "nextNoiseTime"));
		SetHealth(0.5f);
		Play.Frames(1);
		Assert.InRange(Play.Get<float>(noise, "nextNoiseTime") - Time.time, 11.5f, 20);

		Play.Start();
		noise = Play.Get<Noise>(Play.Gui, "noise");
		// At zero health the next burst comes 3 to 10 seconds on; it is active 0.1 seconds into
		// it, is not the final noise and is over 0.6 seconds later.
		SetHealth(0);
		Play.Frames(1);
		float next = Play.Get<float>(noise, "nextNoiseTime");
		Assert.InRange(next - Time.time, 3, 10);
		Play.Seconds(next - Time.time + 0.1f);
		Assert.True(noise.IsActive());
		Assert.False(noise.IsFinalNoiseActive());
		Play.Seconds(0.6f);
		Assert.False(noise.IsActive());

		// The final noise ends the game at once; the final score appears between 3 and 3.5 seconds
		// later.
		Play.Gui.ActivateNoise();
		Assert.True(Play.Gui.IsGameDone());
		Play.Seconds(3);
		Assert.Null(Play.Get<FinalScore>(Play.Gui, "finalScore"));
		Play.Seconds(0.5f);
		Assert.NotNull(Play.Get<FinalScore>(Play.Gui, "finalScore"));
		Play.NoErrors();
	}

	[Fact]
	public void BadScorePopupAndShakeHint_ShowThenGo()
	{
		Play.Start();
		// Body scratches bring the bad score popup and a shot of at most zero stars.
		Play.Gui.ScoreCameraBodyScratches();
		Play.Frames(1);
		Assert.NotNull(Play.Find("BadScore(Clone)"));
		Assert.True(Play.Gui.screenshot.GetStars().Cast<int>().Single() <= 0);
		// The popup stays 1.4 seconds, is playing backward at 1.8 and is gone by 2.3.
		Play.Seconds(1.4f);
		Assert.NotNull(Play.Find("BadScore(Clone)"));
		Play.Seconds(0.4f);
		AnimationState back = Play.Find("BadScore(Clone)").animation["BadScore"];
		Assert.True(back.speed < 0 && back.time > 0 && back.time < 1);
		Play.Seconds(0.5f);
		Assert.Null(Play.Find("BadScore(Clone)"));

		// The shake hint shows at 0.5 to 0.7 alpha after a second and is hidden 1.6 seconds later.
		Play.Gui.SetShakeActive(true, false);
		Play.Seconds(1);
		GameObject shake = Play.Gui.shake.shakeGO;
		Assert.True(shake.active);
		Assert.InRange(shake.GetComponentsInChildren<Renderer>()[0].sharedMaterial.color.a, 0.5f, 0.7f);
		Play.Seconds(1.6f);
		Assert.False(shake.active);
		Play.NoErrors();
	}

	[Fact]
	public void FinalScore_PicturesAchievementsScrollAndBackToTheMenu()
	{
		Play.Start();
		// Two photos, each given 3.2 seconds for its score screen to close.
		for (int i = 0; i < 2; i++) {
			Play.Tap(0, 0);
			Play.Seconds(3.2f);
		}
		Play.Gui.ActivateGameDone();
		FinalScore finalScore = Play.Get<FinalScore>(Play.Gui, "finalScore");
		Play.Seconds(0.2f);
		// A tap on the first picture 0.2 seconds in opens nothing; after a second a tap opens
		// Picture00 and a centre tap closes it.
		Play.Tap(-0.6f, 0.6f);
		Assert.Null(Play.Get<AnimationState>(finalScore, "pictureAnimation"));
		Play.Seconds(1);
		Transform final = Play.Find("FinalScore(Clone)");
		Assert.Equal("$" + Play.Gui.score.GetTotalScore(), final.Find("Foreground/ScoreText").GetComponentsInChildren<Text2D>()[0].text);
		Assert.Null(final.Find("Picture01"));

		Play.Tap(-0.6f, 0.6f);
		Assert.Equal("Picture00", Play.Get<AnimationState>(finalScore, "pictureAnimation").name);
		Play.Seconds(1);
		Play.Tap(0, 0);
		Play.Seconds(0.5f);
		Assert.Null(Play.Get<AnimationState>(finalScore, "pictureAnimation"));

		// Ten achievement rows: the first three are filled, the fourth is blank and the last reads
		// "...and more...", with three stars shown.
		Text2D[] rows = Enumerable.Range(0, 10).Select(i => final.Find("Foreground/ScoreInfoText0" + i).GetComponentsInChildren<Text2D>()[0]).ToArray();
		Assert.Equal(new[] { "Mid-shot", "Full body", "Centered", "" }, rows.Take(4).Select(t => t.text));
		Assert.Equal("...and more...", rows[9].text);
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name == "Star(Clone)"));

		// Dragging two Foreground units up pushes the list to its limit, so the rows' parent rests
		// at maxAchievementsOffset above 0.2.
		Play.Press(Play.Screen(0, -0.2f));
		Input.mousePosition = Play.Screen(0, 1.8f);
		Play.Frames(1);
		Play.Release();
		Play.Seconds(3);
		float offset = rows[0].transform.parent.localPosition.y - 0.2f;
		Assert.Equal(Play.Get<float>(finalScore, "maxAchievementsOffset"), offset, 2);

		// The bottom-right button returns to the menu without the logo.
		Play.Tap(0.6f, -0.6f);
		Play.Seconds(1.2f);
		Assert.Null(Play.Find("FinalScore(Clone)"));
		Assert.NotNull(Play.Get<Menu>(Play.Gui, "menu"));
		Assert.Null(Play.Find("LogoScreen"));
		Play.NoErrors();
	}
}
