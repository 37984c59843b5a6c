/*
 * Calls a native restore-purchases routine linked into the iOS build, and does nothing on any
 * other platform.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class DeviceBridge
{
    [DllImport("__Internal")]
    private static extern void _RestorePurchases();

    public static void RestorePurchases()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            _RestorePurchases();
        }
    }
}
