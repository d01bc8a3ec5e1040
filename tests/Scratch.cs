using System;
using UnityEngine;
using Xunit;

public class Scratch
{
	[Fact]
	public void Explore()
	{
		Play.Start();
		Input.acceleration = new Vector3(0, 0, -1);
		foreach (eGameState s in new[] { eGameState.RunJump }) {
			Play.SetState(s);
			for (int k = 0; k < 20; k++) { Play.Seconds(0.5f); Console.WriteLine(k + " " + Play.State.GetState() + " health " + Play.Gui.GetCameraHealth() + " pos " + Play.Find("Character").position + " stable " + AnimationDebugOutput.inputIsStable); }
		}
		Input.acceleration = new Vector3(0, 0, 1);
		for (int k = 0; k < 4; k++) { Play.Seconds(0.5f); Console.WriteLine(k + " " + Play.State.GetState()); }
		Play.SetState(eGameState.Hit);
		for (int k = 0; k < 6; k++) { Play.Seconds(0.5f); Console.WriteLine(k + " " + Play.State.GetState() + " health " + Play.Gui.GetCameraHealth()); }
		Play.SetState(eGameState.JumpBack);
		for (int k = 0; k < 12; k++) { Play.Seconds(0.5f); Console.WriteLine(k + " " + Play.State.GetState() + " health " + Play.Gui.GetCameraHealth()+ " pos " + Play.Find("Character").position); }
		Play.SetState(eGameState.Fall);
		for (int k = 0; k < 6; k++) { Play.Seconds(0.5f); Console.WriteLine(k + " " + Play.State.GetState() + " done " + Play.Gui.IsGameDone()); }
		foreach (var e in Engine.exceptions) Console.WriteLine(e);
	}
}
