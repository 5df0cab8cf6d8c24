// Stand-in for the Unity engine, a host that these machines lack: only the members that the game,
// the example and the tests call, each doing plainly what the engine does. Engine is the host's
// side of it: the scene's objects and the frames that the example runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		static List<KeyValuePair<float, Action>> timers = new List<KeyValuePair<float, Action>>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// A new scene, as a new start of the program: saved PlayerPrefs are read again.
		public static void Reset() {
			objects.Clear();
			timers.Clear();
			touching.Clear();
			Time.time = 0f;
			PlayerPrefs.prefs = null;
			Social.localUser = new LocalUser();
		}

		public static void Run(float seconds) {
			for(int i = (int)Math.Round(seconds / 0.02f); i > 0; i--) {
				Step();
			}
		}

		public static void Step(float dt = 0.02f) {
			Time.deltaTime = dt;
			Time.time += dt;
			foreach(Component c in Live()) {
				if(!c.awoken) {
					c.awoken = true;
					Send(c, "Awake");
				}
			}
			foreach(Component c in Live()) {
				if(c.awoken && !c.started && On(c)) {
					c.started = true;
					Send(c, "Start");
				}
			}
			Each("FixedUpdate");
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			Collider[] cs = Live().OfType<Collider>().ToArray();
			for(int i = 0; i < cs.Length; i++) {
				for(int j = i + 1; j < cs.Length; j++) {
					// OnTriggerEnter is sent once, when a pair starts to overlap, and needs no
					// rigidbody; no OnTriggerStay or OnTriggerExit follows, unlike Unity.
					if(cs[i].Overlaps(cs[j]) && now.Add((cs[i], cs[j])) && !touching.Contains((cs[i], cs[j]))) {
						cs[i].gameObject.SendMessage("OnTriggerEnter", cs[j]);
						cs[j].gameObject.SendMessage("OnTriggerEnter", cs[i]);
					}
				}
			}
			touching = now;
			Each("Update");
			foreach(KeyValuePair<float, Action> t in timers.ToArray()) {
				if(t.Key <= Time.time + 0.001f) {
					timers.Remove(t);
					t.Value();
				}
			}
			Input.keysDown.Clear();
			Input.touches.Clear();
		}

		internal static Component[] Live() {
			return objects.Where(o => o.activeSelf).SelectMany(o => o.components).ToArray();
		}

		static bool On(Component c) {
			return !(c is Behaviour b) || b.enabled;
		}

		static void Each(string message) {
			foreach(Component c in Live()) {
				if(c.started && On(c)) {
					Send(c, message);
				}
			}
		}

		internal static void After(float seconds, Action action) {
			timers.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
		}

		// A routine goes on until its owner's StopAllCoroutines.
		internal static void Resume(MonoBehaviour owner, int stops, IEnumerator routine) {
			if(owner.stops == stops && routine.MoveNext()) {
				After(routine.Current is WaitForSeconds w ? w.seconds : 0f, () => Resume(owner, stops, routine));
			}
		}

		// Engine messages are found by name, private or not, as Unity does.
		internal static void Send(object target, string message, object value = null) {
			MethodInfo m = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(m != null) {
				m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
		}
	}

	public class Object {
		public string name;

		/// <summary>
		/// The copy gets only the object's own components, each cloned shallowly; child objects are
		/// not copied, unlike Unity, which clones the whole hierarchy.
		/// </summary>
		public static GameObject Instantiate(GameObject original) {
			GameObject copy = new GameObject(original.name);
			copy.components.Clear();
			foreach(Component c in original.components) {
				Component k = (Component)c.MemberwiseClone();
				k.gameObject = copy;
				k.awoken = k.started = false;
				copy.components.Add(k);
			}
			copy.transform = copy.GetComponent<Transform>();
			copy.SetActive(original.activeSelf);
			return copy;
		}

		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
			GameObject copy = Instantiate(original);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		public static void Destroy(GameObject obj, float t) {
			// The object just leaves the scene after t seconds and gets no OnDestroy, unlike
			// Unity.
			Engine.After(t, () => Engine.objects.Remove(obj));
		}

		public static T[] FindObjectsOfType<T>() {
			return Engine.Live().OfType<T>().ToArray();
		}
	}

	public class GameObject : Object {
		public Transform transform;
		internal List<Component> components = new List<Component>();
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		/// <summary>
		/// Only the flag changes: no OnEnable or OnDisable is sent and child objects keep running,
		/// unlike Unity.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component, new() {
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public void SendMessage(string message, object value = null) {
			foreach(Component c in components.ToArray()) {
				Engine.Send(c, message, value);
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		internal bool awoken, started;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component {
		bool on = true;

		// Turning a behaviour on calls its OnEnable, once per change.
		public bool enabled {
			get { return on; }
			// A behaviour that is enabled from the start never gets OnEnable here, and turning one
			// off sends no OnDisable, both unlike Unity.
			set {
				bool was = on;
				on = value;
				if(on && !was) {
					Engine.Send(this, "OnEnable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		public void Invoke(string method, float time) { Engine.After(time, () => Engine.Send(this, method)); }
		internal int stops;
		public void StartCoroutine(IEnumerator routine) { Engine.Resume(this, stops, routine); }
		public void StopAllCoroutines() { stops++; }
		public static void print(object message) { Debug.Log(message); }
	}

	// Positions are kept relative to the parent, so children move with it. No rotation or scale.
	public class Transform : Component {
		public Transform parent;
		public Vector3 localPosition;
		public Quaternion rotation = Quaternion.identity;

		public Vector3 position {
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 world = position;
			parent = p;
			if(worldPositionStays) {
				position = world;
			}
		}

		public Vector3 TransformPoint(Vector3 p) { return position + p; }
		public void Translate(float x, float y, float z) { localPosition += new Vector3(x, y, z); }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
		public void Set(float x, float y, float z) { this = new Vector3(x, y, z); }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static bool operator ==(Vector3 a, Vector3 b) { return Distance(a, b) < 1e-5f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Vector3 v && this == v; }
		public override int GetHashCode() { return 0; }
		public static float Distance(Vector3 a, Vector3 b) { Vector3 d = a - b; return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * Mathf.Clamp01(t); }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }
		public static bool operator ==(Quaternion a, Quaternion b) { return Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) + Math.Abs(a.z - b.z) + Math.Abs(a.w - b.w) < 1e-5f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
		public override bool Equals(object o) { return o is Quaternion q && this == q; }
		public override int GetHashCode() { return 0; }

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			return new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
		}
	}

	public struct Bounds {
		public Vector3 center, extents;
	}

	public static class Mathf {
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Clamp01(float f) { return Math.Max(0f, Math.Min(1f, f)); }
	}

	public static class Random {
		static System.Random random = new System.Random();
		public static float value { get { return (float)random.NextDouble(); } }
	}

	public static class Time {
		public static float deltaTime, time;
	}

	public static class Screen {
		public static bool fullScreen;
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	// Kept in one file, "key<TAB>value" a line, written at each change.
	public static class PlayerPrefs {
		static string file = "PlayerPrefs.txt";
		internal static Dictionary<string, string> prefs;

		public static string path { get { return file; } set { file = value; prefs = null; } }

		static Dictionary<string, string> Prefs() {
			if(prefs == null) {
				prefs = new Dictionary<string, string>();
				foreach(string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0]) {
					string[] kv = line.Split('\t');
					prefs[kv[0]] = kv[1];
				}
			}
			return prefs;
		}

		static void Set(string key, string value) {
			Prefs()[key] = value;
			File.WriteAllLines(file, prefs.Select(kv => kv.Key + "\t" + kv.Value));
		}

		public static void SetInt(string key, int value) { Set(key, value.ToString()); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return Prefs().TryGetValue(key, out string v) ? int.Parse(v) : 0; }
		public static string GetString(string key) { return Prefs().TryGetValue(key, out string v) ? v : ""; }
	}

	public enum KeyCode { A, Space, LeftArrow, RightArrow }
	public enum TouchPhase { Began, Moved, Ended }

	public struct Touch {
		public TouchPhase phase;
		public Vector2 deltaPosition;
	}

	// The host sets the keys pressed and the touches of the next frame. There is no mouse.
	public static class Input {
		public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static List<Touch> touches = new List<Touch>();
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int i) { return touches[i]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		/// <summary>
		/// This always gives 0, unlike Unity, which reports the axis from its input settings.
		/// </summary>
		public static float GetAxis(string axis) { return 0f; }
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// A box of size around its object's position.
	public class Collider : Component {
		public Vector3 size = new Vector3(1f, 1f, 1f);

		internal bool Overlaps(Collider o) {
			Vector3 d = transform.position - o.transform.position;
			return Math.Abs(d.x) * 2 < size.x + o.size.x && Math.Abs(d.y) * 2 < size.y + o.size.y && Math.Abs(d.z) * 2 < size.z + o.size.z;
		}
	}

	public struct RaycastHit {
		public Collider collider;
	}

	public static class Physics {
		// Every collider that the ray crosses, by the slab test.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) {
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach(Collider c in Object.FindObjectsOfType<Collider>()) {
				float near = 0f, far = float.MaxValue;
				for(int i = 0; i < 3; i++) {
					float t1 = (c.transform.position[i] - c.size[i] / 2 - origin[i]) / direction[i];
					float t2 = (c.transform.position[i] + c.size[i] / 2 - origin[i]) / direction[i];
					near = Math.Max(near, Math.Min(t1, t2));
					far = Math.Min(far, Math.Max(t1, t2));
				}
				if(near <= far) {
					hits.Add(new RaycastHit { collider = c });
				}
			}
			return hits.ToArray();
		}
	}

	public struct AnimatorStateInfo {
		string state;
		internal AnimatorStateInfo(string state) { this.state = state; }
		public bool IsName(string name) { return state == name; }
	}

	// The scene gives the transitions (state and trigger to state) and the states that last a
	// time, then move on and may call an animation event on the object's behaviours.
	public class Animator : Behaviour {
		public float speed = 1f;
		public string state;
		float time;
		Dictionary<string, string> transitions = new Dictionary<string, string>();
		Dictionary<string, (float length, string next, string animEvent)> timed = new Dictionary<string, (float, string, string)>();

		public void AddTransition(string from, string trigger, string to) { transitions[from + "/" + trigger] = to; }
		public void AddState(string name, float length, string next, string animEvent = null) { timed[name] = (length, next, animEvent); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo(state); }

		public void SetTrigger(string trigger) {
			// A trigger with no transition from the current state is dropped, unlike Unity, which
			// keeps it set until a transition uses it.
			if(transitions.TryGetValue(state + "/" + trigger, out string to)) {
				state = to;
				time = 0f;
			}
		}

		private void Update() {
			if(timed.TryGetValue(state, out var s) && (time += Time.deltaTime * speed) >= s.length) {
				state = s.next;
				time = 0f;
				if(s.animEvent != null) {
					gameObject.SendMessage(s.animEvent);
				}
			}
		}
	}

	public class AudioClip : Object {
		public float length;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool isPlaying { get; private set; }

		public void Play() {
			// isPlaying stays true until Stop, even past the clip's length, unlike Unity, where it
			// turns false when the clip ends.
			isPlaying = true;
			Debug.Log("Sound: " + clip.name);
		}

		public void Stop() { isPlaying = false; }
	}

	public class Texture : Object {
	}

	public class Material : Object {
		public Texture mainTexture;
		Dictionary<string, float> floats = new Dictionary<string, float>();
		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
	}

	public class Skybox : Behaviour {
		public Material material;
	}

	public class Canvas : Behaviour {
	}

	public class Renderer : Component {
		public Material material;
	}

	public class SkinnedMeshRenderer : Renderer {
	}

	// Its bounds are the point where its object stands.
	public class LineRenderer : Renderer {
		public Vector3[] positions = new Vector3[2];
		public Bounds bounds { get { return new Bounds { center = transform.position }; } }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
	}

	// The engine's game-services API, over a plain stand-in for the sign-in service.
	public static class Social {
		public static LocalUser localUser = new LocalUser();
		public static void ReportScore(long score, string board, Action<bool> callback) { Report("score " + score + " to " + board, callback); }
		public static void ReportProgress(string achievement, double progress, Action<bool> callback) { Report("achievement " + achievement, callback); }

		static void Report(string what, Action<bool> callback) {
			Debug.Log((localUser.authenticated ? "Reported " : "Refused, not signed in: ") + what);
			callback(localUser.authenticated);
		}
	}
}

namespace UnityEngine.SocialPlatforms {
	public class LocalUser {
		public bool authenticated;

		public void Authenticate(Action<bool> callback) {
			// Sign-in always succeeds here, unlike the real service.
			authenticated = true;
			Debug.Log("Signed in");
			callback(true);
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text = "";
	}
}
