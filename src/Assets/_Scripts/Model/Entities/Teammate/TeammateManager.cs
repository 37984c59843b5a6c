/*
 * Loads teammate definitions and their affinities from CSV data into one dictionary keyed by
 * identifier, then drives each teammate's progression through unlocking, levelling, grade upgrades
 * and fragment collection. LoadData must run first: it fills the dictionary, attaches affinities
 * to their target teammates, subscribes to inventory changes and applies the starting cards.
 * Positive inventory changes to shard or teammate items are routed into AddFragmentsToTeammate or
 * UnlockTeammate. The save listeners write and restore per-teammate state under short keys. Each
 * unlock or upgrade recomputes a global damage boost from the summed grades of unlocked teammates
 * and runs it through BoostManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using IdleEngine.Models;
using PlayFab.Json;

namespace IdleEngine.Modules
{
	public class TeammateManager : Singleton<TeammateManager>, ICSVLoadingManager {
		private const bool AutoUpgradeTeammates = false;

		/// <summary>
		/// Rebuilt by every LoadTeammates call; a later CSV row with an identifier already present
		/// replaces the earlier teammate.
		/// </summary>
		private Dictionary<string, Teammate> teammates = new Dictionary<string, Teammate>();

		/// <summary>
		/// These three are plain delegate fields rather than events, so outside code can assign or
		/// invoke them directly; every call site here null-checks before invoking.
		/// </summary>
		public Action<IAlliedCombatant> OnTeammateLeveledUp;
		public Action<IAlliedCombatant> OnTeammateUpgrade;
		public event Action<IAlliedCombatant> OnTeammateUnlocked;
		public Action<IAlliedCombatant, int> OnTeammateAddedFragments;

		/// <summary>
		/// Created lazily on the first invalid affinity and set back to null once printed, so null
		/// means nothing is pending.
		/// </summary>
		private StringBuilder invalidAffinityMessage;

		/// <summary>
		/// Also used as the CSV file name in LoadTeammates, so teammate definitions and saved
		/// teammate state share this name.
		/// </summary>
		private const string TeammatesSaveKey = "teammates";
		private const string TeammateIdSaveKey = "i";
		private const string TeammateGradeSaveKey = "g";
		private const string TeammateLevelSaveKey = "l";
		private const string TeammateFragmentsSaveKey = "f";
		private const string TeammateSustainedDamageSaveKey = "d";
		private const string TeammateLastUsedSpecialKey = "sp";

		/// <summary>
		/// An inventory currency is this prefix followed by a teammate identifier, so
		/// "teammate_shard-abc" names fragments for teammate "abc".
		/// </summary>
		public const string TEAMMATE_SHARD_ITEM_PREFIX = "teammate_shard-";
		public const string TEAMMATE_ITEM_PREFIX = "teammate-";

		#region Singleton
		protected override void Awake()
		{
			base.Awake();
		}
		#endregion

		#region Load
		/// <summary>
		/// Order matters: affinities look teammates up by identifier, so teammates must load first;
		/// warnings print only after every affinity row is read; the inventory handler is attached
		/// only once teammates exist to find.
		/// </summary>
		public IEnumerator LoadData()
		{
			yield return LoadTeammates();
			yield return LoadAffinities();
			PrintAffinityWarnings();

			InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;

			SetState();
		}

		/// <summary>
		/// Only gains are handled. The fragment count is truncated, so a delta of 2.7 adds 2.
		/// Unknown identifiers are ignored. A teammate item unlocks only a locked teammate, because
		/// UnlockTeammate throws on one that is already unlocked.
		/// </summary>
		private void OnInventoryChanged(string currency, double delta)
		{
			if (currency.StartsWith(TEAMMATE_SHARD_ITEM_PREFIX) && delta > 0) {
				string id = currency.Substring(TEAMMATE_SHARD_ITEM_PREFIX.Length);
				var shardTeammate = TeammateForIdentifier(id);
				if (shardTeammate != null) {
					AddFragmentsToTeammate(shardTeammate, (int)delta);
				}
			} else if (currency.StartsWith(TEAMMATE_ITEM_PREFIX) && delta > 0) {
				string id = currency.Substring(TEAMMATE_ITEM_PREFIX.Length);
				var teammate = TeammateForIdentifier(id);
				if (teammate != null && !teammate.IsUnlocked()) {
					UnlockTeammate(teammate);
				}
			}
		}

		/// <summary>
		/// Kept separate from LoadData, so save and load do nothing until this is called; calling
		/// it twice subscribes each handler twice.
		/// </summary>
		public void AttachSaveListeners()
		{
			SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
			SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
		}

		/// <summary>
		/// Each saved record is matched by identifier, and records whose teammate is absent from
		/// the CSV data are skipped. State is applied only when the saved grade or fragments are
		/// positive; otherwise the teammate keeps what it had.
		/// </summary>
		public void LoadFromSaveState(ISaveState saveState)
		{
			// Trigger teammate unlocking
			var teammateDataArray = saveState.ValueOrDefault<List<object>>(TeammatesSaveKey, null, "teammate_data");

			if (teammateDataArray != null) {
				for (int idx = 0; idx < teammateDataArray.Count; idx++) {
					JsonObject teammateData = teammateDataArray[idx] as JsonObject;
					string identifier = teammateData[TeammateIdSaveKey] as string;

					Teammate teammate = TeammateForIdentifier(identifier);
					if (teammate == null) {
						continue;
					}

					// EntryOrDefault yields doubles, so integer fields are truncated by the cast.
					int grade = (int)ConfigManager.instance.EntryOrDefault(teammateData, TeammateGradeSaveKey, 0.0);
					int fragments = (int)ConfigManager.instance.EntryOrDefault(teammateData, TeammateFragmentsSaveKey, 0.0);
					if (grade > 0 || fragments > 0) {
						int level = (int)ConfigManager.instance.EntryOrDefault(teammateData, TeammateLevelSaveKey, 0.0);
						double sustainedDamage = ConfigManager.instance.EntryOrDefault(teammateData, TeammateSustainedDamageSaveKey, 0.0);
						// -1 is the same marker SaveToSaveState writes for a teammate that has not
						// used its special.
						double timeSinceUsedSpecial = ConfigManager.instance.EntryOrDefault(teammateData, TeammateLastUsedSpecialKey, -1.0);

						teammate.SetState(level, grade, fragments, sustainedDamage, timeSinceUsedSpecial);
					}
					// A locked teammate that already holds enough fragments for its next grade is
					// unlocked silently, so no unlock event or analytics fire during a load.
					if (!teammate.IsUnlocked() && teammate.Grade < ConfigManager.instance.MaxGrade() && teammate.Fragments >= teammate.FragmentsForNextGrade()) {
						UnlockTeammate(teammate, true);
					}
				}
			}

			// Runs once after all records, since restored grades change the star total.
			ApplyDamageBoostForStars();
		}

		/// <summary>
		/// Only teammates that are unlocked or hold fragments are written. When none qualify, the
		/// key is not written at all, so the save state keeps whatever value it already held.
		/// </summary>
		public void SaveToSaveState(ISaveState saveState)
		{
			var teammateDataArray = new List<object>();
			// Iterates a snapshot of the keys; each lookup comes from the dictionary's own keys,
			// so it always finds a teammate.
			var teammateKeys = new List<string>(teammates.Keys);
			for (int teammateIdx = 0; teammateIdx < teammateKeys.Count; teammateIdx++) {
				string teammateKey = teammateKeys[teammateIdx];
				var teammate = TeammateForIdentifier(teammateKey);
				if (teammate.IsUnlocked() || teammate.Fragments > 0) {
					teammateDataArray.Add(new Dictionary<string, object> {
						{ TeammateIdSaveKey, teammate.Identifier },
						{ TeammateGradeSaveKey, teammate.Grade },
						{ TeammateLevelSaveKey, teammate.Level },
						{ TeammateFragmentsSaveKey, teammate.Fragments },
						{ TeammateSustainedDamageSaveKey, teammate.SustainedDamage },
						{ TeammateLastUsedSpecialKey, teammate.HasUsedSpecial? teammate.TimeSinceUsedSpecial : -1 }
					});
				}
			}
			if (teammateDataArray.Count > 0) {
				saveState.SetValue(TeammatesSaveKey, teammateDataArray, "teammate_data");
			}
		}
		#endregion

		#region Load CSV Data
		/// <summary>
		/// Replaces the whole dictionary and builds one Teammate per enabled CSV row. bool.Parse
		/// and the numeric parses throw on malformed cells. Decimals use the invariant culture, so
		/// "1.5" parses the same under any device locale.
		/// </summary>
		private IEnumerator LoadTeammates()
		{
			teammates = new Dictionary<string, Teammate>();
			yield return CSVLoader.ReadCSVFromFileRoutine(TeammatesSaveKey, (Dictionary<string, string> lineDict) => {
				bool enabled = bool.Parse(lineDict["enabled"]);

				if (!enabled) { return; }

				string minCircuit = string.Empty;
				// A missing min_circuit column falls back to the first circuit's identifier; a
				// column that is present but empty stays empty.
				if (!lineDict.TryGetValue("min_circuit", out minCircuit)) {
					minCircuit = CircuitsManager.instance.FirstCircuit().Identifier;
				}

				// The z scale is fixed at 1. can_be_rival defaults to true and
				// circuit_availability_loc defaults to empty when the column is absent.
				Teammate teammate = new Teammate(lineDict["identifier"],             //string identifier,
																				   lineDict["name"],    //string name,
																				   lineDict["voice"],   //string modelIdentifier,
																				   lineDict["signature_move"],   //string specialName,
																				   lineDict["skeleton_name"],    //string skeletonName,
																				   lineDict["skeleton_skin"],    //string skeletonSkin,
																			 new UnityEngine.Vector3(           //Vector3 scale,
																															float.Parse(lineDict["x_scale"], CultureInfo.InvariantCulture),   //x
																															float.Parse(lineDict["y_scale"], CultureInfo.InvariantCulture),    //y
																															1),    //z
																				   lineDict["signature_move_animation"],    //string specialMoveAnimation,
																				   lineDict["combatant_type"],    //string combatantTypeIdentifier,
																				   int.Parse(lineDict["minimum_grade"]),   //int minimumStars,
																				   double.Parse(lineDict["level_cost_base"], CultureInfo.InvariantCulture),    //double levelCostBase,
																				   double.Parse(lineDict["level_cost_exp"], CultureInfo.InvariantCulture),    //double levelCostExponent,
																				   double.Parse(lineDict["damage_base"], CultureInfo.InvariantCulture),    //double damageBase,
																				   double.Parse(lineDict["damage_exp"], CultureInfo.InvariantCulture),    //double damageExponent,
																				   double.Parse(lineDict["health_base"], CultureInfo.InvariantCulture),    //double healthBase,
																				   double.Parse(lineDict["health_exp"], CultureInfo.InvariantCulture),    //double healthExponent,
																				   double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture),    //double cooldown,
																				   double.Parse(lineDict["crit_chance"], CultureInfo.InvariantCulture),    //double critChance,
																				   double.Parse(lineDict["crit_damage"], CultureInfo.InvariantCulture),    //double critMultiplier,
																				   double.Parse(lineDict["special_damage"], CultureInfo.InvariantCulture),    //double specialMultiplier,
																				   double.Parse(lineDict["special_strength"], CultureInfo.InvariantCulture),    //double specialStrength,
																				   double.Parse(lineDict["special_duration"], CultureInfo.InvariantCulture),    //double specialDuration,
																				   double.Parse(lineDict["special_cooldown"], CultureInfo.InvariantCulture),    //double specialCooldown,
																				   bool.Parse(lineDict["flippable"]),    //bool flippable,
																				   lineDict.ContainsKey("can_be_rival") ? bool.Parse(lineDict["can_be_rival"]) : true, // bool canBeRival
																					 minCircuit,
																					 lineDict.ContainsKey("circuit_availability_loc") ? lineDict["circuit_availability_loc"] : string.Empty // string circuitAvailabilityLoc
																				   );


				teammates[teammate.Identifier] = teammate;
			});
		}

		/// <summary>
		/// A row is used unless its optional "valid" column parses as false; a value that fails to
		/// parse leaves it valid. The Boost is built from the "boost."-prefixed columns before the
		/// lookup check, so an unresolved row still has an identifier to log. The affinity is
		/// stored on its target teammate only when both identifiers resolve.
		/// </summary>
		private IEnumerator LoadAffinities()
		{
			yield return CSVLoader.ReadCSVFromFileRoutine("affinities", (Dictionary<string, string> lineDict) => {
				var source = lineDict["source"];
				var target = lineDict["target"];
				string validString;
				bool valid = true;
				if (lineDict.TryGetValue("valid", out validString)) {
					try {
						valid = bool.Parse(validString);
					} catch (Exception) {
					}
				}
				if (valid) {
					Teammate sourceTeammate = null;
					Teammate targetTeammate = null;
					bool hasSource = teammates.TryGetValue(source, out sourceTeammate);
					bool hasTarget = teammates.TryGetValue(target, out targetTeammate);

					Boost boost = Boost.FromCSVDict(lineDict, "boost.");

					if (hasSource && hasTarget) {
						var affinity = new Affinity(sourceTeammate, targetTeammate, boost);
						affinity.TargetTeammate.AddAffinity(affinity);
					}

					// Unresolved identifiers are collected only in the editor; in builds they are
					// dropped without a message.
					if (UnityEngine.Application.isEditor) {
						if (!hasSource) {
							LogInvalidAffinity(boost.Identifier, source);
						}
						if (!hasTarget) {
							LogInvalidAffinity(boost.Identifier, target);
						}
					}
				}
			});
		}

		/// <summary>
		/// The header is appended once. Each later entry is appended after it, prefixed by a tab,
		/// with no line break in between.
		/// </summary>
		private void LogInvalidAffinity(string boostId, string teammateId)
		{
			if (invalidAffinityMessage == null) {
				invalidAffinityMessage = new StringBuilder();
				invalidAffinityMessage.AppendFormat("<size=18><color=red><b>INVALID AFFINITIES FOUND:</b></color></size>");
			}
			invalidAffinityMessage.AppendFormat("\tID: {0}, Teammate:{1}", boostId, teammateId);
		}

		/// <summary>
		/// Clearing the builder after printing means a later load starts a fresh list.
		/// </summary>
		private void PrintAffinityWarnings()
		{
			if (invalidAffinityMessage != null) {
				EditorLog.LogWarning(invalidAffinityMessage.ToString());
				invalidAffinityMessage = null;
			}
		}

		/// <summary>
		/// Every teammate is reset, but starting cards are reapplied only on a full reset.
		/// </summary>
		public void Reset(bool full = false)
		{
			var keys = new List<Teammate>(teammates.Values);
			for (int keyIdx = 0; keyIdx < keys.Count; keyIdx++) {
				var teammate = keys[keyIdx];
				teammate.Reset(true, full);
			}
			if (full) {
				SetState();
			}
		}

		/// <summary>
		/// Each starting card is put at level 1, its minimum grade, with no fragments, no sustained
		/// damage and no special used. A null list or an unknown identifier is skipped.
		/// </summary>
		public void SetState()
		{
			var startingTeammates = ConfigManager.instance.StartingCards;
			if (startingTeammates != null) {
				for (int teammateIdx = 0; teammateIdx < startingTeammates.Count; teammateIdx++) {
					var teammate = TeammateForIdentifier(startingTeammates[teammateIdx]);
					if (teammate != null) {
						teammate.SetState(1, teammate.MinimumGrade, 0, 0, Teammate.HASNT_USED_SPECIAL);
					}
				}
			}
		}
		#endregion

		#region Raise Teammates
		/// <summary>
		/// Returns null for an unknown identifier; a null identifier makes Dictionary.TryGetValue
		/// throw.
		/// </summary>
		public Teammate TeammateForIdentifier(string identifier)
		{
			Teammate teammate;
			teammates.TryGetValue(identifier, out teammate);
			return teammate;
		}

		/// <summary>
		/// Moves up one level, charged at the upgrade price rather than the hire price.
		/// </summary>
		public void LevelUpTeammate(Teammate teammate)
		{
			LevelUpTeammate(teammate, teammate.Level + 1, false, true);
		}

		/// <summary>
		/// Both prices are computed for toLevel, and coins are deducted with no balance check here,
		/// so callers must confirm the player can pay. The level event fires before a hire unlocks
		/// passive skills up to the new level.
		/// </summary>
		public void LevelUpTeammate(Teammate teammate, int toLevel, bool hire = false, bool chargeForUpgrade = true)
		{
			if (chargeForUpgrade) {
				InventoryManager.instance.ChangeCoins(hire ? -teammate.HireCost(toLevel) : -teammate.LevelUpgradeCost(toLevel));
			}

			teammate.SetLevel(toLevel);

			if (OnTeammateLeveledUp != null) {
				OnTeammateLeveledUp(teammate);
			}

			if (hire) {
				PassiveSkillManager.instance.UnlockSkillsUpToCurrentLevel(teammate);
			}
		}

		/// <summary>
		/// Throws on an already unlocked teammate. The starting level is the highest teammate level
		/// plus the config bonus: with a highest level of 40 and a bonus of 5, the teammate unlocks
		/// at 45. The star boost is refreshed because this teammate's grade now counts.
		/// </summary>
		public void UnlockTeammate(Teammate teammate, bool silent = false)
		{
			if (teammate.IsUnlocked()) {
				throw new ArgumentException(teammate.Name + " is already unlocked");
			}
			teammate.Unlock(GetHighestLevel() + ConfigManager.instance.TeammateUnlockLevelBonus);

			PassiveSkillManager.instance.UnlockSkillsUpToCurrentLevel(teammate);
			ApplyDamageBoostForStars();

			if (!silent) {
				OnTeammateUnlock(teammate);
			}
		}

		/// <summary>
		/// The prior state is captured before Upgrade so the right events can be chosen.
		/// GetHighestLevel includes this teammate, so with levels 10 and 30 and a bonus of 2,
		/// upgrading the level-10 teammate sets it to 32. A teammate that was locked reports an
		/// unlock, not an upgrade.
		/// </summary>
		public void UpgradeTeammate(Teammate teammate)
		{
			bool wasUnlocked = teammate.IsUnlocked();
			var previousGrade = teammate.Grade;
			int previousLevel = teammate.Level;

			teammate.Upgrade();
			teammate.SetLevel(GetHighestLevel() + ConfigManager.instance.TeammateUnlockLevelBonus);
			PassiveSkillManager.instance.UnlockSkillsUpToCurrentLevel(teammate);
			ApplyDamageBoostForStars();

			if (!wasUnlocked) {
				OnTeammateUnlock(teammate);
			} else if (wasUnlocked) {
				if (OnTeammateUpgrade != null) {
					OnTeammateUpgrade(teammate);

					// Sits inside the listener check, so this analytics event is sent only when
					// OnTeammateUpgrade has a subscriber.
					AnalyticsManager.instance.TagEvent("Teammate Upgraded", new Dictionary<string, object> {
						{ "Identifier", teammate.Identifier },
						{ "Previous Rank", previousGrade },
						{ "New Rank", teammate.Grade },
					});
				}
			}

			if (previousLevel != teammate.Level) {
				if (OnTeammateLeveledUp != null) {
					OnTeammateLeveledUp(teammate);
				}
			}
		}

		/// <summary>
		/// Public so unlock flows outside UnlockTeammate can raise the same event and analytics.
		/// </summary>
		public void OnTeammateUnlock(Teammate teammate)
		{
			if (OnTeammateUnlocked != null) {
				OnTeammateUnlocked(teammate);
			}

			AnalyticsManager.instance.TagEvent("Unlock Teammate", new Dictionary<string, object> {
				{ "Identifier", teammate.Identifier },
				{ "Name", teammate.Name },
				{ "Female", teammate.IsFemale },
				{ "Combatant Type", teammate.CombatantTypeId },
				{ "Base Star Level", teammate.MinimumGrade },
				{ "Star Level", teammate.Grade },
				{ "Shards", teammate.Fragments },
			});
		}
		#endregion

		/// <summary>
		/// Locked teammates count too. Starts at 1, or at the player's level when includePlayer is
		/// set, so an empty roster returns that starting value.
		/// </summary>
		public int GetHighestLevel(bool includePlayer = false)
		{
			var teammates = GetAllTeammates();
			int highestLevel = includePlayer ? PlayerManager.instance.Player.Level : 1;
			for (int teammateIdx = 0; teammateIdx < teammates.Count; teammateIdx++) {
				highestLevel = Math.Max(highestLevel, teammates[teammateIdx].Level);
			}

			return highestLevel;
		}

		/// <summary>
		/// Fragments added to a locked teammate can chain several upgrades in one call. The loop
		/// ends only when MaxGrade is reached or the fragments fall short, so each UpgradeTeammate
		/// must raise Grade or lower Fragments. Unlocked teammates only accumulate fragments here.
		/// The event always reports the amount added.
		/// </summary>
		public void AddFragmentsToTeammate(Teammate teammate, int amount)
		{
			teammate.AddFragments(amount);

			if (!teammate.IsUnlocked()) {
				while (teammate.Grade < ConfigManager.instance.MaxGrade() && teammate.Fragments >= teammate.FragmentsForNextGrade()) {
					UpgradeTeammate(teammate);
				}
			}

			if (OnTeammateAddedFragments != null) {
				OnTeammateAddedFragments(teammate, amount);
			}
		}

		#region Teammate Listing
		/// <summary>
		/// Returns a new list, so callers may change it without touching the dictionary.
		/// </summary>
		public List<Teammate> GetAllTeammates()
		{
			return new List<Teammate>(teammates.Values);
		}
		#endregion

		#region Star Listing
		/// <summary>
		/// Only unlocked teammates count: unlocked grades 3 and 5 plus a locked grade 2 give 8.
		/// </summary>
		public int GetTotalStars()
		{
			var teammates = GetAllTeammates();
			int totalStars = 0;
			for (int idx = 0; idx < teammates.Count; idx++) {
				if (teammates[idx].IsUnlocked()) {
					totalStars += teammates[idx].Grade;
				}
			}
			return totalStars;
		}

		/// <summary>
		/// Linear in stars: 8 stars at a per-star bonus of 0.05 give 0.4.
		/// </summary>
		public double GetBoostForStars(int stars)
		{
			return stars * ConfigManager.instance.DamageBonusPerStar;
		}

		public double GetBoostForStars()
		{
			return GetBoostForStars(GetTotalStars());
		}

		/// <summary>
		/// Each call builds a new infinite-duration global damage boost with the same identifier
		/// and category and runs it, then returns it to the caller.
		/// </summary>
		public Boost ApplyDamageBoostForStars()
		{
			var amount = GetBoostForStars();
			var boost = new Boost(amount, "global_damage", Boost.InfiniteDuration) { Category = "star_boost", Identifier = "star_boost" };
			BoostManager.instance.RunBoost(boost);
			return boost;
		}
		#endregion
	}
}
