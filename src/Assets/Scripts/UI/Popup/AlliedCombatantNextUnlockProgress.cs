/*
 * Drives a progress bar and caption showing how far a combatant's level has moved from its latest
 * unlock toward its next one, where an unlock is either a passive skill or a damage threshold.
 * Start finds the parent panel and subscribes to level-up, team-change, skill-unlock and prestige
 * events; OnDestroy removes them and destroys any running pulse. The four limit fields are filled
 * by UpdateUnlockLevels and read by UpdateText and UpdateProgressBar, so they must be refreshed
 * first. Reaching a milestone plays a short scale pulse, and only when it ends are the limits
 * recomputed and the caption and bar redrawn.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class AlliedCombatantNextUnlockProgress : MonoBehaviour
{
    [SerializeField] private Image fillImage;
    [SerializeField] private Text label;

    private AlliedCombatantPanel owner;

    /// <summary>
    /// Levels of the next skill and the next damage threshold; int.MaxValue when none remains.
    /// </summary>
    private int nextSkillUnlockLevel;
    private int nextThresholdUnlockLevel;

    /// <summary>
    /// Levels of the most recent skill and threshold already reached; 0 when there is none.
    /// </summary>
    private int lastSkillUnlockLevel;
    private int lastThresholdUnlockLevel;

    /// <summary>
    /// The latest milestone pulse, kept so a later level-up can finish it and OnDestroy can destroy
    /// it.
    /// </summary>
    private GoTweenChain _milestoneChain;

    private void Start()
    {
        owner = GetComponentInParent<AlliedCombatantPanel>();

        Singleton<TeammateManager>.instance.OnTeammateLeveledUp += LevelUp;
        Singleton<PlayerManager>.instance.OnPlayerLeveledUp += LevelUp;
        Singleton<CombatManager>.instance.OnTeammatesChanged += TeammatesChanged;
        Singleton<PassiveSkillManager>.instance.OnPassiveSkillUnlocked += SkillUnlocked;
        Singleton<PlayerManager>.instance.OnPrestige += OnPrestige;

        // Limits are only filled when a combatant is present; otherwise the fields keep their zero
        // defaults until an event refreshes them.
        if (owner != null && owner.teammate != null)
        {
            UpdateUnlockLevels();
            UpdateText();
            UpdateProgressBar();
        }
    }

    private void OnDestroy()
    {
        Singleton<TeammateManager>.instance.OnTeammateLeveledUp -= LevelUp;
        Singleton<PlayerManager>.instance.OnPlayerLeveledUp -= LevelUp;
        Singleton<CombatManager>.instance.OnTeammatesChanged -= TeammatesChanged;
        Singleton<PassiveSkillManager>.instance.OnPassiveSkillUnlocked -= SkillUnlocked;
        Singleton<PlayerManager>.instance.OnPrestige -= OnPrestige;

        if (_milestoneChain != null)
            _milestoneChain.destroy();
    }

    private void OnPrestige(bool reset)
    {
        UpdateUnlockLevels();
        UpdateText();
        UpdateProgressBar();
    }

    private void TeammatesChanged(System.Collections.Generic.IList<Teammate> newTeammates)
    {
        UpdateUnlockLevels();
        UpdateText();
        UpdateProgressBar();
    }

    private void SkillUnlocked(PassiveSkill skillUnlocked)
    {
        // Unlocks are matched by identifier against the combatant currently shown; with none shown
        // the event is ignored.
        if (owner.teammate == null)
        {
            return;
        }
        if (skillUnlocked.TeammateId == owner.teammate.Identifier)
        {
            ShowOffMilestone();
        }
    }

    private void LevelUp(IAlliedCombatant combatant)
    {
        // Level-up events from every combatant arrive here; only the exact instance this panel
        // shows is handled.
        if (!ReferenceEquals(owner.teammate, combatant))
        {
            return;
        }

        // A milestone is passed when the level goes beyond the next skill's level or reaches the
        // next threshold level. The limits are then stale and are rebuilt after the pulse.
        if (owner.teammate.Level > nextSkillUnlockLevel
            || owner.teammate.Level >= nextThresholdUnlockLevel)
        {
            ShowOffMilestone();
        }
        else
        {
            // An ordinary level-up finishes any pulse still playing before the bar is moved.
            if (_milestoneChain != null)
            {
                _milestoneChain.complete();
            }

            UpdateProgressBar();
        }
    }

    private void ShowOffMilestone()
    {
        // The bar is drawn with the old limits before the pulse and redrawn with the new ones in
        // the completion handler.
        UpdateProgressBar();

        // Two 0.1 second steps scale the panel to 1.05 and back to 1.
        var milestoneChain = new GoTweenChain();
        milestoneChain.append(new GoTween(transform, 0.1f, new GoTweenConfig().scale(1.05f)));
        milestoneChain.append(new GoTween(transform, 0.1f, new GoTweenConfig().scale(1f)));
        milestoneChain.setOnCompleteHandler(x => {
            UpdateUnlockLevels();
            UpdateText();

            UpdateProgressBar();
        });
        milestoneChain.autoRemoveOnComplete = true;
        milestoneChain.play();
        _milestoneChain = milestoneChain;
    }

    private void UpdateText()
    {
        // When the next threshold comes first, the caption names a threshold in teammate or player
        // wording and uses the normal fill sprite. Otherwise, including a tie, it names the next
        // skill and uses its own fill sprite.
        if (nextThresholdUnlockLevel < nextSkillUnlockLevel)
        {
            if (owner.teammate is Teammate)
            {
                label.GetComponent<I2.Loc.Localize>().SetTerm("UI/Card/AlliedCombatant/UnlockThresholdTeammate");
            }
            else
            {
                label.GetComponent<I2.Loc.Localize>().SetTerm("UI/Card/AlliedCombatant/UnlockThresholdPlayer");
            }
            fillImage.sprite = Singleton<SpriteManager>.instance.GetSprite("card-container-progress_bar-fill");
        }
        else
        {
            label.GetComponent<I2.Loc.Localize>().SetTerm("UI/Card/AlliedCombatant/UnlockSkill");
            fillImage.sprite = Singleton<SpriteManager>.instance.GetSprite("card-container-progress_bar-fill-next_skill");
        }
    }

    private void UpdateProgressBar()
    {
        var teammate = owner.teammate;
        float level = 0f;
        // The bar starts at whichever unlock was reached last.
        float min = Mathf.Max(lastSkillUnlockLevel, lastThresholdUnlockLevel);
        // When the two next levels differ, the threshold end is pulled in by one, so the bar ends
        // one level before a threshold but at a skill's own level. Example: next skill 50 and next
        // threshold 40 give max 39; both at 50 give max 50.
        float max = Mathf.Min(nextSkillUnlockLevel, nextThresholdUnlockLevel - (nextSkillUnlockLevel != nextThresholdUnlockLevel ? 1 : 0));

        // An empty or inverted range shows a full bar.
        if (min >= max)
        {
            level = 1;
        }
        else
        {
            // Example: min 25, max 39 and level 30 give 5 / 14, about 0.357.
            level = ((float)teammate.Level - min) / (max - min);
        }

        // Partial values are squeezed into 0.05 to 0.95, so the 0.357 above becomes about 0.371.
        // Exact 0, exact 1 and values outside that range pass through unchanged.
        if (level < 1f && level > 0f)
        {
            // visual hack. unity's image system doesn't like very small numbers
            level = 0.05f + level * 0.9f;
        }

        fillImage.fillAmount = level;
    }

    private void UpdateUnlockLevels(bool updateSkillUnlock = true, bool updateThresholdUnlock = true)
    {
        var teammate = owner.teammate;
        // With no combatant, all four limits keep their previous values.
        if (teammate == null)
            return;

        if (updateSkillUnlock)
        {
            var nextSkill = teammate.NextPassiveSkill();
            if (nextSkill != null)
            {
                nextSkillUnlockLevel = nextSkill.LevelRequired;
            }
            else
            {
                // int.MaxValue marks that no skill remains; as the larger operand in
                // UpdateProgressBar's Min, it lets the threshold alone set the bar's end.
                nextSkillUnlockLevel = int.MaxValue;
            }

            var lastSkill = teammate.MostRecentPassiveSkill();
            if (lastSkill != null)
            {
                lastSkillUnlockLevel = lastSkill.LevelRequired;
            }
            else
            {
                lastSkillUnlockLevel = 0;
            }
        }

        if (updateThresholdUnlock)
        {
            // Thresholds come from separate teammate and player tables in ConfigManager, looked up
            // by current level; a combatant of neither type leaves the threshold fields as they
            // were.
            var asTeammate = teammate as Teammate;
            var asPlayer = teammate as Player;

            if (asTeammate != null)
            {
                var nextThreshold = Singleton<ConfigManager>.instance.NextDamageThreshold(asTeammate.Level);
                if (nextThreshold != null)
                {
                    // The pair's key is used as the level at which the threshold applies.
                    nextThresholdUnlockLevel = nextThreshold.Value.Key;
                }
                else
                {
                    nextThresholdUnlockLevel = int.MaxValue;
                }

                KeyValuePair<int, double>? lastThreshold = Singleton<ConfigManager>.instance.CurrentDamageThreshold(asTeammate.Level);
                if (lastThreshold != null)
                {
                    lastThresholdUnlockLevel = lastThreshold.Value.Key;
                }
                else
                {
                    lastThresholdUnlockLevel = 0;
                }
            }
            else if (asPlayer != null)
            {
                var nextThreshold = Singleton<ConfigManager>.instance.NextPlayerDamageThreshold(asPlayer.Level);
                if (nextThreshold != null)
                {
                    nextThresholdUnlockLevel = nextThreshold.Value.Key;
                }
                else
                {
                    nextThresholdUnlockLevel = int.MaxValue;
                }

                KeyValuePair<int, double>? lastThreshold = Singleton<ConfigManager>.instance.CurrentPlayerDamageThreshold(asPlayer.Level);
                if (lastThreshold != null)
                {
                    lastThresholdUnlockLevel = lastThreshold.Value.Key;
                }
                else
                {
                    lastThresholdUnlockLevel = 0;
                }
            }
        }
    }
}
