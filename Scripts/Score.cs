/*
 * Scores a photo of the character. TakeShot builds a list of ScoreInfo entries from camera
 * framing, distance, visibility, the character's state and its playing animations. UpdateValue
 * records names not seen before and folds the list into a ShotInfo total. Entries carry either a
 * flat value or a multiplier: every positive value is scaled by the product of all multipliers,
 * while negatives pass unscaled. The total feeds an animated counter that Update steps and shows
 * as "$" text, and Init must run before either.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class Score {
	
	/// <summary>
	/// One scored item of a shot: value is a flat amount truncated toward zero (12.9 becomes 12,
	/// -12.9 becomes -12), factor a multiplier for positive values, isNew whether the name was
	/// unrecorded in PlayerPrefs.
	/// </summary>
	public struct ScoreInfo {
		public string info;
		public int value;
		public float factor;
		public bool isNew;

		public ScoreInfo(string inf, bool isNew_) {
			info = inf;
			value = 0;
			factor = 1.0f;
			isNew = isNew_;
		}

		public ScoreInfo(string inf, float val) {
			info = inf;
			value = (int)val;
			factor = 1.0f;
			// Computing isNew also stores the name's key, so building an entry through either
			// float constructor persists it; only the first entry ever built for a name reports
			// true.
			isNew = GetIsNew(info);
		}
		
		public ScoreInfo(string inf, float val, float factor_) {
			info = inf;
			value = (int)val;
			factor = factor_;
			isNew = GetIsNew(info);
		}

		/// <summary>
		/// Reads the same key as GetIsNew but leaves it unchanged.
		/// </summary>
		public static bool IsAchievementNew(string info) {
			string key = "Achievement." + info;
			return PlayerPrefs.GetInt(key, 0) == 0;
		}

		static bool GetIsNew(string info) {
			string key = "Achievement." + info;
			bool res = PlayerPrefs.GetInt(key, 0) == 0;
			PlayerPrefs.SetInt(key, 1);
			return res;
		}

		/// <summary>
		/// A zero-value entry counts as positive only when its multiplier exceeds 1, e.g. centered
		/// or frame-fit; the 0.2 back-view factor counts as negative.
		/// </summary>
		public bool IsPositive() {
			if (value > 0) {
				return true;
			}

			if (value < 0) {
				return false;
			}

			return factor > 1.0f;
		}
	}

	public class ShotInfo {
		public ArrayList values;
		public int totalValue;

		public ShotInfo(ArrayList values_) {
			values = values_;
			float factor = 1.0f;
			// Product of every entry's factor, including entries with zero value.
			foreach (ScoreInfo value in values) {
				factor *= value.factor;
			}

			{
				float total = 0;
				foreach (ScoreInfo value in values) {
					// Only positive values are scaled, and penalties are added unchanged: entries
					// 10 and -20 with a factor of 1.5 give 10*1.5 - 20 = -5.
					total += value.value * (value.value > 0 ? factor : 1.0f);
				}
				totalValue = (int)total;
			}
		}
	}
	
	public GameObject character;
	private MaterialBlendController characterBlend;
	public CharacterStateController characterStateController;
	private AnimationController animationController;
	private Transform skeletonRoot;
	private Transform[] skeletonAll;
	private Transform[] skeletonTorso;
	private Transform[] skeletonHead;
	public Camera mainCamera;
	private Text2D totalScoreTextMesh;

	/// <summary>
	/// target holds the settled score and value the figure currently shown, which Update steps
	/// toward target.
	/// </summary>
	private Blend scoreCounter = new Blend(50.0f, 0.0f);
	ShotInfo lastShotInfo;
	
	/// <summary>
	/// Starts at -1 so the first Update writes the label even when the score is 0.
	/// </summary>
	int lastScore = -1;
	public Color scoreGood = Color.green;
	public Color scoreBad = Color.red;
	GUIController guiController;
	
	/// <summary>
	/// Holds the first ScoreInfo for each distinct name this instance has scored, in first-seen
	/// order.
	/// </summary>
	ArrayList achievements = new ArrayList();
	
	public ShotInfo GetLastShotInfo() {
		return lastShotInfo;
	}
	
	public int GetTotalScore() {
		return (int)scoreCounter.target;
	}
	
	public ArrayList GetAchievements() {
		return achievements;
	}
	
	public void Init(Transform transform, GUIController guiController_) {
		guiController = guiController_;
		// The label takes the placement of the GameUI title, which is then destroyed.
		totalScoreTextMesh = transform.Find("TotalScore").GetComponent<Text2D>();
		Transform title = transform.Find("GameUI/TotalScoreText");
		totalScoreTextMesh.transform.position = title.position;
		totalScoreTextMesh.transform.rotation = title.rotation;
		MonoBehaviour.Destroy(title.gameObject);

		characterBlend = character.GetComponent<MaterialBlendController>();
		animationController = character.GetComponent<AnimationController>();

		skeletonRoot = character.transform.Find("CATRigPelvis");
		if (skeletonRoot == null) {
			Debug.LogError("Coudn't find skeleton root");
		}

		// The torso subtree leaves out the two named arm nodes and everything below them; the head
		// subtree skips nothing.
		skeletonAll = CollectHierarchy(skeletonRoot, skeletonRoot.name, null);
		skeletonTorso = CollectHierarchy(skeletonRoot, "CATRigHub002",
										 new string[] { "CATRigLArm2", "CATRigRArm2" });
		skeletonHead = CollectHierarchy(skeletonRoot, "CATRigNeck", new string[] {});

		AnimationScores.SetupIntervals();
	}
		
	public void Update() {
		scoreCounter.Update();
		int score = (int)scoreCounter.value;

		if (score != lastScore) {
			totalScoreTextMesh.text = "$" + score;
			lastScore = score;
		}
	}
	
	public void TakeShot() {
		UpdateValue(CalculateShotValue());
	}
	
	static Transform[] CollectHierarchy(Transform root, string rootName, string[] skipNodes) {
		// The walk is depth-first, so element 0 of the result is the found node, and
		// CalculateBodyPartShotValue measures distance from it.
		root = FindNode(root, rootName);
		if (root == null) {
			Debug.LogError("Failed to find node by name " + rootName);
		}
		ArrayList nodes = new ArrayList();
		CollectHierarchy(root, skipNodes, nodes);
		Transform[] res = new Transform[nodes.Count];
		for (int i = 0; i < res.Length; ++i) {
			res[i] = (Transform)nodes[i];
		}
		return res;
	}
	
	/// <summary>
	/// Preorder walk; a node whose name is in skipNodes is dropped together with its whole subtree.
	/// </summary>
	static void CollectHierarchy(Transform node, string[] skipNodes, ArrayList nodes) {
		if (skipNodes != null) {
			foreach (string skipNode in skipNodes) {
				if (node.name == skipNode) {
					return;
				}
			}
		}

		nodes.Add(node);
		foreach (Transform child in node) {
			CollectHierarchy(child, skipNodes, nodes);
		}
	}
	
	static Transform FindNode(Transform node, string nodeName) {
		if (node.name == nodeName) {
			return node;
		}
		foreach (Transform child in node) {
			Transform res = FindNode(child, nodeName);
			if (res != null) {
				return res;
			}
		}
		return null;
	}
	
	static bool IsVisibleNode(Camera camera, Transform t) {
		Vector3 pos = camera.WorldToViewportPoint(t.position);
		
		// Viewport x and y run from 0 to 1 across the screen, and z is depth in front of the
		// camera. A joint exactly on an edge counts as hidden, and only joint positions are
		// tested, not the mesh.
		return pos.z > 0.0f && pos.x > 0.0f && pos.x < 1.0f && pos.y > 0.0f && pos.y < 1.0f;
	}
	
	static bool IsVisibleAllHierarchy(Camera camera, Transform[] nodes) {
		foreach (Transform node in nodes) {
			if (!IsVisibleNode(camera, node)) {
				return false;
			}
		}
		return true;
	}
	
	static bool IsVisibleAnyHierarchy(Camera camera, Transform[] nodes) {
		foreach (Transform node in nodes) {
			if (IsVisibleNode(camera, node)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The box is in viewport space with z included, grown from the first joint. With no joints it
	/// logs an error and returns a zero box.
	/// </summary>
	static Bounds GetHierarchyScreenBounds(Camera camera, Transform[] nodes) {
		bool first = true;
		Bounds res = new Bounds(Vector3.zero, Vector3.zero);
		foreach (Transform node in nodes) {
			Vector3 pos = camera.WorldToViewportPoint(node.position);
			if (first) {
				res = new Bounds(pos, Vector3.zero);
				first = false;
			} else {
				res.Encapsulate(pos);
			}
		}
		
		if (first) {
			Debug.LogError("Empty body part?");
		}
		
		return res;
	}
	
	/// <summary>
	/// Returns from at t = 0 and to at t = 1 whichever is larger, with the curve flat near the
	/// smaller end: Exp(2000, 30, 0.5) becomes ExpDirect(30, 2000, 0.5) = 30 + 0.25*1970 = 522.5.
	/// </summary>
	static float Exp(float from, float to, float t) {
		if (to < from) {
			t = 1 - t;
			float tmp = from;
			from = to;
			to = tmp;
		}

		return ExpDirect(from, to, t);
	}
	
	/// <summary>
	/// Quadratic ease-in; t is clamped, so the result stays between from and to.
	/// </summary>
	static float ExpDirect(float from, float to, float t) {
		t = Mathf.Clamp(t, 0, 1);
		t = t * t;
		t = Mathf.Lerp(from, to, t);
		
		return t;
	}

	static float ExpSymmetry(float from, float to, float t, float maxT) {
		float tLength = Mathf.Min(maxT, 1.0f - maxT);
		return ExpSymmetry(from, to, t, maxT, tLength);
	}
	
	/// <summary>
	/// Peaks at to when t equals maxT and falls to from once t is tLength or more away:
	/// ExpSymmetry(5, 100, 0.3, 0.5, 0.4) gives f = 0.5 and 5 + 0.25*95 = 28.75.
	/// </summary>
	static float ExpSymmetry(float from, float to, float t, float maxT, float tLength) {
		float f = Mathf.Abs((t - maxT) / tLength);
		
		return ExpDirect(from, to, 1.0f - f);
	}

	static ScoreInfo ScoreValue(string name, float value) {
		return new ScoreInfo(name, value);
	}

	static ScoreInfo ScoreFactor(string name, float factor) {
		return new ScoreInfo(name, 0.0f, factor);
	}
	
	static float BorderFactor(float min, float max, float border) {
		// Larger of the two margins to the viewport edges on this axis, as a share of the border
		// width; below 1.0 the part fills the frame on this axis, closer than the border on both sides.
		return  Mathf.Max(min, 1.0f - max) / border;
	}
	
	/// <summary>
	/// Adds a distance entry, a 5-point body-part entry and optional centered and frame-fit
	/// multipliers, but only when every joint of the part is on screen. Otherwise it adds nothing
	/// and returns false, so the caller can try a smaller part.
	/// </summary>
	bool CalculateBodyPartShotValue(ArrayList values, Transform[] bodyPart, string bodyPartName,
					 float closeShotDistance, float closeShotScoreMin, float closeShotScoreMax,
					 float longShotDistance, float longShotRange, 
					 float longShotScoreMin, float longShotScoreMax,
					 float midShotScore, bool isStandState) {
			
		if (!IsVisibleAllHierarchy(mainCamera, bodyPart)) {
			return false;
		}
		
		// calculate distance
		Vector3 diff = bodyPart[0].position - mainCamera.transform.position;
		float distance = diff.magnitude;
		
		float closeShot = distance / closeShotDistance;
		// longShot is positive only past longShotDistance and caps at 1. For the full body (10,
		// 50, 20..500), 35 units gives 0.5, and 20 + 0.25*480 = 140.
		float longShot = Mathf.Min((distance - longShotDistance) / longShotRange, 1.0f);

		if (longShot > 0.0f) {	// long
			values.Add(new ScoreInfo(Achievements.kLongShot, Exp(longShotScoreMin, longShotScoreMax, longShot)));
		} else if (closeShot < 1.0f && isStandState) { // close-up
			// Close-ups need the stand state and score highest with the camera on the part: full
			// body at 2 of 4 units gives Exp(2000, 30, 0.5) = 522.
			values.Add(new ScoreInfo(Achievements.kCloseUp, Exp(closeShotScoreMax, closeShotScoreMin, closeShot)));
		} else { // mid-shot
			values.Add(new ScoreInfo(Achievements.kMidShot, midShotScore));
		}
		
		// body part
		values.Add(new ScoreInfo(bodyPartName, 5));
		
		// centered
		Bounds bounds = GetHierarchyScreenBounds(mainCamera, bodyPart);
		Vector3 framingCenterOffset = bounds.center - new Vector3(0.5f, 0.5f, 0);
		framingCenterOffset.z = 0;
		float centerOffset = framingCenterOffset.magnitude;
		// A centre offset of 0 gives a factor of 2.0 and 0.05 gives 1.4; at 0.1 or more no factor
		// is added.
		if (centerOffset < 0.1f) {
			values.Add(ScoreFactor(Achievements.kCentered, ExpSymmetry(1.2f, 2.0f, centerOffset, 0, 0.1f)));
		}
		
		// frame fit
		float minFramingBorder = 0.15f;
		float framingBorderFactor = Mathf.Min(BorderFactor(bounds.min.x, bounds.max.x, minFramingBorder),
				                               BorderFactor(bounds.min.y, bounds.max.y, minFramingBorder));
		// Example: x margins of 0.05 and 0.1 give 0.1/0.15 = 0.667, so the factor is 1.5 + 0.333^2
		// = 1.61 unless y is tighter.
		if (framingBorderFactor < 1.0f) {
			values.Add(ScoreFactor(Achievements.kFramefit, ExpDirect(1.5f, 2.5f, 1.0f - framingBorderFactor)));
		}
		
		return true;
	}
	
	ArrayList CalculateShotValue() {
		ArrayList values = new ArrayList();
		
		// noise
		if (guiController.IsNoiseActive()) {
			// 0.2 truncates to value 0, so this entry adds no points, yet it is still recorded and
			// keeps the Picture fallback from firing.
			values.Add(new ScoreInfo(Achievements.kNoise, 0.2f));
		}
		
		// visibility
		float markerVisibility = characterBlend.GetVisibilityAlpha();
		// A marker or off-screen penalty ends scoring for the shot; only the noise entry can
		// accompany it.
		if (markerVisibility < 0.1f) {
			values.Add(new ScoreInfo(Achievements.kMarkerOff, -10));
		} else if (!IsVisibleAnyHierarchy(mainCamera, skeletonAll)) {
			values.Add(new ScoreInfo(Achievements.kCharacterOffScreen, -20));
		} else {
			if (markerVisibility < 0.9f) {
				// Fading scores most at half visibility: 100 at 0.5, falling to 5 at 0.1 or 0.9.
				values.Add(new ScoreInfo(Achievements.kFading, ExpSymmetry(5, 100, markerVisibility, 0.5f, 0.4f)));
			} else {
				float morphFactor = characterBlend.GetMorphFactor();
				if (morphFactor > 0.1f && morphFactor < 0.9f) {
					values.Add(new ScoreInfo(Achievements.kMorphing, ExpSymmetry(5, 100, morphFactor, 0.5f, 0.4f)));
				}
			}

			eGameState state = animationController.GetState();
			bool standState = state == eGameState.Stand;
			// The empty bodies form a cascade: full body, then torso, then head, and only the
			// first part fully in view adds entries.
			if (CalculateBodyPartShotValue(values, skeletonAll, Achievements.kBodyPartFullBody,
						   4, 30, 2000, 10, 50, 20, 500, 3, standState)) {
			} else if (CalculateBodyPartShotValue(values, skeletonTorso, Achievements.kBodyPartTorso,
						   3, 20, 1000, 10, 50, 50, 1000, 2, standState)) {
			} else if (CalculateBodyPartShotValue(values, skeletonHead, Achievements.kBodyPartFace,
						   2, 20, 1000, 10, 50, 5, 100, 1, standState)) {
			} 
			
			if (state == eGameState.Fall) {
				// Worth 100 at the start of the fall, dropping to 5 once the state time reaches 2.
				values.Add(new ScoreInfo(Achievements.kFall, ExpDirect(100, 5, characterStateController.GetGameStateTime() / 2.0f)));
			} else if (state == eGameState.Hang) {
				if (!animationController.AreBothHandsConnected()) {
					values.Add(new ScoreInfo(Achievements.kHangOneHand, 20));
				} else {
					values.Add(new ScoreInfo(Achievements.kHang, 1)); 
				}
			} else if (state == eGameState.Punch) {
				// Grows from 30 to 200, reaching its maximum at a state time of 0.5.
				values.Add(new ScoreInfo(Achievements.kPunch, ExpDirect(30, 200, characterStateController.GetGameStateTime() * 2)));
			} else {
				float animationScoreFactor = animationController.GetScoreFactor();
						
				CalculateValueForAnimations(character.animation, values, animationScoreFactor);
			}
			
			// glasses are broken
			float camHealth = guiController.GetCameraHealth();
			if (camHealth < 1.0f) {
				// A multiplier below 1 cuts every positive value in the shot; a health of 0.5
				// gives 0.075.
				values.Add(new ScoreInfo(Achievements.kBrokenLensesPhoto, 0, Mathf.Lerp(0.05f, 0.1f, camHealth)));
			}

			float lookAtCamera = characterStateController.GetLookAtCameraFactor();
			if (lookAtCamera > 0.5f) {
				values.Add(new ScoreInfo(Achievements.kEyeContact, ExpDirect(3, 10, lookAtCamera)));
			}
			
			float fromBack = Vector3.Dot(character.transform.forward, mainCamera.transform.forward);
			// A dot product above 0.7 means both point the same way within about 45 degrees, so
			// the camera sees the character's back.
			if (fromBack > 0.7f) {
				values.Add(new ScoreInfo(Achievements.kFromBack, 0 , 0.2f));
			}
			
			float fromAbove = Vector3.Dot(-character.transform.up, mainCamera.transform.forward);
			if (fromAbove > 0.7f) {
				values.Add(new ScoreInfo(Achievements.kFromAbove, 1));
			}
			
			GameObject[] cups = GameObject.FindGameObjectsWithTag("FlyingCup");
			foreach (GameObject cup in cups) {
				Vector3 cupPos = cup.transform.position;
				Vector3 cupScreenPos = mainCamera.camera.WorldToViewportPoint(cupPos);
				// Cups count only inside the central 80% of the view and within 7 units. Proximity
				// is 0 from 3 units on, which scores 5, while 1.5 units scores 5 + 0.25*55 =
				// 18.75.
				if (cupScreenPos.x > 0.1f && cupScreenPos.x < 0.9f && cupScreenPos.y > 0.1f && cupScreenPos.y < 0.9f) {
					Vector3 diff = mainCamera.transform.position - cupPos;
					float distance = diff.magnitude;
					if (distance < 7.0f) {
						float proximity = 1.0f - Mathf.Min(distance / 3.0f, 1);
						values.Add(new ScoreInfo(Achievements.kFlyingCup, ExpDirect(5, 60, proximity)));
					}
				}
			}

			if (values.Count == 0) {
				// Reached only when no earlier rule added an entry.
				values.Add(new ScoreInfo(Achievements.kPicture, 1));
			}
		}

		return values;
	}
	
	/// <summary>
	/// Each enabled state except the two hit states scores at most once. The first interval
	/// strictly containing normalizedTime yields Lerp(minScore, maxScore, animationScoreFactor)
	/// times the state's weight, kept only if it is at least 1.
	/// </summary>
	static void CalculateValueForAnimations(Animation anim, ArrayList values, float animationScoreFactor) {
		foreach (AnimationState state in anim) {
			if (state.enabled) {
				if (state.name == "HitDeltaV" || state.name == "HitDelta") {
					continue;
				}
				
				AnimationScore score;
				if (!AnimationScores.kAnimationScores.TryGetValue(state.name, out score)) {
					Debug.LogError("Couldn't find AnimationScore for AnimationState " + state.name);
					// An unknown state name stops the whole scan, but entries already added
					// remain.
					return;
				}
				
				float local_t = state.normalizedTime;
				foreach (AnimationScore.Interval interval in score.intervals) {
					if (local_t > interval.start && local_t < interval.end) {
						float fullValue = Mathf.Lerp(score.minScore, score.maxScore, animationScoreFactor);
						fullValue *= state.weight;
						if (fullValue >= 1) {
							values.Add(new ScoreInfo(interval.name, fullValue));
						}
						break;
					}
				}
			}
		}
	}
	
	void UpdateValue(ArrayList values) {
		foreach (ScoreInfo info in values) {
			bool found = false;
			// Names are compared as strings, so a name repeated within one shot keeps only its
			// first entry.
			foreach (ScoreInfo achievement in achievements) {
				if (info.info == achievement.info) {
					found = true;
					break;
				}
			}
			
			if (!found) {
				achievements.Add(info);
			}
		}
		
		lastShotInfo = new ShotInfo(values);

		scoreCounter.target += lastShotInfo.totalValue;
		// Speed is set to the remaining gap, at least 1, each time a shot changes the target.
		scoreCounter.speed = Mathf.Max(1, Mathf.Abs(scoreCounter.target - scoreCounter.value));
	}

	void UpdateValue(ScoreInfo si) {
		ArrayList values = new ArrayList();
		values.Add(si);

		UpdateValue(values);
	}

	public void ScoreBrokenLenses(bool firstHit, float cameraDamage) {
		// cameraDamage picks a point in each range, and negating the amount keeps shot multipliers
		// from ever scaling it.
		float value = firstHit ? Mathf.Lerp(200.0f, 400.0f, cameraDamage) : Mathf.Lerp(5.0f, 200.0f, cameraDamage);
		UpdateValue(new ScoreInfo(Achievements.kBrokenLenses, -value));
	}

	public void ScoreBrokenCamera() {
		UpdateValue(new ScoreInfo(Achievements.kBrokenCamera, -400));
	}

	public void ScoreCameraBodyScratches() {
		UpdateValue(new ScoreInfo(Achievements.kCameraBodyScratches, -Rand.RandFloat(5, 20)));
	}

	public void ScoreInstantDeath() {
		UpdateValue(new ScoreInfo(Achievements.kInstantDeath, -Rand.RandFloat(5, 20)));
	}
}
