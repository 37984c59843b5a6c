// Stand-in for the Spine runtime: its JSON parser and the reading of a skeleton's .json (bones, slots, skins, events, animations).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Spine
{
	public static class Json
	{
		public static object Deserialize(TextReader text)
		{
			using (JsonDocument document = JsonDocument.Parse(text.ReadToEnd()))
			{
				return Convert(document.RootElement);
			}
		}

		private static object Convert(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> map = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						map[property.Name] = Convert(property.Value);
					}
					return map;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(Convert(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return (float)element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}

	internal static class SkeletonJsonReader
	{
		internal static SkeletonData Read(Dictionary<string, object> root)
		{
			if (root == null)
			{
				return SkeletonData.Placeholder();
			}
			SkeletonData data = new SkeletonData();
			Dictionary<string, BoneData> bones = new Dictionary<string, BoneData>();
			foreach (Dictionary<string, object> map in Maps(Get(root, "bones")))
			{
				BoneData bone = new BoneData();
				bone.name = Text(map, "name");
				string parent = Text(map, "parent");
				if (parent != null)
				{
					bones.TryGetValue(parent, out bone.parent);
				}
				bone.x = Number(map, "x", 0f);
				bone.y = Number(map, "y", 0f);
				bone.rotation = Number(map, "rotation", 0f);
				bone.scaleX = Number(map, "scaleX", 1f);
				bone.scaleY = Number(map, "scaleY", 1f);
				if (bone.name != null)
				{
					bones[bone.name] = bone;
				}
				data.bones.Add(bone);
			}
			foreach (Dictionary<string, object> map in Maps(Get(root, "slots")))
			{
				data.slots.Add(new SlotData(Text(map, "name"), Text(map, "attachment")));
			}
			object skins = Get(root, "skins");
			if (skins is Dictionary<string, object>)
			{
				foreach (string name in ((Dictionary<string, object>)skins).Keys)
				{
					data.Skins.Add(new Skin(name));
				}
			}
			foreach (Dictionary<string, object> map in Maps(skins))
			{
				data.Skins.Add(new Skin(Text(map, "name")));
			}
			Dictionary<string, object> events = Get(root, "events") as Dictionary<string, object>;
			if (events != null)
			{
				foreach (KeyValuePair<string, object> pair in events)
				{
					EventData eventData = new EventData(pair.Key);
					Dictionary<string, object> map = pair.Value as Dictionary<string, object>;
					eventData.defaultString = map == null ? null : Text(map, "string");
					data.events[pair.Key] = eventData;
				}
			}
			Dictionary<string, object> animations = Get(root, "animations") as Dictionary<string, object>;
			if (animations != null)
			{
				foreach (KeyValuePair<string, object> pair in animations)
				{
					data.Animations.Add(ReadAnimation(data, pair.Key, pair.Value as Dictionary<string, object>));
				}
			}
			return data;
		}

		private static Animation ReadAnimation(SkeletonData data, string name, Dictionary<string, object> map)
		{
			Animation animation = new Animation(name, map == null ? 0f : LatestTime(map));
			if (map == null)
			{
				return animation;
			}
			foreach (Dictionary<string, object> key in Maps(Get(map, "events")))
			{
				string eventName = Text(key, "name");
				EventData eventData;
				if (eventName == null || !data.events.TryGetValue(eventName, out eventData))
				{
					eventData = new EventData(eventName ?? string.Empty);
				}
				string text = Text(key, "string") ?? eventData.defaultString;
				animation.events.Add(new Event(Number(key, "time", 0f), eventData, text));
			}
			animation.events.Sort((x, y) => x.time.CompareTo(y.time));
			return animation;
		}

		private static float LatestTime(object node)
		{
			float latest = 0f;
			Dictionary<string, object> map = node as Dictionary<string, object>;
			if (map != null)
			{
				foreach (KeyValuePair<string, object> pair in map)
				{
					latest = Math.Max(latest, pair.Key == "time" ? ToFloat(pair.Value, 0f) : LatestTime(pair.Value));
				}
			}
			List<object> list = node as List<object>;
			if (list != null)
			{
				foreach (object item in list)
				{
					latest = Math.Max(latest, LatestTime(item));
				}
			}
			return latest;
		}

		private static object Get(Dictionary<string, object> map, string key)
		{
			object value;
			return map.TryGetValue(key, out value) ? value : null;
		}

		private static IEnumerable<Dictionary<string, object>> Maps(object value)
		{
			List<object> list = value as List<object>;
			if (list == null)
			{
				yield break;
			}
			foreach (object item in list)
			{
				Dictionary<string, object> map = item as Dictionary<string, object>;
				if (map != null)
				{
					yield return map;
				}
			}
		}

		private static string Text(Dictionary<string, object> map, string key)
		{
			object value = Get(map, key);
			return value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static float Number(Dictionary<string, object> map, string key, float fallback)
		{
			return ToFloat(Get(map, key), fallback);
		}

		private static float ToFloat(object value, float fallback)
		{
			if (value is float || value is double || value is int || value is long)
			{
				return System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
			}
			return fallback;
		}
	}
}
