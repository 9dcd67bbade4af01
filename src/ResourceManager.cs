using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Loads assets once per path and hands out pooled instances of prefabs, one GameObjectCache per
/// prefab. Released instances wait, inactive, under this manager's own object, which survives
/// scene loads; instances destroyed with a scene are refilled by their cache.
/// </summary>
public class ResourceManager : MonoBehaviour {
	static ResourceManager _instance = null;

	Dictionary<string, Object> _objectDic = new Dictionary<string, Object>();
	Dictionary<Object, GameObjectCache> _cacheDic = new Dictionary<Object, GameObjectCache>();
	List<ResourceReleaseTimer> _timerList = new List<ResourceReleaseTimer>();

	public void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	static void Initialize() {
		if (_instance == null) {
			_instance = FindObjectOfType(typeof(ResourceManager)) as ResourceManager;

			if (_instance == null) {
				_instance = new GameObject("ResourceManager", typeof(ResourceManager)).GetComponent<ResourceManager>();
			}
		}
	}

	void Update() {
		for (int i = _timerList.Count - 1; i >= 0; --i) {
			ResourceReleaseTimer timer = _timerList[i];
			timer._time -= Time.deltaTime;

			if (timer._time <= 0f) {
				_timerList.RemoveAt(i);

				// The object may have been destroyed with its scene meanwhile.
				if (timer._object != null) {
					Release(timer._object);
				}
			}
		}
	}

	public static Object LoadObject(string path) {
		Initialize();

		Object obj;
		if (!_instance._objectDic.TryGetValue(path, out obj)) {
			obj = Resources.Load(path);
			_instance._objectDic[path] = obj;
		}

		return obj;
	}

	public static GameObject Load(string path) {
		return Load(LoadObject(path), null);
	}

	public static GameObject Load(string path, Transform parent) {
		return Load(LoadObject(path), parent);
	}

	public static GameObject Load(Object prefab) {
		return Load(prefab, null);
	}

	/// <summary>
	/// Returns an active instance of the prefab under parent (at the root when parent is null),
	/// keeping its local position, rotation and scale; null when the prefab is missing.
	/// </summary>
	public static GameObject Load(Object prefab, Transform parent) {
		Initialize();

		if (prefab == null) {
			return null;
		}

		GameObjectCache cache;
		if (!_instance._cacheDic.TryGetValue(prefab, out cache)) {
			cache = new GameObjectCache();
			cache._targetObj = prefab;
			_instance._cacheDic[prefab] = cache;
		}

		GameObject obj = cache.GetObject();
		obj.transform.SetParent(parent, false);

		// A timer left from the object's last use must not release it in this one.
		_instance._timerList.RemoveAll(timer => timer._object == obj);

		return obj;
	}

	/// <summary>
	/// Deactivates the object and parks it under this manager, out of its parent.
	/// </summary>
	public static void Release(GameObject go) {
		Initialize();

		go.SetActive(false);
		go.transform.SetParent(_instance.transform, false);
	}

	public static void ReleaseAtTime(GameObject go, float seconds) {
		Initialize();

		ResourceReleaseTimer timer = new ResourceReleaseTimer();
		timer._object = go;
		timer._time = seconds;
		_instance._timerList.Add(timer);
	}

	public static Sprite LoadSprite(string path) {
		return Resources.Load<Sprite>(path);
	}
}
