/*
 * Drives a debug panel that builds a pending time offset in minutes from the add and subtract
 * buttons and previews the shifted clock in text fields. Apply moves the pending offset into
 * BackendManager's global cheat offset and resets it. It then asks the badge, timed package and
 * live event systems to re-evaluate. Last, it scans every loaded scene for scripts implementing
 * DateTimeCheatUsedListener and calls TimeChanged on each one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Modules;

public class DateTimeCheat : MonoBehaviour
{
  [SerializeField]
  private Text m_DayField;
  [SerializeField]
  private Text m_MonthField;
  [SerializeField]
  private Text m_YearField;
  [SerializeField]
  private Text m_HourField;
  [SerializeField]
  private Text m_MinuteField;
  [SerializeField]
  private Text m_MeridiemField;

  /// <summary>
  /// Minutes not yet applied; they are shown in the preview but not in the backend until Apply
  /// runs.
  /// </summary>
  double pendingCheatTimeDiffMinutes;

  void Start()
  {
    UpdateState();
  }

  void UpdateState()
  {
    // The preview is the backend time plus the pending offset, so the fields show where Apply
    // would land.
    var time = BackendManager.instance.GetTime(false)
      .AddMinutes(pendingCheatTimeDiffMinutes);
    m_DayField.text = time.Day.ToString();
    m_MonthField.text = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName (time.Month);
    m_YearField.text = time.Year.ToString();
    // "hh" is the 12-hour clock, so the meridiem field is needed to tell morning from afternoon.
    m_HourField.text = time.ToString("hh");
    m_MinuteField.text = time.ToString("mm");
    // The invariant culture keeps the designator as AM or PM whatever the device locale is.
    m_MeridiemField.text = time.ToString("tt", CultureInfo.InvariantCulture);
  }

  public void Apply()
  {
    // Pending minutes are added to the existing offset rather than replacing it, so repeated
    // applies accumulate.
    BackendManager.timeCheatDiffMinutes += pendingCheatTimeDiffMinutes;
    pendingCheatTimeDiffMinutes = 0;
    UpdateState();

    // Force recheck the badges to show any events that should now be active or expired.
    BadgeManager.instance.ForceBadgeRefresh = true;
    // Force re-evaluation of timed packages to see if any have ended or should change.
    InventoryManager.instance.SetupTimedPackages();
    // Force re-evaluation of live event applications/expirations.
    LiveEventsManager.instance.ProcessLiveEvents();

    // Retrieve all DateTimeCheatUsedListeners currently in the scene
    var changeTimeListeners = new List<DateTimeCheatUsedListener>();
    // Listeners are collected across all loaded scenes, not just the active one.
    for (int i=0; i<UnityEngine.SceneManagement.SceneManager.sceneCount; ++i)
    {
        var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt (i);
        if (scene.isLoaded)
        {
            var rootObjects = scene.GetRootGameObjects();
            foreach (var root in rootObjects)
            {
                // Passing true includes inactive objects, so disabled listeners are notified too.
                var scripts = root.GetComponentsInChildren<MonoBehaviour>(true);
                foreach (var script in scripts)
                {
                  // Destroyed or missing script components can come back as null entries and are
                  // skipped.
                  if (script == null)
                  {
                    continue;
                  }
                  // The break stops a script from being added twice, one time for each interface
                  // it implements.
                  foreach (var implementedInterface in script.GetType().GetInterfaces())
                  {
                    if (implementedInterface == typeof(DateTimeCheatUsedListener))
                    {
                      changeTimeListeners.Add((DateTimeCheatUsedListener) script);
                      break;
                    }
                  }
                }
            }
        }
    }

    // Notify all DateTimeCheatUsedListeners that the time was updated
    foreach (var changeTimeListener in changeTimeListeners)
    {
      changeTimeListener.TimeChanged();
    }
  }

  public void AddDay()
  {
    var now = BackendManager.instance.GetTime(false);
    // The step is measured from GetTime(false), not from the pending time. So repeated presses
    // each add the same span, which for a day is always 1440 minutes because DateTime arithmetic
    // ignores daylight saving.
    var diff = now.AddDays(1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }
  public void SubDay()
  {
    var now = BackendManager.instance.GetTime(false);
    var diff = now.AddDays(-1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }

  // +/- Month
  public void AddMonth()
  {
    var now = BackendManager.instance.GetTime(false);
    // AddMonths clamps to the last day of the target month, so the span varies: from the 31st into
    // a 30-day month it is 30 days, or 43200 minutes.
    var diff = now.AddMonths(1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }
  public void SubMonth()
  {
    var now = BackendManager.instance.GetTime(false);
    var diff = now.AddMonths(-1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }

  // +/- Year
  public void AddYear()
  {
    var now = BackendManager.instance.GetTime(false);
    // The span depends on the backend time, either 525600 minutes or 527040 when a leap day falls
    // inside it.
    var diff = now.AddYears(1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }
  public void SubYear()
  {
    var now = BackendManager.instance.GetTime(false);
    var diff = now.AddYears(-1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }

  // +/- Hour
  public void AddHour()
  {
    var now = BackendManager.instance.GetTime(false);
    var diff = now.AddHours(1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }
  public void SubHour()
  {
    var now = BackendManager.instance.GetTime(false);
    var diff = now.AddHours(-1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }

  // +/- Minute
  public void AddMinute()
  {
    var now = BackendManager.instance.GetTime(false);
    var diff = now.AddMinutes(1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }
  public void SubMinute()
  {
    var now = BackendManager.instance.GetTime(false);
    var diff = now.AddMinutes(-1) - now;
    pendingCheatTimeDiffMinutes += diff.TotalMinutes;
    UpdateState();
  }
}
