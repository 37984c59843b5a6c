/*
 * Shows, as a counter on a canvas group, how many perks can be bought right now, for either the
 * player tab or the teammates tab. Update recounts at most once per whole second, and a recount
 * happens immediately when a perk levels up, perk points are claimed or a package is bought. Each
 * count reads the current perk point balance, gets perks by category from PerkManager and counts
 * the purchasable ones. The badge hides when the count is zero or the linked object is active.
 */
using IdleEngine.Models;
using PerkManager = IdleEngine.Modules.PerkManager;
using ConfigManager = IdleEngine.Modules.ConfigManager;
using UnityEngine;
using UnityEngine.UI;

public class PerkBadge : MonoBehaviour {
    private enum PerkKindDisplay {
        Player,
        Teammates,
    }

    [SerializeField]
    private PerkKindDisplay category;

    [SerializeField]
    private CanvasGroup canvas;

    [SerializeField]
    private Text textAmount;

    [SerializeField] private GameObject hideIfActive;

    private int canUpgradeCount;
    /// <summary>
    /// Holds the whole second of the last recount; Update skips work until the integer part of
    /// Time.time moves past it.
    /// </summary>
    private int lastCheck;

    [SerializeField]
    private int maxNumDisplay = 99;
    /// <summary>
    /// Holds the last count written to the label; starting at -1 ensures the first positive count
    /// always writes text.
    /// </summary>
    private int lastCanUpgradeCount = -1;

    void Start()
    {
        UpgradePerkCountForCategory(true);
        Singleton<PerkManager>.instance.OnPerkLeveledUp += OnPerkLeveledUp;
        Singleton<PerkManager>.instance.OnPerkPointClaimed += OnPerkClaimed;
        Singleton<InventoryManager>.instance.OnPackagePurchased += OnPackagePurchased;
    }

    void OnDestroy()
    {
        Singleton<IdleEngine.Modules.PerkManager>.instance.OnPerkLeveledUp -= OnPerkLeveledUp;
        Singleton<IdleEngine.Modules.PerkManager>.instance.OnPerkPointClaimed -= OnPerkClaimed;
        Singleton<InventoryManager>.instance.OnPackagePurchased -= OnPackagePurchased;
    }

    // Update is called once per frame
    void Update()
    {
        UpgradePerkCountForCategory();
    }

    void OnPerkLeveledUp(Perk perk)
    {
        UpgradePerkCountForCategory(true);
    }

    void OnPerkClaimed(int amount)
    {
        UpgradePerkCountForCategory(true);
    }

    void OnPackagePurchased(Package pack, int count)
    {
        UpgradePerkCountForCategory(true);
    }

    private void UpgradePerkCountForCategory(bool force = false)
    {
        if (!force && (int)Time.time <= lastCheck)
        {
            return;
        }
        lastCheck = (int)Time.time;
        this.canUpgradeCount = 0;

        if (category == PerkKindDisplay.Teammates)
        {
            // Teammate perks are counted once per CategoryId, so several buyable perks for one
            // teammate show as 1.
            CountPerksForCategoryAndId(IdleEngine.Models.Perk.PerkCategory.Teammate, null, true);
        }
        // player
        else if (category == PerkKindDisplay.Player)
        {
            // The player tab adds up player perks, all-teammate perks, and the perks of every
            // combatant type.
            CountPerksForCategoryAndId(IdleEngine.Models.Perk.PerkCategory.Player, null);
            CountPerksForCategoryAndId(IdleEngine.Models.Perk.PerkCategory.AllTeammates, null);
            var allTypesPerks = Singleton<IdleEngine.Modules.ConfigManager>.instance.GetAllCombatantTypes();
            for (int i = 0; i < allTypesPerks.Count; i++)
            {
                CountPerksForCategoryAndId(IdleEngine.Models.Perk.PerkCategory.CombatantType, allTypesPerks[i].Identifier);
            }
        }

        this.RefreshUI();
    }

    private void CountPerksForCategoryAndId(Perk.PerkCategory cat, string id, bool onePerCategory = false)
    {
        double amount = Singleton<InventoryManager>.instance.InventoryOfItem("perk_point");
        // A new set is made for each call, so duplicates are only removed within one category
        // query.
        System.Collections.Generic.HashSet<string> categoryIds = new System.Collections.Generic.HashSet<string>();
        var playerPerks = Singleton<IdleEngine.Modules.PerkManager>.instance.GetPerksByCategory(cat, id);
        for (int i = 0; i < playerPerks.Count; i++)
        {
            Perk p = playerPerks[i];
            if (p.PerkPurchaseableNow(amount))
            {
                if (!onePerCategory || !categoryIds.Contains(p.CategoryId))
                {
                    this.canUpgradeCount++;
                    categoryIds.Add(p.CategoryId);
                }
            }
        }
    }

    private void RefreshUI()
    {
        if (hideIfActive == null || !hideIfActive.gameObject.activeSelf)
        {
            if (this.canUpgradeCount > 0)
            {
                if (this.canUpgradeCount != lastCanUpgradeCount)
                {
                    lastCanUpgradeCount = this.canUpgradeCount;
                    // The display is capped, so 150 buyable perks with a limit of 99 shows 99. The
                    // text is only rewritten when the count changes.
                    this.textAmount.text = IdleEngine.Helpers.StringFormatter.FormatValueString(Mathf.Min(this.canUpgradeCount, this.maxNumDisplay));
                }
                canvas.alpha = 1f;
                return;
            }
        }
        // This is reached when the count is zero or the linked object is active. Alpha 0 hides the
        // badge without disabling it, so Update keeps running.
        canvas.alpha = 0f;
    }
}
