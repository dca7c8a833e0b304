// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI), not the engine itself: only the
// members this project calls, doing their work plainly. The host drives it through EngineHost.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
	public class Object {
		public string name { get; set; }
		internal bool destroyed;

		// Like the engine, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>Destroyed at the end of the frame.</summary>
		public static void Destroy(Object o) {
			if (o != null) EngineHost.doomed.Add(o);
		}
		public static void DestroyImmediate(Object o) { EngineHost.Kill(o); }
		/// <summary>
		/// Marks the object whether or not it is a root, while Unity applies DontDestroyOnLoad only
		/// to root objects.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { ((o as GameObject) ?? ((Component)o).gameObject).keep = true; }

		public static Object Instantiate(Object original) {
			// Only a GameObject can be copied here: a Component throws InvalidCastException, while
			// Unity also instantiates a component together with its object.
			GameObject copy = ((GameObject)original).Clone();
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool keep;
		public int layer;
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; }
		public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			this.name = name;
			activeSelf = true;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			EngineHost.roots.Add(this);
		}

		public void SetActive(bool value) { activeSelf = value; }

		public static GameObject Find(string name) { return EngineHost.Objects().FirstOrDefault(g => g.name == name); }

		public Component AddComponent(Type type) {
			// UI graphics live on a RectTransform, as in the engine.
			if (typeof(UI.Graphic).IsAssignableFrom(type) && !(transform is RectTransform))
				components[0] = transform = transform.ToRect();
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public T GetComponent<T>() where T : Component { return (T)components.FirstOrDefault(c => c is T); }
		public T[] GetComponents<T>() where T : Component { return components.OfType<T>().ToArray(); }

		/// <summary>Components of the type on this object and its active descendants.</summary>
		public Component[] GetComponentsInChildren(Type type) {
			List<Component> found = components.Where(type.IsInstanceOfType).ToList();
			foreach (Transform child in transform.children)
				if (child.gameObject.activeSelf) found.AddRange(child.gameObject.GetComponentsInChildren(type));
			return found.ToArray();
		}

		internal GameObject Clone() {
			GameObject copy = new GameObject(name);
			copy.layer = layer;
			copy.activeSelf = activeSelf;
			copy.components.Clear();
			foreach (Component c in components) {
				Component d = c.Copy();
				d.gameObject = copy;
				copy.components.Add(d);
			}
			copy.transform = (Transform)copy.components[0];
			copy.transform.parentTransform = null;
			copy.transform.children = new List<Transform>();
			foreach (Transform child in transform.children)
				child.gameObject.Clone().transform.SetParent(copy.transform, false);
			return copy;
		}
	}

	public class Component : Object {
		internal bool started;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

		internal virtual Component Copy() {
			Component c = (Component)MemberwiseClone();
			c.started = false;
			return c;
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour { }

	public class Transform : Component {
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public int childCount { get { return children.Count; } }
		/// <summary>
		/// Read-only here; Unity's Transform.position can also be set.
		/// </summary>
		public Vector3 position { get { return parent == null ? localPosition : parent.TransformPoint(localPosition); } }

		public Transform GetChild(int index) { return children[index]; }
		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays) {
			Vector3 world = position;
			if (parentTransform != null) parentTransform.children.Remove(this);
			else EngineHost.roots.Remove(gameObject);
			parentTransform = parent;
			if (parent != null) parent.children.Add(this);
			else EngineHost.roots.Add(gameObject);
			// Only the world position is kept and rotation and scale stay local, while Unity keeps
			// the world rotation and scale too.
			if (worldPositionStays) localPosition = parent == null ? world : parent.InverseTransformPoint(world);
		}

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 s = localScale;
			Vector3 local = localRotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z) + localPosition;
			return parent == null ? local : parent.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = localScale;
			Vector3 local = Quaternion.Inverse(localRotation) * ((parent == null ? p : parent.InverseTransformPoint(p)) - localPosition);
			return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
		}

		internal RectTransform ToRect() {
			RectTransform rect = new RectTransform { gameObject = gameObject, localPosition = localPosition, localRotation = localRotation, localScale = localScale, parentTransform = parentTransform, children = children };
			if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = rect;
			foreach (Transform child in children) child.parentTransform = rect;
			return rect;
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta { get; set; }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public static Vector2 right { get { return new Vector2(1, 0); } }
		public static Vector2 up { get { return new Vector2(0, 1); } }
		public float magnitude { get { return (float)Math.Sqrt((double)x * x + (double)y * y); } }

		public static Vector2 ClampMagnitude(Vector2 v, float maxLength) {
			float m = v.magnitude;
			return m > maxLength ? v / m * maxLength : v;
		}
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }
		public static Vector2 operator *(float f, Vector2 a) { return a * f; }
		public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.x / f, a.y / f); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public float magnitude { get { return (float)Math.Sqrt((double)x * x + (double)y * y + (double)z * z); } }

		public void Normalize() {
			float m = magnitude;
			this = m > 1E-05f ? this / m : zero;
		}
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static Vector3 operator *(float f, Vector3 a) { return a * f; }
		public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.x / f, a.y / f, a.z / f); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }
		public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		/// <summary>Rotates v by the unit quaternion q.</summary>
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2f * Cross(u, v);
			return v + q.w * t + Cross(u, t);
		}
		static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color red { get { return new Color(1, 0, 0); } }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public static class Mathf {
		public const float Deg2Rad = (float)Math.PI / 180f;
		public static float Abs(float f) { return Math.Abs(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
		public static bool Approximately(float a, float b) { return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f); }
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Screen {
		/// <summary>
		/// Fixed, settable fields here; Unity's Screen.width and height are read-only properties
		/// giving the real window size.
		/// </summary>
		public static int width = 1280, height = 720;
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public static class Application {
		public static int targetFrameRate;
		/// <summary>
		/// Always false, while Unity returns true when running in the Editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static string persistentDataPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "persistent");
		public static string streamingAssetsPath { get; internal set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		/// <summary>Loads the scene at the end of the frame.</summary>
		public static void LoadLevel(string name) { EngineHost.pendingScene = name; }
		public static void Quit() { EngineHost.quit = true; }
	}

	public static class SystemInfo {
		public static string deviceModel { get; internal set; } = "PC";
		public static bool supportsGyroscope { get; internal set; }
	}

	public static class Handheld {
		/// <summary>
		/// Only logs a line, while Unity vibrates the device.
		/// </summary>
		public static void Vibrate() { Debug.Log("Handheld.Vibrate"); }
	}

	public enum KeyCode { Escape = 27 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input {
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		public static Touch[] touches { get; internal set; } = new Touch[0];
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
	}

	/// <summary>Reads the files under Resources/ beside the program: .prefab (JSON) and .wav.</summary>
	public static class Resources {
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path) {
			if (loaded.ContainsKey(path)) return loaded[path];
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			Object asset = null;
			if (file != null && file.EndsWith(".wav")) asset = new AudioClip { name = Path.GetFileName(path) };
			if (file != null && file.EndsWith(".prefab")) {
				GameObject prefab = Build(JsonDocument.Parse(File.ReadAllText(file)).RootElement, null);
				EngineHost.roots.Remove(prefab);
				asset = prefab;
			}
			return loaded[path] = asset;
		}

		// {"name", "layer", "active", "position", "components": [{"type", field: value…}], "children": […]}
		static GameObject Build(JsonElement e, Transform parent) {
			GameObject go = new GameObject(e.GetProperty("name").GetString());
			if (parent != null) go.transform.SetParent(parent, false);
			foreach (JsonProperty p in e.EnumerateObject()) {
				switch (p.Name) {
				case "layer": go.layer = LayerMask.NameToLayer(p.Value.GetString()); break;
				case "active": go.SetActive(p.Value.GetBoolean()); break;
				case "position": go.transform.localPosition = (Vector3)Value(p.Value, typeof(Vector3)); break;
				case "children": foreach (JsonElement child in p.Value.EnumerateArray()) Build(child, go.transform); break;
				case "components":
					foreach (JsonElement c in p.Value.EnumerateArray()) {
						string type = c.GetProperty("type").GetString();
						Component component = go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type) ?? a.GetType("UnityEngine." + type)).First(t => t != null));
						foreach (JsonProperty f in c.EnumerateObject()) {
							var field = component.GetType().GetField(f.Name);
							var property = component.GetType().GetProperty(f.Name);
							if (field != null) field.SetValue(component, Value(f.Value, field.FieldType));
							else if (property != null) property.SetValue(component, Value(f.Value, property.PropertyType));
						}
					}
					break;
				}
			}
			return go;
		}

		static object Value(JsonElement v, Type type) {
			if (type == typeof(bool)) return v.GetBoolean();
			if (type == typeof(Vector2)) return new Vector2(v[0].GetSingle(), v[1].GetSingle());
			if (type == typeof(Vector3)) return new Vector3(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle());
			if (type.IsEnum) return Enum.Parse(type, v.GetString());
			return Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
		}
	}

	public static class LayerMask {
		// The engine's own layers; the project's layers are added as it first names them.
		static List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		public static int NameToLayer(string name) {
			// An unknown name is added as a new layer and its index returned, while Unity returns
			// -1 for a layer name that is not defined.
			if (!layers.Contains(name)) layers.Add(name);
			return layers.IndexOf(name);
		}
	}

	/// <summary>Orthographic, looking along +z, filling the screen's height with 2 × orthographicSize.</summary>
	public class Camera : Behaviour {
		public float orthographicSize = 5f;
		/// <summary>
		/// Takes the first enabled camera in EngineHost.Objects order, whatever its tag. Unity's
		/// Camera.main takes the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { return EngineHost.Objects().Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); } }

		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float unit = 2f * orthographicSize / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			float unit = 2f * orthographicSize / Screen.height;
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / unit + Screen.width / 2f, (p.y - c.y) / unit + Screen.height / 2f, p.z - c.z);
		}
	}

	public static class RectTransformUtility {
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
			localPoint = rect.InverseTransformPoint(cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint));
			// Always true, while Unity returns false when the screen point's ray misses the
			// rectangle's plane.
			return true;
		}
	}

	public class PhysicsMaterial2D : Object { }
	public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
	public enum CollisionDetectionMode2D { Discrete, Continuous }

	/// <summary>Marks its object as a moving body for trigger contacts; nothing else moves it.</summary>
	public class Rigidbody2D : Component {
		public bool isKinematic;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool fixedAngle;
		public RigidbodyInterpolation2D interpolation;
		public CollisionDetectionMode2D collisionDetectionMode;
	}

	/// <summary>Colliders touch by their world bounding boxes.</summary>
	public abstract class Collider2D : Behaviour {
		public bool isTrigger;
		public PhysicsMaterial2D sharedMaterial;
		internal abstract IEnumerable<Vector2> Outline();

		internal void Bounds(out Vector2 min, out Vector2 max) {
			min = new Vector2(float.MaxValue, float.MaxValue);
			max = new Vector2(float.MinValue, float.MinValue);
			foreach (Vector2 local in Outline()) {
				Vector3 p = transform.TransformPoint(local);
				min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
				max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
			}
		}
		public bool OverlapPoint(Vector2 p) {
			Vector2 min, max;
			Bounds(out min, out max);
			// Tests the world bounding box of the outline, so a point in the corner of a circle's
			// box counts. Unity tests the collider's real shape.
			return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
		}
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 center;
		public Vector2 size = new Vector2(1, 1);
		internal override IEnumerable<Vector2> Outline() { return new[] { center - size / 2, center + size / 2 }; }
	}

	public class CircleCollider2D : Collider2D {
		public Vector2 center;
		public float radius = 0.5f;
		internal override IEnumerable<Vector2> Outline() { return new[] { center - new Vector2(radius, radius), center + new Vector2(radius, radius) }; }
	}

	public class PolygonCollider2D : Collider2D {
		List<Vector2[]> paths = new List<Vector2[]>();
		public int pathCount {
			get { return paths.Count; }
			set { while (paths.Count < value) paths.Add(new Vector2[0]); paths.RemoveRange(value, paths.Count - value); }
		}
		public Vector2[] GetPath(int index) { return (Vector2[])paths[index].Clone(); }
		public void SetPath(int index, Vector2[] points) { paths[index] = (Vector2[])points.Clone(); }
		internal override IEnumerable<Vector2> Outline() { return paths.SelectMany(p => p); }
		internal override Component Copy() {
			PolygonCollider2D copy = (PolygonCollider2D)base.Copy();
			copy.paths = new List<Vector2[]>(paths);
			return copy;
		}
	}

	public static class Physics2D {
		public static Collider2D[] OverlapPointAll(Vector2 point) {
			return EngineHost.Objects().SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled && c.OverlapPoint(point)).ToArray();
		}
	}

	public class Material : Object {
		public Color color = new Color(1, 1, 1);
	}

	public class Renderer : Component {
		Material ownMaterial;
		public Material material { get { return ownMaterial ?? (ownMaterial = new Material()); } set { ownMaterial = value; } }
		internal override Component Copy() {
			Renderer copy = (Renderer)base.Copy();
			if (ownMaterial != null) copy.ownMaterial = new Material { color = ownMaterial.color };
			return copy;
		}
	}

	public class SpriteRenderer : Renderer {
		public int sortingOrder;
	}

	public struct AnimatorStateInfo {
		public int nameHash;
	}

	public class Animator : Behaviour {
		int state;
		/// <summary>
		/// Only records the hash. The layer and normalizedTime arguments are ignored and nothing
		/// animates, unlike in Unity.
		/// </summary>
		public void Play(int stateNameHash, int layer, float normalizedTime) { state = stateNameHash; }
		/// <summary>
		/// Ignores the layer and returns the last hash passed to Play, while Unity reports the
		/// state actually running on that layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { nameHash = state }; }
	}

	public class AudioClip : Object { }

	/// <summary>Plays nothing aloud; keeps the state and the play time.</summary>
	public class AudioSource : Behaviour {
		bool paused;
		public AudioClip clip;
		public bool loop;
		public bool isPlaying { get; private set; }
		public float time { get; private set; }

		public void Play() { isPlaying = true; paused = false; time = 0; }
		public void Pause() { paused = isPlaying; isPlaying = false; }
		public void UnPause() { isPlaying |= paused; paused = false; }
		public void Stop() { isPlaying = paused = false; time = 0; }
		void Update() { if (isPlaying) time += Time.deltaTime; }
	}

	/// <summary>Keeps its values in memory and in a file under persistentDataPath on Save.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, string> values;
		static string loadedFrom;
		static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, string> all {
			get {
				if (loadedFrom != Application.persistentDataPath) {
					loadedFrom = Application.persistentDataPath;
					values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		public static void SetInt(string key, int value) { all[key] = "i" + value.ToString(CultureInfo.InvariantCulture); }
		public static void SetFloat(string key, float value) { all[key] = "f" + value.ToString("R", CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { all[key] = "s" + value; }
		public static int GetInt(string key, int defaultValue = 0) { return Has(key, 'i') ? int.Parse(all[key].Substring(1), CultureInfo.InvariantCulture) : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Has(key, 'f') ? float.Parse(all[key].Substring(1), CultureInfo.InvariantCulture) : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Has(key, 's') ? all[key].Substring(1) : defaultValue; }
		public static bool HasKey(string key) { return all.ContainsKey(key); }
		static bool Has(string key, char type) { return all.ContainsKey(key) && all[key][0] == type; }

		public static void Save() {
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(file, JsonSerializer.Serialize(all));
		}
	}

	/// <summary>A real HTTP (GET, or POST with data) or file:// request, polled with isDone.</summary>
	public class WWW {
		static HttpClient client = new HttpClient();
		volatile bool done;
		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }
		public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

		public WWW(string url) : this(url, null) { }
		public WWW(string url, byte[] postData) {
			this.url = url;
			Task.Run(async () => {
				try {
					if (url.StartsWith("file://")) {
						bytes = File.ReadAllBytes(new Uri(url).LocalPath);
					}
					else {
						HttpResponseMessage response = postData == null ? await client.GetAsync(url) : await client.PostAsync(url, new ByteArrayContent(postData));
						bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception x) {
					error = x.Message;
				}
				done = true;
			});
		}
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		/// <summary>Takes the size from a PNG's header; false for anything else.</summary>
		public bool LoadImage(byte[] data) {
			// Only PNG data is accepted, and only its size is read, with no pixels. Unity's
			// LoadImage also reads JPG and fills the texture's pixels.
			if (data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			return true;
		}
	}

	public struct WebCamDevice {
		public string name;
		public bool isFrontFacing;
	}

	/// <summary>Records the size asked for; there is no camera to stream from.</summary>
	public class WebCamTexture : Texture {
		public static WebCamDevice[] devices { get; internal set; } = new WebCamDevice[0];
		public string deviceName;
		public int requestedWidth, requestedHeight;
		public float requestedFPS;

		public WebCamTexture(string deviceName) { this.deviceName = deviceName; }
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this(deviceName) {
			this.requestedWidth = requestedWidth;
			this.requestedHeight = requestedHeight;
			this.requestedFPS = requestedFPS;
		}
	}
}

namespace UnityEngine.UI {
	public class Graphic : Behaviour {
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Image : Graphic { }

	public class RawImage : Graphic {
		public Texture texture;
	}
}
