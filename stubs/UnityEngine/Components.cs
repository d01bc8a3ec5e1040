// Plain stand-in for the engine (UnityEngine): sound and physics components. Nothing is played and
// no physics is simulated; the components keep the settings the scripts give them.
namespace UnityEngine
{
	public class AudioClip : Object {}

	public class AudioSource : Behaviour
	{
		public float volume { get; set; } = 1;

		public void Play() {}
		public void PlayOneShot(AudioClip clip, float volumeScale) {}
	}

	public enum ForceMode { Impulse }

	public enum CollisionDetectionMode { Discrete, Continuous }

	public enum PrimitiveType { Plane }

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }

		public void AddForce(Vector3 force, ForceMode mode) {}
		public void WakeUp() {}
	}

	public struct SoftJointLimit
	{
		public float limit;
	}

	public class CharacterJoint : Component
	{
		public SoftJointLimit swing1Limit { get; set; }
		public SoftJointLimit swing2Limit { get; set; }
	}

	public class Collider : Component {}

	public class SphereCollider : Collider {}

	public class BoxCollider : Collider {}
}
