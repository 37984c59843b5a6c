using System;
using System.Globalization;
using PlayFab.Json;

namespace IdleEngine.Models {
	public class FriendChatMessage {
		private const string kStatus = "s";
		private const string kMessage = "m";
		private const string kDate = "d";

		public string status;
		public string message;
		public string date;
		public DateTime dateTime = DateTime.MinValue;

		public FriendChatMessage(string status, string message, string date) {
			this.status = status;
			this.message = message;
			this.date = date;
			if (!string.IsNullOrEmpty(date) && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime parsed)) {
				dateTime = parsed;
			}
		}

		public FriendChatMessage(JsonObject json)
			: this(ReadString(json, kStatus), ReadString(json, kMessage), ReadString(json, kDate)) {
		}

		private static string ReadString(JsonObject json, string key) {
			object val;
			if (json != null && json.TryGetValue(key, out val) && val != null) {
				return val.ToString();
			}
			return null;
		}
	}
}
