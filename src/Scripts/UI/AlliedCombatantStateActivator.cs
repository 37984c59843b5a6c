/*
 * Shows its object only while the parent AlliedCombatantPanel is in one chosen state, and only on
 * panels whose location is among the flagged locations.
 */
using UnityEngine;

public class AlliedCombatantStateActivator : MonoBehaviour
{
    [SerializeField]
    [EnumFlags]
    private AlliedCombatantPanel.Location _activeLocations;
    [SerializeField]
    private AlliedCombatantPanel.State _activeState;

    private AlliedCombatantPanel owner;

    private void Awake()
    {
        owner = GetComponentInParent<AlliedCombatantPanel>();
        if (owner != null)
        {
            // A bitwise test against the flags mask; a panel outside every flagged location is
            // hidden here, before Start has subscribed.
            if ((_activeLocations & owner.location) == 0) gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        if (owner != null)
        {
            owner.OnStateChanged += OnStateChanged;
            // Applies the current state at once rather than waiting for the next change.
            OnStateChanged(owner.state);
        }
    }

    private void OnDestroy()
    {
        if (owner != null)
        {
            owner.OnStateChanged -= OnStateChanged;
        }
    }

    public void OnStateChanged(AlliedCombatantPanel.State state)
    {
        gameObject.SetActive(state == _activeState);
    }
}
