// Stand-in for Google Play Games: the platform activates, but no player is signed in, so no server auth code is given.
using System;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
		SignInRequired = 4
	}

	public class PlayGamesClientConfiguration
	{
		internal IList<string> Scopes { get; private set; }

		private PlayGamesClientConfiguration(IList<string> scopes)
		{
			Scopes = scopes;
		}

		public class Builder
		{
			private readonly List<string> scopes = new List<string>();

			public Builder AddOauthScope(string scope)
			{
				scopes.Add(scope);
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration(new List<string>(scopes));
			}
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform instance;
		private static PlayGamesClientConfiguration configuration;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlayGamesPlatform();
				}
				return instance;
			}
		}

		public static void InitializeInstance(PlayGamesClientConfiguration config)
		{
			configuration = config;
		}

		public static PlayGamesPlatform Activate()
		{
			if (DebugLogEnabled)
			{
				Debug.Log("PlayGamesPlatform: activated" + (configuration == null ? string.Empty : " with scopes " + string.Join(",", configuration.Scopes)));
			}
			return Instance;
		}

		public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
		{
			if (DebugLogEnabled)
			{
				Debug.Log("PlayGamesPlatform: no player is signed in, no server auth code");
			}
			callback(CommonStatusCodes.SignInRequired, null);
		}

		public string GetUserId()
		{
			return string.Empty;
		}
	}
}
