/*
 * At Start, finds the child Cash label and, if a CurrencyContainerWiggler is on the same object,
 * sets its currency ID to "coin".
 */
using UnityEngine;

public class CashContainer : CurrencyContainer
{
    public Cash CashLabel { get; protected set; }


    private void Start()
    {
        CashLabel = GetComponentInChildren<Cash>();
        CurrencyContainerWiggler ccw = GetComponent<CurrencyContainerWiggler>();
        if (ccw != null)
        {
            ccw.currencyID = "coin";
        }
    }
}
