/*
 * Loads perks from the "perks" CSV, keyed by identifier, saves and restores their levels, and
 * applies their boosts through BoostManager. Loading a save happens in two phases.
 * LoadFromSaveState turns legacy grade and fragment data into a pending point total and then
 * applies the v2 levels. LoadFinished grants those points, clears the legacy key and enables
 * boosts for player-wide categories and unlocked teammates. Update checks about once a second,
 * using backend time, to spawn perk points into a capped cache, and CollectPerkPoints moves them
 * into inventory. It also counts perk point purchases within a 24-hour window and stores the
 * chosen perk guide path.
 */
using PlayFab.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using IdleEngine.Models;
using I2.Loc;

namespace IdleEngine.Modules
{
	public class PerkManager : Singleton<PerkManager>, ICSVLoadingManager
	{
		/// <summary>
		/// 86400 seconds is 24 hours. GetPerkPointPurchaseDate resets the purchase count once this
		/// much time has passed.
		/// </summary>
		public const double PerkPointRefreshSeconds = 86400;

		private const string PerksSaveKey = "perks";
		private const string PerksSaveKeyV2 = "perksV2";
		public const string PerkPointCurrency = "perk_point";

		Dictionary<string, Perk> perks;
		public PERK_GUIDE_PATH_SELECTION PerkGuidePathSelection { get; protected set; }
		public Action<Perk> OnPerkUnlocked;
		public Action<Perk> OnPerkLeveledUp;
		public event Action<int> OnPerkPointSpawn;
		public event Action<int> OnPerkPointClaimed;
		/// <summary>
		/// The UTC backend time of the next point spawn. Null means the timer has not started, and
		/// UpdateSpawnTime then treats it as the current time.
		/// </summary>
		protected DateTime? nextSpawn = null;

		/// <summary>
		/// Points that have spawned but not been collected yet. UpdateSpawnTime keeps this at or
		/// below PerkPointCachedMax.
		/// </summary>
		int cachedPerkPoints = 0;
		/// <summary>
		/// Seconds accumulated since the last spawn check.
		/// </summary>
		float elapsed = 0;
		/// <summary>
		/// Points from the legacy save format, held until LoadFinished grants them.
		/// </summary>
		double legacyPoints = 0;
		DateTime? perkPointPurchaseDate = null;
		int numPerkPointPurchases = 0;
		public double LastPrestigePerkAttained = 0;

		public PerkManager() { }

		protected override void Awake()
		{
			base.Awake();
			Singleton<PlayerManager>.instance.OnPrestige += OnPrestige;
			Singleton<TeammateManager>.instance.OnTeammateUpgrade += OnTeammateUpgraded;
			Singleton<TeammateManager>.instance.OnTeammateUnlocked += OnTeammateUpgraded;
		}

		public IEnumerator LoadData()
		{
			yield return LoadPerks();
		}

		IEnumerator LoadPerks()
		{
			perks = new Dictionary<string, Perk>();

			// PerksSaveKey doubles as the name of the CSV file.
			yield return CSVLoader.ReadCSVFromFileRoutine(PerksSaveKey,
				delegate (Dictionary<string, string> lineDict)
				{
					if(string.IsNullOrEmpty(lineDict["category"]))
					{
						// skip totally empty lines
						return;
					}
					// Blank unlock_threshold and max_level become 0. slot, cost_base and cost_exp
					// must parse or the row throws.
					var perk = new Perk(
						lineDict["identifier"],
						(Perk.PerkCategory)Enum.Parse(typeof(Perk.PerkCategory), lineDict["category"]),
						lineDict["category_id"],
						string.IsNullOrEmpty(lineDict["unlock_threshold"]) ? 0 : Convert.ToInt32(lineDict["unlock_threshold"]),
						Convert.ToInt32(lineDict["slot"]),
						string.IsNullOrEmpty(lineDict["max_level"]) ? 0 : Convert.ToInt32(lineDict["max_level"]),
						Convert.ToDouble(lineDict["cost_base"], CultureInfo.InvariantCulture),
						Convert.ToDouble(lineDict["cost_exp"], CultureInfo.InvariantCulture),
						lineDict["sprite"],
						Boost.FromCSVDict(lineDict, "boost.")
					);
					// A duplicate identifier replaces the earlier row.
					perks[perk.Identifier] = perk;
				}
			);
		}

