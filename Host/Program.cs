using UnityEngine;

/// <summary>
/// Starts the game as the engine would on a 480x320 device: loads the Game level and runs its
/// frames until the game quits.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Screen.SetResolution(480, 320, false);
		GameLevel.Register();
		Engine.LoadLevel("Game");
		while (!Engine.hasQuit) {
			Engine.Step();
		}
	}
}
