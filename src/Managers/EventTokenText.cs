/*
 * Displays the player's "event_point" inventory as formatted text, and rewrites the label only
 * when the rounded count changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ArabicSupport;
using I2.Loc;

public class EventTokenText : MonoBehaviour {

    private double _lastTokenCount;

    private Text _text;

    private void Awake()
    {
        _text = GetComponent<Text>();
        UpdateText();
    }

    private void Update()
    {
        var count = InventoryManager.instance.InventoryOfItem("event_point", false);
        // Comparing rounded values skips small fractional changes: going from 4.2 to 4.4 keeps the
        // text, while going from 4.4 to 5.1 rewrites it.
        if (Math.Round(count) != Math.Round(_lastTokenCount))
        {
            UpdateText();
            _lastTokenCount = count;
        }
    }

    private void UpdateText()
    {
        _text.text = string.Format("{0}", InventoryManager.instance.FormatValueString(InventoryManager.instance.InventoryOfItem("event_point", false)));
    }
}
