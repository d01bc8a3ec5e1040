/*
 * Drives the character's animation state machine and blends it with a physics ragdoll.
 * SetGameState cross-fades a clip for each eGameState and stores the new state last. Update
 * advances the ragdoll blend, plays idle variants and moves to the next state once a clip passes a
 * normalized-time threshold. Awake must run first, since it fetches the AnimationStates and pairs
 * animated bones with ragdoll bones in bones. ExternalLateUpdate pulls the animated bones toward
 * the ragdoll pose, ApplyIk feeds IK helper offsets to the limbs, and the Get/Is methods expose
 * clip timings.
 */
using UnityEngine;
using System.Collections;

public class AnimationController : MonoBehaviour
{
	public GameObject ragdoll;
	public Transform cameraSpaceRoot;
	public Limb[] limbs;
	/// <summary>
	/// Scales the HandsIK offsets that ApplyIk passes to the limbs; it is set to 0 in Stand and
	/// RunJump and to 1 in Hang, and other states leave it unchanged.
	/// </summary>
	float limbsIkFactor = 0;
	
	public RagdollController ragdollController;

	Transform handsIkTransform;
	Transform legsIkTransform;


	AnimationState asStandIdle;
	AnimationState asStandIdle2;
	AnimationState asStandIdle3;
	/// <summary>
	/// Time.time after which an idle variant may start; RecalculateNextIdle2Time sets it to now
	/// plus Rand.RandFloat(5, 10).
	/// </summary>
	float nextIdle2Time;
	void RecalculateNextIdle2Time()
	{
		nextIdle2Time = Time.time + Rand.RandFloat(5, 10);
	}

	AnimationState asThrow;

	AnimationState asSitIdle;
	AnimationState asSitIdle2;
	AnimationState asSitIdle3;

	AnimationState asHit;
	AnimationState asHitDeltaH;
	AnimationState asHitDeltaV;

	AnimationState asRunJump;
	AnimationState asRunJump1;
	AnimationState asRunJump2;
	AnimationState asRunJump3;
	/// <summary>
	/// Normalized point in the chosen run-jump clip, set together with the clip in SetGameState and
	/// returned by GetRunJumpTime.
	/// </summary>
	float asRunJumpOffGroundTime;

	AnimationState asJumpUp;
	AnimationState asJumpUpTwoHands;
	AnimationState asJumpUpOneHand;

	AnimationState asJumpBack;
	AnimationState asFall;

	AnimationState asPunch;


	eGameState gameState;

	bool disableIdles = false;

	/// <summary>
	/// Local offset in cameraSpaceRoot space that GetRunJumpTarget turns into a world position.
	/// </summary>
	Vector3 kCharacterOffset = new Vector3(0, -2, 1.1f);
	
	public eGameState GetState()
	{
		return gameState;
	}

	
	public void SetDisableIdles(bool v)
	{
		disableIdles = v;
	}

	
	/// <summary>
	/// Maps t linearly from start..end onto 0..1; for example (1270, 1315, 1292) gives 22 / 45 ≈
	/// 0.489, and a t outside the range gives a value below 0 or above 1.
	/// </summary>
	static float CalculateNormalizedTime(float start, float end, float t)
	{
		return (t - start) / (end - start);
	}

