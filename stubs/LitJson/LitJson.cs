// Stand-in for LitJson: JsonMapper.ToJson and ToObject<T> on System.Text.Json.
using System.Text.Json;

namespace LitJson
{
	public static class JsonMapper
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			IncludeFields = true
		};

		public static string ToJson(object obj)
		{
			return obj == null ? "null" : JsonSerializer.Serialize(obj, obj.GetType(), Options);
		}

		public static T ToObject<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json, Options);
		}
	}
}