		public void AttachSaveListeners()
		{
			Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
			Singleton<SaveManager>.instance.OnSaveStateLoadFinished += LoadFinished;
			Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		}

		public void LoadFromSaveState(ISaveState saveState)
		{
			// Do any necessary loading and transformation of perks first. Effectively overwrites the
			// new perk structure with the legacy perk structure, making manual editing of save states
			// sane for this perk version.
			LoadLegacyPerks(saveState);

			// Saved levels are written straight into Level. Unknown identifiers are logged and
			// skipped, and perks missing from the save keep their current level.
			var perksLoaded = saveState.ValueOrDefault<Dictionary<string, int>>(PerksSaveKeyV2, null, "teammate_data");
			if(perksLoaded != null)
			{
				var keys = new List<string>(perksLoaded.Keys);
				for(int i = 0; i < keys.Count; i++)
				{
					var key = keys[i];
					var perk = PerkForIdentifier(key);
					if(perk == null)
					{
						EditorLog.Log("WARN: Perk " + key + " not found");
					}
					else
					{
						perk.Level = perksLoaded[key];
					}
				}
			}

			string loadDateString = saveState.ValueOrDefault<string>("next_perk_spawn", null);
			if(!String.IsNullOrEmpty(loadDateString))
			{
				// Saved with the round-trip "O" format and converted to UTC.
				nextSpawn = DateTime.Parse(loadDateString).ToUniversalTime();
			}

			cachedPerkPoints = saveState.ValueOrDefault<int>("cached_perk_points", 0);

			string perkPointPurchaseDateStr = saveState.ValueOrDefault<string>("perk_point_purchase_date", null);
			if(!String.IsNullOrEmpty(perkPointPurchaseDateStr))
			{
				perkPointPurchaseDate = DateTime.Parse(perkPointPurchaseDateStr).ToUniversalTime();
				// The purchase count is only restored when a purchase window date was saved.
				numPerkPointPurchases = saveState.ValueOrDefault<int>("num_perk_point_purchases", 0);
			}

			// Falls back to None when the key is missing. Enum.Parse throws on a name the enum
			// does not define.
			PerkGuidePathSelection = (PERK_GUIDE_PATH_SELECTION)Enum.Parse(typeof(PERK_GUIDE_PATH_SELECTION), saveState.ValueOrDefault<string>("perk_guide_path_selection", PERK_GUIDE_PATH_SELECTION.None.ToString()));
		}

		/// <summary>
		/// Reads in the saved data for the old perks structure, then loads in the specified number of perk points to be granted 
		/// when the game load is finished
		/// </summary>
		private void LoadLegacyPerks(ISaveState saveState)
		{
			// Each legacy entry holds "g" for grade and "f" for fragments, and "i" is used only
			// for logging. An entry with grade above 0 adds GetFragmentCostForGrade(grade) plus
			// its fragment count to the total.
			var perksLoaded = saveState.ValueOrDefault<List<object>>(PerksSaveKey, null, "teammate_data");
			if(perksLoaded == null)
			{
				return;
			}

			double points = 0;
			for(int i = 0; i < perksLoaded.Count; i++)
			{
				var perkData = perksLoaded[i] as JsonObject;
				int grade = (int)Singleton<ConfigManager>.instance.EntryOrDefault<double>(perkData, "g", 0);
				if(grade > 0)
				{
					int fragCount = (int)Singleton<ConfigManager>.instance.EntryOrDefault<double>(perkData, "f", 0);
					points += Singleton<ConfigManager>.instance.GetFragmentCostForGrade(grade) + fragCount;
					Debug.Log("*****ADDING "+ Singleton<ConfigManager>.instance.GetFragmentCostForGrade(grade) + " for grade "+grade+" perk "+ Singleton<ConfigManager>.instance.EntryOrDefault<string>(perkData, "i", null) + " with frags "+fragCount+" for a total of "+points);
				}
			}
			legacyPoints = points;
		}