	/// <summary>
	/// First disables both hit-delta layers, clears the chosen jump clips and restores blend speed
	/// 3, so a state keeps only what its own branch sets. gameState is written at the end, which
	/// lets the Hang branch test the previous state; an unknown value is logged but still stored.
	/// </summary>
	public void SetGameState(eGameState gs)
	{
		asHitDeltaH.enabled = false;
		asHitDeltaV.enabled = false;
		asJumpUp = null;
		asRunJump = null;
		ragdollBlend.speed = 3;

		if (gs == eGameState.Stand)
		{
			limbsIkFactor = 0;
			ragdollBlend.value = ragdollBlend.target = 0;
			animation.CrossFade(asStandIdle.name);
			RecalculateNextIdle2Time();
			transform.parent = null;
		}
		else if (gs == eGameState.Throw)
		{
			animation.CrossFade(asThrow.name, 0.3f);
			
		}
		else if (gs == eGameState.RunJump)
		{
			foreach (var l in limbs)
				l.SetPhysicConnection(true);

			limbsIkFactor = 0;

			// Select jump animation according to distance and angle from camera
			Vector3 toCam = cameraSpaceRoot.position - transform.position;
			float z = toCam.y;
			Vector2 v = new Vector2(toCam.x, toCam.z);
			float y = v.magnitude;
			// angle is the camera's elevation above the character in degrees and y its horizontal
			// distance; a camera 5 units away and 20° up picks RunJump2, while one 8 units away at
			// 20° falls through to RunJump3.
			float angle = Mathf.Rad2Deg * Mathf.Atan2(z, y);

			// jump_1 : shortest, highest
			// jump_2 : middle, not so high
			// jump_3 : longest, not high at all.
			if (y < 4 || angle > 60)
			{
				// Camera is too close or too high, jump too short and too high jump
				asRunJump = asRunJump1;
				// Off-ground point: (1220 - 1200) / (1240 - 1200) = 0.5 of the clip.
				asRunJumpOffGroundTime = CalculateNormalizedTime(1200, 1240, 1220);
			}
			else if (y < 6.5f || angle > 30)
			{
				// Normal
				asRunJump = asRunJump2;
				asRunJumpOffGroundTime = CalculateNormalizedTime(1270, 1315, 1292);
			}
			else // too far or too plain
			{
				// Very far or plain jump, too low jump and too short jump
				asRunJump = asRunJump3;
				asRunJumpOffGroundTime = CalculateNormalizedTime(1360, 1435, 1400);
			}
			// Rewinds so the clip restarts even if it played before, because GetRunJumpTime reads
			// its normalized time.
			asRunJump.time = 0;
			animation.CrossFade(asRunJump.name, 0.3f);
			SetKinematic(true);

		}
		else if (gs == eGameState.Hang)
		{
			limbsIkFactor = 1;
			ragdollBlend.target = 1;
			transform.parent = cameraSpaceRoot;

			// Coming from these states, the ragdoll is first posed from the current animation and
			// then released to physics, so it starts from the visible pose rather than wherever
			// its bodies last were.
			if (gameState == eGameState.SitIdle
				|| gameState == eGameState.Hit
				|| gameState == eGameState.JumpBack)
			{
				CopyAnimationToRagdoll();
				SetKinematic(false);
			}
		}
		else if (gs == eGameState.JumpUp)
		{
			// Hand connection picks the clip; with one hand the blend back to animation runs at
			// 1.5 instead of 3.
			bool twoHands = AreBothHandsConnected();

			ragdollBlend.target = 0;
			asJumpUp = twoHands ? asJumpUpTwoHands : asJumpUpOneHand;
			// Animation.Stop halts every playing clip, so the jump-up cross-fade starts from
			// nothing else.
			animation.Stop();
			animation.CrossFade(asJumpUp.name, 0.3f);
			asJumpUp.weight = 0.01f;	// Hack for blendWeights bug

			if (!twoHands)
				ragdollBlend.speed = 1.5f;
		}
		else if (gs == eGameState.SitIdle)
		{
			animation.CrossFade(asSitIdle.name, 0.3f);
			RecalculateNextIdle2Time();
		}
		else if (gs == eGameState.Hit)
		{
			animation.CrossFade(asHit.name, 0.3f);

			// The HitDelta clips run at speed 0 (set in Awake), so these random normalized times
			// pick fixed additive poses for this hit, and Update then fades their weight around
			// the impact.
			asHitDeltaH.normalizedTime = Rand.RandFloat(8, 13) / 30;
			asHitDeltaV.normalizedTime = Rand.RandFloat(23, 28) / 30;
		}
		else if (gs == eGameState.Fall)
		{
			animation.CrossFade(asFall.name);
			foreach (var l in limbs)
				l.SetPhysicConnection(false);
		}
		else if (gs == eGameState.JumpBack)
		{
			animation.CrossFade(asJumpBack.name, 0.3f);
		}
		else if (gs == eGameState.Punch)
		{
			animation.CrossFade(asPunch.name, 0.2f);
		}
		else
		{
			Debug.LogError("Unknown state: " + gs);
		}
		
		gameState = gs;
	}

	
	/// <summary>
	/// Current ragdoll blend value, used as the lerp factor in ExternalLateUpdate.
	/// </summary>
	public float GetRagdollFactor()
	{
		return ragdollBlend.value;
	}

