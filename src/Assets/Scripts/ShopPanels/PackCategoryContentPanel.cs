using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds one button per package and rebuilds only when the package lineup changes.
/// </summary>
public class PackCategoryContentPanel : MonoBehaviour 
{
  #region Member Variables
  protected List<Package> packs;
  private List<GameObject> _packButtons;
  [SerializeField] private GameObject packButtonPrefab;
  [SerializeField] private GameObject freePackButtonPrefab;
  [SerializeField] private GameObject packageButtonPrefab;
  #endregion

  #region Member Methods
  public void SetPacks(List<Package> packs)
  {
    // The list must not be null. Buttons are rebuilt only when the count or an identifier at the
    // same index differs.
    bool update = this.packs == null || (this.packs.Count != packs.Count);
    if (!update)
    {
      for (int i = 0; i < packs.Count; i++)
      {
        if (!this.packs[i].Identifier.Equals(packs[i].Identifier))
        {
          update = true;
          break;
        }
      }
    }
    // When nothing changed, the stored list is kept even if the caller passed new Package objects.
    if (update)
    {
      this.packs = packs;
      UpdatePacks();
    }
  }

  private void UpdatePacks()
  {
    // Old buttons are removed first so a rebuild never leaves duplicates.
    transform.DestroyAllChildren();
    _packButtons = new List<GameObject>();

    // When set, the guide already has its FreeCardPanel target, so only the first free pack
    // registers.
    bool first = false;
    for (int i = 0; i < packs.Count; i++)
    {
      Package pack = packs[i];
      if (pack.ContainsLootDrop())
      {
        GameObject newPackButton;
        if (pack.Identifier.StartsWith("card_pack.free_pack"))
        {
          newPackButton = Instantiate(freePackButtonPrefab);
          if (!first)
          {
            first = true;
            GuideManager.instance.SetComponentForKey("FreeCardPanel", newPackButton.GetComponentInChildren<FreeCardPackButton>(), true);
          }
        }
        else
        {
          newPackButton = Instantiate(packButtonPrefab);
        }
        // Passing false keeps the prefab's local layout instead of its world position.
        newPackButton.transform.SetParent(transform, false);

        CardPackButton packButton = newPackButton.GetComponentInChildren<CardPackButton>();
        packButton.SetPack(pack);
        packButton.purchaseDialog = GameController.instance.purchasePackDialog;

        if (pack.Category == "card_pack")
        {
          // Each card pack gets its own guide key built from its identifier.
          GuideManager.instance.SetComponentForKey("CardPackButton-" + pack.Identifier, packButton, true);
        }

        _packButtons.Add(newPackButton);
      }
      else
      {
        // Packages without a loot drop use the plain package button and are not registered with
        // the guide.
        GameObject newPackButton = Instantiate(packageButtonPrefab);
        newPackButton.transform.SetParent(transform, false);

        PackageButton packButton = newPackButton.GetComponentInChildren<PackageButton>();
        packButton.SetPack(pack);

        _packButtons.Add(packButton.gameObject);
      }
    }
  }
  #endregion
}
