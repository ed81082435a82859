// Stand-in for the Boomlagoon JSON library: JSONObject/JSONArray/JSONValue as a mutable tree, parsed with System.Text.Json and written back as JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Boomlagoon.JSON
{
	public class JSONValue
	{
		public JSONValue (JSONValueType type) { Type = type; }
		public JSONValue (string str) { Type = JSONValueType.String; Str = str; }
		public JSONValue (double number) { Type = JSONValueType.Number; Number = number; }
		public JSONValue (JSONObject obj) { Type = JSONValueType.Object; Obj = obj; }
		public JSONValue (JSONArray array) { Type = JSONValueType.Array; Array = array; }
		public JSONValue (bool boolean) { Type = JSONValueType.Boolean; Boolean = boolean; }

		public JSONValueType Type { get; private set; }
		public string Str { get; set; }
		public double Number { get; set; }
		public JSONObject Obj { get; set; }
		public JSONArray Array { get; set; }
		public bool Boolean { get; set; }

		public static implicit operator JSONValue (string str) => new JSONValue (str);
		public static implicit operator JSONValue (double number) => new JSONValue (number);
		public static implicit operator JSONValue (JSONObject obj) => new JSONValue (obj);
		public static implicit operator JSONValue (JSONArray array) => new JSONValue (array);
		public static implicit operator JSONValue (bool boolean) => new JSONValue (boolean);

		static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public override string ToString ()
		{
			switch (Type) {
			case JSONValueType.String: return JsonSerializer.Serialize (Str, plain);
			case JSONValueType.Number: return Number.ToString ("R", CultureInfo.InvariantCulture);
			case JSONValueType.Object: return Obj.ToString ();
			case JSONValueType.Array: return Array.ToString ();
			case JSONValueType.Boolean: return Boolean ? "true" : "false";
			default: return "null";
			}
		}

		internal static JSONValue From (JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.String: return new JSONValue (e.GetString ());
			case JsonValueKind.Number: return new JSONValue (e.GetDouble ());
			case JsonValueKind.True: return new JSONValue (true);
			case JsonValueKind.False: return new JSONValue (false);
			case JsonValueKind.Object:
				var o = new JSONObject ();
				foreach (var p in e.EnumerateObject ()) o.Add (p.Name, From (p.Value));
				return new JSONValue (o);
			case JsonValueKind.Array:
				var a = new JSONArray ();
				foreach (var v in e.EnumerateArray ()) a.Add (From (v));
				return new JSONValue (a);
			default: return new JSONValue (JSONValueType.Null);
			}
		}
	}

	public class JSONArray : IEnumerable<JSONValue>
	{
		readonly List<JSONValue> values = new List<JSONValue> ();

		public JSONValue this [int index] { get { return values [index]; } set { values [index] = value; } }
		public int Length => values.Count;
		public void Add (JSONValue value) => values.Add (value);
		public void AddRange (JSONArray array) => values.AddRange (array.values);
		public void Clear () => values.Clear ();
		public IEnumerator<JSONValue> GetEnumerator () => values.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		public override string ToString ()
		{
			var sb = new StringBuilder ("[");
			for (int i = 0; i < values.Count; i++) sb.Append (i == 0 ? "" : ",").Append (values [i] == null ? "null" : values [i].ToString ());
			return sb.Append (']').ToString ();
		}
	}

	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
	{
		// Keys keep the order they were added or parsed in, so written text follows it.
		readonly OrderedDictionary<string, JSONValue> values = new OrderedDictionary<string, JSONValue> ();

		/// <summary>The value under key, or null when there is none; setting adds or replaces it.</summary>
		public JSONValue this [string key] {
			get { return values.TryGetValue (key, out var v) ? v : null; }
			set { values [key] = value; }
		}

		/// <summary>Adds the key, or replaces its value when it is already there.</summary>
		public void Add (string key, JSONValue value) => values [key] = value;
		public bool ContainsKey (string key) => values.ContainsKey (key);
		public void Remove (string key) => values.Remove (key);
		public void Clear () => values.Clear ();

		public bool TryGetValue (string key, out JSONValue value) => (value = this [key]) != null;
		public JSONValue GetValue (string key) => this [key];
		/// <summary>The string under key, or null when it is missing or not a string.</summary>
		public string GetString (string key) { var v = this [key]; return v != null && v.Type == JSONValueType.String ? v.Str : null; }
		/// <summary>The number under key, or NaN when it is missing or not a number.</summary>
		public double GetNumber (string key) { var v = this [key]; return v != null && v.Type == JSONValueType.Number ? v.Number : double.NaN; }
		public bool TryGetNumber (string key, out double number) { number = GetNumber (key); if (!double.IsNaN (number)) return true; number = 0; return false; }
		public bool TryGetString (string key, out string str) => (str = GetString (key)) != null;
		public bool TryGetObject (string key, out JSONObject obj) => (obj = GetObject (key)) != null;
		public bool TryGetArray (string key, out JSONArray array) => (array = GetArray (key)) != null;
		public JSONObject GetObject (string key) { var v = this [key]; return v != null && v.Type == JSONValueType.Object ? v.Obj : null; }
		public JSONArray GetArray (string key) { var v = this [key]; return v != null && v.Type == JSONValueType.Array ? v.Array : null; }
		public bool GetBoolean (string key) { var v = this [key]; return v != null && v.Type == JSONValueType.Boolean && v.Boolean; }

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator () => values.GetEnumerator ();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator ();

		/// <summary>Parses JSON text whose top level is an object; null when the text is not that.</summary>
		public static JSONObject Parse (string text)
		{
			if (text == null) return null;
			try {
				using (var doc = JsonDocument.Parse (text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip })) {
					return doc.RootElement.ValueKind == JsonValueKind.Object ? JSONValue.From (doc.RootElement).Obj : null;
				}
			} catch (JsonException) {
				return null;
			}
		}

		public override string ToString ()
		{
			var sb = new StringBuilder ("{");
			foreach (var p in values)
				sb.Append (sb.Length == 1 ? "" : ",").Append (new JSONValue (p.Key).ToString ()).Append (':').Append (p.Value == null ? "null" : p.Value.ToString ());
			return sb.Append ('}').ToString ();
		}
	}
}
