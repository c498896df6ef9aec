// A plain stand-in for the Unity engine: just what the scripts call, with straight-line navigation and box physics (rotation ignored).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal virtual bool alive => true;
		static bool Dead(Object o) => o is null || !o.alive;
		public static bool operator ==(Object a, Object b) => Dead(a) && Dead(b) || ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		/// <summary>
		/// The rotation argument is ignored here, unlike Unity, which gives the clone that
		/// rotation.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, position, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, null, parent);
		public static void Destroy(Object obj, float t = 0f) => Engine.kills.Add((obj, Time.time + t));

		static T Clone<T>(T original, Vector3? position, Transform parent) where T : Object {
			var s = original as GameObject ?? (original as Component).gameObject;
			var g = new GameObject(s.name) { tag = s.tag };
			var map = new Dictionary<object, object> { [s] = g };
			foreach (var c in s.components.Prepend(s.transform)) {
				var k = (Component)c.MemberwiseClone();
				map[c] = k;
				g.Attach(k);
			}
			// The clone starts with no children, unlike Unity's Instantiate, which copies the
			// whole hierarchy under the original.
			g.transform.children = new List<Transform>();
			foreach (var k in map.Values.OfType<Component>())
				for (var t = k.GetType(); t != typeof(Object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.GetValue(k) is object v && map.TryGetValue(v, out var n))
							f.SetValue(k, n);
			g.transform.position = position ?? s.transform.position;
			g.transform.parent = parent;
			foreach (var b in g.components.OfType<MonoBehaviour>())
				Engine.Awake(b);
			return (T)map[original];
		}
	}

	public class GameObject : Object {
		public string tag = "Untagged";
		public Transform transform;
		internal bool gone, active = true;
		internal List<Component> components = new List<Component>();
		internal override bool alive => !gone;
		public bool activeSelf => active;

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			Engine.scene.Add(this);
		}

		public T AddComponent<T>() where T : Component, new() {
			var c = new T();
			Attach(c);
			return c;
		}

		internal void Attach(Component c) {
			c.gameObject = this;
			if (c is Transform t)
				transform = t;
			else
				components.Add(c);
		}

		/// <summary>
		/// Deactivating an object here doesn't deactivate its children, which keep running, unlike
		/// Unity, where children of an inactive parent are inactive too.
		/// </summary>
		public void SetActive(bool value) => active = value;
		/// <summary>
		/// The Transform is kept out of the component list, so GetComponent&lt;Transform&gt;()
		/// gives null here, unlike Unity, which returns the transform.
		/// </summary>
		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
		/// <summary>
		/// Inactive objects are found too, unlike Unity, which returns only active ones.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) => Engine.scene.Find(g => g.tag == tag);
	}

	public class Component : Object {
		public GameObject gameObject;
		internal override bool alive => gameObject.alive;
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() where T : Component => GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c is not null);
		public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
		public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.b == this && i.method == methodName);
	}

	public class Transform : Component {
		public Vector3 position, eulerAngles;
		public List<Transform> children = new List<Transform>();
		Transform p;
		public Transform parent {
			get => p;
			set { p?.children.Remove(this); p = value; p?.children.Add(this); }
		}
		public void SetAsLastSibling() => parent = p;
		public void Rotate(Vector3 axis, float angle) => eulerAngles += axis * angle;
	}

	public class RectTransform : Transform {
		public Vector2 anchorMin, anchorMax;
	}

	// The host's side: the scene and one call a frame.
	public static class Engine {
		public static List<GameObject> scene = new List<GameObject>();
		internal static List<(MonoBehaviour b, string method, float t)> invokes = new();
		internal static List<(Object o, float t)> kills = new();

		public static void Clear() {
			scene.ForEach(g => g.gone = true);
			scene.Clear();
			invokes.Clear();
			kills.Clear();
			Application.quit = false;
		}

		public static void Frame() {
			Time.deltaTime = 0.02f;
			Time.time += Time.deltaTime;
			foreach (var b in All<MonoBehaviour>().Where(b => !b.awoken))
				Awake(b);
			foreach (var b in All<MonoBehaviour>().Where(b => !b.started && b.enabled)) {
				b.started = true;
				Send(b, "Start");
			}
			Physics.Step();
			foreach (var b in All<MonoBehaviour>().Where(b => b.started && b.enabled))
				Send(b, "Update");
			foreach (var i in invokes.Where(i => i.t <= Time.time).ToList()) {
				invokes.Remove(i);
				if (i.b != null)
					Send(i.b, i.method);
			}
			foreach (var k in kills.Where(k => k.t <= Time.time).ToList()) {
				kills.Remove(k);
				// Only GameObjects are ever removed, so destroying a component does nothing here,
				// unlike Unity, which removes the component.
				if (k.o is GameObject g && scene.Remove(g)) {
					g.gone = true;
					g.transform.parent = null;
				}
			}
		}

		internal static List<T> All<T>() => scene.Where(g => g.active).SelectMany(g => g.components).OfType<T>().ToList();

		internal static void Awake(MonoBehaviour b) {
			b.awoken = true;
			Send(b, "Awake");
		}

		// Calls a script's message, or what Invoke named, by name.
		internal static void Send(Component c, string method, params object[] args) =>
			c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length)?.Invoke(c, args);
	}

	public static class Time {
		public static float deltaTime, time;
	}

	public enum KeyCode { None, Space, Escape, R }

	public static class Input {
		public static HashSet<KeyCode> keys = new();
		public static HashSet<int> buttons = new();
		public static Vector3 mousePosition;
		/// <summary>
		/// Only keys count here, while in Unity a mouse button press also makes anyKeyDown true.
		/// </summary>
		public static bool anyKeyDown => keys.Count > 0;
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
		public static bool GetMouseButton(int button) => buttons.Contains(button);
	}

	public static class Application {
		public static bool isPlaying = true, isEditor, quit;
		public static void Quit() => quit = true;
	}

	public static class Debug {
		public static void LogWarning(object message) => Console.Error.WriteLine(message);
	}

	// Orthographic, looking straight down: screen x runs along world x, screen y along world z.
	public class Camera : Behaviour {
		public float orthographicSize = 5f;
		public int pixelWidth = 800, pixelHeight = 600;
		public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
		float halfWidth => orthographicSize * pixelWidth / pixelHeight;

		public Ray ScreenPointToRay(Vector3 pos) {
			var c = transform.position;
			return new Ray(new Vector3(c.x + (pos.x / pixelWidth - 0.5f) * 2f * halfWidth, c.y, c.z + (pos.y / pixelHeight - 0.5f) * 2f * orthographicSize), Vector3.down);
		}

		public Vector3 WorldToViewportPoint(Vector3 p) {
			var c = transform.position;
			return new Vector3((p.x - c.x) / (2f * halfWidth) + 0.5f, (p.z - c.z) / (2f * orthographicSize) + 0.5f, c.y - p.y);
		}
	}

	public class Animator : Behaviour {
		Dictionary<string, bool> bools;
		public void SetBool(string name, bool value) => (bools ??= new())[name] = value;
		public bool GetBool(string name) => bools?.GetValueOrDefault(name) == true;
	}

	public class AudioClip : Object {
		public float length;
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float pitch = 1f;
		/// <summary>
		/// The body is empty, so nothing plays here, unlike Unity, which plays the clip.
		/// </summary>
		public void Play() { }
	}

	public class WaitForSeconds {
		public WaitForSeconds(float seconds) { }
	}

	public class RangeAttribute : Attribute {
		public RangeAttribute(float min, float max) { }
	}

	public class SerializeField : Attribute { }

	public class SelectionBase : Attribute { }

	public class RequireComponent : Attribute {
		public RequireComponent(Type requiredComponent) { }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static readonly Vector3 zero, up = new(0f, 1f, 0f), down = new(0f, -1f, 0f), forward = new(0f, 0f, 1f), back = new(0f, 0f, -1f), left = new(-1f, 0f, 0f);
		public float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
		public float magnitude => MathF.Sqrt(Dot(this, this));
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Quaternion {
		public static Quaternion identity;
	}

	public struct Color {
		/// <summary>
		/// There is no alpha channel, unlike Unity's Color, which carries r, g, b and a.
		/// </summary>
		public float r, g, b;
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
		public static Color white => new Color(1f, 1f, 1f);
		public static Color red => new Color(1f, 0f, 0f);
		public static Color Lerp(Color a, Color b, float t) {
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t);
		}
	}

	public static class Mathf {
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);
		public static int Abs(int value) => Math.Abs(value);
		public static float Abs(float f) => Math.Abs(f);
		public static float Sin(float f) => MathF.Sin(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
	}

	public static class Random {
		static System.Random random = new System.Random();
		public static void InitState(int seed) => random = new System.Random(seed);
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
		public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? random.Next(minInclusive, maxExclusive) : minInclusive;
		public static Vector2 insideUnitCircle {
			get {
				float angle = Range(0f, 2f * MathF.PI), radius = MathF.Sqrt(Range(0f, 1f));
				return new Vector2(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
			}
		}
	}

	public class AnimationCurve {
		Func<float, float> curve;
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve { curve = time => valueStart + (valueEnd - valueStart) * Mathf.Clamp01((time - timeStart) / (timeEnd - timeStart)) };
		public float Evaluate(float time) => curve(time);
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public struct Plane {
		public Vector3 normal;
		public float distance;
		public Plane(Vector3 inNormal, float d) { normal = inNormal; distance = d; }
		public bool Raycast(Ray ray, out float enter) {
			float along = Vector3.Dot(ray.direction, normal);
			enter = along == 0f ? 0f : (-Vector3.Dot(ray.origin, normal) - distance) / along;
			return enter > 0f;
		}
	}

	public class Rigidbody : Component {
		internal float fallSpeed;
		public void MovePosition(Vector3 position) => transform.position = position;
	}

	public class Collider : Component {
		public bool isTrigger;
	}

	public class BoxCollider : Collider {
		public Vector3 size = new Vector3(1f, 1f, 1f);
	}

	public class Collision { }

	public struct RaycastHit {
		public Vector3 point;
	}

	public static class Physics {
		static HashSet<(BoxCollider, BoxCollider)> contacts = new();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
			hitInfo = default;
			float nearest = float.MaxValue;
			foreach (var box in Engine.All<BoxCollider>()) {
				float enter = 0f, exit = nearest;
				for (int i = 0; i < 3; i++) {
					float offset = ray.origin[i] - box.transform.position[i], half = box.size[i] / 2f;
					float near = (-half - offset) / ray.direction[i], far = (half - offset) / ray.direction[i];
					enter = Math.Max(enter, Math.Min(near, far));
					exit = Math.Min(exit, Math.Max(near, far));
				}
				if (enter <= exit) {
					nearest = enter;
					hitInfo.point = ray.GetPoint(enter);
				}
			}
			return nearest < float.MaxValue;
		}

		internal static void Step() {
			Engine.All<AI.NavMeshAgent>().ForEach(a => a.Step());
			foreach (var body in Engine.All<Rigidbody>()) {
				body.fallSpeed += 9.81f * Time.deltaTime;
				body.transform.position.y -= body.fallSpeed * Time.deltaTime;
			}
			var boxes = Engine.All<BoxCollider>();
			var touching = new HashSet<(BoxCollider, BoxCollider)>();
			foreach (var a in boxes)
				foreach (var b in boxes.Skip(boxes.IndexOf(a) + 1)) {
					Rigidbody bodyA = a.GetComponent<Rigidbody>(), bodyB = b.GetComponent<Rigidbody>();
					if ((bodyA ?? bodyB) == null || Enumerable.Range(0, 3).Any(i => Math.Abs(a.transform.position[i] - b.transform.position[i]) > (a.size[i] + b.size[i]) / 2f))
						continue;
					touching.Add((a, b));
					bool trigger = a.isTrigger || b.isTrigger;
					if (!contacts.Contains((a, b))) {
						Tell(a, trigger ? b : new Collision());
						Tell(b, trigger ? a : new Collision());
					}
					if (!trigger && bodyA == null)
						Land(b, a);
					if (!trigger && bodyB == null)
						Land(a, b);
				}
			contacts = touching;
		}

		static void Tell(BoxCollider box, object other) {
			foreach (var b in box.gameObject.components.OfType<MonoBehaviour>().ToList())
				Engine.Send(b, other is Collision ? "OnCollisionEnter" : "OnTriggerEnter", other);
		}

		static void Land(BoxCollider box, BoxCollider ground) {
			box.GetComponent<Rigidbody>().fallSpeed = 0f;
			box.transform.position.y = ground.transform.position.y + (ground.size.y + box.size.y) / 2f;
		}
	}
}

namespace UnityEngine.AI {
	public class NavMeshAgent : Behaviour {
		public float speed = 3.5f;
		public Vector3 velocity;
		Vector3? target;
		public Vector3 destination { get => target ?? transform.position; set => target = value; }
		public float remainingDistance => Way().magnitude;
		Vector3 Way() => new Vector3(destination.x - transform.position.x, 0f, destination.z - transform.position.z);

		internal void Step() {
			var way = Way();
			var step = way * Math.Min(1f, speed * Time.deltaTime / way.magnitude);
			transform.position += step;
			velocity = step * (1f / Time.deltaTime);
		}
	}
}

namespace UnityEngine.UI {
	public class Image : Behaviour {
		/// <summary>
		/// The default is 0 here, unlike Unity, where a new Image starts with fillAmount 1.
		/// </summary>
		public float fillAmount;
		public Color color = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}
}

namespace TMPro {
	public class TextMeshProUGUI : UnityEngine.Behaviour {
		public string text = "";
	}
}
