// Stand-in for the Unity engine's systems the game calls: transforms, time, application, input, resources,
// audio, physics, particles, animation, navigation, scenes, web and analytics.
// Not Unity's code: written from the game's calls; the host gives the scenes and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;
		internal Transform _parent;
		internal List<Transform> _children = new List<Transform>();

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		Vector3 ToWorld(Vector3 local) {
			Vector3 v = _localRotation * Vector3.Scale(_localScale, local) + _localPosition;
			return _parent == null ? v : _parent.ToWorld(v);
		}
		Vector3 ToLocal(Vector3 world) {
			Vector3 v = (_parent == null ? world : _parent.ToLocal(world)) - _localPosition;
			v = Quaternion.Inverse(_localRotation) * v;
			return new Vector3(v.x / _localScale.x, v.y / _localScale.y, v.z / _localScale.z);
		}

		public Vector3 position {
			get { return _parent == null ? _localPosition : _parent.ToWorld(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.ToLocal(value); }
		}
		public Quaternion rotation {
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public Transform parent { get { return _parent; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }

		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			if (_parent != null) _parent._children.Remove(this);
			_parent = parent;
			if (parent != null) parent._children.Add(this);
			if (worldPositionStays) { position = pos; rotation = rot; }
			if (gameObject.activeInHierarchy) Engine.AwakeTree(gameObject);
			else if (wasActive) Engine.StopInactiveCoroutines();
		}

		public void LookAt(Vector3 worldPosition) {
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-8f) rotation = Quaternion.LookRotation(dir);
		}
	}

	/// <summary>Every object's transform here, so UI images have their size.</summary>
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class Time
	{
		/// <summary>
		/// Fixed at 0.02 seconds for every frame; Unity's deltaTime is a read-only property that
		/// varies with each frame's actual duration.
		/// </summary>
		public const float deltaTime = 1f / 50f;
		public static float time { get; internal set; }
	}

	public enum RuntimePlatform { WindowsEditor, IPhonePlayer, Android }
	public enum SystemLanguage { English, Korean }

	public static class Application
	{
		/// <summary>
		/// Always Android in this stub, and systemLanguage below is always English; Unity reports
		/// the device's actual platform and language.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string persistentDataPath { get; internal set; }
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate;
		public static void Quit() { Engine.Quit = true; }
		/// <summary>
		/// Only logs the URL; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class Screen
	{
		public static int sleepTimeout;
		/// <summary>
		/// dpi and currentResolution are fixed values here and SetResolution has an empty body,
		/// whereas Unity reads and changes the real display.
		/// </summary>
		public static float dpi { get { return 320f; } }
		public static Resolution currentResolution { get { return new Resolution { width = 720, height = 1280 }; } }
		public static void SetResolution(int width, int height, bool fullscreen) { }
	}

	public enum KeyCode { Escape }

	public static class Input
	{
		public static bool GetKeyUp(KeyCode key) { return key == KeyCode.Escape && Engine._back; }
		public static void ResetInputAxes() { Engine._back = false; }
	}

	public class TextAsset : Object { public string text; }
	public class AudioClip : Object { }
	public class Sprite : Object { }
	public class Font : Object { }
	public enum TextureFormat { RGB24 }

	public class Texture2D : Object
	{
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { }
		/// <summary>
		/// Empty bodies: no pixels are read or uploaded, while Unity copies screen pixels into the
		/// texture and Apply sends them to the GPU.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> _cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// A text file under Resources/ beside the program, else the host's asset for the path; the same object each time.
		public static Object Load(string path, Type type) {
			Object found;
			if (!_cache.TryGetValue(path, out found)) {
				string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
				string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
				if (files.Length > 0) {
					found = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(files[0]) };
				} else if (Engine.Assets != null) {
					Engine._assetMode++;
					try { found = Engine.Assets(path, type); } finally { Engine._assetMode--; }
				}
				_cache[path] = found;
			}
			return type.IsInstanceOfType(found) ? found : null;
		}
	}

	public class Camera : Behaviour
	{
		public static Camera main {
			get {
				foreach (Behaviour b in Engine._live)
					if (b is Camera && b.isActiveAndEnabled && b.gameObject.tag == "MainCamera") return (Camera)b;
				return null;
			}
		}
	}

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		/// <summary>
		/// Plays nothing and leaves isPlaying unchanged; Unity plays the clip once alongside the
		/// source.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
	}

	public class Collider : Behaviour { }

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
	}

	public static class Physics
	{
		/// <summary>
		/// Every collider is treated as a sphere of its radius around its transform's position,
		/// with no centre offset or scale; Unity tests each collider's actual shape.
		/// </summary>
		public static Collider[] OverlapSphere(Vector3 position, float radius) {
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Engine._colliders)
				if (c.isActiveAndEnabled && Vector3.Distance(c.transform.position, position) <= radius + ((SphereCollider)c).radius) list.Add(c);
			return list.ToArray();
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) {
			List<RaycastHit> list = new List<RaycastHit>();
			foreach (Collider c in Engine._colliders) {
				if (!c.isActiveAndEnabled) continue;
				Vector3 center = c.transform.position;
				float along = Vector3.Dot(center - ray.origin, ray.direction);
				if (along < 0 || along > maxDistance) continue;
				Vector3 point = ray.origin + ray.direction * along;
				// The hit point is the spot on the ray nearest the centre, not where the ray
				// enters the sphere as Unity's RaycastHit.point gives.
				if (Vector3.Distance(point, center) <= ((SphereCollider)c).radius) list.Add(new RaycastHit { collider = c, point = point });
			}
			return list.ToArray();
		}
	}

	/// <summary>While playing, emits particles from its transform along its forward that move and expire.</summary>
	public class ParticleSystem : Behaviour
	{
		public struct Particle
		{
			public Vector3 position;
			internal Vector3 velocity;
			internal float life;
		}

		public float emissionRate = 20f, startSpeed = 10f, startLifetime = 1f;
		bool _playing;
		float _toEmit;
		List<Particle> _particles = new List<Particle>();

		public void Play() { _playing = true; }
		public void Stop() { _playing = false; }

		public int GetParticles(Particle[] particles) {
			int n = Math.Min(particles.Length, _particles.Count);
			for (int i = 0; i < n; i++) particles[i] = _particles[i];
			return n;
		}

		internal override void Tick(float dt) {
			for (int i = _particles.Count - 1; i >= 0; i--) {
				Particle p = _particles[i];
				p.life -= dt;
				p.position = p.position + p.velocity * dt;
				if (p.life <= 0) _particles.RemoveAt(i); else _particles[i] = p;
			}
			if (!_playing) return;
			for (_toEmit += emissionRate * dt; _toEmit >= 1; _toEmit--)
				_particles.Add(new Particle { position = transform.position, velocity = transform.forward * startSpeed, life = startLifetime });
		}
	}

	public struct AnimatorStateInfo
	{
		internal string _name;
		public float normalizedTime;
		public bool IsName(string name) { return _name == name; }
	}

	/// <summary>
	/// Parameters, states and events: the state playing is the first one whose condition holds; an event calls a
	/// method by name on the behaviours of this GameObject once per cycle of its state.
	/// </summary>
	public class Animator : Behaviour
	{
		class State
		{
			public string name, method;
			public float length, eventTime;
			public Func<Animator, bool> when;
		}

		public float speed = 1f;
		List<State> _states = new List<State>();
		Dictionary<string, float> _params = new Dictionary<string, float>();
		State _current;
		float _time;

		/// <summary>Not Unity's: the host sets up a state (what its clip carries) on a prefab.</summary>
		public void AddState(string name, float length, Func<Animator, bool> when, float eventTime = -1, string method = null) {
			_states.Add(new State { name = name, length = length, when = when, eventTime = eventTime, method = method });
		}

		public void SetBool(string name, bool value) { _params[name] = value ? 1 : 0; }
		public void SetFloat(string name, float value) { _params[name] = value; }
		public void SetInteger(string name, int value) { _params[name] = value; }
		public bool GetBool(string name) { return GetFloat(name) != 0; }
		public int GetInteger(string name) { return (int)GetFloat(name); }
		public float GetFloat(string name) { float v; return _params.TryGetValue(name, out v) ? v : 0; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) {
			State s = Current();
			return new AnimatorStateInfo { _name = s == null ? "" : s.name, normalizedTime = s == null ? 0 : _time / s.length };
		}

		State Current() {
			State s = _states.Find(x => x.when == null || x.when(this));
			if (s != _current) { _current = s; _time = 0; }
			return s;
		}

		internal override void Tick(float dt) {
			State s = Current();
			if (s == null) return;
			float before = _time;
			_time += dt * speed;
			if (s.method != null && Math.Floor(before / s.length - s.eventTime) < Math.Floor(_time / s.length - s.eventTime))
				foreach (Component c in gameObject._components.ToArray())
					if (c is MonoBehaviour) Engine.Call(c, s.method);
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public float progress;
		public bool isDone;
	}

	public class WWWForm
	{
		List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
		public void AddField(string name, string value) { _fields.Add(new KeyValuePair<string, string>(name, value)); }
		public byte[] data {
			get {
				List<string> parts = new List<string>();
				foreach (KeyValuePair<string, string> f in _fields) parts.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? ""));
				return Encoding.UTF8.GetBytes(string.Join("&", parts));
			}
		}
	}

	/// <summary>A real request through System.Net.Http; text is empty until done or when it failed.</summary>
	public class WWW : IDisposable
	{
		static HttpClient _client = new HttpClient();
		System.Threading.Tasks.Task<string> _task;

		public WWW(string url) { _task = _client.GetStringAsync(url); }
		public WWW(string url, WWWForm form) {
			ByteArrayContent content = new ByteArrayContent(form.data);
			content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
			_task = Send(url, content);
		}
		static async System.Threading.Tasks.Task<string> Send(string url, HttpContent content) {
			HttpResponseMessage response = await _client.PostAsync(url, content);
			return await response.Content.ReadAsStringAsync();
		}

		public bool isDone { get { return _task.IsCompleted; } }
		public string text { get { return _task.IsCompletedSuccessfully ? _task.Result : ""; } }
		public void Dispose() { }
	}
}

