/*
 * Sets the panel's grant to the given amount of "perk_point" and refreshes the subtitle term of
 * the amount label, if there is one.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class PerkPointPanel : CurrencyPanel
{
  #region Member Methods
  public void SetAmount(double amount)
  {
    currencyGrant = new CurrencyGrant("perk_point", amount);
    if (_amountLabel != null)
    {
      _amountLabel.GetComponent<Localize>().SetTerm(CardSubtitleTerm());
    }
  }
  #endregion
}
