/*
 * Shows a text label in place of a power icon whenever the panel's combatant qualifies for its
 * next passive skill and can pay for it, and shows the icon otherwise. Awake caches the label and
 * the parent panel. Start subscribes to skill-unlock and teammate-change events, and OnDestroy
 * removes both. Those events, Start and a per-frame Update all end in UpdateText.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantNewSkill : MonoBehaviour
{
    private Text text;
    private AlliedCombatantPanel owner;

    [SerializeField] private IconLabel powerIconLabel;

    private void Awake()
    {
        text = GetComponent<Text>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void Start()
    {
        Singleton<PassiveSkillManager>.instance.OnPassiveSkillUnlocked += OnPassiveSkillUnlocked;
        owner.OnTeammateChanged += OnTeammateChanged;

        UpdateText();
    }

    private void OnDestroy()
    {
        Singleton<PassiveSkillManager>.instance.OnPassiveSkillUnlocked -= OnPassiveSkillUnlocked;
        owner.OnTeammateChanged -= OnTeammateChanged;
    }

    private void Update()
    {
        UpdateText();
    }

    public void OnPassiveSkillUnlocked(PassiveSkill skill)
    {
        // Only unlocks belonging to the combatant this panel shows trigger a refresh; unlocks for
        // other combatants are ignored.
        if (owner != null && owner.teammate != null && skill.TeammateId.Equals(owner.teammate.Identifier))
        {
            UpdateText();
        }
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        // Outside the HUD, or with no combatant, nothing changes and the label and icon keep their
        // current state.
        if (owner != null && owner.teammate != null && owner.location == AlliedCombatantPanel.Location.HUD)
        {
            // All four conditions must hold: a next skill exists, grade and level meet its
            // requirements, and current coins cover its cost. If any one fails, the power icon is
            // shown instead.
            if (owner.teammate.NextPassiveSkill() != null && 
                owner.teammate.Grade >= owner.teammate.NextPassiveSkill().GradeRequired && 
                owner.teammate.Level >= owner.teammate.NextPassiveSkill().LevelRequired &&
                Singleton<InventoryManager>.instance.CurrentCoins() >= owner.teammate.NextPassiveSkill().Cost)
            {
                text.enabled = true;
                powerIconLabel.gameObject.SetActive(false);
            }
            else
            {
                text.enabled = false;
                powerIconLabel.gameObject.SetActive(true);
            }
        }
    }
}
