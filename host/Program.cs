// The start: builds LoadingScene, then runs frames and reads commands from standard input, one a line:
//   wait SECONDS            runs that much game time in 1/50 s frames
//   tap OBJECT METHOD [ARG] does what that object's button does: calls METHOD of the script on it or a parent
//                           (OBJECT#N: the Nth active object of that name)
//   back                    presses the Back key (it acts in the next frame)
//   screen                  prints the text of every active Text
// End of input, or Application.Quit, ends the run. The save, the settings and the saved games go under ./save.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static void Main(string[] args)
	{
		Engine.Reset(Path.GetFullPath("save"));
		Scenes.Register();
		Engine.LoadScene("LoadingScene");

		string line;
		while (!Engine.Quit && (line = Console.ReadLine()) != null) {
			string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			switch (words[0]) {
			case "wait":
				for (int frames = (int)Math.Round(double.Parse(words[1]) * 50); frames > 0 && !Engine.Quit; frames--) Engine.Frame();
				break;
			case "tap":
				Console.WriteLine(Tap(words[1], words[2], words.Length > 3 ? words[3] : null));
				break;
			case "back":
				Engine.PressBack();
				break;
			case "screen":
				Console.WriteLine(Screen());
				break;
			default:
				Console.WriteLine("unknown command: " + line);
				break;
			}
		}
	}

	/// <summary>Calls the method on the object's component, if the object is active and its Button, if any, is interactable.</summary>
	public static string Tap(string objectName, string method, string arg)
	{
		string[] parts = objectName.Split('#');
		int nth = parts.Length > 1 ? int.Parse(parts[1]) : 1;
		foreach (GameObject go in Engine.Objects.ToArray()) {
			if (go.name != parts[0] || !go.activeInHierarchy || --nth > 0) continue;
			Button button = go.GetComponent<Button>();
			if (button != null && !button.interactable) return "tap: " + objectName + " is not interactable";
			// The button's script is on the object or, as for a cell's buy button, on a parent.
			for (Transform t = go.transform; t != null; t = t.parent) {
				MonoBehaviour script = t.GetComponent<MonoBehaviour>();
				MethodInfo m = script == null ? null : script.GetType().GetMethod(method);
				if (m == null) continue;
				ParameterInfo[] p = m.GetParameters();
				m.Invoke(script, p.Length == 0 ? null : new object[] { Convert.ChangeType(arg, p[0].ParameterType) });
				return "tap: " + objectName + "." + method;
			}
			return "tap: " + objectName + " has no " + method;
		}
		return "tap: no active " + objectName;
	}

	/// <summary>The text of every active Text, one a line, as "Object: text".</summary>
	public static string Screen()
	{
		System.Text.StringBuilder screen = new System.Text.StringBuilder();
		foreach (GameObject go in Engine.Objects.ToArray()) {
			Text text = go.GetComponent<Text>();
			if (text != null && go.activeInHierarchy && text.text.Length > 0) screen.AppendLine(go.name + ": " + text.text);
		}
		return screen.ToString().TrimEnd();
	}
}
