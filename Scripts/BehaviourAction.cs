/*
 * Describes one scheduled action; both parameterised constructors store Time.time plus the given
 * delay as the absolute moment it becomes due.
 */
using UnityEngine;

public class BehaviourAction
{
	public enum eType
	{
		Blink,
		LookAtCamera,
		LookBack,
		SetState,
		Play_CutThroat,
		ChangeCharacter,
	}

	public eType type;

	public int lookIndex;
	public eGameState state;
	
	public bool showCharacter1;

	public float time;

	public BehaviourAction()
	{}

	public BehaviourAction(float deltaTime, eGameState gameState)
	{
		type = eType.SetState;
		state = gameState;
		time = Time.time + deltaTime;
	}

	public BehaviourAction(float deltaTime, eType type_)
	{
		type = type_;
		time = Time.time + deltaTime;
	}
}