	/// <summary>
	/// Poses the ragdoll from the animation before handing its bodies to physics, so it does not
	/// start from its previous pose.
	/// </summary>
	public void EnableRagdoll()
	{
		CopyAnimationToRagdoll();
		SetKinematic(false);
	}


	/// <summary>
	/// normalizedDeltaTime is the share of the clip played this frame: deltaTime 0.02, speed 1 and
	/// length 2 give 0.01. asRunJump is set only by the RunJump branch of SetGameState and cleared
	/// by every other call, so this is meant for the RunJump state.
	/// </summary>
	public void GetRunJumpTime(out float normalizedTime, out float normalizedDeltaTime, out float offGroundTime)
	{
		normalizedTime = asRunJump.normalizedTime;
		normalizedDeltaTime = Time.deltaTime * asRunJump.speed / asRunJump.length;
		offGroundTime = asRunJumpOffGroundTime;
	}

	
	public void GetJumpBackTime(out float normalizedTime, out float normalizedDeltaTime, out float jumpOffTime, out float onGroundTime)
	{
		normalizedTime = asJumpBack.normalizedTime;
		normalizedDeltaTime = Time.deltaTime * asJumpBack.speed / asJumpBack.length;
		// Jump-off at 67 / 130 ≈ 0.515 and landing at 89 / 130 ≈ 0.685 of the clip.
		jumpOffTime = CalculateNormalizedTime(1490, 1620, 1557);
		onGroundTime = CalculateNormalizedTime(1490, 1620, 1579);
	}
	
	
	public bool IsAfterThrowTime()
	{
		float throwTime = asThrow.normalizedTime;
		// 73 / 180 ≈ 0.406 of the throw clip.
		float cupLeaveTime = CalculateNormalizedTime(920, 1100, 993);
		return throwTime > cupLeaveTime;
	}

	public void GetRunJumpTarget(out Vector3 targetPos, out Quaternion targetRot)
	{
		targetPos = cameraSpaceRoot.TransformPoint(kCharacterOffset);
		// The target rotation is the root's rotation turned 180° about up.
		targetRot = cameraSpaceRoot.rotation * Quaternion.AngleAxis(180, Vector3.up);

	}

	/// <summary>
	/// Applies the same force to every ragdoll body; bones without a Rigidbody are skipped.
	/// </summary>
	public void AddForce(Vector3 forceDir, ForceMode forceMode)
	{
		foreach (BoneBind pair in bones)
		{
			if (pair.rigidbody)
				pair.rigidbody.AddForce(forceDir, forceMode);
		}
	}


	/// <summary>
	/// Pairs an animated bone with the same-named ragdoll bone; parent is the index of the parent's
	/// entry in bones, or -1 for the root.
	/// </summary>
	struct BoneBind
	{
		public int parent;
		public Transform character;
		public Transform ragdoll;
		public Rigidbody rigidbody;
	}

	/// <summary>
	/// Filled depth-first by GatherTransforms, so each parent precedes its children and the root's
	/// direct children have parent 0.
	/// </summary>
	ArrayList bones = new ArrayList();

