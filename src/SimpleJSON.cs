/*
 * Parses JSON text into a JSONNode tree by recursive descent. JSON.Parse starts a cursor at 0, and
 * JSONNode.Read consumes one value, calling itself for each member or element. Every call shares
 * that cursor by ref, so each one resumes where the last stopped. Read fills only one of members,
 * items or the text value on each node it builds. Malformed input throws FormatException from
 * Expect or Read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

// A small JSON reader in the shape of the SimpleJSON library the game reads web replies with:
// JSON.Parse gives a JSONNode tree, indexed by key (objects) or position (arrays). A missing key
// or position gives an empty node, so lookups can be chained; its values read as 0.
namespace SimpleJSON
{
	public class JSONNode
	{
		Dictionary<string, JSONNode> members;
		List<JSONNode> items;
		string strValue;

		public JSONNode this[string key]
		{
			get
			{
				JSONNode node;
				// A node that is not an object, lacks the key, or gets a null key answers with a
				// fresh empty node rather than null, so node["a"]["b"].AsFloat gives 0.
				if (members != null && key != null && members.TryGetValue(key, out node))
				{
					return node;
				}
				return new JSONNode();
			}
		}

		public JSONNode this[int index]
		{
			get
			{
				// Negative or past-the-end positions, and nodes that are not arrays, give an empty
				// node the same way.
				if (items != null && index >= 0 && index < items.Count)
				{
					return items[index];
				}
				return new JSONNode();
			}
		}

		public float AsFloat
		{
			get
			{
				float f;
				// Invariant culture means "1.5" reads as 1.5 whatever the machine's locale; a null
				// value or text that is not a number, such as true, reads as 0.
				return float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
			}
		}

		internal static JSONNode Read(string s, ref int i)
		{
			SkipSpace(s, ref i);
			if (i >= s.Length)
			{
				throw new FormatException("JSON: unexpected end");
			}
			JSONNode node = new JSONNode();
			char c = s[i];
			if (c == '{')
			{
				node.members = new Dictionary<string, JSONNode>();
				i++;
				SkipSpace(s, ref i);
				// An empty object returns here, since the loop below would otherwise try to read a
				// key.
				if (i < s.Length && s[i] == '}') { i++; return node; }
				while (true)
				{
					SkipSpace(s, ref i);
					string key = ReadString(s, ref i);
					SkipSpace(s, ref i);
					Expect(s, ref i, ':');
					// A repeated key keeps the later value.
					node.members[key] = Read(s, ref i);
					SkipSpace(s, ref i);
					if (i < s.Length && s[i] == ',') { i++; continue; }
					Expect(s, ref i, '}');
					return node;
				}
			}
			if (c == '[')
			{
				node.items = new List<JSONNode>();
				i++;
				SkipSpace(s, ref i);
				if (i < s.Length && s[i] == ']') { i++; return node; }
				while (true)
				{
					node.items.Add(Read(s, ref i));
					SkipSpace(s, ref i);
					if (i < s.Length && s[i] == ',') { i++; continue; }
					Expect(s, ref i, ']');
					return node;
				}
			}
			if (c == '"')
			{
				node.strValue = ReadString(s, ref i);
				return node;
			}
			// Numbers, true, false and null are kept as their text.
			int start = i;
			// The literal runs to the next comma, closing bracket, closing brace or whitespace, so
			// "12}" yields "12" and leaves the cursor on the brace.
			while (i < s.Length && ",]} \t\r\n".IndexOf(s[i]) < 0)
			{
				i++;
			}
			node.strValue = s.Substring(start, i - start);
			if (node.strValue == "null")
			{
				node.strValue = null;
			}
			return node;
		}

		static void SkipSpace(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i]))
			{
				i++;
			}
		}

		static void Expect(string s, ref int i, char c)
		{
			if (i >= s.Length || s[i] != c)
			{
				throw new FormatException("JSON: expected '" + c + "' at " + i);
			}
			i++;
		}

		static string ReadString(string s, ref int i)
		{
			Expect(s, ref i, '"');
			StringBuilder sb = new StringBuilder();
			while (i < s.Length && s[i] != '"')
			{
				char c = s[i++];
				if (c == '\\' && i < s.Length)
				{
					char e = s[i++];
					switch (e)
					{
						case 'n': sb.Append('\n'); break;
						case 'r': sb.Append('\r'); break;
						case 't': sb.Append('\t'); break;
						case 'b': sb.Append('\b'); break;
						case 'f': sb.Append('\f'); break;
						case 'u':
							sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
							i += 4;
							break;
						default: sb.Append(e); break;
					}
				}
				else
				{
					sb.Append(c);
				}
			}
			Expect(s, ref i, '"');
			return sb.ToString();
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string strJSON)
		{
			int i = 0;
			return JSONNode.Read(strJSON, ref i);
		}
	}
}
