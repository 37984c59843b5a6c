/*
 * Tracks when each free pack slot recharges and turns elapsed slots into free-pack inventory.
 * _unlockTimes holds one UTC time per slot. It is filled by LoadFromSaveState, which runs through
 * the save listeners, and padded with DateTime.MinValue so there are at least FreePackCount slots.
 * UpdatePackCount counts slots whose time has passed and tops up the item. OpenRechargablePack
 * spends one item for circuit-specific loot and calls FreePackOpened, which schedules another
 * recharge at the end of the queue.
 */
using UnityEngine;
using System.Collections.Generic;
using IdleEngine.Models;
using System;
using TLUtils;
using IdleEngine.Modules;

public class RechargingCardManager : Singleton<RechargingCardManager> {
	private const string kCardUnlockTimes = "ut";
	private const string kBucket = "card_man";
	/// <summary>
	/// Seconds precision only, so fractional seconds are dropped when saving.
	/// </summary>
	private const string ISO8601 = "yyyy-MM-ddTHH:mm:ssZ";

	public const string FREE_PACK_ITEM_ID = "item-free_pack";
	private const string FREE_PACK_LOOT_ITEM_ID_PREFIX = "loot_drop-free_pack_";
	public const string FREE_PACK_LOOT_ITEM_ID_GENERAL = "loot_drop-free_pack";
	private const string FREE_PACK_AD_VIEW_LOOT_ITEM_ID_PREFIX = "loot_drop-free_pack_ad_view_";
	
	List<DateTime> _unlockTimes;

	public Action<string> OnRechargablePackOpened; // (string itemID)

	private void Start() {
    }

	public void AttachSaveListeners() {
		SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
		SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
	}

	public void LoadFromSaveState(ISaveState saveState)
	{
		// A missing key yields null, which leaves every slot at MinValue, meaning ready.
		List<string> _strTimes = saveState.ValueOrDefault<List<string>>(kCardUnlockTimes, null, kBucket);

		_unlockTimes = new List<DateTime> ();
        if(_strTimes != null)
        {
			for(int i = 0; i < _strTimes.Count; ++i)
            {
				try
                {
					// Strings are read as UTC and kept in UTC, matching the UTC time used by
					// FreePackOpened and UpdatePackCount.
					var dt = DateTime.ParseExact(_strTimes[i], ISO8601, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal).ToUniversalTime();
					_unlockTimes.Add(dt);
                }
				catch (FormatException)
                {
					EditorLog.Log("BAD FORMAT on Recharge Card Load");
                }
            }
        }

		// Ensures UpdatePackCount can index FreePackCount slots. Entries beyond that count are
		// kept but never counted.
		while(_unlockTimes.Count < ConfigManager.instance.FreePackCount) {
			_unlockTimes.Add(DateTime.MinValue);
		}
	}

	public void SaveToSaveState(ISaveState saveState)
	{
		List<string> _strTimes = new List<string>();
		for(int i = 0; i < _unlockTimes.Count; i++)
		{
			DateTime current = _unlockTimes[i];
			string stringDate = current.ToString(ISO8601, System.Globalization.CultureInfo.InvariantCulture);

			_strTimes.Add(stringDate);
		}
		saveState.SetValue(kCardUnlockTimes, _strTimes, kBucket);
	}

	public void ResetUnlockTimes() {
		// Every slot becomes MinValue, so all packs count as ready on the next UpdatePackCount.
		_unlockTimes.RemoveRange(0, _unlockTimes.Count);

		while(_unlockTimes.Count < ConfigManager.instance.FreePackCount) {
			_unlockTimes.Add(DateTime.MinValue);
		}
	}

	public bool OpenRechargablePack() {
		string itemID = FREE_PACK_ITEM_ID;
		string lootID = GetFreePackLootId();
		// Math.Round uses banker's rounding by default, so a pack size of 2.5 awards 2 and 3.5
		// awards 4.
		double amount = System.Math.Round( ConfigManager.instance.FreePackSize );

		// Without at least one free-pack item it returns false and changes nothing.
		if(InventoryManager.instance.InventoryOfItem(itemID) >= 1) {
			InventoryManager.instance.ChangeInventory(itemID, -1);

			// Award some free packs
			InventoryManager.instance.ChangeInventory(lootID, amount);

			// Also add the header itme so we don't have to query for every variant in multiple places
            if (lootID.StartsWith(FREE_PACK_LOOT_ITEM_ID_PREFIX))
            {
				InventoryManager.instance.ChangeInventory(FREE_PACK_LOOT_ITEM_ID_GENERAL, 1);
            }

			FreePackOpened();

			if (OnRechargablePackOpened != null)
				OnRechargablePackOpened(itemID);

			return true;
		}

		return false;
	}

	public void FreePackOpened() {
		double packInterval = ConfigManager.instance.FreePackRechargeInterval;
		DateTime now = BackendManager.instance.GetTime(true);

		_unlockTimes.Pop(0);
		// New recharges queue after the last scheduled one. With a one-hour interval at 12:00, a
		// last slot of 13:00 gives 14:00, while a last slot of 11:00 (or MinValue) gives 13:00.
		DateTime lastFeedTime = _unlockTimes.GetLast();
		if(lastFeedTime.CompareTo(now) < 0) {
            _unlockTimes.Add(now.AddSeconds(packInterval));
        }
        else
        {
            _unlockTimes.Add(lastFeedTime.AddSeconds(packInterval));
        }

		return;
	}

	public List<DateTime> UnlockTimes() {
		// Returns a copy, so callers cannot reorder or edit the recharge queue.
		return new List<DateTime>(_unlockTimes);
	}

	public double UpdatePackCount() {
		double numPacks = 0;

		DateTime now = BackendManager.instance.GetTime(true);
		for(int i = 0; i < ConfigManager.instance.FreePackCount; ++i) {
			// MinValue slots are always before now, so they count as ready. A slot equal to now is
			// not yet ready.
			bool ready = (now.CompareTo(_unlockTimes[i]) > 0);
			if (ready)
			{
				numPacks += 1;
			}
		}

		double currentPacks = InventoryManager.instance.InventoryOfItem(FREE_PACK_ITEM_ID);
		// Inventory is only raised to match the ready count, never lowered. For example, with 2
		// ready slots and 1 item held, 1 item is added, and with 3 held nothing changes.
		if(currentPacks < numPacks) {
			InventoryManager.instance.ChangeInventory(FREE_PACK_ITEM_ID, numPacks - currentPacks);
		}

		return numPacks;
	}

	public string GetFreePackAdViewLootId()
    {
		return FREE_PACK_AD_VIEW_LOOT_ITEM_ID_PREFIX + CircuitsManager.instance.PlayersCurrentCircuit.Identifier;
    }

	public string GetFreePackLootId()
    {
		return FREE_PACK_LOOT_ITEM_ID_PREFIX + CircuitsManager.instance.PlayersCurrentCircuit.Identifier;
    }
}
