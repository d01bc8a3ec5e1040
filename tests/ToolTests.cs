/*
 * Unit tests that drive the game's tool and debug components through a simulated engine. Each test
 * calls Engine.Reset, builds GameObjects with components, and advances frames with Engine.Step or
 * the Play helpers. It then asserts on transforms, materials, textures, text or captured console
 * output. Static input, platform and screen values are set directly on Input, Application and
 * Screen before the frames they should affect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The tool and debug components, each on an object of its own, run by the frame loop.
/// </summary>
public class ToolTests
{
	/// <summary>
	/// Returns the new component so a test can keep it or chain field assignments onto it.
	/// </summary>
	static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

	/// <summary>
	/// Builds a renderable object with an empty mesh and a material using the "Textured" shader, so
	/// tests can watch components swap the shader or remove the mesh parts.
	/// </summary>
	static GameObject Quad(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Textured"));
		return go;
	}

	/// <summary>
	/// Swaps Console.Out for a StringWriter while the action runs and returns everything written.
	/// The finally block restores the console even if the action throws, so later output is not
	/// lost.
	/// </summary>
	static string Log(Action action)
	{
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try {
			action();
		} finally {
			Console.SetOut(console);
		}
		return log.ToString();
	}

	/// <summary>
	/// Reads a material property from the material's private "properties" dictionary; the
	/// dictionary indexer throws if the property was never set.
	/// </summary>
	static object Property(Material material, string name) => Play.Get<Dictionary<string, object>>(material, "properties")[name];

	[Fact]
	public void CameraController_MouseInTheEditorAccelerometerOnAndroid()
	{
		Engine.Reset();
		TrackableEventHandler.hasTrackingObject = false;
		Application.isEditor = true;
		CameraController controller = Add<CameraController>(new GameObject("Camera"));
		controller.redDotMaterial = new Material(Shader.Find("Dot")) { color = Color.red };
		Engine.Step();
		// The first step turns the dot material white, replacing the red it was created with.
		Assert.Equal(Color.white, controller.redDotMaterial.color);
		Input.mousePosition = new Vector3(100, 50, 0);
		Engine.Step();
		// The expected values trace the mouse input: position (100, 50) gives a position of (0.1,
		// 0.05, 0), which is pixels divided by 1000, and Euler angles of (5, 10, 0), which is y
		// and x times 0.1.
		Assert.Equal(new Vector3(0.1f, 0.05f, 0), controller.transform.position);
		Assert.Equal(new Vector3(5, 10, 0), controller.transform.localEulerAngles);

		Application.isEditor = false;
		Application.platform = RuntimePlatform.Android;
		Input.acceleration = new Vector3(0, 0, 0.2f);
		// On Android a small positive z acceleration turns the dot black, and full downward
		// gravity turns it white and points the camera straight down.
		Engine.Step();
		Assert.Equal(Color.black, controller.redDotMaterial.color);
		Input.acceleration = new Vector3(0, 0, -1);
		Engine.Step();
		Assert.Equal(Color.white, controller.redDotMaterial.color);
		Assert.True((controller.transform.forward - new Vector3(0, -1, 0)).magnitude < 0.001f);

		TrackableEventHandler.hasTrackingObject = true;
		Input.acceleration = new Vector3(0, -1, 0);
		Engine.Step();
		// With a tracking object present, the new acceleration must leave the orientation
		// unchanged.
		Assert.True((controller.transform.forward - new Vector3(0, -1, 0)).magnitude < 0.001f);

		Play.Start();
		Play.Track(TrackableBehaviour.Status.NOT_FOUND);
		Play.Frames(1);
		Application.platform = RuntimePlatform.Android;
		Input.acceleration = new Vector3(0.1f, 0, 0.2f);
		Play.Frames(1);
		// Within the full game, a lost target plus a tilted device must also blacken the GUI's
		// "recDot".
		Assert.Equal(Color.black, Play.Get<GameObject>(Play.Gui, "recDot").renderer.sharedMaterial.color);
	}

	[Fact]
	public void GUINumber_RightAlignsDigitsIntoAtlasCells()
	{
		Engine.Reset();
		GameObject quad = Quad("Digit");
		Engine.MarkAsset(quad);
		GUINumber number = Add<GUINumber>(new GameObject("Number"));
		number.prefabQuad = quad;
		number.digitNumber = 4;
		Engine.Step();
		Vector2 Cell(int i) => ((Transform)number.transform.Cast<Transform>().ElementAt(i)).GetComponent<Renderer>().sharedMaterial.mainTextureOffset;
		// s is the texture offset step of one atlas cell; a fresh 4-digit number shows the cell at
		// (0, 1 - 4s) in every slot.
		float s = 2f / 9;
		Assert.Equal(new Vector2(0, 1 - 4 * s), Cell(0));
		// "12:5" fills all four slots, so digit 1, digit 2 and digit 5 land in slots 0, 1 and 3.
		number.SetText("12:5");
		Assert.Equal(new Vector2(s, 1 - 2 * s), Cell(0));
		Assert.Equal(new Vector2(2 * s, 1 - 3 * s), Cell(1));
		Assert.Equal(new Vector2(s, 1 - s), Cell(3));
		number.SetText("12345");
		Assert.Equal(new Vector2(2 * s, 1 - s), Cell(3));
		// A five-character string still updates slot 3, and that slot sits at x = -3.
		Assert.Equal(-3, number.transform.Cast<Transform>().ElementAt(3).localPosition.x);
	}

	[Fact]
	public void AnimationDebugOutput_ListsEnabledStatesWithFoldedTimes()
	{
		Engine.Reset();
		GameObject go = new GameObject("Debug");
		Animation animation = Add<Animation>(go);
		// Each clip has length 1, time 1.25 and speed 0, so only the wrap mode decides the shown
		// time.
		WrapMode[] modes = { WrapMode.Once, WrapMode.Loop, WrapMode.PingPong, WrapMode.ClampForever, WrapMode.Default };
		foreach (WrapMode mode in modes) {
			animation.AddClip(new AnimationClip { length = 1, wrapMode = mode }, mode.ToString());
			animation[mode.ToString()].enabled = true;
			animation[mode.ToString()].speed = 0;
			animation[mode.ToString()].time = 1.25f;
		}
		AnimationDebugOutput output = Add<AnimationDebugOutput>(go);
		output.text = Add<GUIText>(go);
		AnimationDebugOutput.rage = 12.5f;
		AnimationDebugOutput.accumulatedRage = 0;
		AnimationDebugOutput.cameraHealth = 1;
		Engine.Step();
		string[] lines = output.text.text.Split('\n');
		Assert.Equal("Rage: 12.50 00.00 Camera: 100", lines[1]);
		Assert.Equal(new[] { "0.00", "0.25", "0.75", "1.00", "0.25" }, lines.Skip(4).Take(5).Select(l => l.Split(' ')[2]));
		Assert.EndsWith(" Once", lines[4]);
		Engine.Step();
		Assert.Matches(@"^1 0\.02", output.text.text);
		// Resets the static rage so other tests do not see this value.
		AnimationDebugOutput.rage = 0;
	}

	[Fact]
	public void FPSOutput_LogsEveryHundredFrames()
	{
		Engine.Reset();
		Add<FPSOutput>(new GameObject("Fps"));
		// Nothing is printed for 99 frames; the 100th prints one FPS line, and each further 100
		// frames prints exactly one more.
		Assert.Equal("", Log(() => Engine.Step(99)));
		Assert.Matches(@"^FPS: \d+ 0\.02\s*$", Log(() => Engine.Step(1)));
		Assert.Single(Log(() => Engine.Step(100)).Split('\n', StringSplitOptions.RemoveEmptyEntries));
	}

	[Fact]
	public void HSVInspector_RendersEveryCameraOnAPlaneWithModesAndShaderSwap()
	{
		Engine.Reset();
		Camera camera = Add<Camera>(new GameObject("Camera"));
		GameObject textured = Quad("Textured");
		Add<HSVInspector>(new GameObject("Inspector"));
		Engine.Step();
		// The inspector renders the camera into a 480-pixel-wide texture, which is shown on an
		// orthographic plane scaled 1.5 by 1.
		Assert.Equal(480, camera.targetTexture.width);
		Transform plane = Play.Find("_ColorPlane");
		Material material = plane.GetComponent<Renderer>().sharedMaterial;
		Assert.Same(camera.targetTexture, material.mainTexture);
		Assert.Equal(new Vector3(1.5f, 1, 1), plane.localScale);
		Camera colorCamera = Play.Find("_ColorCamera").GetComponent<Camera>();
		Assert.True(colorCamera.orthographic);
		Assert.Null(colorCamera.targetTexture);
		// Textured renderers are switched to the "Lightmapped" shader while the inspector is
		// active.
		Assert.Equal("Lightmapped", textured.GetComponent<Renderer>().sharedMaterial.shader.name);

		// Keys h, s, v and n select modes 0 to 3; pressing them in this order makes every press
		// change the mode.
		foreach (string key in new[] { "s", "v", "n", "h" }) {
			Input.SetKey(key, true);
			Engine.Step();
			Input.SetKey(key, false);
			Assert.Equal((float)Array.IndexOf(new[] { "h", "s", "v", "n" }, key), Property(material, "_Mode"));
		}
		// Pressing "l" puts the original "Textured" shader back.
		Play.Key("l");
		Assert.Equal("Textured", textured.GetComponent<Renderer>().sharedMaterial.shader.name);
	}

	[Fact]
	public void TestAR_RandomColourPressRemovesTheTrackerReleaseLoadsALevel()
	{
		Engine.Reset();
		GameObject arCamera = new GameObject("ARCamera") { tag = "MainCamera" };
		Add<Camera>(arCamera);
		Add<TrackerBehaviour>(arCamera);
		GameObject go = Quad("Test");
		Add<TestAR>(go);
		Engine.Step();
		Color color = go.GetComponent<Renderer>().sharedMaterial.color;
		// Every colour channel is either 0 or 1.
		Assert.All(new[] { color.r, color.g, color.b }, c => Assert.True(c == 0 || c == 1));
		Play.Press(Vector3.zero);
		Assert.Null(arCamera.GetComponent<TrackerBehaviour>());
		// Pressing removes the TrackerBehaviour from the main camera, and the release writes a log
		// line containing "TestAR3.2".
		Assert.Contains("TestAR3.2", Log(Play.Release));
	}

	[Fact]
	public void TurnOffBehaviour_RemovesTheMeshRendererAndFilter()
	{
		Engine.Reset();
		GameObject go = Quad("Off");
		Add<TurnOffBehaviour>(go);
		Engine.Step();
		Assert.Null(go.GetComponent<MeshRenderer>());
		Assert.Null(go.GetComponent<MeshFilter>());
		// Only the mesh parts are removed, and the object itself stays.
		Assert.NotNull(go.transform);
	}

	[Fact]
	public void CreateTextures_RegeneratesOnChangeAndSavesFivePngs()
	{
		Engine.Reset();
		CreateTextures create = Add<CreateTextures>(new GameObject("Textures"));
		create.material = new Material(Shader.Find("Reflective"));
		Engine.Step();
		Texture2D texture = (Texture2D)create.material.GetTexture("_Reflection");
		Assert.Equal(256, texture.width);
		Assert.Equal(0.3536f, texture.GetPixel(128, 0).r, 3);
		Assert.Equal(0, texture.GetPixel(0, 0).r, 3);

		// Changing lightType or lightColor regenerates pixels into the same texture object on the
		// next step.
		create.lightType = 7;
		Engine.Step();
		Assert.Equal(0.5f, texture.GetPixel(0, 0).r, 3);
		create.lightType = 3;
		Engine.Step();
		Assert.Equal(new Color(0.6414f, 0.6414f, 0.6414f, 0.5f).r, texture.GetPixel(128, 0).r, 3);
		create.lightType = -1;
		create.lightColor = Color.red;
		Engine.Step();
		Assert.Equal(0.6414f, texture.GetPixel(128, 0).g, 3);

		// Save writes LightTex1.png to LightTex5.png in the folder above the data path.
		create.Save();
		for (int i = 1; i <= 5; i++) {
			Assert.True(File.Exists(Application.dataPath + "/../LightTex" + i + ".png"));
		}
		BigGustave.Png png = BigGustave.Png.Open(File.ReadAllBytes(Application.dataPath + "/../LightTex2.png"));
		Assert.Equal(256, png.Width);
		Assert.Equal(128, png.GetPixel(0, 255).R);
	}

	[Fact]
	public void FontRenderer_LaysOutTheCharactersWrappedToTheScreenAndWritesAPng()
	{
		Engine.Reset();
		Add<Camera>(new GameObject("Camera") { tag = "MainCamera" });
		GameObject go = new GameObject("Font");
		TextMesh text = Add<TextMesh>(go);
		Add<MeshRenderer>(go);
		Add<FontRenderer>(go);
		Engine.Step();
		string[] lines = text.text.Split('\n');
		Assert.True(lines.Length > 3);
		// Every full line is wrapped to between 1.3 and 1.47 world units, taking each character as
		// 0.05 wide.
		Assert.All(lines.Take(lines.Length - 1), line => Assert.InRange(line.TrimEnd().Length * 0.1f / 2, 1.3f, 1.5f * 0.98f));
		// All printable ASCII characters from 33 to 126 appear once, in order.
		Assert.Equal(Enumerable.Range(33, 94).Select(c => (char)c), text.text.Where(c => c > ' '));

		Texture2D texture = new Texture2D(8, 4);
		texture.SetPixel(1, 0, Color.red);
		FontRenderer.WriteTextureToFile(texture, "/font.png");
		BigGustave.Png png = BigGustave.Png.Open(File.ReadAllBytes(Application.dataPath + "/font.png"));
		// Texture row 0 is the bottom row, so in the 4-row PNG it becomes row 3.
		Assert.Equal(255, png.GetPixel(1, 3).R);
	}

	[Fact]
	public void ScreenUtils_ScalesA480x320LayoutToTheScreen()
	{
		Engine.Reset();
		Screen.SetResolution(960, 640, true);
		Rect rect = new Rect(10, 20, 30, 40);
		ScreenUtils.Scale(ref rect);
		// At 960x640 a 480x320 layout doubles: (10, 20, 30, 40) becomes (20, 40, 60, 80).
		Assert.Equal(new Rect(20, 40, 60, 80), rect);
		GameObject go = new GameObject("Gui");
		GUITexture texture = Add<GUITexture>(go);
		texture.pixelInset = new Rect(0, 10, 480, 5);
		Screen.SetResolution(240, 640, true);
		ScreenUtils.ScaleGUITexture(go);
		// Axes scale separately: at 240x640 widths halve and heights double, so (0, 10, 480, 5)
		// becomes (0, 20, 240, 10).
		Assert.Equal(new Rect(0, 20, 240, 10), texture.pixelInset);
	}
}
