using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SoftCurrencyPanel : CurrencyPanel
{
  #region Member Methods
  public void SetAmount(double amount)
  {
    currencyGrant = new CurrencyGrant("coin", amount);
    if (_amountLabel != null)
    {
      _amountLabel.GetComponent<Localize>().SetTerm(CardSubtitleTerm());
    }
  }
  #endregion
}
