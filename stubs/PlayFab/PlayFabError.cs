// Stand-in for the PlayFab SDK: PlayFabError, PlayFabErrorCode and PlayFabSettings.
namespace PlayFab
{
	public enum PlayFabErrorCode
	{
		Unknown = 1,
		InvalidParams = 1000,
		AccountNotFound = 1001,
		InvalidReceipt = 1007,
		NameNotAvailable = 1009,
		LinkedAccountAlreadyClaimed = 1012,
		NotAuthenticated = 1074,
		CloudScriptNotFound = 1123,
		InvalidGoogleToken = 1192,
		LinkedIdentifierAlreadyClaimed = 1258,
		ReceiptAlreadyUsed = 1259,
		StatisticNotFound = 1260,
		StatisticVersionClosedForWrites = 1261
	}

	public class PlayFabError
	{
		public int HttpCode;
		public PlayFabErrorCode Error;
		public string ErrorMessage;

		public override string ToString()
		{
			return "PlayFab error " + (int)Error + " (" + Error + "): " + ErrorMessage;
		}
	}

	public static class PlayFabSettings
	{
		public static string TitleId;
	}
}
