// Plain stand-in for the engine (UnityEngine): the level, the frame loop on a simulated clock, and
// the script lifecycle (Awake, Start, FixedUpdate, Update, LateUpdate). Engine is the host's side:
// it registers and loads levels, marks prefabs as assets and steps frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float frameTime = 0.02f;
		const float fixedTime = 0.02f;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static string pendingLevel;
		static bool quitRequested;
		static int loading;
		static double fixedAccumulator;

		public static bool hasQuit { get; private set; }
		public static readonly List<Exception> exceptions = new List<Exception>();

		public static void RegisterLevel(string name, Action build) { levels[name] = build; }

		public static void Reset()
		{
			foreach (GameObject go in objects.ToList()) {
				DestroyNow(go);
			}
			objects.Clear();
			pendingDestroy.Clear();
			exceptions.Clear();
			pendingLevel = null;
			quitRequested = hasQuit = false;
			fixedAccumulator = 0;
			Time.Reset();
			Input.Reset();
			Screen.SetResolution(480, 320, false);
			Application.isEditor = false;
			Application.platform = RuntimePlatform.IPhonePlayer;
		}

		public static void LoadLevel(string name)
		{
			if (!levels.TryGetValue(name, out Action build)) {
				Debug.LogError("Level '" + name + "' couldn't be loaded because it is not in the build");
				return;
			}
			foreach (GameObject go in objects.ToList()) {
				DestroyNow(go);
			}
			loading++;
			build();
			loading--;
			foreach (GameObject go in LevelObjects().ToList()) {
				Awaken(go);
			}
		}

		public static void MarkAsset(GameObject prefab)
		{
			prefab.isAsset = true;
			foreach (Transform child in prefab.transform) {
				MarkAsset(child.gameObject);
			}
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static IEnumerable<GameObject> LevelObjects() => objects.Where(go => !go.isAsset && !go.destroyed);

		internal static void Awaken(GameObject go)
		{
			if (loading > 0 || go.isAsset || !go.activeSelf) {
				return;
			}
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) {
				if (!b.awoken) {
					b.awoken = true;
					Send(b, "Awake");
				}
			}
			foreach (Animation a in go.components.OfType<Animation>()) {
				a.Awake();
			}
		}

		static void Send(MonoBehaviour b, string message)
		{
			if (!messages.TryGetValue((b.GetType(), message), out MethodInfo method)) {
				for (Type t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType) {
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				messages[(b.GetType(), message)] = method;
			}
			if (method == null) {
				return;
			}
			try {
				method.Invoke(b, null);
			} catch (TargetInvocationException e) {
				exceptions.Add(e.InnerException);
				Console.WriteLine("Exception in " + b.GetType().Name + "." + message + ": " + e.InnerException);
			}
		}

		static bool Alive(MonoBehaviour b) => !b.destroyed && !b.owner.destroyed && b.owner.activeSelf && b.enabled;

		public static void Step()
		{
			if (hasQuit) {
				return;
			}
			Time.Advance(frameTime);
			Input.NextFrame();
			List<MonoBehaviour> behaviours = LevelObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour b in behaviours) {
				if (!b.started && Alive(b)) {
					b.started = true;
					Send(b, "Start");
				}
			}
			for (fixedAccumulator += Time.deltaTime; fixedAccumulator >= fixedTime - 1e-6; fixedAccumulator -= fixedTime) {
				Each(behaviours, "FixedUpdate");
			}
			Each(behaviours, "Update");
			foreach (Animation a in LevelObjects().Where(go => go.activeSelf).SelectMany(go => go.components.OfType<Animation>()).ToList()) {
				a.Advance(Time.deltaTime);
			}
			Each(behaviours, "LateUpdate");
			EndFrame();
		}

		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) {
				Step();
			}
		}

		static void Each(List<MonoBehaviour> behaviours, string message)
		{
			foreach (MonoBehaviour b in behaviours) {
				if (b.started && Alive(b)) {
					Send(b, message);
				}
			}
		}

		static void EndFrame()
		{
			while (pendingDestroy.Count > 0) {
				Object o = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				DestroyNow(o);
			}
			if (quitRequested) {
				hasQuit = true;
			}
			if (pendingLevel != null) {
				string name = pendingLevel;
				pendingLevel = null;
				LoadLevel(name);
			}
		}

		internal static void RequestQuit() { quitRequested = true; }
		internal static void RequestLevel(string name) { pendingLevel = name; }

		internal static void Destroy(Object o)
		{
			if ((object)o != null && !pendingDestroy.Contains(o)) {
				pendingDestroy.Add(o);
			}
		}

		static void DestroyNow(Object o)
		{
			if (o is GameObject go) {
				foreach (Transform child in go.transform) {
					DestroyNow(child.gameObject);
				}
				go.transform.SetParentKeepingLocal(null);
				foreach (Component c in go.components) {
					c.destroyed = true;
				}
				objects.Remove(go);
			} else if (o is Component c && !(o is Transform)) {
				c.owner.components.Remove(c);
			}
			o.destroyed = true;
		}

		internal static Object Instantiate(Object original, Vector3? position, Quaternion rotation)
		{
			if (original is Material m) {
				return new Material(m);
			}
			GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			loading++;
			GameObject root = CloneHierarchy(source, map);
			foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform))) {
				RemapFields(c, c.GetType(), map);
				c.OnCloned();
			}
			loading--;
			root.name = source.name + "(Clone)";
			root.transform.localPosition = position ?? source.transform.position;
			root.transform.localRotation = position.HasValue ? rotation : source.transform.rotation;
			foreach (object clone in map.Values) {
				if (clone is GameObject go) {
					Awaken(go);
				}
			}
			return (Object)map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components.Skip(1)) {
				Component clone = (Component)c.ShallowCopy();
				clone.owner = go;
				go.components.Add(clone);
				map[c] = clone;
			}
			foreach (Transform child in source.transform) {
				CloneHierarchy(child.gameObject, map).transform.SetParentKeepingLocal(go.transform);
			}
			return go;
		}

		static void RemapFields(object target, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!f.FieldType.IsValueType && f.FieldType != typeof(string)) {
						f.SetValue(target, Remap(f.GetValue(target), map));
					}
				}
			}
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value == null) {
				return null;
			}
			if (value is Object) {
				return map.TryGetValue(value, out object clone) ? clone : value;
			}
			if (value is Array array && !array.GetType().GetElementType().IsValueType) {
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++) {
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			Type type = value.GetType();
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.IsClass && type.Namespace == null && !(value is Delegate)) {
				object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
				RemapFields(copy, copy.GetType(), map);
				return copy;
			}
			return value;
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1;

		internal static void Advance(float step)
		{
			frameCount++;
			// Advances by the simulated step, unlike Unity, where realtimeSinceStartup follows the
			// wall clock.
			realtimeSinceStartup += step;
			// Every frame lasts exactly frameTime (0.02 s) here, scaled by timeScale; in Unity
			// deltaTime is the measured length of the last frame.
			deltaTime = step * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = deltaTime = realtimeSinceStartup = 0;
			frameCount = 0;
			timeScale = 1;
		}
	}

	public static class Input
	{
		static bool button, lastButton;
		static readonly HashSet<string> keys = new HashSet<string>();
		static readonly HashSet<string> lastKeys = new HashSet<string>();
		static readonly HashSet<string> keysDown = new HashSet<string>();

		public static Vector3 mousePosition { get; set; }
		public static Vector3 acceleration { get; set; }
		static bool buttonDown, buttonUp;

		public static void SetMouseButton(bool held) { button = held; }

		public static void SetKey(string name, bool held)
		{
			if (held) {
				keys.Add(name);
			} else {
				keys.Remove(name);
			}
		}

		internal static void NextFrame()
		{
			buttonDown = button && !lastButton;
			buttonUp = !button && lastButton;
			lastButton = button;
			keysDown.Clear();
			keysDown.UnionWith(keys.Except(lastKeys));
			lastKeys.Clear();
			lastKeys.UnionWith(keys);
		}

		internal static void Reset()
		{
			button = lastButton = buttonDown = buttonUp = false;
			keys.Clear();
			lastKeys.Clear();
			keysDown.Clear();
			mousePosition = acceleration = Vector3.zero;
		}

		/// <summary>
		/// Only button 0 is simulated and any other index gives false, while Unity also reports the
		/// other mouse buttons.
		/// </summary>
		public static bool GetMouseButton(int index) => index == 0 && lastButton;
		public static bool GetMouseButtonDown(int index) => index == 0 && buttonDown;
		public static bool GetMouseButtonUp(int index) => index == 0 && buttonUp;
		public static bool GetKey(string name) => lastKeys.Contains(name);
		public static bool GetKeyDown(string name) => keysDown.Contains(name);
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key.ToString().ToLowerInvariant());
	}

	public enum KeyCode { Escape, Home }

	public static class Screen
	{
		public static int width { get; private set; } = 480;
		public static int height { get; private set; } = 320;

		/// <summary>
		/// The fullscreen argument is ignored here; in Unity it also switches fullscreen mode.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public enum RuntimePlatform { IPhonePlayer, Android }

	public static class Application
	{
		public static bool isEditor { get; set; }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.IPhonePlayer;

		/// <summary>
		/// Here a Data folder under the application's base directory, created on first read;
		/// Unity's dataPath only reports the game's data folder and creates nothing.
		/// </summary>
		public static string dataPath {
			get {
				string path = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
				System.IO.Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void Quit() => Engine.RequestQuit();
		public static void LoadLevel(string name) => Engine.RequestLevel(name);
		/// <summary>
		/// Only logs the address; Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live in memory for this run only and only ints are kept; Unity's PlayerPrefs are
		/// stored on disk and also hold floats and strings.
		/// </summary>
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key, int defaultValue) => ints.TryGetValue(key, out int v) ? v : defaultValue;
		public static void SetInt(string key, int value) { ints[key] = value; }
		public static void DeleteAll() { ints.Clear(); }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute {}
}
