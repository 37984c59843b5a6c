/*
 * Loads achievement definitions from the "achievements" CSV and keeps numeric records keyed by
 * identifier. Each time a matching record or inventory item changes, it raises the attained level
 * of every achievement with that identifier. Record changes go through UpdateRecord or SetRecord,
 * which raise OnRecordUpdated and then call CheckAchievementAttained. Inventory changes reach the
 * same check through OnInventoryChanged. Claimed levels and records are written to and read from
 * the save state through the SaveManager events hooked in AttachSaveListeners, and PostLoad starts
 * the once-per-second power and play-time coroutines. Platform achievements and leaderboard scores
 * are sent to the social API when the app pauses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Models;

// As long as the lifetime of this instance increases monotonically, even if multiple batches
// of the same achievement are received (due to not knowing it's been resolved by the game),
// based upon the fact that the reported lifetime had already exceeded the quota of the achievement at 
// the time of attaining it, the lack of double-rewards can be guaranteed.

namespace IdleEngine.Modules {

	public class AchievementManager : Singleton<AchievementManager>, ICSVLoadingManager {
		// ACHIEVEMENT REQUIRMENT CHECK TYPES
		public const string ACHIEVEMENT_TYPE_NORMAL = "normal";
		/// <summary>
		/// Platform achievements never raise OnAchievementAttained; CheckAchievementAttained only
		/// raises their attainedLevel and reports them to the social API.
		/// </summary>
		public const string ACHIEVEMENT_TYPE_PLATFORM = "platform";
		/// <summary>
		/// Leaderboard achievements are skipped by CheckAchievementAttained, so their levels never
		/// move; they are only sent as scores by ReportAllPlatformAchievements.
		/// </summary>
		public const string ACHIEVEMENT_TYPE_LEADERBOARD = "leaderboard";
        /// <summary>
        /// Record that holds the highest team power seen so far, written by ContinuallyCheckPower.
        /// </summary>
        private const string POWER_RECORD_KEY = "power";
        /// <summary>
        /// Record that UpdateTimePlayed increases by 1 every second and GetSecondsPlayed reads
        /// back.
        /// </summary>
        public const string SECONDS_PLAYED_KEY = "seconds_played";

        /// <summary>
        /// Raised once for each level passed, so a normal achievement that jumps two levels in one
        /// check fires it twice.
        /// </summary>
        public System.Action<IdleEngine.Models.Achievement> OnAchievementAttained; // param (Achievement achievement)
        /// <summary>
        /// The double is the change from the previous value, not the new total, and the event is
        /// not raised for identifiers that start with an underscore.
        /// </summary>
        public System.Action<string, double> OnRecordUpdated; // param (string identifier, double amount)


        protected override void Awake () {
			base.Awake();
		}
		
		/// <summary>
		/// Builds one achievement per enabled CSV row, pairing thresholds and multipliers by index:
		/// "10,100" with "1,2" gives two entries in each list. The multipliers column must hold at
		/// least as many values as thresholds. Rows whose type is neither of the two recognised
		/// class names are parsed but not added.
		/// </summary>
		public IEnumerator LoadData() {
			yield return CSVLoader.ReadCSVFromFileRoutine( "achievements", ( Dictionary<string, string> lineDict ) => {
					// CHECK IF IT'S ENABLED
					bool enabled = bool.Parse( lineDict[ "enabled" ] );
					if( enabled == false )
						return; // EARLY OUT
				
					string className = lineDict[ "type" ];
					string[] thresholdStrings = lineDict[ "thresholds" ].Split( ',' );
					string[] multiplierStrings = lineDict[ "multipliers" ].Split( ',' );
					List<double> thresholds = new List<double>();
					List<double> multipliers = new List<double>();
					for( int i = 0; i < thresholdStrings.Length; i++ ) {
						// InvariantCulture makes "1.5" parse the same way whatever the device
						// locale is.
						thresholds.Add( double.Parse( thresholdStrings[ i ], CultureInfo.InvariantCulture ) );
						multipliers.Add( double.Parse( multiplierStrings[ i ], CultureInfo.InvariantCulture ) );	
					}
					if( className == "CurrencyAmountAchievement" ) {
						achievements.Add( new CurrencyAmountAchievement( lineDict[ "identifier" ] , double.Parse( lineDict[ "reward" ], CultureInfo.InvariantCulture ), thresholds, multipliers, lineDict[ "icon" ], lineDict[ "achievement_type" ], lineDict[ "google_id" ], lineDict[ "apple_id" ] ) );
					}
					else if( className == "RecordAmountAchievement" ) {
						achievements.Add( new RecordAmountAchievement( lineDict[ "identifier" ] , double.Parse( lineDict[ "reward" ], CultureInfo.InvariantCulture ), thresholds, multipliers, lineDict[ "icon" ], lineDict[ "achievement_type" ], lineDict[ "google_id" ], lineDict[ "apple_id" ] ) );
					}
				} );

            // Seeds the install date with the current time; a loaded save with records replaces
            // this dictionary afterwards.
            UpdateRecord("eternal_install_date", System.DateTime.Now.ToOADate());
        }

        /// <summary>
        /// After this, every inventory change rechecks the achievements whose identifier matches
        /// the changed item.
        /// </summary>
        void Start() {
			Singleton<InventoryManager>.instance.OnInventoryChanged += OnInventoryChanged;
		}


		void OnDestroy() {
			if( Singleton<InventoryManager>.instance != null ) 
				Singleton<InventoryManager>.instance.OnInventoryChanged -= OnInventoryChanged;
		}

		//---------------//
	    //  SAVING-LOADING //
	    //---------------//
	    public const string ACHIEVEMENT_SAVE_KEY = "ach";
	    public const string RECORDS_SAVE_KEY = "rec";
		
		/// <summary>
		/// Must run before SaveManager loads a state; otherwise claimed levels and records are
		/// never restored and PostLoad's coroutines never start.
		/// </summary>
		public void AttachSaveListeners() {
			Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
			Singleton<SaveManager>.instance.OnSaveStateLoadFinished += PostLoad;
			Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		}

		/// <summary>
		/// Restores claimed levels only for normal achievements and ignores saved keys with no
		/// matching achievement. Attained levels are not read from the save; PostLoad recomputes
		/// them from the records.
		/// </summary>
		public void LoadFromSaveState( ISaveState saveState ) {
			// LOAD ACHIEVEMENTS
			Dictionary<string, int> achievementLevels = saveState.ValueOrDefault<Dictionary<string, int>>( ACHIEVEMENT_SAVE_KEY, null ); 
			if( achievementLevels != null ) {
				foreach( KeyValuePair<string, int> keyVal in achievementLevels ) {
					for( int i = 0; i < achievements.Count; i++ ) {
						if( achievements[ i ].achievementType == AchievementManager.ACHIEVEMENT_TYPE_NORMAL && achievements[ i ].identifier == keyVal.Key )
							achievements[ i ].claimedLevel = keyVal.Value;
					}
				}
			}

			// LOAD RECORDS
			var loadedRecords = saveState.ValueOrDefault<Dictionary<string, double>>( RECORDS_SAVE_KEY, null );
			// Replaces the whole dictionary, so records set before loading, such as the install
			// date seeded in LoadData, are dropped when the save has records. The launch count is
			// then increased in these records, so a saved 3 becomes 4 and launchCount reads 4.
			if( loadedRecords != null )
				records = loadedRecords;

            // Handle special eternal records
            launchCount = (int)UpdateRecord("eternal_launch_count", 1); // ITERATE LAUNCH COUNT
            double installDateOA = GetRecord("eternal_install_date");
            // GetRecord returns 0 for a missing key, so 0 here means no install date was saved
            // yet.
            if (installDateOA != 0) // SET INSTALL DATE, IF NOT SET ALREADY
            {
                installDate = System.DateTime.FromOADate(installDateOA);
            }
            else
            {
                // Stores the installDate field's current value, which defaults to the time this
                // object was created.
                UpdateRecord("eternal_install_date", installDate.ToOADate());
            }
        }
		public void PostLoad( ISaveState saveState ) {
			// Starts the power watcher. It then raises each achievement's attainedLevel as far as
			// the loaded records reach, without raising OnAchievementAttained, so levels reached
			// before the save are not announced again.
			StartCoroutine( ContinuallyCheckPower() );

            // WE CHEAT HERE A LITTLE SINCE OUR LIFE TIMES CAN BE OUT-OF-SYNC FROM THE REWARD TIMES
            // THIS IS TO HANDLE THE POSSIBILITY OF THE ACHIEVEMENT NOT BEING RESOLVED
            for ( int i = 0; i < achievements.Count; i++ )
				while( achievements[ i ].HasAttainedNextLevel() == true )
					achievements[ i ].attainedLevel++;

			// Play time is counted in whole seconds from the moment loading finished.
			StartCoroutine( UpdateTimePlayed() );
        }
		/// <summary>
		/// Saves only the claimed levels of normal achievements, keyed by identifier. Those
		/// identifiers must be unique, because Dictionary.Add throws on a duplicate key.
		/// </summary>
		public void SaveToSaveState( ISaveState saveState ) {
			Dictionary<string, int> achievementLevels = new Dictionary<string, int>();
			for( int i = 0; i < achievements.Count; i++ ) {
				if( achievements[ i ].achievementType == ACHIEVEMENT_TYPE_NORMAL )
					achievementLevels.Add( achievements[ i ].identifier, achievements[ i ].claimedLevel );
			}
			saveState.SetValue( ACHIEVEMENT_SAVE_KEY, achievementLevels );
			saveState.SetValue( RECORDS_SAVE_KEY, records );
        }


        /// <summary>
        /// WaitForSeconds uses scaled time, so one is added per scaled second. The loop only ends
        /// when the coroutine is stopped with this object.
        /// </summary>
        IEnumerator UpdateTimePlayed() {
            while( true ) {
                UpdateRecord( SECONDS_PLAYED_KEY, 1 );
                yield return new WaitForSeconds( 1 );
            }
        }


		//---------------//
	    //  ACHIEVEMENTS //
	    //---------------//
        public double GetSecondsPlayed() {
            return GetRecord( SECONDS_PLAYED_KEY );
        }

		/// <summary>
		/// Returns 0 and changes nothing when IsAchieved is false; otherwise each call claims
		/// exactly one level. The gold is hardCurrencyReward times CurrentMultiplier, read after
		/// claimedLevel has been incremented, e.g. reward 10 with multiplier 2 pays 20.
		/// </summary>
		public double ClaimAchievement( Achievement achievement, bool awardAsPending = false ) {
			if( achievement.IsAchieved() == false )
				return 0;

            achievement.claimedLevel++;
			// Each claim takes one off the ready-to-claim badge count.
			Singleton<BadgeManager>.instance.AddToItemCount( BadgeManager.BadgeLocation.ChallengeButtonReadyToClaim, -1 );

			double goldDelta = achievement.hardCurrencyReward * achievement.CurrentMultiplier();
			// awardAsPending is passed to InventoryManager unchanged.
			Singleton<InventoryManager>.instance.ChangeInventory( "gold", goldDelta, awardAsPending );

            Singleton<SaveManager>.instance.Save(); // We save to update player achievement progress

			// TRACK THE REWARD CLAIM
			Singleton<AnalyticsManager>.instance.TagEvent( "Achievement Claimed",
														   new Dictionary<string, object>() { 
				{ "Identifier", achievement.identifier },
				{ "Level", achievement.claimedLevel },	
				{ "Gold Delta", goldDelta.ToString() }	
			} );	

			return goldDelta;
		}

        /// <summary>
        /// Replaced during load by the saved install date when one exists.
        /// </summary>
        public System.DateTime installDate = System.DateTime.Now;
        /// <summary>
        /// After LoadFromSaveState it holds the launch count from the records.
        /// </summary>
        public int launchCount = 1;
        /// <summary>
        /// Filled by LoadData. Several entries may share an identifier, and each record or
        /// inventory change checks all of them.
        /// </summary>
        public List<Achievement> achievements = new List<Achievement>();
		/// <summary>
		/// Record totals keyed by identifier; GetRecord reads a missing key as 0.
		/// </summary>
		public Dictionary<string, double> records = new Dictionary<string, double>();

		/// <summary>
		/// Linear scan that builds a new list on each call; SetRecord and OnInventoryChanged use it
		/// on every change.
		/// </summary>
		public List<Achievement> AchievementsForIdentifier( string identifier ) {
			List<Achievement> achs = new List<Achievement>();
			for( int i = 0; i < achievements.Count; i++ ) {
				if( achievements[ i ].identifier == identifier )
					achs.Add( achievements[ i ] );
			}
			return achs;
		}

		public List<Achievement> GetAchievementsByType( string achievementType ) {
			List<Achievement> achs = new List<Achievement>();
			for( int i = 0; i < achievements.Count; i++ ) {
				if( achievements[ i ].achievementType == achievementType )
					achs.Add( achievements[ i ] );
			}
			return achs;
		}
		

        /// <summary>
        /// Clears every record, including the eternal_ ones, and sets both levels of each
        /// achievement to zero, without raising events or saving.
        /// </summary>
        public void Reset() {
            records = new Dictionary<string, double>();

            for (int i = 0; i < achievements.Count; i++)
            {
                achievements[i].claimedLevel = 0;
                achievements[i].attainedLevel = 0;
            }

            records.Clear();
		}

		/// <summary>
		/// A missing identifier starts from 0, so the first UpdateRecord("x", 5) stores 5 and
		/// returns 5.
		/// </summary>
		public double UpdateRecord( string identifier, double delta ) {
			double currentAmount = 0;
			records.TryGetValue( identifier, out currentAmount );
			
			currentAmount += delta;
			
			return SetRecord( identifier, currentAmount );
		}
		public double GetRecord( string identifier ) {
			double amount = 0;
			records.TryGetValue( identifier, out amount );
			return amount;
		}
		/// <summary>
		/// Raises OnRecordUpdated with the new amount minus the old one, e.g. 30 set to 50 gives
		/// 20, even when that delta is 0 or negative. It then rechecks every achievement with the
		/// same identifier and returns the amount.
		/// </summary>
		public double SetRecord( string identifier, double amount ) {
			double currentAmount = 0;
			records.TryGetValue( identifier, out currentAmount );
			
			double delta = amount - currentAmount;
			
			records[ identifier ] = amount;

            // String prepended by "_" is engine specific (and avoids some handlers)
            if (OnRecordUpdated != null && identifier.StartsWith("_") == false)
                OnRecordUpdated(identifier, delta);

			List<Achievement> associatedAchievements = AchievementsForIdentifier( identifier );
			for( int i= 0; i < associatedAchievements.Count; i++ )
				CheckAchievementAttained( associatedAchievements[ i ] );
			
			return amount;
		}
		/// <summary>
		/// Removes the record without raising OnRecordUpdated or rechecking achievements; GetRecord
		/// then reads 0.
		/// </summary>
		public void ClearRecord( string identifier ) {
			records.Remove( identifier );
		}

		/// <summary>
		/// The power record only ever rises: once per second, the current team power replaces it
		/// only when higher.
		/// </summary>
		IEnumerator ContinuallyCheckPower() {
			while( true ) {
				yield return new WaitForSeconds( 1 );
				
				double prevPowerRecord = GetRecord( POWER_RECORD_KEY );
				double currPower = Singleton<CombatManager>.instance.TeamPower();
				if( currPower > prevPowerRecord ) {
					SetRecord( POWER_RECORD_KEY, currPower );
				}
			}
		}
	
		/// <summary>
		/// The check reads each achievement's own state and does not use delta.
		/// </summary>
		public void OnInventoryChanged( string itemIdentifier, double delta ) {
			List<Achievement> associatedAchievements = AchievementsForIdentifier( itemIdentifier );
			for( int i = 0; i < associatedAchievements.Count; i++ ) {
				CheckAchievementAttained( associatedAchievements[ i ] );
			}
		}

		// Checks if attained achievement and sets attained level
		// In case achievement attained as a player who had not met the criteria (but the lifetime records suggested he did)
		// then the next achievement is checked after setting the attained level (if necessary)
		public void CheckAchievementAttained( Achievement achievement ) {
            if ( achievement.achievementType == ACHIEVEMENT_TYPE_PLATFORM )
            {
                // force platform achievements to be reported
                // every time this is called, i.e. when inventory and record changes
                // but with no callback to mark the achievement as done
                double platformProgress = achievement.Progress() * 100;
                // Reports only while attainedLevel is still 0; once the loop below raises it, this
                // path does not report the achievement again.
                if (platformProgress >= 100 && achievement.attainedLevel == 0)
                {
                    // report for achievement earned for the first time
                    ReportPlatformAchievement(achievement.GetPlatformId(), platformProgress);
                }
                while (achievement.HasAttainedNextLevel() == true)
                {
                    achievement.attainedLevel++;
                }
            }
            else if( achievement.achievementType != ACHIEVEMENT_TYPE_LEADERBOARD )
            {
				// Every achievement that is neither platform nor leaderboard raises
				// OnAchievementAttained before each level increment, so handlers see the level
				// being attained.
				while( achievement.HasAttainedNextLevel() == true ) {
					if( OnAchievementAttained != null )
                        OnAchievementAttained( achievement );
						
					achievement.attainedLevel++;
				}
			}
		}

		// Report all achievements to platform achievements when 
		// app is minimized or closed
		public void ReportAllPlatformAchievements() {
			// Platform achievements are sent with their progress percentage while attainedLevel is
			// 0, so partial progress is sent too; leaderboard amounts are sent as scores.
			EditorLog.Log( "REPORTING all platform achievements" );
			
			for( int i = 0; i < achievements.Count; i++ ) {
				Achievement achievement = achievements[ i ];
				
				if ( achievement.achievementType == ACHIEVEMENT_TYPE_PLATFORM )
				{
					double platformProgress = achievement.Progress() * 100;
					if (achievement.attainedLevel == 0)
					{
						ReportPlatformAchievement(achievement.GetPlatformId(), platformProgress);
					}
				}
				else if ( achievement.achievementType == ACHIEVEMENT_TYPE_LEADERBOARD )
				{
					// Casting to long drops the fraction, e.g. 1234.9 is sent as 1234.
					long score = (long)achievement.GetAmount();
					ReportPlatformLeaderboard(achievement.GetPlatformId(), score);
				}
			}
		}
    
		// report to platform when app gets minimized
		void OnApplicationPause(bool paused) {
			// Only the move into pause reports; resuming does nothing here.
			if (paused) {
				ReportAllPlatformAchievements();
			}
		}

        /// <summary>
        /// Returns without reporting when the ID is empty or no social user is authenticated. On
        /// platforms other than Android and iOS nothing is sent. Progress is a percentage from 0 to
        /// 100 and is cast to float for iOS.
        /// </summary>
        public void ReportPlatformAchievement(string achievement, double progress) {
            if (string.IsNullOrEmpty(achievement) || UnityEngine.Social.localUser == null || UnityEngine.Social.localUser.authenticated == false)
                return;
            
            if (Application.platform == RuntimePlatform.Android) {
                UnityEngine.Social.ReportProgress(achievement, progress, (bool result) => {
                });
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                UnityEngine.SocialPlatforms.GKAchievementReporter.ReportAchievement(achievement, (float)progress, true);
            }
        }

        /// <summary>
        /// Uses the same guards as ReportPlatformAchievement, but sends through Social.ReportScore
        /// on every platform and ignores the result.
        /// </summary>
        public void ReportPlatformLeaderboard(string leaderboard, long score) {
            if (string.IsNullOrEmpty(leaderboard) || UnityEngine.Social.localUser == null || UnityEngine.Social.localUser.authenticated == false)
                return;

            UnityEngine.Social.ReportScore(score, leaderboard, (bool result) => {
            });
        }
    }
}
