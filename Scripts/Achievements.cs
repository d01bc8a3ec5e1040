/*
 * Builds a registry of achievement names. Each static field calls Add, which appends the display
 * name to a shared list and returns that same string, so the field value is also the key other
 * code uses; AnimationScores labels its intervals with these fields. Static initializers run in
 * textual order, so the list holds the names in declaration order.
 */
using System.Collections;

public class Achievements
{
	/// <summary>
	/// This field must stay declared above every Add call. Static initializers run top to bottom,
	/// and a list initialized after them would still be null when Add first touches it.
	/// </summary>
	public static ArrayList achievements = new ArrayList();
	public static string kTeaTime = Add("Tea-time");
	public static string kJustChilling = Add("Just chilling");
	public static string kSprint = Add("Sprint");
	public static string kInAir = Add("Flying");
	public static string kExercise = Add("Exercise");
	public static string kCuriosity = Add("Curiosity");
	public static string kViolence = Add("Violence");
	public static string kLookBack = Add("Look-back");
	public static string kLanding = Add("Safe landing");
	public static string kItchyHead = Add("Itchy head");
	public static string kAnger = Add("Anger");
	public static string kCutThroat = Add("Cut throat");
	public static string kAimAndShoot = Add("Aim&shoot");
	public static string kHang = Add("Just hanging around");
	public static string kHangOneHand = Add("The other left");
	public static string kFall = Add("The fall");
	public static string kPunch = Add("Close encounter");
	public static string kBodyPartFullBody = Add("Full body");
	public static string kBodyPartTorso = Add("Upper body");
	public static string kBodyPartFace = Add("Headshot");
	public static string kLongShot = Add("Long shot");
	public static string kMidShot = Add("Mid-shot");
	public static string kCloseUp = Add("Close-up");
	public static string kMarkerOff = Add("Where is it?");
	public static string kFading = Add("Fading");
	public static string kMorphing = Add("Morphing");
	public static string kCharacterOffScreen = Add("Can't see it");
	public static string kBrokenLensesPhoto = Add("Photo with broken lenses");
	public static string kPicture = Add("Just a picture");
	public static string kBrokenLenses = Add("Broken lenses");
	public static string kBrokenCamera = Add("Broken camera");
	public static string kInstantDeath = Add("Knock-down");
	public static string kCameraBodyScratches = Add("Camera scratches");
	public static string kCentered = Add("Centered");
	public static string kFramefit = Add("Frame-fit");
	public static string kEyeContact = Add("Eye contact");
	public static string kFromBack = Add("Sneaking from behind?");
	public static string kFromAbove = Add("Sneaking from above?");
	public static string kFlyingCup = Add("Flying object");
	public static string kNoise = Add("Static noise");


	/// <summary>
	/// There is no duplicate check, so registering the same name twice puts it in the list twice.
	/// </summary>
	private static string Add(string name)
	{
		achievements.Add(name);
		return name;
	}
}
