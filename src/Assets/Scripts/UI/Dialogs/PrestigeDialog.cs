/*
 * Drives the prestige confirmation dialog. Present picks the description and button wording and
 * style, and shows stages completed. UpdateUI fills the title with the next prestige number and
 * the perk points the current stage count would earn. It runs again whenever the opponent changes
 * while the dialog is enabled. Confirming closes the dialog, dismisses the bottom menu tab and
 * calls GameController.Prestige, then reports true through OnUserResponse. The close button
 * reports false. While the circuit-complete animation is showing, the dialog closes itself and no
 * prestige happens.
 */
using System;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PrestigeDialog : MonoBehaviour
{
    private static readonly string PRESTIGE_DESC = "Dialogs/Prestige/DescriptionNew";
    private static readonly string SURVIVAL_DESC = "Dialogs/Prestige/DescriptionNewSurvivalMode";
    private static readonly string LINE_BREAK = "BR";

    [SerializeField]
    private RectTransform packsTransform;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private Text stageAttainedText;
    [SerializeField]
    private TextWithIcons perkPointText;
    [SerializeField]
    private StandardButton prestigeButton;
    [SerializeField]
    private ButtonStyle eventStyle;
    [SerializeField]
    private ButtonStyle prestigeStyle;
    
    /// <summary>
    /// Set by the caller; it may be null, so each call site checks it first.
    /// </summary>
    public Action<bool> OnUserResponse;

    public void Present(bool hasEnteredFromEvents)
    {
        var descterm = PRESTIGE_DESC;
        // Survival mode swaps only the description; the entry path below still decides the button.
        if (SceneSingleton<CombatManager>.instance.InSurvivalGameType())
        {
            descterm = SURVIVAL_DESC;
        }

        // Both branches set the same description and STAGE value; only the button term and style
        // differ between event and normal entry.
        if (hasEnteredFromEvents)
        {
            descriptionText.GetComponent<Localize>().SetTerm(descterm);
            descriptionText.GetComponent<LocalizationParamsManager>().SetParameterValue("STAGE", LocalizationManager.GetTermTranslation("Dialogs/Prestige/DescriptionStage"));
            prestigeButton.GetComponentInChildren<Localize>(true).SetTerm("Dialogs/Prestige/Button/PrestigeEvents");
            prestigeButton.SetButtonStyle(eventStyle);
        }
        else
        {
            descriptionText.GetComponent<Localize>().SetTerm(descterm);
            descriptionText.GetComponent<LocalizationParamsManager>().SetParameterValue("STAGE", LocalizationManager.GetTermTranslation("Dialogs/Prestige/DescriptionStage"));
            prestigeButton.GetComponentInChildren<Localize>(true).SetTerm("Dialogs/Prestige/Button/Prestige");
            prestigeButton.SetButtonStyle(prestigeStyle);
        }
        stageAttainedText.text = StringFormatter.FormatValueString(PlayerManager.instance.GetStagesCompleted());
        // Fills the BR placeholder with a platform newline so the description can break lines.
        descriptionText.GetComponent<LocalizationParamsManager>().SetParameterValue(LINE_BREAK, Environment.NewLine);
       
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Shows the number of the prestige about to happen: with 3 prestiges done, the title reads
        // 4.
        GetComponentInParent<GenericDialog>().SetTitleText(LocalizationManager.GetTermTranslation("Dialogs/Prestige/PrestigeNo").Replace("{[AMOUNT]}", StringFormatter.FormatValueString(PlayerManager.instance.NumPrestiges() + 1)));
        var perkPoints = PerkManager.instance.PerkPointsForPrestige(PlayerManager.instance.GetStagesCompleted());
        perkPointText.text = "{[PERK_ICON]} +" + StringFormatter.FormatValueString(perkPoints);
        SpriteManager.instance.ReplaceTextWithIcons(perkPointText);
        // Shifts the inline perk icon down 15 units against the text.
        perkPointText.imageOffset = new Vector2(0f, -15f);
    }

    private void Start()
    {
        prestigeButton.GetComponent<Button>().onClick.AddListener(Prestige);
        // Closing through the dialog's own button counts as a refusal and reports false.
        GetComponentInParent<GenericDialog>().closeButton.onClick.AddListener(() =>
        {
            if (OnUserResponse != null)
            {
                OnUserResponse(false);
            }
        }); 
    }

    private void OnCircuitAnimationBegin()
    {
        // Only hides the dialog if the animation flag is set when the event fires.
        if (GameController.instance.CircuitCompletedAnimationShowing)
        {
            GetComponentInParent<GenericDialog>().gameObject.SetActive(false);
            SceneSingleton<DialogManager>.instance.HideDialog(gameObject);
            SceneSingleton<BottomMenu>.instance.DismissTab();
        }
    }

    private void OnEnable()
    {
        // Subscriptions are paired with OnDisable so a hidden dialog gets no updates and leaves no
        // dangling handlers.
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
        GameController.instance.OnCircuitCompleteAnimationBegin += OnCircuitAnimationBegin;
    }
    
    private void OnDisable()
    {
        OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
        GameController.instance.OnCircuitCompleteAnimationBegin -= OnCircuitAnimationBegin;
    }

    public void OnOpponentChanged(Opponent opp)
    {
        // Refreshes the perk preview because it depends on the stage count read in UpdateUI.
        UpdateUI();
    }

    private void Prestige()
    {
        // Same shutdown as OnCircuitAnimationBegin, but returns before prestiging and without
        // calling OnUserResponse.
        if(GameController.instance.CircuitCompletedAnimationShowing)
        {
            GetComponentInParent<GenericDialog>().gameObject.SetActive(false);
            SceneSingleton<DialogManager>.instance.HideDialog(gameObject);
            SceneSingleton<BottomMenu>.instance.DismissTab();
            return;
        }
        if (OpponentManager.instance.CurrentOpponent.IsBoss)
        {
            // We don't want to allow a player to prestige on a boss stage because it breaks
            // some game rules e.g. not presenting the boss cleared screen
            OpponentManager.instance.PlayerTappedOut();
        }
        // The dialog is hidden before prestiging, so it is closed when GameController.Prestige
        // runs.
        GetComponentInParent<GenericDialog>().gameObject.SetActive(false);
        SceneSingleton<DialogManager>.instance.HideDialog(gameObject);
        SceneSingleton<BottomMenu>.instance.DismissTab();
        GameController.instance.Prestige();
        if (OnUserResponse != null)
        {
            OnUserResponse(true);
        }
    }
}
