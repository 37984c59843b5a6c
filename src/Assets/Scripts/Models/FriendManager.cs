/*
 * Keeps the player's friend list for an idle game in step with PlayFab, where a cloud-script inbox
 * holds each friend's status, chats, tags and boost times, and the PlayFab friends list mirrors
 * accepted and Facebook-linked players. GetFriendData is the entry point: it loads the inbox into
 * allFriends, then merges the PlayFab friends list into it, then makes sure the player has a
 * friend code. Player actions such as sending or accepting boosts, or queueing friend requests,
 * only change local state and fill queues. BoostCoRoutine, started once by GameLoaded after login,
 * drains those queues frame by frame under per-queue delays and batch sizes. Listeners hear about
 * changes through OnFriendListUpdated and OnFriendInfoUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using IdleEngine.Models;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

namespace IdleEngine.Modules
{
    public class FriendManager : Singleton<FriendManager>
    {
        /// <summary>
        /// Category stamped on every boost created from a friend gift; GetBoostForFriend and
        /// GetTotalFriendBoosts use it to pick friend boosts out of BoostManager.
        /// </summary>
        private const string FRIEND_BOOST_CATEGORY = "friend_boost";

        /// <summary>
        /// Private and never assigned in this class, so it stays false and the extra logging it
        /// gates is off unless this default is changed.
        /// </summary>
        private bool debugLog;
        /// <summary>
        /// Caps allFriends. AddFriend refuses at 100 entries, BoostCoRoutine only sends queued
        /// requests while there are fewer than 99, and suggestion batches stop before the total
        /// would reach 100.
        /// </summary>
        public const int FRIENDS_MAX = 100;
        /// <summary>
        /// AcceptBoost only starts a new friend boost while NumActiveBoosts is below this. It
        /// records the acceptance either way.
        /// </summary>
        public const int BOOSTS_MAX = 10;
        /// <summary>
        /// Chat history kept per friend by SendChat; adding a sixth message drops the oldest one.
        /// </summary>
        private const int CHATS_MAX = 5;
        /// <summary>
        /// At most this many boosts go into one SendBoosts call. Reaching this queue size also
        /// sends at once, without waiting for BOOST_BATCH_DELAY.
        /// </summary>
        private const int MAX_BOOST_BATCH = 4;
        /// <summary>
        /// Reaching this many queued acceptances triggers AcceptBoosts without waiting for
        /// ACCEPT_BATCH_DELAY.
        /// </summary>
        private const int MAX_ACCEPT_BATCH = 3;
        /// <summary>
        /// Limits both how many suggested friends one FindSuggestedFriends call gets and how many
        /// friends one tag refresh covers.
        /// </summary>
        private const int MAX_SUGGEST_BATCH = 5;
        /// <summary>
        /// The delays below are in seconds and are compared with DateTime.UtcNow differences in
        /// BoostCoRoutine. The boost and accept delays are the minimum gap before the queue is
        /// checked again after a request has gone out.
        /// </summary>
        private const float BOOST_REQUEST_DELAY = 60;
        private const float ACCEPT_REQUEST_DELAY = 60;
        private const float REFRESH_REQUEST_DELAY = 3;
        /// <summary>
        /// A friend's tags are refreshed again only after this many seconds have passed since its
        /// refreshQueue timestamp.
        /// </summary>
        private const float MIN_REFRESH_DELAY = 600; // 10 minutes
        private const float FRIEND_REQUEST_DELAY = 1.5f;
        private const float AUTO_ACCEPT_FRIEND_REQUEST_DELAY = 1.5f;
        private const float SUGGEST_REQUEST_DELAY = 60;
        /// <summary>
        /// A partial boost batch is sent only after the queue has shown no growth for this many
        /// seconds.
        /// </summary>
        private const float BOOST_BATCH_DELAY = 3;
        private const float ACCEPT_BATCH_DELAY = 3;
        private const float SET_FRIEND_TAGS_DELAY = 3;

        /// <summary>
        /// PlayFab error codes compared with (int) error.Error. The first makes SetFriendCode retry
        /// with a new code, and the second makes GetFriendsList log out of Facebook and retry.
        /// </summary>
        private const int NAME_TAKEN_ERROR_CODE = 1009;
        private const int FRIENDS_LIST_RETRY_ERROR_CODE = 1143;

        /// <summary>
        /// Keys of the per-friend JSON object stored in each inbox entry's Value: status, the time
        /// they boosted, the time you boosted, the chat array and the tag array.
        /// </summary>
        private const string kStatus = "s";
        private const string kTheyBoosted = "b";
        private const string kYouBoosted = "y";
        private const string kChat = "c";
        private const string kTags = "t";

        /// <summary>
        /// Values of FriendData.status. UpdateFriendCount counts only vFriends, vSuggested marks
        /// Facebook players not yet requested, and vTheyAddedYouAutomatically entries are queued
        /// for auto-acceptance when the inbox loads.
        /// </summary>
        public const string vTheyRequested = "t";
        public const string vYouRequested = "y";
        public const string vFriends = "f";
        public const string vSuggested = "s";
        public const string vTheyAddedYouAutomatically = "a";

        /// <summary>
        /// OnFriendListUpdated gets true after a successful load or change and false after a failed
        /// one. OnFriendInfoUpdated gets one friend's id, or null when several friends may have
        /// changed.
        /// </summary>
        public BackendCallback<bool> OnFriendListUpdated;
        public FriendInfoUpdatedCallback OnFriendInfoUpdated;

        /// <summary>
        /// Keyed by PlayFab id. GetOrCreateInbox replaces the whole dictionary on each load, so
        /// anything added before a reload that the inbox does not contain is dropped.
        /// </summary>
        public Dictionary<string, FriendData> allFriends;
        /// <summary>
        /// The player's title display name, cached in PlayerPrefs under "friendCode".
        /// AddFriendByFriendCode looks other players up by this value.
        /// </summary>
        public string friendCode;
        public bool gameLoaded;
        /// <summary>
        /// Template copied for every accepted friend boost; its Constant also tells BoostManager
        /// where friend boosts live. It must be set before AcceptBoost, GetBoostForFriend or
        /// GetTotalFriendBoosts run.
        /// </summary>
        public Boost friendGiftBoost;
        /// <summary>
        /// Handle of the running BoostCoRoutine. While it is non-null, GameLoaded does not start a
        /// second loop.
        /// </summary>
        private Coroutine boostCoRot;

        public bool friendsLoaded;

        private string lastAddedFriendID;

        /// <summary>
        /// Set at the start of GetFriendData and compared with refreshInterval by Refresh. The
        /// MinValue start makes the first Refresh always reload.
        /// </summary>
        public DateTime lastRefresh = DateTime.MinValue;

        /// <summary>
        /// Seconds that must pass since lastRefresh before Refresh starts another reload.
        /// </summary>
        public double refreshInterval = 60;
        /// <summary>
        /// Friend id to the time you boosted them, waiting for BoostCoRoutine to send it. It is
        /// also refilled from the server's saved boostQueue data on each inbox load.
        /// </summary>
        public Dictionary<string, DateTime> boostQueue = new Dictionary<string, DateTime>();
        /// <summary>
        /// Only its count matters to BoostCoRoutine, as a trigger; AcceptBoosts reads the actual
        /// times from allFriends.
        /// </summary>
        public Dictionary<string, DateTime> acceptQueue = new Dictionary<string, DateTime>();
        /// <summary>
        /// Friend requests waiting to be sent, one every FRIEND_REQUEST_DELAY. As a HashSet it
        /// ignores adding the same FriendData object twice.
        /// </summary>
        public HashSet<FriendData> friendQueue = new HashSet<FriendData>();
        /// <summary>
        /// Friend id to the time its tags were last requested; it keeps a friend from being
        /// refreshed more often than MIN_REFRESH_DELAY.
        /// </summary>
        public Dictionary<string, DateTime> refreshQueue = new Dictionary<string, DateTime>();
        /// <summary>
        /// Filled by UpdateFriendsTags when a friend's tags changed; BoostCoRoutine sends one entry
        /// every SET_FRIEND_TAGS_DELAY.
        /// </summary>
        public List<SetFriendTagsRequest> setFriendTagsQueue = new List<SetFriendTagsRequest>();
        /// <summary>
        /// Facebook players waiting for FindSuggestedFriends when they are not auto-friended.
        /// </summary>
        public List<FriendData> suggestedFriendQueue = new List<FriendData>();
        /// <summary>
        /// Friends who added the player automatically, accepted one at a time by BoostCoRoutine.
        /// </summary>
        public List<FriendData> acceptFriendQueue = new List<FriendData>();
        public float friendGiftCooldown = 60 * 60 * 24; // 24 hours in seconds
        /// <summary>
        /// When true, Facebook players found in the PlayFab friends list go straight into
        /// friendQueue and are sent as automatic friendships. When false, they go to
        /// suggestedFriendQueue to be looked up and shown as suggestions.
        /// </summary>
        public bool autoFriendSuggestedFacebookUsers = true;

        public delegate void BackendCallback<T>(T obj);

        /// <summary>
        /// Calls base.Awake first, then reads the cached friend code, hooks Facebook login to
        /// reload the friends list, and initialises the Facebook SDK if it is not yet initialised.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            runningMateID = null;
            // PlayerPrefs returns an empty string when no code is cached, and GetFriendData then
            // asks the server for a code.
            friendCode = PlayerPrefs.GetString("friendCode");
            allFriends = new Dictionary<string, FriendData>();

            // Each Facebook login reloads the PlayFab friends list so Facebook friends are
            // included. No callback is passed, because listeners hear the result through
            // OnFriendListUpdated.
            Singleton<FacebookManager>.instance.OnFacebookLogin += () => {
                GetFriendsList(null);
            };

            // The first Init callback logs the app activation event only when initialisation
            // actually succeeded.
            if ( !FB.IsInitialized ) {
                FB.Init(
                    delegate {
                        if ( FB.IsInitialized ) {
                            FB.ActivateApp();
                        } else {
                            EditorLog.Log("Failed to Initialize the Facebook SDK");
                        }
                    }, 
                    delegate(bool isUnityShown) {
                        // The hide-Unity callback pauses the game by setting Time.timeScale to 0
                        // while the Facebook UI covers Unity, and sets it back to 1 when Unity is
                        // shown again.
                        if ( !isUnityShown ) {
                            Time.timeScale = 0;
                        } else {
                            Time.timeScale = 1;
                        }
                    }
                );
            } else {
                // Already initialized, signal an app activation App Event
                FB.ActivateApp();
            }
        }

        /// <summary>
        /// Counts entries whose status is vFriends and records the count as the num_friends
        /// achievement value. For example, three entries with vFriends and one with vTheyRequested
        /// record 3.
        /// </summary>
        private void UpdateFriendCount()
        {
            // Guard against doing this before loading, which can come up when tags are updated before the load is done
            if ( !Singleton<BackendManager>.instance.loaded ) {
                return;
            }
            var numFriends = allFriends.Count(kvp => kvp.Value.status == vFriends);
            Singleton<AchievementManager>.instance.SetRecord("num_friends", numFriends);
        }

        /// <summary>
        /// Endless loop that yields once per frame. Each step compares UtcNow with its own
        /// last-request time, and all of these start at MinValue, so every step may run on the
        /// first frame. The times are locals, so they reset if the coroutine is ever started again.
        /// </summary>
        private IEnumerator BoostCoRoutine()
        {
            DateTime lastBoostRequest = DateTime.MinValue;
            DateTime lastAcceptRequest = DateTime.MinValue;
            DateTime lastFriendRequest = DateTime.MinValue;
            DateTime lastRefreshRequest = DateTime.MinValue;
            DateTime lastSetTagsRequest = DateTime.MinValue;
            DateTime lastSuggestRequest = DateTime.MinValue;
            DateTime lastAutoAcceptRequest = DateTime.MinValue;
            DateTime lastBoostMade = DateTime.MinValue;
            DateTime lastAcceptMade = DateTime.MinValue;
            int lastBoostSize = 0;
            int lastAcceptSize = 0;

            while ( true ) {
                // Sending boosts
                if ( DateTime.UtcNow.Subtract(lastBoostRequest).TotalSeconds >= BOOST_REQUEST_DELAY ) {
                    // Until a boost request goes out, this block runs every frame and watches the
                    // queue grow. lastBoostSize holds the previous count, so any rise resets
                    // lastBoostMade. Example: boosts queued at t=0 and t=1 are sent at about t=4,
                    // three seconds after the last growth. A fourth queued boost sends at once.
                    // After a send, the block is skipped for 60 seconds.
                    int size = boostQueue.Count;
                    int sizeDiff = size - lastBoostSize;
                    // check whether a boost was made
                    if ( sizeDiff > 0 ) {
                        lastBoostMade = DateTime.UtcNow;
                    }
                    // make a request if the max batch size has been met, or in a batch delay award if there is anything in the queue
                    if ( size >= MAX_BOOST_BATCH || (size > 0 && DateTime.UtcNow.Subtract(lastBoostMade).TotalSeconds >= BOOST_BATCH_DELAY) ) {
                        // Only the first four keys are moved into queueFriends and removed from
                        // boostQueue, with size reduced for each. The rest are copied into
                        // friendIds and stay queued. Example: six queued boosts send four, leave
                        // two, and set lastBoostSize to 2.
                        Dictionary<string, string> queueFriends = new Dictionary<string, string>();
                        Dictionary<string, string> friendIds = new Dictionary<string, string>();
                        List<string> keys = new List<string>(boostQueue.Keys);

                        for ( int i = 0; i < keys.Count; i++ ) {
                            var friendId = keys[i];
                            if ( queueFriends.Count < MAX_BOOST_BATCH ) {
                                queueFriends[friendId] = boostQueue[friendId].ToString("yyyy-MM-ddTHH:mm:ssZ");
                                boostQueue.Remove(friendId);
                                size--;
                            } else {
                                friendIds[friendId] = boostQueue[friendId].ToString("yyyy-MM-ddTHH:mm:ssZ");
                            }
                        }
                        // The dictionary of entries still left in boostQueue goes in as the first
                        // argument, which SendBoosts stores under the boostQueue user-data key.
                        // The batch just removed goes in second.
                        SendBoosts(friendIds, queueFriends, null);
                        lastBoostRequest = DateTime.UtcNow;
                    }
                    lastBoostSize = size;
                }

                // Accepting boosts
                if ( DateTime.UtcNow.Subtract(lastAcceptRequest).TotalSeconds >= ACCEPT_REQUEST_DELAY ) {
                    // Uses the same growth and batch rule as boosts, with the accept constants.
                    // The queue only acts as a trigger: it is emptied, and AcceptBoosts uploads
                    // every friend's boostAccepted time.
                    int size = acceptQueue.Count;
                    int sizeDiff = size - lastAcceptSize;
                    // check whether a boost was accepted
                    if ( sizeDiff > 0 ) {
                        lastAcceptMade = DateTime.UtcNow;
                    }

                    if ( size >= MAX_ACCEPT_BATCH || (size > 0 && DateTime.UtcNow.Subtract(lastAcceptMade).TotalSeconds >= ACCEPT_BATCH_DELAY) ) {
                        acceptQueue.Clear();
                        size = 0;
                        AcceptBoosts(null);
                        lastAcceptRequest = DateTime.UtcNow;
                    }
                    lastAcceptSize = size;
                }

                // Refreshing tags
                if ( DateTime.UtcNow.Subtract(lastRefreshRequest).TotalSeconds >= REFRESH_REQUEST_DELAY ) {
                    // Picks up to five vFriends entries, in dictionary order, that were never
                    // refreshed or were refreshed more than 600 seconds ago. lastRefreshRequest
                    // only moves when something was picked, so the scan repeats every frame while
                    // nothing is due.
                    List<string> keys = new List<string>(allFriends.Keys);
                    var refreshes = new List<string>();
                    for ( int i = 0; i < keys.Count; i++ ) {
                        if ( allFriends[keys[i]].status != vFriends ) { // This is the only status where the friend's tags could change while sitting in the queue
                            continue;
                        }
                        DateTime lastCheck;
                        if ( !refreshQueue.TryGetValue(keys[i], out lastCheck) ) {
                            refreshes.Add(keys[i]);
                        } else if ( DateTime.UtcNow.Subtract(lastCheck).TotalSeconds > MIN_REFRESH_DELAY ) {
                            refreshes.Add(keys[i]);
                        }
                        if ( refreshes.Count >= MAX_SUGGEST_BATCH ) {
                            break;
                        }
                    }
                    if ( refreshes.Count > 0 ) {
                        lastRefreshRequest = DateTime.UtcNow;
                        for ( int i = 0; i < refreshes.Count; i++ ) {
                            // Timestamps are written before the request is made, so a picked
                            // friend is skipped for the next 600 seconds even if the call fails.
                            refreshQueue[refreshes[i]] = lastRefreshRequest;
                        }
                        UpdateFriendsTags(refreshes, null);
                    }
                }
                
                // Sends at most one queued SetFriendTags request every three seconds, in queue
                // order.
                if ( setFriendTagsQueue.Count > 0 ) {
                    if ( DateTime.UtcNow.Subtract(lastSetTagsRequest).TotalSeconds >= SET_FRIEND_TAGS_DELAY ) {
                        SetFriendTagsRequest tagRequest = setFriendTagsQueue.Pop(0);
                        SetFriendTags(tagRequest);
                        lastSetTagsRequest = DateTime.UtcNow;
                    }
                }

                // Adding friends
                if ( DateTime.UtcNow.Subtract(lastFriendRequest).TotalSeconds >= FRIEND_REQUEST_DELAY && friendQueue.Count > 0 && allFriends.Count < FRIENDS_MAX - 1 ) {
                    // Runs every 1.5 seconds while allFriends has fewer than 99 entries. A HashSet
                    // has no index, so copying it to a list takes whichever element it enumerates
                    // first. Friends with a Facebook id are sent as automatic friendships when
                    // autoFriendSuggestedFacebookUsers is set.
                    FriendData friend = new List<FriendData>(friendQueue)[0];
                    friendQueue.Remove(friend);
                    bool autoFriend = autoFriendSuggestedFacebookUsers && friend.GetFacebookId() != null;
                    AddFriend(friend, null, autoFriend);
                    lastFriendRequest = DateTime.UtcNow;
                }

                // Auto accepting friend requests
                if ( DateTime.UtcNow.Subtract(lastAutoAcceptRequest).TotalSeconds >= AUTO_ACCEPT_FRIEND_REQUEST_DELAY && acceptFriendQueue.Count > 0 ) {
                    // Accepts one friend who added the player automatically every 1.5 seconds. A
                    // failure is only logged, and the friend is not put back in the queue.
                    FriendData friend = acceptFriendQueue.Pop(0);
                    AcceptFriend(friend.friendId, delegate(bool success) {
                        if ( !success ) {
                            EditorLog.Log("Unable to accept friend request from recommended friend");
                        }
                    });
                    lastAutoAcceptRequest = DateTime.UtcNow;
                }

                // Suggesting facebook friends
                if ( DateTime.UtcNow.Subtract(lastSuggestRequest).TotalSeconds >= SUGGEST_REQUEST_DELAY && suggestedFriendQueue.Count > 0 && allFriends.Count < FRIENDS_MAX ) {
                    // Runs every 60 seconds and takes up to five queued suggestions, stopping
                    // early so allFriends plus the batch stays below 100. Example: with 97 friends
                    // and 8 queued, the loop stops after 3, and those 3 are removed from the front
                    // of the queue.
                    List<FriendData> suggestedFriends = new List<FriendData>();
                    for ( int i = 0; i < MAX_SUGGEST_BATCH && i < suggestedFriendQueue.Count && allFriends.Count + suggestedFriends.Count < FRIENDS_MAX; i++ ) {
                        suggestedFriends.Add(suggestedFriendQueue[i]);
                    }
                    if ( suggestedFriends.Count > 0 ) {
                        // Remove them from the queue
                        suggestedFriendQueue.RemoveRange(0, suggestedFriends.Count);
                        FindSuggestedFriends(suggestedFriends, null);
                        lastSuggestRequest = DateTime.UtcNow;
                    }
                }
                
                yield return null;
            }
        }

        /// <summary>
        /// Starts the loop only when already logged in, and at most once. If login is not done yet,
        /// gameLoaded stays true, and GetFriendData calls this again on a later load.
        /// </summary>
        public void GameLoaded()
        {
            gameLoaded = true;
            if ( Singleton<BackendManager>.instance.loggedIn ) {
                if ( boostCoRot == null ) {
                    boostCoRot = StartCoroutine(BoostCoRoutine());
                }
                UpdateFriendCount(); // Guard is built-in
            }
        }

        // Manage game state stuff

        public bool Refresh()
        {
            // Reloads only if more than refreshInterval seconds have passed. GetFriendData sets
            // lastRefresh before any request, so a second call within 60 seconds returns false
            // even while the first load is still pending or after it failed.
            if ( DateTime.UtcNow.Subtract(lastRefresh).TotalSeconds > refreshInterval ) {
                if ( debugLog ) {
                    EditorLog.Log("Refreshing friend data");
                }
                GetFriendData(null);
                return true;
            }
            return false;
        }

        public string runningMateID { get; protected set; }

        /// <summary>
        /// True when this friend has boosted the player and no friend boost for this id is running
        /// in BoostManager. friendId must be a key of allFriends, because the Dictionary indexer
        /// throws otherwise.
        /// </summary>
        public bool BoostAvailable(string friendId)
        {
            FriendData friend = allFriends[friendId];

            return friend.TheyBoosted() && GetBoostForFriend(friend.friendId) == null;
        }

        /// <summary>
        /// Counts friends whose TheyBoostedRemaining() is above zero, not boosts actually running
        /// in BoostManager.
        /// </summary>
        public int NumActiveBoosts()
        {
            int n = 0;
            List<FriendData> activeFriends = new List<FriendData>(allFriends.Values);
            for ( int i = 0; i < activeFriends.Count; i++ ) {
                if ( activeFriends[i].TheyBoostedRemaining() > 0 ) {
                    n++;
                }
            }
            if ( debugLog ) {
                EditorLog.Log("Total of " + n + " active boosts");
            }
            return n;
        }

        /// <summary>
        /// The boost is a copy of friendGiftBoost tagged with the friend category and the friend's
        /// id and kept through prestige. With ten or more already active, no boost starts, but the
        /// acceptance time is still recorded and queued, so it is uploaded all the same.
        /// </summary>
        public void AcceptBoost(string friendId)
        {
            if ( NumActiveBoosts() < BOOSTS_MAX ) {
                // create the booooooost
                Boost boost = new Boost(friendGiftBoost);
                boost.Category = FRIEND_BOOST_CATEGORY;
                boost.Identifier = friendId;
                boost.ClearOnPrestige = false;
                Singleton<BoostManager>.instance.RunBoost(boost, true); // true = skip amount check
            }
            allFriends[friendId].boostAccepted = DateTime.UtcNow;
            acceptQueue[friendId] = DateTime.UtcNow;
            if ( OnFriendInfoUpdated != null ) {
                OnFriendInfoUpdated(friendId);
            }
        }

        /// <summary>
        /// Only changes local state: it stamps youBoosted and queues the friend for BoostCoRoutine.
        /// Calling it again before the batch is sent overwrites the queued time instead of adding a
        /// second entry.
        /// </summary>
        public void SendBoostToFriend(string friendId)
        {
            allFriends[friendId].youBoosted = DateTime.UtcNow;
            boostQueue[friendId] = DateTime.UtcNow;
            if ( OnFriendInfoUpdated != null ) {
                OnFriendInfoUpdated(friendId);
            }
        }

        /// <summary>
        /// Looks the boost up by friend category, friend id and friendGiftBoost's constant. It
        /// returns null when none is running, which BoostAvailable depends on.
        /// </summary>
        public Boost GetBoostForFriend(string friendId)
        {
            return Singleton<BoostManager>.instance.GetRunningBoost(FRIEND_BOOST_CATEGORY, friendId, friendGiftBoost.Constant);
        }

        /// <summary>
        /// Sums Amount over the boosts under friendGiftBoost's constant whose category is
        /// friend_boost, ignoring other categories on the same constant. Example: friend boosts of
        /// 0.1 and 0.2 plus another category's 0.5 give 0.3.
        /// </summary>
        public double GetTotalFriendBoosts()
        {
            double totalBoosts = 0;
            List<Boost> boosts = Singleton<BoostManager>.instance.GetConstant(friendGiftBoost.Constant).Boosts;
            for ( int i = 0; i < boosts.Count; i++ ) {
                if ( boosts[i].Category.Equals(FRIEND_BOOST_CATEGORY) ) {
                    totalBoosts += boosts[i].Amount;
                }
            }
            return totalBoosts;
        }

        /// <summary>
        /// Marks the friend as requested at once so the list shows it as pending, then leaves the
        /// send to BoostCoRoutine. Analytics fire only for Facebook-suggested friends, and that
        /// check must run before status is overwritten.
        /// </summary>
        public void QueueAddFriend(FriendData friend)
        {
            if ( friend.status == vSuggested ) {
                // It's an F.B. suggested friend
                Singleton<AppsFlyerManager>.instance.TrackEvent("af_invite", new Dictionary<string, string> {{"af_description", "facebook-invite-sent"}});
                Singleton<AnalyticsManager>.instance.TagEvent("Friend Request Sent", new Dictionary<string, object>() { { "Type", "FB Suggested" } });
            }
            friend.status = vYouRequested;
            friendQueue.Add(friend);

            if ( OnFriendListUpdated != null ) {
                OnFriendListUpdated(true);
            }
        }

        /** API Calls **/

        public void GetFriendData(BackendCallback<bool> callback)
        {
            // Chains three calls, each started only after the previous one succeeds: inbox,
            // friends list, then friend code if none is cached. callback gets false on the first
            // failure. The inbox must come first, because GetFriendsList matches PlayFab friends
            // against allFriends.
            lastRefresh = DateTime.UtcNow;

            // Lets the loop start on a later load when the game finished loading before login was
            // complete.
            if ( gameLoaded ) {
                GameLoaded();
            }
            
            GetOrCreateInbox(delegate(bool result) {
                if ( result ) {
                    GetFriendsList(delegate(bool result2) {
                        if ( result2 ) {
                            if ( string.IsNullOrEmpty(Singleton<FriendManager>.instance.friendCode) ) {
                                GetOrSetFriendCode(delegate(bool result3) {
                                    if ( callback != null ) {
                                        callback(result3);
                                    }
                                });
                            } else if ( callback != null ) {
                                callback(true);
                            }
                        } else {
                            if ( callback != null ) {
                                callback(false);
                            }
                        }
                    });
                } else {
                    if ( callback != null ) {
                        callback(false);
                    }
                }
            });
        }

        /// <summary>
        /// Runs the getFriendData cloud script, whose result holds the inbox, the saved friend data
        /// and the server time. allFriends is rebuilt from the inbox, then pending boost,
        /// acceptance and refresh times are restored. A cloud-script error reported by
        /// CheckCloudscriptError gives callback false without touching allFriends.
        /// </summary>
        private void GetOrCreateInbox(BackendCallback<bool> callback)
        {
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { FunctionName = "getFriendData" };
            PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult csResult) {
                if ( Singleton<BackendManager>.instance.CheckCloudscriptError("get_friend_data", csResult) ) {
                    if ( callback != null ) {
                        callback(false);
                    }
                    return;
                }
                EditorLog.Log("Successfully loaded inbox/data");
                // Replaced before parsing, so a friend missing from the inbox disappears locally.
                allFriends = new Dictionary<string, FriendData>();

                var response = csResult.FunctionResult as JsonObject;

                var inbox = response["inbox"] as JsonObject;
                var friendData = response["friendData"] as JsonObject;
                var strTime = response["time"] as string;
                Singleton<BackendManager>.instance.SetServerTime(strTime);
                
                // This section is a bit weird/clunky since we send the inbox as a dictionary of key/values instead of an array
                List<string> keys = new List<string>(inbox.Keys);
                for ( int i = 0; i < keys.Count; i++ ) {
                    var key = keys[i];
                    var val = inbox[key] as JsonObject;
                    // Each inbox entry's key is the friend's id, and its Value is a JSON string
                    // that needs a second deserialize to reach the per-friend keys.
                    var friendInfo = JsonWrapper.DeserializeObject(val["Value"] as string) as JsonObject;
                    // Missing boost times leave these raw values null, and they reach FriendData
                    // as null strings.
                    friendInfo.TryGetValue(kYouBoosted, out object youBoostedRaw);
                    friendInfo.TryGetValue(kTheyBoosted, out object theyBoostedRaw);

                    List<FriendChatMessage> messages = new List<FriendChatMessage>();
                    if ( friendInfo.ContainsKey(kChat) ) {
                        var chats = friendInfo[kChat] as JsonArray;
                        for ( int j = 0; j < chats.Count; j++ ) {
                            FriendChatMessage message = new FriendChatMessage(chats[j] as JsonObject);
                            messages.Add(message);
                        }
                    }

                    // Stays null when the entry has no tag array. Tags such as "level=12" become
                    // the pair level and 12 through ProcessFriendTags.
                    Dictionary<string, string> newTags = null;
                    
                    if ( friendInfo.ContainsKey(kTags) ) {
                        List<string> tagList = new List<string>();
                        var retTags = friendInfo[kTags] as JsonArray;
                        for ( int j = 0; j < retTags.Count; j++ ) {
                            tagList.Add(retTags[j] as string);
                        }
                        newTags = ProcessFriendTags(tagList);
                    }

                    FriendData friend = new FriendData(key, null, friendInfo[kStatus] as string, messages, newTags, (string) youBoostedRaw, (string) theyBoostedRaw);

                    allFriends[key] = friend;

                    // Friends who added the player automatically are queued for BoostCoRoutine to
                    // accept.
                    if ( friend.status == vTheyAddedYouAutomatically ) {
                        EditorLog.Log("Adding to accept queue");
                        acceptFriendQueue.Add(friend);
                    }
                }
                UpdateFriendCount();

                // This handles loading in for failed/backend-down requests
                if ( Facebook.Unity.Utilities.TryGetValue(friendData, "boostQueue", out JsonObject boostQueueB) ) {
                    // The saved boostQueue value written by SendBoosts is a JSON string of id to
                    // time. Only entries that parse and belong to a friend just loaded are
                    // restored, both into boostQueue and the friend's youBoosted, converted to
                    // UTC.
                    boostQueueB = JsonWrapper.DeserializeObject(boostQueueB["Value"] as string) as JsonObject;
                    List<string> boostQueueKeys = new List<string>(boostQueueB.Keys);
                    for ( int i = 0; i < boostQueueKeys.Count; i++ ) {
                        var idKey = boostQueueKeys[i];
                        if ( DateTime.TryParse(boostQueueB[idKey] as string, out DateTime boostTime) && allFriends.TryGetValue(idKey, out FriendData friend) ) {
                            boostQueue[idKey] = boostTime.ToUniversalTime();
                            friend.youBoosted = boostTime.ToUniversalTime();
                        }
                    }
                }

                // Acceptance times saved by AcceptBoosts restore each friend's boostAccepted. They
                // are not put back into acceptQueue.
                if ( Facebook.Unity.Utilities.TryGetValue(friendData, "acceptQueue", out JsonObject acceptQueueB) ) {
                    acceptQueueB = JsonWrapper.DeserializeObject(acceptQueueB["Value"] as string) as JsonObject;
                    List<string> acceptQueueKeys = new List<string>(acceptQueueB.Keys);
                    for ( int i = 0; i < acceptQueueKeys.Count; i++ ) {
                        var idKey = acceptQueueKeys[i];
                        if ( DateTime.TryParse(acceptQueueB[idKey] as string, out DateTime boostTime) && allFriends.TryGetValue(idKey, out FriendData friend) ) {
                            friend.boostAccepted = boostTime.ToUniversalTime();
                        }
                    }
                }

                // Restores refreshQueue for loaded friends, so friends refreshed shortly before
                // are not refreshed again right after the load.
                if ( Facebook.Unity.Utilities.TryGetValue(friendData, "refreshQueue", out JsonObject refreshQueueB) ) {
                    refreshQueueB = JsonWrapper.DeserializeObject(refreshQueueB["Value"] as string) as JsonObject;
                    List<string> refreshQueueKeys = new List<string>(refreshQueueB.Keys);
                    for ( int i = 0; i < refreshQueueKeys.Count; i++ ) {
                        var idKey = refreshQueueKeys[i];
                        if ( DateTime.TryParse(refreshQueueB[idKey] as string, out DateTime refreshTime) && allFriends.TryGetValue(idKey, out FriendData friend) ) {
                            refreshQueue[idKey] = refreshTime.ToUniversalTime();
                        }
                    }
                }

                if ( callback != null ) {
                    callback(true);
                }
            }, 
            delegate (PlayFabError error) {
                EditorLog.Log("ERROR in getFriendData: " + error.ErrorMessage);
                if ( callback != null ) {
                    callback(false);
                }
            });
        }

        /// <summary>
        /// Merges the PlayFab friends list into allFriends and asks for Facebook friends only while
        /// Facebook is logged in. Each PlayFab friend either updates a known entry, becomes a
        /// suggestion, or is removed from PlayFab.
        /// </summary>
        private void GetFriendsList(BackendCallback<bool> callback)
        {
            PlayFabClientAPI.GetFriendsList(
                new GetFriendsListRequest { IncludeFacebookFriends = FB.IsLoggedIn }, 
                delegate(GetFriendsListResult result) {
                    EditorLog.Log("Loaded friends list. Player has " + result.Friends.Count + " friends");
                    List<FriendInfo> friends = result.Friends;
                    var suggestedFriends = new List<FriendData>();
                    for ( int i = 0; i < friends.Count; i++ ) {
                        FriendInfo friend = friends[i];
                        // For a friend known from the inbox, PlayFab info is attached and tags are
                        // replaced only when PlayFab has some, so empty PlayFab tags keep the
                        // inbox tags.
                        if ( allFriends.ContainsKey(friend.FriendPlayFabId) ) {
                            FriendData fd = allFriends[friend.FriendPlayFabId];
                            fd.friendInfo = friend;
                            if ( friend.Tags != null && friend.Tags.Count > 0 ) {
                                allFriends[friend.FriendPlayFabId].tags = ProcessFriendTags(friend.Tags);
                            }
                        } else if ( friend.FacebookInfo != null && !String.IsNullOrEmpty(friend.FacebookInfo.FacebookId) ) {
                            // Suggested friend
                            //  We only suggest friends that we don't already have information for from the game, and that we've never suggested before
                            var suggested = PlayerPrefs.GetInt("suggested-friend-" + friend.FriendPlayFabId) == 1;
                            // RemoveFriend sets this PlayerPrefs flag when a suggestion is
                            // dismissed, so that player is never suggested again. GetInt returns 0
                            // while the flag is unset.
                            if ( !suggested ) {
                                FriendData fd = new FriendData(friend.FriendPlayFabId, friend, vSuggested, null, null, null, null);
                                fd.SetTag("facebookId", friend.FacebookInfo.FacebookId);
                                fd.SetTag("facebookName", friend.FacebookInfo.FullName);
                                suggestedFriends.Add(fd);
                            }
                        } else {
                            // We're friends through PlayFab, but the player doesn't have info for this friend, and isn't able to resolve them as a F.B. user
                            RemoveFriendRequest remove = new RemoveFriendRequest();
                            remove.FriendPlayFabId = friend.FriendPlayFabId;
                            PlayFabClientAPI.RemoveFriend(
                                remove, 
                                delegate(RemoveFriendResult result2) {
                                    EditorLog.Log("Successfully removed unfriended friend");
                                }, 
                                delegate(PlayFabError error) {
                                    EditorLog.Log("ERROR removing friend: " + error.ErrorMessage);
                                });
                        }
                    }

                    // Depending on autoFriendSuggestedFacebookUsers, suggestions go straight to
                    // the friend-request queue or to the lookup queue. The analytics events count
                    // the whole batch once.
                    if ( suggestedFriends.Count > 0 ) {
                        if ( autoFriendSuggestedFacebookUsers ) {
                            friendQueue.UnionWith(suggestedFriends);
                        } else {
                            suggestedFriendQueue.AddRange(suggestedFriends);
                        }
                        Singleton<AppsFlyerManager>.instance.TrackEvent("af_invite", new Dictionary<string, string> {{"af_description", "facebook-received"}});
                        Singleton<AnalyticsManager>.instance.TagEvent("Friend Request Sent", new Dictionary<string, object>() { { "Type", "FB Autoadd" }, { "Count", suggestedFriends.Count } });
                    }

                    // Runs after the merge so profile photos can be loaded for the friends now
                    // known. friendsLoaded is set before the callbacks run.
                    Singleton<FacebookManager>.instance.LoadProfilePhotos();
                    friendsLoaded = true;

                    if ( callback != null ) {
                        callback(true);
                    }
                    if ( OnFriendListUpdated != null ) {
                        OnFriendListUpdated(true);
                    }
                    UpdateFriendCount();
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR loading friends list: " + error.ErrorMessage);
                    // The retry rebuilds the request, so IncludeFacebookFriends reflects the login
                    // state after LogOut. This branch only repeats while FB.IsLoggedIn stays true.
                    if ( (int) error.Error == FRIENDS_LIST_RETRY_ERROR_CODE && FB.IsLoggedIn ) {
                        FB.LogOut();
                        GetFriendsList(callback); // Try again loading the friend list, this time with Facebook logged out
                    } else {
                        if ( callback != null ) {
                            callback(false);
                        }
                        if ( OnFriendListUpdated != null ) {
                            OnFriendListUpdated(false);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// The friend code is the account's title display name. If the account has none,
        /// SetFriendCode creates one. A found code is cached in PlayerPrefs so Awake can read it
        /// without the network.
        /// </summary>
        private void GetOrSetFriendCode(BackendCallback<bool> callback)
        {
            var request = new GetAccountInfoRequest();

            PlayFabClientAPI.GetAccountInfo(
                request, 
                delegate(GetAccountInfoResult result) { 
                    var account = result.AccountInfo;
                    friendCode = account.TitleInfo.DisplayName;
                    if ( friendCode != null ) {
                        EditorLog.Log("Successfully got friend code");
                        PlayerPrefs.SetString("friendCode", this.friendCode);
                        PlayerPrefs.Save();
                        if ( callback != null ) {
                            callback(true);
                        }
                    } else {
                        SetFriendCode(callback);
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR getting account info: " + error.ErrorMessage);
                    if ( callback != null ) {
                        callback(false);
                    }
                });
        }

        /// <summary>
        /// Sets a random 7-character base-36 code as the display name. When the name is taken it
        /// retries with a fresh code while tries is above zero. With the default of 2 that allows
        /// three attempts, and the third failure reports false. Other errors fail at once.
        /// </summary>
        private void SetFriendCode(BackendCallback<bool> callback, int tries = 2)
        {
            var newFriendCode = RandomIdGenerator.GetBase36(7);

            UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest();
            request.DisplayName = newFriendCode;

            PlayFabClientAPI.UpdateUserTitleDisplayName(
                request, 
                delegate(UpdateUserTitleDisplayNameResult result) {
                    EditorLog.Log("Successfully set friend code");

                    friendCode = newFriendCode;
                    PlayerPrefs.SetString("friendCode", friendCode);
                    PlayerPrefs.Save();
                    if ( callback != null ) {
                        callback(true);
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR setting friend code: " + error.ErrorMessage);
                    // Each retry passes tries minus one, so 2 becomes 1 and then 0, and at 0 the
                    // next taken-name error ends in callback false.
                    if ( (int) error.Error == NAME_TAKEN_ERROR_CODE && tries > 0 ) {
                        EditorLog.Log("Retrying with a new friend code");
                        SetFriendCode(callback, tries - 1);
                    } else {
                        if ( callback != null ) {
                            callback(false);
                        }
                    }
                });
        }

        /// <summary>
        /// Sends the suggested ids to findFacebookFriends, whose response maps a friend id to an
        /// object with a "t" tag array. Every suggested friend is then put into allFriends with its
        /// vSuggested status, with or without new tags. The Facebook profile lookup and image
        /// download are started alongside the cloud-script call, not after it.
        /// </summary>
        public void FindSuggestedFriends(List<FriendData> suggestedFriends, BackendCallback<bool> callback)
        {
            List<string> ids = new List<string>();
            for ( int i = 0; i < suggestedFriends.Count; i++ ) {
                ids.Add(suggestedFriends[i].friendId);
            }

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { 
                FunctionName = "findFacebookFriends", 
                FunctionParameter = new { friendIds = ids } 
            };
            PlayFabClientAPI.ExecuteCloudScript(
                request, 
                delegate(ExecuteCloudScriptResult csResult) {
                    // When the script returns nothing, its logs are joined into one line. response
                    // then becomes null, and the loop below still adds the friends without new
                    // tags.
                    if ( csResult.FunctionResult == null ) {
                        var logBuilder = new System.Text.StringBuilder();
                        for ( int i = 0; i < csResult.Logs.Count; i++ ) {
                            logBuilder.Append(csResult.Logs[i].Message + ": " + JsonWrapper.SerializeObject(csResult.Logs[i].Data));
                        }
                        EditorLog.Log("findFacebookFriends: no function result. Logs: " + logBuilder);
                    }
                    if ( debugLog ) {
                        EditorLog.Log("findFacebookFriends returned from server: " + JsonWrapper.SerializeObject(csResult.FunctionResult));
                    }
                    var response = csResult.FunctionResult as JsonObject;
                    // Update the tags for the suggested friends
                    for ( int i = 0; i < suggestedFriends.Count; i++ ) {
                        var suggestedFriend = suggestedFriends[i];
                        // The server's tags are added on top of the facebookId and facebookName
                        // tags set in GetFriendsList.
                        if ( response != null && response.TryGetValue(suggestedFriend.friendId, out object friend) ) {
                            var tags = (friend as JsonObject)["t"] as JsonArray;
                            for ( int j = 0; j < tags.Count; j++ ) {
                                suggestedFriend.SetTag(tags[j] as string);
                            }
                        }
                        allFriends[suggestedFriend.friendId] = suggestedFriend;
                    }

                    if ( callback != null ) {
                        callback(true);
                    }
                    if ( OnFriendListUpdated != null ) {
                        OnFriendListUpdated(true);
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR calling cloudscript to find suggested friends:");
                    EditorLog.Log(error.ErrorMessage);
                    if ( callback != null ) {
                        callback(false);
                    }
                }
            );

            Singleton<FacebookManager>.instance.GetFacebookProfileInfo(suggestedFriends, delegate(bool result) {
                StartCoroutine(Singleton<FacebookManager>.instance.DownloadImages(suggestedFriends));
            });
        }

        /// <summary>
        /// callback gets an error message, or null through AddFriend once the whole request has
        /// succeeded. The account is looked up by TitleDisplayName, since the friend code is the
        /// display name.
        /// </summary>
        public void AddFriendByFriendCode(string friendCode, BackendCallback<string> callback)
        {
            // Entering the player's own code is rejected before any network call.
            if ( friendCode == this.friendCode ) {
                if ( callback != null ) {
                    callback("Must enter another player's friend code");
                }
                return;
            }
            
            PlayFabClientAPI.GetAccountInfo(
                new GetAccountInfoRequest {
                    TitleDisplayName = friendCode
                }, 
                delegate(GetAccountInfoResult aiResult) {
                    Singleton<AppsFlyerManager>.instance.TrackEvent("af_invite", new Dictionary<string, string> {{"af_description", "friend-request"}});
                    Singleton<AnalyticsManager>.instance.TagEvent("Friend Request Sent", new Dictionary<string, object>() { { "Type", "Code" } });
                    var id = aiResult.AccountInfo.PlayFabId;
                    AddFriend(new FriendData(id), callback);
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR looking up id by friend code:");
                    EditorLog.Log(error.ErrorMessage);
                    if ( callback != null ) {
                        callback("Error: Could not find player with this friend code");
                    }
                    Singleton<AnalyticsManager>.instance.TagEvent("Friend Request Failed", new Dictionary<string, object>() { { "Error", "Invalid Friend Code" } });
                }
            );
        }

        /// <summary>
        /// Sends a friend request through the sendFriendRequest cloud script, passing the player's
        /// own public info as "key=value" tags so the other side can show this player. autoFriend
        /// sets status vFriends at once, otherwise vYouRequested. callback gets null on full
        /// success and a message on any failure.
        /// </summary>
        public void AddFriend(FriendData friend, BackendCallback<string> callback, bool autoFriend = false)
        {
            if ( debugLog ) {
                EditorLog.Log("Adding friend: " + friend.Description());
            }

            // Checked against allFriends before anything is changed, so a refused request leaves
            // the friend's status as it was.
            if ( allFriends.Count >= FRIENDS_MAX ) {
                EditorLog.Log("Error: Too many friends");
                if ( callback != null ) {
                    callback("Error: You have reached the max number of friends");
                }
                return;
            }
            if ( autoFriend ) {
                friend.status = vFriends;
            } else {
                friend.status = vYouRequested;
            }

            // We grab all the tags from the local tag set and send them to the server
            Dictionary<string, string> tagDict = Singleton<BackendManager>.instance.publicInfo;
            List<string> tagKeys = new List<string>(tagDict.Keys);
            List<string> tags = new List<string>();
            for ( int i = 0; i < tagKeys.Count; i++ ) {
                tags.Add(tagKeys[i] + "=" + tagDict[tagKeys[i]]);
            }
            // The player's own facebookId from PlayerPrefs is only sent to friends who have a
            // Facebook id themselves.
            if ( friend.GetFacebookId() != null ) {
                tags.Add("facebookId=" + PlayerPrefs.GetString("facebookId"));
            }
            
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { 
                FunctionName = "sendFriendRequest", 
                FunctionParameter = new { friendId = friend.friendId, tags, autoFriend } 
            };
            PlayFabClientAPI.ExecuteCloudScript(
                request, 
                delegate(ExecuteCloudScriptResult csResult) {
                    if ( debugLog ) {
                        EditorLog.Log("SendFriendRequest returned from server: " + JsonWrapper.SerializeObject(csResult.FunctionResult));
                    }

                    var response = csResult.FunctionResult as JsonObject;
                    // A false success leaves allFriends unchanged, although the status already set
                    // on the friend object stays as set.
                    if ( !(bool) response["success"] ) {
                        // A success of false means that the user is currently at the maximum friend size
                        EditorLog.Log("Successfully called sendFriendRequest cloudscript, but player has too many friends");
                        if ( callback != null ) {
                            callback("Error: This player has the max number of friends");
                        }
                    } else {
                        // On success the friend is stored and the server's tags are added. The
                        // PlayFab AddFriend and then SetFriendTags calls follow, each only after
                        // the previous one succeeds.
                        allFriends[friend.friendId] = friend;
                        var returnedTags = response["t"] as JsonArray;
                        for ( int i = 0; i < returnedTags.Count; i++ ) {
                            friend.SetTag(returnedTags[i] as string);
                        }
                        if ( debugLog ) {
                            EditorLog.Log("After adding and setting tags: " + friend.Description());
                        }
                        // AddFriend - We need this to show up in Facebook friends
                        PlayFabClientAPI.AddFriend(
                            new AddFriendRequest { FriendPlayFabId = friend.friendId }, 
                            delegate(AddFriendResult result) {
                                EditorLog.Log(result.Created ? "Successfully added friend" : "Failed to add friend");

                                // Remembers the friendship created most recently. A repeat for the
                                // same id leaves it unchanged.
                                if ( result.Created && lastAddedFriendID != friend.friendId ) {
                                    lastAddedFriendID = friend.friendId;
                                }

                                // SetFriendTags - same
                                PlayFabClientAPI.SetFriendTags(
                                    new SetFriendTagsRequest { 
                                        FriendPlayFabId = friend.friendId, 
                                        Tags = friend.GetTagList() 
                                    }, 
                                    delegate(SetFriendTagsResult tagResult) {
                                        EditorLog.Log("Set friend tags successfully");
                                        if ( callback != null ) {
                                            callback(null);
                                        }
                                        if ( OnFriendListUpdated != null ) {
                                            OnFriendListUpdated(true);
                                        }
                                    }, 
                                    delegate(PlayFabError error) {
                                        EditorLog.Log("ERROR setting friend tags: " + error.ErrorMessage);
                                        if ( callback != null ) {
                                            callback("Unknown error occurred");
                                        }
                                        if ( OnFriendListUpdated != null ) {
                                            OnFriendListUpdated(false);
                                        }
                                    }
                                );
                            }, 
                            delegate(PlayFabError error) {
                                EditorLog.Log("ERROR adding friend: " + error.ErrorMessage);
                                if ( callback != null ) {
                                    callback("Unknown error occurred");
                                }
                                if ( OnFriendListUpdated != null ) {
                                    OnFriendListUpdated(false);
                                }
                            }
                        );
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR calling cloudscript to add friend: " + error.ErrorMessage);
                    if ( callback != null ) {
                        callback("Unknown error occurred");
                    }
                    if ( OnFriendListUpdated != null ) {
                        OnFriendListUpdated(false);
                    }
                }
            );
        }

        /// <summary>
        /// Status and listeners are updated before the server call, so the list shows the
        /// friendship at once. acceptFriendRequest then returns tags that replace the old ones,
        /// followed by PlayFab AddFriend and SetFriendTags. friendId must be a key of allFriends.
        /// </summary>
        public void AcceptFriend(string friendId, BackendCallback<bool> callback)
        {
            FriendData friend = allFriends[friendId];
            friend.status = vFriends;
            if ( OnFriendInfoUpdated != null ) {
                OnFriendInfoUpdated(friendId);
            }
            UpdateFriendCount();

            Singleton<AnalyticsManager>.instance.TagEvent("Friend Request Accepted");

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { 
                FunctionName = "acceptFriendRequest", 
                FunctionParameter = new { friendId } 
            };
            PlayFabClientAPI.ExecuteCloudScript(
                request, 
                delegate(ExecuteCloudScriptResult csResult) {
                    // The tags from the script replace the friend's tags completely. ClearTags
                    // runs before the new ones are set.
                    var response = csResult.FunctionResult as JsonObject;
                    var tags = response["t"] as JsonArray;
                    friend.ClearTags();
                    for ( int i = 0; i < tags.Count; i++ ) {
                        friend.SetTag(tags[i] as string);
                    }
                    friend.status = vFriends;
                    
                    // Actual PlayFab add friend, so the account we just accepted will show up in the Facebook friend list
                    PlayFabClientAPI.AddFriend(
                        new AddFriendRequest { FriendPlayFabId = friendId }, 
                        delegate(AddFriendResult result) {
                            EditorLog.Log(result.Created ? "Successfully added friend" : "Failed to add friend");
                            PlayFabClientAPI.SetFriendTags(
                                new SetFriendTagsRequest { 
                                    FriendPlayFabId = friendId, 
                                    Tags = friend.GetTagList() 
                                }, 
                                delegate(SetFriendTagsResult tagResult) {
                                    EditorLog.Log("Set friend tags successfully");
                                    if ( callback != null ) {
                                        callback(true);
                                    }
                                }, 
                                delegate(PlayFabError error) {
                                    EditorLog.Log("ERROR setting friend tags: " + error.ErrorMessage);
                                    if ( callback != null ) {
                                        callback(false);
                                    }
                                }
                            );
                        }, 
                        delegate(PlayFabError error) {
                            EditorLog.Log("ERROR adding friend: " + error.ErrorMessage);
                            if ( callback != null ) {
                                callback(false);
                            }
                        }
                    );
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR calling cloudscript to accept friend request: " + error.ErrorMessage);
                    if ( callback != null ) {
                        callback(false);
                    }
                }
            );
        }

        /// <summary>
        /// Drops any pending boost and removes the friend locally, with analytics chosen by status.
        /// Then it calls the removeFriend cloud script, and what happens on the PlayFab side
        /// depends on the status the friend had. An id that is not in allFriends counts as already
        /// removed and succeeds.
        /// </summary>
        public void RemoveFriend(string friendId, BackendCallback<bool> callback)
        {
            if ( boostQueue.ContainsKey(friendId) ) {
                boostQueue.Remove(friendId);
            }
            if ( !allFriends.TryGetValue(friendId, out FriendData friend) ) {
                // Already removed, we're done
                if ( OnFriendListUpdated != null ) {
                    OnFriendListUpdated(true);
                }
                if ( callback != null ) {
                    callback(true);
                }
                return;
            }

            // Tag handling
            switch ( friend.status ) {
            case vFriends:
                Singleton<AnalyticsManager>.instance.TagEvent("Friend Removed");
                break;
            case vTheyRequested:
                Singleton<AnalyticsManager>.instance.TagEvent("Friend Request Rejected");
                break;
            case vYouRequested:
                Singleton<AnalyticsManager>.instance.TagEvent("Friend Request Cancelled");
                break;
            }

            // Removed before the server call, so the list updates at once whatever the server
            // answers.
            allFriends.Remove(friendId);
            if ( OnFriendListUpdated != null ) {
                OnFriendListUpdated(true);
            }
            UpdateFriendCount();
            
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { 
                FunctionName = "removeFriend", 
                FunctionParameter = new { friendId } 
            };
            PlayFabClientAPI.ExecuteCloudScript(
                request, 
                delegate(ExecuteCloudScriptResult csResult) { 
                    // A rejected request never reached the PlayFab friends list, so we're done
                    if ( friend.status == vTheyRequested ) {
                        if ( callback != null ) {
                            callback(true);
                        }
                    } else if ( friend.status == vSuggested ) {
                        // Then if it's a F.B. suggested friend, we just remember not to add it again in the future
                        PlayerPrefs.SetInt("suggested-friend-" + friend.friendId, 1);
                        PlayerPrefs.Save();
                        if ( callback != null ) {
                            callback(true);
                        }
                    } else {
                        // Otherwise we remove the player from the PF friends list
                        PlayFabClientAPI.RemoveFriend(
                            new RemoveFriendRequest { FriendPlayFabId = friendId }, 
                            delegate(RemoveFriendResult result2) {
                                EditorLog.Log("Successfully removed friend");
                                if ( callback != null ) {
                                    callback(true);
                                }
                            }, 
                            delegate(PlayFabError error) {
                                EditorLog.Log("ERROR removing friend:" + error.ErrorMessage);
                                if ( callback != null ) {
                                    callback(false);
                                }
                            }
                        );
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR calling cloudscript to remove friend request: " + error.ErrorMessage);
                    if ( callback != null ) {
                        callback(false);
                    }
                }
            );
        }

        /// <summary>
        /// Appends the message locally with a UTC timestamp, keeps only the last five, then sends
        /// it. The same timestamp string goes to the server as time, so both copies match. Example:
        /// five stored messages plus a new one drop the oldest and leave five.
        /// </summary>
        public void SendChat(string friendId, string message, BackendCallback<bool> callback)
        {
            FriendData friend = allFriends[friendId];
            FriendChatMessage newChat = new FriendChatMessage("o", message, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));

            if ( friend.chats == null ) {
                friend.chats = new List<FriendChatMessage>();
            }
            friend.chats.Add(newChat);
            // One removal is enough here because each call adds exactly one message.
            if ( friend.chats.Count > CHATS_MAX ) {
                friend.chats.RemoveAt(0);
            }

            if ( OnFriendInfoUpdated != null ) {
                OnFriendInfoUpdated(friendId);
            }

            Singleton<AnalyticsManager>.instance.TagEvent("Chat Sent");

            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { 
                FunctionName = "sendChat", 
                FunctionParameter = new { friendId, message, time = newChat.date } 
            };
            PlayFabClientAPI.ExecuteCloudScript(
                request, 
                delegate {
                    if ( callback != null ) {
                        callback(true);
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR calling cloudscript to send chat: " + error.ErrorMessage);
                    if ( callback != null ) {
                        callback(false);
                    }
                }
            );
        }

        /// <summary>
        /// First saves the first dictionary under the boostQueue user-data key, which
        /// GetOrCreateInbox reads back on the next load. Only after that save succeeds does it run
        /// the sendBoosts cloud script with both dictionaries. If the save fails, the script is not
        /// called.
        /// </summary>
        private void SendBoosts(Dictionary<string, string> queueFriends, Dictionary<string, string> friendIds, BackendCallback<bool> callback)
        {
            EditorLog.Log("Sending boosts; queueing " + queueFriends.Count + " friends and sending to " + friendIds.Count + " friends");
            UpdateUserDataRequest request = new UpdateUserDataRequest {
                Data = new Dictionary<string, string>() {{
                    "boostQueue",
                    JsonWrapper.SerializeObject(queueFriends)
                }}
            };
            PlayFabClientAPI.UpdateUserData(
                request, 
                delegate {
                    ExecuteCloudScriptRequest scriptRequest = new ExecuteCloudScriptRequest {
                        FunctionName = "sendBoosts",
                        FunctionParameter = new { queueFriends, friendIds }
                    };
                    PlayFabClientAPI.ExecuteCloudScript(
                        scriptRequest,
                        delegate {
                            if ( callback != null ) {
                                callback(true);
                            }
                        }, 
                        delegate(PlayFabError error) {
                            EditorLog.Log("ERROR calling cloudscript to send boosts: " + error.ErrorMessage);
                            if ( callback != null ) {
                                callback(false);
                            }
                        }
                    );
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR saving boost queue: " + error.ErrorMessage);
                    if ( callback != null ) {
                        callback(false);
                    }
                }
            );
        }

        /// <summary>
        /// Uploads every friend's boostAccepted time as the acceptQueue user data, replacing the
        /// whole set each time; GetOrCreateInbox reads it back on load. Example: two friends with
        /// acceptances and one without give two entries.
        /// </summary>
        private void AcceptBoosts(BackendCallback<bool> callback)
        {
            var acceptedBoosts = new Dictionary<string, string>();
            List<string> keys = new List<string>(allFriends.Keys);
            for ( int i = 0; i < keys.Count; i++ ) {
                string friendId = keys[i];
                FriendData friend = allFriends[friendId];
                // MinValue means this friend's boost was never accepted, so it is left out.
                if ( friend.boostAccepted != DateTime.MinValue ) { 
                    acceptedBoosts[friendId] = friend.boostAccepted.ToString("yyyy-MM-ddTHH:mm:ssZ");
                }
            }
            UpdateUserDataRequest request = new UpdateUserDataRequest {
                Data = new Dictionary<string, string>() {{
                    "acceptQueue",
                    JsonWrapper.SerializeObject(acceptedBoosts)
                }}
            }; 
            PlayFabClientAPI.UpdateUserData(
                request, 
                delegate {
                    if ( callback != null ) {
                        callback(true);
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR saving accept queue: " + error.ErrorMessage);
                    if ( callback != null ) {
                        callback(false);
                    }
                }
            );
        }

        /// <summary>
        /// Asks updateFriendTags for the current tags of the given ids; the response maps each id
        /// to an object with a "t" array. Each friend's tags are replaced, and when they differ
        /// from before, a SetFriendTags request is queued so BoostCoRoutine updates the PlayFab
        /// friend tags. Listeners get a single null update if any friend changed.
        /// </summary>
        private void UpdateFriendsTags(List<string> friendIDs, BackendCallback<bool> callback)
        {
            ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest { 
                FunctionName = "updateFriendTags", 
                FunctionParameter = new { friendIDs, requestTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") }
            };
            PlayFabClientAPI.ExecuteCloudScript(
                request, 
                delegate(ExecuteCloudScriptResult result) {
                    var response = result.FunctionResult as JsonObject;
                    bool dirty = false;
                    for ( int i = 0; i < friendIDs.Count; i++ ) {
                        string friendId = friendIDs[i];
                        FriendData friend = allFriends[friendId];
                        var data = response[friendId] as JsonObject;
                        var oldTags = friend.tags;
                        var tags = data["t"] as JsonArray;
                        friend.ClearTags();
                        for ( int j = 0; j < tags.Count; j++ ) {
                            friend.SetTag(tags[j] as string);
                        }

                        // oldTags keeps the previous tags for the comparison. Only changed,
                        // non-null tag sets are queued for PlayFab.
                        if ( !friend.HasSameTags(oldTags) && friend.tags != null ) {
                            SetFriendTagsRequest tagRequest = new SetFriendTagsRequest();
                            tagRequest.FriendPlayFabId = friendId;
                            tagRequest.Tags = friend.GetTagList();
                            setFriendTagsQueue.Add(tagRequest);
                            dirty = true;
                        }
                    }

                    if ( dirty && OnFriendInfoUpdated != null ) {
                        OnFriendInfoUpdated(null);
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR updateFriendTags: " + error.ErrorMessage);
                    if ( callback != null ) {
                        callback(false);
                    }
                    if ( OnFriendInfoUpdated != null ) {
                        OnFriendInfoUpdated(null);
                    }
                }
            );
        }

        private void UpdateFriendTags(string friendId, BackendCallback<bool> callback)
        {
            UpdateFriendsTags(new List<string>{ friendId }, callback);
        }

        /// <summary>
        /// Sends one queued tag request. Listeners are told about that friend on success and on
        /// failure alike, so the view refreshes either way.
        /// </summary>
        private void SetFriendTags(SetFriendTagsRequest tagRequest)
        {
            PlayFabClientAPI.SetFriendTags(
                tagRequest, 
                delegate {
                    if ( debugLog ) {
                        EditorLog.Log("Set friend tags successfully: " + tagRequest.FriendPlayFabId);
                    }
                    if ( OnFriendInfoUpdated != null ) {
                        OnFriendInfoUpdated(tagRequest.FriendPlayFabId);
                    }
                }, 
                delegate(PlayFabError error) {
                    EditorLog.Log("ERROR getting friend info: " + error.ErrorMessage);
                    if ( OnFriendInfoUpdated != null ) {
                        OnFriendInfoUpdated(tagRequest.FriendPlayFabId);
                    }
                }
            );
        }
        
        /// <summary>
        /// Turns "key=value" tags into a dictionary. A null list gives an empty one.
        /// </summary>
        public Dictionary<string, string> ProcessFriendTags(List<string> tags)
        {
            Dictionary<string, string> tagDict = new Dictionary<string, string>();
            if ( tags == null ) {
                return tagDict;
            }
            for ( int i = 0; i < tags.Count; i++ ) {
                // Splits at the first '=' only, so "note=a=b" becomes note with "a=b". A tag with
                // no '=' is skipped, and a repeated key keeps its last value.
                string[] keyVal = tags[i].Split(new [] {'='}, 2);
                if ( keyVal.Length == 2 ) {
                    tagDict[keyVal[0]] = keyVal[1];
                }
            }
            return tagDict;
        }

        /// <summary>
        /// Receives one friend's id, or null when several friends may have changed.
        /// </summary>
        public delegate void FriendInfoUpdatedCallback(string friendID);

        public delegate void LinkFacebookCallback(bool success, PlayFabError error, string accessToken); 
    }
}
