// Stand-in for the PlayFab SDK: the in-process server's kept data (playfab.json) and title file (title_data.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab.Internal
{
	internal class StoredCurrency
	{
		public int Balance;
		public DateTime RechargedAt;
	}

	internal class ChatEntry
	{
		public string s;
		public string m;
		public string d;
	}

	internal class InboxEntry
	{
		public string s;
		public string b;
		public string y;
		public List<ChatEntry> c;
		public List<string> t;
	}

	internal class StoredPlayer
	{
		public string PlayFabId;
		public DateTime Created;
		public string DisplayName;
		public List<string> CustomIds = new List<string>();
		public List<string> GoogleIds = new List<string>();
		public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
		public Dictionary<string, StoredCurrency> VirtualCurrency = new Dictionary<string, StoredCurrency>();
		public Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>();
		public Dictionary<string, InboxEntry> Inbox = new Dictionary<string, InboxEntry>();
		public string AndroidDeviceToken;
	}

	internal class LiveEventScore
	{
		public double s;
		public List<string> t;
		public string i;
	}

	internal class LiveEventGroup
	{
		public string Identifier;
		public string Prefix;
		public string Shard;
		public Dictionary<string, LiveEventScore> Entries = new Dictionary<string, LiveEventScore>();
	}

	internal class StoreData
	{
		public Dictionary<string, StoredPlayer> Players = new Dictionary<string, StoredPlayer>();
		public Dictionary<string, LiveEventGroup> LiveEventGroups = new Dictionary<string, LiveEventGroup>();
	}

	internal class CurrencyDefinition
	{
		public int InitialDeposit;
		public int RechargeRate;
		public int RechargeMax;
	}

	internal class TitleFile
	{
		public Dictionary<string, string> Data = new Dictionary<string, string>();
		public Dictionary<string, CurrencyDefinition> VirtualCurrencies = new Dictionary<string, CurrencyDefinition>();
	}

	internal static class Store
	{
		public const string FileName = "playfab.json";
		public const string TitleFileName = "title_data.json";

		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
		{
			IncludeFields = true,
			WriteIndented = true,
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			AllowTrailingCommas = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			Converters = { new JsonStringEnumConverter() }
		};

		private static StoreData data;
		private static string loadedPath;
		private static DateTime loadedStamp;

		public static string Path
		{
			get { return System.IO.Path.Combine(Application.persistentDataPath, FileName); }
		}

		public static StoreData Data
		{
			get
			{
				string path = Path;
				DateTime stamp = File.GetLastWriteTimeUtc(path);
				if (data == null || loadedPath != path || loadedStamp != stamp)
				{
					data = File.Exists(path) ? JsonSerializer.Deserialize<StoreData>(File.ReadAllText(path), Options) : null;
					data = data ?? new StoreData();
					loadedPath = path;
					loadedStamp = stamp;
				}
				return data;
			}
		}

		public static void Save()
		{
			StoreData current = Data;
			string path = Path;
			string folder = System.IO.Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.WriteAllText(path, JsonSerializer.Serialize(current, Options));
			loadedStamp = File.GetLastWriteTimeUtc(path);
		}

		public static TitleFile Title()
		{
			string[] places = {
				System.IO.Path.Combine(AppContext.BaseDirectory, "PlayFab", TitleFileName),
				System.IO.Path.Combine(AppContext.BaseDirectory, TitleFileName)
			};
			foreach (string place in places)
			{
				if (File.Exists(place))
				{
					return JsonSerializer.Deserialize<TitleFile>(File.ReadAllText(place), Options) ?? new TitleFile();
				}
			}
			return new TitleFile();
		}
	}
}
