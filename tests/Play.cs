using System;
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

	/// <summary>A fresh start of the program in the folder, as a new process: every static of the game and the stand-ins cleared.</summary>
	public static void Start(string root)
	{
		foreach (Type type in new Type[] { typeof(UserManager), typeof(Engine), typeof(GooglePlayConnection), typeof(AdColony.Ads) })
			foreach (Type t in type.Assembly.GetTypes())
				Clear(t);
		Clear(typeof(SA.Common.Pattern.Singleton<GooglePlayConnection>));
		Clear(typeof(SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>));
		UnityEngine.Random.InitState(7);
		Engine.Reset(root);
		Scenes.Register();
		Engine.LoadScene("LoadingScene");
	}

	static void Clear(Type t)
	{
		if (t.IsGenericTypeDefinition) return;
		foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
		if (t.TypeInitializer != null) t.TypeInitializer.Invoke(null, null);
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

	/// <summary>Runs frames until the condition holds; fails past the limit.</summary>
	public static void WaitUntil(Func<bool> condition, float maxSeconds)
	{
		for (int frames = (int)(maxSeconds * 50); !condition(); frames--) {
			Assert.True(frames > 0, "condition not reached in " + maxSeconds + " s");
			Engine.Frame();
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
}
