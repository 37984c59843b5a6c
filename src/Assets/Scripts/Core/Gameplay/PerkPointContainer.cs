/*
 * In Start, caches the child PerkPointText label. If a CurrencyContainerWiggler sits on the same
 * object, it sets that component's currency ID to "perk_point".
 */
using UnityEngine;
using UnityEngine.UI;

public class PerkPointContainer : CurrencyContainer
{
    public PerkPointText PerkPointLabel { get; protected set; }


    void Start()
    {
        PerkPointLabel = GetComponentInChildren<PerkPointText>();
        CurrencyContainerWiggler wiggler = GetComponent<CurrencyContainerWiggler>();
        if(wiggler != null){
            wiggler.currencyID = "perk_point";
        }
    }
}
