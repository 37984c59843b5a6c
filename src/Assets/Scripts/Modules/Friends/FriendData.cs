/*
 * Keeps one friend's record: platform friend info, a status string, chat history, string tags and
 * boost timestamps. The constructor parses the boost timestamps to UTC, and DateTime.MinValue
 * means "never". The remaining-time methods measure them against FriendManager's
 * friendGiftCooldown. Tags serve as the fallback source for the Facebook id, name and photo and as
 * the running-mate link. They can be set from "name=value" strings and flattened back with
 * GetTagList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using PlayFab.ClientModels;
using IdleEngine.Modules;
using UnityEngine;
using PlayFab.Json;

namespace IdleEngine.Models {
    public class FriendData {
		public string friendId;
		public FriendInfo friendInfo;
        public string status;
		public List<FriendChatMessage> chats;
		public Dictionary<string, string> tags;

        public Sprite profilePhoto;
		public DateTime youBoosted = DateTime.MinValue;
		public DateTime theyBoosted = DateTime.MinValue;
		/// <summary>
		/// The constructor does not set this, so it stays MinValue until assigned elsewhere.
		/// </summary>
		public DateTime boostAccepted = DateTime.MinValue;

		public FriendData(string friendId, FriendInfo friendInfo, string status, List<FriendChatMessage> chats, Dictionary<string, string> tags, string youBoosted, string theyBoosted) {
			this.friendId = friendId;
			this.friendInfo = friendInfo;
			this.status = status;
			this.chats = chats;
			this.tags = tags;
			// A null, empty or unparsable string leaves the field at MinValue. Parsing uses the
			// current culture, and the result is converted to UTC.
			if (youBoosted != null && youBoosted.Length > 0 && DateTime.TryParse(youBoosted, out DateTime youBoostedTime)) {
				this.youBoosted = youBoostedTime.ToUniversalTime();
			}
			if (theyBoosted != null && theyBoosted.Length > 0 && DateTime.TryParse(theyBoosted, out DateTime theyBoostedTime)) {
				this.theyBoosted = theyBoostedTime.ToUniversalTime();
			}
		}
		public FriendData(string friendId) : this(friendId, null, null, null, null, null, null) { }

		public double TheyBoostedRemaining() {
			// Gives the seconds left as the cooldown minus the time since acceptance. A cooldown
			// of 86400 with an acceptance 3600 s ago gives 82800. The value goes negative once the
			// cooldown has passed and is hugely negative while boostAccepted is MinValue.
			return FriendManager.instance.friendGiftCooldown - DateTime.UtcNow.Subtract(boostAccepted).TotalSeconds;
		}
		public double YouBoostedRemaining() {
			return FriendManager.instance.friendGiftCooldown - DateTime.UtcNow.Subtract(youBoosted).TotalSeconds;
		}

		public bool TheyBoosted() {
			// True only for a boost sent after the last acceptance, so an accepted boost does not
			// count again.
			return !theyBoosted.Equals(DateTime.MinValue) && theyBoosted.Subtract(boostAccepted).TotalSeconds > 0;
		}
		public bool YouBoosted() {
			return !youBoosted.Equals(DateTime.MinValue);
		}

		public bool IsYourRunningMate() {
			return friendId.Equals(FriendManager.instance.runningMateID);
		}
		public bool YouAreTheirRunningMate() {
			// The friend's tag holds the id of their running mate, which is compared with the
			// local player's PlayFab id.
			if (tags != null && tags.ContainsKey("runningMate")) {
				var theirRunningMate = tags["runningMate"];
				var theirLocalID = BackendManager.instance.playfabID;
				return theirRunningMate.Equals(theirLocalID);
			}
			return false;
		}

		public string GetFacebookId() {
			// Facebook data on FriendInfo wins, and tags are used only when it is absent or empty.
			if (friendInfo != null && friendInfo.FacebookInfo != null && !string.IsNullOrEmpty(friendInfo.FacebookInfo.FacebookId)) {
				return friendInfo.FacebookInfo.FacebookId;
			} else if (tags != null && tags.ContainsKey("facebookId")) {
				return tags["facebookId"];
			}
			return null;
		}
		public string GetRealName() {
			if (friendInfo != null && friendInfo.FacebookInfo != null && !string.IsNullOrEmpty(friendInfo.FacebookInfo.FullName)) {
				return friendInfo.FacebookInfo.FullName;
			} else if (tags != null && tags.ContainsKey("facebookName")) {
				return tags["facebookName"];
			}
			return null;
		}
		public string GetPhotoURL() {
			if (tags != null && tags.ContainsKey("facebookPhoto")) {
				return tags["facebookPhoto"];
			}
			return null;
		}

		public void SetTag(string name, string value) {
            if (tags == null) {
                tags = new Dictionary<string, string>();
            }
            tags[name] = value;
        }
		public void SetTag(string tag) {
			// Splitting into at most two parts lets the value contain '=', so "a=b=c" gives key
			// "a" and value "b=c". A string with no '=' is ignored.
			var split = tag.Split(new char[] { '=' }, 2);
			if (split.Length == 2) {
				SetTag(split[0], split[1]);
			}
		}
		public void ClearTags() {
			tags = new Dictionary<string, string>();
        }
		public List<string> GetTagList() {
			var tagList = new List<string>();
			if (tags != null) {
				var tagNames = new List<string>(tags.Keys);
				for (int i = 0; i < tagNames.Count; i++) {
					// Produces the "name=value" form that SetTag(string) reads, though a key
					// containing '=' would not parse back the same way.
					tagList.Add(tagNames[i] + "=" + tags[tagNames[i]]);
				}
			}
			return tagList;
		}
		public bool HasSameTags(Dictionary<string, string> otherTags) {
			if (tags == null && otherTags == null) { return true; }
			if (tags == null || otherTags == null) { return false; }

			// Equal counts plus no pair of tags missing from otherTags means both hold the same
			// key/value pairs. Except compares the KeyValuePair entries by value.
			return otherTags.Count == tags.Count && !tags.Except(otherTags).Any();
		}

		/// <summary>
		/// Whether this user has new messages since you last checked messages.
        /// </summary>
		public bool HasNewMessages(DateTime lastCheckedMessages) {
			if (chats != null) {
				for (int i = 0; i < chats.Count; i++) {
					// Only chats with status "i" dated strictly after lastCheckedMessages count.
					if (chats[i].status == "i" && chats[i].dateTime.CompareTo(lastCheckedMessages) > 0) {
						return true;
					}
				}
			}
			return false;
		}

        public string Description() {
			// Tags are serialized to JSON with PlayFabSimpleJson, and a null tag map prints as
			// empty.
			return "FriendId: " + friendId + " Status: " + status + " Sprite: " + (profilePhoto == null ? "N" : "Y") + " Tags: " + (tags == null ? string.Empty : PlayFabSimpleJson.SerializeObject (tags));
        }
		public static string DebugPrint(List<FriendData> friends) {
			var sb = new StringBuilder();
            // The list must not be null. Each friend goes on its own line.
            for (int i = 0; i < friends.Count; i++) {
                sb.AppendLine(friends[i].Description());
            }
            return sb.ToString();
        }
    }
}
