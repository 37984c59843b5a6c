/*
 * Models a timed leaderboard event. LiveEventConfig and LiveEventRewardTier read their settings
 * from dictionaries that use either short keys or flattened long keys, and LiveEventEntry holds
 * one participant's score and tags. LiveEvent builds its leaderboard from server data, pads it
 * with bot entries up to 100, and sorts it, which also sets playerRank; UpdatePlayerScore sorts
 * again whenever the player's score changes. ToSaveDict and UpdateFromSaveDict round-trip the join
 * state and, once time has run out, a trimmed leaderboard. The leaderboard, time and reward
 * methods read config, so it must be assigned before any of them is called.
 */
using System;
using System.Collections.Generic;
using PlayFab.Json;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// One leaderboard row. A null playerId marks a bot: UpdateLeaderboard reuses null-id entries
	/// as padding, and SortLeaderboard places them below named players on a tied score.
	/// </summary>
	public class LiveEventEntry
	{
		public const string kTags = "t";
		public const string kScore = "s";
		/// <summary>
		/// On a server entry, this key holds the event id; UpdateLeaderboard uses it to drop
		/// entries that belong to another event.
		/// </summary>
		public const string kIdentifier = "i";
		
		public string playerId;
		public Dictionary<string, string> tags;
		public double score;
		
		public LiveEventEntry() {}
		/// <summary>
		/// Builds an entry from server data keyed by the short constants; entryData must contain
		/// the score key.
		/// </summary>
		public LiveEventEntry(string playerId, IDictionary<string, object> entryData)
		{
			this.playerId = playerId;
			UpdateEntry(entryData);
		}
		
		/// <summary>
		/// The score is read through the indexer without a check, so a missing "s" fails. Tags are
		/// replaced only when "t" is present, and otherwise the old tags stay. Each tag splits at
		/// its first '=': "name=a=b" gives key "name" and value "a=b". A string with no '=' is
		/// dropped, and a repeated key keeps its last value.
		/// </summary>
		public void UpdateEntry(IDictionary<string, object> entryData)
		{
			score = Convert.ToDouble(entryData[kScore]);
			object tagsObj;
			if( entryData.TryGetValue(kTags, out tagsObj) )
			{
				JsonArray tagSaveData = tagsObj as JsonArray;
				tags = new Dictionary<string, string>();
				for(int i = 0; i < tagSaveData.Count; ++i)
				{
					string tagData = tagSaveData[i] as string;
					string[] splitTag = tagData.Split(new char[] { '=' }, 2);
					if(splitTag.Length == 2)
						tags[splitTag[0]] = splitTag[1];
				}
			}
		}
		
		/// <summary>
		/// Returns null when there are no tags or the tag is absent.
		/// </summary>
		public string GetTag(string tagName)
		{
			string tagValue = null;
			if(tags != null)
				tags.TryGetValue(tagName, out tagValue);
			return tagValue;
		}
		
		/// <summary>
		/// Tags are written as a nested key/value dictionary, not the "t" string array that
		/// UpdateEntry parses, so this output must be read back through UpdateFromSaveDict.
		/// playerId is stored under a long key and is null for bots.
		/// </summary>
		public Dictionary<string, object> ToSaveDict()
		{
			Dictionary<string, object> retDict = new Dictionary<string, object>();
			retDict[kScore] = score;
			Dictionary<string, object> tagsDict = new Dictionary<string, object>();
			if(tags != null)
			{
				List<string> tagKeys = new List<string>(tags.Keys);
				for(int i = 0; i < tagKeys.Count; ++i)
				{
					string key = tagKeys[i];
					tagsDict[key] = tags[key];
				}
			}
			retDict[kTags] = tagsDict;
			retDict["playerId"] = playerId;
			return retDict;
		}
		
		/// <summary>
		/// Reads the shape ToSaveDict writes. Tags are always reset, and a non-string tag value
		/// becomes null. "playerId" and "s" must be present.
		/// </summary>
		public void UpdateFromSaveDict(IDictionary<string, object> entryDict)
		{
			playerId = entryDict["playerId"] as string;
			score = Convert.ToDouble(entryDict[kScore]);
			tags = new Dictionary<string, string>();
			var tagsDict = entryDict[kTags] as IDictionary<string, object>;
			if(tagsDict != null)
			{
				List<string> tagKeys = new List<string>(tagsDict.Keys);
				for(int i = 0; i < tagKeys.Count; ++i)
				{
					string key = tagKeys[i];
					tags[key] = tagsDict[key] as string;
				}
			}
		}
	}
	
	/// <summary>
	/// One inclusive rank band from minRank to maxRank, with a currency-to-amount reward map.
	/// </summary>
	public class LiveEventRewardTier
	{
		public const string kName = "n";
		public const string kMinRank = "m";
		public const string kMaxRank = "x";
		public const string kRewards = "r";
		
		public string name;
		public int minRank;
		public int maxRank;
		
		public Dictionary<string, double> rewards;
		
		/// <summary>
		/// Each field tries the short key first and then prefix plus the long name. With prefix
		/// "reward_tier0." the long key is "reward_tier0.min_rank". A field found under neither key
		/// keeps its default of null or 0.
		/// </summary>
		public LiveEventRewardTier(IDictionary<string, object> rewardTierDict, string prefix = "")
		{
			object val;
			if( rewardTierDict.TryGetValue(kName, out val) || rewardTierDict.TryGetValue(prefix + "name", out val) )
			{
				name = val as string;
			}
			if( rewardTierDict.TryGetValue(kMinRank, out val) || rewardTierDict.TryGetValue(prefix + "min_rank", out val) )
			{
				minRank = Convert.ToInt32(val);
			}
			if( rewardTierDict.TryGetValue(kMaxRank, out val) || rewardTierDict.TryGetValue(prefix + "max_rank", out val) )
			{
				maxRank = Convert.ToInt32(val);
			}
			rewards = new Dictionary<string, double>();
			// In the short form, "r" must be a JsonObject of currency to amount.
			if( rewardTierDict.TryGetValue(kRewards, out val) )
			{
				// format is "r":{"cash":100}
				JsonObject rewardsDict = val as JsonObject;
				var keys = new List<string>(rewardsDict.Keys);
				for(int i = 0; i < keys.Count; ++i)
				{
					string key = keys[i];
					rewards[key] = Convert.ToDouble(rewardsDict[key]);
				}
			}
			else
			{
				// format is
				// {"reward_tier0.rewards0.currency":"cash","reward_tier0.rewards0.amount":100}
				for(int i = 0; rewardTierDict.TryGetValue(String.Format("{0}rewards{1}.currency", prefix, i), out val) && !string.IsNullOrEmpty(val as string); ++i)
				{
					object amount = rewardTierDict[String.Format("{0}rewards{1}.amount", prefix, i)];
					rewards[(val as string)] = Convert.ToDouble(amount);
				}
			}
		}
	}
	
	/// <summary>
	/// Event settings. UpdateInfo can apply them again: each field stays as it was unless the new
	/// dictionary supplies it, except rewardTiers, which is rebuilt on every call.
	/// </summary>
	public class LiveEventConfig
	{
		public const string kIdentifier = "i";
		public const string kName = "n";
		public const string kDescription = "d";
		public const string kEventPrefix = "p";
		public const string kMetric = "m";
		public const string kIcon = "c";
		public const string kCellIcon = "l";
		public const string kDuration = "u";
		public const string kRewardTiers = "r";
		/// <summary>
		/// The bot key "b" sets the upper bound for generated bot scores in
		/// LiveEvent.UpdateLeaderboard.
		/// </summary>
		public const string kMaxBotScore = "b";
        public const string kMajorBoost = "ba";
        public const string kMinorBoost = "bm";
        public const string kBoostedCharsMajor = "bc";
        public const string kBoostedCharsMinor = "bcm";
        public const string kEventEncounterFile = "e";
        public const string kGameType = "t";
        public const string kOpponentStatsConfig = "o";
		
		public double duration;
		public string identifier, name, description, eventPrefix, metric, cellIcon, icon;
		public int maxBotScore;
        public string eventEncountersFilename;
		public CombatManager.GAME_TYPE game_type;
	    public string OpponentStatsConfig;

		/// <summary>
		/// Both boost amounts keep 1.0 when the config supplies neither key.
		/// </summary>
		public double boostAmountMajor = 1.0;
		public double boostAmountMinor = 1.0;
		
		/// <summary>
		/// Both sets start empty, so the boost checks return false without any config.
		/// </summary>
		public HashSet<string> boostedCharsMajor = new HashSet<string>();
		public HashSet<string> boostedCharsMinor = new HashSet<string>();

		public List<LiveEventRewardTier> rewardTiers;
		public List<string> opponentTypes;
        public List<string> bossRoster;
		
		public LiveEventConfig(IDictionary<string, object> eventDict)
		{
			UpdateInfo(eventDict);
		}
		
		public void UpdateInfo(IDictionary<string, object> eventDict)
		{
			object obj;
			if( eventDict.TryGetValue(kIdentifier, out obj) || eventDict.TryGetValue("identifier", out obj) )
			{
				identifier = obj as string;
			}
			if( eventDict.TryGetValue(kName, out obj) || eventDict.TryGetValue("name", out obj) )
			{
				name = obj as string;
			}
			if( eventDict.TryGetValue(kDescription, out obj) || eventDict.TryGetValue("description", out obj) )
			{
				description = obj as string;
			}
			if( eventDict.TryGetValue(kMetric, out obj) || eventDict.TryGetValue("metric", out obj) )
			{
				metric = obj as string;
			}
			if( eventDict.TryGetValue(kIcon, out obj) || eventDict.TryGetValue("icon", out obj) )
			{
				icon = obj as string;
			}
			if( eventDict.TryGetValue(kCellIcon, out obj) || eventDict.TryGetValue("cell_icon", out obj) )
			{
				cellIcon = obj as string;
			}
			if( eventDict.TryGetValue(kEventPrefix, out obj) || eventDict.TryGetValue("prefix", out obj) )
			{
				eventPrefix = obj as string;
			}
			if( eventDict.TryGetValue(kDuration, out obj) || eventDict.TryGetValue("duration", out obj) )
			{
				duration = Convert.ToDouble(obj);
			}
			if( eventDict.TryGetValue(kMaxBotScore, out obj) || eventDict.TryGetValue("max_bot_score", out obj) )
			{
				maxBotScore = Convert.ToInt32(obj);
			}
            if (eventDict.TryGetValue(kMajorBoost, out obj) || eventDict.TryGetValue("major_boost", out obj))
            {
                boostAmountMajor = Convert.ToDouble(obj);
            }
            if (eventDict.TryGetValue(kMinorBoost, out obj) || eventDict.TryGetValue("minor_boost", out obj))
            {
                boostAmountMinor = Convert.ToDouble(obj);
            }
            // Split on ',' without trimming: "a, b" yields "a" and " b". An empty string keeps the
            // previous set.
            if (eventDict.TryGetValue(kBoostedCharsMajor, out obj) || eventDict.TryGetValue("boosted_chars_major", out obj))
            {
                string boostedCharsStr = obj as string;
                if (!string.IsNullOrEmpty(boostedCharsStr))
                {
                    boostedCharsMajor = new HashSet<string>(boostedCharsStr.Split(','));
                }
            }

            if (eventDict.TryGetValue(kBoostedCharsMinor, out obj) || eventDict.TryGetValue("boosted_chars_minor", out obj))
            {
                string boostedCharsStr = obj as string;
                if (!string.IsNullOrEmpty(boostedCharsStr))
                {
                    boostedCharsMinor = new HashSet<string>(boostedCharsStr.Split(','));
                }
            }

            if (eventDict.TryGetValue(kEventEncounterFile, out obj) || eventDict.TryGetValue("event_encounters", out obj))
            {
                eventEncountersFilename = obj as string;
            }

            // Parsing ignores case. A name that is not a GAME_TYPE member makes Enum.Parse throw
            // ArgumentException.
            if (eventDict.TryGetValue(kGameType, out obj) || eventDict.TryGetValue("game_type", out obj))
            {
                string gameTypeStr = obj as string;
                if (!string.IsNullOrEmpty(gameTypeStr))
                {
                    game_type = (CombatManager.GAME_TYPE)Enum.Parse(typeof(CombatManager.GAME_TYPE), (obj as string), true);
                }
            }
            
			if( eventDict.TryGetValue(kOpponentStatsConfig, out obj) || eventDict.TryGetValue("opponent_stats_config", out obj) )
			{
				OpponentStatsConfig = obj as string;
			}
			// Short form: "r" must be a JsonArray of JsonObjects, each read with no prefix.
			rewardTiers = new List<LiveEventRewardTier>();
			if( eventDict.TryGetValue(kRewardTiers, out obj) )
			{
				// format "r":[{"n":"d","m":26,"x":26,"r":{"cash":98}},{"n":"b","m":1,"x":1,"r":{"cash":153}}]}
				JsonArray rewardsList = obj as JsonArray;
				for(int i = 0; i < rewardsList.Count; ++i)
				{
					rewardTiers.Add( new LiveEventRewardTier(rewardsList[i] as JsonObject) );
				}
			}
			else
			{
				// format "reward_tier0.name":"d","reward_tier0.min_rank":26,"reward_tier0.max_rank":26,"reward_tier0.rewards0.currency":"cash","reward_tier0.rewards0.amount":98
				for(int i = 0; eventDict.TryGetValue(String.Format("reward_tier{0}.name", i), out obj) && !string.IsNullOrEmpty(obj as string); ++i)
				{
					rewardTiers.Add( new LiveEventRewardTier(eventDict, String.Format("reward_tier{0}.", i)) );
				}
			}
			// These two lists are read only under their long keys, and they are left unchanged
			// when the key is absent or empty.
			if( eventDict.TryGetValue("opponent_types", out obj) && !string.IsNullOrEmpty(obj as string) )
			{
				opponentTypes = new List<string>( (obj as string).Split(',') );
			}

            if (eventDict.TryGetValue("boss_roster", out obj) && !string.IsNullOrEmpty(obj as string))
            {
                bossRoster = new List<string>((obj as string).Split(','));
            }
		}
		
		/// <summary>
		/// The three term strings append the identifier to a fixed path, for example
		/// "Config/LiveEvents/Name/" + identifier.
		/// </summary>
		public string GetNameTerm()
		{
			return "Config/LiveEvents/Name/" + identifier;
		}
		
		public string GetDescriptionTerm()
		{
			return "Config/LiveEvents/Description/" + identifier;
		}

		public string GetLongDescriptionTerm()
		{
			return "Config/LiveEvents/LongDescription/" + identifier;
		}

		public bool DoesCharacterHaveMajorEventBoost(string Identifier)
		{
			return boostedCharsMajor.Contains(Identifier);
		}

		public double GetMajorEventBoost()
		{
			return boostAmountMajor;
		}

		public bool DoesCharacterHaveMinorEventBoost(string Identifier)
		{
			return boostedCharsMinor.Contains(Identifier);
		}

		public double GetMinorEventBoost()
		{
			return boostAmountMinor;
		}
	}

	/// <summary>
	/// Runtime state of one event for the local player: the config, the window, join status, the
	/// leaderboard and the player's rank.
	/// </summary>
	public class LiveEvent
	{
		public LiveEventConfig config;
		public string eventIdentifier;
		public DateTime start, end;
		/// <summary>
		/// UpdatePlayerScore sets this flag; nothing in this class clears it.
		/// </summary>
		public bool dirty;
		
		public List<LiveEventEntry> leaderboard = new List<LiveEventEntry>();
		public LiveEventEntry playerEntry;
		/// <summary>
		/// Null means the player has not joined. TimeLeft, TimeInEvent and GetCurrentRewardTier all
		/// return 0 or null until it is set.
		/// </summary>
		public DateTime? joinDate;
		public bool rewardClaimed;
		public bool lostEvent;
		public string groupId;
		public double premiumCurrencySpent;
		public double iapSpent;
		
		/// <summary>
		/// A 1-based rank once SortLeaderboard runs; it is -1 before any sort and 0 when
		/// playerEntry is not in the list.
		/// </summary>
		public int playerRank = -1;
		
		public LiveEvent () {}
		
		/// <summary>
		/// Each key is a player id, and each value is a JsonObject whose "Value" string is itself
		/// JSON. An entry without "i" is accepted; an entry whose "i" differs from eventIdentifier
		/// is skipped. playerEntry is replaced only if the local id appears among the kept entries.
		/// </summary>
		public void UpdateLeaderboard(IDictionary<string, object> leaderboardDict)
		{
			List<LiveEventEntry> newLeaderboard = new List<LiveEventEntry>();
			var keys = new List<string>(leaderboardDict.Keys);
			for(int i = 0; i < keys.Count; ++i)
			{
				string key = keys[i];
				JsonObject dataObj = leaderboardDict[key] as JsonObject;
				var dataDict = PlayFabSimpleJson.DeserializeObject(dataObj["Value"] as string) as JsonObject;
				object obj;
				if( !dataDict.TryGetValue(LiveEventEntry.kIdentifier, out obj) || (string)obj == eventIdentifier )
				{
					LiveEventEntry entry = new LiveEventEntry( key, dataDict );
					newLeaderboard.Add( entry );
					if(key == BackendManager.instance.playfabID)
						playerEntry = entry;
				}
			}
			// Pads the list up to 100 entries. Bots from the previous leaderboard are reused
			// first, in their old order; botLB carries over between iterations, so each old bot is
			// taken once. After that, new bots come from RandomPlayerCreator. For example, 80 kept
			// entries and 5 old bots need 15 new ones. Padding stops early if neither source
			// yields an entry.
			for(int i = 0, botLB = 0; newLeaderboard.Count < 100; ++i)
			{
				LiveEventEntry lb = null;
				for(; lb == null && botLB < leaderboard.Count; ++botLB)
				{
					if(leaderboard[botLB].playerId == null)
						lb = leaderboard[botLB];
				}
				if( lb == null && LiveEventsManager.instance.RandomPlayerCreator != null )
				{
					lb = new LiveEventEntry();
					lb.tags = LiveEventsManager.instance.RandomPlayerCreator();
					// maxBotScore is an int, so the integer Range applies and the score falls in 0
					// to maxBotScore - 1.
					lb.score = UnityEngine.Random.Range(0, config.maxBotScore);
				}
				if(lb == null)
					break;
				newLeaderboard.Add(lb);
			}
			
			leaderboard = newLeaderboard;
			SortLeaderboard();
		}
		
		/// <summary>
		/// Requires that the player has joined, because joinDate.Value is read unconditionally. The
		/// date is written with a literal Z; UpdateFromSaveDict stores it as UTC, which matches
		/// that form.
		/// </summary>
		public Dictionary<string, object> ToSaveDict()
		{
			Dictionary<string, object> retDict = new Dictionary<string, object>();
			retDict["groupId"] = groupId;
			retDict["joinDate"] = joinDate.Value.ToString("yyyy-MM-ddTHH:mm:ssZ");
			retDict["rewardClaimed"] = rewardClaimed;
			retDict["lostEvent"] = lostEvent;
			
			// Save down leaderboard if event is complete
			if( TimeLeft() <= 0 && playerEntry != null )
			{
				int playerIndex = leaderboard.IndexOf(playerEntry);
				List<object> lbEntries = new List<object>();
				for(int i = 0; i < leaderboard.Count; ++i)
				{
					// Save out top 3 and contigous players
					if(i < 3 || Math.Abs(i - playerIndex) <= 1)
					{
						lbEntries.Add(leaderboard[i].ToSaveDict());
					}
				}
				retDict["leaderboard"] = lbEntries;
				retDict["playerRank"] = playerRank;
			}
			retDict["premiumCurrencySpent"] = premiumCurrencySpent;
			retDict["iapSpent"] = iapSpent;
			return retDict;
		}
		
		/// <summary>
		/// The saved flags must be stored as bools, because they are unboxed directly. The
		/// leaderboard must be a List&lt;object&gt;. When a leaderboard is present, "playerRank"
		/// must be present too. The loaded list replaces the current one in its saved order and is
		/// not sorted again.
		/// </summary>
		public void UpdateFromSaveDict(IDictionary<string, object> data)
		{
			object obj;
			DateTime dateTime;
			if( data.TryGetValue("joinDate", out obj) && DateTime.TryParse((string)obj, out dateTime) )
			{
				joinDate = dateTime.ToUniversalTime();
			}
			if( data.TryGetValue("rewardClaimed", out obj) )
			{
				rewardClaimed = (bool)obj;
			}
			if( data.TryGetValue("lostEvent", out obj) )
			{
				lostEvent = (bool)obj;
			}
			if( data.TryGetValue("groupId", out obj) )
			{
				groupId = obj as string;
			}
			
			if( data.TryGetValue("leaderboard", out obj) )
			{
				IList<object> lbList = obj as List<object>;
				List<LiveEventEntry> savedLeaderboard = new List<LiveEventEntry>();
				for(int i = 0; i < lbList.Count; ++i)
				{
					LiveEventEntry entry = new LiveEventEntry();
					entry.UpdateFromSaveDict(lbList[i] as IDictionary<string, object>);
					savedLeaderboard.Add(entry);
					if(entry.playerId == BackendManager.instance.playfabID)
						playerEntry = entry;
				}
				leaderboard = savedLeaderboard;
				playerRank = Convert.ToInt32(data["playerRank"]);
			}

			if( data.TryGetValue("premiumCurrencySpent", out obj) )
			{
				premiumCurrencySpent = Convert.ToDouble(obj);
			}
			if( data.TryGetValue("iapSpent", out obj) )
			{
				iapSpent = Convert.ToDouble(obj);
			}
		}
		
		/// <summary>
		/// Sorts by score, highest first. On a tie the local player comes first, then other named
		/// players by string comparison, and bots last. If the player and another entry both score
		/// 50, the player takes the lower index. The rank is then the player's index plus 1.
		/// </summary>
		private void SortLeaderboard()
		{
			leaderboard.Sort((LiveEventEntry x, LiveEventEntry y) => {
				if(x.score > y.score) return -1;
				if(y.score > x.score) return 1;
				// If we have a tie put player at top
				if(x.playerId == y.playerId) return 0;
				// The player check comes before the null check, so a bot tied with the player
				// always sorts after the player.
				if(x.playerId == BackendManager.instance.playfabID || y.playerId == null) return -1;
				if(y.playerId == BackendManager.instance.playfabID || x.playerId == null) return 1;
				return x.playerId.CompareTo(y.playerId);
			});
			playerRank = leaderboard.IndexOf(playerEntry) + 1;
		}
		
		/// <summary>
		/// Does nothing before the player has an entry or when the score is unchanged; otherwise it
		/// marks the event dirty and sorts again.
		/// </summary>
		public void UpdatePlayerScore(double score)
		{
			if(playerEntry != null && score != playerEntry.score)
			{
				playerEntry.score = score;
				dirty = true;
				SortLeaderboard();
			}
		}
		
		public bool HasJoined()			{ return joinDate.HasValue; }
		public bool ClaimedReward()		{ return rewardClaimed; }
		
		/// <summary>
		/// The comparison is strict at both ends, so the exact start or end instant counts as
		/// inactive.
		/// </summary>
		public bool IsActive()
		{
			DateTime now = BackendManager.instance.GetTime();
			return now.CompareTo(start) > 0 && now.CompareTo(end) < 0;
		}
		
		public bool EventEnded()
		{
			return BackendManager.instance.GetTime().CompareTo(end) > 0;
		}
		
		/// <summary>
		/// Gives the seconds from now until joinDate plus duration, and goes negative once that
		/// time has passed. Joined at 10:00 with a 3600-second duration and now 10:30, this gives
		/// 1800.
		/// </summary>
		public double TimeLeft()
		{
			if(!joinDate.HasValue) return 0;
			if(rewardClaimed) return 0;
			return joinDate.Value.AddSeconds(config.duration).Subtract( BackendManager.instance.GetTime() ).TotalSeconds;
		}
		
		/// <summary>
		/// Gives the seconds since joining, or 0 before joining or after the reward is claimed.
		/// </summary>
		public double TimeInEvent()
		{
			if(!joinDate.HasValue) return 0;
			if(rewardClaimed) return 0;
			return BackendManager.instance.GetTime().Subtract(joinDate.Value).TotalSeconds;
		}
		
		/// <summary>
		/// Returns the first tier whose inclusive band contains playerRank. With tiers {1..1} and
		/// {26..26}, rank 1 picks the first and rank 5 gets null. Ranks -1 and 0 match only a tier
		/// whose band includes them.
		/// </summary>
		public LiveEventRewardTier GetCurrentRewardTier()
		{
			if(!HasJoined() || playerEntry == null) return null;
			for(int i = 0; i < config.rewardTiers.Count; ++i)
			{
				if( playerRank <= config.rewardTiers[i].maxRank && playerRank >= config.rewardTiers[i].minRank )
				{
					return config.rewardTiers[i];
				}
			}
			return null;
		}
		
		
		/// <summary>
		/// These two methods build debug text; PrintLeaderboard prints one "name score" line per
		/// entry, and the name comes from the "name" tag.
		/// </summary>
		public string Description()
		{
			return "ID: "+ eventIdentifier +" Group: "+ (groupId == null ? "None" : groupId) +" Members: "+ leaderboard.Count;
		}

		public string PrintLeaderboard()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for(int i = 0; i < leaderboard.Count; ++i)
			{
				LiveEventEntry entry = leaderboard[i];
				sb.AppendLine(entry.GetTag("name") +" "+ entry.score);
			}
			return sb.ToString();
		}

        /// <summary>
        /// Reads config, so the config must be set first.
        /// </summary>
        internal bool IsSurvivalMode()
        {
            return config.game_type == CombatManager.GAME_TYPE.SURVIVAL;
        }
    }
}
