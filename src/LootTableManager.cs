/*
 * Loads loot-table lists and loot entries from two CSV files, then rolls loot from them when a
 * "loot_drop-" inventory item is gained or when RollLoot is called directly. Each list rotates
 * through its tables with a saved index, so consecutive rolls cycle across tables. Rolled loot
 * sits in a pending list that is saved as "type:name:quantity" strings until GrantLoot hands it to
 * the boost, teammate or achievement managers. LoadData must run before rolling, and save
 * listeners re-grant any pending loot once a save finishes loading. A QA queue of rigged loot is
 * served ahead of fresh rolls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;

// LootTableManager gets the given loot script files and preps up LootTables for
// all definitions.  It then handles rolling loot from those tables
public class LootTableManager : Singleton<LootTableManager>, ICSVLoadingManager {
	const string LOOT_TABLES_FILENAME = "loot_tables";
	const string LOOT_FILENAME = "loot";
	const string SAVE_KEY = "loot";

	public const string LOOT_DROP_ITEM_PREFIX = "loot_drop-";
	
	const string LOOT_TABLE_TYPE_HEADER = "kind";
	const string LOOT_TABLE_NAME_HEADER = "identifier";
	const string LOOT_TABLE_QUANTITY_HEADER = "amount";

	public delegate void LootRolledDelegate(Loot[] loot, string tableListIdentifier);
	public LootRolledDelegate OnLootRolled;

	// key is the LootTableList ID
	private Dictionary<string, LootTableList> _lootTableLists = new Dictionary<string, LootTableList>();
	// key is the LootTableID (the columns in loot_tables.csv are the keys)
	private Dictionary<string, LootTable> _lootTables = new Dictionary<string, LootTable>();
	// have to keep track of loot that is granted but waiting for a save before it's pending saved
	private List<Loot> _pendingLoot = new List<Loot>();

	// QA has an easier time rerolling after fixing rewards
	List<Loot> riggedLoot;

	/* 
		Loot from a given table is returned in groups the size of the table
		with equal amounts of loot from each table in that list
		To calculate how many loot items are acheived from each entry:
	    // Look at the current position we're trying to fill. Divide that by
		// how many tables we have to figure out what iteration of the
		// tables we're on.  divide that by how many loot items we are rolling
		// from each table to see how many loot items are thus in the current
		// index grouping we're trying to get filled. Then mod by number of tables
		// to see which group in the current table iteration we should get loot from
	*/

	protected override void Awake() {
		base.Awake();
	}
	public IEnumerator LoadData() {
		// The table-list file must be read first, because ProcessLootLine only feeds loot rows
		// into the LootTables that these rows create.
		yield return CSVLoader.ReadCSVFromFileRoutine(LOOT_TABLES_FILENAME, ProcessLootTableLine);
		yield return CSVLoader.ReadCSVFromFileRoutine(LOOT_FILENAME, ProcessLootLine);

		PrintLootTableWarnings();

		Singleton<InventoryManager>.instance.OnInventoryChanged += OnInventoryChanged;

		// riggedLoot is only created here, so RollLoot, RigOneLoot and RiggedLootCount need
		// LoadData to have finished first.
		riggedLoot = new List<Loot>();
	}

	public void AttachSaveListeners() {
		Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
		Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		Singleton<SaveManager>.instance.OnSaveStateLoadFinished += LoadSaveFinished;
	}

	#region Persistence
	public void LoadFromSaveState(IdleEngine.Models.ISaveState saveState) {
		// Restores each list's rotation index by identifier; saved identifiers that no longer
		// match a loaded list are ignored.
		Dictionary<string, int> lootTableProgress = saveState.ValueOrDefault<Dictionary<string, int>>(key: SAVE_KEY, defaultValue: null);
		if(lootTableProgress != null) {
			foreach(KeyValuePair<string, int> savedTable in lootTableProgress) {
				LootTableList tableList;
				if(_lootTableLists.TryGetValue(savedTable.Key, out tableList)) {
					tableList.index = savedTable.Value;
				}
			}
		}

		List<string> savedPendingLoot = saveState.ValueOrDefault<List<string>>(key: "pending_loot", defaultValue: null);
		if(savedPendingLoot != null) {
			foreach(string lootString in savedPendingLoot) {
				EditorLog.Log("PENDING LOOT found: " + lootString);
				string[] lootArray = lootString.Split(':');
				// Rebuilds a Loot from the "type:name:quantity" form written by SaveToSaveState,
				// for example "Shard:bob:5", with zero for both float fields.
				_pendingLoot.Add(new Loot( (LootType)Enum.Parse(typeof(LootType), lootArray[0]), lootArray[1], int.Parse(lootArray[2]), 0f, 0f ));
			}
		}
	}

	public void SaveToSaveState(IdleEngine.Models.ISaveState saveState) {
		Dictionary<string, int> progress = new Dictionary<string, int>(_lootTableLists.Count);
		foreach(var tableList in _lootTableLists) {
			progress[tableList.Key] = tableList.Value.index;
		}
		// Progress is written only when at least one list exists, while pending_loot is always
		// written, even when empty.
		if(progress.Count > 0) {
			saveState.SetValue(key: SAVE_KEY, value: progress);
		}

		List<string> pendingLootStrings = new List<string>();
		foreach(var loot in _pendingLoot) {
			pendingLootStrings.Add(string.Format("{0}:{1}:{2}", loot.type, loot.name, loot.quantity));
		}
		saveState.SetValue("pending_loot", pendingLootStrings);
	}

	public void LoadSaveFinished(IdleEngine.Models.ISaveState save) {
		if(_pendingLoot.Count > 0) {
			EditorLog.Log("LOOT Table Manager found " + _pendingLoot.Count + " pending loot items. Granting...");
			// Passes false for currencyIsPending because these items were already recorded as
			// pending before the save, and each grant removes the item from _pendingLoot.
			GrantLoot(_pendingLoot.ToArray(), false);
		}
	}
	#endregion

	/// <summary>
	/// Column 0 is the list identifier, column 1 its sprite, and table ids follow until the first
	/// empty cell. For example, ["chest","icon","a","b",""] gives tables [a,b]. A repeated list
	/// identifier makes Dictionary.Add throw.
	/// </summary>
	private void ProcessLootTableLine(string[] line) {
		string identifier = line[0];
		string spriteName = line[1];
		int firstEmptyTable = 2;
		for(; firstEmptyTable < line.Length; ++firstEmptyTable) {
			if(string.IsNullOrEmpty(line[firstEmptyTable])) {
				break;
			}
		}
		string[] tables = new string[firstEmptyTable - 2];
		Array.Copy(line, 2, tables, 0, tables.Length);
		_lootTableLists.Add(identifier, new LootTableList(spriteName, tables));

		// A table id shared by several lists gets only one LootTable.
		for(int i = 0; i < tables.Length; ++i ) {
			if(!_lootTables.ContainsKey(tables[i])) {
				_lootTables.Add(tables[i], new LootTable(tables[i]));
			}
		}
	}

	private void ProcessLootLine(Dictionary<string, string> line) {
		// The kind column is matched to LootType ignoring case, and an unparsable amount defaults
		// to 1. Every table receives the whole row so that each can read its own column.
		LootType lootType = (LootType)Enum.Parse(typeof(LootType), line[LOOT_TABLE_TYPE_HEADER], ignoreCase: true);
		string lootName = line[LOOT_TABLE_NAME_HEADER];
		int lootQuantity;
		if(!int.TryParse(line[LOOT_TABLE_QUANTITY_HEADER], out lootQuantity)) {
			lootQuantity = 1;
		}

		foreach(var table in _lootTables.Values) {
			table.ProcessLine(lootType, lootName, lootQuantity, line);
		}
	}

	private void PrintLootTableWarnings() {
		foreach(var table in _lootTables.Values) {
			table.PrintWarnings();
		}
	}

	private void OnInventoryChanged(string currency, double delta) {
		if(currency == LOOT_DROP_ITEM_PREFIX + "free_pack") {
			return;
		}
		// "loot_drop-chest" gained by 3 splits on '-' into ["loot_drop","chest"] and rolls 3 items
		// from "chest". Losses and the free_pack item never trigger a roll.
		if(currency.StartsWith(LOOT_DROP_ITEM_PREFIX) && delta > 0) {
			string[] splitCurrency = currency.Split('-');
			string lootTableIdentifier = splitCurrency[1];
			RollLoot(lootTableIdentifier, (int)delta);
		}
	}

	private void GrantLoot(Loot[] loot, bool currencyIsPending = true) {
		for(int i = 0; i < loot.Length; ++i) {
			GrantLoot(loot[i], currencyIsPending);
		}
	}

	/// <summary>
	/// Currencies, perks and boss time go through BoostManager under fixed boost names. A wrestler
	/// who is already unlocked turns into fragments instead of a second unlock.
	/// </summary>
	public void GrantLoot(Loot loot, bool currencyIsPending = true) {
		if(loot.type == LootType.HardCurrency) {
			Singleton<BoostManager>.instance.RunBoost( new Boost((double)loot.quantity, "gold", 0), currencyIsPending);
		} else if(loot.type == LootType.SoftCurrency) {
			Singleton<BoostManager>.instance.RunBoost( new Boost((double)loot.quantity, "coin", 0), currencyIsPending);
		} else if(loot.type == LootType.Perk) {
			Singleton<BoostManager>.instance.RunBoost( new Boost((double)loot.quantity, "perk_point", 0), currencyIsPending );
		} else if(loot.type == LootType.BossOnlyTime) {
			Singleton<BoostManager>.instance.RunBoost( new Boost((double)loot.quantity, "boss_only_time", 0), currencyIsPending);
		} else if(loot.type == LootType.Wrestler) {
			Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier(loot.name);
			if(teammate == null) {
				EditorLog.LogFormat("Couldn't find teammate {0}", loot.name);
			} else if(teammate.IsUnlocked()) {
				int fragmentsToAdd = FragmentsForDuplicate(teammate);
				Singleton<TeammateManager>.instance.AddFragmentsToTeammate(teammate, fragmentsToAdd);
				EditorLog.LogFormat("Teammate {0} already unlocked, granting {1} fragments", teammate.Name, fragmentsToAdd);
			} else {
				Singleton<TeammateManager>.instance.UnlockTeammate(teammate, false);
				EditorLog.LogFormat("Unlocking teammate {0}", teammate.Name);
			}
			
		} else if(loot.type == LootType.Shard) {
			Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier(loot.name);
			if(teammate != null) {
				Singleton<TeammateManager>.instance.AddFragmentsToTeammate(teammate, loot.quantity);
			}
		} else if(loot.type == LootType.Attire) {
			Attire attire = Singleton<AttireManager>.instance.GetAttireByIdentifier(loot.name);
			Singleton<AchievementManager>.instance.SetRecord(attire.recordId, attire.recordAmount);
		}
		// Removes the item from the pending list whatever its type, so it is not granted again
		// after the next save load.
		_pendingLoot.Remove(loot);
	}

	public int FragmentsForDuplicate(IdleEngine.Models.Teammate teammate) {
		float fractionToFragment = (float) Singleton<ConfigManager>.instance.UnlockToFragmentFraction;
		int cost = (int) Singleton<ConfigManager>.instance.GetFragmentCostForGrade(teammate.MinimumGrade);
		// Rounds up, so a fraction of 0.5 on a cost of 15 gives ceil(7.5) = 8 fragments.
		int fragments = Mathf.CeilToInt((float)(fractionToFragment * cost));
		return fragments;
	}

	public Loot[] RollLoot(string tableListIdentifier, int count, bool addToPending = true) {
		EditorLog.Log(string.Format("Rolling {0} loot items from table {1}", count, tableListIdentifier));
		// Returns equal amounts from each table
		Loot[] rolledLoot = new Loot[count];

		// QA tool to reroll more rewards again after they have already been rolled
		int riggedCount = 0;
		// Rigged items are taken from the front of the queue first and fill the first slots of the
		// result.
		for(; riggedCount < count && riggedLoot.Count > 0; ++riggedCount) {
			rolledLoot[riggedCount] = riggedLoot.Pop(0);
		}

		int groupSize = 1;
		LootTableList tableList;
		if(!_lootTableLists.TryGetValue(tableListIdentifier, out tableList)) {
			Debug.LogError("LootTableManager::RollOneLoot - Couldn't find '" + tableListIdentifier + "' in _lootTableLists");
			tableList = _lootTableLists[tableListIdentifier];
		}
		groupSize = tableList.Count;

		// When count is a whole multiple of the list size, the rotation is reset to riggedCount
		// before rolling.
		if(count % groupSize == 0) {
			tableList.index = riggedCount;
		} 

		int countPerTable = count / groupSize;
		bool groupByTable = count % groupSize == 0 && riggedCount == 0;
		for(int i = riggedCount; i < count; ++i) {
			// With 6 items from 3 tables, countPerTable is 2. Roll order i=0..5 maps to slots
			// 0,2,4,1,3,5, and each RollOneLoot call advances to the next table, so slots 0–1 come
			// from the first table, 2–3 from the second and 4–5 from the third.
			int lootIndex = groupByTable ? (i % groupSize) * countPerTable + i / groupSize : i;
			rolledLoot[lootIndex] = RollOneLoot(tableListIdentifier);
		}

		// Pending items are saved right away, so a roll survives a restart until GrantLoot
		// consumes it.
		if(addToPending) {
			_pendingLoot.AddRange(rolledLoot);
			if(OnLootRolled != null && rolledLoot.Length > 0) {
				OnLootRolled(rolledLoot, tableListIdentifier);
			}

			Singleton<SaveManager>.instance.Save(true);
		}
		return rolledLoot;
	}

	public int RiggedLootCount() {
		return riggedLoot.Count;
	}

	// QA Method to help with rerolling loot again and again to get particular
	// loot results to fix issues
	public void RigOneLoot(Loot loot) {
		riggedLoot.Add(loot);
	}

	/// <summary>
	/// Expects a "prefix-tableList" name. It rolls from that list, which also advances its
	/// rotation, and queues the result for the next RollLoot. A name without '-' returns a default
	/// Loot.
	/// </summary>
	public Loot RollAndRigOneLoot(string lootItemName) {
		string[] lootSplit = lootItemName.Split('-');
		if(lootSplit.Length < 2) {
			return new Loot();
		}
		Loot loot = RollOneLoot(lootSplit[1]);
		RigOneLoot(loot);
		return loot;
	}

	private Loot RollOneLoot(string tableListIdentifier) {
        LootTableList tableList;
		if(!_lootTableLists.TryGetValue(tableListIdentifier, out tableList)) {
            Debug.LogError("LootTableManager::RollOneLoot - Couldn't find '" + tableListIdentifier + "' in _lootTableLists");
			tableList = _lootTableLists[tableListIdentifier];
        }
		// Uses the list's current table, then advances the index modulo the table count, so three
		// tables cycle 0,1,2,0 across calls.
		string tableId = tableList.GetCurrentTableIdentifier();
		LootTable table = GetLootForTableId(tableId);

		tableList.index = (tableList.index + 1) % tableList.Count;

		// Reroll teammates and shards whose animations aren't downloaded yet
		int attempts = 1000;
		Loot loot = table.Random();
		// Wrestler and Shard results are rerolled until the teammate's animation asset is
		// downloaded. After 1000 rerolls the last result is returned anyway, and any other loot
		// type stops the loop at once.
		while(attempts > 0) {
			if(loot.type != LootType.Wrestler && loot.type != LootType.Shard) {
				break;
			}

			Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier(loot.name);
			if(Singleton<BackendManager>.instance.IsAssetDownloaded("Animations/"+teammate.SkeletonName, requireBundleLoaded:false)) {
				break;
			}
			attempts--;
			loot = table.Random();
		}

		return loot;
	}
	 
	 private LootTable GetLootForTableId(string tableID) {
        // give me a few datatables, separated by '+', but treat it as one datatable
		string[] combinedLootTableIDs = tableID.Split('+');
		var combinedLootTables = new List<LootTable>();
		for(int i = 0; i < combinedLootTableIDs.Length; ++i) {
			string lootTableID = FilterAndReplaceSpecialKeywords(combinedLootTableIDs[i].Trim());
			LootTable lootTable;
			if(!_lootTables.TryGetValue(lootTableID, out lootTable)) {
				Debug.LogError("LootTableManager::RollOneLoot - Couldn't find '" + lootTableID + "' in _lootTables");
				lootTable = _lootTables[lootTableID];
			}
			combinedLootTables.Add(lootTable);
		}
		// Folds the tables left to right, so a, b, c becomes (a+b)+c, and the result is a combined
		// copy with the stored tables left unchanged.
		while(combinedLootTables.Count > 1) {
			var copy = combinedLootTables[0].CreateCombinedCopy(combinedLootTables[1]);
			combinedLootTables[0] = copy;
			combinedLootTables.RemoveAt(1);
		}
		return combinedLootTables[0];
	}

	/// <summary>
	/// Reads count tables starting at the current rotation position without advancing it, collects
	/// every possible loot from each and shuffles the combined list for display.
	/// </summary>
	public List<Loot> FeaturedLoot(string tableListIdentifier, int count = 1) {
		LootTableList tableList = _lootTableLists[tableListIdentifier];
		var aggregateListOfLoot = new List<Loot>();
		for(int i = 0; i < count; ++i) {
			// The offset wraps around, so count can exceed the number of tables and reuse them.
			string tableId = tableList.GetCurrentTableIdentifier(i);
			LootTable table = GetLootForTableId(tableId);
			aggregateListOfLoot.AddRange(table.GetPossibleLoot());
        }
        aggregateListOfLoot.Shuffle();
        return aggregateListOfLoot;
    }

	public int GetLootTableListCount(string tableListIdentifier) {
		LootTableList tableList = _lootTableLists[tableListIdentifier];
        if (tableList != null) {
            return tableList.Count;
        }
		return 0;
	}

	public string FilterAndReplaceSpecialKeywords(string tableID) {
		tableID = tableID.Replace("{circuit}", Singleton<CircuitsManager>.instance.PlayersCurrentCircuit.Identifier);
		return tableID;
	}

    public string GetSpriteName(string tableListIdentifier) {
        LootTableList tableList = null;
        _lootTableLists.TryGetValue(tableListIdentifier, out tableList);
        // Returns null for an unknown list instead of throwing, unlike FeaturedLoot and
        // GetLootTableListCount, which index the dictionary directly.
        return tableList != null ? tableList.spriteName : null;
    }

	private class LootTableList {

		public LootTableList(string spriteName, string[] tableIdentifiers) {
			this.spriteName = spriteName;
			this.tableIdentifiers = tableIdentifiers;
		}

		public string spriteName;
		public string[] tableIdentifiers;
		/// <summary>
		/// Rotation position into tableIdentifiers; it is saved and restored by identifier and kept
		/// below Count by RollOneLoot.
		/// </summary>
		public int index;
		public int Count {
			get {
				return tableIdentifiers.Length;
			}
		}

		public string GetCurrentTableIdentifier(int offset = 0) {
			int tableIndex = (index + offset) % Count;
			return tableIdentifiers[tableIndex];
		}
	}
}
