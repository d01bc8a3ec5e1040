/*
 * Holds a score range and named achievement intervals for each animation clip, keyed by clip name.
 * SetupIntervals rebuilds the static dictionary and registers each clip through AddAnimationScore.
 * AddAnimationScore converts interval bounds from absolute frame numbers to fractions of the
 * clip's frame span. kAnimationScores stays null until SetupIntervals has run, so it must be
 * called before any lookup.
 */
using System.Collections.Generic;

public struct AnimationScore
{
	public struct Interval
	{
		public string name;
		public float start;
		public float end;

		public Interval(string name, float start, float end)
		{
			this.name = name;
			this.start = start;
			this.end = end;
		}
	}

	/// <summary>
	/// These are filled from the integer score arguments of AddAnimationScore.
	/// </summary>
	public float minScore;
	public float maxScore;
	public Interval[] intervals;
}


public class AnimationScores
{
	public static Dictionary<string, AnimationScore> kAnimationScores;

	/// <summary>
	/// A negative start becomes 0 and a negative end becomes 1, meaning the clip edge. Other bounds
	/// become (frame - startFrame) / (endFrame - startFrame). For RunJump1 (frames 1200 to 1240,
	/// length 40), Sprint ending at 1225 gives 0.625, and Flying from 1225 to -1 gives 0.625 to 1.
	/// </summary>
	private static void AddAnimationScore(string name, int minScore, int maxScore, int startFrame, int endFrame, AnimationScore.Interval[] intervals)
	{
		if (intervals == null) {
			// A null list is replaced by an empty array, so clips without achievements still get
			// an entry.
			intervals = new AnimationScore.Interval[0]{};
		}

		AnimationScore score;
		score.minScore = minScore;
		score.maxScore = maxScore;

		float length = endFrame - startFrame;
		for (int i = 0; i < intervals.Length; ++i) {
			// Interval is a struct, so the loop edits a copy and writes it back; the caller's
			// array is changed in place.
			AnimationScore.Interval interval = intervals[i];
			interval.start = interval.start < 0 ? 0 : (interval.start - startFrame) / length;
			interval.end = interval.end < 0 ? 1 : (interval.end - startFrame) / length;
			intervals[i] = interval;
		}

		score.intervals = intervals;

		// Dictionary.Add throws if the name is already present, so each clip name may be
		// registered only once per setup.
		kAnimationScores.Add(name, score);
	}

	public static void SetupIntervals()
	{
		// A fresh dictionary is made on each call, so running setup again does not hit duplicate
		// keys.
		kAnimationScores = new Dictionary<string, AnimationScore>();
		AddAnimationScore("StandIdle", 1, 1, 6, 69, null);
		AddAnimationScore("StandIdle2", 1, 15, 75, 240, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kTeaTime, 148, 205),
			new AnimationScore.Interval(Achievements.kJustChilling, -1, -1)
		});
		AddAnimationScore("RunJump1", 10, 50, 1200, 1240, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kSprint, -1, 1225),
			new AnimationScore.Interval(Achievements.kInAir, 1225, -1)
		});
		AddAnimationScore("RunJump2", 10, 30, 1270, 1325, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kSprint, -1, 1297),
			new AnimationScore.Interval(Achievements.kInAir, 1297, -1)
		});
		AddAnimationScore("RunJump3", 10, 50, 1360, 1435, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kSprint, -1, 1405),
			new AnimationScore.Interval(Achievements.kInAir, 1405, -1)
		});
		AddAnimationScore("JumpUp", 1, 7, 400, 480, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kExercise, -1, -1)
		});
		AddAnimationScore("JumpUpOneHand", 1, 15, 505, 600, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kExercise, -1, -1)
		});
		AddAnimationScore("SitIdle", 1, 1, 606, 681, null);
		AddAnimationScore("SitIdle2", 1, 5, 688, 860, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kCuriosity, 705, -1)
		});
		AddAnimationScore("Hit", 10, 100, 870, 916, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kViolence, -1, -1)
		});
		AddAnimationScore("CupThrow", 10, 30, 920, 1100, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kAnger, 935, 980),
			new AnimationScore.Interval(Achievements.kAimAndShoot, 980, 1000)
		});
		AddAnimationScore("JumpBack", 1, 70, 1490, 1620, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kLookBack, -1, 1533),
			new AnimationScore.Interval(Achievements.kInAir, 1560, 1576),
			new AnimationScore.Interval(Achievements.kLanding, 1576, -1)
		});
		AddAnimationScore("SitIdle3", 1, 5, 1650, 1750, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kItchyHead, 1660, 1722)
		});
		AddAnimationScore("StandIdle3", 1, 15, 1800, 1900, new AnimationScore.Interval[]{
			new AnimationScore.Interval(Achievements.kAnger, 1815, 1834),
			new AnimationScore.Interval(Achievements.kCutThroat, 1834, 1870)
		});
	}
}
