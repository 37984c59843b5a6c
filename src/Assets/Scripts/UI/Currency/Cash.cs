/*
 * Shows the coin inventory as formatted text, and rewrites the Text only when the rounded amount
 * differs from the previous frame.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using System;

[RequireComponent(typeof(Text))]
public class Cash : MonoBehaviour
{
    private Text text;
    private float nextUpdateTime;
    private const float UPDATE_INTERVAL_SEC = 0.2f;
    private double _lastCash;

    private void Awake()
    {
        text = GetComponent<Text>();
        // Fills the label in Awake, which needs InventoryManager.instance to exist already.
        UpdateText();
    }

    private void Update()
    {
        var cash = InventoryManager.instance.InventoryOfItem("coin");
        // Compares rounded values, so 10.3 to 10.4 causes no rewrite while 10.4 to 10.6 does.
        // Math.Round rounds halves to even, so 10.5 counts as 10.
        if(Math.Round(cash) != Math.Round(_lastCash))
        {
            UpdateText();
        }
        _lastCash = cash;
    }

    private void UpdateText()
    {
        text.text = InventoryManager.instance.FormatValueString(InventoryManager.instance.InventoryOfItem("coin"));
    }
}
