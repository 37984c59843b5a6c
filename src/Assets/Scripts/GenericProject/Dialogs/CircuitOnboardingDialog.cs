/*
 * Pauses the opponent and teammates while the onboarding dialog is shown, and resumes them on
 * hide. Hiding also tells CircuitsManager that onboarding is complete. Start fills the description
 * parameters and lists prize panels for each ordered circuit after the first, up to and including
 * the player's current one. Scrolling is turned off for lower circuits.
 */
using IdleEngine.Modules;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CircuitOnboardingDialog : MonoBehaviour {
  private static readonly string LOC_BR = "BR";
  private static readonly string LOC_CIRCUIT = "CIRCUIT";

  [SerializeField]
  private GameObject ScrollerContents;
  [SerializeField]
  private CircuitsOnboardPrizePanel PrizePanelPrefab;
  [SerializeField]
  private I2.Loc.LocalizationParamsManager DescriptionParams;
  [SerializeField]
  private ScrollRect Scroller;
  [SerializeField]
  private GameObject GradientTop;
  [SerializeField]
  private GameObject GradientBottom;

    void OnEnable()
    {
      CombatManager.instance.OpponentPaused = true;
      CombatManager.instance.TeammatesPaused = true;
    }

    void OnDisable()
    {
      CombatManager.instance.OpponentPaused = false;
      CombatManager.instance.TeammatesPaused = false;
      // This runs on any hide, not only through ClaimRewards, so closing the dialog at all counts
      // as finishing onboarding.
      CircuitsManager.instance.OnboardingComplete();
    }

    void Start()
    {
      DescriptionParams.SetParameterValue(LOC_BR, System.Environment.NewLine);
      DescriptionParams.SetParameterValue(LOC_CIRCUIT, CircuitsManager.instance.PlayersCurrentCircuit.LocalizedName());

      List<CircuitsManager.CircuitConfig> configs = CircuitsManager.instance.GetOrderedCircuitConfigs();
      CircuitsManager.CircuitConfig currentConfig = CircuitsManager.instance.PlayersCurrentCircuit;
      
      // Index 0 is skipped, and the loop stops after the current circuit is added. With the
      // current circuit third in order, panels appear for the second and third.
      for (int i=1; i<configs.Count; i++)
      {
        CircuitsManager.CircuitConfig config = configs[i];
        CircuitsOnboardPrizePanel prizePanel = Instantiate(PrizePanelPrefab);
        prizePanel.SetCircuitRewards(config);
        prizePanel.gameObject.transform.SetParent(ScrollerContents.transform, worldPositionStays:false);
        prizePanel.gameObject.SetActive(true);
        if (config == currentConfig)
        {
          break;
        }
      }
      // For a current circuit ordered below 4, the list is not scrollable and both edge gradients
      // are hidden.
      if (currentConfig.CircuitOrder < 4)
      {
        Scroller.vertical = false;
        GradientTop.gameObject.SetActive(false);
        GradientBottom.gameObject.SetActive(false);
      }
    }

    public void ClaimRewards()
    {
      GetComponentInParent<GenericDialog>().SetDialogVisible(false);
    }
}