		/// <summary>
		/// Clearing the legacy key in the save state stops a later load from granting the same
		/// points again. The admin message is set only when no other message is waiting.
		/// </summary>
		public void LoadFinished(ISaveState saveState)
		{
			if(legacyPoints > 0)
			{
				Singleton<InventoryManager>.instance.ChangeInventory(PerkPointCurrency, legacyPoints, false);
				saveState.SetValue(PerksSaveKey, null, "teammate_data");
				legacyPoints = 0;
				if(String.IsNullOrEmpty(Singleton<SaveManager>.instance.AdminMessage))
				{
					Singleton<SaveManager>.instance.AdminMessage = LocalizationManager.GetTermTranslation("Message/PerkTransition");
				}
			}

			// Sends unlock notices for the current prestige count and enables player-wide perk
			// boosts. After that, each unlocked teammate's perks are enabled.
			OnPrestige(false);
			var allTeammates = Singleton<TeammateManager>.instance.GetAllTeammates();
			for(int i = 0; i < allTeammates.Count; i++)
			{
				var tm = allTeammates[i];
				if(tm.IsUnlocked())
				{
					Singleton<PerkManager>.instance.SetEnabled(true, Perk.PerkCategory.Teammate, tm.Identifier);
				}
			}
		}

		/// <summary>
		/// Only perks above level 1 are written, and the v2 key is written only when at least one
		/// is. The purchase date goes through GetPerkPointPurchaseDate first, so an expired window
		/// is not saved.
		/// </summary>
		public void SaveToSaveState(ISaveState saveState)
		{
			Dictionary<string, int> result = new Dictionary<string, int>();
			var perkKeys = new List<string>(perks.Keys);
			for(int i = 0; i < perkKeys.Count; i++)
			{
				string key = perkKeys[i];
				var perk = PerkForIdentifier(key);
				if(perk.Level > 1)
				{
					result[perk.Identifier] = perk.Level;
				}
			}
			if(result.Count > 0)
			{
				saveState.SetValue(PerksSaveKeyV2, result, "teammate_data");
			}

			if(nextSpawn != null)
			{
				saveState.SetValue("next_perk_spawn", nextSpawn.Value.ToString("O"));
			}

			saveState.SetValue("cached_perk_points", cachedPerkPoints);

			if(GetPerkPointPurchaseDate() != null)
			{
				saveState.SetValue("perk_point_purchase_date", perkPointPurchaseDate.Value.ToString("O"));
			}
			saveState.SetValue("num_perk_point_purchases", numPerkPointPurchases);

			saveState.SetValue("perk_guide_path_selection", PerkGuidePathSelection.ToString());
		}

		public void SetPerkGuidePathSelection(PERK_GUIDE_PATH_SELECTION selection)
		{
			PerkGuidePathSelection = selection;
		}

		public Perk PerkForIdentifier(string identifier)
		{
			Perk result;
			perks.TryGetValue(identifier, out result);
			return result;
		}

		public List<Perk> GetAllPerks()
		{
			return new List<Perk>(perks.Values);
		}

