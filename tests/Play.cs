using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine's and the game's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program as the host does, each test in its own save folder, and runs its frames.</summary>
public static class Play
{
	public static string NewFolder()
	{
		return Path.Combine(Path.GetTempPath(), "zombie-wave-tests", Guid.NewGuid().ToString("N"));
	}

	static List<KeyValuePair<FieldInfo, object>> _initial;

	/// <summary>Every static of the game and the stand-ins as at first.</summary>
	public static void Restore()
	{
		if (_initial == null) {
			_initial = new List<KeyValuePair<FieldInfo, object>>();
			List<Type> types = new List<Type> { typeof(SA.Common.Pattern.Singleton<GooglePlayConnection>), typeof(SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>) };
			types.AddRange(typeof(UserManager).Assembly.GetTypes().Concat(typeof(Engine).Assembly.GetTypes()).Where(t => !t.IsGenericTypeDefinition));
			foreach (Type t in types) {
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly) _initial.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
			}
		}
		// Collections start again empty; other values as they were.
		foreach (KeyValuePair<FieldInfo, object> field in _initial) {
			object value = field.Value;
			if (value is System.Collections.ICollection && !(value is Array)) value = Activator.CreateInstance(value.GetType());
			field.Key.SetValue(null, value);
		}
		UnityEngine.Random.InitState(7);
	}

	/// <summary>A fresh start of the program in the folder, as a new process.</summary>
	public static void Start(string root)
	{
		Restore();
		Engine.Reset(root);
		Scenes.Register();
		Engine.LoadScene("LoadingScene");
	}

	/// <summary>A new game on day 1 past the new-game popup, the tutorial on or off.</summary>
	public static string NewGame(bool tutorial)
	{
		string root = NewFolder();
		Start(root);
		Wait(2);
		Tap("NewgameUI", "OnClickCancel");
		if (!tutorial) {
			Wait(0.1f);
			UserManager._tutorial = false;
		}
		Wait(5);
		return root;
	}

	public static void Wait(float seconds)
	{
		for (int frames = (int)Math.Round(seconds * 50); frames > 0; frames--) Engine.Frame();
	}

	/// <summary>Runs frames until the condition holds; fails past the limit. In real time, a frame takes 1/50 s
	/// of the clock, as on a device, so that a network answer arrives within the game's own time-outs.</summary>
	public static void WaitUntil(Func<bool> condition, float maxSeconds, bool realTime = false)
	{
		for (int frames = (int)(maxSeconds * 50); !condition(); frames--) {
			Assert.True(frames > 0, "condition not reached in " + maxSeconds + " s");
			Engine.Frame();
			if (realTime) Thread.Sleep(20);
		}
	}

	public static void Tap(string objectName, string method, string arg = null)
	{
		Assert.Equal("tap: " + objectName + "." + method, Program.Tap(objectName, method, arg));
	}

	public static string Screen()
	{
		return Program.Screen();
	}

	public static UnityEngine.UI.Text Text(string objectName)
	{
		foreach (GameObject go in Engine.Objects)
			if (go.name == objectName && go.activeInHierarchy) return go.GetComponent<UnityEngine.UI.Text>();
		return null;
	}
	/// <summary>The active object of that name, else null.</summary>
	public static GameObject Find(string objectName)
	{
		return Engine.Objects.FirstOrDefault(go => go.name == objectName && go.activeInHierarchy);
	}

	public static int Count(string objectName)
	{
		return Engine.Objects.Count(go => go.name == objectName && go.activeInHierarchy);
	}

	/// <summary>Presses Back and runs a frame.</summary>
	public static void Back()
	{
		Engine.PressBack();
		Wait(0.02f);
	}

	public static PLAY_MODE Mode()
	{
		return Field<PLAY_MODE>(UnityEngine.Object.FindObjectOfType(typeof(PlayScene)), "_mode");
	}

	public static T Field<T>(object target, string name)
	{
		Type type = target as Type ?? target.GetType();
		FieldInfo f = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		return (T)f.GetValue(target is Type ? null : target);
	}

	/// <summary>The save file, decoded.</summary>
	public static string SaveText()
	{
		return Util.ReadStringFromFile("save.dat");
	}

	/// <summary>The live units of one of ObjectManager's pools (_enemyList or _aiList).</summary>
	public static Unit[] Units(string pool)
	{
		return Field<Unit[]>(Field<object>(typeof(ObjectManager), "_instance"), pool).Where(u => u.gameObject.activeInHierarchy && u.IsLive()).ToArray();
	}

	/// <summary>Kills every human and machine of the stage, as the zombies would.</summary>
	public static void ClearStage()
	{
		foreach (Unit u in Units("_enemyList")) u.Damage(1000000);
		foreach (Building b in Field<Building[]>(Field<object>(typeof(ObjectManager), "_instance"), "_buildingList"))
			if (b != null && b.gameObject.activeInHierarchy && b.IsMachine()) b.Damage(1000000);
	}

	/// <summary>What Debug.Log printed while the action ran.</summary>
	public static string Capture(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try { action(); } finally { Console.SetOut(console); }
		return output.ToString();
	}

	/// <summary>A listener on this machine that answers each posted form with the reply.</summary>
	public static HttpListener Listen(string path, Func<Dictionary<string, string>, string> reply)
	{
		System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpListener server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + path);
		server.Start();
		new Thread(() => {
			try {
				while (true) {
					HttpListenerContext context = server.GetContext();
					string body = new StreamReader(context.Request.InputStream).ReadToEnd();
					Dictionary<string, string> form = body.Split('&').Select(pair => pair.Split('='))
						.ToDictionary(kv => Uri.UnescapeDataString(kv[0]), kv => kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "");
					byte[] answer = System.Text.Encoding.UTF8.GetBytes(reply(form));
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				}
			} catch (Exception) { }
		}) { IsBackground = true }.Start();
		return server;
	}

	public static string Url(HttpListener server)
	{
		return server.Prefixes.First();
	}

	/// <summary>Points the purchase server's address at the listener on this machine.</summary>
	public static void PointPurchaseServerAt(string url)
	{
		typeof(PurchaseManager).GetField("IAP_SERVER", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, url);
	}
}
