// Stand-in for the PlayFab SDK: the in-process server that answers the client API from the kept data.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab.Internal
{
	internal static class Server
	{
		public static string CurrentPlayFabId;

		public static StoredPlayer Current
		{
			get
			{
				StoredPlayer player;
				if (CurrentPlayFabId == null || !Store.Data.Players.TryGetValue(CurrentPlayFabId, out player))
				{
					throw new BackendError(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method", 401);
				}
				return player;
			}
		}

		public static void RequireLogin()
		{
			if (Current == null)
			{
				throw new BackendError(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method", 401);
			}
		}

		public static StoredPlayer Find(string playFabId)
		{
			StoredPlayer player = null;
			if (playFabId != null)
			{
				Store.Data.Players.TryGetValue(playFabId, out player);
			}
			return player;
		}

		public static StoredPlayer Require(string playFabId)
		{
			StoredPlayer player = Find(playFabId);
			if (player == null)
			{
				throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found: " + playFabId, 404);
			}
			return player;
		}

		public static LoginResult Login(Func<StoredPlayer, bool> match, Action<StoredPlayer> link, bool createAccount, GetPlayerCombinedInfoRequestParams info)
		{
			StoredPlayer player = Store.Data.Players.Values.FirstOrDefault(match);
			bool created = false;
			if (player == null)
			{
				if (!createAccount)
				{
					throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found", 404);
				}
				player = new StoredPlayer { PlayFabId = NewPlayFabId(), Created = DateTime.UtcNow };
				link(player);
				Store.Data.Players[player.PlayFabId] = player;
				created = true;
			}
			CurrentPlayFabId = player.PlayFabId;
			Recharge(player);
			Store.Save();
			return new LoginResult {
				PlayFabId = player.PlayFabId,
				NewlyCreated = created,
				InfoResultPayload = Payload(player, info)
			};
		}

		private static string NewPlayFabId()
		{
			string id;
			do
			{
				id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
			}
			while (Store.Data.Players.ContainsKey(id));
			return id;
		}

		private static GetPlayerCombinedInfoResultPayload Payload(StoredPlayer player, GetPlayerCombinedInfoRequestParams info)
		{
			GetPlayerCombinedInfoResultPayload payload = new GetPlayerCombinedInfoResultPayload();
			if (info == null)
			{
				return payload;
			}
			if (info.GetUserAccountInfo)
			{
				payload.AccountInfo = AccountInfo(player);
			}
			if (info.GetTitleData)
			{
				payload.TitleData = TitleData();
			}
			if (info.GetUserData)
			{
				payload.UserData = UserData(player);
			}
			if (info.GetUserVirtualCurrency)
			{
				payload.UserVirtualCurrency = Currencies(player);
			}
			if (info.GetPlayerProfile)
			{
				payload.PlayerProfile = Profile(player, info.ProfileConstraints);
			}
			return payload;
		}

		public static UserAccountInfo AccountInfo(StoredPlayer player)
		{
			UserAccountInfo account = new UserAccountInfo {
				PlayFabId = player.PlayFabId,
				TitleInfo = new UserTitleInfo { DisplayName = player.DisplayName }
			};
			if (player.GoogleIds.Count > 0)
			{
				account.GoogleInfo = new UserGoogleInfo { GoogleId = player.GoogleIds[0] };
			}
			return account;
		}

		public static PlayerProfileModel Profile(StoredPlayer player, PlayerProfileViewConstraints constraints)
		{
			PlayerProfileModel profile = new PlayerProfileModel();
			if (constraints != null && constraints.ShowLocations)
			{
				profile.Locations = new List<LocationModel>();
			}
			return profile;
		}

		public static Dictionary<string, string> TitleData()
		{
			TitleFile title = Store.Title();
			return title.Data != null ? new Dictionary<string, string>(title.Data) : new Dictionary<string, string>();
		}

		public static Dictionary<string, UserDataRecord> UserData(StoredPlayer player)
		{
			Dictionary<string, UserDataRecord> copy = new Dictionary<string, UserDataRecord>();
			foreach (KeyValuePair<string, UserDataRecord> entry in player.UserData)
			{
				copy[entry.Key] = new UserDataRecord { Value = entry.Value.Value, LastUpdated = entry.Value.LastUpdated, Permission = entry.Value.Permission };
			}
			return copy;
		}

		public static void SetUserData(StoredPlayer player, string key, string value, UserDataPermission permission)
		{
			player.UserData[key] = new UserDataRecord { Value = value, LastUpdated = DateTime.UtcNow, Permission = permission };
		}

		public static string UserDataValue(StoredPlayer player, string key)
		{
			UserDataRecord record;
			return player.UserData.TryGetValue(key, out record) ? record.Value : null;
		}

		public static Dictionary<string, int> Currencies(StoredPlayer player)
		{
			Recharge(player);
			Dictionary<string, int> balances = new Dictionary<string, int>();
			foreach (KeyValuePair<string, StoredCurrency> entry in player.VirtualCurrency)
			{
				balances[entry.Key] = entry.Value.Balance;
			}
			return balances;
		}

		public static void Recharge(StoredPlayer player)
		{
			DateTime now = DateTime.UtcNow;
			Dictionary<string, CurrencyDefinition> definitions = Store.Title().VirtualCurrencies ?? new Dictionary<string, CurrencyDefinition>();
			foreach (KeyValuePair<string, CurrencyDefinition> definition in definitions)
			{
				StoredCurrency currency;
				if (!player.VirtualCurrency.TryGetValue(definition.Key, out currency))
				{
					currency = new StoredCurrency { Balance = definition.Value.InitialDeposit, RechargedAt = now };
					player.VirtualCurrency[definition.Key] = currency;
				}
				CurrencyDefinition rule = definition.Value;
				if (rule.RechargeRate <= 0 || currency.Balance >= rule.RechargeMax)
				{
					currency.RechargedAt = now;
					continue;
				}
				double secondsPerUnit = 86400.0 / rule.RechargeRate;
				int gained = (int)Math.Floor((now - currency.RechargedAt).TotalSeconds / secondsPerUnit);
				if (gained <= 0)
				{
					continue;
				}
				if (currency.Balance + gained >= rule.RechargeMax)
				{
					currency.Balance = rule.RechargeMax;
					currency.RechargedAt = now;
				}
				else
				{
					currency.Balance += gained;
					currency.RechargedAt = currency.RechargedAt.AddSeconds(gained * secondsPerUnit);
				}
			}
		}

		public static ModifyUserVirtualCurrencyResult ChangeCurrency(string code, int change)
		{
			StoredPlayer player = Current;
			if (string.IsNullOrEmpty(code))
			{
				throw new BackendError(PlayFabErrorCode.InvalidParams, "VirtualCurrency is required");
			}
			Recharge(player);
			StoredCurrency currency;
			if (!player.VirtualCurrency.TryGetValue(code, out currency))
			{
				currency = new StoredCurrency { RechargedAt = DateTime.UtcNow };
				player.VirtualCurrency[code] = currency;
			}
			currency.Balance += change;
			Store.Save();
			return new ModifyUserVirtualCurrencyResult { BalanceChange = change, Balance = currency.Balance };
		}

		public static List<string> PublicTags(StoredPlayer player)
		{
			string publicInfo = UserDataValue(player, "publicInfo");
			object parsed;
			JsonObject info = null;
			if (publicInfo != null && PlayFabSimpleJson.TryDeserializeObject(publicInfo, out parsed))
			{
				info = parsed as JsonObject;
			}
			if (info == null)
			{
				return null;
			}
			List<string> tags = new List<string>();
			foreach (KeyValuePair<string, object> entry in info)
			{
				tags.Add(entry.Key + "=" + Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture));
			}
			return tags;
		}
	}
}