	/// <summary>
	/// Recursively walks the animated hierarchy and matches each child by name among the ragdoll
	/// transform's direct children. HandsIK and LegsIK are skipped, and a child with no match is
	/// logged and skipped with its whole subtree. selfIndex is taken before Add, so children record
	/// this entry's index.
	/// </summary>
	static void GatherTransforms(int parent, Transform characterTransform, Transform ragdollTransform, ArrayList bones)
	{
		BoneBind newBind = new BoneBind();
		newBind.parent = parent;
		newBind.character = characterTransform;
		newBind.ragdoll = ragdollTransform;
		newBind.rigidbody = ragdollTransform.gameObject.GetComponent<Rigidbody>();
		int selfIndex = bones.Count;
		bones.Add(newBind);

		foreach (Transform childBone in characterTransform)
		{
			string childBoneName = childBone.name;

			if (childBoneName == "HandsIK" || childBoneName == "LegsIK")
				continue;
			
			Transform ragdollChild = null;
			foreach (Transform child in ragdollTransform)
			{
				if (childBoneName == child.name)
				{
					ragdollChild = child;
					break;
				}
			}
			if (ragdollChild == null)
			{
				Debug.LogWarning("Invalid state: couldn't find ragdoll transform for: " + childBoneName);
				continue;
			}

			GatherTransforms(selfIndex, childBone, ragdollChild, bones);
		}
	}


	void Awake()
	{
		asStandIdle = animation["StandIdle"];
		asStandIdle2 = animation["StandIdle2"];
		asStandIdle3 = animation["StandIdle3"];
		asThrow = animation["CupThrow"];
		asSitIdle = animation["SitIdle"];
		asSitIdle2 = animation["SitIdle2"];
		asSitIdle3 = animation["SitIdle3"];
		asHit = animation["Hit"];

		asHitDeltaH = animation["HitDelta"];
		// Add HitDeltaV to make an exact duplicate of HitDeltaH
		animation.AddClip(asHitDeltaH.clip, "HitDeltaV");

		// Reset speeds to always sync
		asHitDeltaV = animation["HitDeltaV"];
		// Both delta states share layer 10, additive blending and speed 0, so they only add a pose
		// chosen by their normalizedTime and weight.
		asHitDeltaH.layer = asHitDeltaV.layer = 10;
		asHitDeltaH.blendMode = asHitDeltaV.blendMode = AnimationBlendMode.Additive;
		asHitDeltaH.speed = asHitDeltaV.speed = 0;
		asRunJump = null;
		asRunJump1 = animation["RunJump1"];
		asRunJump2 = animation["RunJump2"];
		asRunJump3 = animation["RunJump3"];
		asJumpUp = null;
		asJumpUpTwoHands = animation["JumpUp"];
		asJumpUpOneHand = animation["JumpUpOneHand"];
		asJumpBack = animation["JumpBack"];
		asFall = animation["Fall"];

		asPunch = animation["Punch"];

		// Sample for first frame relation
		asSitIdle.enabled = true;
		// Enabling at full weight, sampling once and disabling again poses the bones in SitIdle
		// without leaving the clip playing; limbs and bone pairs are set up after this.
		asSitIdle.weight = 1;
		animation.Sample();
		asSitIdle.enabled = false;

		foreach (var l in limbs)
			l.Init();

		// Starts the pairing at this transform and the ragdoll root, with parent -1.
		GatherTransforms(-1, transform, ragdoll.transform, bones);

		// Hit plays back and forth instead of stopping at its last frame.
		asHit.wrapMode = WrapMode.PingPong;

		handsIkTransform = transform.Find("HandsIK");
		legsIkTransform = transform.Find("LegsIK");

		// We need the render meshes to disappear since the ragdoll does the rendering
		Object.Destroy(handsIkTransform.renderer);
		Object.Destroy(transform.Find("LegsIK").renderer);
	}


