/*
 * Makes a teammate panel's button act by context. It is clickable only while the parent
 * TeammatePanel reports IsSwappable, re-checked every frame, and OnClick routes by panel location.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TeammateHireButton : MonoBehaviour
{
    private Button button;
    private TeammatePanel owner;

    private void Awake()
    {
        button = GetComponent<Button>();
        owner = GetComponentInParent<TeammatePanel>();
    }

    private void OnEnable()
    {
        // The Button component follows this component's enabled state.
        button.enabled = true;
    }

    private void OnDisable()
    {
        button.enabled = false;
    }

    private void Update()
    {
        button.interactable = owner.IsSwappable();
    }

    public void OnClick()
    {
        switch (owner.location)
        {
            // From the HUD, opens the Teammates tab in hire context; a hired slot in that tab
            // plays a tap and selects itself; other locations do nothing.
            case AlliedCombatantPanel.Location.HUD:
                SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Teammates, BottomMenu.OpenContext.HireTeammate);
                break;
            case AlliedCombatantPanel.Location.TeammatesTabHired:
                AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioManager.NormalPriority);
                owner.SlotSelected();
                break;
            case AlliedCombatantPanel.Location.HireableGrid:
                break;
            default:
                break;
        }
    }
}
