/*
 * Fills one onboarding prize panel from a circuit config. The title gets the circuit order, and
 * the description gets the stage before the circuit's start stage. Each serialized reward label,
 * in turn, shows a reward from the config's reward keys with its icon and formatted amount. The
 * list is reordered first so that the first key comes last. Labels beyond the reward count are
 * hidden.
 */
using System.Collections.Generic;
using IdleEngine.Modules;
using UnityEngine;

public class CircuitsOnboardPrizePanel : MonoBehaviour {
  private static readonly string PRIZE_REWARD_AMOUNT = "Dialogs/CircuitsOnboaring/PrizePanelRewardAmount";
  private static readonly string AMOUNT = "AMOUNT";
  private static readonly string LOC_NUM = "NUM";
  private static readonly string LOC_STAGE = "STAGE";

  public I2.Loc.LocalizationParamsManager titleLabel;
  public I2.Loc.LocalizationParamsManager descLabel;
  [SerializeField]
  private List<GameObject> rewardLabels;


  public void SetCircuitRewards(CircuitsManager.CircuitConfig circuitConfig)
  {
    // The keys are copied so that reordering does not touch the config's dictionary.
    var rewards = new List<string>(circuitConfig.Rewards.Keys);
    if (rewards.Count > 0)
    {
      // Move the first reward to the end
      var first = rewards.Pop(0);
      rewards.Add(first);
    }

    titleLabel.SetParameterValue(LOC_NUM, circuitConfig.CircuitOrder.ToString());
    descLabel.SetParameterValue(LOC_STAGE, (circuitConfig.StartsAtStage - 1).ToString()); // Subtract one here so that Circuit 2 shows Stage 10

    for (int i = 0; i < rewardLabels.Count; i++)
    {
      GameObject rewardLabel = rewardLabels[i];
      if (i < rewards.Count)
      {
        string reward = rewards[i];
        double amount = circuitConfig.Rewards[reward];
        // A zero amount hides only the label's image and text children, so the label object itself
        // keeps its current active state.
        if (amount == 0)
        {
          rewardLabel.GetComponentInChildren<UnityEngine.UI.Image>().gameObject.SetActive(false);
          rewardLabel.GetComponentInChildren<UnityEngine.UI.Text>().gameObject.SetActive(false);
        }
        else
        {
          rewardLabel.gameObject.SetActive(true);
          Sprite icon = SpriteManager.instance.SpriteForCurrency(reward, SpriteManager.SpriteSize.Large, amount);
          // With no sprite for the currency, the image keeps whatever sprite it already had.
          if (icon != null)
          {
            rewardLabel.GetComponentInChildren<UnityEngine.UI.Image>().sprite = icon;
          }
          UnityEngine.UI.Text rewardAmt = rewardLabel.GetComponentInChildren<UnityEngine.UI.Text>();
          rewardAmt.GetComponent<I2.Loc.Localize>().SetTerm(PRIZE_REWARD_AMOUNT);
          // The amount goes in as a localisation parameter, formatted by InventoryManager.
          rewardAmt.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue(AMOUNT, InventoryManager.instance.FormatValueString(amount));
        }
      }
      else
      {
        rewardLabel.gameObject.SetActive(false);
      }
    }
    
  }
}
