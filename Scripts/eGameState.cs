/*
 * Game states with explicit values, from Stand = 0 through Punch = 9.
 */
using UnityEngine;

public enum eGameState : int
{
	Stand = 0, Throw = 1, RunJump = 2, Hang = 3, JumpUp = 4, SitIdle = 5, Hit = 6, Fall = 7, JumpBack = 8, Punch = 9
}
