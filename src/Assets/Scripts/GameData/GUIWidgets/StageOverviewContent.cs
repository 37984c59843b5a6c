/*
 * Shows the opponent the player faces next in a stage overview panel: its localized name, its type
 * label and icon, the type it beats and by how much, and the type that beats it and by how much.
 * GetOpponent picks the stage boss while the stage counter is below the configured maximum, and
 * the current opponent otherwise. Start, OnEnable and the opponent-victory event each re-run that
 * choice and hand the result to SetOpponent, which redraws only when the opponent differs.
 * WrestlerTypeButtonPressed separately opens the type overview dialog for a chosen type, finding
 * its neighbours in the same fixed cycle of five type identifiers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine.UI;
using I2.Loc;

public class StageOverviewContent : MonoBehaviour
{
    [SerializeField] private Text opponentNameLabel;
    [SerializeField] private Text opponentTypeLabel;
    [SerializeField] private Text opponentStrengthLabel;
    [SerializeField] private Text opponentWeaknessLabel;
    [SerializeField] private Image opponentTypeIcon;

    private Opponent mainEventBoss;
    private bool started = false;

    /// <summary>
    /// Type identifiers in cycle order, wrapping at both ends; the code labels the entry before a
    /// type as its weakness and the entry after it as its strength.
    /// </summary>
    private List<string> types = new List<string>() {"powerhouse", "brawler", "high_flyer", "showboat", "technician"};

    private void Start() 
    {
        SetOpponent(GetOpponent());

        OpponentManager.instance.OnOpponentVictory += OnOpponentVictory;

        started = true;
    }

    private void OnEnable() 
    {        
        // OnEnable runs before Start on first activation, so started skips that call and leaves
        // the first draw to Start; on later enables the panel redraws only if the opponent changed
        // while it was hidden.
        if (started && mainEventBoss != GetOpponent())
        {
            SetOpponent(GetOpponent());
        }
    }

    private void OnDestroy() 
    {
        OpponentManager.instance.OnOpponentVictory -= OnOpponentVictory;
    }

    public void OnOpponentVictory(Opponent opp)
    {
        if (mainEventBoss != GetOpponent())
        {
            SetOpponent(GetOpponent());
        }
    }

    public void SetOpponent(Opponent opponent)
    {
        // Returning early on the same opponent keeps repeated events from rebuilding the labels
        // needlessly.
        if (mainEventBoss == opponent)
            return;

        mainEventBoss = opponent;
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (mainEventBoss == null)
            return;

        opponentNameLabel.GetComponent<Localize>().SetTerm(mainEventBoss.GetNameTerm());

        CombatantType type = mainEventBoss.GetCombatantType();
        int typeIndex = types.IndexOf(type.Identifier);

        opponentTypeLabel.GetComponent<CombatantTypeLabel>().SetCombatantType(type);
        opponentTypeIcon.sprite = SpriteManager.instance.GetSprite("icon-type-" + type.Identifier);

        List<CombatantType> strongAgainst = type.StrongAgainstMatchups();
        if (strongAgainst.Count > 0)
        {
            CombatantType strengthAgainst = strongAgainst[0];
            string weaknessTypeColored = CombatantTypeLabel.ColoredCombatantNameString(strengthAgainst).ToUpper();
            opponentStrengthLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("TYPE", weaknessTypeColored, true);

            // MatchupValue is read as a multiplier, so 1.5 becomes 0.5, which the P0 format shows
            // as 50% in the inventory culture.
            double weaknessPercent = type.MatchupValue(strengthAgainst) - 1;
            opponentStrengthLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", weaknessPercent.ToString("P0", InventoryManager.instance.GetCultureInfo(false)), true);
        }

        // Previous entry with wraparound: for "powerhouse" at index 0, (0 - 1 + 5) % 5 = 4 gives
        // "technician".
        int weaknessIndex = (typeIndex - 1 + types.Count) % types.Count;
        CombatantType weakerToType = ConfigManager.instance.GetCombatentTypeById(types[weaknessIndex]);
        string strengthTypeColored = CombatantTypeLabel.ColoredCombatantNameString(weakerToType).ToUpper();
        opponentWeaknessLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("TYPE", strengthTypeColored, true);

        // This is the weaker-to type's matchup against the opponent's type, not the other way
        // round.
        double strengthPercent = weakerToType.MatchupValue(type) - 1;
        opponentWeaknessLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", strengthPercent.ToString("P0", InventoryManager.instance.GetCultureInfo(false)), true);   
    }

    public void WrestlerTypeButtonPressed(string typeID)
    {
        WrestlerTypeOverviewContent wrestlerTypeContent = GameController.instance.wrestlerTypeContent;

        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        wrestlerTypeContent.GetComponentsInParent<GenericDialog>(true)[0].SetDialogVisible(true);
        
        CombatantType selectedType = ConfigManager.instance.GetCombatentTypeById(typeID);
        int typeIndex = types.IndexOf(typeID);

        int weaknesssIndex = (typeIndex - 1 + types.Count) % types.Count;
        int strengthIndex = (typeIndex + 1) % types.Count;

        CombatantType weakness = ConfigManager.instance.GetCombatentTypeById(types[weaknesssIndex]);
        CombatantType strength = ConfigManager.instance.GetCombatentTypeById(types[strengthIndex]);

        wrestlerTypeContent.SetCombatantType(selectedType, weakness, strength);
    }

    private Opponent GetOpponent()
    {
        return OpponentManager.instance.Stage < ConfigManager.instance.CurrentOpponentConfig.MaxStage ? OpponentManager.instance.CurrentBoss : OpponentManager.instance.CurrentOpponent;
    }
}
