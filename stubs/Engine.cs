// A plain stand-in for the Unity engine: scene objects, components and the frame loop that the scripts call.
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

		public void SetActive(bool value) => active = value;
		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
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

	/// <summary>The host's side of the engine: the scene and one call a frame.</summary>
	public static class Engine {
		public static List<GameObject> scene = new List<GameObject>();
		internal static List<(MonoBehaviour b, string method, float t)> invokes = new();
		internal static List<(Object o, float t)> kills = new();

		public static void Clear() {
			scene.ForEach(g => g.gone = true);
			scene.Clear();
			invokes.Clear();
			kills.Clear();
			Time.time = 0f;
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

		/// <summary>Calls a script's message by name, as the engine does: Awake, Update, OnTriggerEnter, an Invoke.</summary>
		internal static void Send(Component c, string method, params object[] args) =>
			c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length)?.Invoke(c, args);
	}

	public static class Time {
		public static float deltaTime, time;
	}

	public enum KeyCode { None, Space, Return, Escape, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

	/// <summary>Set by the host for one frame.</summary>
	public static class Input {
		public static HashSet<KeyCode> keys = new();
		public static HashSet<int> buttons = new();
		public static Vector3 mousePosition;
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

	/// <summary>Looks straight down, orthographic: screen x runs along world x, screen y along world z.</summary>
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
}

namespace UnityEngine.UI {
	public class Image : Behaviour {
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