	/// <summary>
	/// Applies the starting state, then lets every limb set up its physics; it depends on Awake
	/// having filled the clip fields.
	/// </summary>
	public void Init(eGameState gs)
	{
		SetGameState(gs);

		foreach (var l in limbs)
			l.InitPhysics();
	}


	
	/// <summary>
	/// value is read as the ragdoll weight, target is set to 0 or 1 by SetGameState, and speed is
	/// set to 3 or 1.5.
	/// </summary>
	Blend ragdollBlend = new Blend(3, 0);

	
	
	/// <summary>
	/// Switches every ragdoll body between kinematic and simulated; bodies handed to physics are
	/// woken so they start simulating at once.
	/// </summary>
	void SetKinematic(bool value)
	{
		foreach (BoneBind pair in bones)
		{
			if (pair.rigidbody)
			{
				pair.rigidbody.isKinematic = value;
				if (!value)
					pair.rigidbody.WakeUp();
			}
		}
	}

	
	void CopyAnimationToRagdoll()
	{
		Transform ragdollRoot = ragdollController.gameObject.transform;
		// Maps a world point into cameraSpaceRoot's local space and then out of ragdollRoot's, so
		// the ragdoll root sits relative to ragdollRoot as the character sits relative to
		// cameraSpaceRoot.
		Matrix4x4 inRoot = ragdollRoot.localToWorldMatrix * cameraSpaceRoot.worldToLocalMatrix;
		Quaternion rotInRoot = ragdollRoot.rotation * Quaternion.Inverse(cameraSpaceRoot.rotation);
		
		foreach (BoneBind pair in bones)
		{
			if (pair.parent == -1)
			{
				pair.ragdoll.position = inRoot.MultiplyPoint(pair.character.position);
				pair.ragdoll.rotation = rotInRoot * pair.character.rotation;
			}
			else if (pair.rigidbody != null)
			{
				pair.ragdoll.localPosition = pair.character.localPosition;
				pair.ragdoll.localRotation = pair.character.localRotation;
			}
		}
	}

	bool isRagdollMode()
	{
		// Targets are only ever 0 or 1, so this is true while the blend heads toward the ragdoll.
		return ragdollBlend.target > 0.5f;
	}


	/// <summary>
	/// While a variant idle plays, cross-fades back to the base idle once the variant passes 90% or
	/// idles are disabled, and reschedules. Otherwise, after nextIdle2Time, starts idle2, or idle2
	/// or idle3 at even odds when playIdle3 is set.
	/// </summary>
	void UpdateIdleAnimations(AnimationState idle, AnimationState idle2, AnimationState idle3, bool playIdle3, bool disableIdles)
	{
		if (idle2.enabled || idle3.enabled)
		{
			if ((idle2.enabled && idle2.normalizedTime > 0.9f) ||
				(idle3.enabled && idle3.normalizedTime > 0.9f) || disableIdles)
			{
				// This check makes the cross-fade and reschedule happen once rather than every
				// frame until the variant ends.
				if (!idle.enabled)
				{
					animation.CrossFade(idle.name);
					RecalculateNextIdle2Time();
				}
			}
		}
		else
		{
			if (!disableIdles)
			{
				// Idles
				if (Time.time > nextIdle2Time)
				{
					if (playIdle3)
						animation.CrossFade(Random.value < 0.5f ? idle3.name : idle2.name);
					else
						animation.CrossFade(idle2.name);

				}
			}
		}


	}

