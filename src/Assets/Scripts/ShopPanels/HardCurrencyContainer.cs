/*
 * Finds the child gold text on Start and sets any wiggler on the same object to track "gold".
 */
using UnityEngine;

public class HardCurrencyContainer : CurrencyContainer
{
  public HardCurrencyText CurrencyText { get; protected set; }

  private void Start()
  {
    CurrencyText = GetComponentInChildren<HardCurrencyText>();

    CurrencyContainerWiggler ccw = GetComponent<CurrencyContainerWiggler>();
    if (ccw != null)
    {
      ccw.currencyID = "gold";
    }
  }
}
