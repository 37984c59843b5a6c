/*
 * Keeps a card's power label current by computing the shown combatant's power, formatting it, and
 * tinting it against a comparison value when the panel supplies a stats snapshot. Start subscribes
 * to level, fragment, upgrade, prestige, roster, passive-skill, perk, live-event and panel-change
 * callbacks, and OnDestroy removes the same set. Each handler filters for relevance and then calls
 * UpdateText. While a live event is active, UpdateText also schedules itself to run again just
 * after the event ends.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantPower : MonoBehaviour, DateTimeCheatUsedListener
{
    private IconLabel _iconLabel;

    private AlliedCombatantPanel _owner;

    [SerializeField]
    private Image gradient;

    /// <summary>
    /// Both lookups search the parents, so this component must sit inside an IconLabel and an
    /// AlliedCombatantPanel. UpdateText uses _iconLabel directly, so the label must be found.
    /// </summary>
    private void Awake()
    {
        _iconLabel = GetComponentInParent<IconLabel>();
        _owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void Start()
    {
        // Teammate level-ups, teammate upgrades and player level-ups all route to
        // OnTeammateLeveledUp. That handler refreshes only for the panel's own combatant.
        TeammateManager singleton = Singleton<TeammateManager>.instance;
        singleton.OnTeammateLeveledUp = (Action<IAlliedCombatant>)Delegate.Combine(singleton.OnTeammateLeveledUp, new Action<IAlliedCombatant>(OnTeammateLeveledUp));
        TeammateManager singleton2 = Singleton<TeammateManager>.instance;
        singleton2.OnTeammateAddedFragments = (Action<IAlliedCombatant, int>)Delegate.Combine(singleton2.OnTeammateAddedFragments, new Action<IAlliedCombatant, int>(OnTeammateAddedFragments));
        TeammateManager singleton3 = Singleton<TeammateManager>.instance;
        singleton3.OnTeammateUpgrade = (Action<IAlliedCombatant>)Delegate.Combine(singleton3.OnTeammateUpgrade, new Action<IAlliedCombatant>(OnTeammateLeveledUp));
        PlayerManager singleton4 = Singleton<PlayerManager>.instance;
        singleton4.OnPlayerLeveledUp = (Action<IAlliedCombatant>)Delegate.Combine(singleton4.OnPlayerLeveledUp, new Action<IAlliedCombatant>(OnTeammateLeveledUp));
        PlayerManager singleton5 = Singleton<PlayerManager>.instance;
        singleton5.OnPrestige = (Action<bool>)Delegate.Combine(singleton5.OnPrestige, new Action<bool>(OnPrestige));
        CombatManager singleton6 = Singleton<CombatManager>.instance;
        singleton6.OnTeammatesChanged = (Action<IList<Teammate>>)Delegate.Combine(singleton6.OnTeammatesChanged, new Action<IList<Teammate>>(OnTeammatesChanged));
        PassiveSkillManager singleton7 = Singleton<PassiveSkillManager>.instance;
        singleton7.OnPassiveSkillUnlocked = (Action<PassiveSkill>)Delegate.Combine(singleton7.OnPassiveSkillUnlocked, new Action<PassiveSkill>(OnPassiveSkillUnlocked));
        PerkManager singleton8 = Singleton<PerkManager>.instance;
        singleton8.OnPerkUnlocked = (Action<Perk>)Delegate.Combine(singleton8.OnPerkUnlocked, new Action<Perk>(OnPerk));
        PerkManager singleton9 = Singleton<PerkManager>.instance;
        singleton9.OnPerkLeveledUp = (Action<Perk>)Delegate.Combine(singleton9.OnPerkLeveledUp, new Action<Perk>(OnPerk));
        LiveEventsManager singleton10 = Singleton<LiveEventsManager>.instance;
        singleton10.OnJoinLiveEvent = (Action<LiveEvent>)Delegate.Combine(singleton10.OnJoinLiveEvent, new Action<LiveEvent>(OnJoinLiveEvent));
        AlliedCombatantPanel owner = _owner;
        owner.OnTeammateChanged = (Action<IAlliedCombatant>)Delegate.Combine(owner.OnTeammateChanged, new Action<IAlliedCombatant>(OnTeammateChanged));
        // Fills the label once so it is correct before any event fires.
        UpdateText();
    }

    private void OnDestroy()
    {
        // Removing a newly built delegate for the same instance method unsubscribes the one added
        // in Start, because delegates compare by target and method.
        TeammateManager singleton = Singleton<TeammateManager>.instance;
        singleton.OnTeammateLeveledUp = (Action<IAlliedCombatant>)Delegate.Remove(singleton.OnTeammateLeveledUp, new Action<IAlliedCombatant>(OnTeammateLeveledUp));
        TeammateManager singleton2 = Singleton<TeammateManager>.instance;
        singleton2.OnTeammateAddedFragments = (Action<IAlliedCombatant, int>)Delegate.Remove(singleton2.OnTeammateAddedFragments, new Action<IAlliedCombatant, int>(OnTeammateAddedFragments));
        TeammateManager singleton3 = Singleton<TeammateManager>.instance;
        singleton3.OnTeammateUpgrade = (Action<IAlliedCombatant>)Delegate.Remove(singleton3.OnTeammateUpgrade, new Action<IAlliedCombatant>(OnTeammateLeveledUp));
        PlayerManager singleton4 = Singleton<PlayerManager>.instance;
        singleton4.OnPlayerLeveledUp = (Action<IAlliedCombatant>)Delegate.Remove(singleton4.OnPlayerLeveledUp, new Action<IAlliedCombatant>(OnTeammateLeveledUp));
        PlayerManager singleton5 = Singleton<PlayerManager>.instance;
        singleton5.OnPrestige = (Action<bool>)Delegate.Remove(singleton5.OnPrestige, new Action<bool>(OnPrestige));
        CombatManager singleton6 = Singleton<CombatManager>.instance;
        singleton6.OnTeammatesChanged = (Action<IList<Teammate>>)Delegate.Remove(singleton6.OnTeammatesChanged, new Action<IList<Teammate>>(OnTeammatesChanged));
        PassiveSkillManager singleton7 = Singleton<PassiveSkillManager>.instance;
        singleton7.OnPassiveSkillUnlocked = (Action<PassiveSkill>)Delegate.Remove(singleton7.OnPassiveSkillUnlocked, new Action<PassiveSkill>(OnPassiveSkillUnlocked));
        LiveEventsManager singleton8 = Singleton<LiveEventsManager>.instance;
        singleton8.OnJoinLiveEvent = (Action<LiveEvent>)Delegate.Remove(singleton8.OnJoinLiveEvent, new Action<LiveEvent>(OnJoinLiveEvent));
        PerkManager singleton9 = Singleton<PerkManager>.instance;
        singleton9.OnPerkUnlocked = (Action<Perk>)Delegate.Remove(singleton9.OnPerkUnlocked, new Action<Perk>(OnPerk));
        PerkManager singleton10 = Singleton<PerkManager>.instance;
        singleton10.OnPerkLeveledUp = (Action<Perk>)Delegate.Remove(singleton10.OnPerkLeveledUp, new Action<Perk>(OnPerk));
        AlliedCombatantPanel owner = _owner;
        owner.OnTeammateChanged = (Action<IAlliedCombatant>)Delegate.Remove(owner.OnTeammateChanged, new Action<IAlliedCombatant>(OnTeammateChanged));
    }

    public void OnTeammateAddedFragments(IAlliedCombatant teammate, int frags)
    {
        // Reference comparison, so only events for the combatant this panel shows cause a refresh.
        if (_owner.teammate == teammate)
        {
            UpdateText();
        }
    }

    public void OnTeammateLeveledUp(IAlliedCombatant teammate)
    {
        if (_owner.teammate == teammate)
        {
            UpdateText();
        }
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        UpdateText();
    }

    public void OnPrestige(bool reset)
    {
        UpdateText();
    }

    public void OnTeammatesChanged(IList<Teammate> tmts)
    {
        // Refreshes only when the panel shows a Teammate that appears in the changed roster. Other
        // combatant types ignore this event.
        if (_owner.teammate is Teammate && tmts.Contains(_owner.teammate as Teammate))
        {
            UpdateText();
        }
    }

    public void OnJoinLiveEvent(LiveEvent eventJoined)
    {
        UpdateText();
    }

    public void TimeChanged()
    {
        // Skips the refresh while this object or the label is locally inactive, or when there is
        // no panel.
        if (base.gameObject.activeSelf && _iconLabel != null && _iconLabel.gameObject.activeSelf && _owner != null)
        {
            UpdateText();
        }
    }

    public void OnPassiveSkillUnlocked(PassiveSkill skill)
    {
        // Refreshes if the skill's TeammateId is "player", if the shown combatant is not a
        // Teammate, or if it is a Teammate currently in the combat roster. A skill unlocked while
        // this teammate is out of the roster is ignored.
        if (skill.TeammateId == "player" || !(_owner.teammate is Teammate) || Singleton<CombatManager>.instance.GetTeammates().Contains(_owner.teammate as Teammate))
        {
            UpdateText();
        }
    }

    public void OnPerk(Perk perk)
    {
        // Refreshes when the panel has a combatant and any of these holds: the perk covers all
        // teammates; it is a player perk and a Player is shown; its CategoryId matches this
        // combatant's Identifier or its combatant type's Identifier; or the shown Teammate is in
        // the combat roster.
        if (!(_owner == null) && _owner.teammate != null && (perk.Category == Perk.PerkCategory.AllTeammates || (perk.Category == Perk.PerkCategory.Player && _owner.teammate as Player != null) || perk.CategoryId == _owner.teammate.Identifier || perk.CategoryId == _owner.teammate.GetCombatantType().Identifier || (_owner.teammate is Teammate && Singleton<CombatManager>.instance.GetTeammates().Contains(_owner.teammate as Teammate))))
        {
            UpdateText();
        }
    }

    private void UpdateText()
    {
        // The label and gradient are visible only when there is a combatant whose level (taken
        // from the snapshot first, see GetLevel) is above 0. Power is computed only while the
        // label is visible.
        _iconLabel.gameObject.SetActive(_owner != null && _owner.teammate != null && GetLevel() > 0);
        gradient.gameObject.SetActive(_iconLabel.gameObject.activeSelf);
        Color color = Color.white;
        if (_iconLabel.gameObject.activeSelf)
        {
            double num;
            if (_owner.teammateState != null)
            {
                // With a snapshot, power comes from its level, grade, fragments and slot. Tint
                // example: a comparison of 120 against a computed 100 gives red, and a comparison
                // of 80 gives green. An equal or zero comparison stays white.
                num = _owner.teammate.CalculatePower(_owner.teammateState.Level, _owner.teammateState.Grade, _owner.teammateState.Fragments, true, true, _owner.teammateState.RelativeSlot);
                if (_owner.teammateState.RelativePower > 0.0 && _owner.teammateState.RelativePower != num)
                {
                    color = ((!(_owner.teammateState.RelativePower > num)) ? Color.green : Color.red);
                }
            }
            else
            {
                num = _owner.teammate.CalculatePower(true, true);
                // Without a snapshot, the live combatant's own level, grade and fragments are
                // used.
                num = _owner.teammate.CalculatePower(_owner.teammate.Level, _owner.teammate.Grade, _owner.teammate.Fragments, true, true);
            }
            // InventoryManager turns the raw double into the display string.
            string text = Singleton<InventoryManager>.instance.FormatValueString(num);
            _iconLabel.SetText(text);
            _iconLabel.text.color = color;
        }
        LiveEvent liveEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
        if (Singleton<LiveEventsManager>.instance.InEventAndEventCurrentlyActive(liveEvent))
        {
            // CancelInvoke clears any earlier scheduled call, so only one refresh is pending. The
            // extra 0.1 s makes the refresh land after the event's time has run out. Invoke by
            // name can reach this private method.
            CancelInvoke();
            float num2 = (float)liveEvent.TimeLeft() + 0.1f;
            Invoke("UpdateText", num2);
        }
    }

    private int GetLevel()
    {
        // The snapshot's level wins over the live level whenever a snapshot exists.
        return (_owner.teammateState == null) ? _owner.teammate.Level : _owner.teammateState.Level;
    }
}
