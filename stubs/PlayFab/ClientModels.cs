// Stand-in for the PlayFab SDK: the PlayFab.ClientModels requests and results the game sends and reads.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public enum UserDataPermission
	{
		Private,
		Public
	}

	public class UserDataRecord
	{
		public string Value;
		public DateTime LastUpdated;
		public UserDataPermission? Permission;
	}

	public class UserGameCenterInfo
	{
		public string GameCenterId;
	}

	public class UserGoogleInfo
	{
		public string GoogleId;
	}

	public class UserFacebookInfo
	{
		public string FacebookId;
		public string FullName;
	}

	public class UserTitleInfo
	{
		public string DisplayName;
	}

	public class UserAccountInfo
	{
		public string PlayFabId;
		public UserTitleInfo TitleInfo;
		public UserGameCenterInfo GameCenterInfo;
		public UserGoogleInfo GoogleInfo;
	}

	public class LocationModel
	{
		public string CountryCode;
	}

	public class PlayerProfileModel
	{
		public List<LocationModel> Locations;
	}

	public class PlayerProfileViewConstraints
	{
		public bool ShowLocations;
	}

	public class GetPlayerCombinedInfoRequestParams
	{
		public bool GetUserAccountInfo;
		public bool GetTitleData;
		public bool GetUserData;
		public bool GetUserVirtualCurrency;
		public bool GetPlayerProfile;
		public PlayerProfileViewConstraints ProfileConstraints;
	}

	public class GetPlayerCombinedInfoResultPayload
	{
		public UserAccountInfo AccountInfo;
		public Dictionary<string, string> TitleData;
		public Dictionary<string, UserDataRecord> UserData;
		public Dictionary<string, int> UserVirtualCurrency;
		public PlayerProfileModel PlayerProfile;
	}

	public class LoginWithCustomIDRequest
	{
		public string TitleId;
		public bool? CreateAccount;
		public string CustomId;
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	public class LoginWithGoogleAccountRequest
	{
		public string TitleId;
		public bool? CreateAccount;
		public string ServerAuthCode;
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	public class LoginResult
	{
		public string PlayFabId;
		public bool NewlyCreated;
		public GetPlayerCombinedInfoResultPayload InfoResultPayload;
	}

	public class LinkCustomIDRequest
	{
		public string CustomId;
		public bool? ForceLink;
	}

	public class LinkCustomIDResult
	{
	}

	public class LinkGoogleAccountRequest
	{
		public string ServerAuthCode;
		public bool? ForceLink;
	}

	public class LinkGoogleAccountResult
	{
	}

	public class GetAccountInfoRequest
	{
		public string TitleDisplayName;
	}

	public class GetAccountInfoResult
	{
		public UserAccountInfo AccountInfo;
	}

	public class GetPlayerProfileRequest
	{
		public string PlayFabId;
		public PlayerProfileViewConstraints ProfileConstraints;
	}

	public class GetPlayerProfileResult
	{
		public PlayerProfileModel PlayerProfile;
	}

	public class UpdateUserTitleDisplayNameRequest
	{
		public string DisplayName;
	}

	public class UpdateUserTitleDisplayNameResult
	{
		public string DisplayName;
	}

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
		public UserDataPermission? Permission;
	}

	public class UpdateUserDataResult
	{
	}

	public class GetTitleDataRequest
	{
	}

	public class GetTitleDataResult
	{
		public Dictionary<string, string> Data;
	}

	public class GetUserInventoryRequest
	{
	}

	public class GetUserInventoryResult
	{
		public Dictionary<string, int> VirtualCurrency;
	}

	public class AddUserVirtualCurrencyRequest
	{
		public int Amount;
		public string VirtualCurrency;
	}

	public class SubtractUserVirtualCurrencyRequest
	{
		public int Amount;
		public string VirtualCurrency;
	}

	public class ModifyUserVirtualCurrencyResult
	{
		public int BalanceChange;
		public int Balance;
	}

	public class FriendInfo
	{
		public string FriendPlayFabId;
		public List<string> Tags;
		public UserFacebookInfo FacebookInfo;
	}

	public class GetFriendsListRequest
	{
		public bool? IncludeFacebookFriends;
	}

	public class GetFriendsListResult
	{
		public List<FriendInfo> Friends;
	}

	public class AddFriendRequest
	{
		public string FriendPlayFabId;
	}

	public class AddFriendResult
	{
		public bool Created;
	}

	public class RemoveFriendRequest
	{
		public string FriendPlayFabId;
	}

	public class RemoveFriendResult
	{
	}

	public class SetFriendTagsRequest
	{
		public string FriendPlayFabId;
		public List<string> Tags;
	}

	public class SetFriendTagsResult
	{
	}

	public class ExecuteCloudScriptRequest
	{
		public string FunctionName;
		public object FunctionParameter;
	}

	public class ScriptExecutionError
	{
		public string Message;
		public string StackTrace;
	}

	public class LogStatement
	{
		public string Level;
		public string Message;
		public object Data;
	}

	public class ExecuteCloudScriptResult
	{
		public object FunctionResult;
		public ScriptExecutionError Error;
		public List<LogStatement> Logs;
	}

	public class AndroidDevicePushNotificationRegistrationRequest
	{
		public string DeviceToken;
	}

	public class AndroidDevicePushNotificationRegistrationResult
	{
	}

	public class ValidateIOSReceiptRequest
	{
		public string CurrencyCode;
		public string ReceiptData;
		public int PurchasePrice;
	}

	public class ValidateIOSReceiptResult
	{
	}

	public class ValidateGooglePlayPurchaseRequest
	{
		public string Signature;
		public string ReceiptJson;
		public string CurrencyCode;
		public uint? PurchasePrice;
	}

	public class ValidateGooglePlayPurchaseResult
	{
	}
}
