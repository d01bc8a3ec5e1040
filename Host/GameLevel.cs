/*
 * Builds the whole Game level through a builder registered under "Game". It creates an AR camera,
 * a marker carrying the character and its named bone hierarchy, and an invisible ragdoll copy of
 * that skeleton. It also creates a GUI camera with its screen elements and several prefabs. Make
 * and Drawn create every object, Animate gives it named clips, and Prefab marks finished
 * hierarchies as assets so Engine neither awakens nor steps them. Scripts are wired only by
 * assigning fields, so the skeleton must exist before Mirror copies it, and the GUI controller
 * before the state controller that holds it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the Game level in code, as the engine would load it: only the objects, components and
/// field values that the scripts look up or are handed, with placeholder art (blank textures, plain
/// materials, clips that have a name and a length).
/// </summary>
public static class GameLevel
{
	/// <summary>
	/// Frames divides frame counts by this rate; for example StandIdle, frames 6 to 69, lasts 63 /
	/// 30 = 2.1 seconds.
	/// </summary>
	const float kFramesPerSecond = 30f;

	public static void Register()
	{
		// Build runs only when the level is loaded; Engine.LoadLevel first destroys the objects
		// already present and awakens the new scripts only after Build returns, so every field
		// Build sets is in place before any Awake.
		Engine.RegisterLevel("Game", Build);
	}

	/// <summary>
	/// A null parent makes a root object. Rotation, scale and position are set after the parent, so
	/// all three end up relative to the new parent whatever the parent assignment did to the pose.
	/// </summary>
	static GameObject Make(string name, Transform parent, float x, float y, float z)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	static GameObject Draw(GameObject go)
	{
		// A one-unit square centred on the origin in the local XY plane; each object gets its own
		// mesh.
		Mesh quad = new Mesh();
		quad.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0) };
		go.AddComponent<MeshFilter>().sharedMesh = quad;
		// Plain makes a fresh material on every call, so changing one object's material touches no
		// other.
		go.AddComponent<MeshRenderer>().sharedMaterial = Plain();
		return go;
	}

	static GameObject Drawn(string name, Transform parent, float x, float y, float z) => Draw(Make(name, parent, x, y, z));

	static Material Plain()
	{
		Material material = new Material(Shader.Find("Diffuse"));
		material.mainTexture = new Texture2D(4, 4);
		return material;
	}

	static AnimationClip Clip(string name, float seconds, WrapMode wrapMode = WrapMode.Default) =>
		new AnimationClip { name = name, length = seconds, wrapMode = wrapMode };

	static AnimationClip Frames(string name, int start, int end, WrapMode wrapMode = WrapMode.Default) =>
		Clip(name, (end - start) / kFramesPerSecond, wrapMode);

	/// <summary>
	/// The first clip becomes the default one, which plays on awake unless playAutomatically is set
	/// false on the returned component. A clip whose name repeats replaces the earlier one, and an
	/// empty list throws on clips[0].
	/// </summary>
	static Animation Animate(GameObject go, params AnimationClip[] clips)
	{
		Animation animation = go.AddComponent<Animation>();
		foreach (AnimationClip clip in clips) {
			animation.AddClip(clip, clip.name);
		}
		animation.clip = clips[0];
		return animation;
	}

	/// <summary>
	/// Every name gets its own placeholder clip of the same length and the default wrap mode.
	/// </summary>
	static Animation Animate(GameObject go, float seconds, params string[] names) =>
		Animate(go, names.Select(n => Clip(n, seconds)).ToArray());

	/// <summary>
	/// Replaces the scale Make set with a uniform one; 0.5 halves the object on every axis.
	/// </summary>
	static GameObject Scaled(GameObject go, float scale)
	{
		go.transform.localScale = Vector3.one * scale;
		return go;
	}

	/// <summary>
	/// Every text made this way shares the prefab's font config and material.
	/// </summary>
	static Text2D Text(GameObject go, Text2D textPrefab)
	{
		Text2D text = go.AddComponent<Text2D>();
		text.fontConfig = textPrefab.fontConfig;
		text.material = textPrefab.material;
		return text;
	}

	/// <summary>
	/// MarkAsset walks the hierarchy as it stands at this call, so call it only after all children
	/// are added; a child added later would stay a level object.
	/// </summary>
	static GameObject Prefab(GameObject root)
	{
		Engine.MarkAsset(root);
		return root;
	}

	static void Build()
	{
		// The text prefab comes first because later texts copy from it. Font.txt is read from the
		// application's base directory; if it is missing, File.ReadAllText throws and the level
		// build stops there.
		Material textMaterial = new Material(Shader.Find("Text"));
		textMaterial.mainTexture = new Texture2D(512, 512);
		GameObject textGO = Make("Text", null, 0, 0, 0);
		textGO.AddComponent<MeshRenderer>();
		Text2D textPrefab = textGO.AddComponent<Text2D>();
		textPrefab.fontConfig = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Font.txt")));
		textPrefab.material = textMaterial;
		Prefab(textGO);

		// AR camera: the device's camera, tracking the marker.
		GameObject arCamera = Make("ARCamera", null, 0, 3, -8.5f);
		arCamera.tag = "MainCamera";
		// From (0, 3, -8.5) this direction points at (0, 1, 0), one unit above the marker, where
		// the character's pelvis stands.
		arCamera.transform.localRotation = Quaternion.LookRotation(new Vector3(0, -2, 8.5f));
		Camera arCameraComponent = arCamera.AddComponent<Camera>();
		arCamera.AddComponent<TrackerBehaviour>();
		arCamera.AddComponent<TrackerEventHandler>();
		CameraController cameraController = arCamera.AddComponent<CameraController>();
		// Both are children at the camera's own origin, so they follow its every move; the hand
		// and foot targets are later hung under cameraSpaceRoot.
		Transform cameraSpaceRoot = Make("CameraSpaceRoot", arCamera.transform, 0, 0, 0).transform;
		GameObject lens = Make("Lens", arCamera.transform, 0, 0, 0);

		// Created empty here; its scripts are added once the GUI controller they refer to exists.
		GameObject characterState = Make("CharacterState", null, 0, 0, 0);

		// Marker at the origin, with the character standing on it, facing the camera.
		GameObject marker = Make("Marker", null, 0, 0, 0);
		marker.AddComponent<TrackableBehaviour>().TrackableName = "Marker";
		marker.AddComponent<TrackableEventHandler>();
		Drawn("MarkerPlane", marker.transform, 0, 0, 0);

		GameObject character = Make("Character", marker.transform, 0, 0, 0);
		// A half turn about the vertical, so the character's forward (+z) faces -z, toward the
		// camera at z = -8.5.
		character.transform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
		// No clip starts on awake. Only StandIdle and SitIdle loop; HitDelta, Fall and Punch get a
		// fixed one second, and the rest use the default wrap mode.
		Animate(character,
			Frames("StandIdle", 6, 69, WrapMode.Loop), Frames("StandIdle2", 75, 240), Frames("StandIdle3", 1800, 1900),
			Frames("CupThrow", 920, 1100), Frames("SitIdle", 606, 681, WrapMode.Loop), Frames("SitIdle2", 688, 860),
			Frames("SitIdle3", 1650, 1750), Frames("Hit", 870, 916), Clip("HitDelta", 1), Frames("RunJump1", 1200, 1240),
			Frames("RunJump2", 1270, 1325), Frames("RunJump3", 1360, 1435), Frames("JumpUp", 400, 480),
			Frames("JumpUpOneHand", 505, 600), Frames("JumpBack", 1490, 1620), Clip("Fall", 1), Clip("Punch", 1)).playAutomatically = false;
		// These bone names are looked up by path later, as in
		// CATRigPelvis/CATRigSpine/CATRigHub002; the neck ends 1 + 0.3 + 0.3 + 0.25 = 1.85 above
		// the character root.
		Transform c = character.transform;
		Transform pelvis = Make("CATRigPelvis", c, 0, 1, 0).transform;
		Transform spine = Make("CATRigSpine", pelvis, 0, 0.3f, 0).transform;
		Transform hub = Make("CATRigHub002", spine, 0, 0.3f, 0).transform;
		Transform neck = Make("CATRigNeck", hub, 0, 0.25f, 0).transform;
		// side is +1 for the left limb and -1 for the right, mirroring the x offsets across the
		// spine.
		Transform[] leftArm = Chain(hub, "CATRigLArm1", "CATRigLArm2", "CATRigLArmPalm", 1);
		Transform[] rightArm = Chain(hub, "CATRigRArm1", "CATRigRArm2", "CATRigRArmPalm", -1);
		// The cup hangs off the right palm, the last of the three right-arm bones.
		Transform cup = Make("Cup", rightArm[2], -0.1f, 0, 0).transform;
		Drawn("Cup", cup, 0, 0, 0);
		Drawn("Cup02", cup, 0, 0, 0);
		Transform[] leftLeg = Leg(pelvis, "CATRigLThigh", "CATRigLCalf", "CATRigLFoot", 1);
		Transform[] rightLeg = Leg(pelvis, "CATRigRThigh", "CATRigRCalf", "CATRigRFoot", -1);
		// The arm hints are drawn and the knee hints are not; each pair is mirrored in x like the
		// limbs.
		Transform leftLookAt = Drawn("CATRigLArm_IKLookAt", hub, 0.5f, 0, 0.3f).transform;
		Transform rightLookAt = Drawn("CATRigRArm_IKLookAt", hub, -0.5f, 0, 0.3f).transform;
		Transform leftKnee = Make("CATRigLLeg_IKLookAt", pelvis, 0.1f, -0.5f, 0.5f).transform;
		Transform rightKnee = Make("CATRigRLeg_IKLookAt", pelvis, -0.1f, -0.5f, 0.5f).transform;
		// Mirror skips these two names, so the ragdoll copy has neither.
		Drawn("HandsIK", c, 1, 0, 1);
		Drawn("LegsIK", c, 0, 0.5f, 0);
		foreach (string part in new[] { "Char_Body", "Char_Head", "Char02_Body", "Char02_Head" }) {
			Make(part, c, 0, 1, 0).AddComponent<SkinnedMeshRenderer>().sharedMaterial = Plain();
		}

		// Ragdoll: an invisible copy of the skeleton kept in camera space.
		GameObject ragdollRoot = Make("RagdollRoot", null, 50, 0, 0);
		RagdollController ragdollController = ragdollRoot.AddComponent<RagdollController>();
		ragdollController.cubeLeft = Drawn("CubeLeft", ragdollRoot.transform, 0, 0, 0);
		ragdollController.cubeLeft.AddComponent<Rigidbody>();
		ragdollController.cubeRight = Drawn("CubeRight", ragdollRoot.transform, 0, 0, 0);
		ragdollController.cubeRight.AddComponent<Rigidbody>();
		GameObject ragdoll = Make("Ragdoll", ragdollRoot.transform, 0, 0, 0);
		ragdoll.AddComponent<BoxCollider>();
		// Copies every bone's name and local position and rotation but no components, so the
		// physics parts below belong to the copy only.
		Mirror(c, ragdoll.transform);
		// These paths must match the names Make gave above; if one changes there, Find returns
		// null and the next lines throw.
		Transform ragdollHub = ragdoll.transform.Find("CATRigPelvis/CATRigSpine/CATRigHub002");
		ragdoll.transform.Find("CATRigPelvis").gameObject.AddComponent<Rigidbody>();
		GameObject head = ragdollHub.Find("CATRigNeck").gameObject;
		head.AddComponent<CharacterJoint>();
		head.AddComponent<Rigidbody>();
		head.AddComponent<SphereCollider>();
		// Upper and lower arms on both sides get a joint and a rigidbody; the lower-arm joints are
		// handed to the controller just below.
		foreach (string arm in new[] { "CATRigLArm1", "CATRigLArm1/CATRigLArm2", "CATRigRArm1", "CATRigRArm1/CATRigRArm2" }) {
			ragdollHub.Find(arm).gameObject.AddComponent<CharacterJoint>();
			ragdollHub.Find(arm).gameObject.AddComponent<Rigidbody>();
		}
		ragdollController.characterRoot = ragdoll;
		ragdollController.head = head;
		ragdollController.leftLowerArm = ragdollHub.Find("CATRigLArm1/CATRigLArm2").GetComponent<CharacterJoint>();
		ragdollController.rightLowerArm = ragdollHub.Find("CATRigRArm1/CATRigRArm2").GetComponent<CharacterJoint>();
		ragdollController.cameraSpaceRoot = cameraSpaceRoot;

		AnimationController animationController = character.AddComponent<AnimationController>();
		animationController.ragdoll = ragdoll;
		animationController.cameraSpaceRoot = cameraSpaceRoot;
		animationController.ragdollController = ragdollController;
		// Each Limb takes three bones from root to tip, the hint that bends the middle bone, a
		// target and an index 0 to 3. Hand targets sit 1 unit ahead and 0.3 up; foot targets sit 1
		// ahead and 2 down.
		animationController.limbs = new Limb[] {
			Limb(leftArm, leftLookAt, Target("HandTargetL", cameraSpaceRoot, -0.4f, 0.3f), 0),
			Limb(rightArm, rightLookAt, Target("HandTargetR", cameraSpaceRoot, 0.4f, 0.3f), 1),
			Limb(leftLeg, leftKnee, Target("FootTargetL", cameraSpaceRoot, -0.1f, -2), 2),
			Limb(rightLeg, rightKnee, Target("FootTargetR", cameraSpaceRoot, 0.1f, -2), 3),
		};
		MaterialBlendController materialBlend = character.AddComponent<MaterialBlendController>();
		materialBlend.arCamera = arCamera;
		materialBlend.normalShader = Shader.Find("Character");
		materialBlend.fadeShader = Shader.Find("CharacterFade");
		materialBlend.fadeInverseShader = Shader.Find("CharacterFadeInverse");
		materialBlend.character1Material = Plain();
		materialBlend.character2Material = Plain();

		// GUI camera: orthographic, so a tap maps straight to a world point; one unit is half the
		// screen's height, as SpawnBrokenGlass places cracks.
		GameObject guiCamera = Make("GUICamera", null, 100, 0, 0);
		Camera guiCameraComponent = guiCamera.AddComponent<Camera>();
		guiCameraComponent.orthographic = true;
		guiCameraComponent.orthographicSize = 1;
		guiCamera.AddComponent<AudioSource>();
		Transform gui = guiCamera.transform;
		GameObject noise = Drawn("Noise", gui, 0, 0, 1);
		noise.AddComponent<AudioSource>();
		Drawn("NoiseScreen", noise.transform, 0, 0, 0);
		// Noise and its screen start inactive, and Engine does not awaken inactive objects.
		noise.SetActiveRecursively(false);
		Transform gameUI = Make("GameUI", gui, 0, 0, 3).transform;
		Drawn("Button", gameUI, 1.2f, -0.6f, 0);
		Drawn("Foreground", gameUI, 0, -0.8f, 0);
		Make("TotalScoreText", gameUI, -1.1f, -0.8f, 0);
		// i = 0 and 1 are the top corners, 2 and 3 the bottom ones; even i sits left, odd i right.
		for (int i = 0; i < 4; i++) {
			Drawn("Corner" + i, gui, i % 2 == 0 ? -0.87f : 0.87f, i < 2 ? 0.8f : -0.8f, 3);
		}
		GameObject recDot = Drawn("RecDot", gui, -0.97f, 0.9f, 3);
		Drawn("BrokenGlass", gui, 0, 0, 3).active = false;
		Text(Make("Timer", gui, 0.77f, 0.9f, 3), textPrefab);
		Text(Make("TotalScore", gui, 0, 0, 3), textPrefab);
		Drawn("Rec", gui, -0.77f, 0.9f, 3);
		Drawn("LogoScreen", gui, 0, 0, 1);
		Drawn("Instruction", gui, 0, -0.5f, 3);
		// Nearest to the GUI camera at z = 0.5, ahead of the logo and noise at 1 and the game UI
		// at 3.
		GameObject errorScreen = Drawn("_AndroidPit-ErrorScreen", gui, 0, 0, 0.5f);
		// The error text and its screen both start inactive.
		Text(Make("ErrorText", errorScreen.transform, 0, 0, 0), textPrefab).gameObject.active = false;
		errorScreen.active = false;
		cameraController.redDotMaterial = recDot.renderer.material;

		GUIController guiController = guiCamera.AddComponent<GUIController>();
		guiController.buttonClickSound = new AudioClip();
		guiController.tutorialMaterial = Plain();
		// Each prefab is marked as an asset, so it stays out of the level until cloned.
		guiController.menuPrefab = MenuPrefab();
		guiController.finalScorePrefab = FinalScorePrefab();
		// One row, no picture, and a one-second clip named BadScore that holds at its end
		// (ClampForever).
		guiController.badScorePrefab = ScorePrefab("BadScore", 1, false);

		CharacterStateController stateController = characterState.AddComponent<CharacterStateController>();
		stateController.charcter = character;
		// The lens object, not the Camera component, goes into mainCamera.
		stateController.mainCamera = lens;
		stateController.guiController = guiController;
		Animate(characterState, 1, "StandActivateLook", "StandDeactivateLook", "StandDeactivateLookInstant", "StandLook1", "StandLook2", "StandLook3").playAutomatically = false;
		HeadLookController headLook = characterState.AddComponent<HeadLookController>();
		headLook.rootNode = c;
		// GetChain walks from lastTransform up to firstTransform, so the first segment is the neck
		// alone and the second spans spine then hub. The second follows only once the target angle
		// is more than 10 degrees off, and bends at most 30.
		headLook.segments = new BendingSegment[] {
			new BendingSegment { firstTransform = neck, lastTransform = neck, thresholdAngleDifference = 0, responsiveness = 5 },
			new BendingSegment { firstTransform = spine, lastTransform = hub, thresholdAngleDifference = 10, maxBendingAngle = 30 },
		};
		// After bending, ExternalLateUpdate slerps each upper arm halfway back to its world
		// rotation from before the bend, so the arms keep half of the spine's turn.
		headLook.nonAffectedJoints = new NonAffectedJoints[] {
			new NonAffectedJoints { joint = leftArm[0], effect = 0.5f },
			new NonAffectedJoints { joint = rightArm[0], effect = 0.5f },
		};

		// Score, Screenshot and Shake are plain objects made with new; the ScoreScreen prefab has
		// four rows and a picture.
		guiController.score = new Score { character = character, characterStateController = stateController, mainCamera = arCameraComponent };
		guiController.screenshot = new Screenshot { scoreScreenPrefab = ScorePrefab("ScoreScreen", 4, true), textPrefab = textPrefab };
		GameObject shake = Make("Shake", null, 0, 0, 0);
		Animate(shake, 1, "Shake1", "ShakeMore").playAutomatically = false;
		Scaled(Drawn("Hand", shake.transform, 0, 0, 0), 0.5f);
		// Prefab runs after the Hand child is added, so the whole shake hierarchy is marked.
		guiController.shake = new Shake { shakeGO = Prefab(shake) };

		// Built last, so every object it is given already exists.
		Game game = Make("Game", null, 0, 0, 0).AddComponent<Game>();
		game.mainCamera = arCameraComponent;
		game.characterStateController = stateController;
		game.materialBlend = materialBlend;
		game.guiController = guiController;
	}

	/// <summary>
	/// Each bone lies 0.3 further out in x than the one before, so the palm ends 0.8 × side from
	/// the hub and 0.15 above it.
	/// </summary>
	static Transform[] Chain(Transform parent, string first, string second, string third, float side)
	{
		Transform a = Make(first, parent, 0.2f * side, 0.15f, 0).transform;
		Transform b = Make(second, a, 0.3f * side, 0, 0).transform;
		return new Transform[] { a, b, Make(third, b, 0.3f * side, 0, 0).transform };
	}

	/// <summary>
	/// The foot ends 0.5 + 0.45 = 0.95 below the pelvis, which sits at 1, so 0.05 above the
	/// character root.
	/// </summary>
	static Transform[] Leg(Transform pelvis, string first, string second, string third, float side)
	{
		Transform a = Make(first, pelvis, 0.1f * side, 0, 0).transform;
		Transform b = Make(second, a, 0, -0.5f, 0).transform;
		return new Transform[] { a, b, Make(third, b, 0, -0.45f, 0).transform };
	}

	/// <summary>
	/// z = 1 places the target one unit ahead of the camera-space origin; each target also gets a
	/// Rigidbody.
	/// </summary>
	static Transform Target(string name, Transform cameraSpaceRoot, float x, float y)
	{
		GameObject target = Make(name, cameraSpaceRoot, x, y, 1);
		target.AddComponent<Rigidbody>();
		return target.transform;
	}

	/// <summary>
	/// bones must hold at least three transforms, root to tip; Chain and Leg always give exactly
	/// three.
	/// </summary>
	static Limb Limb(Transform[] bones, Transform bone2target, Transform target, int ikFactorIndex) => new Limb {
		bone1 = bones[0], bone2 = bones[1], bone3 = bones[2], bone2target = bone2target, target = target, ikFactorIndex = ikFactorIndex
	};

	/// <summary>
	/// Depth first: each child gets a copy under copy, and its own children are copied under that.
	/// Scale stays at one from Make and no components come along. HandsIK and LegsIK are skipped at
	/// any depth.
	/// </summary>
	static void Mirror(Transform source, Transform copy)
	{
		foreach (Transform child in source) {
			if (child.name != "HandsIK" && child.name != "LegsIK") {
				GameObject bone = Make(child.name, copy, child.localPosition.x, child.localPosition.y, child.localPosition.z);
				bone.transform.localRotation = child.localRotation;
				Mirror(child, bone.transform);
			}
		}
	}

	static GameObject MenuPrefab()
	{
		GameObject menu = Make("Menu", null, 0, 0, 0);
		Animate(menu, 1, "Start", "Finish", "HowStart", "HowEnd", "TipsStart", "TipsEnd", "AboutStart", "AboutEnd").playAutomatically = false;
		Transform foreground = Scaled(Drawn("Foreground", menu.transform, 0, 0, 0), 0.5f).transform;
		Drawn("TextNext", foreground, 0.6f, -0.6f, -0.01f);
		Drawn("TextHow", foreground, 0, 0.1f, 0);
		Drawn("TextTips", foreground, 0, -0.04f, 0);
		Drawn("TextAbout", foreground, 0, -0.19f, 0);
		Scaled(Drawn("Button", menu.transform, 0.3f, -0.3f, 0), 0.5f);
		// ToString("00") gives Picture01 to Picture12. n = 1 and 2 sit at x -0.25 and 0.25, y 0.3.
		// From n = 3 on, pictures run along y -0.2 at x 0 to 2.25 in steps of 0.25, and only these
		// get a TutorialPicture child.
		for (int n = 1; n <= 12; n++) {
			string index = n.ToString("00");
			GameObject picture = Scaled(Drawn("Picture" + index, menu.transform, n < 3 ? (n - 1.5f) / 2 : (n - 3) * 0.25f, n < 3 ? 0.3f : -0.2f, 0.1f), 0.5f);
			if (n >= 3) {
				Drawn("TutorialPicture" + index, picture.transform, 0, 0.17f, -0.05f);
			}
		}
		return Prefab(menu);
	}

	static GameObject FinalScorePrefab()
	{
		GameObject finalScore = Make("FinalScore", null, 0, 0, 0);
		// playAutomatically is left on, so a clone plays Start when it is awakened.
		Animate(finalScore, 1, "Start", "Finish", "Picture00", "Picture01", "Picture02");
		for (int i = 0; i < 3; i++) {
			Scaled(Drawn("Picture0" + i, finalScore.transform, (i - 1) * 0.3f, 0.3f, 0), 0.5f);
		}
		Transform foreground = Rows(finalScore.transform, 7);
		Drawn("Button", foreground, 0.6f, -0.6f, 0);
		Drawn("ScoreText02", foreground, 0.2f, 0.45f, 0);
		Drawn("Star", foreground, 0, 0.5f, 0);
		return Prefab(finalScore);
	}

	static GameObject ScorePrefab(string name, int rows, bool picture)
	{
		GameObject score = Make(name, null, 0, 0, 0);
		// With a picture the only clip is Take 001, three seconds long with the default wrap;
		// otherwise it is a one-second clip named after the prefab that clamps at its end. Either
		// one plays when a clone is awakened.
		Animate(score, picture ? Clip("Take 001", 3) : Clip(name, 1, WrapMode.ClampForever));
		if (picture) {
			Scaled(Drawn("Picture", score.transform, 0, 0.15f, 0), 0.5f);
		}
		Transform foreground = Rows(score.transform, rows);
		// Stars 1 to 5 sit at x -0.4 to 0.0 in steps of 0.1.
		for (int i = 1; i <= 5; i++) {
			Drawn("Star0" + i, foreground, -0.5f + i * 0.1f, 0.35f, 0);
		}
		return Prefab(score);
	}

	/// <summary>
	/// Rows step down by 0.1 from y 0.2, so seven rows end at 0.2 - 0.6 = -0.4. Each row has a New
	/// child and a GoodBad sibling at x 0.4, and the names keep two digits while rows is at most
	/// 10.
	/// </summary>
	static Transform Rows(Transform parent, int rows)
	{
		Transform foreground = Scaled(Drawn("Foreground", parent, 0, 0, 0), 0.5f).transform;
		Drawn("ScoreText", foreground, 0.5f, 0.45f, 0);
		for (int i = 0; i < rows; i++) {
			Transform row = Drawn("ScoreInfoText0" + i, foreground, -0.3f, 0.2f - 0.1f * i, 0).transform;
			Drawn("New0" + i, row, 0, 0, 0);
			Drawn("GoodBad0" + i, foreground, 0.4f, 0.2f - 0.1f * i, 0);
		}
		return foreground;
	}
}
