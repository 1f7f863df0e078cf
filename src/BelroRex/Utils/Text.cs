/*
 * Parses and encodes strings: separator-delimited fields, URL query strings, and text meant for
 * JavaScript literals or URIs. The field readers find the n-th separator with repeated IndexOf
 * calls, take the text up to the next separator and trim it. On failure they return a default
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelroRex.Utils {

			internal static class Text {

				internal static string GetParam(string cadena, int n, string separador) {

					string res = "";
					if (string.IsNullOrEmpty(cadena)) return res;

					try {

						// Starting at minus the separator length makes the first search begin at
						// index 0; any n of 0 or below takes the first field. Example:
						// GetParam("a; b;c", 1, ";") finds separators at 1 and 4, takes " b" and
						// returns b.
						int pos = -separador.Length;

						if (n > 0) {
							for (int m = 0; m < n; m++) {
								pos = cadena.IndexOf(separador, pos + separador.Length);
								if (pos == -1) return res;
							}
						}

						// A field after a trailing separator is empty, so "a;" with n 1 returns an
						// empty string.
						if (pos < cadena.Length - separador.Length) { // not empty

							int p1 = cadena.IndexOf(separador, pos + separador.Length);

							if (p1 == -1) p1 = cadena.Length;

							res = cadena.Substring(pos + separador.Length, p1 - pos - separador.Length).Trim();

						}
					}
					catch {
					}

					return res;

				}

				internal static int GetIntParam(string cadena, int n, string separador) {

					int res = 0;
					if (string.IsNullOrEmpty(cadena)) return res;

					try {

						int pos = -separador.Length;

						if (n > 0) {
							for (int m = 0; m < n; m++) {
								pos = cadena.IndexOf(separador, pos + separador.Length);
								if (pos == -1) return res;
							}
						}

						if (pos < cadena.Length - separador.Length) { // not empty

							int p1 = cadena.IndexOf(separador, pos + separador.Length);

							if (p1 == -1) p1 = cadena.Length;

							// A missing or unparsable field, or any thrown exception, gives 0,
							// which looks the same as a real 0.
							res = Int32.Parse(cadena.Substring(pos + separador.Length, p1 - pos - separador.Length).Trim());

						}

					}
					catch {
					}
					return res;
				}

				internal static uint GetUIntParam(string cadena, int n, string separador) {

					uint res = 0;
					if (string.IsNullOrEmpty(cadena)) return res;

					try {

						int pos = -separador.Length;

						if (n > 0) {
							for (int m = 0; m < n; m++) {
								pos = cadena.IndexOf(separador, pos + separador.Length);
								if (pos == -1) return res;
							}
						}

						if (pos < cadena.Length - separador.Length) { // not empty

							int p1 = cadena.IndexOf(separador, pos + separador.Length);

							if (p1 == -1) p1 = cadena.Length;

							res = UInt32.Parse(cadena.Substring(pos + separador.Length, p1 - pos - separador.Length).Trim());

						}

					}
					catch {
					}
					return res;
				}

				internal static int GetParamCount(string cadena, string separador) {

					if (string.IsNullOrEmpty(cadena)) return 0;


					// The count is one more than the number of separators, so "a;;b" gives 3 and
					// text with no separator gives 1.
					int res = 1;	// At least will have 1 parameter (supossedly).
					int pos = -separador.Length;

					try {

						do {

							pos = cadena.IndexOf(separador, pos + separador.Length);
							if (pos != -1)
								res++;

						} while (pos != -1);
					}
					catch { }


					return res;

				}

				internal static List<string> GetParams(string cadena, string separador) {

					int nargs = GetParamCount(cadena, separador);
					List<string> list = new List<string>();

					for (int n = 0; n < nargs; n++) {
						// Each field is found by scanning again from the start, and the list
						// length equals GetParamCount.
						list.Add(GetParam(cadena, n, separador));
					}

					return list;
				}

				internal static string UriEscapeLongDataString(string data) {

					if (string.IsNullOrEmpty(data)) return "";

					 // Escapes the text in blocks of 2000 chars and joins them. Escaping works
					 // char by char, so the result matches escaping the whole string, as long as
					 // no block splits a surrogate pair. With 4000 chars, n is 2 and the last pass
					 // escapes an empty tail.
					 int block = 2000;
					 StringBuilder sb = new StringBuilder();

					 int n = data.Length / block;
					 int from = 0;

					 for (int i = 0; i <= n; i++) {
					 	// A block never ends between the two halves of a surrogate pair.
					 	int to = block * (i + 1);
					 	if (i < n && to < data.Length && char.IsHighSurrogate(data[to - 1])) to++;
					 	if (i < n)
					 		sb.Append(Uri.EscapeDataString(data.Substring(from, to - from)));
					 	else
					 		sb.Append(Uri.EscapeDataString(data.Substring(from)));
					 	from = to;
					 }

					return sb.ToString();
				}

		internal static Dictionary<string, string> ParseQueryString(String query) {

			Dictionary<string, string> args = new Dictionary<string, string>();

			if (string.IsNullOrEmpty(query)) return args;

			// Remove questionmark
			if (query.StartsWith("?")) query = query.Substring(1);


			// Items without = are skipped, a plus sign becomes a space, a value of null becomes
			// empty, and a repeated key keeps its last value. For example, ?a=1&b=x+y&a=2&c gives
			// a=2 and b=x y.
			foreach (var item in query.Split('&')) {
				// The limit of 2 keeps any further = inside the value.
				var kvList = item.Split('=', 2);
				if (kvList.Length > 1) {

					// Get k and v
					try {
						String k = Uri.UnescapeDataString(kvList[0].Replace("+", "%20"));
						String v = Uri.UnescapeDataString(kvList[1].Replace("+", "%20"));
						// 'null' its not assimilated
						if (v == null || v.Equals("null")) v = "";

						// Save into de dictionary
						if (args.ContainsKey(k)) {
							args[k] = v;
						}
						else {
							args.Add(k, v);
						}

					}
					catch (Exception e) {
						System.Console.WriteLine("ParseQueryString error: " + e.Message);
					}
				}
			}
			return args;
		}


				internal static string jsStringEncode(string txt) {

					if (string.IsNullOrEmpty(txt)) return "";
					// Backslashes are doubled first, so the escapes added afterwards are not
					// doubled again. Carriage returns are dropped.
					return txt.Replace("\\", "\\\\")
						.Replace("'", "\\'").Replace("\"", "\\\"")
						.Replace("\r", "").Replace("\n", "\\n").Replace("\t", "\\t");
				}

				internal static string JavaScriptStringEncode(string value, bool addDoubleQuotes = false) {

					if (string.IsNullOrEmpty(value)) {
						return addDoubleQuotes ? "\"\"" : string.Empty;
					}

					int len = value.Length;
					bool needEncode = false;
					char c;
					for (int i = 0; i < len; i++) {
						c = value[i];

						// Fast path: if no control char, quote, apostrophe, angle bracket or
						// backslash appears, the input is returned as it is.
						if ((c >= '\0' && c <= '\x001f') || c == '"' || c == '\'' || c == '<' || c == '>' || c == '\\') {
							needEncode = true;
							break;
						}
					}

					if (!needEncode) {
						return addDoubleQuotes ? "\"" + value + "\"" : value;
					}

					var sb = new System.Text.StringBuilder();
					if (addDoubleQuotes) {
						sb.Append('"');
					}

					for (int i = 0; i < len; i++) {
						c = value[i];

						if (c >= '\0' && c <= '\u0007' || c == '\u000b' || c >= '\u000e' && c <= '\u001f' || c == '\'' || c == '<' || c == '>') {
							sb.AppendFormat("\\u{0:x4}", (int)c);
							continue;
						}

						// Backspace, tab, newline, form feed, carriage return, double quote and
						// backslash get short escapes; any other char is copied.
						switch ((int)c) {
							case 8:
								sb.Append("\\b");
								continue;

							case 9:
								sb.Append("\\t");
								continue;

							case 10:
								sb.Append("\\n");
								continue;

							case 12:
								sb.Append("\\f");
								continue;

							case 13:
								sb.Append("\\r");
								continue;

							case 34:
								sb.Append("\\\"");
								continue;

							case 92:
								sb.Append("\\\\");
								continue;

							case 11:
								break;

							default:
								sb.Append(c);
								continue;
						}
					}

					if (addDoubleQuotes) {
						sb.Append('"');
					}

					return sb.ToString();
				}
			}
		}
