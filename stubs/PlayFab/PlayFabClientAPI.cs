// Stand-in for the PlayFab SDK: PlayFabClientAPI, answered in-process on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Internal;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				if (string.IsNullOrEmpty(request.CustomId))
				{
					throw new BackendError(PlayFabErrorCode.InvalidParams, "CustomId is required");
				}
				return Server.Login(p => p.CustomIds.Contains(request.CustomId), p => p.CustomIds.Add(request.CustomId), request.CreateAccount == true, request.InfoRequestParameters);
			}, resultCallback, errorCallback);
		}

		public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				if (string.IsNullOrEmpty(request.ServerAuthCode))
				{
					throw new BackendError(PlayFabErrorCode.InvalidGoogleToken, "ServerAuthCode is required");
				}
				return Server.Login(p => p.GoogleIds.Contains(request.ServerAuthCode), p => p.GoogleIds.Add(request.ServerAuthCode), request.CreateAccount == true, request.InfoRequestParameters);
			}, resultCallback, errorCallback);
		}

		public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				Link(request.CustomId, request.ForceLink == true, p => p.CustomIds);
				return new LinkCustomIDResult();
			}, resultCallback, errorCallback);
		}

		public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				if (string.IsNullOrEmpty(request.ServerAuthCode))
				{
					throw new BackendError(PlayFabErrorCode.InvalidGoogleToken, "ServerAuthCode is required");
				}
				Link(request.ServerAuthCode, request.ForceLink == true, p => p.GoogleIds);
				return new LinkGoogleAccountResult();
			}, resultCallback, errorCallback);
		}

		private static void Link(string id, bool force, Func<StoredPlayer, List<string>> ids)
		{
			StoredPlayer player = Server.Current;
			if (string.IsNullOrEmpty(id))
			{
				throw new BackendError(PlayFabErrorCode.InvalidParams, "An identifier is required");
			}
			StoredPlayer owner = Store.Data.Players.Values.FirstOrDefault(p => ids(p).Contains(id));
			if (owner != null && owner != player)
			{
				if (!force)
				{
					throw new BackendError(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This identifier is already linked to another player", 409);
				}
				ids(owner).Remove(id);
			}
			if (!ids(player).Contains(id))
			{
				ids(player).Add(id);
			}
			Store.Save();
		}

		public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				if (!string.IsNullOrEmpty(request.TitleDisplayName))
				{
					player = Store.Data.Players.Values.FirstOrDefault(p => p.DisplayName == request.TitleDisplayName);
					if (player == null)
					{
						throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found", 404);
					}
				}
				return new GetAccountInfoResult { AccountInfo = Server.AccountInfo(player) };
			}, resultCallback, errorCallback);
		}

		public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = string.IsNullOrEmpty(request.PlayFabId) ? Server.Current : Server.Require(request.PlayFabId);
				return new GetPlayerProfileResult { PlayerProfile = Server.Profile(player, request.ProfileConstraints) };
			}, resultCallback, errorCallback);
		}

		public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				string name = request.DisplayName;
				if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 25)
				{
					throw new BackendError(PlayFabErrorCode.InvalidParams, "DisplayName must be 3 to 25 characters");
				}
				if (Store.Data.Players.Values.Any(p => p != player && p.DisplayName == name))
				{
					throw new BackendError(PlayFabErrorCode.NameNotAvailable, "Name not available");
				}
				player.DisplayName = name;
				Store.Save();
				return new UpdateUserTitleDisplayNameResult { DisplayName = name };
			}, resultCallback, errorCallback);
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				UserDataPermission permission = request.Permission ?? UserDataPermission.Private;
				if (request.Data != null)
				{
					foreach (KeyValuePair<string, string> entry in request.Data)
					{
						if (entry.Value == null)
						{
							player.UserData.Remove(entry.Key);
						}
						else
						{
							Server.SetUserData(player, entry.Key, entry.Value, permission);
						}
					}
				}
				if (request.KeysToRemove != null)
				{
					foreach (string key in request.KeysToRemove)
					{
						player.UserData.Remove(key);
					}
				}
				Store.Save();
				return new UpdateUserDataResult();
			}, resultCallback, errorCallback);
		}

		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				Server.RequireLogin();
				return new GetTitleDataResult { Data = Server.TitleData() };
			}, resultCallback, errorCallback);
		}

		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				Dictionary<string, int> balances = Server.Currencies(player);
				Store.Save();
				return new GetUserInventoryResult { VirtualCurrency = balances };
			}, resultCallback, errorCallback);
		}

		public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				if (request.Amount < 0)
				{
					throw new BackendError(PlayFabErrorCode.InvalidParams, "Amount must not be negative");
				}
				return Server.ChangeCurrency(request.VirtualCurrency, request.Amount);
			}, resultCallback, errorCallback);
		}

		public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				if (request.Amount < 0)
				{
					throw new BackendError(PlayFabErrorCode.InvalidParams, "Amount must not be negative");
				}
				return Server.ChangeCurrency(request.VirtualCurrency, -request.Amount);
			}, resultCallback, errorCallback);
		}

		public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				List<FriendInfo> friends = new List<FriendInfo>();
				foreach (KeyValuePair<string, List<string>> friend in player.Friends)
				{
					friends.Add(new FriendInfo { FriendPlayFabId = friend.Key, Tags = new List<string>(friend.Value) });
				}
				return new GetFriendsListResult { Friends = friends };
			}, resultCallback, errorCallback);
		}

		public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				StoredPlayer friend = Server.Require(request.FriendPlayFabId);
				if (friend == player)
				{
					throw new BackendError(PlayFabErrorCode.InvalidParams, "Cannot add yourself as a friend");
				}
				bool created = !player.Friends.ContainsKey(friend.PlayFabId);
				if (created)
				{
					player.Friends[friend.PlayFabId] = new List<string>();
					Store.Save();
				}
				return new AddFriendResult { Created = created };
			}, resultCallback, errorCallback);
		}

		public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				if (request.FriendPlayFabId != null && player.Friends.Remove(request.FriendPlayFabId))
				{
					Store.Save();
				}
				return new RemoveFriendResult();
			}, resultCallback, errorCallback);
		}

		public static void SetFriendTags(SetFriendTagsRequest request, Action<SetFriendTagsResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				if (request.FriendPlayFabId == null || !player.Friends.ContainsKey(request.FriendPlayFabId))
				{
					throw new BackendError(PlayFabErrorCode.AccountNotFound, "Not on the friends list: " + request.FriendPlayFabId, 404);
				}
				player.Friends[request.FriendPlayFabId] = request.Tags != null ? new List<string>(request.Tags) : new List<string>();
				Store.Save();
				return new SetFriendTagsResult();
			}, resultCallback, errorCallback);
		}

		public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => CloudScript.Execute(request.FunctionName, request.FunctionParameter), resultCallback, errorCallback);
		}

		public static void AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer(() => {
				StoredPlayer player = Server.Current;
				player.AndroidDeviceToken = request.DeviceToken;
				Store.Save();
				return new AndroidDevicePushNotificationRegistrationResult();
			}, resultCallback, errorCallback);
		}

		public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer<ValidateIOSReceiptResult>(() => {
				Server.RequireLogin();
				throw new BackendError(PlayFabErrorCode.InvalidReceipt, "The receipt is not valid");
			}, resultCallback, errorCallback);
		}

		public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback = null, Action<PlayFabError> errorCallback = null, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			AnswerQueue.Answer<ValidateGooglePlayPurchaseResult>(() => {
				Server.RequireLogin();
				throw new BackendError(PlayFabErrorCode.InvalidReceipt, "The receipt is not valid");
			}, resultCallback, errorCallback);
		}
	}
}