	void Update()
	{
		// Read before the blend updates, so the frame where the blend finishes is detected only
		// once.
		bool lastRagdoll = ragdollBlend.finished;
		ragdollBlend.Update();
		bool isRagdoll = isRagdollMode();

		if (!isRagdoll)
		{
			// These transitions run only while the blend is not heading toward the ragdoll.
			if (gameState == eGameState.JumpUp) if(asJumpUp.normalizedTime > 0.8f)
				SetGameState(eGameState.SitIdle);
			if (gameState == eGameState.Hit) if (animation["Hit"].normalizedTime > 0.8f)
				SetGameState(eGameState.SitIdle);
			// When the blend back to animation has just finished, the bodies become kinematic
			// again.
			if (ragdollBlend.finished && !lastRagdoll)
				SetKinematic(true);
		}

		if (gameState == eGameState.Stand)
		{
			// Stand never picks idle3 by itself; only PlayCutThroat starts it.
			UpdateIdleAnimations(asStandIdle, asStandIdle2, asStandIdle3, false, disableIdles);
		}
		else if (gameState == eGameState.Throw)
		{
			if (asThrow.normalizedTime > 0.95f)
				SetGameState(eGameState.Stand);
		}
		else if (gameState == eGameState.SitIdle)
		{
			// Sitting idles ignore disableIdles.
			UpdateIdleAnimations(asSitIdle, asSitIdle2, asSitIdle3, true, false);
		}
		else if (gameState == eGameState.Hit)
		{
			float hitTimeNormalized, impactTimeNormalized;
			GetHitTimes(out hitTimeNormalized, out impactTimeNormalized);
			// Impact is 22 / 46 ≈ 0.478, so animTimeLeft = min(0.478, 0.522) - 0.15 ≈ 0.328; the
			// weight is 1 at impact and falls linearly to 0 about 0.328 on either side, near 0.15
			// and 0.81.
			float animTimeLeft = Mathf.Min(impactTimeNormalized, 1 - impactTimeNormalized);
			
			animTimeLeft -= 0.15f; // deltaTime ~
			if (animTimeLeft < 0.1f)
				Debug.LogError("Too short");
			
			float deltaHitDeltaWeight = Mathf.Abs(hitTimeNormalized - impactTimeNormalized) / animTimeLeft;
			
			deltaHitDeltaWeight = Mathf.Clamp(1 - deltaHitDeltaWeight, 0, 1);
			asHitDeltaH.weight = asHitDeltaV.weight = deltaHitDeltaWeight;
			// Layers whose weight reaches 0 are disabled rather than left running.
			asHitDeltaH.enabled = asHitDeltaV.enabled = deltaHitDeltaWeight > 0;
		}
		else if (gameState == eGameState.JumpBack)
		{
			if (asJumpBack.normalizedTime > 0.9f)
				SetGameState(eGameState.Stand);
		}
	}


	/// <summary>
	/// m maps ragdoll-local points into this transform's local space. It goes from ragdoll to
	/// world, into ragdollRoot space, is read as cameraSpaceRoot space, goes back to world, and
	/// then into the character; q is the matching rotation.
	/// </summary>
	void GetRagdollToWorldMatrix(out Matrix4x4 m, out Quaternion q)
	{
		Transform ragdollRoot = ragdollController.gameObject.transform;
		m = transform.worldToLocalMatrix * cameraSpaceRoot.localToWorldMatrix * ragdollRoot.worldToLocalMatrix * ragdoll.transform.localToWorldMatrix;
		q = Quaternion.Inverse(transform.rotation) * cameraSpaceRoot.rotation * Quaternion.Inverse(ragdollRoot.rotation) * ragdoll.transform.rotation;
	}

	public float GetHeadIkFactor()
	{
		// Absolute vertical offset of the HandsIK helper, which stays in the hierarchy after Awake
		// removes its renderer.
		return Mathf.Abs(handsIkTransform.localPosition.y);
	}
	
