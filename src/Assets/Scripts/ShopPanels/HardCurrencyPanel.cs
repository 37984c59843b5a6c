/*
 * Sets the panel's grant to the given amount of gold and refreshes the subtitle term of the amount
 * label, if there is one.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class HardCurrencyPanel : CurrencyPanel
{
  #region Member Methods
  public void SetAmount(double amount)
  {
    currencyGrant = new CurrencyGrant("gold", amount);
    if (_amountLabel != null)
    {
      _amountLabel.GetComponent<Localize>().SetTerm(CardSubtitleTerm());
    }
  }
  #endregion
}
