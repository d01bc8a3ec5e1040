// Plain stand-in for the engine (UnityEngine): the object model. Objects, game objects with their
// components, and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get => objectName; set => objectName = value; }

		static bool IsNull(Object o) => (object)o == null || o.destroyed;

		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();

		internal Object ShallowCopy() => (Object)MemberwiseClone();

		public static Object Instantiate(Object original) => Engine.Instantiate(original, null, Quaternion.identity);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Instantiate(original, position, rotation);
		public static void Destroy(Object obj) => Engine.Destroy(obj);

		public static Object[] FindObjectsOfType(Type type) =>
			Engine.LevelObjects().Where(go => go.active).SelectMany(go => go.components).Where(type.IsInstanceOfType).ToArray();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool isAsset;

		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject() : this("New Game Object") {}

		public GameObject(string name)
		{
			this.name = name;
			Engine.Register(this);
			AddComponent(typeof(Transform));
		}

		public Transform transform => (Transform)components[0];
		public Renderer renderer => GetComponent<Renderer>();
		public Animation animation => GetComponent<Animation>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Camera camera => GetComponent<Camera>();

		public bool active {
			get => activeSelf;
			set {
				activeSelf = value;
				if (value) {
					Engine.Awaken(this);
				}
			}
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform) {
				child.gameObject.SetActiveRecursively(state);
			}
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			Collect(this, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found) where T : Component
		{
			// Only the object's own flag is checked and its children are still visited, so
			// components under an inactive parent are collected; Unity's GetComponentsInChildren
			// without includeInactive skips every object that is not active in the hierarchy.
			if (go.activeSelf) {
				found.AddRange(go.components.OfType<T>());
			}
			foreach (Transform child in go.transform) {
				Collect(child.gameObject, found);
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			Engine.Awaken(this);
			return c;
		}

		/// <summary>
		/// A tag that matches no active object gives null here, even when that tag has never been
		/// defined; Unity throws an exception for an undefined tag.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

		public static GameObject[] FindGameObjectsWithTag(string tag) =>
			Engine.LevelObjects().Where(go => go.active && go.tag == tag).ToArray();

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			// Every primitive type gets this same flat 10 by 10 square of four vertices and no
			// collider, whereas Unity builds a distinct mesh for each type and attaches a matching
			// collider.
			mesh.vertices = new Vector3[] { new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(5, 0, 5), new Vector3(-5, 0, 5) };
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			return go;
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject => owner;
		public Transform transform => owner.transform;
		public override string name { get => owner.name; set => owner.name = value; }
		public Renderer renderer => owner.renderer;
		public Animation animation => owner.animation;
		public AudioSource audio => owner.audio;
		public Camera camera => owner.camera;

		public Component GetComponent(Type type) => owner.GetComponent(type);
		public T GetComponent<T>() where T : Component => owner.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() where T : Component => owner.GetComponentsInChildren<T>();
		public void SetActiveRecursively(bool state) => owner.SetActiveRecursively(state);

		internal virtual void OnCloned() {}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public static void print(object message) => Debug.Log(message);

		internal override void OnCloned()
		{
			awoken = false;
			started = false;
		}
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Vector3 localEulerAngles {
			get => localRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		public Transform parent {
			get => parentTransform;
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				SetParentKeepingLocal(value);
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
				rotation = r;
				position = p;
			}
		}

		internal void SetParentKeepingLocal(Transform value)
		{
			parentTransform?.children.Remove(this);
			parentTransform = value;
			value?.children.Add(this);
		}

		Vector3 lossyScale {
			get {
				Vector3 s = localScale;
				for (Transform t = parentTransform; t != null; t = t.parentTransform) {
					s = new Vector3(s.x * t.localScale.x, s.y * t.localScale.y, s.z * t.localScale.z);
				}
				return s;
			}
		}

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position {
			get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
			set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
		}

		public Quaternion rotation {
			get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
			set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/')) {
				t = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
				if (t == null) {
					return null;
				}
			}
			return t;
		}

		public Transform FindChild(string path) => Find(path);

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}
}
