/*
 * Shows when the next free card pack unlocks, or a collect prompt once it has. SetNextTimes reads
 * only the first unlock time in the list. If that time has passed, it shows how many free packs
 * are held, enables the open button and stops any running countdown. Otherwise it starts
 * UpdateTimerRoutine, which ticks every 0.1 s and asks the parent FreeCardsCategoryWidget to
 * refresh its redemption times when the countdown reaches zero. Opening a pack can also prompt
 * once for notifications, under several conditions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;


public class FreeCardsTimer :
  MonoBehaviour
{
  #region Member Methods
  [SerializeField]Text timeLeftLabel;
  [SerializeField]Text timerLabel;
  [SerializeField]Button openPackButton;
  /// <summary>
  /// Only index 0 is ever read, both here and when the countdown starts.
  /// </summary>
  private List<DateTime> nextUnlockTimes;

  /// <summary>
  /// Kept so that a later SetNextTimes call with an already reached time can stop the countdown.
  /// </summary>
  private Coroutine _runningTimerRoutine;
  private FreeCardsCategoryWidget freeCardsWidget;

  private void Awake()
  {
    freeCardsWidget = GetComponentInParent<FreeCardsCategoryWidget>();
  }

  private void Start()
  {
    openPackButton.onClick.AddListener (OpenFreePackClicked);
  }

  public void SetNextTimes(List<DateTime> times)
  {
    nextUnlockTimes = times;
    DateTime now = BackendManager.instance.GetTime();
    // The list must hold at least one entry, because index 0 is read without a check.
    TimeSpan remaining = nextUnlockTimes[0].Subtract(now);

    if (remaining.TotalSeconds <= 0)
    {
      // The plural form of the title term follows the number of "item-free_pack" items held.
      string cardsTerm = StringFormatter.GetTermForPlural("Panels/Shop/FreePacks", InventoryManager.instance.InventoryOfItem("item-free_pack", true));
      timeLeftLabel.GetComponent<Localize>().SetTerm(cardsTerm);
      timerLabel.GetComponent<Localize>().SetTerm("Panels/Shop/TapToCollect");
      openPackButton.interactable = true;

      if (_runningTimerRoutine != null)
      {
        StopCoroutine(_runningTimerRoutine);
      }
    }
    else
    {
      timeLeftLabel.GetComponent<Localize>().SetTerm("Panels/Shop/NextFreePack");
      timerLabel.gameObject.SetActive(true);
      openPackButton.interactable = false;
      _runningTimerRoutine = StartCoroutine(UpdateTimerRoutine(nextUnlockTimes[0]));
    }
  }

    public IEnumerator UpdateTimerRoutine(DateTime unlockTime)
    {
        WaitForSeconds wait = new WaitForSeconds(0.1f);


        DateTime now = BackendManager.instance.GetTime();
        TimeSpan timeUntilUnlock = unlockTime.Subtract(now);
        // Ceiling rounds partial seconds up, so 4.2 s shows as 5 and 0.05 s still counts as 1. The
        // loop therefore ends only once the unlock time has been reached.
        int timeRemaining = (int) Math.Ceiling(timeUntilUnlock.TotalSeconds);

        var oldTimeRemaining = 0;
        var update = true;
        while (timeRemaining > 0)
        {
            if (update)
            {
                timerLabel.text = StringFormatter.TimeStringForSeconds(timeRemaining);
            }
            yield return wait;
            
            now = BackendManager.instance.GetTime(true, true);
            timeUntilUnlock = unlockTime.Subtract(now);

            oldTimeRemaining = timeRemaining;
            timeRemaining = (int) Math.Ceiling(timeUntilUnlock.TotalSeconds);
            // The label is rewritten only when the whole-second value changes, so the ten 0.1 s
            // ticks in each second cause one text update.
            update = timeRemaining != oldTimeRemaining;

        }
        freeCardsWidget.UpdateRedemptionTimes();
    }

  public void OpenFreePackClicked()
  {
    RechargingCardManager.instance.OpenRechargablePack();

    // The prompt appears only if the guide is finished, no guide is active, notifications are off,
    // the user has never been nagged, and the launch count is above the configured threshold.
    if (HireGuide.instance.HasGuideFinished() &&
      GuideManager.instance.ActiveGuide == null &&
      !NotificationManager.instance.NotificationsEnabled() &&
      PlayerPrefs.GetInt("NumNotifNags", 0) == 0 &&
      AchievementManager.instance.launchCount > ConfigManager.instance.LaunchesBeforeNotifNag)
    {
      StartCoroutine(NagForNotifs());
    }
  }

  private IEnumerator NagForNotifs()
  {
    // Waits frame by frame until the reveal card dialog closes, so the prompt opens after the pack
    // reveal.
    while (GameController.instance.revealCardDialog.gameObject.activeSelf)
    {
      yield return null;
    }
    GameController.instance.notifPromptDialog.LoadAndShow();
    int numNags = PlayerPrefs.GetInt("NumNotifNags", 0);
    // Raising the counter above zero makes the check in OpenFreePackClicked fail from then on.
    PlayerPrefs.SetInt("NumNotifNags", numNags + 1);
  }
  #endregion
}
