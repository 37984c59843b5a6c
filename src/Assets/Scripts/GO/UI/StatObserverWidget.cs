/*
 * Shows one combat stat as formatted text, sampling it on a fixed interval and rewriting the label
 * only when the value moved noticeably. Start picks the localization term and interval from
 * statToObserve, Update counts elapsed time, and UpdateValue computes and compares the stat.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Managers.Event;
using IdleEngine.Modules;

public class StatObserverWidget : MonoBehaviour
{
    public enum ObservableStat
    {
        TeammateDPS,
        TapDamage,
        CurrentDPS
    }
    public ObservableStat statToObserve;
    [SerializeField] Text statValue;
    [SerializeField] Text statDescription;
    /// <summary>
    /// Seconds between samples; CurrentDPS uses the longer TAP_INTERVAL.
    /// </summary>
    const float DEFAULT_INTERVAL = 0.2f;
    const float TAP_INTERVAL = 0.33f;

    float _elapsed;
    float updateInterval = DEFAULT_INTERVAL;
    /// <summary>
    /// Starts at -1 so the first ratio is negative for a positive stat and the first value gets
    /// written.
    /// </summary>
    double _lastValue = -1;

    void Start()
    {
        switch (statToObserve)
        {
            case ObservableStat.CurrentDPS:
                statDescription.GetComponent<I2.Loc.Localize>().SetTerm("UI/Ticker/CurrentDPS");
                updateInterval = TAP_INTERVAL;
                break;
            case ObservableStat.TapDamage:
                statDescription.GetComponent<I2.Loc.Localize>().SetTerm("UI/Ticker/TapDamage");
                break;
            case ObservableStat.TeammateDPS:
                statDescription.GetComponent<I2.Loc.Localize>().SetTerm("UI/Ticker/TeammateDPS");
                break;
        }
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed >= updateInterval)
        {
            UpdateValue();
            // Reset to zero rather than reduced by the interval, so any overshoot is dropped.
            _elapsed = 0.0f;
        }
    }

    void UpdateValue()
    {
        double currentValue = 0; 
        switch (statToObserve)
        {
            case ObservableStat.CurrentDPS:
                double teamDPS = CombatManager.instance.GetTeamDPS(true);
                double tapDamage = PlayerManager.instance.Player.Damage(true);
                // Example: team DPS 100 plus tap damage 20 at 5 attacks per second gives 200.
                currentValue = teamDPS + tapDamage * CombatManager.instance.AttacksPerSecond();
                break;
            case ObservableStat.TapDamage:
                currentValue = PlayerManager.instance.Player.Damage(true);
                break;
            case ObservableStat.TeammateDPS:
                currentValue = CombatManager.instance.GetTeamDPS(true);
                break;
        }

        //  If the current value is identical to the last one, we don't have to update anything.

        double percentDiff = _lastValue / currentValue;
        double errorMargin = 0.001;
        // Rewrites only when the ratio leaves 0.999 to 1.001, so 1000 followed by 1000.5 gives
        // 0.9995 and no rewrite. Each sample is compared with the previous sample, not with the
        // displayed value.
        if (percentDiff < 1-errorMargin || percentDiff > 1+errorMargin)
        {
            statValue.text = StringFormatter.FormatValueString(currentValue);
        }
        _lastValue = currentValue;
    }
}
