/*
 * Shows one Teammate in a UI cell and handles its buttons. SetWrestler binds the teammate, caches
 * its next passive skill and fills every label. Update polls each frame to set button
 * interactability and the fragment button label. While the cell is enabled, CombatManager attack
 * events drive coroutines for the attack cooldown and knockout countdowns; the special button
 * starts the special-cooldown one. The special, level and fragment buttons call managers and
 * refresh the affected labels.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;

public class TeammateCell : MonoBehaviour
{
    public Teammate wrestler;
    /// <summary>
    /// Recomputed in SetWrestler, LevelButtonPressed and after a grade upgrade; null means no skill
    /// remains, so the level button levels up instead.
    /// </summary>
    private PassiveSkill nextPassiveSkill;

    public Text nameText;
    public Text gradeText;
    public Text damageText;
    public Text healthText;
    public Text cooldownText;
    public Button specialButton;

    public Button levelButton;
    public Button fragmentButton;

    /// <summary>
    /// Handles let a repeated event stop the running countdown before starting another.
    /// </summary>
    private Coroutine attackingCo;
    private Coroutine specialCo;
    private Coroutine knockoutCo;

    void Start()
    {
    }

    void Update()
    {
        // Before SetWrestler binds a teammate, the cell does nothing per frame.
        if (wrestler != null)
        {
            specialButton.interactable = !wrestler.IsKnockedOut() && wrestler.SpecialCooldownRemaining() <= 0;

            
            // Uses the same test as LevelButtonPressed, so the button is enabled against the cost
            // of the action it will actually perform.
            if (PassiveSkillUnlockable())
            {
                levelButton.interactable = !wrestler.IsKnockedOut() && InventoryManager.instance.CurrentCoins() >= nextPassiveSkill.Cost;
            }
            else
            {
                levelButton.interactable = !wrestler.IsKnockedOut() && InventoryManager.instance.CurrentCoins() >= wrestler.LevelUpgradeCost();
            }

            if (wrestler.IsKnockedOut())
            {
                // Only the label changes here; the fragment button's interactability is not
                // touched.
                fragmentButton.GetComponentInChildren<Text>().text = "Revive";
            }
            else
            {
                UpdateFragmentUI();
            }
        }
    }

    void OnEnable()
    {
        // Events are received only while enabled, so attacks during a disabled period are missed.
        CombatManager.instance.OnTeammateAttack += Attacking;
        CombatManager.instance.OnOpponentAttack += OpponentAttack;
    }

    void OnDisable()
    {
        CombatManager.instance.OnTeammateAttack -= Attacking;
        CombatManager.instance.OnOpponentAttack -= OpponentAttack;
    }

    bool PassiveSkillUnlockable()
    {
        // Both thresholds must be met; with GradeRequired 2 and LevelRequired 10, a grade 2 level
        // 9 teammate still gets a normal level-up.
        return nextPassiveSkill != null && wrestler.Grade >= nextPassiveSkill.GradeRequired && wrestler.Level >= nextPassiveSkill.LevelRequired;
    }

    public void SetWrestler(Teammate wrestler)
    {
        this.wrestler = wrestler;
        nextPassiveSkill = PassiveSkillManager.instance.NextPassiveSkillForTeammate(this.wrestler);
        UpdateUI();
    }

    void UpdateUI()
    {
        nameText.text = string.Format("{0} ({1})", wrestler.Name, wrestler.GetCombatantType().Name);
        UpdateGradeUI();
        UpdateFragmentUI();
        UpdateStatsUI();
        UpdateLevelUI();

        cooldownText.text = string.Empty;
        specialButton.GetComponentInChildren<Text>().text = wrestler.SignatureMoveName;
    }

    void UpdateStatsUI()
    {
        damageText.text = string.Format("Damage: {0}", InventoryManager.instance.FormatValueString(wrestler.Damage()));
        // Current HP is TotalHealth minus SustainedDamage, shown as current/total.
        healthText.text = string.Format("{0}/{1} HP", InventoryManager.instance.FormatValueString(wrestler.TotalHealth() - wrestler.SustainedDamage), InventoryManager.instance.FormatValueString(wrestler.TotalHealth()));
    }

    void UpdateLevelUI()
    {
        if (PassiveSkillUnlockable())
        {
            levelButton.GetComponentInChildren<Text>().text = string.Format("Passive Skill Unlock - ${0}", InventoryManager.instance.FormatValueString(nextPassiveSkill.Cost));
        }
        else
        {
            levelButton.GetComponentInChildren<Text>().text = string.Format("Lvl {0} - ${1}", wrestler.Level, InventoryManager.instance.FormatValueString(wrestler.LevelUpgradeCost()));
        }
    }

    void UpdateGradeUI()
    {
        // Shows progress toward the next grade: at grade 2 the denominator is the fragment cost
        // for grade 3.
        gradeText.text = string.Format("G{0} ({1}/{2} Fragments)", wrestler.Grade, wrestler.Fragments, ConfigManager.instance.GetFragmentCostForGrade(wrestler.Grade + 1));
    }

    public void SpecialButtonPressed()
    {
        double special = CombatManager.instance.UseTeammateSpecial(wrestler);
        specialButton.GetComponentInChildren<Text>().text = string.Format("+{0} DAMAGE!", InventoryManager.instance.FormatValueString(special));

        if (specialCo != null)
        {
            StopCoroutine(specialCo);
        }

        specialCo = StartCoroutine(SpecialEnum());
    }

    public void LevelButtonPressed()
    {
        if (PassiveSkillUnlockable())
        {
            PassiveSkillManager.instance.UnlockPassiveSkill(nextPassiveSkill);
            Debug.Log(BoostManager.instance.DebugDescription());
        }
        else
        {
            TeammateManager.instance.LevelUpTeammate(wrestler);
        }

        // Both branches can change which skill is next, so the cache is refreshed before the
        // labels.
        nextPassiveSkill = PassiveSkillManager.instance.NextPassiveSkillForTeammate(wrestler);
        UpdateLevelUI();
        UpdateStatsUI();
    }

    public void FragmentButtonPressed()
    {
        if (wrestler.IsKnockedOut())
        {
            CombatManager.instance.ReviveTeammate(wrestler);
            // Stopping the knockout countdown keeps it from overwriting the health text after
            // revival.
            if (knockoutCo != null)
            {
                StopCoroutine(knockoutCo);
                knockoutCo = null;
            }
        }
        else
        {
            if (CanUpgradeWrestler())
            {
                wrestler.Upgrade();
                nextPassiveSkill = PassiveSkillManager.instance.NextPassiveSkillForTeammate(wrestler);
            }
            else
            {
                // Adds a fixed 10 fragments whenever an upgrade is not yet possible.
                wrestler.AddFragments(10);
            }

            UpdateGradeUI();
            UpdateFragmentUI();
            UpdateStatsUI();
            UpdateLevelUI();
        }
    }

    bool CanUpgradeWrestler()
    {
        // Grade 6 is the cap; at grade 6 no upgrade happens and UpdateFragmentUI shows MAX GRADE.
        return wrestler.Grade < 6 && wrestler.Fragments >= ConfigManager.instance.GetFragmentCostForGrade(wrestler.Grade + 1);
    }

    void UpdateFragmentUI()
    {
        if (wrestler.Grade >= 6)
        {
            fragmentButton.GetComponentInChildren<Text>().text = "MAX GRADE";
        }
        else if (CanUpgradeWrestler())
        {
            fragmentButton.GetComponentInChildren<Text>().text = "UPGRADE";
        }
        else
        {
            fragmentButton.GetComponentInChildren<Text>().text = "Buy Fragment";
        }
    }

    public void Attacking(Teammate wrestler, double damage, bool critical)
    {
        // The event is raised for every teammate, so each cell reacts only to its own.
        if (this.wrestler != wrestler)
        {
            return;
        }
        
        if (critical)
        {
            cooldownText.text = "CRITICAL ATTACK!";
        }
        else
        {
            cooldownText.text = "ATTACK!";
        }

        if (attackingCo != null)
        {
            StopCoroutine(attackingCo);
        }

        attackingCo = StartCoroutine(AttackingEnum());
    }

    void OpponentAttack(List<IAlliedCombatant> teammates, List<double> damages)
    {
        if (teammates.Contains(wrestler))
        {
            if (wrestler.IsKnockedOut())
            {
                healthText.text = "KNOCKED OUT!";
                cooldownText.text = string.Empty;
            }
            else
            {
                UpdateStatsUI();
            }

            // If the teammate is not knocked out, the countdown loop ends right after the initial
            // delay and just refreshes the stats.
            knockoutCo = StartCoroutine(KnockoutEnum());
        }
    }

    IEnumerator KnockoutEnum()
    {
        // Keeps "KNOCKED OUT!" visible for 2 s before the countdown replaces it.
        yield return new WaitForSeconds(2f);

        while (wrestler.KnockoutCooldownRemaining() > 0)
        {
            healthText.text = new System.TimeSpan(0, 0, (int)wrestler.KnockoutCooldownRemaining()).ToString();
            yield return new WaitForSeconds(0.2f);
        }

        UpdateStatsUI();
    }

    IEnumerator SpecialEnum()
    {
        yield return new WaitForSeconds(2f);

        while (wrestler.SpecialCooldownRemaining() > 0)
        {
            specialButton.GetComponentInChildren<Text>().text = new System.TimeSpan(0, 0, (int)wrestler.SpecialCooldownRemaining()).ToString();
            yield return new WaitForSeconds(0.2f);
        }

        specialButton.GetComponentInChildren<Text>().text = wrestler.SignatureMoveName;
        specialCo = null;
    }

    IEnumerator AttackingEnum()
    {
        // The attack label stays for 1 s before the cooldown countdown starts.
        yield return new WaitForSeconds(1.0f);

        // A knockout ends the countdown early and clears the text.
        while (!wrestler.IsKnockedOut() && wrestler.CooldownRemaining() > 0)
        {
            cooldownText.text = new System.TimeSpan(0, 0, (int)wrestler.CooldownRemaining()).ToString();
            yield return new WaitForSeconds(0.2f);
        }

        cooldownText.text = string.Empty;
        attackingCo = null;
    }
}
