/*
 * Fills the parameters of a locked teammate slot's localized text once at Start: BR becomes a
 * newline and STAGE the minimum stage for the parent panel's slot. Nothing happens without a
 * parent TeammatePanel.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class TeammateLockedText : MonoBehaviour
{
    private const string STAGE_PARAM = "STAGE";
    private const string BR_LOC = "BR";

    private void Start()
    {
        TeammatePanel panel = GetComponentInParent<TeammatePanel>();
        if (panel != null)
        {
            GetComponentInChildren<I2.Loc.LocalizationParamsManager>().SetParameterValue(BR_LOC, System.Environment.NewLine);
            GetComponentInChildren<I2.Loc.LocalizationParamsManager>().SetParameterValue(STAGE_PARAM, ConfigManager.instance.GetMinStageForSlot(panel.slot).ToString());
        }
    }
}
