/*
 * Holds one store offer read from configuration: its category, price, platform purchase
 * identifiers, display layout values, and a Yield map from reward id to amount that starts empty
 * and is filled after construction. Purchase state comes from two places. One is the per-schedule
 * count, stored on the instance through SetAmountPurchased and zeroed by GetAmountPurchased when
 * the last purchase is older than the package's current schedule. The other is the lifetime record
 * AchievementManager keeps under "package-" plus the identifier. Limit, expiry and scheduling
 * checks read these values, and the localization helpers build term keys from the identifier.
 */
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Package : IComparable<Package>
{
	public const string TIMED_PACKAGE_CATEGORY = "timed_package";

	public const string GOLD_PACKAGE_CATEGORY = "gold";
	public const string CARD_PACK_PACKAGE_CATEGORY = "card_pack";
	public const string FREE_CARD_PACKAGE_ID = "card_pack.free_pack";

	public const string EVENT_PACKAGE_SUBCATEGORY	= "event_pack";
	public const string EVENT_BUNDLE_SUBCATEGORY	= "event_bundle";

	public const string SPECIAL_DEAL_PACKAGE_SUBCATEGORY = "special_deal";
	/// <summary>
	/// Yield keys that begin with this prefix are the ones GetAllLootDrops treats as loot drops.
	/// </summary>
	public const string LOOT_DROP_PREFIX = "loot_drop-";

	public	Package() {}

	/// <summary>
	/// Copies the config values as given. Only featuredIn is transformed, and the three yield
	/// dictionaries start empty.
	/// </summary>
	public	Package(string associatedEventId,string category, string subcategory, string identifier, 
		string displayName, string details, string iconName, string costCurrency, double costAmount,
		float packImageOffsetX, float packImageOffsetY, 
		float packImageHeight, float packImageRotation, string packMultiplierDisplay, 
		float packImageStackCount, string packNameTerm, string sectionHeaderTerm,
		string bundleCardRangeDisplay,string bundleCardLabel,string bundleShardRangeDisplay,string bundleGoldRangeDisplay,string bundlePerkPointRangeDisplay,
		string bundleValueMultiplier,
		long revenue, string iosIAPIdentifier, string iosTrackingIdentifier,
		string gpIAPIdentifier, string gpTrackingIdentifier, int sort,
		string sashText, string specialType,string bonusText, bool recommended, bool nonconsumable, int buyLimit,
		int globalLimit, int displayAmount, string circuitLimitation, string featuredIn)
	{
		AssociatedEventId = associatedEventId;
		Category       		= category;
		Subcategory            	= subcategory;
		Identifier      	= identifier;
		DisplayName        = displayName;
		Details              = details;
		IconName            = iconName;
		CostCurrency    	= costCurrency;
		CostAmount      	= costAmount;
		Revenue             = revenue;
		this.iosIAPIdentifier     	= iosIAPIdentifier;
		this.iosTrackingIdentifier  = iosTrackingIdentifier;
		this.gpIAPIdentifier      	= gpIAPIdentifier;
		this.gpTrackingIdentifier   = gpTrackingIdentifier;
		Sort                = sort;
		SashText            = sashText;
		SpecialType			= specialType;
		Recommended			= recommended;
		BonusText			= bonusText;
		Nonconsumable		= nonconsumable;
		BuyLimit			= buyLimit;
		GlobalLimit			= globalLimit;
		SectionHeaderTerm	= sectionHeaderTerm;

		PackImageOffsetX		= packImageOffsetX;
		PackImageOffsetY		= packImageOffsetY;
		PackImageHeight		= packImageHeight;
		PackImageRotation		= packImageRotation;
		PackMultiplierDisplay	= packMultiplierDisplay;
		PackImageStackCount	= packImageStackCount;
		PackNameTerm			= packNameTerm;

		BundleCardRangeDisplay = bundleCardRangeDisplay;
		BundleCardLabel		 = bundleCardLabel;
		BundleShardRangeDisplay = bundleShardRangeDisplay;
		BundleGoldRangeDisplay = bundleGoldRangeDisplay;
		BundlePerkPointRangeDisplay = bundlePerkPointRangeDisplay;
		BundleValueMultiplier  = bundleValueMultiplier;
		
		CircuitLimitation = circuitLimitation;

		// Parse featuredIn into a list of unique featured character IDs
		FeaturedCharacterIds = new List<string> ();
		// Each comma-separated piece is trimmed and kept once, so " Bob, Ann ,Bob" yields [Bob,
		// Ann]. A null or empty featuredIn leaves the list empty.
		if (!string.IsNullOrEmpty (featuredIn)) {
			var featuredSplit = featuredIn.Split (',');
			for (int i = 0; i < featuredSplit.Length; i++) {
				var characterId = featuredSplit [i].Trim ();
				if (!FeaturedCharacterIds.Contains (characterId)) {
					FeaturedCharacterIds.Add (characterId);
				}
			}
		}

		this.DisplayAmount = displayAmount;
		Yield           = new Dictionary<string, double>();
		YieldImages     = new Dictionary<string, string>();
		YieldDescriptions = new Dictionary<string, string>();
	}

	public	string AssociatedEventId { get; protected set; }
	public	string Category { get; protected set; }
	public	string Subcategory { get; protected set; }
	public	string Identifier { get; protected set; }
	public	string DisplayName { get; protected set; }
	public	string Details { get; protected set; }
	public	string IconName { get; protected set; }
	public	string CostCurrency { get; protected set; }
	public	double CostAmount { get; protected set; }
	public	int BuyLimit { get; protected set; }
	public int GlobalLimit { get; protected set; }
	public long Revenue { get; protected set; }
	public	string iosIAPIdentifier { get; protected set; }
	public	string iosTrackingIdentifier { get; protected set; }
	public	string gpIAPIdentifier { get; protected set; }
	public	string gpTrackingIdentifier { get; protected set; }
	public	Dictionary<string,double> Yield { get; protected set; }
	public	Dictionary<string,string> YieldImages { get; protected set; }
	public	Dictionary<string,string> YieldDescriptions { get; protected set; }
	public  int Sort { get; protected set; }
	public 	string SashText { get; protected set; }
	public 	string SpecialType { get; protected set; }
	public	string BonusText { get; protected set; }
	public	bool Recommended { get; protected set; }
	public	bool Nonconsumable { get; protected set; }
	public 	string SectionHeaderTerm { get; protected set; }

	public float PackImageOffsetX { get; protected set; }
	public float PackImageOffsetY { get; protected set; }
	public float PackImageHeight { get; protected set; }
	public float PackImageRotation { get; protected set; }
	public string PackMultiplierDisplay { get; protected set; }
	public float PackImageStackCount { get; protected set; }
	public string PackNameTerm { get; protected set; }

	public string BundleCardRangeDisplay { get; protected set; }
	public string BundleCardLabel { get; protected set; }
	public string BundleShardRangeDisplay { get; protected set; }
	public string BundleGoldRangeDisplay { get; protected set; }
	public string BundlePerkPointRangeDisplay { get; protected set; }
	public string BundleValueMultiplier { get; protected set; }
	public List<string> FeaturedCharacterIds { get; protected set; }

	public int DisplayAmount { get; protected set; }
	public string CircuitLimitation { get; protected set; }
	/// <summary>
	/// LastPurchased and GlobalPurchased are the only publicly settable state. CanBeScheduled,
	/// GetAmountPurchased and GlobalPurchaseLimitExceeded read them.
	/// </summary>
	public DateTime? LastPurchased { get; set; }
	public int GlobalPurchased { get; set; }

	/// <summary>
	/// Debug text listing every yield entry, each followed by a comma, e.g. "Package: p1,
	/// Yield:{gold: 100,}".
	/// </summary>
	public override string ToString()
	{
		string str = "Package: " + Identifier + ", Yield:{";
		foreach (var item in Yield)
			str += item.Key + ": " + item.Value + ",";
		str += "}";
		return str;
	}


	/// <summary>
	/// Orders packages by ascending Sort, so sorting a list puts lower Sort values first.
	/// </summary>
	public int CompareTo(Package package)
	{
		return Sort.CompareTo(package.Sort);
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||. So this is true on iPhone or macOS when iosIAPIdentifier
	/// is non-empty, or on Android when gpIAPIdentifier is non-empty. Every other platform gives
	/// false.
	/// </summary>
	public bool IsIAP()
	{
		return (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) && (iosIAPIdentifier != null && iosIAPIdentifier.Length > 0) || Application.platform == RuntimePlatform.Android && gpIAPIdentifier != null && gpIAPIdentifier.Length > 0;
	}

	/// <summary>
	/// Lifetime count from the achievement record "package-" plus Identifier. Unlike
	/// GetAmountPurchased, it is never reset by a schedule.
	/// </summary>
	public double GetTimesPurchased()
	{
		return AchievementManager.instance.GetRecord("package-" + Identifier);
	}

	public double UpdateTimesPurchased()
	{
		// Adds 1 to that same record and returns whatever UpdateRecord returns.
		return AchievementManager.instance.UpdateRecord("package-" + Identifier, 1);
	}

	/// <summary>
	/// An absolute expiration set here takes priority over any relative one in Expiration.
	/// </summary>
	public void SetExpiration(DateTime expiration)
	{
		this.expires = expiration;
	}

	/// <summary>
	/// Relative expiration is in seconds after the install date. A value of 0 or less counts as no
	/// expiration in HasExpiration.
	/// </summary>
	public void SetExpiration(double expiration)
	{
		this.relativeExpiration = expiration;
	}

	public bool HasExpiration()
	{
		return this.expires.HasValue || relativeExpiration > 0;
	}

	// The game doesn't always attempt to load loc terms with the suffices trimmed.
	private string[] kPackageTermSuffixesToTryTrimmingForLoc = new string[] {"_multi"};
	/// <summary>
	/// Returns the term unchanged when term data exists for it. Otherwise it strips the first
	/// matching suffix, e.g. "Config/Packages/Name/gold_multi" becomes "Config/Packages/Name/gold".
	/// The trimmed term is not looked up again.
	/// </summary>
	private string GetPotentiallyTrimmedTerm(string term)
	{
		if (LocalizationManager.GetTermData(term) == null) {
			for (int i = 0; i < kPackageTermSuffixesToTryTrimmingForLoc.Length; i++) {
				var suffixToTry = kPackageTermSuffixesToTryTrimmingForLoc [i];
				if (term.EndsWith (suffixToTry)) {
					return term.Substring(0, term.Length - suffixToTry.Length);
				}
			}
		}
		return term;
	}

	public string GetNameTerm()
	{
		string term = string.Format("Config/Packages/Name/{0}", this.Identifier);
		term = GetPotentiallyTrimmedTerm(term);
		return term;
	}

	public string GetDescriptionTerm()
	{
		string term = string.Format("Config/Packages/Description/{0}", this.Identifier);
		term = GetPotentiallyTrimmedTerm(term);
		return term;
	}

	/// <summary>
	/// Yield terms put the index before the identifier and are never trimmed.
	/// </summary>
	public string GetYieldTerm(int index)
	{
		return string.Format("Config/Packages/Yield{0}/{1}", index, this.Identifier);
	}

	/// <summary>
	/// Uses the absolute date when one is set; otherwise it returns the install date plus
	/// relativeExpiration seconds, so 86400 gives one day after install. With neither set, it
	/// returns the install date itself.
	/// </summary>
	public DateTime Expiration() {
		if (expires.HasValue)
			return expires.Value;
		else
			return AchievementManager.instance.installDate.AddSeconds(relativeExpiration);
	}

	/// <summary>
	/// A GlobalLimit of 0 or less means unlimited. With a limit of 5, the fifth global purchase
	/// makes this true.
	/// </summary>
	public bool GlobalPurchaseLimitExceeded()
	{
		return GlobalLimit > 0 && GlobalPurchased >= GlobalLimit;
	}

	/// <summary>
	/// Same rule for BuyLimit, checked against the schedule-aware count. Reading that count may
	/// reset it to 0 as a side effect.
	/// </summary>
	public bool PurchaseLimitExceeded() {
		return BuyLimit > 0 && GetAmountPurchased() >= BuyLimit;
	}

	/// <summary>
	/// The global limit blocks scheduling only when the package was bought before and the window
	/// starts at or after the last purchase time passed through Scheduler.Round. In every other
	/// case this returns true.
	/// </summary>
	public bool CanBeScheduled(DateTime start, DateTime end)
	{
		return LastPurchased != null && start >= Scheduler.Round((DateTime) LastPurchased)
			? !GlobalPurchaseLimitExceeded() : true;
	}

	public bool ContainsLootDrop()
	{
		return GetAllLootDrops().Count > 0;
	}

	/// <summary>
	/// Collects Yield keys that start with the loot-drop prefix, in the dictionary's enumeration
	/// order.
	/// </summary>
	public List<string> GetAllLootDrops()
	{
		List<string> lootDrops = new List<string>();
		List<string> keys = new List<string>(Yield.Keys);
		for (int i = 0; i < keys.Count; i++)
		{
			if(keys[i].StartsWith("loot_drop-"))
				lootDrops.Add(keys[i]);
		}
		return lootDrops;
	}

	/// <summary>
	/// Throws KeyNotFoundException if lootDrop is not in Yield. The cast truncates the double
	/// amount toward zero.
	/// </summary>
	public int GetLootDropAmount(string lootDrop)
	{
		return (int)Yield[lootDrop];
	}

	/// <summary>
	/// Per-schedule purchase count. It is set from outside and zeroed lazily by GetAmountPurchased.
	/// </summary>
	private int m_AmountPurchased = 0;
	public void SetAmountPurchased(int amount)
	{
		this.m_AmountPurchased = amount;
	}

	private DateTime? expires = null;
	private double relativeExpiration = 0;

	/// <summary>
	/// If the package has a schedule and the last purchase came before that schedule's start, the
	/// stored count is set to 0 and stays 0. A new run of the offer therefore starts with a fresh
	/// buy allowance. With no schedule or no purchase date, the stored count is returned as it is.
	/// </summary>
	public int GetAmountPurchased()
	{
		SchedulerItem sched = InventoryManager.instance.FindPackageSchedule(this);
		if (sched != null && LastPurchased != null && LastPurchased < sched.start)
		{
			m_AmountPurchased = 0;
		}

		return m_AmountPurchased;
	}
}
