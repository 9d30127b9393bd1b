/*
 * Parses and writes JSON by recursive descent: each parse method starts at its opening character
 * and moves the shared index i, passed by ref, past its closing one, so the caller resumes right
 * after the value. Malformed input throws a FormatException with the position. Encoding walks the
 * objects the same way into one StringBuilder.
 */
using System.Collections;
using System.Globalization;
using System.Text;

//JSON text to objects: objects are Hashtables, arrays ArrayLists, numbers floats, and strings, bools and null as they are
public static class MiniJSON {
	public static object jsonDecode(string json) {
		int i = 0;
		object value = parseValue(json, ref i);
		skipSpace(json, ref i);
		// Only whitespace may follow the top-level value, so "1 2" throws at the 2.
		if (i < json.Length) throw new System.FormatException("JSON: unexpected '" + json[i] + "' at " + i);
		return value;
	}

	//objects back to JSON text (Hashtables, ILists, strings, numbers, bools, null)
	public static string jsonEncode(object value) {
		StringBuilder sb = new StringBuilder();
		encodeValue(value, sb);
		return sb.ToString();
	}

	static void skipSpace(string s, ref int i) {
		while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
	}

	static object parseValue(string s, ref int i) {
		skipSpace(s, ref i);
		if (i >= s.Length) throw new System.FormatException("JSON: unexpected end");
		char c = s[i];
		if (c == '{') return parseObject(s, ref i);
		if (c == '[') return parseArray(s, ref i);
		if (c == '"') return parseString(s, ref i);
		if (c == '-' || char.IsDigit(c)) return parseNumber(s, ref i);
		// Literals match case-sensitively, so True is rejected.
		if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
		if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
		if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
		throw new System.FormatException("JSON: unexpected '" + c + "' at " + i);
	}

	static Hashtable parseObject(string s, ref int i) {
		Hashtable table = new Hashtable();
		i++;
		skipSpace(s, ref i);
		if (i < s.Length && s[i] == '}') { i++; return table; }
		while (true) {
			skipSpace(s, ref i);
			string key = parseString(s, ref i);
			skipSpace(s, ref i);
			expect(s, ref i, ':');
			// A repeated key overwrites the earlier value.
			table[key] = parseValue(s, ref i);
			skipSpace(s, ref i);
			// After a comma the loop needs another key, so a trailing comma before } throws in
			// parseString.
			if (i < s.Length && s[i] == ',') { i++; continue; }
			expect(s, ref i, '}');
			return table;
		}
	}

	static ArrayList parseArray(string s, ref int i) {
		ArrayList list = new ArrayList();
		i++;
		skipSpace(s, ref i);
		if (i < s.Length && s[i] == ']') { i++; return list; }
		while (true) {
			list.Add(parseValue(s, ref i));
			skipSpace(s, ref i);
			// After a comma parseValue needs a value, so [1,] throws.
			if (i < s.Length && s[i] == ',') { i++; continue; }
			expect(s, ref i, ']');
			return list;
		}
	}

	static void expect(string s, ref int i, char c) {
		if (i >= s.Length || s[i] != c) throw new System.FormatException("JSON: expected '" + c + "' at " + i);
		i++;
	}

	static string parseString(string s, ref int i) {
		expect(s, ref i, '"');
		StringBuilder sb = new StringBuilder();
		while (i < s.Length && s[i] != '"') {
			char c = s[i++];
			if (c != '\\') { sb.Append(c); continue; }
			char e = s[i++];
			switch (e) {
				case 'n': sb.Append('\n'); break;
				case 't': sb.Append('\t'); break;
				case 'r': sb.Append('\r'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				// Reads the next four characters as a hex UTF-16 code unit; other escaped
				// characters, such as a quote, backslash or slash, are kept as they are.
				case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
				default: sb.Append(e); break;
			}
		}
		expect(s, ref i, '"');
		return sb.ToString();
	}

	static float parseNumber(string s, ref int i) {
		int start = i;
		while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
		// The invariant culture makes 1.5 parse the same under any locale; results are floats, so
		// 0.1 is written back as 0.10000000149011612.
		return float.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
	}

	static void encodeValue(object value, StringBuilder sb) {
		// string and IDictionary are both IEnumerable, so their checks must come before it, or
		// strings would be written as arrays of characters and tables as lists of entries.
		if (value == null) {
			sb.Append("null");
		} else if (value is string) {
			encodeString((string)value, sb);
		} else if (value is bool) {
			sb.Append((bool)value ? "true" : "false");
		} else if (value is IDictionary) {
			IDictionary table = (IDictionary)value;
			sb.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in table) {
				if (!first) sb.Append(',');
				first = false;
				encodeString(entry.Key.ToString(), sb);
				sb.Append(':');
				encodeValue(entry.Value, sb);
			}
			sb.Append('}');
		} else if (value is IEnumerable) {
			sb.Append('[');
			bool first = true;
			foreach (object item in (IEnumerable)value) {
				if (!first) sb.Append(',');
				first = false;
				encodeValue(item, sb);
			}
			sb.Append(']');
		} else {
			// Anything else is taken as a number; "R" writes a double that reads back to the same
			// value.
			sb.Append(System.Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
		}
	}

	static void encodeString(string s, StringBuilder sb) {
		sb.Append('"');
		foreach (char c in s) {
			if (c == '"' || c == '\\') sb.Append('\\').Append(c);
			else if (c == '\n') sb.Append("\\n");
			else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
			else sb.Append(c);
		}
		sb.Append('"');
	}
}
