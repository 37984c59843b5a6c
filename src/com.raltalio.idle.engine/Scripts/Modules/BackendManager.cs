/*
 * Manages the game's online session and downloaded content. It logs the device into PlayFab,
 * either by device ID or through a Google Play Games account that then has the device ID linked to
 * it. It downloads a versioned manifest and the CSV and asset bundle files it lists into
 * persistent storage, then serves the newest local copy of each, with built-in Resources as the
 * fallback. LoadingCoRoutine drives the sequence and wraps each step in PerformWithTimeout, which
 * shares one elapsed-time budget and one timed-out flag across all steps. Login fills titleData,
 * user data and account info that later steps read, so it has to run first. The manifest also
 * places the player in weighted experiment groups kept in PlayerPrefs, and those groups decide
 * which variant of a config file is looked up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;
using System.Runtime.InteropServices;
using PlayFab.Json;
using System;
using System.Linq;
using IdleEngine.Helpers;
using System.IO;
using I2.Loc;
using System.Text;
using UnityEngine.SocialPlatforms;
using UnityEngine.SceneManagement;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace IdleEngine.Modules {

	public class BackendManager : Singleton<BackendManager> {
		
		public delegate void BackendCallback<T>(T obj);
		
		/// <summary>
		/// Invoked with the bundle name each time LoadAssetBundleAsync finishes loading a bundle.
		/// Listeners can use it to retry asset loads that fell back to Resources while the bundle
		/// was still loading.
		/// </summary>
		public System.Action<string> OnAssetBundleLoaded;
		
		private delegate bool IsTaskCompleteDelegate();
		
		/// <summary>
		/// Used only by NagNativePlatform to ask the player about signing in to the game platform,
		/// so it must be assigned before a nag can happen.
		/// </summary>
		public IBackendDelegate backendDelegate;
		/// <summary>
		/// Optional. When set, it gets LoginComplete, FriendsLoaded, CSVProcessed,
		/// LiveEventsProcessed, AssetsProcessed and LanguageProcessed in that order on each loading
		/// run, including when the step behind a notification was skipped or timed out.
		/// </summary>
		public ILoadingListener loadingListener;
		
		public const string TITLE_ID = "PLAYFAB_TITLE_ID";

		public string playfabID;
		/// <summary>
		/// Configures and activates Play Games as the Social platform so that later
		/// Social.localUser calls and server auth code requests go through it. The PlayFab title ID
		/// is set here, before any PlayFab client call is made.
		/// </summary>
		protected override void Awake() {
			base.Awake();
			
			var config = new PlayGamesClientConfiguration.Builder().AddOauthScope("profile").Build();
			
			PlayGamesPlatform.InitializeInstance(config);
			// recommended for debugging:
			PlayGamesPlatform.DebugLogEnabled = true;
			// Activate the Google Play Games platform
			PlayGamesPlatform.Activate();
			
			PlayFabSettings.TitleId = TITLE_ID;
		}

		public static string UniqueId() {
			return SystemInfo.deviceUniqueIdentifier;
		}
		
		public string currentManifestChangeList = string.Empty;
		private string currentPlayFabManifestChangeList = string.Empty;
		
		#region Loading
		public const float GAME_VERSION = 22f;
		public const string SCHEMA_VERSION = "5";
		public const string ASSET_SCHEMA_VERSION = "5";
		public const string LIVE_EVENTS_SCHEMA_VERSION = "1";
		public const string MIN_VERSION_KEY = "min_version";
		public const string MAX_VERSION_KEY = "max_version";
		public const string PROD_SCOPE = "production";
		public const string MAIN_SCOPE = "production";
		public const string CONTENT_SCOPE = "prodstaging";
		public const string BASE_URL = "http://content.example/config/";

		private bool firstLoginAttempt = true;
		
		private bool loggingIn = false;
		private bool manifestDownloadFailed = false;
		private bool csvDownloadFailed = false;
		private bool loadingFriends = false;
		private bool downloadingFiles = false;
		
		public bool loading = false;
		public bool loggedIn = false;
		public bool latestManifestsDownloaded = false;
		public bool belowMinVersion = false;
		public bool belowNewestVersion = false;
		public bool clearAdminEdits = false;
		
		public Dictionary<string, string> titleData;
		public Dictionary<string,int> virtualCurrency;
		public UserAccountInfo userAccountInfo;
		public PlayerProfileModel playerProfile;
		
		public Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();
		
		public int configFilesRemaining = 0;

		public bool loaded = false;

		private float lastPublicInfoPush = 0f;
		
		/// <summary>
		/// Entry point for the loading sequence. The first call made outside "LoadingScene" does no
		/// network work: it only loads localization from local or downloaded files, sets loaded and
		/// reports false. Any later call starts LoadingCoRoutine, or reports false straight away
		/// while a run is already in progress.
		/// </summary>
		public void LoginAndLoad(BackendCallback<bool> callback, bool loadTitleAndFriends = true, bool minVersionCheck = true, bool loadConfigAndAssets = true) {

			//Always invoke callback with false if at main scene and haven't logged in yet.
			if (IsMainScene() && firstLoginAttempt) {
				// Cleared on both branches, so only the very first call can take the offline
				// shortcut.
				firstLoginAttempt = false;
				LoadLanguageSource();
				loaded = true;
                
				if (callback != null) {
					callback(false);
				}
			}
			else {
				firstLoginAttempt = false;
				if (!loading) {
					StartCoroutine(LoadingCoRoutine(callback, loadTitleAndFriends, minVersionCheck, loadConfigAndAssets));
				}
				else {
					callback(false);
				}
			}
		}

		public bool IsMainScene() {
			// Any scene whose name is not "LoadingScene" counts as the main scene. Forced native
			// login, nagging and manifest downloads all happen only in the loading scene.
			return SceneManager.GetActiveScene().name != "LoadingScene";
		}

		/// <summary>
		/// Keeps a JSON object in the "accountInfo" pref that maps each PlayFab ID seen on this
		/// device to the identifier it logged in with. New entries are merged into the existing
		/// map, and an entry for the same PlayFab ID overwrites the old one.
		/// </summary>
		private void SaveAccountInfo(string identifier) {
			string savedInfoJsonStr = PlayerPrefs.GetString("accountInfo");
			object savedInfoObj;
			IDictionary<string, object> savedInfo;
			if (!string.IsNullOrEmpty(savedInfoJsonStr) && PlayFabSimpleJson.TryDeserializeObject(savedInfoJsonStr, out savedInfoObj)) {
				savedInfo = savedInfoObj as IDictionary<string, object>;
			} else {
				savedInfo = new Dictionary<string, object>();
			}
			
			// Nothing is written if the stored JSON parsed to something other than an object, or
			// if no PlayFab ID has been received yet.
			if (savedInfo != null && !string.IsNullOrEmpty(playfabID)) {
				savedInfo[playfabID] = identifier;
				PlayerPrefs.SetString("accountInfo", PlayFabSimpleJson.SerializeObject(savedInfo));
			}
		}

		/// <summary>
		/// Sets loggingIn for the duration of the attempt, because LoadingCoRoutine polls that flag
		/// to know when login has finished. A successful forced native login skips the device-ID
		/// login entirely. Otherwise the custom-ID login runs, and afterwards the code may
		/// re-authenticate the native platform or nag the player to link one. The callback gets
		/// false only when the custom-ID login fails.
		/// </summary>
		public void Login(BackendCallback<bool> callback) {
			loggingIn = true;
			CheckForceNativeLogin((bool forceResult) => {
				if (forceResult) {
					loggingIn = false;
					if (callback != null) {
						callback(true);
					}
				}
				else {
					EditorLog.Log("AUTH: Main login with custom Id");
					LoginWithCustomId((bool custResult) => {
						if (!custResult) {
							EditorLog.Log("AUTH: User is offline");
							loggingIn = false;
							if (callback != null) {
								callback(false);
							}
						}
						else {
							loggedIn = true;
							EditorLog.Log("AUTH: Login successful. User is linked to " + LinkedNativePlatformId());
							// The native re-authentication is fire-and-forget: the PlayFab session
							// already exists through the device ID, so login completes without
							// waiting for it.
							if (!Application.isEditor && LinkedNativePlatformId() != null) {
								EditorLog.Log("AUTH: User has linked account, logging into GC/GP");
								AuthWithNativePlatform((bool nativeResult) => {
									//Don't need to call login on PlayFab, driven by UDID of device.
								});
								loggingIn = false;
								if (callback != null) {
									callback(true);
								}
							}
							else if (!Application.isEditor && !IsMainScene() && PlayerPrefs.GetInt("gamePlatformNag") == 1) {
								// Reached only on a device build, in the loading scene, when
								// "gamePlatformNag" is 1 and no native account is linked. In that
								// case loggingIn stays set until the nag flow reports back.
								NagNativePlatform((bool nagResult) => {
									loggingIn = false;
									if (callback != null) {
										callback(true);
									}
								});
							}
							else {
								EditorLog.Log("AUTH: No native login, moving on...");
								loggingIn = false;
								if (callback != null) {
									callback(true);
								}
							}
						}
					});
				}
			});
		}

		/// <summary>
		/// Runs its chain at most once per install, and only on device builds in the loading scene.
		/// The chain is: sign in to the native platform, log into PlayFab with the Google server
		/// auth code, then force-link this device's ID to that account so later device-ID logins
		/// reach the same account. The callback gets true only if every step succeeds, and false in
		/// every other case.
		/// </summary>
		private void CheckForceNativeLogin(BackendCallback<bool> callback) {
			if (!Application.isEditor && !IsMainScene() && !PlayerPrefs.HasKey("dontForceNativeLogin")) {
				// The marker is saved before the attempt starts, so a failed or abandoned attempt
				// is never retried automatically.
				PlayerPrefs.SetInt("dontForceNativeLogin", 1);
				PlayerPrefs.Save();
				// Pauses the loading timeout while the platform sign-in UI is up, because the
				// player may take longer than the whole loading budget.
				holdTimeOut = true;
				
				EditorLog.Log("AUTH: Forcing native login to GC/GP");
				AuthWithNativePlatform((bool nativeResult) => {
					holdTimeOut = false;
					if (nativeResult) {
						EditorLog.Log("AUTH: Logging into Playfab with the local native ID");
						LoginWithPlatform((bool nativePlayfabResult) => {
							//We are able to login with our linked account
							if (nativePlayfabResult) {
								LinkCustomId((bool linkResult) => {
									if (linkResult) {
										EditorLog.Log("AUTH: Successfully switched to local native account");
										PlayerPrefs.SetInt("remoteOverride",1);
										PlayerPrefs.DeleteKey("friendCode");
										PlayerPrefs.Save();
										
										// Stores the Social user ID when the account has Google
										// info, so LinkedNativePlatformId finds it in prefs on
										// later runs.
										if (userAccountInfo != null && userAccountInfo.GoogleInfo != null && userAccountInfo.GoogleInfo.GoogleId != null) {
											PlayerPrefs.SetString("googlePlayGamesID", Social.localUser.id);
										}
										
										loggedIn = true;
										if (callback != null) {
											callback(true);
										}
									}
									else {
										if (callback != null) {
											callback(false);
										}
									}
								});
							}
							else {
								//We have a linked account, but failed to authenticate
								if (callback != null) {
									callback(false);
								}
							}
						});
					}
					else {
						if (callback != null) {
							callback(false);
						}
					}
				});
				
			}
			else {
				if (callback != null) {
					callback(false);
				}
			}
		}

		/// <summary>
		/// Shows the delegate's prompt and then tries native sign-in. If that succeeds, it
		/// force-links the Google account to the current PlayFab account without waiting for the
		/// link result. The callback gets the native sign-in result.
		/// </summary>
		private void NagNativePlatform(BackendCallback<bool> callback) {
			// We want to nag again in the future
			PlayerPrefs.SetInt("gamePlatformNag", 0);
			PlayerPrefs.Save();
			
			// Freezes the loading timeout while the prompt and sign-in UI are on screen. It is
			// released in the native auth callback.
			holdTimeOut = true;
			backendDelegate.AskForGamePlatformLogin((bool nagResult) => {
				if (!nagResult) {
					if (callback != null) {
						callback(false);
					}
				}
				
				EditorLog.Log("AUTH: Naggin user to log into native platform to link");
                AuthWithNativePlatform((bool nativeResult) => {
					holdTimeOut = false;
					if (nativeResult) {
						EditorLog.Log("AUTH: Logged into native platform, force-linking");
						// Forcing the link moves the Google account onto this PlayFab account even
						// if another account already holds it. The link result is ignored here.
						LinkGamePlatform(null, true);
					}
					
					if (callback != null) {
						callback(nativeResult);
					}
				});
			});
		}

		/// <summary>
		/// Returns the first ID found, checked in this order: the Game Center ID from account info,
		/// the cached "googlePlayGamesID" pref, then the Google ID from account info. It returns
		/// null before any login has filled userAccountInfo.
		/// </summary>
		public string LinkedNativePlatformId() {
			if (userAccountInfo == null) {
				return null;
			} 
			else if (userAccountInfo.GameCenterInfo != null && userAccountInfo.GameCenterInfo.GameCenterId != null) {
				return userAccountInfo.GameCenterInfo.GameCenterId;
			}
			else if (PlayerPrefs.HasKey("googlePlayGamesID")) {
				return PlayerPrefs.GetString("googlePlayGamesID");
			}
			else if (userAccountInfo.GoogleInfo != null && userAccountInfo.GoogleInfo.GoogleId != null) {
				return userAccountInfo.GoogleInfo.GoogleId;
			}
			return null;
		}
		
		/// <summary>
		/// Static, so once an interactive sign-in has been tried, later calls in the same process
		/// report failure immediately instead of showing the platform UI again.
		/// </summary>
		public static bool attemptedNativePlatformAuth = false;
		/// <summary>
		/// Succeeds at once if a local user is already authenticated with a non-empty ID. Otherwise
		/// it makes one Social.localUser.Authenticate attempt and forwards the result.
		/// </summary>
		public void AuthWithNativePlatform(BackendCallback<bool> callback) {
			if (Social.localUser != null && Social.localUser.authenticated && !string.IsNullOrEmpty(Social.localUser.id)) {
				//Already authenticated
				EditorLog.Log("AUTH: User already logged into native platform");
				callback(true);
			}
			else if (BackendManager.attemptedNativePlatformAuth) {
				EditorLog.Log("AUTH: Already tried logging into native platform and failed, don't want to try again");
				callback(false);
			}
			else {
				BackendManager.attemptedNativePlatformAuth = true;
				Social.localUser.Authenticate((bool authResult) => {
					EditorLog.Log("AUTH: Logged user into native platform, result: " + authResult + " with id " + Social.localUser.id);
					callback(authResult);
				});
			}
		}

		/// <summary>
		/// ForceLink attaches this device's ID to the currently logged-in PlayFab account,
		/// detaching it from any account that held it before. That is what lets later
		/// LoginWithCustomId calls land on the account reached through the platform login.
		/// </summary>
		private void LinkCustomId(BackendCallback<bool> callback) {
			LinkCustomIDRequest linkCustomRequest = new LinkCustomIDRequest{ 
				CustomId = UniqueId(), 
				ForceLink = true
			};
			
			PlayFabClientAPI.LinkCustomID(linkCustomRequest, (LinkCustomIDResult result) => {
				EditorLog.Log("Successfully linked custom ID to playfab account");
				if (callback != null) {
					callback(true);
				}
			}, (PlayFabError error) => {
				if (callback != null) {
					callback(false);
				}
			});
		}

		/// <summary>
		/// The callback receives null on success and a PlayFabError on failure. When Play Games
		/// returns no auth code, a locally built InvalidGoogleToken error is reported instead and
		/// no PlayFab request is sent. On success the Google ID is cached in account info and in
		/// prefs so LinkedNativePlatformId sees it.
		/// </summary>
		public void LinkGamePlatform(BackendCallback<PlayFabError> callback, bool force = false) {
			PlayGamesPlatform.Instance.GetServerAuthCode((code, authToken) => {
				if (authToken == null) {
					EditorLog.Log("Google Access token is null. Aborting....");
					PlayFabError error = new PlayFabError();
					error.Error = PlayFabErrorCode.InvalidGoogleToken;
					if (callback != null) {
						callback(error);
					}
				}
				else {
					EditorLog.Log("Attempting to link with Google play access token");
					
					LinkGoogleAccountRequest linkGoogleRequest = new LinkGoogleAccountRequest();
					linkGoogleRequest.ServerAuthCode = authToken;

					if (force) {
						linkGoogleRequest.ForceLink = true;
					}
					
					PlayFabClientAPI.LinkGoogleAccount(linkGoogleRequest, (LinkGoogleAccountResult result) => {
						EditorLog.Log("Successfully linked google account to playfab account");

						if (userAccountInfo == null) {
							userAccountInfo = new UserAccountInfo();
						}
						
						if (userAccountInfo.GoogleInfo == null) {
							userAccountInfo.GoogleInfo = new UserGoogleInfo();
						}
						
						// Assumes Social.Active is the Play Games platform activated in Awake.
						userAccountInfo.GoogleInfo.GoogleId = (Social.Active as PlayGamesPlatform).GetUserId();
						
						PlayerPrefs.SetString("googlePlayGamesID", userAccountInfo.GoogleInfo.GoogleId);
						
						if (callback != null) {
							callback(null);
						}
					}, (PlayFabError error) => {
						if (callback != null) {
							callback(error);
						}
					});
				}
			});
		}

		/// <summary>
		/// CreateAccount makes the first login on a device create a new PlayFab account keyed by
		/// the device ID. The combined-info request returns account info, title data, user data,
		/// currency and profile in the same call, so no follow-up fetches are needed.
		/// </summary>
		private void LoginWithCustomId(BackendCallback<bool> callback) {
			LoginWithCustomIDRequest request = new LoginWithCustomIDRequest()
			{
				TitleId = TITLE_ID, 
				CreateAccount = true,
				CustomId = UniqueId(),
			};
			
			request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
			{
				GetUserAccountInfo = true,
				GetTitleData = true,
				GetUserData = true,
				GetUserVirtualCurrency = true,
				GetPlayerProfile = true,
			};
			request.InfoRequestParameters.ProfileConstraints = new PlayerProfileViewConstraints()
			{
				ShowLocations = true
			};
			
			EditorLog.Log("Logging in with ID " + UniqueId());
			// Every field copied below replaces the cached value from any previous login,
			// including one made through the platform path.
			PlayFabClientAPI.LoginWithCustomID(request, (LoginResult result) => {

				playfabID = result.PlayFabId;
				
				SaveAccountInfo(UniqueId());
				
				EditorLog.Log("Successfully logged in. PlayFab ID: " + playfabID);

				userAccountInfo = result.InfoResultPayload.AccountInfo;
				titleData = result.InfoResultPayload.TitleData;
				playfabUserData = result.InfoResultPayload.UserData;
				virtualCurrency = result.InfoResultPayload.UserVirtualCurrency;
				playerProfile = result.InfoResultPayload.PlayerProfile;
				
				if (callback != null) {
					callback(true);
				}
			}, (PlayFabError error) => {
				EditorLog.Log("ERROR logging in player:");
				EditorLog.Log(error.ErrorMessage);
				if (callback != null) {
					callback(false);
				}
			});
		}
		
		/// <summary>
		/// Logs in with the Play Games server auth code instead of the device ID, creating an
		/// account if none exists. The same combined player info is requested and cached. The
		/// callback gets false both when no auth code is available and when PlayFab rejects the
		/// login.
		/// </summary>
		private void LoginWithPlatform(BackendCallback<bool> callback) {
			EditorLog.Log("Logging in with GooglePlay ID " + Social.localUser.id);
			PlayGamesPlatform.Instance.GetServerAuthCode((code, authToken) => {
				if (authToken == null) {
					EditorLog.Log("Failed to acquired Google access token.");
					if (callback != null) {
						callback(false);
					}
					return;
				}
				
				EditorLog.Log("Google access token acquired");
				
				LoginWithGoogleAccountRequest request = new LoginWithGoogleAccountRequest();
				request.TitleId = TITLE_ID;
				request.CreateAccount = true;
				request.ServerAuthCode = authToken;
				request.InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
				{
					GetUserAccountInfo = true,
					GetTitleData = true,
					GetUserData = true,
					GetUserVirtualCurrency = true,
					GetPlayerProfile = true
				};
				request.InfoRequestParameters.ProfileConstraints = new PlayerProfileViewConstraints()
				{
					ShowLocations = true
				};

				PlayFabClientAPI.LoginWithGoogleAccount(request, (LoginResult result) => {
					playfabID = result.PlayFabId;
					titleData = result.InfoResultPayload.TitleData;
					playfabUserData = result.InfoResultPayload.UserData;
					virtualCurrency = result.InfoResultPayload.UserVirtualCurrency;
					userAccountInfo = result.InfoResultPayload.AccountInfo;
					playerProfile = result.InfoResultPayload.PlayerProfile;
					
					// Records the server auth code, not the device ID, as this PlayFab ID's
					// identifier in the "accountInfo" pref.
					SaveAccountInfo(authToken);
					
					EditorLog.Log("Successfully logged in through Google Play. PlayFab ID: " + playfabID);
					if (callback != null) {
						callback(true);
					}
				}, (PlayFabError error) => {
					EditorLog.Log("ERROR logging in player:");
					EditorLog.Log(error.ErrorMessage);
					if (callback != null) {
						callback(false);
					}
					
				});

			});
		}
		
		/// <summary>
		/// Sets loadingFriends for the duration of the FriendManager request so PerformWithTimeout
		/// can poll it. The callback receives the request's success flag.
		/// </summary>
		public void LoadFriends(BackendCallback<bool> callback) {
			loadingFriends = true;
            Singleton<FriendManager>.instance.GetFriendData((bool result) => {
				loadingFriends = false;
				if (result) {
					if (callback != null) {
						callback(true);
					}
				}
				else {
					if (callback != null) {
						callback(false);
					}
				}
			});
		}
		
		/// <summary>
		/// Starts the action, then polls completionCheck once per frame. Frame time is added to the
		/// shared loadingTimeElapsed unless holdTimeOut is set. Because the budget is shared, a
		/// 7-second login leaves later steps about 3 of the 10 seconds. After a timeout, every
		/// later call returns immediately without running its action, and the work already started
		/// keeps running in the background.
		/// </summary>
		private IEnumerator PerformWithTimeout(string taskName, System.Action action, IsTaskCompleteDelegate completionCheck) {
			if (loadingTimedOut) {
				EditorLog.Log("SKIPPING " + taskName + " due to previous timeout");
				yield break;
			}
			
			action();
			while (!completionCheck()) {
				yield return null;
				if (holdTimeOut) {
					continue;
				}
				loadingTimeElapsed += Time.deltaTime;
				if (loadingTimeElapsed > maxLoadingTime) {
					EditorLog.Log("TIMEOUT during " + taskName);
					loadingTimedOut = true;
                    yield break;
				}
			}
		}
		
		/// <summary>
		/// True when a CSV download timed out, or when the change list received from PlayFab
		/// differs from the one whose manifest was last downloaded, for example after
		/// RefreshTitleData picks up a new value.
		/// </summary>
		public bool UpdatedContentAvailable() {
			return csvDownloadFailed || (!string.IsNullOrEmpty(currentManifestChangeList) && !currentManifestChangeList.Equals(currentPlayFabManifestChangeList));
		}

		/// <summary>
		/// Reads the change list from title data under a key built from GAME_VERSION; with 22f the
		/// key is "production_change_list_R22". When found, the value is also remembered as the
		/// PlayFab-side change list that UpdatedContentAvailable compares against.
		/// </summary>
		private string GetManifestChangeList() {
			string changeList = "NO_CHANGE_LIST";
			string manifestKeyPrefix = "production_change_list_R" + GAME_VERSION;
			if (titleData != null && titleData.TryGetValue(manifestKeyPrefix, out changeList)) {
				currentPlayFabManifestChangeList = changeList;
				return changeList;
			}
			else {
				EditorLog.LogError("Couldn't get CL from PlayFab server!!!");
			}
			return changeList;
		}

		private string GetManifestFileName() {
			string changeList = GetManifestChangeList();
			return GetManifestFileName(changeList);
		}
		
		/// <summary>
		/// Gives "manifest-production-5.csv" with the current constants.
		/// </summary>
		public static string GetNonVersionedManifestFileName() {
			return "manifest-" + PROD_SCOPE + "-"+ SCHEMA_VERSION + ".csv";
		}

		public static string GetManifestFileName(string changeList) {
			return GetManifestFileNameInternal(PROD_SCOPE, changeList);
		}

		public static string GetProductionManifestFileName(string changeList) {
			return GetManifestFileNameInternal(PROD_SCOPE, changeList);
		}

		private static string GetManifestFileNameInternal(string scope, string changeList) {
			if (string.IsNullOrEmpty(changeList)) {
				EditorLog.LogError("Need a change list to get manifest file!");
				return string.Empty;
			}
			// With change list 1234 this gives "manifest-production-5-R22-CL1234.csv", so each
			// game version and change list maps to its own manifest.
			string manifestFileName = "manifest-" + scope + "-"+ SCHEMA_VERSION + "-R" + GAME_VERSION + "-CL" + changeList + ".csv";
			return manifestFileName;
		}

		/// <summary>
		/// Runs the loading steps in order: login, friends, manifest and CSV download, experiment
		/// data, config parsing, live events, asset bundles, language. loading stays true until the
		/// end, which makes LoginAndLoad reject overlapping runs. The callback gets false only when
		/// some step timed out. Failed downloads alone still report true.
		/// </summary>
		private IEnumerator LoadingCoRoutine(BackendCallback<bool> callback, bool loadTitleAndFriends = true, bool minVersionCheck = true, bool loadConfigAndAssets = true) {
			loading = true;
			
			// Each run starts with a fresh time budget, so a timeout from an earlier run does not
			// skip steps in this one.
			loadingTimeElapsed = 0;
			loadingTimedOut = false;
			
			bool useLocal = false;
			
			yield return PerformWithTimeout("Login", () => {
				Login(null);
				}, () => {
					return !loggingIn;
			});
			
			if (loadingListener != null) {
				loadingListener.LoginComplete();
			}
			
			// Friends are loaded only after a successful login, but FriendsLoaded is still sent to
			// the listener when this step is skipped.
			if (loggedIn && loadTitleAndFriends) {
			yield return PerformWithTimeout("Load Friends", () => {
				LoadFriends(null);
			}, () => {
					return !loadingFriends;
			});
			}
			
			if (loadingListener != null) {
				loadingListener.FriendsLoaded();
			}
			
			EditorLog.Log("Finished logging in and loading manifest...");
			
			// The manifest is fetched only in the loading scene and only if login did not use up
			// the time budget. Otherwise previously downloaded or built-in files are used.
			if (!useLocal && !IsMainScene() && loadConfigAndAssets && !loadingTimedOut) {
				string manifestFileName = GetManifestFileName();
				WWW manifestWWW = new WWW(GetConfigURL() + manifestFileName);
				
				yield return PerformWithTimeout("Download Manifest", () => {
				}, () => {
					return manifestWWW.isDone;
				});
				
				if (loadingTimedOut || manifestWWW.error != null) {
					EditorLog.LogError("Error downloading manifest:" + manifestFileName + " Error:" + manifestWWW.error);
					manifestDownloadFailed = true;
				}
				else {
					// The PlayFab change list is adopted only once its manifest has downloaded, so
					// a failed download leaves UpdatedContentAvailable able to flag a mismatch
					// later.
					currentManifestChangeList = currentPlayFabManifestChangeList;
					
					// Assigns experiment groups as a side effect and returns only the URLs whose
					// files are not yet in persistent storage.
					List<string> filesToDownload = ProcessManifest(manifestWWW.text);
					
					yield return PerformWithTimeout("Download CSVs", () => {
						StartCoroutine(DownloadFiles(filesToDownload));
					}, () => {
						return !downloadingFiles;
					});
					
					if (loadingTimedOut) {
						EditorLog.LogError("Error downloading CSVs!");
						csvDownloadFailed = true;
					}
				}
			}
			
			// When the manifest was not processed in this run, experiment assignments are rebuilt
			// from prefs. This lets config lookups still find the experiment variants downloaded
			// on earlier runs.
			if (csvToExpMap == null && loadConfigAndAssets) {
				LoadExpDataFromPrefs();
			}
			
			if (loadConfigAndAssets) {
				latestManifestsDownloaded = (useLocal || (!loadingTimedOut && !manifestDownloadFailed));
			}
			
			// Set before config parsing so the GetLatestVersionOfConfigFile calls made during
			// ConfigManager.LoadData do not log the "before loading has finished" error.
			loaded = true;
			
			yield return Singleton<ConfigManager>.instance.LoadData();
			Singleton<CircuitsManager>.instance.LoadConfigsFromCSV();
			
			if (loadingListener != null) {
				loadingListener.CSVProcessed();
			}
			
			if (loadTitleAndFriends) {
				Singleton<LiveEventsManager>.instance.ProcessLiveEvents(true);
			}
			
			if (loadingListener != null) {
				loadingListener.LiveEventsProcessed();
			}
			
			if (loadConfigAndAssets) {
				// Builds the file-to-bundle maps and starts loading any bundles already on disk
				// before the missing ones are downloaded.
				yield return ProcessAssets();
				
				if (!IsMainScene()) {
					EditorLog.Log("Downloading required asset bundles...");
					yield return DownloadFiles(_requiredUrls);
					//Because currently we wait for all assets to download for this to be called. 
					//There should never be background ones to download until this is changed
					EditorLog.Log("Downloading non-required asset bundles...");
					StartCoroutine(DownloadFiles(_backgroundUrls));
				}
			}
			
			if (loadingListener != null) {
				loadingListener.AssetsProcessed();
			}
			
			LoadLanguageSource();
			
			if (loadingListener != null) {
				loadingListener.LanguageProcessed();
			}
			
			loading = false;
			
			if (callback != null) {
				// Reports false only for a timeout. Manifest or CSV failures are recorded in
				// separate flags instead.
				callback(!loadingTimedOut);
			}
		}

		/// <summary>
		/// Compares GAME_VERSION with the min_version and max_version title data values, and does
		/// nothing when title data is missing or the check is disabled. Being below the minimum
		/// locks the game behind an update popup. Being below the maximum shows an optional popup
		/// and waits until the player dismisses it.
		/// </summary>
		public IEnumerator VersionCheckCoRoutine(GenericPopup genericPopupPrefab, bool minVersionCheck = true) {
			if (titleData != null && minVersionCheck) {
				string gameVersion = GetVersion();
				float gameVersionNumber = GetVersionNumber();
				float versionNumber = 0f;
				
				bool gotVersion = false;
				
				EditorLog.Log("Game version is: " + gameVersion);

				string version;
				
				gotVersion = titleData.TryGetValue(MIN_VERSION_KEY, out version);
				if (gotVersion) {
					// Version values are parsed this way: one starting with "2017" becomes 13,
					// "R23.5" becomes 23.5, a plain "23" becomes 23, and anything unparseable
					// becomes the game's own version, so it can never trigger the popups.
					if (version.StartsWith("2017")) {
						versionNumber = 13;
					}
					else if (version.StartsWith("R")) {
						versionNumber = float.Parse(version.Substring(1,version.Length-1), System.Globalization.CultureInfo.InvariantCulture);
					}
					else {
						try {
							versionNumber = float.Parse(version, System.Globalization.CultureInfo.InvariantCulture);
						}
						catch {
							versionNumber = gameVersionNumber;
						}
					}
					
					// Below the minimum, back is disabled and the coroutine never finishes. A
					// caller waiting on it stays blocked, leaving the store link in the popup as
					// the only way forward.
					if (gameVersionNumber < versionNumber) {
						belowMinVersion = true;
						GameBelowMinVersion(genericPopupPrefab);
						Singleton<BackButtonManager>.instance.backButtonEnabled = false;
						while (true) {
							yield return null;
						}
					}
				}
				gotVersion = titleData.TryGetValue(MAX_VERSION_KEY, out version);
				if (gotVersion) {
					if (version.StartsWith("2017")) {
						versionNumber = 13;
					}
					else if (version.StartsWith("R")) {
						versionNumber = float.Parse(version.Substring(1,version.Length-1), System.Globalization.CultureInfo.InvariantCulture);
					}
					else {
						try {
							versionNumber = float.Parse(version, System.Globalization.CultureInfo.InvariantCulture);
						}
						catch {
							versionNumber = gameVersionNumber;
						}
					}
					
					// waitingForResponse is cleared only when the player declines the update.
					// Accepting opens the store and leaves this coroutine waiting.
					if (gameVersionNumber < versionNumber) {
						belowNewestVersion = true;
						bool waitingForResponse = true;
                        GameBelowNewestVersion(genericPopupPrefab, (bool result) => {
							waitingForResponse = false;
						});
						while (waitingForResponse) {
							yield return null;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The popup has no close button and does not close itself after a press, so every press
		/// only opens the store page.
		/// </summary>
		private void GameBelowMinVersion(GenericPopup genericPopupPrefab) {
			string message = LocalizationManager.GetTermTranslation("LoadingScreen/VersionCheck/MinDetected");
			GenericPopup popup = Singleton<GameController>.instance.GetGenericPopup();
			popup.closeAfterUserAction = false;
			popup.closeButton.gameObject.SetActive(false);
			popup.ShowDialog(message, false, (bool result) => {
					GoToGameURL();
			});
		}

		/// <summary>
		/// Pressing the positive button opens the store page. Declining reports back to the version
		/// check and destroys the popup so loading can continue.
		/// </summary>
		private void GameBelowNewestVersion(GenericPopup genericPopupPrefab, BackendCallback<bool> callback) {
			string message = LocalizationManager.GetTermTranslation("LoadingScreen/VersionCheck/MaxDetected");
			GenericPopup popup = Singleton<GameController>.instance.GetGenericPopup();
			popup.closeAfterUserAction = false;
			popup.ShowDialog(message, true, (bool result) => {
					if (result) {
						GoToGameURL();
					}
					else {
						if (callback != null) {
							callback(true);
						}
						Destroy(popup.gameObject);
					}
				});
		}
		
		/// <summary>
		/// Opens the Android store page on Android and the iOS store page on iPhone and in the
		/// macOS and Windows editors. Other platforms do nothing.
		/// </summary>
		private void GoToGameURL() {
			if (Application.platform == RuntimePlatform.Android) {
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.arenagame");
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer) { 	
				Application.OpenURL("https://itunes.apple.com/app/id0000000000");
			}
			else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
				Application.OpenURL("https://itunes.apple.com/app/id0000000000");
			}
		}
		
		/// <summary>
		/// Replaces the first I2 localization source with the newest downloaded localization CSV,
		/// or the built-in one when none was downloaded, then re-localizes all text.
		/// </summary>
		private void LoadLanguageSource() {
			LocalizationManager.UpdateSources();
			LocalizationManager.Sources[0].Import_CSV(string.Empty, _GetLatestVersionOfConfigFile("localization", false), eSpreadsheetUpdateMode.Replace, ',');
			
			// Maps the older name "Brazilian Portuguese" to "Portuguese (Brazil)". Any language
			// the imported CSV lacks falls back to English.
			if (LocalizationManager.CurrentLanguage == "Brazilian Portuguese") {
				LocalizationManager.CurrentLanguage = "Portuguese (Brazil)";
			}
			
			if (!LocalizationManager.GetAllLanguages().Contains(LocalizationManager.CurrentLanguage)) {
				LocalizationManager.CurrentLanguage = "English";
			}
			
			LocalizationManager.LocalizeAll(false);
			
			EditorLog.Log("LANGUAGE (Unity) set to " + Application.systemLanguage + " I2.Loc: " + LocalizationManager.CurrentLanguage);
		}
		#endregion
		
		#region AssetBundles
		
		/// <summary>
		/// Both maps are keyed by asset file name without extension and are rebuilt by
		/// ProcessAssets from the "assets" CSV. They stay null until that has run, and LoadAsset
		/// then goes straight to Resources.
		/// </summary>
		public Dictionary<string, string> fileToBundleMap;
		public Dictionary<string, string> fileToFallbacksMap;
		
		/// <summary>
		/// Bundle URLs whose files are missing locally, split by whether any asset row marked them
		/// required. They are refilled on each ProcessAssets call.
		/// </summary>
		private List<string> _requiredUrls = new List<string>();
		private List<string> _backgroundUrls = new List<string>();
		
		/// <summary>
		/// Reads the "assets" CSV row by row, mapping each file to its bundle and optional fallback
		/// path, and collects the distinct bundle links in first-seen order. It then either queues
		/// each link for download or starts loading the copy already on disk.
		/// </summary>
		private IEnumerator ProcessAssets() {
			fileToBundleMap = new Dictionary<string, string>();
			fileToFallbacksMap = new Dictionary<string, string>();
			Dictionary<string, bool> urlDict = new Dictionary<string, bool>();
			List<string> urlList = new List<string>();
			yield return CSVLoader.ReadCSVFromFileRoutine("assets", (Dictionary<string, string> lineDict) => {
					string filename = Path.GetFileNameWithoutExtension(lineDict["file"]);
					string bundle = lineDict["bundle"];
					string bundleLink = lineDict["bundle_link"];
					string fallback = lineDict["fallback"];
					// The required column must hold a value bool.Parse accepts, such as "true" or
					// "False"; any other value throws.
					bool required = bool.Parse(lineDict["required"]);
					
					// The link template's _PLATFORM_ placeholder becomes "Android" on Android and
					// "iOS" on every other platform, editors included.
					if (Application.platform == RuntimePlatform.Android) {
						bundleLink = bundleLink.Replace("_PLATFORM_", "Android");
					}
					else {
						bundleLink = bundleLink.Replace("_PLATFORM_", "iOS");
					}
					
					fileToBundleMap[filename] = bundle;
					
					if (fallback != null && fallback.Length > 0) {
						fileToFallbacksMap[filename] = fallback;
					}
					
					// Rows sharing one link are merged. For example, rows with required false then
					// true for the same link keep a single entry marked required, because the flag
					// is OR'd.
					if (bundleLink.Length > 0) {
						bool previousValue = false;
						if (!urlDict.TryGetValue(bundleLink, out previousValue)) {
							urlList.Add(bundleLink);
						}
						urlDict[bundleLink] = required || previousValue;
					}
				});
			
			_requiredUrls.Clear();
			_backgroundUrls.Clear();
			for (int i = 0; i < urlList.Count; i++) {
				string url = urlList[i];
				// The bundle name is the downloaded file name up to its first dash, which matches
				// the prefix that GetLatestVersionOfAssetBundle searches for.
				string filename = Path.GetFileName(new Uri(url).AbsolutePath);
				string bundle = filename.Split('-')[0];
				
				if (!File.Exists(Application.persistentDataPath + Path.DirectorySeparatorChar + filename)) {
					EditorLog.Log("File does not exist: " + Application.persistentDataPath + Path.DirectorySeparatorChar + filename);
					if (urlDict[url]) {
						_requiredUrls.Add(url);
					}
					else {
						_backgroundUrls.Add(url);
					}
				}
				else {
					// The null entry is written right after the coroutine is started, while the
					// bundle is still loading. It marks the bundle as in progress so LoadAsset and
					// LoadAssetAsync do not start a second load, and LoadAssetBundleAsync replaces
					// it when loading succeeds.
					StartCoroutine(LoadAssetBundleAsync(bundle, Application.persistentDataPath + Path.DirectorySeparatorChar + filename));
					loadedBundles[bundle] = null;
				}
			}
		}
		
		private string GetConfigURL() {
			string configUrl;
			if (string.Equals(PROD_SCOPE, MAIN_SCOPE, StringComparison.Ordinal) && titleData != null && titleData.TryGetValue("config_url", out configUrl)) {
				return configUrl;
			}
			return BASE_URL;
		}

		/// <summary>
		/// Native plugin function linked into the iOS player, returning device uptime in seconds.
		/// GetDeviceUptime calls it only on iPhone.
		/// </summary>
		[DllImport ("__Internal")]
		private static extern double deviceUptime();

		#region Experiments
		
		public const string EXPERIMENT_CSVS = "experiment_csvs";
		
		/// <summary>
		/// csvToExpMap maps a config file name to its experiment, and experimentToGroupMap maps
		/// that experiment to the player's group. _GetLatestVersionOfConfigFile reads both to pick
		/// the variant file.
		/// </summary>
		public Dictionary<string, string> csvToExpMap;
		public Dictionary<string, string> experimentToGroupMap;
		public Dictionary<string, bool> expToNewUsersOnlyMap;
		
		/// <summary>
		/// True when the experiment CSV list pref has never been written on this device.
		/// ProcessManifest writes that pref on every call, so only the first manifest processed on
		/// a device counts as new.
		/// </summary>
		public bool launchedFromScratchOnDevice { get; protected set; }
		
		/// <summary>
		/// Rows without an experiment are always downloaded. Experiment rows offer one link per
		/// group, and the player gets exactly one group per experiment, assigned once and then kept
		/// in prefs. Only the chosen group's link is added. Returns the links whose files are
		/// missing from persistent storage.
		/// </summary>
		private List<string> ProcessManifest(string manifest) {
			List<string> urlList = new List<string>();
			
			csvToExpMap = new Dictionary<string, string>();
			experimentToGroupMap = new Dictionary<string, string>();
			expToNewUsersOnlyMap = new Dictionary<string, bool>();
			
			Dictionary<string, List<string>> expToGroupBagMap = new Dictionary<string, List<string>>();
			
			Dictionary<string, string> csvAndGroupToLinkMap = new Dictionary<string, string>();
			
			launchedFromScratchOnDevice = !PlayerPrefs.HasKey(EXPERIMENT_CSVS);
			
			CSVLoader.ReadCSVFromString(manifest, (Dictionary<string, string> lineDict) => {
					// Strips ".csv" and ".json" so the key matches the bare names used for config
					// lookups.
					string filename = lineDict["csv"].Replace(".csv","").Replace(".json","");
					
					string experiment = lineDict["experiment"];
					string link = lineDict["link"];
					
					if (experiment == null || experiment.Length == 0) {
						urlList.Add(link);
					}else {
						string group = lineDict["group"];
						int weight = 0;
						string weightStr = string.Empty;
						// A missing or unparseable weight leaves 0, and a group with weight 0 is
						// never put in the bag, so it cannot be chosen.
						if (lineDict.TryGetValue("weight", out weightStr)) {
							Int32.TryParse(weightStr, out weight);
						}
						
						bool newUsersOnly = false;
						string newUsersOnlyStr = string.Empty;
						if (lineDict.TryGetValue("new_users_only", out newUsersOnlyStr)) {
							Boolean.TryParse(newUsersOnlyStr, out newUsersOnly);
						}
						
						csvToExpMap[filename] = experiment;
						csvAndGroupToLinkMap[filename + "_" + group] = link;
						
						// When rows of one experiment disagree about new_users_only, the last row
						// read wins.
						expToNewUsersOnlyMap[experiment] = newUsersOnly;
						
						List<string> groupBag = null;
						if (!expToGroupBagMap.TryGetValue(experiment, out groupBag)) {
							groupBag = new List<string>();
							expToGroupBagMap[experiment] = groupBag;
						}
						// The bag holds each group as many times as its weight. Weights A=3 and
						// B=1 give [A, A, A, B], so after the shuffle A lands first three times
						// out of four.
						for (int i = 0; i < weight; i++) {
							groupBag.Add(group);
						}
					}
				});
			
			List<string> csvs = new List<string>(csvToExpMap.Keys);
			StringBuilder csvStringList = new StringBuilder();
			
			for (int i = 0; i < csvs.Count; i++) {
				string csv = csvs[i];
				string exp = csvToExpMap[csv];
				
				bool newUsersOnly = expToNewUsersOnlyMap[exp];
				
				//Check prefs for experiment data
				string group = PlayerPrefs.GetString("experiment-" + exp + "-group",null);
				
				if (group == null || group.Length == 0) {
					// Experiments marked for new users only are skipped on devices that have
					// already processed a manifest. No group is stored for them, so they are
					// checked again on every run.
					if (newUsersOnly && !launchedFromScratchOnDevice) {
						EditorLog.Log("Experiment " + exp + " - not adding user because they aren't a new user.");
					}
					else {
						//We've never assigned a group for this experiment, randomize it!
						List<string> groupList = expToGroupBagMap[exp];
						groupList.Shuffle();
						group = groupList[0];
                        
						PlayerPrefs.SetString("experiment-" + exp + "-group", group);
						// The reverse csv-to-experiment key is what lets RedoExperimentGrouping
						// and LoadExpDataFromPrefs find this assignment without the manifest.
						PlayerPrefs.SetString("csv-" + csv + "-experiment", exp);
						PlayerPrefs.Save();
						EditorLog.Log("Experiment " + exp + " not found in Prefs, randomly assigning to " + group);
					}
				}
				else {
					EditorLog.Log("Experiment " + exp + " found in Prefs, assigned to " + group);
				}
				
				// group may be null here for a skipped new-users-only experiment, in which case
				// its CSV gets no link and no map entry.
				if (group != null && group.Length > 0) {
					string link = csvAndGroupToLinkMap[csv + "_" + group];
					
					urlList.Add(link);
					
					if (csvStringList.Length > 0) {
						csvStringList.Append(',');
					}
					csvStringList.Append(csv);
					
					experimentToGroupMap[exp] = group;
				}
			}
			
			EditorLog.Log("Saving list of csvs to PlayerPrefs: " + csvStringList.ToString());
			
			// Stores the comma-separated names of the CSVs that have a group, overwriting the list
			// from any earlier run.
			PlayerPrefs.SetString(EXPERIMENT_CSVS, csvStringList.ToString());
			PlayerPrefs.Save();
			
			List<string> filesToDownload = new List<string>();
			for (int i = 0; i < urlList.Count; i++) {
				string url = urlList[i];
				string filename = Path.GetFileName(new Uri(url).AbsolutePath);

				if (!File.Exists(Application.persistentDataPath + Path.DirectorySeparatorChar + filename)) {
					EditorLog.Log("File does not exist: " + Application.persistentDataPath + Path.DirectorySeparatorChar + filename);
					filesToDownload.Add(url);
				}
			}
			return filesToDownload;
		}
		
		/// <summary>
		/// Deletes the stored experiment and group keys for every CSV in the saved list, then
		/// relaunches so the next manifest redraws groups. The list pref itself is kept, so the
		/// device still does not count as new, and new-users-only experiments are not redrawn.
		/// </summary>
		public void RedoExperimentGrouping() {
			string csvString = PlayerPrefs.GetString(EXPERIMENT_CSVS);
			if (csvString != null && csvString.Length > 0) {
				EditorLog.Log("Found the following CSVs: " + csvString);
				string[] experimentCsvs = csvString.Split(',');
				for (int i = 0; i < experimentCsvs.Length; i++) {
					string csv = experimentCsvs[i];
					string expKey = "csv-" + csv + "-experiment";
					if (PlayerPrefs.HasKey(expKey)) {
						string exp = PlayerPrefs.GetString(expKey);
						string groupKey = "experiment-" + exp + "-group";
						if (PlayerPrefs.HasKey(groupKey)) {
							PlayerPrefs.DeleteKey(groupKey);
						}
						
						PlayerPrefs.DeleteKey(expKey);
					}
				}
			}
			
			Singleton<GameManager>.instance.Relaunch(false);
		}
		
		/// <summary>
		/// Rebuilds both experiment maps from prefs alone, skipping any CSV whose experiment or
		/// group key is missing or empty. expToNewUsersOnlyMap is left as it is.
		/// </summary>
		private void LoadExpDataFromPrefs() {
			EditorLog.Log ("Loading exp data from Prefs...");
			csvToExpMap = new Dictionary<string, string>();
			experimentToGroupMap = new Dictionary<string, string>();
			
			string csvString = PlayerPrefs.GetString(EXPERIMENT_CSVS);
			if (csvString != null && csvString.Length > 0) {
				EditorLog.Log("Found the following CSVs: " + csvString);
				string[] experimentCsvs = csvString.Split(',');
				for (int i = 0; i < experimentCsvs.Length; i++) {
					string csv = experimentCsvs[i];
					string exp = PlayerPrefs.GetString("csv-" + csv + "-experiment");
					if (exp == null || exp.Length == 0) {
						continue;
					}
					string group = PlayerPrefs.GetString("experiment-" + exp + "-group");
					if (group == null || group.Length == 0) {
						continue;
					}
					
					EditorLog.Log("For " + csv + " found exp " + exp + " in group " + group);
					csvToExpMap[csv] = exp;
					experimentToGroupMap[exp] = group;
				}
			}
		}

		#endregion
		
		/// <summary>
		/// Keeps up to four downloads in flight and finishes when every DownloadFile coroutine has
		/// decremented configFilesRemaining. downloadingFiles is the flag LoadingCoRoutine polls
		/// for the CSV step.
		/// </summary>
		private IEnumerator DownloadFiles(List<string> filesToDownload) {
			downloadingFiles = true;
			
			EditorLog.Log("Total of " + filesToDownload.Count + " files to be downloaded...");
			if (filesToDownload.Count > 0) {
				configFilesRemaining = filesToDownload.Count;
				
				for(int i = 0; i < filesToDownload.Count; i++) {
					StartCoroutine(DownloadFile(filesToDownload[i]));
					// The left side is the number of downloads in flight. With 10 files, after
					// starting file index 3 the value is 10 - 6 = 4, so the loop waits until one
					// download finishes and drops it to 3.
					while (configFilesRemaining - (filesToDownload.Count - i - 1) >= 4)  {
						yield return null;
					}
				}
				
				while (configFilesRemaining > 0) {
					yield return null;
				}
			}
			
			downloadingFiles = false;
			EditorLog.Log ("File downloading finished");
		}

		/// <summary>
		/// Downloads one URL into persistent storage under the URL's file name. It then treats the
		/// file as a bundle if its leading name matches a known bundle, and as a config file
		/// otherwise.
		/// </summary>
		private IEnumerator DownloadFile(string fileUrl) {
			string filename = Path.GetFileName(new Uri(fileUrl).AbsolutePath);
			EditorLog.Log("Downloading " + filename + "...");
			WWW www = new WWW(fileUrl);
			yield return www;
			if (www.error != null) {
				EditorLog.Log("Error downloading " + filename + ". " + www.error);
				// Any failed download or write sets manifestDownloadFailed, so
				// latestManifestsDownloaded ends up false even though the manifest itself arrived.
				manifestDownloadFailed = true;
            }
			else {
				try {
					File.WriteAllBytes(Application.persistentDataPath + Path.DirectorySeparatorChar + filename, www.bytes);
				} catch {
					EditorLog.Log("FAILED TO WRITE OUT FILE: " + fileUrl);
					manifestDownloadFailed = true;
				}

				// Takes the text before the first dash or dot: "units-prodstaging-5-X.csv" gives
				// "units".
				string csv = filename.Split('-','.')[0];
				if (fileToBundleMap != null && new List<string>(fileToBundleMap.Values).Contains(csv)) {
					// An already loaded copy of the bundle is unloaded first. Its assets stay
					// alive, but the new file can then load under the same bundle name.
					if (loadedBundles.ContainsKey(csv) && loadedBundles[csv] != null) {
						loadedBundles[csv].Unload(false);
						loadedBundles.Remove(csv);
					}
					
					// Prunes older files of this bundle while keeping the file just written.
					GetLatestVersionOfAssetBundle(csv, true, filename);
					StartCoroutine(LoadAssetBundleAsync(csv, Application.persistentDataPath + Path.DirectorySeparatorChar + filename));
					loadedBundles[csv] = null;
				}
				else {
					// Called only to delete older versions of this config file; the returned text
					// is not used.
					_GetLatestVersionOfConfigFile(csv, true);
				}
			}
			// Decremented on success and on failure alike, so DownloadFiles always finishes once
			// every started download has returned.
			configFilesRemaining--;
			EditorLog.Log("Finished downloading " + filename + ". " + configFilesRemaining + " files left");
		}
		
		/// <summary>
		/// Public form of the config lookup. Calling it before loaded is set only logs an error;
		/// the lookup still runs.
		/// </summary>
		public string GetLatestVersionOfConfigFile(string filename, bool deletePreviousVersions = false) {
			if (!loaded) {
				Debug.LogError("Attempting to find latest version of " + filename + " before loading has finished");
			}
			return _GetLatestVersionOfConfigFile(filename, deletePreviousVersions);
		}
		
		/// <summary>
		/// Returns the text of the newest downloaded copy of a config file, or the built-in "Data/"
		/// resource of the same name when none exists.
		/// </summary>
		private string _GetLatestVersionOfConfigFile(string filename, bool deletePreviousVersions = false) {
			// Normal files end with a timestamp-shaped suffix. Because its fields are zero-padded,
			// a plain string sort puts the newest file last.
			string searchPattern = filename + "-" + CONTENT_SCOPE + "-" + SCHEMA_VERSION + "-????-??-??T??-??-??";
			
			string exp = null;
			// Experiment variants are looked up by experiment and group name instead of by
			// timestamp, but only when the player has a group for that experiment.
			if (csvToExpMap != null && csvToExpMap.TryGetValue(filename, out exp)) {
				string group = string.Empty;
				if (experimentToGroupMap.TryGetValue(exp, out group)) {
					searchPattern = filename + "-" + CONTENT_SCOPE + "-" + SCHEMA_VERSION + "-" + exp + "-" + group;
				}
			}
            
			string[] files = Directory.GetFiles(Application.persistentDataPath + Path.DirectorySeparatorChar, searchPattern + "*"); //glob (*) for extension
			bool fileNotFound = (files.Length == 0);
			if (fileNotFound) {
				EditorLog.Log("Using local version of " + searchPattern);
				TextAsset file = Resources.Load<TextAsset>("Data/" + filename);
				if (file == null) {
					Debug.LogError("Cannot Locate File: " + filename);
				}
				return file.text;
			}
			
			EditorLog.Log("Found " + files.Length + " downloaded version(s) of " + filename + ": " + files[files.Length - 1]);
			// Sorted before the newest is chosen, because Directory.GetFiles returns files in no
			// guaranteed order.
			Array.Sort(files);
			string newestFile = files[files.Length - 1];
			
			if (deletePreviousVersions && files.Length > 1) {
				for (int i = 0; i < files.Length; i++) {
					// Only copies with the same extension as the newest are deleted, so a .json
					// and a .csv of the same name do not remove each other.
					if (files[i] != newestFile && Path.GetExtension(files[i]) == Path.GetExtension(newestFile)) {
						EditorLog.Log("Deleting old version: " + files[i]);
						File.Delete(files[i]);
					}
				}
			}
			
			return File.ReadAllText(newestFile);
		}
		
		/// <summary>
		/// Returns the full path of the newest downloaded bundle file whose name starts with the
		/// bundle name, or null if there is none. When asked to prune, it deletes every other match
		/// except keepFile.
		/// </summary>
		public string GetLatestVersionOfAssetBundle(string bundle, bool deletePreviousVersions = false, string keepFile = null) {
			string searchPattern = bundle + "-" + CONTENT_SCOPE + "-" + SCHEMA_VERSION;
			
			string[] files = Directory.GetFiles(Application.persistentDataPath + Path.DirectorySeparatorChar, searchPattern + "*"); //glob (*) for extension
			if (files.Length > 0) {
				EditorLog.Log("Found " + files.Length + " downloaded version(s) of " + bundle + ": " + files[files.Length - 1]);
				Array.Sort(files);
				string newestFile = files[files.Length - 1];
				
				if (deletePreviousVersions && files.Length > 0) {
					for (int i = 0; i < files.Length; i++) {
						// keepFile protects the file just downloaded even when another match sorts
						// after it.
						if (files[i] != newestFile && Path.GetFileName(files[i]) != keepFile) {
							EditorLog.Log("Deleting old version: " + files[i]);
							File.Delete(files[i]);
						}
					}
				}
				
				return newestFile;
			}
			return null;
		}

		/// <summary>
		/// Looks up the asset in three places. First the bundle its file name maps to, loading that
		/// bundle synchronously unless asyncLoadBundle is set. Then the configured fallback, taken
		/// as a sprite from SpriteManager or else from Resources. Finally Resources at the original
		/// path. Returns null only if all of them miss.
		/// </summary>
		public T LoadAsset<T>(string assetPath, bool unloadBundle = false, bool asyncLoadBundle = false) where T : UnityEngine.Object {
			T asset = null;
			string filename = Path.GetFileNameWithoutExtension(assetPath);
			string bundle;
			if (fileToBundleMap != null && fileToBundleMap.TryGetValue(filename, out bundle)) {
				AssetBundle assetBundle = null;
				// A key present with a null value means the bundle is still loading
				// asynchronously. No second load is started, and this call falls back.
				if (!loadedBundles.TryGetValue(bundle, out assetBundle)) {
					string bundleFilePath = GetLatestVersionOfAssetBundle(bundle);
					if (bundleFilePath != null) {
						if (!asyncLoadBundle) {
							loadedBundles[bundle] = assetBundle = AssetBundle.LoadFromFile(bundleFilePath);
						}
						else {
							StartCoroutine(LoadAssetBundleAsync(bundle, bundleFilePath));
							loadedBundles[bundle] = null;
						}
					}
				}
				if (assetBundle != null) {
					asset = assetBundle.LoadAsset<T>(filename);
					// Unload(false) frees the bundle file but keeps the asset just loaded. The
					// bundle is dropped from the cache, so the next request loads it again.
					if (unloadBundle) {
						assetBundle.Unload(false);
						loadedBundles.Remove(bundle);
					}
				}
				string fallbackAssetPath;

				if (asset == null && fileToFallbacksMap != null && fileToFallbacksMap.TryGetValue(filename, out fallbackAssetPath)) {
					if (typeof(T) == typeof(Sprite)) {
						asset =  Singleton<SpriteManager>.instance.GetSprite(Path.GetFileNameWithoutExtension(fallbackAssetPath)) as T;
					}else {
						asset = Resources.Load<T>(fallbackAssetPath);
					}
					
					EditorLog.Log("*****ASSET " + filename + " not found, falling back to " + fallbackAssetPath + ". Success: " + (asset != null));
				}
			}
			
			if (asset == null) {
				asset = Resources.Load<T>(assetPath);
			}
			
			return asset;
		}

		/// <summary>
		/// Same lookup order as LoadAsset, returning a pending request instead of the asset. A
		/// bundle that is still loading, or absent, goes to the fallback path when there is one,
		/// and otherwise to Resources at the original path. The unloadBundle argument is not used
		/// here.
		/// </summary>
		public AsyncAsset<T> LoadAssetAsync<T>(string assetPath, bool unloadBundle = false, bool asyncLoadBundle = false) where T : UnityEngine.Object {
			string filename = Path.GetFileNameWithoutExtension(assetPath);
			string bundle;
			if (fileToBundleMap != null && fileToBundleMap.TryGetValue(filename, out bundle)) {
				AssetBundle assetBundle = null;
				if (!loadedBundles.TryGetValue(bundle, out assetBundle)) {
					string bundleFilePath = GetLatestVersionOfAssetBundle(bundle);
					if (bundleFilePath != null) {
						if (!asyncLoadBundle) {
							loadedBundles[bundle] = assetBundle = AssetBundle.LoadFromFile(bundleFilePath);
						}
						else {
							StartCoroutine(LoadAssetBundleAsync(bundle, bundleFilePath));
							loadedBundles[bundle] = null;
						}
					}
				}
				if (assetBundle != null) {
					return new AsyncAsset<T>(assetBundle.LoadAssetAsync<T>(filename));
				}
				string fallbackAssetPath;
				if (fileToFallbacksMap != null && fileToFallbacksMap.TryGetValue(filename, out fallbackAssetPath)) {
					Debug.Log("*****ASSET " + filename + " not found, falling back to " + fallbackAssetPath);
					return new AsyncAsset<T>(Resources.LoadAsync<T>(fallbackAssetPath));
				}
			}
			return new AsyncAsset<T>(Resources.LoadAsync<T>(assetPath));
		}

		/// <summary>
		/// A bundle that fails to load leaves its null placeholder in place, so later lookups keep
		/// falling back until something else loads it.
		/// </summary>
		private IEnumerator LoadAssetBundleAsync(string bundle, string bundleFile) {
			AssetBundleCreateRequest abcr = AssetBundle.LoadFromFileAsync(bundleFile);
			yield return abcr;
			
			if (abcr.assetBundle != null) {
				loadedBundles[bundle] = abcr.assetBundle;
				if (OnAssetBundleLoaded != null) {
					OnAssetBundleLoaded(bundle);
				}
			}
		}

		/// <summary>
		/// Assets without a bundle mapping always count as downloaded. With requireBundleLoaded,
		/// the bundle must be fully loaded. Without it, a bundle file on disk or an entry in the
		/// cache, including a null placeholder, is enough.
		/// </summary>
		public bool IsAssetDownloaded(string assetPath, bool requireBundleLoaded = true) {
			string filename = Path.GetFileNameWithoutExtension(assetPath);
			string bundle;
			if (fileToBundleMap != null && fileToBundleMap.TryGetValue(filename, out bundle)) {
				if (requireBundleLoaded) {
					AssetBundle assetBundle;
					if (!loadedBundles.TryGetValue(bundle, out assetBundle) || assetBundle == null) {
						return false;
					}
				}
				if (!requireBundleLoaded && !loadedBundles.ContainsKey(bundle) && GetLatestVersionOfAssetBundle(bundle) == null) {
					return false;
				}
			}
			return true;
		}
        
		/// <summary>
		/// Unload(true) also destroys every asset loaded from those bundles. The dictionary entries
		/// themselves are left in place.
		/// </summary>
		public void UnloadAllAssetBundles() {
			Debug.Log("UNLOADING all asset bundles");
			
			if (loadedBundles == null) {
				return;
			}
			
			List<AssetBundle> bundles = new List<AssetBundle>(loadedBundles.Values);
			for (int i = 0; i < bundles.Count; i++) {
				if (bundles[i] != null) {
					bundles[i].Unload(true);
				}
			}
		}
        
		private void OnDestroy() {
			UnloadAllAssetBundles();
		}
		#endregion

		#region Player Data Handling

		/// <summary>
		/// Player data from the most recent login's combined info. It is not refreshed when
		/// SaveRemote writes.
		/// </summary>
		public Dictionary<string, UserDataRecord> playfabUserData;

		/// <summary>
		/// Writes the given keys to PlayFab user data. When clearAdminEdits is set, the
		/// "admin_edits" key is removed in the same request. The flag is cleared only on success,
		/// so a failed save retries the removal next time.
		/// </summary>
		public void SaveRemote(Dictionary<string, string> data, BackendCallback<bool> callback) {
			UpdateUserDataRequest dataRequest = new UpdateUserDataRequest();
			dataRequest.Data = data;
			if (clearAdminEdits) {
				dataRequest.KeysToRemove = new List<string>() { "admin_edits" };
			}
			PlayFabClientAPI.UpdateUserData(dataRequest, (UpdateUserDataResult result) => {
				EditorLog.Log("SAVED remote data.");
				clearAdminEdits = false;
				if (callback != null) {
					callback(true);
				}
			}, 	(PlayFabError error) => {
				EditorLog.Log("ERROR pushing remote savegame:");
				EditorLog.Log(error.ErrorMessage);
				if (callback != null) {
					callback(false);
				}
			});
		}

		/// <summary>
		/// Calls the "sendPushNotif" cloud script with the target ID, subject and message. The
		/// callback reports only whether the call went through, not what the script returned.
		/// </summary>
		public void PushNotify(string playerId, string subject, string message, BackendCallback<bool> callback) {
			ExecuteCloudScriptRequest notifyRequest = new ExecuteCloudScriptRequest() {
				FunctionName = "sendPushNotif",
				FunctionParameter = new Dictionary<string, string>() {{"Id", playerId}, {"Subject", subject}, {"Msg", message}}
			};
			
			PlayFabClientAPI.ExecuteCloudScript(notifyRequest, (ExecuteCloudScriptResult result) => {
				EditorLog.Log("Sent push notification");
				if (callback != null) {
					callback(true);
				}
			}, 	(PlayFabError error) => {
				EditorLog.Log("ERROR sending push notification:");
				EditorLog.Log(error.ErrorMessage);
				if (callback != null) {
					callback(false);
				}
			});
		}

		/// <summary>
		/// 22f formats as "22".
		/// </summary>
		public string GetVersion() {
			return GAME_VERSION.ToString();
		}

		public float GetVersionNumber() {
			return GAME_VERSION;
		}

		public Dictionary<string, string> publicInfo;

		/// <summary>
		/// Always keeps a private copy of the data. It is pushed as a public "publicInfo" user-data
		/// entry only when asked, when logged in, and at least 5 seconds after the previous push. A
		/// skipped push never invokes the callback.
		/// </summary>
		public void SetPublicInfo(Dictionary<string, string> publicInfo, bool push = false, BackendCallback<bool> callback = null) {
			this.publicInfo = new Dictionary<string, string>(publicInfo);
             
			if (push && loggedIn && Time.time > lastPublicInfoPush + 5f) {
				UpdateUserDataRequest dataRequest = new UpdateUserDataRequest();
				dataRequest.Data = new Dictionary<string, string>{{"publicInfo", PlayFabSimpleJson.SerializeObject(publicInfo)}}; 
				dataRequest.Permission = UserDataPermission.Public;
				lastPublicInfoPush = Time.time;
				PlayFabClientAPI.UpdateUserData(dataRequest, (UpdateUserDataResult result) => {
					EditorLog.Log("SAVED public data.");
					if (callback != null) {
						callback(true);
					}
				}, (PlayFabError error) => {
					EditorLog.Log("ERROR pushing public data:");
					EditorLog.Log(error.ErrorMessage);
					if (callback != null) {
						callback(false);
					}
				});
			}
		}

		/// <summary>
		/// Returns true when the cloud script produced no FunctionResult, after logging any script
		/// error, stack trace and script logs. It returns false whenever a result exists, even one
		/// the script meant as an error.
		/// </summary>
		public bool CheckCloudscriptError(string call, ExecuteCloudScriptResult csResult) {
			//Chicken out if unable to get a result because something went wrong
			if (csResult.FunctionResult == null) {
				EditorLog.Log("No result from " + call);
				
				if (csResult.Error != null) {
					EditorLog.Log(call + ": ScriptExecutionError: " + csResult.Error.Message);
					EditorLog.Log(csResult.Error.StackTrace);
				}
				
				if (csResult.Logs != null) {
					for (int i = 0; i < csResult.Logs.Count; i++) {
						EditorLog.Log(csResult.Logs[i].Level + ": " + csResult.Logs[i].Message);
					}
				}
				
				return true;
			}
			return false;
		}
		
		#endregion

		/// <summary>
		/// When not logged in it returns without calling the callback. On success it replaces the
		/// whole titleData dictionary.
		/// </summary>
		public void RefreshTitleData(System.Action<bool> callback = null) {
			if (!loggedIn) {
				return;
			}
			
			GetTitleDataRequest request = new GetTitleDataRequest();
			PlayFabClientAPI.GetTitleData(request, (GetTitleDataResult result) => {
				titleData = result.Data;
				EditorLog.Log("Refreshed title data:");
				if (callback != null) {
					callback(true);
				}
			}, (PlayFabError error) => {
				EditorLog.Log("ERROR refreshing title data:");
				EditorLog.Log(error.ErrorMessage);
				if (callback != null) {
					callback(false);
				}
			});
			GetManifestChangeList();
		}
		
		/// <summary>
		/// Reads the "news" title data as a JSON array and returns the texts of messages newer than
		/// the last seen time and not dated in the future. Messages for the other mobile platform
		/// are skipped. Text comes from the current language, or English when that is missing. With
		/// update set, each message's grants are applied and the last seen time moves forward;
		/// otherwise repeated calls return the same messages.
		/// </summary>
		public List<string> GetMessagesOfTheDay(bool update = false) {
			string messages = null;
			object obj = null;
			List<string> messagesList = new List<string>();
            
			string key = "news";
			if (!loggedIn || titleData == null || !titleData.TryGetValue(key, out messages) || string.IsNullOrEmpty(messages) || !PlayFabSimpleJson.TryDeserializeObject(messages, out obj)) {
				return messagesList;
			}
			
			// The last seen time is stored as an OLE Automation date in an achievement record. A
			// missing record reads as 0, which means 30 December 1899, so every message counts as
			// new.
			DateTime lastSeen = DateTime.FromOADate(Singleton<AchievementManager>.instance.GetRecord("motd_date"));
			
			JsonArray jsonMessages = obj as JsonArray;
			for (int i = 0; i < jsonMessages.Count; i++) {
				JsonObject jsonMessage = jsonMessages[i] as JsonObject;
				DateTime timestamp;
				// A message with a missing or unparseable "ts" is skipped entirely.
				if (jsonMessage.TryGetValue("ts", out obj) && DateTime.TryParse((string)obj, out timestamp) && timestamp > lastSeen && DateTime.Now >= timestamp) {
					if (jsonMessage.TryGetValue("platform", out obj)) {
						string platform = obj as string;
						if ((platform.Equals("android") && Application.platform != RuntimePlatform.Android) ||
						    (platform.Equals("ios") && Application.platform != RuntimePlatform.IPhonePlayer)) {
							continue;
						}
					}

					string langCode = "msg_" + LocalizationManager.CurrentLanguageCode;
					if (jsonMessage.TryGetValue(langCode, out obj) && !string.IsNullOrEmpty((string) obj)) {
						messagesList.Add((string)obj);
						
					}else if (jsonMessage.TryGetValue("msg_en", out obj) && !string.IsNullOrEmpty((string) obj)) {
						messagesList.Add((string)obj);
					}
					
					// Grants are added to inventory for each message returned, including one whose
					// text was empty in both languages.
					if (update) {
						if (jsonMessage.TryGetValue("grants", out obj)) {
							IDictionary<string, object> grants = obj as IDictionary<string, object>;
							List<string> keys = new List<string>(grants.Keys);
							for (int j = 0; j < keys.Count; j++) {
								string invItem = keys[j];
								double amount = Convert.ToDouble(grants[invItem]);
								Singleton<InventoryManager>.instance.ChangeInventory(invItem, amount, false);
							}
						}
						
						// Max keeps the stored time from moving backwards when an older message is
						// processed after a newer one.
						Singleton<AchievementManager>.instance.SetRecord("motd_date", Math.Max(lastSeen.ToOADate(), timestamp.ToOADate()));
					}
				} 
			}
			
			return messagesList;
		}

		#region Time

		public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		
		/// <summary>
		/// Shared by all PerformWithTimeout calls of one loading run. Each run gets a 10-second
		/// budget, and any time spent with holdTimeOut set is not counted.
		/// </summary>
		private bool loadingTimedOut = false;
		private bool holdTimeOut = false;
		private float loadingTimeElapsed = 0f;
		private const float maxLoadingTime = 10f;
		
		/// <summary>
		/// bootTime is the estimated wall-clock time at device boot. cachedDiff is the gap between
		/// the derived time and DateTime.Now at the last full computation. Both are cleared on
		/// resume.
		/// </summary>
		private DateTime? bootTime = null;
		private TimeSpan? cachedDiff = null;
		
		
		
		#region Cheats

		/// <summary>
		/// Minutes added to every GetTime result unless bypassCheat is set. Zero disables the
		/// shift.
		/// </summary>
		public static double timeCheatDiffMinutes { get; set; }
		
		#endregion Cheats
		
		/// <summary>
		/// Saves the boot estimate on pause. On resume both values are cleared, so the next GetTime
		/// reloads them from prefs, or from the device clock after a reboot.
		/// </summary>
		private void OnApplicationPause(bool paused) {
			if (paused) {
				SaveServerTime();
			}
			else {
				bootTime = null;
				cachedDiff = null;
			}
		}

		/// <summary>
		/// The boot time is the server time minus current uptime. If the server says 12:00:00 and
		/// the device has been up 3600 seconds, boot was 11:00:00, and at an uptime of 3700 GetTime
		/// returns 12:01:40 whatever the device clock shows.
		/// </summary>
		public void SetServerTime(string serverTimeStr) {
			DateTime serverTime;
			if (DateTime.TryParse(serverTimeStr, out serverTime)) {
				bootTime = serverTime.AddSeconds(-GetDeviceUptime());
				cachedDiff = serverTime.Subtract(DateTime.Now);
				SaveServerTime();
				EditorLog.Log("******Setting server time: " + bootTime.ToString() + " based on string " + serverTimeStr + " and uptime of " + GetDeviceUptime() + ". Cached diff: " + cachedDiff.Value.ToString());
			}
		}
		
		/// <summary>
		/// Stores the boot time as a UTC string together with the uptime at save. GetTime compares
		/// that uptime with the current one to tell whether the device has rebooted since.
		/// </summary>
		public void SaveServerTime() {
			if (bootTime != null) {
				PlayerPrefs.SetString("bootTime", bootTime.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
				PlayerPrefs.SetInt("upTime", (int)GetDeviceUptime());
				PlayerPrefs.Save();
			}
		}
		
		/// <summary>
		/// Seconds since 1970-01-01 UTC. For example, 86400 gives 1970-01-02.
		/// </summary>
		public static DateTime FromUnixTime(long unixTime) {
			return Epoch.AddSeconds(unixTime);
		}

		public static long ToUnixTime(DateTime date) {
			// Convert.ToInt64 rounds to the nearest whole second, with halves going to the even
			// value, rather than truncating.
			return Convert.ToInt64((date - Epoch).TotalSeconds);
		}
		
		/// <summary>
		/// In the editor, or with "ignoreHardwareClock" set, it returns the device clock. Otherwise
		/// the time is the boot time plus device uptime, which moving the device clock does not
		/// change. With cached set, it adds the last computed offset to the device clock instead of
		/// querying uptime again.
		/// </summary>
		public DateTime GetTime(bool utc = true, bool cached = false, bool bypassCheat = false) {
			if (!bypassCheat && timeCheatDiffMinutes != 0) {
				// Recurses once with bypassCheat set, so the shift is applied exactly once.
				return GetTime(utc, cached, true).AddMinutes(timeCheatDiffMinutes);
			}
			if (Application.isEditor || PlayerPrefs.GetInt("ignoreHardwareClock") == 1) {
				return utc ? DateTime.UtcNow : DateTime.Now;
			}
			
			if (bootTime == null) {
				EditorLog.Log("******Null boottime. Uptime: " + GetDeviceUptime() + " vs prev: " + PlayerPrefs.GetInt("upTime") + " PlayerPrefs: " + PlayerPrefs.GetString("bootTime"));
				DateTime timeFromPrefs;
				// The saved boot time is reused only if current uptime is at least the saved
				// uptime. A smaller uptime means the device rebooted, which makes the saved boot
				// time invalid.
				if (PlayerPrefs.HasKey("bootTime") && PlayerPrefs.HasKey("upTime") && DateTime.TryParse(PlayerPrefs.GetString("bootTime"), out timeFromPrefs) && GetDeviceUptime() >= PlayerPrefs.GetInt("upTime")) {
					EditorLog.Log("******Null boottime. Setting it based on prefs: " + timeFromPrefs.AddSeconds(GetDeviceUptime()).ToString());
					bootTime = timeFromPrefs;
				}
				else {
					// With no usable saved value, it falls back to the device clock minus uptime,
					// so results follow the device clock until SetServerTime is called.
					bootTime = DateTime.Now.AddSeconds(-GetDeviceUptime());
					EditorLog.Log("******Null boottime. Setting it based on device: " + bootTime.Value.AddSeconds(GetDeviceUptime()).ToString());
				}
			}
			
			if (cached && cachedDiff != null) {
				return (utc ? DateTime.UtcNow : DateTime.Now).Add(cachedDiff.Value);
			}
			
			// Each full computation refreshes cachedDiff for later calls that pass cached.
			DateTime time = bootTime.Value.AddSeconds(GetDeviceUptime());
			cachedDiff = time.Subtract(DateTime.Now);
			return utc ? time.ToUniversalTime() : time;
		}

		/// <summary>
		/// Created on first use and reused, so the Java class lookup happens once.
		/// </summary>
		AndroidJavaClass androidClass = null;
		
		/// <summary>
		/// Returns seconds since boot: from the native plugin on iPhone, and from Android's
		/// SystemClock.elapsedRealtime on other platforms. elapsedRealtime also counts time spent
		/// in deep sleep.
		/// </summary>
		private double GetDeviceUptime() {
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return deviceUptime();
			}
			if (androidClass == null) {
				AndroidJNI.AttachCurrentThread();
				androidClass = new AndroidJavaClass("android.os.SystemClock");
			}
			// elapsedRealtime is in milliseconds, so 3,600,000 becomes 3600 seconds.
			return androidClass.CallStatic<long>("elapsedRealtime") / (double) 1000;
		}
		#endregion
	}
}
