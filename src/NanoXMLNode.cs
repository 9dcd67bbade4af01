using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One element with its attributes and child elements. Text between the tags and comments are
/// skipped.
/// </summary>
public class NanoXMLNode : NanoXMLBase {
	private List<NanoXMLNode> subNodes = new List<NanoXMLNode>();
	private List<NanoXMLAttribute> attributes = new List<NanoXMLAttribute>();

	/// <summary>
	/// i starts just past the element's '<' and ends just past the element's last '>'.
	/// </summary>
	internal NanoXMLNode(string str, ref int i) {
		ParseAttributes(str, ref i, attributes, '>', '/');

		if (str[i] == '/') {
			// Self-closing: "/>"
			i = i + 2;
			return;
		}

		i = i + 1;

		while (true) {
			SkipSpaces(str, ref i);

			if (str[i] != '<') {
				// Text content
				GetValue(str, ref i, '<', '\0', false);
				continue;
			}

			i = i + 1;

			if (str[i] == '/') {
				// Closing tag
				while (str[i] != '>') {
					i = i + 1;
				}

				i = i + 1;
				break;
			}

			subNodes.Add(new NanoXMLNode(str, ref i));
		}
	}

	public IEnumerable<NanoXMLNode> SubNodes {
		get { return subNodes; }
	}

	public NanoXMLAttribute GetAttribute(string name) {
		foreach (var attribute in attributes) {
			if (attribute.name == name) {
				return attribute;
			}
		}

		return null;
	}

	public string GetAttributeText(string name) {
		var attribute = GetAttribute(name);

		return attribute == null ? string.Empty : attribute.value;
	}

	public int GetAttributeInt(string name) {
		var attribute = GetAttribute(name);

		return attribute == null ? 0 : int.Parse(attribute.value, CultureInfo.InvariantCulture);
	}

	public float GetAttributeFloat(string name) {
		var attribute = GetAttribute(name);

		return attribute == null ? 0f : float.Parse(attribute.value, CultureInfo.InvariantCulture);
	}

	public bool GetAttributeBool(string name) {
		var attribute = GetAttribute(name);

		return attribute != null && (attribute.value == "true" || attribute.value == "1");
	}
}
