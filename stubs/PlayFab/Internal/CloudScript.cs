// Stand-in for the PlayFab SDK: the title's cloud script functions, run in-process on the kept data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab.Internal
{
	internal static class CloudScript
	{
		private const int InboxMax = 100;
		private const int ChatsMax = 5;
		private const int LiveEventGroupSize = 50;

		private static readonly JsonSerializerOptions Compact = new JsonSerializerOptions(Store.Options) { WriteIndented = false };

		public static ExecuteCloudScriptResult Execute(string functionName, object functionParameter)
		{
			StoredPlayer me = Server.Current;
			JsonObject args = PlayFabSimpleJson.DeserializeObject(PlayFabSimpleJson.SerializeObject(functionParameter)) as JsonObject ?? new JsonObject();
			object result;
			switch (functionName)
			{
			case "getFriendData":
				result = GetFriendData(me);
				break;
			case "sendFriendRequest":
				result = SendFriendRequest(me, Text(args, "friendId"), Texts(args, "tags"), args.ContainsKey("autoFriend") && Equals(args["autoFriend"], true));
				break;
			case "acceptFriendRequest":
				result = AcceptFriendRequest(me, Text(args, "friendId"));
				break;
			case "removeFriend":
				result = RemoveFriend(me, Text(args, "friendId"));
				break;
			case "sendChat":
				result = SendChat(me, Text(args, "friendId"), Text(args, "message"), Text(args, "time"));
				break;
			case "sendBoosts":
				result = SendBoosts(me, args.ContainsKey("friendIds") ? args["friendIds"] as JsonObject : null);
				break;
			case "updateFriendTags":
				result = UpdateFriendTags(me, Texts(args, "friendIDs"), Text(args, "requestTime"));
				break;
			case "findFacebookFriends":
				result = FriendTags(Texts(args, "friendIds"));
				break;
			case "sendPushNotif":
				result = new JsonObject();
				break;
			case "joinLiveEvent":
				result = JoinLiveEvent(me, Text(args, "le_identifier"), Text(args, "shard"), Text(args, "prefix"), Texts(args, "__pi__"));
				break;
			case "reportLiveEvent":
				result = ReportLiveEvent(me, args.ContainsKey("groups") ? args["groups"] as JsonObject : null, Texts(args, "__pi__"));
				break;
			default:
				return new ExecuteCloudScriptResult {
					Error = new ScriptExecutionError { Message = "No function named " + functionName + " was found to execute" },
					Logs = new List<LogStatement>()
				};
			}
			Store.Save();
			return new ExecuteCloudScriptResult {
				FunctionResult = PlayFabSimpleJson.DeserializeObject(PlayFabSimpleJson.SerializeObject(result)),
				Logs = new List<LogStatement>()
			};
		}

		private static string Text(JsonObject args, string key)
		{
			object value;
			return args.TryGetValue(key, out value) ? value as string : null;
		}

		private static List<string> Texts(JsonObject args, string key)
		{
			object value;
			List<string> texts = new List<string>();
			if (args.TryGetValue(key, out value) && value is JsonArray)
			{
				foreach (object item in (JsonArray)value)
				{
					if (item is string)
					{
						texts.Add((string)item);
					}
				}
			}
			return texts;
		}

		private static string Now()
		{
			return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
		}

		private static JsonObject Record(string value)
		{
			return new JsonObject { { "Value", value } };
		}

		private static InboxEntry Entry(StoredPlayer owner, string otherId)
		{
			InboxEntry entry;
			if (!owner.Inbox.TryGetValue(otherId, out entry))
			{
				entry = new InboxEntry();
				owner.Inbox[otherId] = entry;
			}
			return entry;
		}

		private static List<string> TagsOf(StoredPlayer player, List<string> fallback)
		{
			List<string> tags = player != null ? Server.PublicTags(player) : null;
			return tags ?? fallback ?? new List<string>();
		}

		private static JsonObject GetFriendData(StoredPlayer me)
		{
			JsonObject inbox = new JsonObject();
			foreach (KeyValuePair<string, InboxEntry> entry in me.Inbox)
			{
				InboxEntry stored = entry.Value;
				InboxEntry view = new InboxEntry {
					s = stored.s,
					b = stored.b,
					y = stored.y,
					c = stored.c,
					t = TagsOf(Server.Find(entry.Key), stored.t)
				};
				inbox[entry.Key] = Record(JsonSerializer.Serialize(view, Compact));
			}
			JsonObject friendData = new JsonObject();
			foreach (string key in new[] { "boostQueue", "acceptQueue", "refreshQueue" })
			{
				string value = Server.UserDataValue(me, key);
				if (value != null)
				{
					friendData[key] = Record(value);
				}
			}
			return new JsonObject {
				{ "inbox", inbox },
				{ "friendData", friendData },
				{ "time", Now() }
			};
		}

		private static JsonObject SendFriendRequest(StoredPlayer me, string friendId, List<string> tags, bool autoFriend)
		{
			StoredPlayer target = Server.Find(friendId);
			if (target == null || target == me || (!target.Inbox.ContainsKey(me.PlayFabId) && target.Inbox.Count >= InboxMax))
			{
				return new JsonObject { { "success", false } };
			}
			InboxEntry theirs = Entry(target, me.PlayFabId);
			InboxEntry mine = Entry(me, target.PlayFabId);
			if (theirs.s == "f" || theirs.s == "y")
			{
				theirs.s = "f";
				mine.s = "f";
			}
			else if (autoFriend)
			{
				theirs.s = "a";
				mine.s = "f";
			}
			else
			{
				theirs.s = "t";
				mine.s = "y";
			}
			theirs.t = tags;
			mine.t = TagsOf(target, mine.t);
			return new JsonObject {
				{ "success", true },
				{ "t", mine.t }
			};
		}

		private static JsonObject AcceptFriendRequest(StoredPlayer me, string friendId)
		{
			if (friendId == null)
			{
				return new JsonObject { { "t", new List<string>() } };
			}
			StoredPlayer friend = Server.Find(friendId);
			InboxEntry mine = Entry(me, friendId);
			mine.s = "f";
			if (friend != null)
			{
				InboxEntry theirs = Entry(friend, me.PlayFabId);
				theirs.s = "f";
				theirs.t = TagsOf(me, theirs.t);
			}
			mine.t = TagsOf(friend, mine.t);
			return new JsonObject { { "t", mine.t } };
		}

		private static JsonObject RemoveFriend(StoredPlayer me, string friendId)
		{
			if (friendId != null)
			{
				me.Inbox.Remove(friendId);
				StoredPlayer friend = Server.Find(friendId);
				if (friend != null)
				{
					friend.Inbox.Remove(me.PlayFabId);
				}
			}
			return new JsonObject();
		}

		private static void AddChat(InboxEntry entry, ChatEntry chat)
		{
			if (entry.c == null)
			{
				entry.c = new List<ChatEntry>();
			}
			entry.c.Add(chat);
			while (entry.c.Count > ChatsMax)
			{
				entry.c.RemoveAt(0);
			}
		}

		private static JsonObject SendChat(StoredPlayer me, string friendId, string message, string time)
		{
			StoredPlayer friend = Server.Find(friendId);
			InboxEntry mine;
			if (friend == null || !me.Inbox.TryGetValue(friendId, out mine))
			{
				return new JsonObject { { "success", false } };
			}
			string date = time ?? Now();
			AddChat(mine, new ChatEntry { s = "o", m = message, d = date });
			InboxEntry theirs;
			if (friend.Inbox.TryGetValue(me.PlayFabId, out theirs))
			{
				AddChat(theirs, new ChatEntry { s = "i", m = message, d = date });
			}
			return new JsonObject { { "success", true } };
		}

		private static JsonObject SendBoosts(StoredPlayer me, JsonObject friendIds)
		{
			if (friendIds != null)
			{
				foreach (KeyValuePair<string, object> boost in friendIds)
				{
					string time = boost.Value as string ?? Now();
					StoredPlayer friend = Server.Find(boost.Key);
					InboxEntry mine;
					InboxEntry theirs;
					if (friend == null || !me.Inbox.TryGetValue(boost.Key, out mine) || !friend.Inbox.TryGetValue(me.PlayFabId, out theirs))
					{
						continue;
					}
					mine.y = time;
					theirs.b = time;
				}
			}
			return new JsonObject();
		}

		private static JsonObject FriendTags(List<string> friendIds)
		{
			JsonObject result = new JsonObject();
			foreach (string friendId in friendIds)
			{
				StoredPlayer friend = Server.Find(friendId);
				if (friend != null)
				{
					result[friendId] = new JsonObject { { "t", TagsOf(friend, null) } };
				}
			}
			return result;
		}

		private static JsonObject UpdateFriendTags(StoredPlayer me, List<string> friendIds, string requestTime)
		{
			JsonObject result = new JsonObject();
			JsonObject refreshQueue = null;
			string saved = Server.UserDataValue(me, "refreshQueue");
			object parsed;
			if (saved != null && PlayFabSimpleJson.TryDeserializeObject(saved, out parsed))
			{
				refreshQueue = parsed as JsonObject;
			}
			refreshQueue = refreshQueue ?? new JsonObject();
			foreach (string friendId in friendIds)
			{
				InboxEntry mine;
				me.Inbox.TryGetValue(friendId, out mine);
				result[friendId] = new JsonObject { { "t", TagsOf(Server.Find(friendId), mine != null ? mine.t : null) } };
				refreshQueue[friendId] = requestTime ?? Now();
			}
			Server.SetUserData(me, "refreshQueue", PlayFabSimpleJson.SerializeObject(refreshQueue), UserDataPermission.Private);
			return result;
		}

		private static JsonObject GroupData(LiveEventGroup group)
		{
			JsonObject data = new JsonObject();
			foreach (KeyValuePair<string, LiveEventScore> entry in group.Entries)
			{
				data[entry.Key] = Record(JsonSerializer.Serialize(entry.Value, Compact));
			}
			return data;
		}

		private static JsonObject JoinLiveEvent(StoredPlayer me, string identifier, string shard, string prefix, List<string> tags)
		{
			if (string.IsNullOrEmpty(identifier) || string.IsNullOrEmpty(prefix))
			{
				return new JsonObject { { "error", "missing live event identifier or prefix" } };
			}
			Dictionary<string, LiveEventGroup> groups = Store.Data.LiveEventGroups;
			List<KeyValuePair<string, LiveEventGroup>> sameEvent = groups.Where(g => g.Value.Identifier == identifier && g.Value.Prefix == prefix && g.Value.Shard == shard).ToList();
			KeyValuePair<string, LiveEventGroup> joined = sameEvent.FirstOrDefault(g => g.Value.Entries.ContainsKey(me.PlayFabId));
			if (joined.Value == null)
			{
				joined = sameEvent.FirstOrDefault(g => g.Value.Entries.Count < LiveEventGroupSize);
			}
			if (joined.Value == null)
			{
				string groupId = prefix + "-" + shard + "-" + (sameEvent.Count + 1);
				joined = new KeyValuePair<string, LiveEventGroup>(groupId, new LiveEventGroup { Identifier = identifier, Prefix = prefix, Shard = shard });
				groups[groupId] = joined.Value;
			}
			LiveEventScore score;
			if (!joined.Value.Entries.TryGetValue(me.PlayFabId, out score))
			{
				score = new LiveEventScore { s = 0, i = identifier };
				joined.Value.Entries[me.PlayFabId] = score;
			}
			score.t = tags;
			return new JsonObject {
				{ "groupId", joined.Key },
				{ "groupData", GroupData(joined.Value) }
			};
		}

		private static JsonObject ReportLiveEvent(StoredPlayer me, JsonObject reports, List<string> tags)
		{
			JsonObject groupData = new JsonObject();
			if (reports != null)
			{
				foreach (KeyValuePair<string, object> report in reports)
				{
					JsonObject fields = report.Value as JsonObject;
					LiveEventGroup group;
					if (fields == null || !(fields.ContainsKey("groupId") && fields["groupId"] is string) || !Store.Data.LiveEventGroups.TryGetValue((string)fields["groupId"], out group))
					{
						continue;
					}
					LiveEventScore score;
					if (!group.Entries.TryGetValue(me.PlayFabId, out score))
					{
						score = new LiveEventScore { s = 0, i = group.Identifier };
						group.Entries[me.PlayFabId] = score;
					}
					object reported;
					if (fields.TryGetValue("score", out reported) && reported != null)
					{
						score.s = Convert.ToDouble(reported, CultureInfo.InvariantCulture);
					}
					score.t = tags;
					groupData[report.Key] = GroupData(group);
				}
			}
			return new JsonObject { { "groupData", groupData } };
		}
	}
}
