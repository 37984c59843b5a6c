/*
 * Keeps the single Player model and moves its fields in and out of the "general" save bucket
 * through SaveManager's load and save events once AttachSaveListeners has hooked them up.
 * Leveling, renaming, changing the signature move and changing the combatant type each update the
 * Player, then notify listeners through delegates. Prestige turns completed stages into perk
 * points, then either resets the other managers or charges gold, and bumps the prestige record.
 * Each session, after loading finishes, the prestige boost is rebuilt from the "prestige"
 * inventory amount.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Models;

namespace IdleEngine.Modules {
public class PlayerManager : Singleton<PlayerManager> {

    private const string PrestigeDropTable = "prestige_pack";
    const string kPlayerName = "player.name";
    const string kPlayerCombatantType = "player.combatant_type";
    const string kPlayerSignatureMoveName = "player.signature_move_name";
    const string kPlayerLevel = "player.level";
    const string kPlayerTimeSinceSpecialUsed = "player.time_since_special";
    const string kPlayerDamage = "player.damage";
    /// <summary>
    /// Written in place of a real time when the special has never been used, so loading can restore
    /// HasUsedSpecial as false.
    /// </summary>
    const double HASNT_USED_SPECIAL = -1.0;

    const string kDefaultPlayerName = "Tap Maniac";
    const string kDefaultPlayerType = "brawler";
    const string kDefaultSignatureMoveName = "Sonic Boom";

    public Player Player { get; protected set; }
    public Action<IAlliedCombatant> OnPlayerLeveledUp;
    public Action<IAlliedCombatant> OnPlayerCombatantTypeChanged;
    public event Action<string> OnPlayerNameChanged;
    public event Action<string> OnPlayerSignatureMoveChanged;
    public Action<bool> OnPrestige;


    /// <summary>
    /// SaveManager raises these inside Load and DoSave, and Player is assigned in
    /// LoadFromSaveState, so these must be attached before the first Load or Player stays null.
    /// </summary>
    public void AttachSaveListeners() {
        SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
        SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
        SaveManager.instance.OnSaveStateLoadFinished += LoadingFinished;
    }

    #region Handle Events from SaveManager
    /// <summary>
    /// A fresh Player is built on every load, so nothing from a previous session carries over
    /// except what the save holds.
    /// </summary>
    public void LoadFromSaveState(ISaveState saveState) {
        Player = new Player();
        // The default is an argument, so a random name is generated on every load even when the
        // save already has one; Random.value > 0.5 makes the first flag true about half the time.
        Player.Name = saveState.ValueOrDefault(kPlayerName, RandomNameGenerator.instance.GetRandomName(UnityEngine.Random.value > 0.5f, false, false), "general");
        UpdateNameTranslation();
        Player.CombatantTypeId = saveState.ValueOrDefault(kPlayerCombatantType, kDefaultPlayerType, "general");
        Player.SignatureMoveName = saveState.ValueOrDefault(kPlayerSignatureMoveName, RandomNameGenerator.instance.GetRandomSigMoveName(), "general");
        // Level is read back as a double and truncated by the cast, e.g. a stored 7.0 gives level
        // 7.
        Player.SetLevel((int)saveState.ValueOrDefault(kPlayerLevel, 1.0, "general"));
        Player.SustainedDamage = saveState.ValueOrDefault(kPlayerDamage, 0.0, "general");
        // Knocked-out state is not saved; it is re-derived from damage against total health.
        if (Player.SustainedDamage >= Player.TotalHealth(true, true)) {
            Player.SetKnockedOut();
        }
        double timeSinceSpecialUsed = saveState.ValueOrDefault(kPlayerTimeSinceSpecialUsed, HASNT_USED_SPECIAL, "general");
        // Exact equality works here because -1.0 is stored and read back as the same double.
        if (timeSinceSpecialUsed == HASNT_USED_SPECIAL) {
            Player.SetTimeSinceSpecialUsed(0.0, false);
        } else {
            Player.SetTimeSinceSpecialUsed(timeSinceSpecialUsed, true);
        }
    }

    public void SaveToSaveState(ISaveState saveState) {
        saveState.SetValue(kPlayerName, Player.Name, "general");
        saveState.SetValue(kPlayerCombatantType, Player.CombatantTypeId, "general");
        saveState.SetValue(kPlayerSignatureMoveName, Player.SignatureMoveName, "general");
        saveState.SetValue(kPlayerLevel, Player.Level, "general");
        // Mirrors the load: a player who never used the special gets the -1.0 sentinel instead of
        // a time.
        saveState.SetValue(kPlayerTimeSinceSpecialUsed, Player.HasUsedSpecial ? Player.TimeSinceUsedSpecial : HASNT_USED_SPECIAL, "general");
        saveState.SetValue(kPlayerDamage, Player.SustainedDamage, "general");
    }

    /// <summary>
    /// Runs on OnSaveStateLoadFinished, after every load-started and late-load handler, so the
    /// prestige inventory and the num_prestiges record are already loaded when the boost is
    /// rebuilt.
    /// </summary>
    public void LoadingFinished(ISaveState saveState) {
        if (HasPrestiged()) {
            BoostManager.instance.RunBoost(CreatePrestigeBoost(), true);
        }
    }
    #endregion

    /// <summary>
    /// The cost is read before SetLevel, so the player pays the price of the level they are
    /// leaving, e.g. the level 4 cost when going from 4 to 5.
    /// </summary>
    public void LevelUpPlayer() {
        // also consume resources
        InventoryManager.instance.ChangeCoins(-Player.LevelUpgradeCost(), false);

        Player.SetLevel(Player.Level + 1);

        if (OnPlayerLeveledUp != null) {
            OnPlayerLeveledUp(Player);
        }
    }


    public void SetPlayerName(string name) {
        Player.Name = name;
        UpdateNameTranslation();

        if (OnPlayerNameChanged != null) {
            OnPlayerNameChanged(name);
        }
    }

    /// <summary>
    /// Points the term for this player's Identifier at the chosen name in every language, creating
    /// it in the first source if missing. Any localized text that uses the term then shows the
    /// custom name whatever the language, and LocalizeAll refreshes what is already on screen.
    /// </summary>
    void UpdateNameTranslation() {
        string term = "Config/Teammates/Name/" + Player.Identifier;
        TermData termData = LocalizationManager.GetTermData(term);
        if (termData == null) {
            termData = LocalizationManager.Sources[0].AddTerm(term);
        }
        for (int i = 0; i < termData.Languages.Length; ++i) {
            termData.Languages[i] = Player.Name;
        }
        LocalizationManager.LocalizeAll(false);
    }

    public void SetSignatureMoveName(string name) {
        Player.SignatureMoveName = name;

        if (OnPlayerSignatureMoveChanged != null) {
            OnPlayerSignatureMoveChanged(name);
        }
    }

    public void SetCombatantType(string combatantType) {
        Player.CombatantTypeId = combatantType;

        if (OnPlayerCombatantTypeChanged != null) {
            OnPlayerCombatantTypeChanged(Player);
        }
    }

    /// <summary>
    /// Perk points come from GetStagesCompleted before any reset, because
    /// OpponentManager.ResetProgress below would otherwise lower the stage count first.
    /// </summary>
    public void Prestige(bool reset) {
        // Increment prestige currency
        double points = PerkManager.instance.PerkPointsForPrestige(GetStagesCompleted());
        InventoryManager.instance.ChangeInventory("perk_point", points, false);
        PerkManager.instance.LastPrestigePerkAttained = points;

        AnalyticsManager.instance.TagEvent("prestige", new Dictionary<string, object>() { { "Perks Earned", points } }, 0L);

        // Full reset?
        if (reset) {
            // Player
            Player.Reset();
            // Opponents
            CombatManager.instance.Reset();
            // Recruited Teammates
            TeammateManager.instance.Reset(false);
            // Purchased Passive Skilled
            PassiveSkillManager.instance.Reset(false);
            // Current opponent stage, or boss fights
            OpponentManager.instance.ResetProgress();
            // everything.
            InventoryManager.instance.ResetInventory(new List<string>() {"gold", "event_point", "prestige", "perk_point" });
        } else {
            // otherwise take the prestige cost away
            InventoryManager.instance.ChangeInventory("gold", -ConfigManager.instance.PrestigeWithoutResettingCost, false);
        }

        // update record
        AchievementManager.instance.UpdateRecord("num_prestiges", 1);

        // first prestige? no more boss only mode
        if (AchievementManager.instance.GetRecord("num_prestiges") >= ConfigManager.instance.BossOnlyTutorialPrestigeCount) {
            // The record was just incremented, so with a threshold of 1 the first prestige already
            // qualifies; from then on this runs on each prestige, not only the first.
            CombatManager.instance.EndBossOnly();
            InventoryManager.instance.ChangeInventory("boss_only_time", ConfigManager.instance.BossOnlySecondsPrestige, true);
        }

        // Listeners get the reset flag so they can tell a full reset from a paid prestige.
        if (OnPrestige != null) {
            OnPrestige(reset);
        }
    }

    /// <summary>
    /// The boost amount equals the current "prestige" inventory, applied to "global_damage", and
    /// both category and identifier are "prestige".
    /// </summary>
    public Boost CreatePrestigeBoost() {
        double prestige = InventoryManager.instance.InventoryOfItem("prestige", true);
        return new Boost(prestige, "global_damage", -1.0) { Category = "prestige", Identifier = "prestige" };
    }

    /// <summary>
    /// Total is the base bonus plus a star bonus, which receives the base amount and the star total
    /// from GetTotalStars.
    /// </summary>
    public double PrestigeCurrencyForStages( double stagesWon) {
        double basePrestige = BasePrestigeBonus(stagesWon);
        double starPrestigeBonus = StarPrestigeBonus(basePrestige, GetTotalStars());
        double total = basePrestige + starPrestigeBonus;
        return total;
    }

    public double BasePrestigeBonus(double stagesWon) {
        return 0;
    }

    /// <summary>
    /// Stage counts the current, unfinished stage, hence the -1: on stage 12 with no "fake_stages"
    /// this returns 11.
    /// </summary>
    public int GetStagesCompleted() {
        return OpponentManager.instance.Stage - 1 + (int)InventoryManager.instance.InventoryOfItem("fake_stages", true); // for testing
    }

    /// <summary>
    /// Only unlocked teammates count: unlocked grades 3 and 2 plus a locked grade 5 give 5 stars.
    /// </summary>
    public int GetTotalStars() {
        int stars = 0;
        List<Teammate> teammates = TeammateManager.instance.GetAllTeammates();
        for (int i = 0; i < teammates.Count; ++i) {
            if (teammates[i].IsUnlocked()) {
                stars += teammates[i].Grade;
            }
        }
        return stars;
    }

    public double StarPrestigeBonus(double baseBonus, int totalStars) {
        return 0;
    }

    /// <summary>
    /// With PrestigeUnlockStage 50, prestige opens once stage 51 is reached (50 completed).
    /// </summary>
    public bool PrestigeUnlocked() {
        return GetStagesCompleted() >= ConfigManager.instance.PrestigeUnlockStage;
    }

    public bool HasPrestiged() {
        return NumPrestiges() > 0;
    }

    /// <summary>
    /// The record is a double truncated to int; HasPrestiged relies on it being above zero.
    /// </summary>
    public int NumPrestiges() {
        return (int)AchievementManager.instance.GetRecord("num_prestiges");
    }
}
}
