/*
 * Keeps the player's item counts and the shop's packages, and turns package purchases into
 * inventory changes. Package definitions are read from a CSV in Awake and per-item caps are
 * applied in Start. Once AttachSaveListeners is called, save-state handlers restore counts,
 * item-use logs and per-package purchase records, then build the timed-package schedule after the
 * load finishes. Purchases flow from PurchasePackage through GrantPackageYield into
 * ChangeInventory, which defers while the reset lock is held and otherwise calls _ChangeInventory.
 * _ChangeInventory caps and floors the count, adds gains to session and lifetime totals, logs
 * configured consumption and raises OnInventoryChanged, while pending amounts are tracked beside
 * the real counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab.Json;
using UnityEngine;
using System.Globalization;
using IdleEngine.Extensions;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;

/// <summary>
/// Implements ISchedulable because SetupTimedPackages passes this manager to the Scheduler it
/// builds.
/// </summary>
public class InventoryManager : Singleton<InventoryManager>, ISchedulable {
	public const string GRANTED_PACK_PREFIX = "granted-"; // The prefix for pack items granted as gifts
	public const string MAIN_CURRENCY_ID = "coin"; // The identifier for the main currency
	/// <summary>
	/// These three keys must stay identical in SaveToSaveState and LoadFromSaveState, since loading
	/// indexes each saved package dictionary by them directly.
	/// </summary>
	const string kPackageLastPurchased = "l"; // Key-name for the time when the package was last time purchased
	const string kPackageAmountPurchased = "a"; // Key-name for the amount of a package purchased in a package's available time window
	const string kPackageGlobalPurchased = "g"; // Key-name for the amount of a package purchased ever
	
	const string kDefaultFullCardTerm = "Panels/Shop/Sash/FullCard";
	/// <summary>
	/// Kept as a string because ProcessPackages parses it exactly like a CSV cell.
	/// </summary>
	const string kDefaultPackImageHeight = "170";

	// Callback for when a package is successfully purchased
	public delegate void PackagePurchaseListener(Package package, int count);
	/// <summary>
	/// Invoked by PurchasePackage only when the purchase completes locally (granted pack, revenue
	/// package or currency spend), not when the IAP store flow is started.
	/// </summary>
	public PackagePurchaseListener OnPackagePurchased;

	// Callback for when a package is explicitly NOT purchased
	public delegate void PackagePurchaseFailureListener(Package package, bool userCanceled, string reason);
	public PackagePurchaseFailureListener OnPackagePurchaseFailed;

	/// <summary>
	/// Current counts, read through GetValue and written through SetValue; GetDictionary gives a
	/// plain dictionary for saving and copying.
	/// </summary>
	protected ObfuscatedDictionary inventoryDictionary; // The dictionary of our inventory, where we get the current inventory from

	public Dictionary<string, double> lifetimeInventoryDictionary; // The dictionary of our total inventory earned over a lifetime

	public Dictionary<string, double> sessionInventoryDictionary; // The dictionary of our total inventory earned since last save

	/// <summary>
	/// Amounts here are already included in inventoryDictionary; InventoryOfItem subtracts them
	/// only when includePending is false, and RedeemPendingCurrency counts them down.
	/// </summary>
	public Dictionary<string, double> pendingInventoryDictionary; // The dictionary of our total inventory that we should display as pending (e.g. pending redemption, from packs)

	/// <summary>
	/// Caps are applied only to positive deltas in _ChangeInventory; items without an entry are
	/// uncapped and MaximumForItem reports them as double.MaxValue.
	/// </summary>
	public Dictionary<string, double> inventoryMaximumDictionary; // The maximum amount of an item we are allowed to have

	public Dictionary<string, Package> packages = null; // The dictionary of packages in the game, with identifiers as keys
	public List<Package> packageList = null; // A list of all packages
	public List<Package> recommendedPackageList = null; // A list of all packages that are recommended
	/// <summary>
	/// Filled row by row in ProcessPackages; packages with an empty category are left out of this
	/// lookup.
	/// </summary>
	Dictionary<string, List<Package>> packagesByCategory = null; // A lookup of packages by their category

	/// <summary>
	/// Produced by the Scheduler in SetupTimedPackages and null until then, which GetTimedPackages
	/// and FindPackageSchedule both check for.
	/// </summary>
	public List<SchedulerItem> scheduledPackages = null; // A list of timed packages part of the scheduler
	/// <summary>
	/// Unlike scheduledPackages, these entries get their expiration in GetTimedPackages from the
	/// last circuit completion time plus the item's constraint duration.
	/// </summary>
	public List<SchedulerItem> circuitItems = new List<SchedulerItem>(); // A simple list of timed packages present only in the current circuit
	
	public List<Package> nonconsumablePackageList { get; protected set; } // A list of nonconsumable packages that we can check against to ensure the player doesn't purchase a nonconsumable package again after a restore purchase
	
	public delegate void BackedPurchaseCallback(bool success);
	/// <summary>
	/// Given the package with the smallest yield that covers the requested amount and a random
	/// recommended package; the callback reports whether the caller may go ahead.
	/// </summary>
	public delegate void BackedPurchasePrompt(Package closestPackage, Package recommendedPackage, BackedPurchaseCallback callback);

	public BackedPurchasePrompt ShowBackedPurchasePrompt;

	/// <summary>
	/// Set only inside the ResetInventory methods; ChangeInventory calls made while it is set are
	/// queued in coroutines that apply them once it clears.
	/// </summary>
	protected bool _inventoryLock = false;

	public bool isRestoringPurchases = false; // Whether or not the IAP store restore is currently running for this user
	
	/// <summary>
	/// Keyed by item identifier; _ChangeInventory drops the oldest entry whenever a new one pushes
	/// a list past the configured max_entries.
	/// </summary>
	public Dictionary<string, List<ItemUseLog>> ItemUseLogs { get; protected set; }
	/// <summary>
	/// Raised by _ChangeInventory with the delta after the maximum cap is applied, not the
	/// requested one.
	/// </summary>
	public event Action<string, double> OnInventoryChanged;
	public event Action<string, double> OnPendingInventoryChanged;

    /// <summary>
    /// Creates the empty inventory and loads packages before Start and before any save load, so
    /// LoadFromSaveState can map saved records onto existing packages.
    /// </summary>
    protected override void Awake() {
        base.Awake();
		ItemUseLogs = new Dictionary<string, List<ItemUseLog>>();
		LoadInventory();
		LoadPackages();
	}

	/// <summary>
	/// Without this call the save-state load, save and post-load handlers below are never invoked.
	/// </summary>
	public void AttachSaveListeners() {
		SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
		SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
		SaveManager.instance.OnSaveStateLoadFinished += PostLoad;
	}

	public void LoadFromSaveState(ISaveState saveState) {
		var inv = saveState.ValueOrDefault<Dictionary<string, double>>("inv");
		if (inv == null) {
			// A save without inventory falls back to a copy of the configured initial inventory,
			// so later changes don't alter the config dictionary.
			inv = new Dictionary<string, double>(ConfigManager.instance.InitialInventory);
		}
		LoadInventory(inv);

		// Rebuilt from scratch so logs from an earlier load don't mix with this save's; the flat
		// saved list is regrouped by item identifier.
		ItemUseLogs = new Dictionary<string, List<ItemUseLog>>();
		var itemLogs = saveState.ValueOrDefault<List<object>>("item_logs", new List<object>(), "item_log");
		for (int i = 0; i < itemLogs.Count; i++) {
			var itemLog = (IDictionary<string, object>)itemLogs[i];
			var useLog = ItemUseLog.FromJsonDict(itemLog);
			List<ItemUseLog> itemLogList;
			if (!ItemUseLogs.TryGetValue(useLog.itemID, out itemLogList)) {
				itemLogList = new List<ItemUseLog>();
				ItemUseLogs[useLog.itemID] = itemLogList;
			}
			itemLogList.Add(useLog);
		}

		// Lifetime totals are replaced only when the save has them; otherwise the existing
		// dictionary is kept.
		var lif = saveState.ValueOrDefault<Dictionary<string, double>>("lif");
		if (lif != null) {
			lifetimeInventoryDictionary = lif;
		}
		// The current event_point count is overwritten by its lifetime total, so the saved current
		// value for that item is not used.
		if (lifetimeInventoryDictionary.ContainsKey("event_point")) {
			inventoryDictionary.SetValue("event_point", lifetimeInventoryDictionary["event_point"]);
		}
		// perk_point is rounded down on load, e.g. a saved 12.7 becomes 12.
		var pp = inventoryDictionary.GetValue("perk_point");
		inventoryDictionary.SetValue("perk_point", Math.Floor(pp));
		var pkg = saveState.ValueOrDefault<IDictionary<string, object>>("packages");
		if (pkg != null) {
			var identifiers = new List<string>(pkg.Keys);
			for (int i = 0; i < identifiers.Count; i++) {
				var id = identifiers[i];
				// Saved records for identifiers not present in the loaded packages are skipped.
				if (!packages.ContainsKey(id)) {
					continue;
				}
				var p = packages[id];
				var dict = (pkg[id] as IDictionary<string, object>);
				// SaveToSaveState writes this in round-trip O format; it is converted to UTC here.
				p.LastPurchased = DateTime.Parse(dict[kPackageLastPurchased] as string).ToUniversalTime();
				p.SetAmountPurchased(Convert.ToInt32(dict[kPackageAmountPurchased]));
				p.GlobalPurchased = Convert.ToInt32(dict[kPackageGlobalPurchased]);
			}
		}

		if (pendingInventoryDictionary == null) {
			pendingInventoryDictionary = new Dictionary<string, double>();
		}
	}

	/// <summary>
	/// Runs after the whole save state is loaded, so package purchase records are already restored
	/// when scheduling starts.
	/// </summary>
	public void PostLoad(ISaveState saveState) {
		SetupTimedPackages();
	}

	public void SaveToSaveState(ISaveState saveState) {
		saveState.SetValue("inv", inventoryDictionary.GetDictionary());
		saveState.SetValue("lif", lifetimeInventoryDictionary);
		
		// Per-item logs are flattened into one list; LoadFromSaveState regroups them by item
		// identifier.
		var itemLogs = new List<Dictionary<string, object>>();
		var itemNames = new List<string>(ItemUseLogs.Keys);
		for (int i = 0; i < itemNames.Count; i++) {
			var name = itemNames[i];
			var itemLogList = ItemUseLogs[name];
			for (int j = 0; j < itemLogList.Count; j++) {
				itemLogs.Add(itemLogList[j].ToJsonDict());
			}
		}
		saveState.SetValue("item_logs", itemLogs, "item_log");

		var dict = new Dictionary<string, object>();
		// Only packages bought at least once are written, and if none were the packages key is not
		// set at all, which LoadFromSaveState treats as no records.
		for (int i = 0; i < packageList.Count; i++) {
			var p = packageList[i];
			if (p.LastPurchased != null) {
				dict[p.Identifier] = new Dictionary<string, object> {
					{ kPackageLastPurchased, p.LastPurchased.Value.ToString("O") },
					{ kPackageAmountPurchased, p.GetAmountPurchased() },
					{ kPackageGlobalPurchased, p.GlobalPurchased }
				};
			}
		}
		if (dict.Count > 0) {
			saveState.SetValue("packages", dict);
		}
	}

	/// <summary>
	/// Applies configured caps after Awake has created the empty cap dictionary; LoadFromSaveState
	/// does not touch caps, so these remain after a save load.
	/// </summary>
	void Start () {
		var maxInventory = ConfigManager.instance.MaximumInventory;
		var maxInventoryNames = new List<string>(maxInventory.Keys);
		for (int i = 0; i < maxInventoryNames.Count; i++) {
			SetMaximumForItem(maxInventoryNames[i], maxInventory[maxInventoryNames[i]]);
		}
	}

	void Update () {
		
	}

	/// <summary>
	/// Starts with coin at 0 and fresh session, lifetime and cap dictionaries; saved values arrive
	/// later through LoadFromSaveState.
	/// </summary>
	void LoadInventory () { // Build our inventory dictionary from our current state
		if (inventoryDictionary == null) {
			inventoryDictionary = new ObfuscatedDictionary();
		}
		inventoryDictionary.SetValue(MAIN_CURRENCY_ID, 0);

		sessionInventoryDictionary = new Dictionary<string, double>{{MAIN_CURRENCY_ID, 0}};
		lifetimeInventoryDictionary = new Dictionary<string, double>{{MAIN_CURRENCY_ID, 0}};
		inventoryMaximumDictionary = new Dictionary<string, double>();
	}

    /// <summary>
    /// Replaces the whole current inventory with the given counts, creating the store first if
    /// needed.
    /// </summary>
    public void LoadInventory (Dictionary<string, double> inventoryDictionary) {
		if (this.inventoryDictionary == null) {
			this.inventoryDictionary = new ObfuscatedDictionary();
		}
		this.inventoryDictionary.SetDictionary(inventoryDictionary);
	}

	/// <summary>
	/// ProcessPackages is handed to the CSV reader as a per-row callback, so the lookups it fills
	/// are created before the read, and packageList is built afterwards and sorted by Package's own
	/// ordering.
	/// </summary>
	public void LoadPackages () { // Load our package data from wherever we will be loading it
		packages = new Dictionary<string, Package>();
		packagesByCategory = new Dictionary<string, List<Package>>();
		recommendedPackageList = new List<Package>();
		nonconsumablePackageList = new List<Package>();

		CSVLoader.ReadCSVFromFile("package", ProcessPackages); // Load up all of our package information to populate `packages`

		packageList = new List<Package>(packages.Values);
		packageList.Sort();
	}

	/// <summary>
	/// Optional layout columns fall back to defaults when missing or blank, so only filled-in cells
	/// reach the float.Parse calls below.
	/// </summary>
	public void ProcessPackages (Dictionary<string, string> lineDict) {
		string recommendedKey = null;
		string bonusText = null;
		string nonconsumableKey = null;

		// A package is recommended or nonconsumable when that column holds any non-empty text; the
		// text itself is not used.
		lineDict.TryGetValue("recommended", out recommendedKey);
		lineDict.TryGetValue("nonconsumable", out nonconsumableKey);

		if (!lineDict.TryGetValue("bonus_text", out bonusText)) {
			bonusText = string.Empty;
		}

		string packImageOffsetX = null;
		if (!lineDict.TryGetValue("packImageOffsetX", out packImageOffsetX) || packImageOffsetX == string.Empty) {
			packImageOffsetX = "0";
		}

		string packImageOffsetY = null;
		if (!lineDict.TryGetValue("packImageOffsetY", out packImageOffsetY) || packImageOffsetY == string.Empty) {
			packImageOffsetY = "0";
		}

		string packImageHeight = null;
		if (!lineDict.TryGetValue("packImageHeight", out packImageHeight) || packImageHeight == string.Empty) {
			packImageHeight = kDefaultPackImageHeight;
		}

		string packImageRotation = null;
		if (!lineDict.TryGetValue("packImageRotation", out packImageRotation) || packImageRotation == string.Empty) {
			packImageRotation = "0";
		}

		string packImageStackCount = null;
		if (!lineDict.TryGetValue("packImageStackCount", out packImageStackCount) || packImageStackCount == string.Empty) {
			packImageStackCount = "1";
		}

		string bundleCardLabel = null;
		if (!lineDict.TryGetValue("bundleCardLabel", out bundleCardLabel) || bundleCardLabel == string.Empty) {
			bundleCardLabel = kDefaultFullCardTerm;
		}

		string sectionHeaderTerm = null;
		lineDict.TryGetValue("sectionHeaderTerm", out sectionHeaderTerm);

		string packMultiplierDisplay = null;
		lineDict.TryGetValue("packMultiplierDisplay", out packMultiplierDisplay);

		string packNameTerm = null;
		lineDict.TryGetValue("packNameTerm", out packNameTerm);

		string bundleValueMultiplier = null;
		lineDict.TryGetValue("bundleValueMultiplier", out bundleValueMultiplier);

		// Required columns are indexed directly; decimal fields parse with the invariant culture
		// so a decimal point reads the same on every device locale, and a missing or blank
		// display_amount becomes 0.
		Package newPackage = new Package(  // Returns initialized package object using the specified CSV data 
			lineDict["associated_event_id"],
			lineDict["category"], 
			lineDict["subcategory"],
			lineDict["identifier"], 
			lineDict["display_name"], 
			lineDict["details"], 
			lineDict["icon_name"], 
			lineDict["cost_currency"], 
			double.Parse(lineDict["cost_amount"], CultureInfo.InvariantCulture), 
			float.Parse(packImageOffsetX, CultureInfo.InvariantCulture), 
			float.Parse(packImageOffsetY, CultureInfo.InvariantCulture), 
			float.Parse(packImageHeight, CultureInfo.InvariantCulture), 
			float.Parse(packImageRotation, CultureInfo.InvariantCulture), 
			packMultiplierDisplay, 
			float.Parse(packImageStackCount, CultureInfo.InvariantCulture),
			packNameTerm,
			sectionHeaderTerm,
			lineDict["bundleCardRangeDisplay"], 
			bundleCardLabel,
			lineDict["bundleShardRangeDisplay"],
			lineDict["bundleGoldRangeDisplay"],
			lineDict["bundlePerkPointRangeDisplay"],  
			bundleValueMultiplier,
			long.Parse(lineDict["revenue"]),
			lineDict["ios_iap_identifier"], 
			lineDict["ios_tracking_identifier"], 
			lineDict["gp_iap_identifier"], 
			lineDict["gp_tracking_identifier"], 
			int.Parse(lineDict["sort"]), 
			lineDict["sash_text"], 
			lineDict["special_type"], 
			bonusText,
			!String.IsNullOrEmpty(recommendedKey),
			!String.IsNullOrEmpty(nonconsumableKey),
			Convert.ToInt32(lineDict["buy_limit"]),
			Convert.ToInt32(lineDict["global_limit"]), 
			Convert.ToInt32(!lineDict.ContainsKey("display_amount") || String.IsNullOrEmpty(lineDict["display_amount"]) ? 0 : Convert.ToInt32(lineDict["display_amount"])),
			lineDict["circuit_limitation"],
			lineDict.ContainsKey("featured_in") ? lineDict["featured_in"] : string.Empty
		);

		// Yield columns are numbered from yield0 upward and reading stops at the first missing or
		// blank currency, e.g. with yield0 and yield1 filled and yield2 blank, any yield3 is
		// ignored.
		var yieldCount = 0;
		var yieldCurrencyKey = "yield" + yieldCount + ".currency";
		while (lineDict.ContainsKey(yieldCurrencyKey) && lineDict[yieldCurrencyKey].Length > 0) { // Get our yield information from the next available yield line item
			string imageString;
			string description;
			// A currency repeated within one row overwrites the earlier amount rather than adding
			// to it.
			newPackage.Yield[lineDict[yieldCurrencyKey]] = double.Parse(lineDict["yield" + yieldCount + ".amount"], CultureInfo.InvariantCulture);
			if (lineDict.TryGetValue("yield" + yieldCount + ".image", out imageString) && !String.IsNullOrEmpty(imageString)) {
				newPackage.YieldImages[lineDict[yieldCurrencyKey]] = imageString;
			}
			if (lineDict.TryGetValue("yield" + yieldCount + ".description", out description) && !String.IsNullOrEmpty(description)) {
				newPackage.YieldDescriptions[lineDict[yieldCurrencyKey]] = description;
			}
			yieldCurrencyKey = "yield" + (++yieldCount) + ".currency";
		}

		string expires;
		// A leading tilde marks a relative expiration given as a number, e.g. ~3600 passes 3600 to
		// the numeric overload; otherwise the text is parsed as a date and left unset if it
		// doesn't parse.
		if (lineDict.TryGetValue("expires", out expires) && !String.IsNullOrEmpty(expires)) {
			if (expires.StartsWith("~")) {
				newPackage.SetExpiration(Convert.ToDouble(expires.Replace("~", string.Empty), CultureInfo.InvariantCulture));
			} else {
				DateTime result;
				if (DateTime.TryParse(expires, out result)) {
					newPackage.SetExpiration(result);
				}
			}
		}

		// A later row with the same identifier replaces the earlier one here, but both remain in
		// the category, recommended and nonconsumable lists.
		packages[newPackage.Identifier] = newPackage; // Add our package to our package lookup dictionary

		if (newPackage.Recommended) { // If the package is flagged as recommended, add it to the list of recommended packages
			recommendedPackageList.Add(newPackage);
		}

		if (!String.IsNullOrEmpty(newPackage.Category)) {
			List<Package> categoryPackages = null;
			if (!packagesByCategory.TryGetValue(newPackage.Category, out categoryPackages)) {
				categoryPackages = new List<Package>();
				packagesByCategory[newPackage.Category] = categoryPackages;
			}
			categoryPackages.Add(newPackage);
		}

		if (newPackage.Nonconsumable) { // Register this package in the list of nonconsumable packages so we can check if we can restore, if the player wants to do so
			nonconsumablePackageList.Add(newPackage);
		}
	}

	/// <summary>
	/// Reads the latest package_schedule config from the backend, builds a Scheduler over its
	/// schedule object and stores the resulting items for GetTimedPackages and FindPackageSchedule.
	/// </summary>
	public void SetupTimedPackages () {
		var scheduleString = BackendManager.instance.GetLatestVersionOfConfigFile ("package_schedule");
		var scheduleObj = PlayFabSimpleJson.DeserializeObject(scheduleString) as JsonObject;
		var scheduler = new Scheduler (this, scheduleObj["schedule"] as JsonObject);
		scheduledPackages = scheduler.Schedule ();
		scheduler.PrintSchedule ();
	}

	/// <summary>
	/// Groups consecutive packages sharing an event id, while special_deal and event_bundle
	/// packages always stand alone; e.g. pack A, pack A, special_deal, pack A gives three groups:
	/// [A, A], [special_deal], [A].
	/// </summary>
	public List<List<Package>> GroupTimedPackagesByEventAndType(List<Package> timedPackages) {
		var gp = new List<List<Package>>();
		Package lastPackage = null;
		List<Package> list = null;
		for (int i = 0; i < timedPackages.Count; i++) {
			if (lastPackage == null || lastPackage.Subcategory == "special_deal" || lastPackage.Subcategory == "event_bundle" || lastPackage.AssociatedEventId != timedPackages[i].AssociatedEventId || timedPackages[i].Subcategory == "special_deal" || timedPackages[i].Subcategory == "event_bundle") {
				list = new List<Package> { timedPackages[i] };
				gp.Add(list);
			} else {
				list.Add(timedPackages[i]);
			}
			lastPackage = timedPackages[i];
		}
		return gp;
	}
	
	public List<Package> GetTimedPackages (string subcategory = null, bool exclude = false) {
		return GetTimedPackages(DateTime.MinValue, subcategory, exclude);
	}

	public List<Package> GetTimedPackages (DateTime startedAfter, string subcategory = null, bool exclude = false) { // Returns the packages from the schedule that are available right now
		// Keys are (priority, insertion index), so packages come out by ascending priority and
		// ties keep the order added, scheduled items before circuit items; the index also keeps
		// every key unique.
		var sortedDict = new SortedDictionary<(int, int), Package>(); // by priority, then in the order listed

		if (scheduledPackages == null || scheduledPackages.Count == 0) {
			return new List<Package>(sortedDict.Values);
		}

		var now = BackendManager.instance.GetTime();

		for (int i = 0; i < scheduledPackages.Count; i++) {
			SchedulerItem item = scheduledPackages[i];
			// Only windows open now and starting later than startedAfter are used; the default
			// DateTime.MinValue lets any open window through.
			if (now >= item.start && now < item.end && startedAfter < item.start) {
				Package nextPackage = null;
				if (!packages.TryGetValue(item.identifier, out nextPackage)) {
					EditorLog.Log("Can't find:" + item.identifier + " in packages");
					nextPackage = packages[item.identifier];
				}

				// Circuit-limited packages appear only while the player is in that circuit.
				if (!String.IsNullOrEmpty(nextPackage.CircuitLimitation) && (nextPackage.CircuitLimitation != CircuitsManager.instance.PlayersCurrentCircuit.Identifier)) {
					continue;
				}
				
				// With a subcategory, exclude false keeps only that subcategory and exclude true
				// keeps all others; e.g. special_deal with exclude true drops the special deals.
				if (subcategory == null || nextPackage.Subcategory.Equals(subcategory) != exclude) {
					// Sets the expiration on the shared Package object, so other code reading it
					// sees this window's end.
					nextPackage.SetExpiration(item.end);
					sortedDict.Add ((item.constraints.priority, sortedDict.Count), nextPackage);
				}
			}
		}

		// Circuit items also skip sold-out packages here; scheduled items above are not checked
		// for sell-out in this method.
		for (int i = 0; i < circuitItems.Count; i++) {
			SchedulerItem item = circuitItems[i];
			if (now >= item.start && now < item.end && startedAfter < item.start) {
				Package nextPackage = null;
				if (!packages.TryGetValue(item.identifier, out nextPackage)) {
					EditorLog.Log("Can't find:" + item.identifier + " in packages");
					nextPackage = packages[item.identifier];
				}
				if (!String.IsNullOrEmpty(nextPackage.CircuitLimitation) && (nextPackage.CircuitLimitation != CircuitsManager.instance.PlayersCurrentCircuit.Identifier)) {
					continue;
				}
				if (IsPackageSoldOut(nextPackage)) {
					continue;
				}
				if (subcategory == null || nextPackage.Subcategory.Equals(subcategory) != exclude) {
					// Expiration counts from the last circuit completion, e.g. completion at 12:00
					// with duration 3600 gives 13:00; a package already past that time is dropped
					// even though its window is still open.
					nextPackage.SetExpiration(CircuitsManager.instance.LastCircuitCompletedAt.AddSeconds(item.constraints.duration));
					if (nextPackage.Expiration() > now) {
						sortedDict.Add((item.constraints.priority, sortedDict.Count), nextPackage);
					}
				}
			}
		}

		var list = new List<Package>(sortedDict.Values);
		return list;
	}

	/// <summary>
	/// Returns the first package in priority order that is not sold out, or null when none
	/// qualifies.
	/// </summary>
	public Package GetFeaturedPackage () {
		var timedPackages = InventoryManager.instance.GetTimedPackages();
		if (timedPackages != null) {
			for (int i = 0; i < timedPackages.Count; i++) {
				if (!IsPackageSoldOut(timedPackages[i])) {
					return timedPackages [i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns a copy so callers can reorder or filter it without changing packageList; null before
	/// LoadPackages has run.
	/// </summary>
	public List<Package> Packages () {
		if (packageList == null) {
			return null;
		}
		return new List<Package> (packageList);
	}

	/// <summary>
	/// Returns null for an unknown category; without filtering the cached list itself is returned,
	/// while filtering builds a new list.
	/// </summary>
	public List<Package> PackagesByCategory(string identifier, bool filterAgainstCurrentCircuit = false) {
		List<Package> packagesInCategory = null;
		if (packagesByCategory.ContainsKey(identifier)) {
			packagesInCategory = packagesByCategory[identifier];
			if (filterAgainstCurrentCircuit) {
				var currentCircuitIdentifier = CircuitsManager.instance.PlayersCurrentCircuit.Identifier;
				var filteredPackages = new List<Package>();
				for (int i = 0; i < packagesInCategory.Count; i++) {
					var package = packagesInCategory [i];
					if (String.IsNullOrEmpty(package.CircuitLimitation) || (package.CircuitLimitation == currentCircuitIdentifier)) {
						filteredPackages.Add(package);
					}
				}
				packagesInCategory = filteredPackages;
			}
		}
		return packagesInCategory;
	}

	public bool PurchasePackage (Package package, int count = 1) { // Purchases a certain package with cost or else iap currency and inventories the yield
		var packagePurchased = false;

		// Granted packs are used only when at least count are held, e.g. holding 2 and buying 3
		// falls through to the other paths.
		if (InventoryOfItem (GRANTED_PACK_PREFIX + package.Identifier) >= count) { // Use granted packs first
			ChangeInventory (GRANTED_PACK_PREFIX + package.Identifier, -count);
			GrantPackageYield (package, count);
			packagePurchased = true;
		} else if (package.IsIAP ()) { // Then try if it's an IAP that we can make them buy
			// IAP purchases are forced to a count of one and only start the store flow;
			// packagePurchased stays false, so no record update or OnPackagePurchased happens in
			// this method.
			if (count != 1) {
				Debug.LogError ("Cannot buy multiple IAPs at the same time");
				count = 1;
			}
			IAPManager.instance.BuyProductID (package.Identifier);
		} else if (package.Revenue > 0) { // If this is legacy revenue or compensation, no worries, just give them the yield!
			GrantPackageYield (package, count);
			packagePurchased = true;
		} else {
			var itemAmount = InventoryOfItem (package.CostCurrency);
			// Total cost is CostAmount times count, e.g. 3 packs at 50 need 150 of CostCurrency.
			if (itemAmount >= (package.CostAmount * count)) {
				ChangeInventory (package.CostCurrency, -package.CostAmount * count);
				GrantPackageYield (package, count);
				packagePurchased = true;
				var eventID = string.Empty;
				var liveEvent = LiveEventsManager.instance.MostRelevantEvent ();
				// An event id is reported only for event packs and event bundles while a live
				// event is returned; otherwise it stays empty.
				if (package.Subcategory == "event_pack" || package.Subcategory == "event_bundle") {
					if (liveEvent != null) {
						eventID = liveEvent.eventIdentifier;
					}
				}
				AppsFlyerManager.instance.TrackEvent ("af_spent_credits", new Dictionary<string, string> {
					{ "af_price", package.CostAmount.ToString() },
					{ "af_content_type", package.Category },
					{ "af_content_id", package.Identifier },
				});
				AnalyticsManager.instance.TagEvent ("Gacha Purchased", new Dictionary<string, object> {
					{ "Identifier", package.Identifier },
					{ "Price", package.CostAmount },
					{ "Event ID", eventID },
					{ "Count", count },
					{ "Gold Delta", package.CostCurrency == "gold" ? -package.CostAmount : 0 }
				});
			} else {
				AnalyticsManager.instance.TagEvent ("Gacha Purchase Failed", new Dictionary<string, object> {
					{ "Identifier", package.Identifier },
					{ "Reason", "insufficient_gold" }
				});
			}
		}
		
		// Record updates, the profile counter and listeners run only for purchases completed in
		// this method.
		if (packagePurchased) {
			UpdatePackageRecord (package, count);
			AnalyticsManager.instance.AddToProfileAttribute ("Packs Purchased", count);

			if (OnPackagePurchased != null) {
				OnPackagePurchased (package, count);
			}
		}

		return packagePurchased;
	}

	/// <summary>
	/// A package never bought is never sold out; otherwise the global limit is checked first, and
	/// the per-window limit applies only when the last purchase falls inside the package's
	/// currently open window, so purchases in an earlier window don't count.
	/// </summary>
	public bool IsPackageSoldOut (Package package) {
		if (package.LastPurchased == null) {
			return false;
		}
		if (package.GlobalPurchaseLimitExceeded()) {
			return true;
		}
		var packageSchedule = FindPackageSchedule (package);
		return packageSchedule != null && package.LastPurchased >= packageSchedule.start && package.LastPurchased < packageSchedule.end && package.PurchaseLimitExceeded ();
	}

	/// <summary>
	/// Searches scheduledPackages, then circuitItems, for a window for this package that is open
	/// now and returns the first match; if scheduledPackages is still null, circuit items are not
	/// searched either.
	/// </summary>
	public SchedulerItem FindPackageSchedule(Package package) {
		if (scheduledPackages == null) { return null; }
		var now = BackendManager.instance.GetTime ();
		for (int i = 0; i < scheduledPackages.Count; i++) {
			var packageSchedule = scheduledPackages [i];
			if (packageSchedule.identifier.Equals (package.Identifier) && now >= packageSchedule.start && now < packageSchedule.end) {
				return packageSchedule;
			}
		}
		for (int i = 0; i < circuitItems.Count; i++) {
			var packageSchedule = circuitItems[i];
			if (packageSchedule.identifier.Equals(package.Identifier) && now >= packageSchedule.start && now < packageSchedule.end) {
				return packageSchedule;
			}
		}
		return null;
	}

	/// <summary>
	/// GlobalPurchased always grows by count, but the window amount and LastPurchased change only
	/// when a window is open now; the amount resets first if the last purchase predates this
	/// window, e.g. 2 bought last window then buying 1 now gives 1, not 3.
	/// </summary>
	public void UpdatePackageRecord (Package package, int count = 1) {
		package.GlobalPurchased += count;
		var packageSchedule = FindPackageSchedule (package);
		if (packageSchedule != null) {
			// Reset count if last purchase date was before this window
			if (package.LastPurchased != null) {
				if (package.LastPurchased.Value < packageSchedule.start) {
					package.SetAmountPurchased(0);
				}
			}
			// Add the purchased count to the current count
			package.SetAmountPurchased(package.GetAmountPurchased() + count);
			package.LastPurchased = BackendManager.instance.GetTime ();
		}
	}

	/// <summary>
	/// Unknown identifiers are never schedulable; known ones defer to the package's own check.
	/// </summary>
	public bool CanBeScheduled (string identifier, DateTime start, DateTime end) {
		Package package = null;
		if (!packages.TryGetValue (identifier, out package)) {
			return false;
		} else {
			return package.CanBeScheduled (start, end);
		}
	}

	/// <summary>
	/// With last_purchase_prefix, walks packages prefix1, prefix2 and so on until one is missing,
	/// taking the latest LastPurchased after the install date, rounded by Scheduler.Round; with
	/// shiftable, offsets defaultDate by that many seconds; otherwise returns defaultDate.
	/// </summary>
	public DateTime CustomBaseDate (IDictionary<string, object> config, DateTime defaultDate) {
		object basePackageID;
		if (config.TryGetValue ("last_purchase_prefix", out basePackageID)) {
			var basePackageIDString = basePackageID as string;
			var count = 1;
			var currentDate = Singleton<AchievementManager>.instance.installDate;
			Package nextPackage;
			while (packages.TryGetValue (basePackageIDString + count, out nextPackage)) {
				count++;
				if (nextPackage.LastPurchased != null && (nextPackage.LastPurchased.Value > currentDate)) {
					currentDate = Scheduler.Round (nextPackage.LastPurchased.Value);
				}
			}
			return currentDate;
		} else if (config.TryGetValue ("shiftable", out basePackageID)) {
			return defaultDate.AddSeconds (Convert.ToDouble(basePackageID));
		} else { 
			return defaultDate;
		}
	}

	/// <summary>
	/// Calls back true at once when enough is held; otherwise picks the package whose yield of that
	/// currency covers the whole amount with the smallest such yield, e.g. needing 120 with yields
	/// 100, 250 and 500 picks 250, and calls back false without prompting when none yields enough.
	/// </summary>
	public void AttemptBackedPurchase (string currencyName, double currencyAmount, BackedPurchaseCallback callback) {
		var inventoryValue = InventoryOfItem (currencyName);
		if (inventoryValue >= currencyAmount) { // If they have enough, let them spend!
			callback (true);
		} else {
			Package closestPackage = null;
			for (int i = 0; i < packageList.Count; i++) {
				var package = packageList [i];
				double packageQuantity = 0;
				package.Yield.TryGetValue (currencyName, out packageQuantity);
				if (packageQuantity >= currencyAmount && (closestPackage == null || package.Yield [currencyName] < closestPackage.Yield [currencyName])) {
					closestPackage = package;
				}
			}

			if (closestPackage == null) {
				callback (false);
			} else {
				var recommendedPackage = recommendedPackageList.GetRandom ();
				ShowBackedPurchasePrompt (closestPackage, recommendedPackage, callback);
			}
		}
	}

	public double CurrentCoins (bool includePending = true) {
		return InventoryOfItem (MAIN_CURRENCY_ID, includePending);
	}

	public string CurrentCoinString () {
		return FormatValueString (CurrentCoins ());
	}

	/// <summary>
	/// The result is floored at zero, e.g. 10 held with 15 pending reads as 0 when includePending
	/// is false.
	/// </summary>
	public double InventoryOfItem (string item, bool includePending = true) { // Returns the count of a particular item we have
        var val = inventoryDictionary.GetValue(item);
		if (!includePending) {
			var curPending = 0.0;
			if (pendingInventoryDictionary.ContainsKey (item)) {
				curPending = pendingInventoryDictionary [item];
			}
			val -= curPending;
		}
		return Math.Max(0, val);
	}

	/// <summary>
	/// Items never earned read as 0.
	/// </summary>
	public double LifetimeInventoryOfItem (string item) {
		double amount = 0;
		lifetimeInventoryDictionary.TryGetValue (item, out amount);
		return Math.Max(0, amount);
	}

	public void ChangeInventory (string itemID, double delta, bool treatAsPending = false) { // Changes the current inventory of a particular item by a delta, treated as pending or not (handled somewhere else)
		if (itemID == null) { // Ignore changes without an item
			return;
		}
		// Pending is recorded in addition to the real change below, so the stored count already
		// includes the pending amount.
		if (treatAsPending) {
			var curPending = 0.0;
			if (pendingInventoryDictionary.ContainsKey (itemID)) {
				curPending = pendingInventoryDictionary [itemID];
			}
			pendingInventoryDictionary [itemID] = curPending + delta;
		}
		if (_inventoryLock) {
			StartCoroutine (_ChangeInventoryWrapper (itemID, delta)); // If the inventory is locked, apply the change once it is unlocked
		} else {
			_ChangeInventory (itemID, delta);
		}
	}

	/// <summary>
	/// Counts pending down by delta without touching the stored count, which ChangeInventory
	/// already changed; the animated path spreads the decrease over frames.
	/// </summary>
	public void RedeemPendingCurrency (string itemID, double delta, bool animated = true, int updateIntervals = 8) { // Changes the number of pending currency
		if (itemID == null) {
			return;
		}
		if (!pendingInventoryDictionary.ContainsKey (itemID)) {
			pendingInventoryDictionary [itemID] = 0;
		}
		if (animated) {
			StartCoroutine (_RedeemPendingCurrency (itemID, delta, updateIntervals));
		} else {
			pendingInventoryDictionary [itemID] -= delta;
			if (OnPendingInventoryChanged != null) {
				OnPendingInventoryChanged (itemID, -delta);
			}
		}
	}

	/// <summary>
	/// Splits delta into rounded steps, one per frame, e.g. 90 over 8 intervals gives seven steps
	/// of 11 then one of 13; when delta is below updateIntervals it uses steps of 1, e.g. 5 gives
	/// five steps of 1.
	/// </summary>
	public IEnumerator _RedeemPendingCurrency (string itemID, double delta, int updateIntervals = 8) {
		int ticksRemaining = updateIntervals;
		double tickAmount = Math.Round (delta / updateIntervals);
		if (delta < updateIntervals) {
			ticksRemaining = Mathf.RoundToInt((float)delta);
			tickAmount = 1;
		}
		while (ticksRemaining > 0) {
			ticksRemaining --;
			delta -= tickAmount;

			// The leftover from rounding is added on the last step, so the total removed always
			// equals delta.
			if (ticksRemaining == 0) {
				tickAmount += delta;
			}
			pendingInventoryDictionary [itemID] -= tickAmount;
			if (OnPendingInventoryChanged != null) {
				OnPendingInventoryChanged (itemID, -tickAmount);
			}

			yield return null;
		}
	}

	public IEnumerator _ChangeInventoryWrapper (string itemID, double delta) { // Waits until the inventory is no longer locked, then changes the inventory
		// Polls once per frame until the reset has cleared the lock.
		while (_inventoryLock) {
			yield return null;
		}
		_ChangeInventory (itemID, delta);
	}

	public void _ChangeInventory (string itemID, double delta) { // Does the actual work of changing our inventory
		var curValue = inventoryDictionary.GetValue(itemID);
		double maximum = 0.0;
		// Only increases are capped, e.g. 95 held with cap 100 and delta +20 becomes +5; if the
		// count is already above the cap, a positive delta becomes a decrease down to the cap.
		if (inventoryMaximumDictionary.TryGetValue (itemID, out maximum) && delta > 0 && curValue + delta > maximum) {
			delta = maximum - curValue;
		}

		curValue += delta;
		// The stored count is floored at zero but delta is not adjusted, e.g. 3 held minus 5
		// stores 0 while listeners and the use log get 5 consumed.
		inventoryDictionary.SetValue (itemID, Math.Max(0, curValue));
		if (delta > 0) { // Update our session and lifelong totals
			// TryGetValue leaves 0 for an item not yet tracked, so its first gain starts the
			// session and lifetime totals.
			sessionInventoryDictionary.TryGetValue (itemID, out curValue);
			sessionInventoryDictionary [itemID] = curValue + delta;
			lifetimeInventoryDictionary.TryGetValue (itemID, out curValue);
			lifetimeInventoryDictionary [itemID] = curValue + delta;
		}

		object logInfo;
		// Only decreases of items listed in the consumption log config are logged; an entry that
		// isn't already a dictionary is converted from its JSON form to read max_entries.
		if (delta < 0 && ConfigManager.instance.ItemConsumptionLogInfo.TryGetValue (itemID, out logInfo)) {
			var logInfoDictionary = (logInfo as Dictionary<string, double>);
			if (logInfoDictionary == null) {
				logInfoDictionary = ConfigManager.instance.ConvertFromJSONObject<Dictionary<string, double>>(logInfo);
			}
			List<ItemUseLog> itemUseLogList;
			if (!ItemUseLogs.TryGetValue(itemID, out itemUseLogList)) {
				itemUseLogList = new List<ItemUseLog>();
				ItemUseLogs[itemID] = itemUseLogList;
			}
			itemUseLogList.Add(new ItemUseLog(itemID, -delta, BackendManager.instance.GetTime()));
			// Drops the single oldest entry once the list passes max_entries, e.g. with 5 only the
			// latest 5 remain.
			if (itemUseLogList.Count > (int)logInfoDictionary["max_entries"]) {
				itemUseLogList.Pop(0);
			}
		}

		if (OnInventoryChanged != null) {
			OnInventoryChanged(itemID, delta);
		}
	}

	/// <summary>
	/// Each yield amount is multiplied by count; a nonconsumable package grants its yield only on
	/// its first purchase, except customization- items, which are granted every time, and
	/// UpdateTimesPurchased runs after the grants.
	/// </summary>
	public void GrantPackageYield (Package package, int count = 1) {
		var currencyNames = new List<string>(package.Yield.Keys);
		for (int i = 0; i < currencyNames.Count; i++) {
			var currencyName = currencyNames[i];
			if (!package.Nonconsumable || package.GetTimesPurchased () == 0 || currencyName.StartsWith("customization-")) {
				ChangeInventory (currencyName, package.Yield [currencyName] * count);
			}
		}
		package.UpdateTimesPurchased ();
	}

	/// <summary>
	/// Returns false for consumable packages; a nonconsumable counts as unowned only when every
	/// item it yields is at zero, pending included.
	/// </summary>
	public bool NonconsumablePackageIsUnowned (Package package) {
		if (!package.Nonconsumable) {
			return false;
		}
		var isUnowned = true;
		var currencyNames = new List<string>(package.Yield.Keys);
		for (int i = 0; i < currencyNames.Count; i++) {
			var currencyName = currencyNames[i];
			var currencyCount = InventoryOfItem (currencyName);
			if (currencyCount > 0) {
				isUnowned = false;
				break;
			}
		}
		return isUnowned;
	}

	public void ChangeCoins (double delta, bool treatAsPending = false) { // Convenience function for changing a user's main currency
		ChangeInventory (MAIN_CURRENCY_ID, delta, treatAsPending);
	}

	public void ResetInventory () { // Return our inventory to its default amounts
		ResetInventory (new List<string>());
	}
		
	/// <summary>
	/// Zeroes every held item except the exceptions, then rebuilds session totals as a copy of the
	/// resulting counts, so excepted items keep their current amounts as session totals while
	/// lifetime totals stay as they were.
	/// </summary>
	public void ResetInventory (List<string> exceptions) { // Return our inventory to its default amounts, with some exceptions we shouldn't touch
		_inventoryLock = true;
			
		var keyNames = new List<string>(inventoryDictionary.Keys);
		string itemID = null;
		for (int i = 0; i < keyNames.Count; i++) {
			itemID = keyNames[i];
			if (exceptions.Contains(itemID)) {
				continue;
			}
			inventoryDictionary.SetValue (itemID, 0);
		}

		sessionInventoryDictionary = new Dictionary<string, double>(inventoryDictionary.GetDictionary());
		_inventoryLock = false;
	}

	/// <summary>
	/// Session and lifetime totals are left unchanged.
	/// </summary>
	public void ResetInventoryOfItems (List<string> whitelist) { // Reset only the listed items back to 0
		_inventoryLock = true;

		string itemID = null;
		for (int i = 0; i < whitelist.Count; i++) {
			itemID = whitelist[i];
			inventoryDictionary.SetValue (itemID, 0);
		}
		_inventoryLock = false;
	}

	public void ResetInventoryOfItem (string item) { // Reset the count of a particular item back to 0
		_inventoryLock = true;
		inventoryDictionary.SetValue (item, 0);
		_inventoryLock = false;
	}

	public void SetMaximumForItem (string itemID, double maximum) { // We set a maximum for an item in our inventory, which will automatically constrain the current maximum to this amount
		inventoryMaximumDictionary [itemID] = maximum;
	}

	/// <summary>
	/// Uncapped items report double.MaxValue.
	/// </summary>
	public double MaximumForItem (string itemID) { // Retrieve the maximum currently applied to an item in our inventory
		double maximum = 0.0;
		if (!inventoryMaximumDictionary.TryGetValue (itemID, out maximum)) {
			maximum = double.MaxValue;
		}
		return maximum;
	}

	public string FormatValueString (double value) { // Returns a formatted string from a value
        return StringFormatter.FormatValueString (value);
    }

    public string FormatValueStringShort(double value) { // Returns a short formatted string from a value
		return StringFormatter.FormatValueStringShort(value);
    }

	public Dictionary<string, double> GetInventoryDictionary() {
		return inventoryDictionary.GetDictionary();
	}

	/// <summary>
	/// Builds and caches the culture for the current localization language on first call or when
	/// reset is true; for en-US the percent patterns put the sign directly beside the number, as in
	/// 5% and -5%.
	/// </summary>
	public CultureInfo GetCultureInfo (bool reset = false) {
		if (reset || currentCulture == null) {
			try {
				currentCulture = CultureInfo.CreateSpecificCulture(LocalizationManager.CurrentLanguageCode);
				if (currentCulture.ToString() == "en-US")
				{	// fix annoying negative percent format
					currentCulture.NumberFormat.PercentPositivePattern = 1;
					currentCulture.NumberFormat.PercentNegativePattern = 1;
				}
			} catch (Exception e) {
				// In the editor the failure is rethrown; in builds it is logged and the invariant
				// culture is cached instead, so callers still get a culture.
				if (Application.isEditor) {
					throw e;
				} else {
					EditorLog.Log("ERROR: Setting culture failed: " + e.Message);
					currentCulture = CultureInfo.InvariantCulture;
				}
			}
		}
		return currentCulture;
	}

    CultureInfo currentCulture = null;

	/// <summary>
	/// Floors the product of prestige currency and varA before multiplying by varB, e.g. 7.3 with
	/// varA 2 and varB 3 gives floor(14.6) = 14, then 42.
	/// </summary>
	internal double GetPerkPointCompensationForPrestigeCurrency(double prestigeCurrency) {
		var factor = ConfigManager.instance.PrestigeCompFormula_varA;
		var purchases = ConfigManager.instance.PrestigeCompFormula_varB;
		return Math.Floor (prestigeCurrency * factor) * purchases;
	}

} 
