// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI), not rebuilt: the members that the
// scripts call, and Engine, the engine's own loop for the host to drive. Sound is a device: a clip
// that starts while the listener is not muted prints "sound: NAME".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		public virtual string name { get; set; }

		// Copies a GameObject, children and components, into the scene; the copy refers to itself.
		public static Object Instantiate(Object original)
		{
			var copies = new Dictionary<Object, Object>();
			Copy((GameObject)original, copies);
			foreach (Object copy in copies.Values)
			{
				for (Type type = copy.GetType(); type != null; type = type.BaseType)
					foreach (FieldInfo field in type.GetFields(Members | BindingFlags.DeclaredOnly))
						field.SetValue(copy, Remap(field.GetValue(copy), copies));
				if (copy is GameObject gameObject)
					Engine.scene.Add(gameObject);
			}
			GameObject root = (GameObject)copies[original];
			root.SetActive(true);
			return root;
		}

		static void Copy(GameObject original, Dictionary<Object, Object> copies)
		{
			copies[original] = (Object)original.MemberwiseClone();
			foreach (Component component in original.components)
				copies[component] = (Object)component.MemberwiseClone();
			foreach (Transform child in original.transform.children)
				Copy(child.gameObject, copies);
		}

		static object Remap(object value, Dictionary<Object, Object> copies)
		{
			if (value is Object o)
				return copies.TryGetValue(o, out Object copy) ? copy : o;
			if (!(value is Object[] array))
				return value;
			array = (Object[])array.Clone();
			for (int i = 0; i < array.Length; i++)
				array[i] = (Object)Remap(array[i], copies);
			return array;
		}

		public static T FindObjectOfType<T>() => Engine.Active<T>().FirstOrDefault();
	}

	public class GameObject : Object
	{
		public string tag;
		public Transform transform;
		internal Component[] components = { };
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.scene.Add(this);
		}

		/// <summary>
		/// Unlike Unity, switching an object on or off sends no OnEnable or OnDisable here.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { gameObject = this };
			components = components.Append(component).ToArray();
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// A tag no object uses gives null here, where Unity throws for a tag that is not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => Engine.scene.FirstOrDefault(g => g.activeSelf && g.tag == tag);
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Behaviour : Component { public bool enabled = true; }

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.timeSinceLevelLoad + time));

		// Calls the named message method, private too, if there is one.
		internal void Send(string message, params object[] args) =>
			GetType().GetMethod(message, Members)?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
	}

	// The engine's own part for the host: build list, level loads, frames, and contacts.
	public static class Engine
	{
		public static string[] levels;
		public static Action<string> makeLevel;
		public static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<(MonoBehaviour behaviour, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();

		internal static IEnumerable<T> Active<T>() => scene.ToArray().Where(g => g.activeSelf).SelectMany(g => g.components.OfType<T>());

		static List<MonoBehaviour> Enabled() => Active<MonoBehaviour>().Where(b => b.enabled).ToList();

		static void Send(string message) => Enabled().ForEach(b => b.Send(message));

		public static void Load(string level)
		{
			// Old objects are dropped without the OnDisable or OnDestroy that Unity would send.
			scene.Clear();
			invokes.Clear();
			Time.timeSinceLevelLoad = 0;
			Application.loadedLevelName = level;
			Application.loadedLevel = Array.IndexOf(levels, level);
			makeLevel(level);
			StartAll();
		}

		// OnEnable, then Start, for each behaviour not yet started, objects made meanwhile too.
		static void StartAll()
		{
			MonoBehaviour behaviour;
			while ((behaviour = Enabled().FirstOrDefault(b => !b.started)) != null)
			{
				behaviour.started = true;
				// No Awake is ever sent, unlike Unity; OnEnable and Start are sent back to back.
				behaviour.Send("OnEnable");
				behaviour.Send("Start");
			}
		}

		public static void Frame()
		{
			StartAll();
			// Every frame lasts 0.02 s, scaled, and runs FixedUpdate once while unpaused; in Unity
			// the frame time varies, and FixedUpdate may run zero or several times.
			Time.deltaTime = 0.02f * Time.timeScale;
			Time.timeSinceLevelLoad += Time.deltaTime;
			if (Time.timeScale > 0)
			{
				Send("FixedUpdate");
				// Bodies only move by their velocity: no gravity, drag or collisions, as Unity
				// would have.
				foreach (Rigidbody body in Active<Rigidbody>().Where(r => !r.isKinematic).ToList())
					body.transform.position += body.velocity * 0.02f;
			}
			Send("Update");
			foreach (var due in invokes.Where(i => i.at <= Time.timeSinceLevelLoad).ToList())
			{
				invokes.Remove(due);
				due.behaviour.Send(due.method);
			}
			Send("LateUpdate");
			Input.down.Clear();
		}

		// Sends a contact with the enabled collider of that name to the body; false if there is none.
		public static bool Contact(GameObject body, string message, string name)
		{
			Collider collider = Active<Collider>().FirstOrDefault(c => c.name == name && c.enabled);
			if (collider == null)
				return false;
			object contact = message == "OnTriggerEnter" ? collider : new Collision { collider = collider };
			body.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Send(message, contact));
			return true;
		}
	}

	public class Transform : Component
	{
		public Transform parent;
		public Transform[] children = { };
		public Vector3 localPosition;
		public Quaternion localRotation;

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
			set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value + parent.position * -1);
		}

		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
		}

		public Vector3 forward => rotation * new Vector3(0, 0, 1);

		public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * new Quaternion { eulerAngles = new Vector3(xAngle, yAngle, zAngle) };

		public Transform GetChild(int index) => children[index];

		public void SetParent(Transform parent)
		{
			this.parent = parent;
			parent.children = parent.children.Append(this).ToArray();
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3();
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public override string ToString() => FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})");
	}

	// The scripts only turn about the vertical axis: Euler angles in degrees are enough.
	public struct Quaternion
	{
		public Vector3 eulerAngles;

		public static Quaternion Inverse(Quaternion q) => new Quaternion { eulerAngles = q.eulerAngles * -1 };
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { eulerAngles = a.eulerAngles + b.eulerAngles };

		/// <summary>
		/// Only the yaw turns a vector here, and rotations combine by adding Euler angles, unlike
		/// Unity's full rotations.
		/// </summary>
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			double yaw = q.eulerAngles.y * Math.PI / 180;
			float cos = (float)Math.Cos(yaw), sin = (float)Math.Sin(yaw);
			return new Vector3(v.x * cos + v.z * sin, v.y, v.z * cos - v.x * sin);
		}
	}

	public static class Mathf
	{
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
		public static float Abs(float f) => Math.Abs(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
	}

	public class AnimationCurve
	{
		float timeStart, valueStart, timeEnd, valueEnd;

		// A line between two keys, held at the ends.
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };

		public float Evaluate(float time) => Mathf.Lerp(valueStart, valueEnd, (time - timeStart) / (timeEnd - timeStart));
	}

	public static class Time { public static float deltaTime, timeScale = 1, timeSinceLevelLoad; }

	public enum KeyCode { Escape, Space }

	// Keys and axes as the host sets them; a key press lasts one frame.
	public static class Input
	{
		public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
	}

	public static class Application
	{
		public static string loadedLevelName;
		public static int loadedLevel;

		public static void LoadLevel(string name) => Engine.Load(name);
		public static void LoadLevel(int index) => Engine.Load(Engine.levels[index]);
		public static void LoadLevelAsync(string levelName) => Engine.Load(levelName);
	}

	// Kept in memory for the process.
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, float> prefs = new Dictionary<string, float>();

		public static float GetFloat(string key, float defaultValue = 0) => prefs.TryGetValue(key, out float value) ? value : defaultValue;
		public static int GetInt(string key, int defaultValue = 0) => (int)GetFloat(key, defaultValue);
		public static void SetFloat(string key, float value) => prefs[key] = value;
		public static void SetInt(string key, int value) => prefs[key] = value;
		public static void DeleteAll() => prefs.Clear();
	}

	public static class Debug { public static void Log(object message) => Console.WriteLine("log: " + message); }

	public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

	public enum ForceMode { VelocityChange }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity, centerOfMass;
		public bool isKinematic;

		public void AddForce(Vector3 force, ForceMode mode) => velocity += isKinematic ? Vector3.zero : force;
	}

	public class Collider : Behaviour { }

	public class WheelCollider : Collider
	{
		public float motorTorque, brakeTorque, steerAngle;
		/// <summary>
		/// Stays true unless set, where Unity reports whether the wheel touches the ground.
		/// </summary>
		public bool isGrounded = true;

		public void GetWorldPose(out Vector3 pos, out Quaternion quat)
		{
			pos = transform.position;
			quat = transform.rotation;
		}
	}

	public class Collision { public Collider collider; }

	public class Camera : Component
	{
		public float fieldOfView = 60;

		/// <summary>
		/// Throws when no active object is tagged MainCamera, where Unity returns null.
		/// </summary>
		public static Camera main => GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
	}

	public class ParticleSystem : Component { public bool enableEmission; }

	public class AudioClip : Object { }

	public class AudioSource : Component
	{
		public AudioClip clip;
		public float pitch = 1;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			// isPlaying stays true until Stop, where Unity clears it when a clip that does not
			// loop ends.
			PlayOneShot(clip);
		}

		public void Stop() => isPlaying = false;

		public void PlayOneShot(AudioClip clip)
		{
			if (AudioListener.volume > 0)
				Console.WriteLine("sound: " + clip.name);
		}
	}

	public static class AudioListener { public static float volume = 1; }
}

namespace UnityEngine.UI
{
	public class Text : Component { public string text = ""; }

	public class Image : Component { public float fillAmount; }
}
