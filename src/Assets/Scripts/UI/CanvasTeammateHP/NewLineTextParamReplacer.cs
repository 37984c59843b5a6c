/*
 * At Start, sets the localization parameter named by NEW_LINE_PARAM_REPLACEMENT to the platform
 * newline, so localized text using that parameter breaks lines there.
 */
using UnityEngine;
using System;

public class NewLineTextParamReplacer : MonoBehaviour
{
    private static readonly string NEW_LINE_PARAM_REPLACEMENT = "BR";

    private void Start()
    {
        GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue(NEW_LINE_PARAM_REPLACEMENT, Environment.NewLine, true);
    }
}
