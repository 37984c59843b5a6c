/*
 * Chooses and persists the Unity quality level. Awake applies the level saved in PlayerPrefs or,
 * when none is saved, a default picked from a one-time hardware check. SetQualityLevel applies,
 * saves and announces later changes through OnQualityChanged, and CycleQualityLevel switches
 * between the lowest and highest levels.
 */
using IdleEngine.Modules;
using PlayFab;
using PlayFab.ClientModels;
using System;
using UnityEngine;

public class GraphicsSettingsManager : Singleton<GraphicsSettingsManager>
{
    const string QUALITY_PREF_KEY = "GfxQualityLevel";
    public GraphicsQualityChangedCallback OnQualityChanged;

    public string[] qualityNames {
        get { return QualitySettings.names; }
    }

    protected override void Awake() {
        base.Awake();

        // The default when nothing is saved is level 0 on weak hardware and otherwise the last
        // index, e.g. 5 when there are six quality names.
        QualitySettings.SetQualityLevel(
            PlayerPrefs.GetInt(QUALITY_PREF_KEY, IsShittyDevice() ? 0 : GetQualityLevelCount() - 1)
        );
    }

    public int GetQualityLevel() {
        return QualitySettings.GetQualityLevel();
    }

    public int GetQualityLevelCount() {
        return QualitySettings.names.Length;
    }

    public void SetQualityLevel(int level) {
        QualitySettings.SetQualityLevel(level);
        PlayerPrefs.SetInt(QUALITY_PREF_KEY, level);
        PlayerPrefs.Save();

        if (OnQualityChanged != null) {
            OnQualityChanged(level);
        }
    }

    public void CycleQualityLevel() {
        // Any level other than 0 goes to 0, so from a middle level this drops to the lowest rather
        // than rising.
        int newQuality = (QualitySettings.GetQualityLevel() == 0) ? (GetQualityLevelCount() - 1) : 0;
        SetQualityLevel(newQuality);
    }

    public delegate void GraphicsQualityChangedCallback(int qualityLevel);


    /// <summary>
    /// Caches the hardware result so the checks run only once per process.
    /// </summary>
    static bool? isShitty;

    public static bool IsShittyDevice() {
        if(isShitty == null) isShitty = IsShittyAndroidDevice();
        return (bool)isShitty;
    }

    private static bool IsShittyAndroidDevice() {
        if(SystemInfo.processorCount <= 2) return true;
        if(SystemInfo.systemMemorySize < 800) return true;
        if(SystemInfo.graphicsShaderLevel < 30) return true;
        string os = SystemInfo.operatingSystem;
        // If "API-" is absent, IndexOf gives -1 and idx becomes 3, below 4, so the API test is
        // skipped; otherwise the two following characters are parsed, e.g. "API-19" gives 19,
        // under 21, and returns true.
        int idx = os.IndexOf("API-") + "API-".Length;
        int apiLevel;
        if(idx >= "API-".Length && idx + 2 <= os.Length && int.TryParse(os.Substring(idx, 2), out apiLevel) && apiLevel < 21) return true;
        if(SystemInfo.processorFrequency < 1100) return true;
        return false;
    }
}
