using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the Game level as the program does and plays the devices between frames: touch, keys,
/// the accelerometer and the AR tracker's reports.
/// </summary>
public static class Play
{
	public static void Load(bool genuine = true, bool logo = false)
	{
		Engine.Reset();
		PlayerPrefs.DeleteAll();
		UnityEngine.Random.seed = 7;
		SetStatic(typeof(GUIController), "displayLogoScreen", logo);
		TrackableEventHandler.hasTrackingObject = false;
		iPhoneUtils.MarkGenuineForTest(genuine);
		GameLevel.Register();
		Engine.LoadLevel("Game");
	}

	/// <summary>
	/// Loads the level, taps the menu's start button and waits for the menu to close.
	/// </summary>
	public static void Start(bool tracked = true)
	{
		Load();
		Seconds(1.1f);
		Tap(0.6f, -0.6f);
		Seconds(1.5f);
		if (tracked) {
			Track(TrackableBehaviour.Status.TRACKED);
			Seconds(0.5f);
		}
	}

	public static void SetStatic(Type type, string name, object value) =>
		type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

	public static T Get<T>(object target, string name) =>
		(T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

	public static void Frames(int n) => Engine.Step(n);

	public static void Seconds(float s) => Engine.Step((int)Math.Round(s / Engine.frameTime));

	/// <summary>
	/// Screen point of a point given in the local frame of the menu's or final score's Foreground.
	/// </summary>
	public static Vector3 Screen(float x, float y) => new Vector3(240 + 160 * x, 160 + 160 * y, 0);

	public static void Press(Vector3 position)
	{
		Input.mousePosition = position;
		Input.SetMouseButton(true);
		Frames(1);
	}

	public static void Release()
	{
		Input.SetMouseButton(false);
		Frames(1);
	}

	public static void Tap(float x, float y)
	{
		Press(Screen(x, y));
		Release();
	}

	public static void Key(string name)
	{
		Input.SetKey(name, true);
		Frames(1);
		Input.SetKey(name, false);
		Frames(1);
	}

	public static void Track(TrackableBehaviour.Status status) => Find<TrackableBehaviour>().ReportStatus(status);

	public static T Find<T>() where T : Component => (T)UnityEngine.Object.FindObjectsOfType(typeof(T)).FirstOrDefault();

	public static Transform Find(string name) =>
		UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().LastOrDefault(t => t.name == name);

	public static CharacterStateController State => Find<CharacterStateController>();
	public static GUIController Gui => Find<GUIController>();
	public static Game Game => Find<Game>();

	public static void SetState(eGameState state)
	{
		typeof(Game).GetMethod("SetState", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, new object[] { state });
	}

	public static void NoErrors() => Assert.Empty(Engine.exceptions);
}
