/*
 * Reuses instances of one prefab. GetObject scans round-robin from the last handed-out slot for an
 * inactive object, recreating destroyed slots, then activates and returns it. If every slot is
 * active it instantiates and appends a new one. Clean destroys all instances and resets the scan.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameObjectCache {
	public Object _targetObj;
	public List<GameObject> _objList = new List<GameObject>();

	int _currentIndex = -1;

	public GameObject GetObject() {
		for (int i = 0; i < _objList.Count; ++i) {
			++_currentIndex;
			if (_currentIndex >= _objList.Count) {
				_currentIndex = 0;
			}
			
			GameObject obj = _objList[_currentIndex];
			
			if(obj == null) {
				obj = GameObject.Instantiate(_targetObj) as GameObject;
				obj.SetActive(false);
				_objList[_currentIndex] = obj;
			}
			
			if (obj.activeInHierarchy == false) {
				obj.SetActive(true);
				
				return obj;
			}
		}

		GameObject addObj = GameObject.Instantiate(_targetObj) as GameObject;
		_objList.Add(addObj);
		
		// Resets so the next scan starts at slot 0.
		_currentIndex = -1;
		
		return addObj;
	}

	public void Clean() {
		for (int i = 0; i < _objList.Count; ++i) {
			GameObject obj = _objList[i];

			if(obj != null) {
				GameObject.Destroy(obj);
			}
		}

		_objList.Clear();
		_currentIndex = -1;
	}
}
