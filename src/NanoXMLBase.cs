/*
 * A minimal XML reader. NanoXMLBase supplies scanning helpers that advance a shared position i
 * passed by ref. NanoXMLDocument uses them to read the prolog, collecting declaration attributes
 * and skipping other "<!" constructs, then hands the rest to NanoXMLNode for the root element.
 * Unquoted attribute values raise XMLParsingException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class NanoXMLBase {
	protected static bool IsSpace(char c) {
		return c == ' ' || c == '\t' || c == '\n' || c == '\r';
	}

	/// <summary>
	/// Advances i past whitespace and "&lt;!--" comments, stopping at the first other character.
	/// For "&lt;!-- a --&gt;" it scans to the first "--", adds 2 to reach '&gt;', and the final
	/// increment steps past it.
	/// </summary>
	protected static void SkipSpaces(string str, ref int i) {
		while (i < str.Length) {
			var length = str.Length;

			var first4Word = str[i] == '<' &&
			                 i + 4 < length &&
			                 str[i + 1] == '!' &&
			                 str[i + 2] == '-' &&
			                 str[i + 3] == '-';

			if (!(IsSpace(str[i]))) {
				if (first4Word) {
					i = i + 4;
					while (i + 2 < length && (str[i] != '-' || str[i + 1] != '-' ))
					{
						i = i + 1;
					}
					i = i + 2;
				}
				else {
					break;
				}
			}

			i = i + 1;
		}
	}

	/// <summary>
	/// Returns the text from i up to, but not including, the first endChar or endChar2, or the
	/// first whitespace when stopOnSpace is set, leaving i on that character. There is no length
	/// check, so a missing terminator throws IndexOutOfRangeException.
	/// </summary>
	protected static string GetValue(string str, ref int i, char endChar, char endChar2, bool stopOnSpace) {
		var start = i;

		while (
			(!stopOnSpace || !IsSpace(str[i])) &&
			(str[i] != endChar && str[i] != endChar2)) {

			i = i + 1;
		}

		return str.Substring(start, i - start);
	}

	protected static bool IsQuote(char c) {
		return c == '"' || c == '\'';
	}

	/// <summary>
	/// Reads a name, then name="value" pairs until endChar or endChar2, and returns the name.
	/// Called after '?' on "xml version=\"1.0\"?&gt;", it returns "xml", adds version = 1.0, and
	/// leaves i on the closing '?'.
	/// </summary>
	protected static string ParseAttributes(string str, ref int i, List<NanoXMLAttribute> attributes, char endChar, char endChar2) {
		SkipSpaces(str, ref i);

		var noAttributeName = GetValue(str, ref i, endChar, endChar2, true);
		SkipSpaces(str, ref i);

		while (str[i] != endChar && str[i] != endChar2) {
			var attr = GetValue(str, ref i, '=', '\0', true);
			SkipSpaces(str, ref i);

			i = i + 1;
			SkipSpaces(str, ref i);
			
			var quote = str[i];

			if (!IsQuote(quote)) {
				throw new XMLParsingException("Unexpected token after " + attr);
			}

			i = i + 1;
			var value = GetValue(str, ref i, quote, '\0', false);
			i = i + 1;

			attributes.Add(new NanoXMLAttribute(attr, value));
			SkipSpaces(str, ref i);
		}

		return noAttributeName;
	}
}

public class NanoXMLDocument : NanoXMLBase {
	private NanoXMLNode rootNode;
	private List<NanoXMLAttribute> declarations = new List<NanoXMLAttribute>();

	public NanoXMLDocument(string xmlString) {

		var i = 0;

		while (true) {

			SkipSpaces(xmlString, ref i);

			if (xmlString[i] != '<') {
				throw new XMLParsingException("Unexpected token");
			}

			i++;

			if (xmlString[i] == '?') {
				i++;
				ParseAttributes(xmlString, ref i, declarations, '?', '>');
				// Steps past the "?>" that ParseAttributes stopped on.
				i++;
				i++;
			}
			else if (xmlString[i] == '!') {
				while (xmlString[i] != '>') {
					i++;
				}

				i++;
			}
			else {
				rootNode = new NanoXMLNode(xmlString, ref i);
				break;
			}
		}
	}

	public NanoXMLNode RootNode {
		get { return rootNode; }
	}

	public IEnumerable<NanoXMLAttribute> Declarations {
		get { return declarations; }
	}
}

public class NanoXMLAttribute {
	public string name;
	public string value;

	internal NanoXMLAttribute(string name, string value) {
		this.name = name;
		this.value = value;
	}
}

public class XMLParsingException : Exception {
	public XMLParsingException(string message) : base(message) {
	}
}
