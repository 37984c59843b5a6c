// Stand-in for the PlayFab SDK: PlayFab.Json (JsonObject, JsonArray, PlayFabSimpleJson, JsonWrapper) on System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PlayFab.Json
{
	public class JsonObject : Dictionary<string, object>
	{
	}

	public class JsonArray : List<object>
	{
	}

	public static class PlayFabSimpleJson
	{
		private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
		{
			IncludeFields = true,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
		};

		private static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions
		{
			IncludeFields = true,
			PropertyNameCaseInsensitive = true,
			NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
			AllowTrailingCommas = true,
			ReadCommentHandling = JsonCommentHandling.Skip
		};

		private static readonly JsonDocumentOptions DocumentOptions = new JsonDocumentOptions
		{
			AllowTrailingCommas = true,
			CommentHandling = JsonCommentHandling.Skip
		};

		public static string SerializeObject(object json)
		{
			if (json == null)
			{
				return "null";
			}
			return JsonSerializer.Serialize(json, json.GetType(), WriteOptions);
		}

		public static object DeserializeObject(string json)
		{
			object result;
			if (!TryDeserializeObject(json, out result))
			{
				throw new SerializationException("Invalid JSON string");
			}
			return result;
		}

		public static T DeserializeObject<T>(string json)
		{
			object parsed = DeserializeObject(json);
			if (parsed == null)
			{
				return default(T);
			}
			if (parsed is T)
			{
				return (T)parsed;
			}
			if (parsed is JsonObject || parsed is JsonArray)
			{
				if (typeof(T).IsAssignableFrom(typeof(JsonObject)) || typeof(T).IsAssignableFrom(typeof(JsonArray)))
				{
					return default(T);
				}
			}
			try
			{
				return JsonSerializer.Deserialize<T>(json, ReadOptions);
			}
			catch (Exception e) when (e is JsonException || e is NotSupportedException || e is InvalidOperationException)
			{
				throw new SerializationException(e.Message, e);
			}
		}

		public static bool TryDeserializeObject(string json, out object obj)
		{
			obj = null;
			if (json == null)
			{
				return false;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json, DocumentOptions))
				{
					obj = FromElement(document.RootElement);
				}
				return true;
			}
			catch (JsonException)
			{
				return false;
			}
		}

		internal static object FromElement(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				JsonObject jsonObject = new JsonObject();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					jsonObject[property.Name] = FromElement(property.Value);
				}
				return jsonObject;
			case JsonValueKind.Array:
				JsonArray jsonArray = new JsonArray();
				foreach (JsonElement item in element.EnumerateArray())
				{
					jsonArray.Add(FromElement(item));
				}
				return jsonArray;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				string raw = element.GetRawText();
				long integer;
				if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
				{
					return integer;
				}
				return element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}

	public static class JsonWrapper
	{
		public static string SerializeObject(object json)
		{
			return PlayFabSimpleJson.SerializeObject(json);
		}

		public static object DeserializeObject(string json)
		{
			return PlayFabSimpleJson.DeserializeObject(json);
		}
	}
}