	/// <summary>
	/// Bones that have a Rigidbody or hang directly under the root move toward the ragdoll's local
	/// pose by the blend value: fully at 1 and halfway at 0.5. The root itself is skipped, and
	/// nothing happens when the value is below 0.01.
	/// </summary>
	public void ExternalLateUpdate()
	{
		float ragdollFactor = ragdollBlend.value;
		if (ragdollFactor < 0.01f)
			return;
		
		Matrix4x4 fromRagdollToWorld;
		Quaternion quatFromRagdollToWorld;
		GetRagdollToWorldMatrix(out fromRagdollToWorld, out quatFromRagdollToWorld);

		foreach (BoneBind pair in bones)
		{
			if (pair.parent == -1)
			{
				continue;
			}

			if (pair.rigidbody != null || pair.parent == 0)
			{
				Vector3 targetPos = pair.ragdoll.localPosition;
				Quaternion targetRot = pair.ragdoll.localRotation;

				if (pair.parent == 0)
				{
					// This is a hand/leg joint. The ragdoll joint might be not aligned properly so we correct it with transforms
					targetPos = fromRagdollToWorld.MultiplyPoint(targetPos);
					targetRot = quatFromRagdollToWorld * targetRot;
				}

				pair.character.localPosition = Vector3.Lerp(pair.character.localPosition, targetPos, ragdollFactor);

				// The ragdoll rotation is passed through MathUtils.MatchDirection with the current
				// rotation before the lerp.
				Quaternion fixedQuat = MathUtils.MatchDirection(targetRot, pair.character.localRotation);

				pair.character.localRotation = Quaternion.Lerp(pair.character.localRotation, fixedQuat, ragdollFactor);
			}
		}
	}

	public void ApplyIk()
	{

		// Update animTime in limbs:
		Vector3 hipToShoulder = handsIkTransform.localPosition * limbsIkFactor;
		float[] animTime = {
			Mathf.Abs(hipToShoulder.x),
			Mathf.Abs(hipToShoulder.z),
			0,
			0
		};
		bool aboveGround =
			   gameState == eGameState.JumpUp
			|| gameState == eGameState.Hit
			|| gameState == eGameState.SitIdle
			|| gameState == eGameState.JumpBack;
		bool bringLegsTogether =
				gameState == eGameState.Hit
				|| gameState == eGameState.SitIdle
				|| gameState == eGameState.JumpBack;
		
		foreach (var l in limbs)
		{
			l.ApplyIk(cameraSpaceRoot, animTime);
			l.UpdatePhysicsConnection(animTime, aboveGround, bringLegsTogether);
		}

	}
	
	public void GetHitTimes(out float hitAnimationTime, out float hitImpactTime)
	{
		hitAnimationTime = animation["Hit"].normalizedTime;
		// (892 - 870) / (916 - 870) = 22 / 46 ≈ 0.478.
		hitImpactTime = CalculateNormalizedTime(870, 916, 892);
	}
	
	public bool IsAfterHitImpact()
	{
		float hitAnimationTime, hitImpactTime;
		GetHitTimes(out hitAnimationTime, out hitImpactTime);
		return hitAnimationTime > hitImpactTime;
	}

	public Vector3 GetLimbPosition(int limbIndex)
	{
		return limbs[limbIndex].bone3.position;
	}

	public bool AreBothHandsConnected()
	{
		// Needs at least two limbs; checks limbs 0 and 1.
		return limbs[0].IsPhysicsConnected() && limbs[1].IsPhysicsConnected();
	}

	public float GetScoreFactor()
	{
		return Mathf.Abs(legsIkTransform.localPosition.y);
	}

	public void PlayCutThroat()
	{
		// Valid only in Stand; anywhere else it logs and does nothing. The Stand idle handling
		// returns to StandIdle once StandIdle3 passes 90%.
		if (gameState != eGameState.Stand)
		{
			Debug.LogError("Invalid state: " + gameState);
			return;
		}
		animation.CrossFade(asStandIdle3.name);
	}

	
	public bool IsJumpBackOnCamera()
	{
		// Stand silently answers false; any other non-JumpBack state is logged but is still
		// evaluated from the jump-back clip.
		if (gameState != eGameState.JumpBack)
		{
			if (gameState == eGameState.Stand)
				return false;
			Debug.LogError("State is not jump back: "+ gameState);
		}

		float normalizedTime, normalizedDeltaTime, jumpOffTime, onGroundTime;
		GetJumpBackTime(out normalizedTime, out normalizedDeltaTime, out jumpOffTime, out onGroundTime);
		// True before 0.9 × 0.515 ≈ 0.464 of the jump-back clip.
		return normalizedTime < jumpOffTime * 0.9f;
	}
}
