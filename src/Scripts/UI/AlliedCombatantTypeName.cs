/*
 * Points the localized name on a Text at the combatant-type name term of the teammate in the
 * parent AlliedCombatantPanel. It refreshes on the same panel, unlock and player-type events as
 * the type icon. The Text needs an I2 Localize component beside it.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantTypeName : MonoBehaviour
{
    private Text text;
    private AlliedCombatantPanel owner;

    private void Awake()
    {
        text = GetComponent<Text>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void Start()
    {
        owner.OnTeammateChanged += OnTeammateChanged;
        TeammateManager.instance.OnTeammateUnlocked += OnTeammateUnlocked;
        PlayerManager.instance.OnPlayerCombatantTypeChanged += OnTeammateUnlocked;
        SetType();
    }

    private void OnDestroy()
    {
        owner.OnTeammateChanged -= OnTeammateChanged;
        TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUnlocked;
        PlayerManager.instance.OnPlayerCombatantTypeChanged -= OnTeammateUnlocked;
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        SetType();
    }

    public void OnTeammateUnlocked(IAlliedCombatant teammate)
    {
        if (owner.teammate == teammate)
        {
            SetType();
        }
    }

    private void SetType()
    {
        // With no teammate, the previous term stays in place rather than being cleared.
        if (owner.teammate != null)
        {
            text.GetComponent<I2.Loc.Localize>().SetTerm(owner.teammate.GetCombatantType().GetNameTerm());
        }
    }
}
