/*
 * Shows the cached perk points against the configured maximum as text and as an icon fill, plus a
 * countdown to the next spawn or a maxed message. The widget listens for spawn events only while
 * it is enabled, and each spawn rebuilds the display. Update refreshes the countdown once per
 * whole second while the cache is not full. Collecting plays a floating currency burst whose
 * callback redeems the collected amount.
 */
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FreePerkPointsWidget : MonoBehaviour 
{
  #region Member Variables
  [SerializeField] Text timerText;
  [SerializeField] Text walletText;
  [SerializeField] Text collectText;
  public Image perkIcon;

  private int prevTime;
  private int newTime;
  #endregion

  #region Monobehavior Functions
  private void OnEnable()
  {
    PerkManager.instance.OnPerkPointSpawn += OnPerkPointSpawn;
    RefreshUI();
  }

  private void OnDisable()
  {
    PerkManager.instance.OnPerkPointSpawn -= OnPerkPointSpawn;
  }

  public void OnPerkPointSpawn(int amount)
  {
    RefreshUI();
  }

  private void Update()
  {
    // Truncating Time.time gives whole seconds, so times of 3.1 and 3.9 both give 3 and
    // UpdateTimer runs at most once per second.
    newTime = (int)Time.time;
    // While the cache is full, the timer text keeps the maxed message set by RefreshUI.
    if (newTime != prevTime && !PerkManager.instance.IsPerkPointsFull())
    {
      UpdateTimer();
      prevTime = newTime;
    }
  }
  #endregion

  #region Member Methods
  private void UpdateTimer()
  {
    double time = PerkManager.instance.SecondsUntilNextSpawn();
    // The cast truncates, so 12.7 seconds shows as 12.
    timerText.text = StringFormatter.TimeStringForSeconds((int)time);
  }

  private void RefreshUI()
  {
    if (PerkManager.instance.IsPerkPointsFull())
    {
      timerText.text = LocalizationManager.GetTermTranslation("Panels/Shop/PerkPoints/CacheMaxed").ToUpper();
    }
    else
    {
      UpdateTimer();
    }

    walletText.text = string.Format("{0}/{1}",
      StringFormatter.FormatValueString(PerkManager.instance.GetCachedPerkPoints()),
      StringFormatter.FormatValueString(ConfigManager.instance.PerkPointCachedMax));

    // The fill is the ratio of cached points to the maximum. For example, 3 of 10 gives 0.3.
    perkIcon.fillAmount = (float)PerkManager.instance.GetCachedPerkPoints() / (float)ConfigManager.instance.PerkPointCachedMax;

    if (PerkManager.instance.GetCachedPerkPoints() > 0)
    {
      collectText.gameObject.SetActive(true);
    }
    else
    {
      collectText.gameObject.SetActive(false);
    }
  }

  public void CollectButtonClicked()
  {
    // Read before collecting, so the callback and the analytics use the amount that was cached.
    double oldValue = PerkManager.instance.GetCachedPerkPoints();
    // Below one point there is nothing to collect, and no animation or event is sent.
    if (oldValue < 1)
    {
      return;
    }

    PerkManager.instance.CollectPerkPoints();

    FloatingCurrencyConfig config = new FloatingCurrencyConfig();
    config.startPosition = collectText.transform.TransformPoint(Vector2.zero);
    config.type = FloatingCurrency.FloatingCurrencyType.PerkPoint;
    config.burstRadius = 2.0f;
    // Runs when the currency animation invokes it and redeems the collected amount as
    // "perk_point".
    config.callback = () =>
    {
      InventoryManager.instance.RedeemPendingCurrency("perk_point", oldValue, true, 8);
    };
    config.relativeStrength = 2.5f;
    config.desiredZ = -0.5f;
    config.burstParent = GameController.instance.iconLayerCanvas;
    GameController.instance.PresentCurrencyAnimation(config);

    RefreshUI();

    AnalyticsManager.instance.TagEvent("Perk Points Collected", new Dictionary<string, object>
    {
      {"Max Points", oldValue < ConfigManager.instance.PerkPointCachedMax ? "false" : "true"},
      {"Perk Points Delta", oldValue.ToString()}
    });
  }
  #endregion
}
