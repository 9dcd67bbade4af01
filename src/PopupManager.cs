/*
 * Manages popups and a shared loading overlay by canvas sortingOrder, on one manager object that
 * survives scene loads. Initialize must run before the static methods, since they all dereference
 * _instance. Popup gives each window the next sort order and tracks it. Update drops entries once
 * they are deactivated or destroyed. Back acts on the newest entry, or swallows input while the
 * loading overlay sits above it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupManager : MonoBehaviour {
	static PopupManager _instance = null;

	Object _okUI = null;
	Object _okcancelUI = null;
	static GameObject _loadingUI = null;

	List<GameObject> _popupList = new List<GameObject>();

	/// <summary>
	/// Each popup or loading overlay shown takes the next value, so later ones render above earlier
	/// ones.
	/// </summary>
	int lastSortIndex = 10000;

	public void Awake() {
		GameObject.DontDestroyOnLoad(gameObject);
	}

	public static void Initialize() {
		if (_instance == null) {
			_instance = FindObjectOfType(typeof(PopupManager)) as PopupManager;
			
			if (_instance == null) {
				_instance = new GameObject("PopupManager", typeof(PopupManager)).GetComponent<PopupManager>();
			}
		}
	}

	void Start () {
		
	}
	
	void Update () {
		foreach (GameObject popUpUI in _popupList) {
			if (popUpUI != null) {
				if (popUpUI.activeInHierarchy == false) {
					// Removing during foreach invalidates the enumerator, so it breaks and
					// recurses to rescan from the start, one removal per pass.
					_popupList.Remove(popUpUI);
					GameObject.Destroy(popUpUI);
					Update();
					break;
				}
			} else {
				_popupList.Remove(popUpUI);
					Update();
					break;
			}
		}
	}

    public static void ResetAll()
    {
        // Only inactive entries are destroyed. The list is then cleared, so active popups stay on
        // screen but are no longer tracked.
        foreach (GameObject popUpUI in _instance._popupList)
        {
            if (popUpUI != null && popUpUI.activeInHierarchy == false)
            {
                Destroy(popUpUI);
            }
        }

        _instance._popupList.Clear();
    }

	public int GetCount() {
		return _popupList.Count;
	}

	public static bool Back() {
		if(_instance._popupList.Count > 0) {
			GameObject popUpUI = _instance._popupList[_instance._popupList.Count - 1];
			if (popUpUI != null) {
				// If the loading overlay is showing above the top popup, the input is consumed and
				// nothing closes.
				if (_loadingUI != null && _loadingUI.activeInHierarchy && popUpUI.GetComponent<Canvas>().sortingOrder < _loadingUI.GetComponent<Canvas>().sortingOrder) {
					return true;
				}

				// Popups with an OkCancelUI go through OnClickCancel. Others are deactivated here,
				// and Update destroys them later.
				OkCancelUI cancelUI = popUpUI.GetComponent<OkCancelUI>();
				if(cancelUI != null) {
					cancelUI.OnClickCancel();
					return true;
				}

				popUpUI.SetActive(false);
			}
			return true;
		} else {
			if (_loadingUI != null && _loadingUI.activeInHierarchy) {
				return true;
			}
		}

		return false;
	}

	public static void EnableLoadingUI() {
		// The overlay is built once and parented to the persistent manager, then reused on later
		// calls.
		if (_loadingUI == null) {
			Object ui = ResourceManager.LoadObject("UI/LoadingUI");
			_loadingUI = Instantiate (ui) as GameObject;
			_loadingUI.transform.SetParent(_instance.transform);
			_loadingUI.transform.localPosition = Vector3.zero;
			_loadingUI.transform.localScale = Vector3.one;
			_loadingUI.SetActive (false);
		}

		_loadingUI.SetActive (true);
		_loadingUI.GetComponent<Canvas>().sortingOrder = _instance.lastSortIndex;
		_instance.lastSortIndex++;
	}

	public static void DisableLoadingUI() {
		if(_loadingUI != null) {
			_loadingUI.SetActive(false);
		}
	}

	public static void Popup(GameObject ui) {
		ui.GetComponent<Canvas>().sortingOrder = _instance.lastSortIndex;
		_instance.lastSortIndex++;
		_instance._popupList.Add (ui);
	}

	public static void OKPopup(int id, string msg, PopupCallback callback = null) {
		if (_instance._okUI == null) {
			_instance._okUI = ResourceManager.LoadObject("UI/OkUI");
		}

		GameObject ui = Instantiate (_instance._okUI) as GameObject;
		ui.GetComponent<OkCancelUI>().Initialize(id, msg, callback);

		ui.transform.localPosition = Vector3.zero;
		ui.transform.localScale = Vector3.one;

		Popup(ui);
	}

	public static void OKCancelPopup(int id, string msg, PopupCallback callback) {
		if (_instance._okcancelUI == null) {
			_instance._okcancelUI = ResourceManager.LoadObject("UI/OkCancelUI");
		}

		GameObject ui = Instantiate (_instance._okcancelUI) as GameObject;
		ui.GetComponent<OkCancelUI>().Initialize(id, msg, callback);

		ui.transform.localPosition = Vector3.zero;
		ui.transform.localScale = Vector3.one;

		Popup(ui);
	}
}
