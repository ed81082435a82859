// Stand-in for the SimpleJSON library: JSON.Parse to a JSONNode tree read by key/index with string and number views, over System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>Parses JSON text; null when it is not JSON.</summary>
		public static JSONNode Parse (string json)
		{
			try {
				using (var doc = JsonDocument.Parse (json)) return new JSONNode (doc.RootElement);
			} catch (JsonException) {
				return null;
			}
		}
	}

	public class JSONNode
	{
		readonly Dictionary<string, JSONNode> children = new Dictionary<string, JSONNode> ();
		readonly List<JSONNode> items = new List<JSONNode> ();

		internal JSONNode (JsonElement e)
		{
			Kind = e.ValueKind;
			if (Kind == JsonValueKind.Object) foreach (var p in e.EnumerateObject ()) children [p.Name] = new JSONNode (p.Value);
			else if (Kind == JsonValueKind.Array) foreach (var v in e.EnumerateArray ()) items.Add (new JSONNode (v));
			else Value = Kind == JsonValueKind.String ? e.GetString () : Kind == JsonValueKind.Null ? "" : e.GetRawText ();
		}

		readonly JsonValueKind Kind;
		/// <summary>The text of a string, number or bool ("" for null and for objects/arrays).</summary>
		public string Value { get; } = "";
		/// <summary>The member under key; null when there is none.</summary>
		public JSONNode this [string key] => children.TryGetValue (key, out var n) ? n : null;
		/// <summary>The element at index; null when out of range.</summary>
		public JSONNode this [int index] => index >= 0 && index < items.Count ? items [index] : null;
		public int Count => Kind == JsonValueKind.Object ? children.Count : items.Count;
		public int AsInt => int.TryParse (Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (int)AsDouble;
		public float AsFloat => (float)AsDouble;
		public double AsDouble => double.TryParse (Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
		public bool AsBool => bool.TryParse (Value, out var b) && b;

		public static implicit operator string (JSONNode n) => n == null ? null : n.Value;
	}
}