		/// <summary>
		/// A null categoryId matches every perk in the category. Results are sorted by Slot
		/// ascending, and OnTeammateUpgraded relies on that order.
		/// </summary>
		public List<Perk> GetPerksByCategory(Perk.PerkCategory category, string categoryId = null)
		{
			var allPerks = new List<Perk>(perks.Values);
			var returnPerks = new List<Perk>();
			for(int i = 0; i < allPerks.Count; i++)
			{
				if(allPerks[i].Category == category)
				{
					if(categoryId == null || allPerks[i].CategoryId == categoryId)
					{
						returnPerks.Add(allPerks[i]);
					}
				}
			}
			returnPerks.Sort(delegate (Perk x, Perk y) { return x.Slot.CompareTo(y.Slot); });
			return returnPerks;
		}

		/// <summary>
		/// Only unlocked perks are touched, each through the boost for its current level.
		/// </summary>
		public void SetEnabled(bool enabled, Perk.PerkCategory category, string categoryId = null)
		{
			var allPerks = GetPerksByCategory(category, categoryId);
			for(int i = 0; i < allPerks.Count; i++)
			{
				if(allPerks[i].IsUnlocked())
				{
					if(enabled)
					{
						Singleton<BoostManager>.instance.RunBoost(allPerks[i].GetCurrentBoost());
					}
					else
					{
						Singleton<BoostManager>.instance.CancelBoost(allPerks[i].GetCurrentBoost());
					}
				}
			}
		}

		public void LevelUpPerk(Perk perk)
		{
			// Returns without any change when the player has too few perk points. The cost is read
			// before the level is increased, so it is the price of the current level.
			if(Singleton<InventoryManager>.instance.InventoryOfItem(PerkPointCurrency, true) < perk.LevelUpgradeCost())
			{
				return;
			}
			Singleton<InventoryManager>.instance.ChangeInventory(PerkPointCurrency, -perk.LevelUpgradeCost(), false);
			perk.Level++;

			var newBoost = perk.GetCurrentBoost();

			// Check if the boost has already been run before applying it.
			if(Singleton<BoostManager>.instance.GetRunningBoost(newBoost.Category, newBoost.Identifier, newBoost.Constant) != null)
			{
				Singleton<BoostManager>.instance.RunBoost(newBoost);
			}

			if(OnPerkLeveledUp != null)
			{
				OnPerkLeveledUp(perk);
			}
		}

		public int GetTotalPerkLevels()
		{
			int points = 0;
			foreach(Perk perk in perks.Values)
			{
				points += perk.Level;
			}
			return points;
		}

		/// <summary>
		/// A notice fires only when the prestige count exactly equals a perk's threshold. The b
		/// argument is not used. The three SetEnabled calls then rerun the boosts for player-wide
		/// categories.
		/// </summary>
		public void OnPrestige(bool b)
		{
			if(OnPerkUnlocked != null)
			{
				var allPerks = new List<Perk>(perks.Values);
				for(int i = 0; i < allPerks.Count; i++)
				{
					if(allPerks[i].UnlockThreshold > 0)
					{
						if(Singleton<PlayerManager>.instance.NumPrestiges() == allPerks[i].UnlockThreshold)
						{
							OnPerkUnlocked(allPerks[i]);
						}
					}
				}
			}
			SetEnabled(true, Perk.PerkCategory.Player);
			SetEnabled(true, Perk.PerkCategory.AllTeammates);
			SetEnabled(true, Perk.PerkCategory.CombatantType);
		}

		/// <summary>
		/// PerkSlotUnlocksByGrade[i] is the grade that unlocks slot i. Example: with [1, 3, 5],
		/// reaching grade 3 announces the teammate's perk at sorted position 1. Only the first
		/// matching index is used.
		/// </summary>
		public void OnTeammateUpgraded(IAlliedCombatant combatant)
		{
			SetEnabled(true, Perk.PerkCategory.Teammate, combatant.Identifier);
			if(OnPerkUnlocked != null)
			{
				for(int i = 0; i < Singleton<ConfigManager>.instance.PerkSlotUnlocksByGrade.Count; i++)
				{
					if(Singleton<ConfigManager>.instance.PerkSlotUnlocksByGrade[i] == combatant.Grade)
					{
						var teammatePerks = GetPerksByCategory(Perk.PerkCategory.Teammate, combatant.Identifier);
						if(teammatePerks.Count > i)
						{
							OnPerkUnlocked(teammatePerks[i]);
						}
						break;
					}
				}
			}
		}

