/*
 * Fills one shop category section from a list of packages. An empty list hides the section and
 * stops. Otherwise the title term is set with the player's current circuit name as its parameter,
 * and the packs go to one of three panels: the bundle special panel, the split special panel or
 * the default pack panel. The promo or default display is switched to match.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PackCategoryWidget : MonoBehaviour
{
  #region Member Variables
  public List<Package> packs;
  [SerializeField] protected PackCategoryContentPanel packPanel;
  [SerializeField] protected SpecialDealPanel specialPanel;
  [SerializeField] protected SpecialDealPanel splitSpecialPanel;
  [SerializeField] protected Text packTitle;
  [SerializeField] protected Text promoPackTitle;
  [SerializeField] protected GameObject defaultDisplay;
  [SerializeField] protected GameObject promoDisplay;
  private const string CIRCUITS_PARAM = "CIRCUIT";
  #endregion

  #region Member Methods
  public void SetContent(string term, List<Package> packs, bool promo = false, bool bundle = false)
  {
    this.packs = packs;
    // An empty list hides the whole category and returns before any label is touched.
    gameObject.SetActive(packs.Count > 0);
    if (packs.Count == 0)
    {
      return;
    }

    packTitle.GetComponent<Localize>().SetTerm(term);
    // Fills the CIRCUIT parameter of the title with the localized name of the player's current
    // circuit.
    packTitle.GetComponent<LocalizationParamsManager>().SetParameterValue(CIRCUITS_PARAM, CircuitsManager.instance.PlayersCurrentCircuit.LocalizedName());

    promoPackTitle.GetComponent<Localize>().SetTerm(term);
    if (promo)
    {
      if (bundle)
      {
        // Only the bundle promo passes the promo title to its panel; the split panel gets only the
        // packs.
        specialPanel.SetNameLabel(promoPackTitle);
        specialPanel.gameObject.SetActive(true);
        specialPanel.SetPacks(packs);
      }
      else
      {
        splitSpecialPanel.gameObject.SetActive(true);
        splitSpecialPanel.SetPacks(packs);
      }

      promoDisplay.SetActive(true);
      defaultDisplay.SetActive(false);
    }
    else
    {
      promoDisplay.SetActive(false);
      defaultDisplay.SetActive(true);

      packPanel.gameObject.SetActive(true);
      packPanel.SetPacks(packs);
    }
  }
  #endregion
}
