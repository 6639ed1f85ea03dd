// Stand-in for the game's JSON plug-in (Hashtable/ArrayList/double form); parsing is handed on to System.Text.Json.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class JSON
{
	static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	// Objects become Hashtable, arrays ArrayList, every number double; null when the text is not JSON.
	public static object JsonDecode(string json)
	{
		if (json == null)
			return null;
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
				return Convert(doc.RootElement);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object Convert(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject())
					table[p.Name] = Convert(p.Value);
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(Convert(item));
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	public static string JsonEncode(object json)
	{
		StringBuilder builder = new StringBuilder();
		return Write(json, builder) ? builder.ToString() : null;
	}

	static bool Write(object value, StringBuilder builder)
	{
		switch (value)
		{
			case null:
				builder.Append("null");
				return true;
			case string s:
				builder.Append(JsonSerializer.Serialize(s, plain));
				return true;
			case bool b:
				builder.Append(b ? "true" : "false");
				return true;
			case IDictionary dict:
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in dict)
				{
					if (!first)
						builder.Append(',');
					first = false;
					builder.Append(JsonSerializer.Serialize(entry.Key.ToString(), plain)).Append(':');
					if (!Write(entry.Value, builder))
						return false;
				}
				builder.Append('}');
				return true;
			case IList list:
				builder.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
						builder.Append(',');
					if (!Write(list[i], builder))
						return false;
				}
				builder.Append(']');
				return true;
			case float f:
				builder.Append(f.ToString("R", CultureInfo.InvariantCulture));
				return true;
			case double d:
				builder.Append(d.ToString("R", CultureInfo.InvariantCulture));
				return true;
			case IConvertible c when value.GetType().IsPrimitive || value is decimal:
				builder.Append(c.ToString(CultureInfo.InvariantCulture));
				return true;
			default:
				// Obscured values and other objects are written as their text: a number when it reads as one.
				string text = value.ToString();
				double number;
				if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
				else
					builder.Append(JsonSerializer.Serialize(text, plain));
				return true;
		}
	}
}
