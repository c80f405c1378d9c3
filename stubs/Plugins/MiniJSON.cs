// Stands in for the MiniJSON plug-in (Json.Serialize/Deserialize), handing on to System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Objects become Dictionary<string, object>, arrays List<object>, integers long, other numbers double; empty or invalid text gives null.
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = ToObject(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(writer, obj);
				}
				return System.Text.Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object obj)
		{
			if (obj == null)
			{
				w.WriteNullValue();
			}
			else if (obj is string)
			{
				w.WriteStringValue(obj.ToString());
			}
			else if (obj is bool)
			{
				w.WriteBooleanValue((bool)obj);
			}
			else if (obj is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)obj)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (obj is IList)
			{
				w.WriteStartArray();
				foreach (object item in (IList)obj)
				{
					Write(w, item);
				}
				w.WriteEndArray();
			}
			else if (obj is float || obj is double || obj is decimal || obj is sbyte || obj is byte || obj is short || obj is ushort || obj is int || obj is uint || obj is long || obj is ulong)
			{
				string number = System.Convert.ToString(obj, CultureInfo.InvariantCulture);
				// Infinity and NaN are written as null here; MiniJSON writes their text, such as
				// NaN, unquoted.
				if (double.IsFinite(System.Convert.ToDouble(obj)))
				{
					w.WriteRawValue(number);
				}
				else
				{
					w.WriteNullValue();
				}
			}
			else
			{
				w.WriteStringValue(obj.ToString());
			}
		}
	}
}
