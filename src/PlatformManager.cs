/*
 * Stores and fetches string data as Google Play saved-game snapshots through one persistent
 * component. Save and Load act at once when the Google Play connection is up. Otherwise they set a
 * pending flag and connect; the connection handler then refreshes the list of available saves, and
 * the saves-loaded handler replays the pending call with the stored key and data. Results come
 * back through the static SaveResult and LoadResult events, where LoadResult's third argument is
 * false only when a snapshot was actually read. Each library callback unsubscribes itself first,
 * so one registration handles exactly one reply.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Advertisements;

public class PlatformManager : MonoBehaviour
{
	/// <summary>
	/// Set by Initialize, which must run before Save or Load, because both reach instance handlers
	/// and coroutines through this field.
	/// </summary>
	static PlatformManager _instance = null;

	/// <summary>
	/// Keeps the component alive across scene loads, so pending callbacks and coroutines still have
	/// their target.
	/// </summary>
	public void Awake()
	{
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// Reuses a PlatformManager already in the scene if there is one, otherwise creates a
	/// GameObject to host it; once _instance is set, later calls do nothing.
	/// </summary>
	public static void Initialize()
	{
		if(_instance == null)
		{
			_instance = FindObjectOfType(typeof(PlatformManager)) as PlatformManager;

			if(_instance == null)
			{
				GameObject parentObj = new GameObject("PlatformManager");

				_instance = parentObj.AddComponent<PlatformManager>();
			}
		}
	}

	private static IEnumerator _cloudSave = null;

	public static event Action<bool> SaveResult;
	/// <summary>
	/// Marks a Save waiting for a connection; it is cleared before the replay or failure report, so
	/// each pending request finishes once.
	/// </summary>
	static bool _saveProcess = false;

	public static event Action<string, string, bool> LoadResult;
	/// <summary>
	/// Same role for Load; both flags can be set together and are then handled one after the other.
	/// </summary>
	static bool _loadProcess = false;

	/// <summary>
	/// Both Save and Load write _key, so a replay after connecting uses the key from whichever of
	/// them was called last.
	/// </summary>
	static string _key = "";
	static string _data = "";

	/// <summary>
	/// Subscribes only when not yet connected, so each connection attempt yields one
	/// ConnectionResultReceived call.
	/// </summary>
	static void Connect()
	{
		if( !SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.IsConnected ) 
		{
			GooglePlayConnection.ActionConnectionResultReceived += _instance.ConnectionResultReceived;
			SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.Connect();
		}
	}

	public static void Save(string key, string data)
	{
		_key = key;
		_data = data;

		// A null data string is reported as a failed save right away, without touching the
		// connection.
		if(data == null)
		{
			Debug.LogError("Null exception!!");

			SaveResult(false);

			return;
		}

		Debug.Log("Save to cloud");
		Debug.Log("Key : " + key);
		Debug.Log("Data : " + data);

		if( SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.IsConnected )
		{
	        _cloudSave = _instance.MakeScreenshotAndSaveGameData(key, data);
	        _instance.StartCoroutine(_cloudSave);
		}
		else
		{
			Debug.Log("Connection first!!!");

			// The stored _key and _data let ActionAvailableGameSavesLoaded repeat this call once
			// connected.
			_saveProcess = true;

			Connect();
		}
	}

	/// <summary>
	/// Waiting for the end of the frame lets ReadPixels read the finished frame; it copies the 16
	/// by 16 block at the screen's lower-left corner into a cover image. The key is both the
	/// snapshot name and its description, the current UTC tick count is passed as played time, and
	/// the texture is destroyed right after the request is sent.
	/// </summary>
	IEnumerator MakeScreenshotAndSaveGameData(string key, string data)
	{
		yield return new WaitForEndOfFrame();

	    int width = 16;
	    int height = 16;
	    	
	    Texture2D Screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
	        
	    Screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
	        
	    Screenshot.Apply();

		Int64 totalPlayedTime = System.DateTime.UtcNow.Ticks;

		// Subscribing before CreateNewSnapshot ensures the reply is caught; ActionGameSaveResult
		// removes the subscription again.
		GooglePlaySavedGamesManager.ActionGameSaveResult += ActionGameSaveResult;
		SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot (key, key, Screenshot, data, totalPlayedTime);

		Destroy(Screenshot);
	}

	private void ActionGameSaveResult(GP_SpanshotLoadResult result) 
	{
		GooglePlaySavedGamesManager.ActionGameSaveResult -= ActionGameSaveResult;

		Debug.Log ("ActionGameSaveResult: " + result.Message);

		SaveResult(result.IsSucceeded);
	}

	/// <summary>
	/// Only the cached AvailableGameSaves list is searched, by exact Title match, and the first
	/// match is loaded by name; no match reports empty title and data with true.
	/// </summary>
	public static void Load(string key)
	{
		_key = key;

		if( SA.Common.Pattern.Singleton<GooglePlayConnection>.Instance.IsConnected )
		{
			for(int i = 0; i < SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Count; i++)
			{
				GP_SnapshotMeta save = SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves[i];

				if( save != null && save.Title.Equals(key) )
				{
					GooglePlaySavedGamesManager.ActionGameSaveLoaded += _instance.ActionGameSaveLoaded;
					SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.LoadSpanshotByName(save.Title);
					return;
				}
			}

			Debug.Log("Not found google play saved data : " + key);
			LoadResult(string.Empty, string.Empty, true);
		}
		else
		{
			_loadProcess = true;

			Connect();
		}
	}

	/// <summary>
	/// On success the saves list is loaded before any pending work runs, so a replayed Load
	/// searches a fresh list; on failure every pending request is reported as failed.
	/// </summary>
	private void ConnectionResultReceived(GooglePlayConnectionResult result) 
	{
		GooglePlayConnection.ActionConnectionResultReceived -= ConnectionResultReceived;

		if(result.IsSuccess)
		{
			Debug.Log("Google play service connect success");

			//Load Saved data
			GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += ActionAvailableGameSavesLoaded;
			SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.LoadAvailableSavedGames ();
		}
		else
		{
			Debug.Log("Google play service connect failed");
			if(_saveProcess)
			{
				_saveProcess = false;
				SaveResult(false);
			}
			if(_loadProcess)
			{
				_loadProcess = false;
				LoadResult(string.Empty, string.Empty, true);
			}
		}
		Debug.Log ("Google play serviece connection result message code : " + result.code);

	}

	private void ActionAvailableGameSavesLoaded(GooglePlayResult res) 
	{
		GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded -= ActionAvailableGameSavesLoaded;

		if(res.IsSucceeded)
		{
			Debug.Log("Google play game saved data load success count : " + SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Count);

			for(int i = 0; i < SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves.Count; i++)
			{
				GP_SnapshotMeta save = SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>.Instance.AvailableGameSaves[i];

				if(save != null)
				{
					Debug.Log("Title : " + save.Title);
					Debug.Log("Description : " + save.Description);
				}
			}

			// A pending Save runs before a pending Load; each replay goes back through the public
			// method, which now finds the connection up.
			if(_saveProcess)
			{
				_saveProcess = false;
				Save(_key, _data);
			}
			if(_loadProcess)
			{
				_loadProcess = false;
				Load(_key);
			}
		}
		else
		{
			Debug.Log("Google play game saved data load failed");
			if(_saveProcess)
			{
				_saveProcess = false;
				SaveResult(false);
			}
			if(_loadProcess)
			{
				_loadProcess = false;
				LoadResult(string.Empty, string.Empty, true);
			}
		}
	}

	/// <summary>
	/// A successful read passes the snapshot title and its string data with false; a failed read
	/// passes empty strings with true.
	/// </summary>
	private void ActionGameSaveLoaded(GP_SpanshotLoadResult result) 
	{
		GooglePlaySavedGamesManager.ActionGameSaveLoaded -= ActionGameSaveLoaded;

		Debug.Log ("ActionGameSaveLoaded: " + result.Message);

		if(result.IsSucceeded) 
		{
			Debug.Log ("Snapshot.Title: " + result.Snapshot.meta.Title);
			Debug.Log ("Snapshot.Description: " + result.Snapshot.meta.Description);
			Debug.Log ("Snapshot.CoverImageUrl): " + result.Snapshot.meta.CoverImageUrl);
			Debug.Log ("Snapshot.stringData: " + result.Snapshot.stringData);
			Debug.Log ("Snapshot.LastModifiedTimestamp: " + result.Snapshot.meta.LastModifiedTimestamp);
			Debug.Log ("Snapshot.bytes.Length: " + result.Snapshot.bytes.Length);

			LoadResult(result.Snapshot.meta.Title, result.Snapshot.stringData, false);
		} 
		else
		{
			if(LoadResult != null)
				LoadResult(string.Empty, string.Empty, true);
		}
	}
}
