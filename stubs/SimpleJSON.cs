// Stand-in for the SimpleJSON parser, not the package itself: JSON.Parse and reading values by key,
// handed on to System.Text.Json. Malformed text throws.
using System.Text.Json;

namespace SimpleJSON {
	public class JSONNode {
		JsonElement element;

		public JSONNode(JsonElement element) { this.element = element; }

		/// <summary>The member of an object; an empty node when there is none.</summary>
		public JSONNode this[string key] {
			get {
				JsonElement member;
				return new JSONNode(element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out member) ? member : default(JsonElement));
			}
		}

		public string Value { get { return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ValueKind == JsonValueKind.Undefined ? "" : element.GetRawText(); } }
		public override string ToString() { return element.ValueKind == JsonValueKind.Undefined ? "" : element.GetRawText(); }
	}

	public static class JSON {
		public static JSONNode Parse(string text) { return new JSONNode(JsonDocument.Parse(text).RootElement.Clone()); }
	}
}
