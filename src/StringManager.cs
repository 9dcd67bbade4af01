using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Serves the texts of the string table (Resources/Data/string.xml) by key, and the one font the
/// texts are shown in.
/// </summary>
public class StringManager : MonoBehaviour {
	static StringManager _instance = null;

	Dictionary<string, string> _stringDic = new Dictionary<string, string>();
	Font _font = null;

	public void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	public static void Initialize() {
		if (_instance == null) {
			_instance = FindObjectOfType(typeof(StringManager)) as StringManager;

			if (_instance == null) {
				_instance = new GameObject("StringManager", typeof(StringManager)).GetComponent<StringManager>();
			}

			_instance.Load();
		}
	}

	void Load() {
		TextAsset textAsset = (TextAsset)Resources.Load("Data/string", typeof(TextAsset));

		NanoXMLDocument xml = new NanoXMLDocument(textAsset.text);

		foreach (NanoXMLNode node in xml.RootNode.SubNodes) {
			_stringDic[node.GetAttributeText("key")] = node.GetAttributeText("value");
		}
	}

	/// <summary>
	/// A key missing from the table comes back as itself.
	/// </summary>
	public static string GetString(string key) {
		string value;
		if (_instance._stringDic.TryGetValue(key, out value)) {
			return value;
		}

		return key;
	}

	public static Font GetFont() {
		if (_instance._font == null) {
			_instance._font = Resources.Load<Font>("Font/font");
		}

		return _instance._font;
	}
}
