// Stand-in for the Unity engine's object model: objects, components, the frame loop and coroutines.
// Not Unity's code: written from the game's calls, with a few members (class Engine) for the host and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string _name = "";
		internal bool _destroyed;

		public string name { get { return _name; } set { _name = value; } }

		static bool IsNull(Object o) { return (object)o == null || o._destroyed; }
		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static Object Instantiate(Object original) { return Engine.Clone(original, null); }
		public static Object Instantiate(Object original, Transform parent) { return Engine.Clone(original, parent); }
		public static void Destroy(Object obj) { if (obj != null) Engine._destroyQueue.Add(obj); }
		public static void DontDestroyOnLoad(Object obj) {
			GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
			go.transform.root.gameObject._keep = true;
		}
		/// <summary>
		/// Only live Behaviours are searched, so asking for a Transform or another component that
		/// is not a Behaviour finds nothing in this stub, while Unity finds any active component.
		/// </summary>
		public static Object FindObjectOfType(Type type) {
			foreach (Behaviour b in Engine._live)
				if (!b._destroyed && type.IsInstanceOfType(b) && b.gameObject.activeInHierarchy) return b;
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public sealed class GameObject : Object
	{
		internal List<Component> _components = new List<Component>();
		internal bool _active = true, _keep, _asset;
		public Transform transform;
		public string tag = "Untagged";

		public GameObject(string name) {
			this.name = name;
			_asset = Engine._assetMode > 0;
			// Every object gets a RectTransform in this stub; Unity gives a plain Transform unless
			// the object is a UI element.
			transform = new RectTransform();
			transform.gameObject = this;
			_components.Add(transform);
			if (!_asset) Engine.Objects.Add(this);
		}
		public GameObject(string name, params Type[] components) : this(name) {
			foreach (Type t in components) AddComponent(t);
		}

		public GameObject gameObject { get { return this; } }
		public bool activeInHierarchy {
			get { return _active && !_destroyed && (transform._parent == null || transform._parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			if (_active == value) return;
			_active = value;
			// Activating runs Awake for components not yet awoken, and deactivating stops
			// coroutines; no OnEnable or OnDisable is called here, unlike Unity.
			if (value) Engine.AwakeTree(this);
			else Engine.StopInactiveCoroutines();
		}

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			_components.Add(c);
			Engine.Register(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) {
			foreach (Component c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>() {
			if (!activeInHierarchy && !_asset) return default(T);
			T found = GetComponent<T>();
			if (found != null) return found;
			for (int i = 0; i < transform.childCount; i++) {
				GameObject child = transform.GetChild(i).gameObject;
				if (!child._active) continue;
				found = child.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() {
			List<T> list = new List<T>();
			Collect(list);
			return list.ToArray();
		}
		void Collect<T>(List<T> list) {
			if (!_active) return;
			foreach (Component c in _components) if (!c._destroyed && c is T) list.Add((T)(object)c);
			for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.Collect(list);
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
		public Transform transform { get { return _gameObject.transform; } }
		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
		// Engine components advance their own state once a frame, after the scripts' Update.
		internal virtual void Tick(float dt) { }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true, _awoken, _started;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public bool isActiveAndEnabled { get { return _enabled && !_destroyed && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			Engine._coroutines.Add(c);
			Engine.Step(c);
			return c;
		}
		public void StopCoroutine(Coroutine c) { if (c != null) c._done = true; }
		public void StopAllCoroutines() {
			foreach (Coroutine c in Engine._coroutines) if (c._owner == this) c._done = true;
		}
		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal bool _done;
		internal object _wait;
		internal long _frame, _phase;
		internal float _until;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _routine = routine; }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal float _seconds;
		public WaitForSecondsRealtime(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>
	/// Not Unity's: the frame loop and the few hooks the host and tests use (run a frame, give scenes and assets,
	/// press Back, start over in a folder).
	/// </summary>
	public static class Engine
	{
		/// <summary>Scene builders by name; SceneManager.LoadSceneAsync builds through them.</summary>
		public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		/// <summary>Gives the asset for a Resources path and type (prefabs, placeholders), or null.</summary>
		public static Func<string, Type, Object> Assets;
		/// <summary>Set by Application.Quit.</summary>
		public static bool Quit;

		/// <summary>Every live object, in the order made (the host finds what to tap and show here).</summary>
		public static List<GameObject> Objects = new List<GameObject>();
		internal static List<Behaviour> _live = new List<Behaviour>();
		internal static List<Collider> _colliders = new List<Collider>();
		internal static List<Coroutine> _coroutines = new List<Coroutine>();
		internal static List<Object> _destroyQueue = new List<Object>();
		static List<Action> _later = new List<Action>();
		internal static int _assetMode, _buildMode;
		internal static long _frame, _phase;
		internal static bool _back, _backNext;
		internal static string _pendingScene;
		internal static AsyncOperation _pendingOperation;
		static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

		/// <summary>Clears every object and starts the clock again, with the save folder under root.</summary>
		public static void Reset(string root) {
			foreach (GameObject go in Objects.ToArray()) Kill(go);
			Objects.Clear(); _live.Clear(); _colliders.Clear(); _coroutines.Clear(); _destroyQueue.Clear(); _later.Clear();
			_frame = 0; _phase = 0; _back = _backNext = false; _pendingScene = null; Quit = false;
			Time.time = 0;
			Resources._cache.Clear();
			Application.persistentDataPath = System.IO.Path.Combine(root, "files");
			System.IO.Directory.CreateDirectory(Application.persistentDataPath);
		}

		/// <summary>Builds a scene at once (the host's first scene).</summary>
		public static void LoadScene(string name) {
			foreach (GameObject go in Objects.ToArray())
				if (!go._destroyed && go.transform._parent == null && !go._keep) Kill(go);
			_buildMode++;
			try { Scenes[name](); } finally { _buildMode--; }
			foreach (GameObject go in Objects.ToArray()) if (go.transform._parent == null) AwakeTree(go);
		}

		/// <summary>Presses the Back key: Input.GetKeyUp(KeyCode.Escape) holds in the next frame.</summary>
		public static void PressBack() { _backNext = true; }

		/// <summary>Runs the action at the start of the next frame (SDK stand-ins answer this way).</summary>
		public static void Later(Action action) { _later.Add(action); }

		/// <summary>Runs one frame of 1/50 s.</summary>
		public static void Frame() {
			_frame++;
			Time.time += Time.deltaTime;
			_back = _backNext; _backNext = false;

			List<Action> later = _later; _later = new List<Action>();
			foreach (Action a in later) Guard(a);

			if (_pendingScene != null) {
				string scene = _pendingScene; _pendingScene = null;
				LoadScene(scene);
				_pendingOperation.progress = 1f; _pendingOperation.isDone = true;
			}

			Behaviour[] list = _live.ToArray();
			foreach (Behaviour b in list)
				if (!b._started && b._awoken && b.isActiveAndEnabled) { b._started = true; Call(b, "Start"); }
			// Only Start and Update are called each frame; this stub calls no FixedUpdate or
			// LateUpdate, which Unity does.
			foreach (Behaviour b in list)
				if (b._started && b.isActiveAndEnabled) Call(b, "Update");
			foreach (Behaviour b in list)
				if (b.isActiveAndEnabled) {
					try { b.Tick(Time.deltaTime); } catch (Exception e) { Debug.LogError(e); }
				}

			_phase++;
			foreach (Coroutine c in _coroutines.ToArray()) if (!c._done && Ready(c)) Step(c);
			_coroutines.RemoveAll(c => c._done);

			while (_destroyQueue.Count > 0) {
				Object[] queue = _destroyQueue.ToArray(); _destroyQueue.Clear();
				foreach (Object o in queue) {
					if (o is GameObject) Kill((GameObject)o);
					else o._destroyed = true;
				}
			}
			_back = false;
		}

		static bool Ready(Coroutine c) {
			object w = c._wait;
			if (w == null) return _frame > c._frame;
			if (w is WaitForEndOfFrame) return _phase > c._phase;
			if (w is WaitForSeconds) return Time.time >= c._until - 0.0001f;
			if (w is WaitForSecondsRealtime) return RealTime() >= c._until;
			if (w is Coroutine) return ((Coroutine)w)._done;
			// Any other yielded object, an AsyncOperation included, resumes on the next frame
			// here, where Unity waits until the operation is done.
			return _frame > c._frame;
		}

		static System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
		static float RealTime() { return (float)_clock.Elapsed.TotalSeconds; }

		internal static void Step(Coroutine c) {
			if (c._owner._destroyed || !c._owner.gameObject.activeInHierarchy) { c._done = true; return; }
			bool more;
			try { more = c._routine.MoveNext(); }
			catch (Exception e) { Debug.LogError(e); more = false; }
			if (!more) { c._done = true; return; }
			c._wait = c._routine.Current;
			c._frame = _frame; c._phase = _phase;
			if (c._wait is WaitForSeconds) c._until = Time.time + ((WaitForSeconds)c._wait)._seconds;
			if (c._wait is WaitForSecondsRealtime) c._until = RealTime() + ((WaitForSecondsRealtime)c._wait)._seconds;
		}

		internal static void StopInactiveCoroutines() {
			foreach (Coroutine c in _coroutines)
				if (!c._done && (c._owner._destroyed || !c._owner.gameObject.activeInHierarchy)) c._done = true;
		}

		internal static void Register(Component c) {
			GameObject go = c.gameObject;
			if (go._asset) return;
			Behaviour b = c as Behaviour;
			if (b == null) return;
			_live.Add(b);
			if (c is Collider) _colliders.Add((Collider)c);
			if (_buildMode == 0 && go.activeInHierarchy) Awake(b);
		}

		static void Awake(Behaviour b) {
			if (b._awoken || b._destroyed) return;
			b._awoken = true;
			Call(b, "Awake");
		}

		internal static void AwakeTree(GameObject go) {
			if (go._asset || _buildMode > 0 || !go.activeInHierarchy) return;
			foreach (Component c in go._components.ToArray()) if (c is Behaviour) Awake((Behaviour)c);
			for (int i = 0; i < go.transform.childCount; i++) AwakeTree(go.transform.GetChild(i).gameObject);
		}

		static void Kill(GameObject go) {
			if (go._destroyed) return;
			for (int i = go.transform.childCount - 1; i >= 0; i--) Kill(go.transform.GetChild(i).gameObject);
			foreach (Component c in go._components) if (c is Behaviour && ((Behaviour)c)._awoken) Call(c, "OnDestroy");
			go._destroyed = true;
			foreach (Component c in go._components) c._destroyed = true;
			if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
			Objects.Remove(go);
			_live.RemoveAll(b => b._gameObject == go);
			_colliders.RemoveAll(b => b._gameObject == go);
			StopInactiveCoroutines();
		}

		static void Guard(Action a) {
			try { a(); } catch (Exception e) { Debug.LogError(e); }
		}

		/// <summary>Calls a message method (Awake, Start, Update, OnDestroy, or an animation event) by name, as Unity does.</summary>
		internal static void Call(Component target, string method) {
			Type type = target.GetType();
			string key = type.FullName + ":" + method;
			MethodInfo m;
			if (!_methods.TryGetValue(key, out m)) {
				for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				_methods[key] = m;
			}
			if (m == null) return;
			try { m.Invoke(target, null); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}

		// Instantiate: copies the hierarchy, every component and its public or [SerializeField] fields; a field that
		// points into the original's hierarchy points at the matching part of the clone.
		internal static Object Clone(Object original, Transform parent) {
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			_buildMode++;
			GameObject root;
			try {
				root = CloneTree(source, map);
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
			} finally { _buildMode--; }
			if (parent != null) root.transform.SetParent(parent, false);
			AwakeTree(root);
			return original is Component ? map[original] : root;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name);
			go.tag = source.tag;
			go._active = source._active;
			Transform t = source.transform;
			go.transform._localPosition = t._localPosition;
			go.transform._localRotation = t._localRotation;
			go.transform._localScale = t._localScale;
			((RectTransform)go.transform).sizeDelta = ((RectTransform)t).sizeDelta;
			map[source] = go;
			map[t] = go.transform;
			foreach (Component c in source._components) {
				if (c is Transform) continue;
				Component copy = go.AddComponent(c.GetType());
				if (c is Behaviour) ((Behaviour)copy)._enabled = ((Behaviour)c)._enabled;
				map[c] = copy;
			}
			for (int i = 0; i < t.childCount; i++) {
				GameObject child = CloneTree(t.GetChild(i).gameObject, map);
				child.transform._parent = go.transform;
				go.transform._children.Add(child.transform);
			}
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Values that are not Objects are assigned by reference, so a List or an array
					// of plain values is shared by the original and the clone. A public
					// [NonSerialized] field is copied too. Unity's Instantiate gives the clone its
					// own copy and skips such fields.
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					object value = f.GetValue(from);
					if (value is Object) value = Remap((Object)value, map);
					else if (value is Array && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType())) {
						Array array = (Array)((Array)value).Clone();
						for (int i = 0; i < array.Length; i++) array.SetValue(Remap((Object)array.GetValue(i), map), i);
						value = array;
					}
					f.SetValue(to, value);
				}
			}
		}

		static Object Remap(Object o, Dictionary<Object, Object> map) {
			Object found;
			return (object)o != null && map.TryGetValue(o, out found) ? found : o;
		}
	}
}