namespace UnityEngine.AI
{
	/// <summary>Moves its transform straight toward the destination at its speed (open ground, no mesh).</summary>
	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		public int avoidancePriority = 50;
		Vector3 _destination;
		bool _hasPath, _stopped;

		public bool isOnNavMesh { get { return isActiveAndEnabled; } }
		public void Warp(Vector3 position) { transform.position = position; _hasPath = false; }
		/// <summary>
		/// Always returns true; Unity returns false when the destination cannot be requested.
		/// </summary>
		public bool SetDestination(Vector3 target) { _destination = target; _hasPath = true; return true; }
		public void Stop() { _stopped = true; }
		public void Resume() { _stopped = false; }

		internal override void Tick(float dt) {
			if (_stopped || !_hasPath) return;
			Vector3 dir = _destination - transform.position;
			dir.y = 0;
			float step = speed * dt;
			if (dir.magnitude <= step) { transform.position = _destination; _hasPath = false; return; }
			transform.position = transform.position + dir.normalized * step;
			transform.rotation = Quaternion.LookRotation(dir);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>On the next frame: destroys what DontDestroyOnLoad did not keep and builds the scene through the host.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName) {
			Engine._pendingScene = sceneName;
			Engine._pendingOperation = new AsyncOperation();
			return Engine._pendingOperation;
		}
	}
}

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature) {
			// Only logs; Unity sends the transaction to its analytics service.
			Debug.Log("Analytics.Transaction: " + productId + " " + amount + " " + currency);
		}
	}
}
