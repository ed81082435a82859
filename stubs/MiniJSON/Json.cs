// Stand-in for the MiniJSON library: Json.Deserialize/Serialize between JSON text and Dictionary<string,object>/List<object>/long/double/string/bool/null, over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>JSON text to Dictionary&lt;string,object&gt; / List&lt;object&gt; / long (whole numbers) / double / string / bool / null; null when the text is not JSON.</summary>
		public static object Deserialize (string json)
		{
			if (json == null) return null;
			try {
				using (var doc = JsonDocument.Parse (json)) return Read (doc.RootElement);
			} catch (JsonException) {
				return null;
			}
		}

		static object Read (JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var d = new Dictionary<string, object> ();
				foreach (var p in e.EnumerateObject ()) d [p.Name] = Read (p.Value);
				return d;
			case JsonValueKind.Array:
				var l = new List<object> ();
				foreach (var v in e.EnumerateArray ()) l.Add (Read (v));
				return l;
			case JsonValueKind.String: return e.GetString ();
			case JsonValueKind.Number: return e.TryGetInt64 (out var n) ? (object)n : e.GetDouble ();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
		}

		/// <summary>Dictionaries, lists, strings, numbers, bools and null to JSON text; anything else is written as its ToString() text.</summary>
		public static string Serialize (object obj)
		{
			using (var ms = new MemoryStream ()) {
				using (var w = new Utf8JsonWriter (ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) Write (w, obj);
				return Encoding.UTF8.GetString (ms.ToArray ());
			}
		}

		static void Write (Utf8JsonWriter w, object o)
		{
			switch (o) {
			case null: w.WriteNullValue (); break;
			case string s: w.WriteStringValue (s); break;
			case bool b: w.WriteBooleanValue (b); break;
			case char c: w.WriteStringValue (c.ToString ()); break;
			case IDictionary d:
				w.WriteStartObject ();
				foreach (DictionaryEntry kv in d) { w.WritePropertyName (kv.Key.ToString ()); Write (w, kv.Value); }
				w.WriteEndObject ();
				break;
			case IEnumerable list:
				w.WriteStartArray ();
				foreach (var v in list) Write (w, v);
				w.WriteEndArray ();
				break;
			case float f: w.WriteNumberValue (f); break;
			case double x: w.WriteNumberValue (x); break;
			case decimal m: w.WriteNumberValue (m); break;
			case Enum en: w.WriteNumberValue (Convert.ToInt64 (en)); break;
			case IConvertible n when n.GetTypeCode () >= TypeCode.SByte && n.GetTypeCode () <= TypeCode.UInt64:
				if (n.GetTypeCode () == TypeCode.UInt64) w.WriteNumberValue (Convert.ToUInt64 (n)); else w.WriteNumberValue (Convert.ToInt64 (n));
				break;
			default: w.WriteStringValue (o.ToString ()); break;
			}
		}
	}
}
