/*
 * Tracks which arena, feature set and color set the background should show, copied from the
 * player's current circuit. SetAppropriateEnvironment snapshots the three indices, refreshes them
 * through UpdateEnvironment, then raises OnEnvironmentChanged with whether any of them moved. The
 * query methods wrap the stored indices with modulo, so circuit values past the known arenas,
 * features or color slots fold back into range.
 */
using System;

public class EnvironmentManager : Singleton<EnvironmentManager>
{
    #region HELPER_DECLARATIONS

    public enum EnvironmentID
    {
        Arena1 = 0,
        Arena2 = 1,
        Arena3 = 2,
        Arena4 = 3,

        TotalArenas
    }

    [Flags]
    public enum Feature
    {
        None = 0,
        Cage = 1,
    }

    #endregion

    public const int ENVIRONMENT_COLOR_COUNT_V2 = 6;

    public event System.Action<bool> OnEnvironmentChanged;

    public int CurrentArenaIndex { get; protected set; }

    public int CurrentFeatureIndex { get; protected set; }

    public int CurrentColorIndex { get; protected set; }

    protected override void Awake()
    {
        base.Awake();
    }

    void Start()
    {

    }

    public void AttachSaveListeners()
    {
    }

    public void SetAppropriateEnvironment()
    {
        int oldArenaIndex = CurrentArenaIndex;
        int oldFeatureIndex = CurrentFeatureIndex;
        int oldColorIndex = CurrentColorIndex;

        UpdateEnvironment();

        // True if any one of the three indices differs. The event still fires when this is false,
        // so listeners hear about every call.
        bool arenaChanged = oldArenaIndex != CurrentArenaIndex || oldFeatureIndex != CurrentFeatureIndex || oldColorIndex != CurrentColorIndex;

        if (OnEnvironmentChanged != null)
        {
            OnEnvironmentChanged(arenaChanged);
        }
    }

    public void UpdateEnvironment()
    {
        CurrentArenaIndex = CircuitsManager.instance.PlayersCurrentCircuit.BackgroundEnvironment;
        CurrentFeatureIndex = CircuitsManager.instance.PlayersCurrentCircuit.BackgroundFeatureSet;
        CurrentColorIndex = CircuitsManager.instance.PlayersCurrentCircuit.BackgroundColorSet;
    }

    public int GetEnvironmentColorIndex()
    {
        // Wraps the color index onto the editor color slots; for example, index 8 gives 8 % 6 = 2.
        return CurrentColorIndex % ENVIRONMENT_COLOR_COUNT_V2;
    }

    /// <summary>
    /// Counts the enum's names, so None and Cage give 2.
    /// </summary>
    static readonly int FEATURE_BITS = System.Enum.GetNames(typeof(Feature)).Length;

    public bool GetFeatureActive(Feature feature)
    {
        // Compares by equality rather than as a bit mask. For example, feature index 3 gives 3 % 2
        // = 1, which matches Cage.
        return CurrentFeatureIndex % FEATURE_BITS == (int)feature;
    }

    public bool GetEnvironmentActive(EnvironmentID env)
    {
        // TotalArenas is 4, so arena index 5 gives 1 and matches Arena2.
        return CurrentArenaIndex % (int)EnvironmentID.TotalArenas == (int)env;
    }

    public void OnPrestige()
    {

    }
}
