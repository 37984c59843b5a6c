/*
 * Keeps one category widget per group of timed shop packages under packContentRect, and rebuilds
 * only when the package list changes. RefreshTimedPackages compares the fresh list with the last
 * one it drew. It then groups the packages through InventoryManager and hands each group, with the
 * widget at the same position or null, to SetupPackCategoryWidget, which creates any missing
 * widget and fills it. Widgets are laid out one after another from siblingOffset, and widgets left
 * over after the last group are destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using LitJson;
using IdleEngine.Helpers;

public class TimedDealPanel : MonoBehaviour {
    [SerializeField] protected RectTransform packContentRect;
    [SerializeField] protected PackCategoryWidget packCategoryPrefab;

    private List<PackCategoryWidget> specialDealsWidgets = new List<PackCategoryWidget>();

    // Used for detecting timer changes and updating anything relying on the packages
    private List<Package> lastUpdatedTimedPackages = new List<Package>();

    /// <summary>
    /// When not forced, this skips all work if the new list matches the stored one index by index
    /// on Identifier, LastPurchased and Expiration(). A change in count, order or any of these
    /// fields causes a rebuild, for example two packages where one has a new LastPurchased after a
    /// purchase.
    /// </summary>
    protected void RefreshTimedPackages(int siblingOffset = 0, bool force = false) {
        List<Package> timedPackages = InventoryManager.instance.GetTimedPackages();

        if (!force && timedPackages.Count == lastUpdatedTimedPackages.Count) {
            bool identical = true;
            for (int i = 0; i < timedPackages.Count; i++) {
                if (timedPackages[i].Identifier != lastUpdatedTimedPackages[i].Identifier ||
                    timedPackages[i].LastPurchased != lastUpdatedTimedPackages[i].LastPurchased ||
                    timedPackages[i].Expiration() != lastUpdatedTimedPackages[i].Expiration()) {
                    identical = false;
                    break;
                }
            }
            if (identical) {
                return;
            }
        }
        
        // Forcing empties the reuse list, so every group below is given a newly instantiated
        // widget.
        if (force) { specialDealsWidgets.Clear(); }
        List<List<Package>> packageGroups = InventoryManager.instance.GroupTimedPackagesByEventAndType(timedPackages);
        PackCategoryWidget lastWidget = null;
        for (int i = 0; i < packageGroups.Count; i++) {
            List<Package> packageSet = packageGroups[i];
            Package package = packageSet[0];
            PackCategoryWidget specialDealsWidget = null;
            if (specialDealsWidgets.Count > i) {
                specialDealsWidget = specialDealsWidgets[i];
            }
            specialDealsWidget = SetupPackCategoryWidget(specialDealsWidget, packageSet);
            // The first widget goes at siblingOffset and each later one right after the one before
            // it, so with an offset of 2, three groups land at sibling indices 2, 3 and 4.
            if (lastWidget != null) {
                specialDealsWidget.transform.SetSiblingIndex(lastWidget.transform.GetSiblingIndex() + 1);
            } else {
                specialDealsWidget.transform.SetSiblingIndex(siblingOffset);
            }
            lastWidget = specialDealsWidget;
        }

        // Widgets past the current group count are taken from the list starting at that index and
        // destroyed, so three widgets for two groups leaves two.
        while (specialDealsWidgets.Count > packageGroups.Count) {
            PackCategoryWidget unusedWidget = specialDealsWidgets.Pop(packageGroups.Count);
            Destroy(unusedWidget.gameObject);
        }
        lastUpdatedTimedPackages = timedPackages;
    }

    // Sets up the package category widget for the packages that are passed to it.
    protected PackCategoryWidget SetupPackCategoryWidget(PackCategoryWidget specialDealsWidget, List<Package> packageSet) {
        if (packageSet.Count == 0) {
            return null;
        }
        Package leadPackage = packageSet[0];
        string sectionHeaderTerm = string.Empty;

        // Special deals and event bundles use the lead package's own name as their header. Other
        // subcategories use its SectionHeaderTerm, or the generic timed package term when that is
        // empty.
        if (leadPackage.Subcategory == "special_deal" || leadPackage.Subcategory == "event_bundle") {
            sectionHeaderTerm = leadPackage.GetNameTerm();
        } else {
            sectionHeaderTerm = leadPackage.SectionHeaderTerm;
            if (string.IsNullOrEmpty(sectionHeaderTerm)) {
                sectionHeaderTerm = "Panels/Shop/Subcategories/timed_package";
            }
        }

        // A null widget means nothing can be reused at this position, so a new one is created and
        // registered for later reuse. It is parented without keeping its world position.
        if (specialDealsWidget == null) {
            specialDealsWidget = Instantiate(packCategoryPrefab);
            specialDealsWidgets.Add(specialDealsWidget);
            specialDealsWidget.transform.SetParent(packContentRect, false);
            specialDealsWidget.gameObject.SetActive(true);
        }

        bool isSpecialDealType = leadPackage.Subcategory == "special_deal" || leadPackage.Subcategory == "event_bundle";
        specialDealsWidget.SetContent(sectionHeaderTerm, packageSet, true, isSpecialDealType);

        return specialDealsWidget;
    }
}
