/*
 * Runs HTTP requests one at a time through Unity's WWW class. Post builds a request record and
 * appends it to a list on a single persistent component. A coroutine started in Awake takes the
 * head of the list, waits until the request finishes or ten seconds pass, and passes the result to
 * the callback. It removes the entry only after that.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public class HttpManager : MonoBehaviour {
	/// <summary>
	/// Request record. Because it is a struct, WaitForRequest works on a copy, so the _www and
	/// _result it sets reach the callback but not the list entry.
	/// </summary>
	public struct HttpParam {
		public int _id;
		public WWW _www;
		public string _url;
		public WWWForm _form;
		public bool _error;
		public string _result;
		public HttpRequestDelegate _callback;

		void Reset() {
			_error = false;
		}

		public void Load(string text) {
			Reset();

			_result = text;
		}
	}

	public delegate void HttpRequestDelegate(int id, HttpParam result);
	
	private static HttpManager _instance;
	
	private List<HttpParam> _resultList = new List<HttpParam>();

	public void Awake() {
		DontDestroyOnLoad(gameObject);

		StartCoroutine(NextRequest());
	}
	
	//object have to call
	public static void Initialize() {
		// Reuses an HttpManager already in the scene, or creates one on a new GameObject, whose
		// Awake keeps it across scene loads and starts the queue.
		if(_instance == null) {
			_instance = FindObjectOfType(typeof(HttpManager)) as HttpManager;

			if(_instance == null) {
				_instance = new GameObject("HttpManager", typeof(HttpManager)).GetComponent<HttpManager>();
			}

		}
	}
	
	public static void Post(int id, string url, Dictionary<string, string> data, HttpRequestDelegate callback) {

		if (_instance == null) {
			HttpManager.Initialize();
		}

		HttpParam temp;
		temp = new HttpParam();
		temp._id = id;
		temp._url = url;
		temp._error = false;


		if (data != null) {
			temp._form = new WWWForm();

			foreach (KeyValuePair<string, string> pair in data) {
				temp._form.AddField(pair.Key, pair.Value);
			}
		}

		temp._callback = callback;

		_instance._resultList.Add(temp);
		
		if (temp._form != null) {
			Debug.Log("Server connect : " + url + "/" + Encoding.UTF8.GetString(temp._form.data));
		}
		else {
			Debug.Log("Server connect : " + url);
		}
	}

	private IEnumerator NextRequest() {
		while (true) {
			if (_resultList.Count > 0) {
				yield return StartCoroutine(WaitForRequest(_resultList[0]));
				_resultList.RemoveAt(0);
			}
			yield return null;
		}
	}
	
	private IEnumerator WaitForRequest(HttpParam result) {

		//create
		if (result._form != null) {
			result._www = new WWW(result._url, result._form);
		}
		else {
			result._www = new WWW(result._url);
		}


		//listening
		var timer = 0f;
		const float timeOut = 10f;

		// The timer adds up frame times, so the ten-second limit is measured in game time.
		while (result._www.isDone == false) {
			if (timer > timeOut) {
				result._error = true;
				Debug.Log("Time out!!");
				break;
			}

			timer += Time.deltaTime;
			yield return null;
		}
		
		result.Load(result._www.text);

		var hasCompleteListener = result._callback == null ? false : true;
		Debug.Log("Server result : " + result._www.text);

		if (hasCompleteListener) {
			result._callback(result._id, result);
		}
		else {
			Debug.Log("Can not found complete listener");
		}


		result._www.Dispose();
	}
}
