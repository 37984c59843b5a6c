/*
 * Runs a one-line text ticker that normally shows localized team power and interrupts it with
 * queued messages for specials, achievements and passive unlocks. Event handlers subscribed in
 * Start add entries to a sorted queue. Update shows one entry per display period and falls back to
 * the default message when the queue is empty. Progress events recompute the default message, and
 * a language change drops queued entries and redraws the default.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Helpers;

[RequireComponent(typeof(Text))]
public class Ticker : MonoBehaviour
{
    enum InfoType
    {
        ActiveSkill,
        Achievement,
        PassiveSkill
    }

    /// <summary>
    /// Orders the queue by InfoType value first, so active skills come before achievements and
    /// achievements before passive skills, then by construction order. The static counter is shared
    /// by all tickers and keeps every key distinct for SortedList.Add.
    /// </summary>
    struct TickerPriority : System.IComparable<TickerPriority>
    {
        static int _creationCount = 0;
        int _creationOrder;
        public InfoType infoType;

        public TickerPriority(InfoType infoType) {
            _creationOrder = _creationCount++;
            this.infoType = infoType;
        }

        public int CompareTo(TickerPriority other)
        {
            int typePriority = infoType.CompareTo(other.infoType);
            if (typePriority != 0)
            {
                return typePriority;
            }
            return _creationOrder.CompareTo(other._creationOrder);
        }
    }

    /// <summary>
    /// Update checks the current queue length: with at most two waiting, each message stays 2
    /// seconds; with three or more, 1.5 seconds.
    /// </summary>
    const float DEFAULT_DISPLAY_TIME = 2.0f;
    const float REDUCED_DISPLAY_TIME = 1.5f;
    const int REDUCED_DISPLAY_TIME_QUEUE_SIZE = 2;
    
    const string DEFAULT_MESSAGE = "UI/Ticker/TeamPower";

    Text _text;
    string _defaultMessage;
    SortedList<TickerPriority, string> _queue = new SortedList<TickerPriority, string>();
    /// <summary>
    /// float.MinValue lets the first queued message show on the first Update.
    /// </summary>
    float _lastMessageChangeTime = float.MinValue;

    void Awake()
    {
        _text = this.GetComponent<Text>();
    }

    void Start()
    {
        LocalizationManager.OnLocalizeEvent += OnLocalize;
        CombatManager.instance.OnTeammateUsedSpecial += OnTeammateUsedSpecial;
        CombatManager.instance.OnPlayerUsedSpecial += OnPlayerUsedSpecial;
        CombatManager.instance.OnTeammatesChanged += ResetDefaultMessage;
        TeammateManager.instance.OnTeammateLeveledUp += ResetDefaultMessage;
        TeammateManager.instance.OnTeammateUpgrade += ResetDefaultMessage;
        PlayerManager.instance.OnPlayerLeveledUp += ResetDefaultMessage;
        PlayerManager.instance.OnPrestige += OnPrestige;
        PassiveSkillManager.instance.OnPassiveSkillUnlocked += OnPassiveSkillUnlocked;
        AchievementManager.instance.OnAchievementAttained += OnAchievementAttained;

        RefreshDefaultMessage();
        ShowDefaultMessage();
    }

    void OnDestroy()
    {
        LocalizationManager.OnLocalizeEvent -= OnLocalize;
        CombatManager.instance.OnTeammateUsedSpecial -= OnTeammateUsedSpecial;
        CombatManager.instance.OnPlayerUsedSpecial -= OnPlayerUsedSpecial;
        CombatManager.instance.OnTeammatesChanged -= ResetDefaultMessage;
        TeammateManager.instance.OnTeammateLeveledUp -= ResetDefaultMessage;
        TeammateManager.instance.OnTeammateUpgrade -= ResetDefaultMessage;
        PlayerManager.instance.OnPlayerLeveledUp -= ResetDefaultMessage;
        PlayerManager.instance.OnPrestige -= OnPrestige;
        PassiveSkillManager.instance.OnPassiveSkillUnlocked -= OnPassiveSkillUnlocked;
        AchievementManager.instance.OnAchievementAttained -= OnAchievementAttained;
    }

    void Update()
    {
        float displayTime = (_queue.Count <= REDUCED_DISPLAY_TIME_QUEUE_SIZE) ?
            DEFAULT_DISPLAY_TIME : REDUCED_DISPLAY_TIME;
        // Showing the default does not reset _lastMessageChangeTime, so a message queued while the
        // default is up appears on the next frame.
        if (_lastMessageChangeTime + displayTime <= Time.time)
        {
            if (_queue.Count > 0)
            {
                ShowQueuedMessage();
            }
            else
            {
                ShowDefaultMessage();
            }
        }
    }

    void OnLocalize()
    {
        // Queued text was built in the old language, so it is discarded rather than shown.
        _queue.Clear();
        RefreshDefaultMessage();
        ShowDefaultMessage();
    }

    void ShowQueuedMessage()
    {
        _lastMessageChangeTime = Time.time;
        _text.text = _queue.Values[0];
        _queue.RemoveAt(0);
    }

    void ShowDefaultMessage()
    {
        if (_text.text == _defaultMessage)
        {
            return;
        }
        _text.text = _defaultMessage;
    }

    void RefreshDefaultMessage()
    {
		double teamPower = CombatManager.instance.TeamPower();
		string teamPowerString = InventoryManager.instance.FormatValueString(teamPower);
        // Substitutes the formatted team power into the {[POWER]} placeholder of the translated
        // term.
        _defaultMessage = LocalizationManager.GetTermTranslation(DEFAULT_MESSAGE).
            Replace("{[POWER]}", teamPowerString);
    }

    public void OnTeammateUsedSpecial(IAlliedCombatant teammate, double damage)
    {
        // Message is the translated combatant name, a colon, then its signature move text.
        string message = string.Format("{0}: {1}", LocalizationManager.GetTermTranslation(teammate.GetCombatantType().GetNameTerm()),
                                                   teammate.GetSignatureMoveTickerText());
        _queue.Add(new TickerPriority(InfoType.ActiveSkill), message);
    }

    public void OnPlayerUsedSpecial(double damage)
    {
        // The player goes through the same message path as a teammate.
        OnTeammateUsedSpecial(PlayerManager.instance.Player, damage);
    }

    public void OnPassiveSkillUnlocked(PassiveSkill passiveSkill)
    {
        string message = passiveSkill.Description();
        _queue.Add(new TickerPriority(InfoType.PassiveSkill), message);
    }

    public void OnPrestige(bool reset)
    {
        // Only a resetting prestige refreshes the team power text.
        if (reset)
        {
            ResetDefaultMessage();
        }
    }

    public void OnAchievementAttained(Achievement achievement)
    {
        string achievementDescription = achievement.Description();
        string message = LocalizationManager.GetTermTranslation("UI/Ticker/Achievement");
        message = message.Replace("{[DESCRIPTION]}", achievementDescription);

        _queue.Add(new TickerPriority(InfoType.Achievement), message);
    }

    void ResetDefaultMessage()
    {
        // Checked before the refresh because the refresh replaces _defaultMessage and the
        // comparison would then fail. A queued message on screen is left alone.
        bool isTickerShowingDefaultMessage = _text.text == _defaultMessage;
        RefreshDefaultMessage();
        if (isTickerShowingDefaultMessage)
        {
            ShowDefaultMessage();
        }
    }

    /// <summary>
    /// These overloads discard event arguments so the same method group can subscribe to team-list
    /// and single-teammate events.
    /// </summary>
    public void ResetDefaultMessage(IList<Teammate> teammates)
    {
        ResetDefaultMessage();
    }

    public void ResetDefaultMessage(IAlliedCombatant teammate)
    {
        ResetDefaultMessage();
    }
}
