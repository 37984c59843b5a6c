/*
 * Presents the player as an allied card that is always occupied. The combatant comes from
 * PlayerManager and the state is fixed. Location is serialized and any assignment to it is
 * ignored. The HUD instance registers with GuideManager as the player card.
 */
using UnityEngine;
using IdleEngine.Modules;
using IdleEngine.Models;

public class PlayerPanel : AlliedCombatantPanel
{
    [SerializeField] Location _location;

    public override IAlliedCombatant teammate
    {
        get { return PlayerManager.instance.Player; }
    }

    public override AlliedCombatantState teammateState
    {
        get { return null; }
    }
    public override State state
    {
        get { return State.Occupied; }
    }

    public override Location location
    {
        get { return _location; }
        set { }
    }

    protected override void Awake()
    {
        base.Awake();
        if (location == Location.HUD)
        {
            GuideManager.instance.SetComponentForKey("PlayerCard", this);
        }
    }
}
