// Stand-in for the Unity engine's host side: the one surface a host program (the player example,
// the library example, the tests) uses to build scenes, run frames and feed input and device values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class EngineHost {
		internal static List<GameObject> roots = new List<GameObject>();
		internal static List<Object> doomed = new List<Object>();
		internal static string pendingScene;
		static Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static List<Touch> nextTouches = new List<Touch>();
		static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
		static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
		static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>True once Application.Quit was called.</summary>
		public static bool quit { get; internal set; }
		public static string scene { get; private set; }

		/// <summary>build creates the scene's objects when the scene is loaded.</summary>
		public static void RegisterScene(string name, Action build) { builders[name] = build; }

		/// <summary>Drops every object not kept across scenes, builds the named scene and tells all objects.</summary>
		public static void LoadScene(string name) {
			foreach (GameObject g in roots.ToArray())
				if (!g.keep) Kill(g);
			contacts.Clear();
			scene = name;
			builders[name]();
			// The level number passed is the scene's place among the registered scene names, where
			// Unity passes the scene's build index.
			foreach (GameObject g in Objects()) Send(g, "OnLevelWasLoaded", builders.Keys.ToList().IndexOf(name));
		}

		/// <summary>One frame: Start, trigger contacts, Update, LateUpdate, then destroys and a scene load.</summary>
		public static void Step(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Input.touches = nextTouches.ToArray();
			Input.keysDown = new HashSet<KeyCode>(nextKeys);
			nextTouches.Clear();
			nextKeys.Clear();
			List<Behaviour> behaviours = Objects().SelectMany(g => g.GetComponents<Behaviour>()).ToList();
			foreach (Behaviour b in behaviours) {
				if (!b.started && Runs(b)) {
					b.started = true;
					Call(b, "Start");
				}
			}
			Contacts();
			foreach (Behaviour b in behaviours) if (b.started && Runs(b)) Call(b, "Update");
			foreach (Behaviour b in behaviours) if (b.started && Runs(b)) Call(b, "LateUpdate");
			while (doomed.Count > 0) {
				Object[] now = doomed.ToArray();
				doomed.Clear();
				foreach (Object o in now) Kill(o);
			}
			if (pendingScene != null) {
				string name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		/// <summary>A touch seen in the next frame's Input.touches.</summary>
		public static void Touch(int fingerId, TouchPhase phase, Vector2 position) {
			nextTouches.Add(new Touch { fingerId = fingerId, phase = phase, position = position });
		}

		/// <summary>A key that goes down in the next frame.</summary>
		public static void Key(KeyCode key) { nextKeys.Add(key); }

		/// <summary>The application is paused (true) or resumed (false).</summary>
		public static void Pause(bool paused) {
			foreach (GameObject g in Objects()) Send(g, "OnApplicationPause", paused);
		}

		public static void SetDevice(string model, bool gyroscope, params WebCamDevice[] cameras) {
			SystemInfo.deviceModel = model;
			SystemInfo.supportsGyroscope = gyroscope;
			WebCamTexture.devices = cameras;
		}

		public static void SetPaths(string persistentDataPath, string streamingAssetsPath) {
			Application.persistentDataPath = persistentDataPath;
			Application.streamingAssetsPath = streamingAssetsPath;
		}

		/// <summary>Every active object of the scene and of those kept across scenes.</summary>
		internal static List<GameObject> Objects() {
			List<GameObject> all = new List<GameObject>();
			foreach (GameObject g in roots.ToArray()) Walk(g, all);
			return all;
		}

		static void Walk(GameObject g, List<GameObject> all) {
			if (!g.activeSelf) return;
			all.Add(g);
			foreach (Transform child in g.transform.children) Walk(child.gameObject, all);
		}

		static bool Runs(Behaviour b) { return b != null && b.enabled && b.gameObject.activeInHierarchy; }

		internal static void Kill(Object o) {
			if (o == null) return;
			GameObject g = o as GameObject;
			if (g == null) {
				Component c = (Component)o;
				Call(c, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			foreach (Transform child in g.transform.children.ToArray()) Kill(child.gameObject);
			foreach (Component c in g.components) {
				Call(c, "OnDestroy");
				c.destroyed = true;
			}
			g.destroyed = true;
			if (g.transform.parentTransform != null) g.transform.parentTransform.children.Remove(g.transform);
			else roots.Remove(g);
		}

		/// <summary>Bodies (with a Rigidbody2D) against static colliders; either side a trigger.</summary>
		static void Contacts() {
			List<Collider2D> colliders = Objects().SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();
			Dictionary<Collider2D, Vector2[]> bounds = new Dictionary<Collider2D, Vector2[]>();
			foreach (Collider2D c in colliders) {
				Vector2 min, max;
				c.Bounds(out min, out max);
				bounds[c] = new[] { min, max };
			}
			List<Collider2D> statics = colliders.Where(c => c.GetComponent<Rigidbody2D>() == null).ToList();
			HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
			// Only a collider with a Rigidbody2D is tested against one without, so two bodies
			// never report a trigger here, while Unity also reports triggers between two bodies.
			foreach (Collider2D body in colliders.Except(statics)) {
				Vector2[] a = bounds[body];
				foreach (Collider2D other in statics) {
					Vector2[] b = bounds[other];
					// Overlap is judged on axis-aligned bounds only, so colliders whose boxes meet
					// count as touching even where their shapes do not, unlike Unity's shape
					// tests.
					if ((body.isTrigger || other.isTrigger) && a[0].x <= b[1].x && b[0].x <= a[1].x && a[0].y <= b[1].y && b[0].y <= a[1].y)
						now.Add((body, other));
				}
			}
			foreach (var pair in now.Except(contacts)) Touching(pair, "OnTriggerEnter2D");
			foreach (var pair in contacts.Except(now)) Touching(pair, "OnTriggerExit2D");
			contacts = now;
		}

		static void Touching((Collider2D, Collider2D) pair, string message) {
			if (pair.Item1 == null || pair.Item2 == null) return;
			Send(pair.Item1.gameObject, message, pair.Item2);
			Send(pair.Item2.gameObject, message, pair.Item1);
		}

		static void Send(GameObject g, string message, object argument) {
			foreach (Component c in g.components.ToArray()) Call(c, message, argument);
		}

		static void Call(Component c, string message, object argument = null) {
			MethodInfo method;
			if (!messages.TryGetValue((c.GetType(), message), out method))
				messages[(c.GetType(), message)] = method = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null && !c.destroyed)
				method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { argument }, null);
		}
	}
}