		public int GetCachedPerkPoints()
		{
			return cachedPerkPoints;
		}

		public double PerkPointsForPrestige(int stagesCompleted)
		{
			if(stagesCompleted < Singleton<ConfigManager>.instance.PerkPrestigeStageMin)
			{
				return 0;
			}
			double baseLine = Singleton<ConfigManager>.instance.PrestigePPAt100;
			double slope = Singleton<ConfigManager>.instance.PrestigePPSlopeAt100;
			double quadExtraAt2000 = Singleton<ConfigManager>.instance.PrestigePPQuadExtraAt2000;
			// The curve is quadratic in (stages - 100), with the baseline and slope taken at stage
			// 100. Since 1900² = 3,610,000, the quadratic term equals quadExtraAt2000 exactly at
			// stage 2000. The result is floored, and stages below PerkPrestigeStageMin give 0.
			double perkPoints = (quadExtraAt2000 / 3610000d) * Math.Pow(stagesCompleted - 100, 2) + (slope * (stagesCompleted - 100)) + baseLine;
			return Math.Floor(perkPoints);
		}

		public void CollectPerkPoints(int? amount = null)
		{
			if(IsPerkPointsFull())
			{
				nextSpawn = null; //Makes sure the perk point guide will trigger properly in PerkGuideState
			}

			// A missing amount, or one larger than the cache, is reduced to the whole cached
			// amount.
			if(amount == null || (amount != null && amount > cachedPerkPoints))
			{
				amount = cachedPerkPoints;
			}

			Singleton<InventoryManager>.instance.ChangeInventory(PerkPointCurrency, amount.Value, true);

			OnPerkPointClaimed(amount.Value);

			cachedPerkPoints -= amount.Value;
		}

		public bool IsPerkPointsFull()
		{
			return cachedPerkPoints >= Singleton<ConfigManager>.instance.PerkPointCachedMax;
		}

		/// <summary>
		/// Resetting elapsed to 0 drops any fraction over one second, so checks happen at roughly
		/// one-second intervals.
		/// </summary>
		void Update()
		{
			if(elapsed > 1f)
			{
				UpdateSpawnTime();
				elapsed = 0;
			}
			else
			{
				elapsed += Time.deltaTime;
			}
		}

		void UpdateSpawnTime()
		{
			DateTime currentTime = Singleton<BackendManager>.instance.GetTime();
			DateTime endTime = nextSpawn == null ? currentTime : (DateTime)nextSpawn;
			int grantedCount = 0;

			// A spawn time strictly in the past grants random points, clipped to the room left in
			// the cache. A time equal to now, which is what happens when the timer is unset, only
			// schedules the next spawn. Example: max 10, cached 8, a roll of 4 adds 2, fills the
			// cache and ends the loop. The loop also stops once the next time is in the future,
			// and one event reports the whole amount granted.
			while(!IsPerkPointsFull() && endTime <= currentTime)
			{
				if(endTime < currentTime)
				{
					int points = UnityEngine.Random.Range(Singleton<ConfigManager>.instance.PerkPointSpawnAmountMin, Singleton<ConfigManager>.instance.PerkPointSpawnAmountMax);
					points = Math.Min(points, Math.Max(0, Singleton<ConfigManager>.instance.PerkPointCachedMax - cachedPerkPoints));
					cachedPerkPoints += points;
					grantedCount += points;
				}
				nextSpawn = endTime.AddSeconds(UnityEngine.Random.Range(Singleton<ConfigManager>.instance.PerkPointSpawnTimeMin, Singleton<ConfigManager>.instance.PerkPointSpawnTimeMax));
				endTime = (DateTime)nextSpawn;
			}

			if(grantedCount > 0 && OnPerkPointSpawn != null)
			{
				OnPerkPointSpawn(grantedCount);
			}
		}

