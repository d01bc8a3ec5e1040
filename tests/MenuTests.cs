/*
 * Loads the game level fresh in each test and drives its start-up menu with taps and keys placed
 * in Foreground units through Play.Screen. It covers the logo timeout, the licence check, the How,
 * About and Tips pages, the start button and the dragged Tips pictures. The menu's private phase
 * field is read by reflection and compared by its name.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// The GUI's private menu field; null while no menu is open.
	/// </summary>
	static Menu CurrentMenu => Play.Get<Menu>(Play.Gui, "menu");

	[Fact]
	public void StartUp_LogoThenMenuAfterSixSecondsOrATap()
	{
		Play.Load(logo: true);
		// The logo holds for six seconds: still up at 5.9, the menu is open by 6.1.
		Play.Seconds(5.9f);
		Assert.True(Play.Find("LogoScreen").gameObject.active);
		Assert.Null(CurrentMenu);
		Play.Seconds(0.2f);
		Assert.NotNull(CurrentMenu);

		Play.Load(logo: true);
		Play.Seconds(1);
		// A tap a second in brings the menu at once; the logo is gone after the next 1.5 seconds.
		Play.Tap(0, 0);
		Assert.NotNull(CurrentMenu);
		Play.Seconds(1.5f);
		Assert.Null(Play.Find("LogoScreen"));
		Play.NoErrors();
	}

	[Fact]
	public void Licence_NotGenuineQuitsWhenTheMenuOpens()
	{
		Play.Load(genuine: false);
		Play.Frames(1);
		Assert.True(Engine.hasQuit);

		Play.Load(genuine: true);
		Play.Frames(1);
		Assert.False(Engine.hasQuit);
	}

	[Fact]
	public void MenuPages_OpenAndGoBack()
	{
		Play.Load();
		Play.Seconds(1.5f);
		Play.Tap(0, 0.1f);
		Assert.Equal("How", Play.Get<object>(CurrentMenu, "phase").ToString());
		Play.Seconds(1.5f);
		Assert.Equal("Back", Play.Get<Text2D>(CurrentMenu, "textNext").text);
		Play.Tap(0.6f, -0.6f);
		Assert.Equal("None", Play.Get<object>(CurrentMenu, "phase").ToString());

		Play.Seconds(1.5f);
		Play.Tap(0, -0.19f);
		Assert.Equal("About", Play.Get<object>(CurrentMenu, "phase").ToString());
		Play.Seconds(1.5f);
		// Console output is captured to see the OpenURL call the About page makes, and restored
		// before the assertion.
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		Play.Tap(0, 0.85f);
		Console.SetOut(console);
		Assert.Contains("OpenURL http://studio.example", log.ToString());
		Play.Tap(0, 0.25f);
		Assert.Equal("None", Play.Get<object>(CurrentMenu, "phase").ToString());

		Play.Seconds(1.5f);
		Play.Tap(0, -0.04f);
		Assert.Equal("Tips", Play.Get<object>(CurrentMenu, "phase").ToString());
		Play.Seconds(1.5f);
		// Escape closes an open page; only escape on the bare menu quits.
		Play.Key("escape");
		Assert.Equal("None", Play.Get<object>(CurrentMenu, "phase").ToString());
		Assert.False(Engine.hasQuit);
		Play.Seconds(1.5f);
		Play.Key("escape");
		Assert.True(Engine.hasQuit);
		Play.NoErrors();
	}

	[Fact]
	public void StartButton_PlaysFinishTurnsTheArCameraOnAndLetsTimeRun()
	{
		Play.Load();
		Play.Seconds(1.1f);
		GameObject arCamera = Play.Game.mainCamera.gameObject;
		Assert.False(arCamera.active);
		Assert.Equal(0, Time.timeScale);
		Play.Tap(0.6f, -0.6f);
		Assert.True(arCamera.active);
		Play.Seconds(1.5f);
		Assert.Null(CurrentMenu);
		Assert.Equal(1, Time.timeScale);
		Assert.Null(Play.Find("Menu(Clone)"));
		Play.NoErrors();
	}

	/// <summary>
	/// Distance moved in whole pictures: a shift of one picture spacing to the left gives -1.
	/// </summary>
	static float PictureOffset(Transform picture, Vector3 start) => (picture.localPosition.x - start.x) / Play.Get<float>(CurrentMenu, "scrollablesDistance");

	/// <summary>
	/// Presses at (0, -0.3), moves pictures times 160 pixels, one Foreground unit, in one frame,
	/// releases and allows three seconds to settle; Drag(-0.6) moves 96 pixels left.
	/// </summary>
	static void Drag(float pictures)
	{
		Play.Press(Play.Screen(0, -0.3f));
		Input.mousePosition = Play.Screen(0, -0.3f) + new Vector3(pictures * 160, 0, 0);
		Play.Frames(1);
		Play.Release();
		Play.Seconds(3);
	}

	[Fact]
	public void TipsPictures_ScrollWithADragAndSnapToWholePicturesWithinTheEnds()
	{
		Play.Load();
		Play.Seconds(1.1f);
		Play.Tap(0, -0.04f);
		Play.Seconds(1.1f);
		Transform picture = Play.Find("Picture03");
		Vector3 start = picture.localPosition;
		Drag(-0.6f);
		// -0.6 snaps on to the next picture and -0.3 from there snaps back to it; 0.5 returns to
		// the first, 3 stops at the first, and -20 stops at an offset of -9.
		Assert.Equal(-1, PictureOffset(picture, start), 2);
		Drag(-0.3f);
		Assert.Equal(-1, PictureOffset(picture, start), 2);
		Drag(0.5f);
		Assert.Equal(0, PictureOffset(picture, start), 2);
		Drag(3);
		Assert.Equal(0, PictureOffset(picture, start), 2);
		Drag(-20);
		Assert.Equal(-9, PictureOffset(picture, start), 2);
		Play.NoErrors();
	}
}
