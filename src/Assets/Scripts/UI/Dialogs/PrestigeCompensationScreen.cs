/*
 * Shows the perk points a player gets back for held prestige currency, and pays them out when the
 * screen is disabled. Start only previews the amount, using the same compensation formula as the
 * payout. OnDisable does the conversion only while prestige is above zero. It records the
 * pre-conversion amount once, credits perk points, clears prestige, cancels the prestige damage
 * boost, plays a perk-point burst whose callback redeems the points, and saves.
 */
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

public class PrestigeCompensationScreen : MonoBehaviour
{
    private const string AMOUNT = "AMOUNT";
    private const string BR = "BR";
    [SerializeField]
    private RectTransform PerkPointFirePoint;
    [SerializeField]
    private Text amountText;
    [SerializeField]
    private LocalizationParamsManager[] BRReplacements;

    /// <summary>
    /// Use this for initialization
    /// </summary>
    private void Start()
    {
        double prestigePointSpent = InventoryManager.instance.InventoryOfItem("prestige");
        // The cast to long drops any fractional part, so the preview shows a whole number.
        long refund = (long)InventoryManager.instance.GetPerkPointCompensationForPrestigeCurrency(prestigePointSpent);
        amountText.text = "+" + StringFormatter.FormatValueString(refund);
        foreach(var r in BRReplacements)
        {
            // Fills the BR placeholder in each localized string with a platform newline.
            r.SetParameterValue(BR, System.Environment.NewLine);
        }
    }

    private void OnDisable()
    {
        var prestigePointSpent = InventoryManager.instance.InventoryOfItem("prestige");
        // Because prestige is reset below, closing the screen a second time finds zero and skips
        // the whole payout.
        if (prestigePointSpent > 0)
        {
            var preRefundAmount = InventoryManager.instance.InventoryOfItem("pre_r19_prestige");
            // Written only when still zero, so an earlier recorded amount is never overwritten.
            if (preRefundAmount == 0)
            {
                InventoryManager.instance.ChangeInventory("pre_r19_prestige", prestigePointSpent, false);
            }

            // Computed before ResetInventoryOfItem, since the reset zeroes the count this amount
            // is based on; the closure below captures this value.
            var totalPerks = InventoryManager.instance.GetPerkPointCompensationForPrestigeCurrency(prestigePointSpent);
            InventoryManager.instance.ChangeInventory("perk_point", totalPerks, true);
            InventoryManager.instance.ResetInventoryOfItem("prestige");
            // The boost is matched for cancellation by the Category and Identifier set next, both
            // "prestige".
            Boost b = new Boost(1.0, "global_damage", -1.0);
            b.Category = "prestige";
            b.Identifier = "prestige";
            BoostManager.instance.CancelBoost(b);
            FloatingCurrencyConfig fcc = new FloatingCurrencyConfig();
            // Converts the fire point's local origin to world space so the burst starts on the
            // screen's icon.
            fcc.startPosition = PerkPointFirePoint.TransformPoint(Vector3.zero);
            fcc.type = FloatingCurrency.FloatingCurrencyType.PerkPoint;
            fcc.burstRadius = 2f;
            fcc.callback = () =>
            {
                InventoryManager.instance.RedeemPendingCurrency("perk_point", totalPerks, true, (int)FlowLogger.PerkPointFlowReason.PrestigeCompensation);
            };
            fcc.relativeStrength = 2.5f;
            fcc.desiredZ = -0.5f;
            fcc.burstParent = GameController.instance.iconLayerCanvas;
            fcc.burstDuration = 0.05f;
            GameController.instance.PresentCurrencyAnimation(fcc);
            // Saves at once so the conversion and the cleared prestige are stored together.
            SaveManager.instance.Save(true);
        }
    }

    public void ClosePressed()
    {
        GetComponentInParent<GenericDialog>().SetDialogVisible(false);
    }
}
