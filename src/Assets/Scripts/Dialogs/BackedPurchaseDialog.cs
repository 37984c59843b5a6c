/*
 * Offers up to two packages, the closest and the recommended, and reports the result of the
 * player's purchase through PurchaseCallback. The dialog listens to InventoryManager purchase
 * events only while it is enabled. Any success or failure event hides it, and hiding removes the
 * handlers. Any purchase event seen while it is open triggers the callback, whichever package was
 * bought.
 */
using UnityEngine;

public class BackedPurchaseDialog : MonoBehaviour
{
    public PackageButton ClosestPackageButton;
    public PackageButton RecommendedPackageButton;
    public Package ClosestPackage;
    public Package RecommendedPackage;
    public InventoryManager.BackedPurchaseCallback PurchaseCallback;

    /// <summary>
    /// Each button is shown or hidden through its parent object, so the whole slot disappears when
    /// it has no package.
    /// </summary>
    public void UpdatePackages()
    {
        if (ClosestPackage != null)
        {
            ClosestPackageButton.transform.parent.gameObject.SetActive(true);
            ClosestPackageButton.SetPack(ClosestPackage);
            ClosestPackageButton.SetSash("just_enough");
        }
        else
        {
            ClosestPackageButton.transform.parent.gameObject.SetActive(false);
        }

        // A recommended package equal to the closest one is hidden, so the same package is not
        // offered twice.
        if (RecommendedPackage != null 
            && RecommendedPackage != ClosestPackage)
        {
            RecommendedPackageButton.transform.parent.gameObject.SetActive(true);
            RecommendedPackageButton.SetPack(RecommendedPackage);
            RecommendedPackageButton.SetSash("recommended");
        }
        else
        {
            RecommendedPackageButton.transform.parent.gameObject.SetActive(false);
        }
    }

    public void PackagePurchaseSucceeded (Package package, int count)
    {
        // Hiding runs OnDisable first, which unsubscribes before the callback is invoked.
        gameObject.SetActive(false);
        PurchaseCallback(true);
    }

    public void PackagePurchaseFailed (Package package, bool userCanceled, string reason)
    {
        gameObject.SetActive(false);
        PurchaseCallback(false);
    }

    void OnEnable ()
    {
        InventoryManager.instance.OnPackagePurchased += PackagePurchaseSucceeded;
        InventoryManager.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;
    }

    void OnDisable ()
    {
        InventoryManager.instance.OnPackagePurchased -= PackagePurchaseSucceeded;
        InventoryManager.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;
    }
}
