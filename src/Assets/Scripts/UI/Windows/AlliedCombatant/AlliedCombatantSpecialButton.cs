/*
 * Drives the button that fires the shown combatant's special move. Each frame, Update hides the
 * button when there is no combatant, or when the combatant is knocked out and its cooldown has
 * finished. Otherwise it makes the button interactable only once the cooldown is over, dims it
 * after the special's active time has passed, and shows the cooldown meter while the button is
 * disabled. Pointer events and enabling mark the sprites for rebuilding, and a combatant change
 * rebuilds them at once and marks the meter dirty.
 */
using System;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button), typeof(Image))]
public class AlliedCombatantSpecialButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    private static Color ENABLED_COLOR = Color.white;

    private static Color DISABLED_COLOR = new Color(1f, 1f, 1f, 0.5f);

    private AlliedCombatantPanel owner;

    private Button button;

    private Image image;

    private AlliedCombatantSpecialCooldownMeter cooldownMeter;

    private bool isPressed;

    private bool isDisabled;

    private bool isDirty;

    private void Awake()
    {
        owner = GetComponentInParent<AlliedCombatantPanel>();
        button = GetComponent<Button>();
        image = GetComponent<Image>();
        // The meter is searched from the panel rather than from this object, so it can sit
        // anywhere under the panel.
        cooldownMeter = owner.GetComponentInChildren<AlliedCombatantSpecialCooldownMeter>();
    }

    private void Start()
    {
        owner.OnTeammateChanged = (Action<IAlliedCombatant>)Delegate.Combine(owner.OnTeammateChanged, new Action<IAlliedCombatant>(OnTeammateChanged));
        // The combatant-type subscription is added only if the panel shows the player when Start
        // runs.
        if (owner.teammate == Singleton<PlayerManager>.instance.Player)
        {
            PlayerManager singleton = Singleton<PlayerManager>.instance;
            singleton.OnPlayerCombatantTypeChanged = (Action<IAlliedCombatant>)Delegate.Combine(singleton.OnPlayerCombatantTypeChanged, new Action<IAlliedCombatant>(OnTeammateChanged));
        }
        OnTeammateChanged(owner.teammate);
    }

    private void OnDestroy()
    {
        PlayerManager singleton = Singleton<PlayerManager>.instance;
        if (singleton != null)
        {
            singleton.OnPlayerCombatantTypeChanged = (Action<IAlliedCombatant>)Delegate.Remove(singleton.OnPlayerCombatantTypeChanged, new Action<IAlliedCombatant>(OnTeammateChanged));
        }
    }

    private void Update()
    {
        if (owner.teammate == null || (owner.teammate.IsKnockedOut() && owner.teammate.SpecialCooldownRemaining() <= 0.0))
        {
            HideButton();
            cooldownMeter.gameObject.SetActive(false);
            return;
        }
        ShowButton();
        isDisabled = (owner.teammate.SpecialCooldownRemaining() > 0.0);
        button.interactable = !isDisabled;
        double num = owner.teammate.SpecialCooldownRemaining();
        double num2 = owner.teammate.SpecialDuration(true, true);
        // num3 is the time since the cooldown started. With a cooldown of 10 and a duration of 4,
        // a remaining time of 8 gives 2 ≤ 4, so the button keeps full colour while the special
        // runs. A remaining time of 3 gives 7 > 4, so the button turns half alpha.
        double num3 = owner.teammate.SpecialCooldown(true, true) - num;
        button.image.color = ((isDisabled && num3 > num2) ? DISABLED_COLOR : ENABLED_COLOR);
        // The XOR toggles the meter only when its visibility differs from isDisabled.
        if (cooldownMeter != null && cooldownMeter.isActiveAndEnabled ^ isDisabled)
        {
            cooldownMeter.gameObject.SetActive(isDisabled);
        }
        if (isDirty)
        {
            isDirty = false;
            UpdateButtonImage();
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        isPressed = true;
        isDirty = true;
    }

    public void OnPointerUp(PointerEventData data)
    {
        isPressed = false;
        isDirty = true;
    }

    public void OnPointerEnter(PointerEventData data)
    {
        // Entering or leaving matters only while the pointer is held down.
        if (isPressed)
        {
            isDirty = true;
        }
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (isPressed)
        {
            isDirty = true;
        }
    }

    protected virtual void OnEnable()
    {
        isDirty = true;
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        if (teammate != null)
        {
            UpdateButtonImage();
        }
        if (cooldownMeter != null)
        {
            cooldownMeter.isDirty = true;
        }
    }

    public void OnClick()
    {
        owner.teammate.UseSpecial();
    }

    private void UpdateButtonImage()
    {
        if (!(owner.teammate == null))
        {
            SpriteState spriteState = default(SpriteState);
            // Sprite names are built from the combatant type's Identifier: the base name for the
            // normal image, with -highlighted for pressed and -desaturated for disabled.
            spriteState.pressedSprite = Singleton<SpriteManager>.instance.GetSprite("button-sig_move-icon-" + owner.teammate.GetCombatantType().Identifier + "-highlighted");
            spriteState.disabledSprite = Singleton<SpriteManager>.instance.GetSprite("button-sig_move-icon-" + owner.teammate.GetCombatantType().Identifier + "-desaturated");
            button.image.sprite = Singleton<SpriteManager>.instance.GetSprite("button-sig_move-icon-" + owner.teammate.GetCombatantType().Identifier);
            button.spriteState = spriteState;
            isDisabled = (owner.teammate.SpecialCooldownRemaining() > 0.0);
            button.interactable = !isDisabled;
        }
    }

    private void ShowButton()
    {
        if (!button.enabled)
        {
            button.enabled = true;
            image.enabled = true;
        }
    }

    private void HideButton()
    {
        if (button.enabled)
        {
            button.enabled = false;
            image.enabled = false;
        }
    }
}
