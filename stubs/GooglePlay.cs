// Stand-in for the Google Play services plugin: SA.Common.Pattern.Singleton<T>, the connection
// (GooglePlayConnection, sign-in) and the saved games (GooglePlaySavedGamesManager, snapshots and
// their results). Not the real service: sign-in succeeds, and a snapshot is a file in the folder
// <root>/cloud/ (beside Application.persistentDataPath), so a saved game is found by a later load,
// also after a restart; listing the saved games fails when a snapshot file can't be read. Every
// callback arrives on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SA.Common.Pattern
{
	public static class Singleton<T> where T : class, new()
	{
		private static T _instance;

		public static T Instance
		{
			get
			{
				if(_instance == null)
				{
					_instance = new T();
				}
				return _instance;
			}
		}
	}
}

public class GooglePlayConnectionResult
{
	public bool IsSuccess;
	public int code;
}

public class GooglePlayResult
{
	public bool IsSucceeded;
}

public class GP_SpanshotLoadResult : GooglePlayResult
{
	public string Message;
	public GP_Snapshot Snapshot;
}

public class GP_SnapshotMeta
{
	public string Title;
	public string Description;
	public string CoverImageUrl;
	public long LastModifiedTimestamp;
}

public class GP_Snapshot
{
	public GP_SnapshotMeta meta = new GP_SnapshotMeta();
	public string stringData;
	public byte[] bytes;
}

public class GooglePlayConnection
{
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	private bool _connected = false;

	public bool IsConnected
	{
		get { return _connected; }
	}

	/// <summary>
	/// Sign-in here always succeeds with no account prompt, unlike Google Play sign-in, where the
	/// player can cancel and a connection can fail.
	/// </summary>
	public void Connect()
	{
		UnityEngine.Engine.Later(() => {
			_connected = true;
			if(ActionConnectionResultReceived != null)
			{
				GooglePlayConnectionResult result = new GooglePlayConnectionResult();
				result.IsSuccess = true;
				result.code = 0;
				ActionConnectionResultReceived(result);
			}
		});
	}
}

public class GooglePlaySavedGamesManager
{
	public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded;
	public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;
	public static event Action<GP_SpanshotLoadResult> ActionGameSaveLoaded;

	private List<GP_SnapshotMeta> _availableGameSaves = new List<GP_SnapshotMeta>();

	public List<GP_SnapshotMeta> AvailableGameSaves
	{
		get { return _availableGameSaves; }
	}

	private static string Folder
	{
		get { return Path.Combine(Path.GetDirectoryName(UnityEngine.Application.persistentDataPath), "cloud"); }
	}

	private static string SnapshotFile(string name)
	{
		return Path.Combine(Folder, name + ".snapshot");
	}

	// A snapshot file holds the description, then the data.
	private static GP_Snapshot ReadSnapshot(string file)
	{
		GP_Snapshot snapshot = new GP_Snapshot();
		using(BinaryReader reader = new BinaryReader(File.OpenRead(file)))
		{
			snapshot.meta.Description = reader.ReadString();
			snapshot.stringData = reader.ReadString();
		}
		snapshot.meta.Title = Path.GetFileNameWithoutExtension(file);
		snapshot.meta.CoverImageUrl = string.Empty;
		snapshot.meta.LastModifiedTimestamp = new DateTimeOffset(File.GetLastWriteTimeUtc(file)).ToUnixTimeMilliseconds();
		snapshot.bytes = Encoding.UTF8.GetBytes(snapshot.stringData);
		return snapshot;
	}

	public void LoadAvailableSavedGames()
	{
		_availableGameSaves.Clear();
		bool succeeded = true;
		try
		{
			if(Directory.Exists(Folder))
			{
				foreach(string file in Directory.GetFiles(Folder, "*.snapshot"))
				{
					_availableGameSaves.Add(ReadSnapshot(file).meta);
				}
			}
		}
		catch(IOException)
		{
			succeeded = false;
		}

		UnityEngine.Engine.Later(() => {
			if(ActionAvailableGameSavesLoaded != null)
			{
				GooglePlayResult result = new GooglePlayResult();
				result.IsSucceeded = succeeded;
				ActionAvailableGameSavesLoaded(result);
			}
		});
	}

	/// <summary>
	/// In this stub the cover and the played time are ignored, whereas Google Play saved games
	/// store a cover image and the played time in a snapshot's metadata.
	/// </summary>
	public void CreateNewSnapshot(string name, string description, UnityEngine.Texture2D cover, string data, long playedTime)
	{
		Directory.CreateDirectory(Folder);
		string file = SnapshotFile(name);
		using(BinaryWriter writer = new BinaryWriter(File.Create(file)))
		{
			writer.Write(description);
			writer.Write(data);
		}

		GP_Snapshot snapshot = ReadSnapshot(file);
		_availableGameSaves.RemoveAll(meta => meta.Title == name);
		_availableGameSaves.Add(snapshot.meta);

		UnityEngine.Engine.Later(() => {
			if(ActionGameSaveResult != null)
			{
				GP_SpanshotLoadResult result = new GP_SpanshotLoadResult();
				result.IsSucceeded = true;
				result.Message = "Snapshot saved: " + name;
				result.Snapshot = snapshot;
				ActionGameSaveResult(result);
			}
		});
	}

	public void LoadSpanshotByName(string name)
	{
		GP_SpanshotLoadResult result = new GP_SpanshotLoadResult();
		string file = SnapshotFile(name);
		if(File.Exists(file))
		{
			result.IsSucceeded = true;
			result.Message = "Snapshot loaded: " + name;
			result.Snapshot = ReadSnapshot(file);
		}
		else
		{
			result.IsSucceeded = false;
			result.Message = "Snapshot not found: " + name;
		}

		UnityEngine.Engine.Later(() => {
			if(ActionGameSaveLoaded != null)
			{
				ActionGameSaveLoaded(result);
			}
		});
	}
}
