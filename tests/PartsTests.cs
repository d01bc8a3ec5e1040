/*
 * Checks the character's body parts. In a started game it checks the head turning to the camera,
 * the hand IK targets while hanging and the ragdoll settling after tracking is lost. On a
 * hand-built three-transform chain it checks HeadLookController's bend limits and effect weights.
 * It also checks Text2D's quad layout from its font config and how pairs of state changes move
 * CharacterBehaviour's rage. The chain tests step the engine themselves and call
 * ExternalLateUpdate after every step.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PartsTests
{
	[Fact]
	public void HeadLookLimbIkAndRagdoll_FollowTheCamera()
	{
		Play.Start();
		Transform neck = Play.Find<HeadLookController>().segments[0].lastTransform;
		Transform camera = Play.Game.mainCamera.transform;
		camera.position = new Vector3(5, 2, -6);
		Play.Seconds(1);
		// After a second the neck is still 30 to 45 degrees off the camera; with the HandsIK
		// target at (1, 1, 1) it faces the camera to within 2 degrees.
		Assert.InRange(Vector3.Angle(neck.forward, camera.position - neck.position), 30, 45);
		Play.Find("HandsIK").localPosition = new Vector3(1, 1, 1);
		Play.Seconds(2);
		Assert.InRange(Vector3.Angle(neck.forward, camera.position - neck.position), 0, 2);

		Input.acceleration = new Vector3(0, 0, -1);
		Play.SetState(eGameState.RunJump);
		for (int i = 0; i < 200 && Play.State.GetState() != eGameState.Hang; i++) {
			Play.Frames(1);
		}
		AnimationController animation = Play.Find<AnimationController>();
		Play.Frames(20);
		foreach (Limb limb in animation.limbs.Take(2)) {
			// Each of the first two limbs ends within 0.01 of its target lowered by 0.05, taken in
			// the camera-space root.
			Assert.True((limb.bone3.position - animation.cameraSpaceRoot.TransformPoint(limb.target.localPosition - new Vector3(0, 0.05f, 0))).magnitude < 0.01f);
		}
		Assert.Equal(1, animation.GetRagdollFactor());
		Limb hand = animation.limbs[0];
		// The hand's rotation relative to the parent of its first bone, kept to show the pose
		// survives the ragdoll.
		Quaternion handOnBody = Quaternion.Inverse(hand.bone1.parent.rotation) * hand.bone3.rotation;

		Transform ragdollRoot = Play.Find<RagdollController>().transform;
		// Tracking is lost and the camera turned 90 degrees. Five frames on, the ragdoll has not
		// turned yet; after 3.5 seconds it matches the camera and the hand pose is unchanged. The
		// absolute dot is used since q and -q are the same rotation.
		Play.Track(TrackableBehaviour.Status.NOT_FOUND);
		camera.rotation = Quaternion.Euler(0, 90, 0);
		Play.Frames(5);
		Assert.True(Quaternion.Dot(ragdollRoot.rotation, camera.rotation) < 0.99f);
		Play.Seconds(3.5f);
		Assert.True(Mathf.Abs(Quaternion.Dot(ragdollRoot.rotation, camera.rotation)) > 0.9999f);
		Assert.True(Mathf.Abs(Quaternion.Dot(Quaternion.Inverse(hand.bone1.parent.rotation) * hand.bone3.rotation, handOnBody)) > 0.9999f);
		Play.NoErrors();
	}

	/// <summary>
	/// Fresh engine with Root, A under it and B one unit above A, all facing +z.
	/// </summary>
	static Transform[] Chain()
	{
		Engine.Reset();
		Transform root = new GameObject("Root").transform;
		Transform a = new GameObject("A").transform;
		a.parent = root;
		Transform b = new GameObject("B").transform;
		b.parent = a;
		b.localPosition = new Vector3(0, 1, 0);
		return new[] { root, a, b };
	}

	/// <summary>
	/// Heading of the forward axis in degrees about y: 0 along +z, positive toward +x.
	/// </summary>
	static float Yaw(Transform t) => Mathf.Atan2(t.forward.x, t.forward.z) * Mathf.Rad2Deg;

	/// <summary>
	/// x = tan 30° × 5 ≈ 2.887 with z = 5 and y = 1, B's height, so the target lies 30 degrees to
	/// the side of B.
	/// </summary>
	static readonly Vector3 side30 = new Vector3((float)System.Math.Tan(System.Math.PI / 6) * 5, 1, 5);

	/// <summary>
	/// Adds a one-segment controller from A to B, with a 45 degree bend limit and a 30 degree
	/// difference limit. It runs 100 steps, each followed by ExternalLateUpdate, and returns B's
	/// heading.
	/// </summary>
	static float Look(Transform[] chain, Vector3 target, float effect, float segmentEffect)
	{
		HeadLookController look = chain[0].gameObject.AddComponent<HeadLookController>();
		look.segments = new[] { new BendingSegment { firstTransform = chain[1], lastTransform = chain[2], maxBendingAngle = 45, maxAngleDifference = 30, effect = segmentEffect } };
		look.nonAffectedJoints = new NonAffectedJoints[0];
		look.effect = effect;
		look.target = target;
		for (int i = 0; i < 100; i++) {
			Engine.Step();
			look.ExternalLateUpdate();
		}
		return Yaw(chain[2]);
	}

	[Fact]
	public void HeadLook_TurnsTheChainTowardATargetToOneSideWithinMaxBendingAngle()
	{
		Transform[] chain = Chain();
		// Full effect turns B the whole 30 degrees, with A at 0.6 of it, 18 degrees; a target at
		// 60 degrees, 8.66 = tan 60° × 5, is held to the 45 degree limit.
		Assert.Equal(30, Look(chain, side30, 1, 1), 1);
		Assert.Equal(0.6f * 30, Yaw(chain[1]), 1);
		Assert.Equal(45, Look(Chain(), new Vector3(8.66f, 1, 5), 1, 1), 1);
	}

	[Fact]
	public void HeadLook_EffectWeightsScaleTheBendAndATargetBehindIsNotFollowed()
	{
		// Half the controller effect halves 30 to 15; a segment effect of 0 leaves the chain
		// straight; a target behind, at z = -5, is not followed.
		Assert.Equal(15, Look(Chain(), side30, 0.5f, 1), 1);
		Assert.Equal(0, Look(Chain(), side30, 1, 0), 1);
		Assert.Equal(0, Look(Chain(), new Vector3(1, 1, -5), 1, 1), 1);
	}

	[Fact]
	public void Text2D_BuildsTextMeshesFromTheFontConfig()
	{
		Play.Load();
		Text2D text = (Text2D)Object.Instantiate(Play.Gui.screenshot.textPrefab);
		Mesh mesh = text.GetComponent<MeshFilter>().sharedMesh;
		float unit = 1 / 512f;
		text.horizontalAlignment = Text2D.eHorizontalAlignment.Left;
		text.verticalAlignment = Text2D.eVerticalAlignment.Top;
		text.text = "AB\nC D";
		// Four glyph quads of four vertices each, the space adding none; vertex 10 of the second
		// line sits 36 units down, and D's first vertex 26 units right of C's.
		Assert.Equal(16, mesh.vertices.Length);
		Assert.Equal(-unit, mesh.vertices[0].x, 5);
		Assert.Equal(0, mesh.vertices[2].y, 5);
		Assert.Equal(-36 * unit, mesh.vertices[10].y, 5);
		Assert.Equal(mesh.vertices[8].x + (14 + 12) * unit, mesh.vertices[12].x, 5);

		text.horizontalAlignment = Text2D.eHorizontalAlignment.Right;
		text.verticalAlignment = Text2D.eVerticalAlignment.Center;
		text.text = "$1";
		// Right aligned, the rightmost vertex is one unit past the origin; centred vertically, the
		// top is 16 units up.
		Assert.Equal(0, mesh.vertices.Max(v => v.x) - unit, 5);
		Assert.Equal(16 * unit, mesh.vertices.Max(v => v.y), 5);

		text.horizontalAlignment = Text2D.eHorizontalAlignment.Center;
		text.text = "$10";
		// Centred horizontally, the left and right extremes average to 0.
		Assert.Equal(0, (mesh.vertices.Max(v => v.x) + mesh.vertices.Min(v => v.x)) / 2, 3);

		// A character missing from the font config leaves the mesh with no vertices at all, not
		// even for the A.
		text.text = "A\u00e9";
		Assert.Empty(mesh.vertices);
	}

	[Fact]
	public void Behaviour_TransitionsMoveTheRageAndStayWithinZeroAndOne()
	{
		Play.Start();
		// Rage carries over between pairs. By the expected values, SitIdle then Hang adds 0.2, Hit
		// then Hang adds 0.4, JumpBack then Stand takes 0.1, Throw then Stand takes 0.05, Hit then
		// SitIdle takes 0.1, and Stand then Hang leaves it.
		CharacterBehaviour behaviour = Play.Get<CharacterBehaviour>(Play.Game, "behaviour");
		float[] rage = new[] {
			new[] { eGameState.SitIdle, eGameState.Hang }, new[] { eGameState.Hit, eGameState.Hang },
			new[] { eGameState.JumpBack, eGameState.Stand }, new[] { eGameState.Throw, eGameState.Stand },
			new[] { eGameState.Hit, eGameState.SitIdle }, new[] { eGameState.Stand, eGameState.Hang },
		}.Select(pair => {
			behaviour.SetState(pair[0]);
			behaviour.SetState(pair[1]);
			return Play.Get<float>(behaviour, "rage");
		}).ToArray();
		Assert.Equal(new[] { 0.2f, 0.6f, 0.5f, 0.45f, 0.35f, 0.35f }, rage.Select(r => (float)System.Math.Round(r, 3)));
		// Hit then Hang added 0.4 above, so four more pairs from 0.35 would pass 1; rage is held
		// at 1.
		for (int i = 0; i < 4; i++) {
			behaviour.SetState(eGameState.Hit);
			behaviour.SetState(eGameState.Hang);
		}
		Assert.Equal(1, Play.Get<float>(behaviour, "rage"));
	}
}