		public void PrepForPerkGuide()
		{
			//If you've started the Guide but not finished it, then you will always have the max cached perk points, and it will count down the time until the next perk point
			if(Singleton<PerkGuide>.instance.HasGuideStarted() && !Singleton<PerkGuide>.instance.HasGuideFinished())
			{
				// The next spawn is pushed one random interval past the existing nextSpawn, or
				// past now when none is set.
				cachedPerkPoints = Singleton<ConfigManager>.instance.PerkPointCachedMax;
				DateTime currentTime = Singleton<BackendManager>.instance.GetTime();
				DateTime endTime = nextSpawn == null ? currentTime : (DateTime)nextSpawn;
				nextSpawn = endTime.AddSeconds(UnityEngine.Random.Range(Singleton<ConfigManager>.instance.PerkPointSpawnTimeMin, Singleton<ConfigManager>.instance.PerkPointSpawnTimeMax));
			}
		}

		/// <summary>
		/// Returns 0 when the timer is unset or the spawn is already due.
		/// </summary>
		public double SecondsUntilNextSpawn()
		{
			if(nextSpawn == null)
			{
				return 0;
			}
			return Math.Max(0, ((DateTime)nextSpawn - Singleton<BackendManager>.instance.GetTime()).TotalSeconds);
		}

		/// <summary>
		/// The window expires lazily on read and resets the purchase count as a side effect. It
		/// uses the device clock, not backend time.
		/// </summary>
		public DateTime? GetPerkPointPurchaseDate()
		{
			if(perkPointPurchaseDate != null)
			{ 
				if((DateTime.UtcNow - perkPointPurchaseDate).Value.TotalSeconds > PerkPointRefreshSeconds)
				{
					perkPointPurchaseDate = null;
					numPerkPointPurchases = 0;
				}
			}
			return perkPointPurchaseDate;
		}

		/// <summary>
		/// The first purchase after expiry opens a new window, and every call adds one to the
		/// count.
		/// </summary>
		public void UpdatePerkPointPurchaseDate()
		{
			if(GetPerkPointPurchaseDate() == null)
			{
				perkPointPurchaseDate = DateTime.UtcNow;
				numPerkPointPurchases = 0;
			}

			numPerkPointPurchases++;
		}

		public int GetNumPerkPointPurchases()
		{
			// Called for its side effect of expiring an old window before the count is read.
			GetPerkPointPurchaseDate();
			return numPerkPointPurchases;
		}

		public double PerkPointCost()
		{
			return Singleton<ConfigManager>.instance.BoostItemPerkPointsCost;
		}

		/// <summary>
		/// Gives a fraction of the points a prestige at the highest stage would yield, raised to at
		/// least PerkPointRewardMin and then floored. Example: 0.1 of 57 is 5.7, which floors to 5
		/// when the minimum is 3.
		/// </summary>
		public double GetProportionOfPrestigePerkPoints(double proportion)
		{
			int highestStage = Singleton<OpponentManager>.instance.GetHighestStageReached();
			double amount = Singleton<PerkManager>.instance.PerkPointsForPrestige(highestStage) * proportion;
			if(amount < Singleton<ConfigManager>.instance.PerkPointRewardMin)
			{
				amount = Singleton<ConfigManager>.instance.PerkPointRewardMin;
			}
			return Math.Floor(amount);
		}

		public double PerkPointBoostItemAmount()
		{
			return GetProportionOfPrestigePerkPoints(Singleton<ConfigManager>.instance.BoostItemPerkPointsPrestigeProportion);
		}

		/// <summary>
		/// Defines the player's chosen path for the Perk Guide
		/// </summary>
		public enum PERK_GUIDE_PATH_SELECTION
		{
			None,
			Superstar,
			Teammate,
		}
	}
}
