/*
 * Shows a countdown on a teammate panel: the special's remaining duration while it runs, otherwise
 * the remaining cooldown. The teammate comes from the parent AlliedCombatantPanel and is polled
 * every frame. The text is rewritten only when the whole-second value changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantSpecialCooldownTimer : MonoBehaviour
{
    private Text _text;
    private AlliedCombatantPanel owner;
    /// <summary>
    /// Starts at -1 so the first positive reading always counts as a change.
    /// </summary>
    private double timeRemaining = -1;

    private void Awake()
    {
        _text = GetComponent<Text>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void Start()
    {

    }

    private void Update()
    {
        if (owner == null || owner.teammate == null) return;
        double prevTime = timeRemaining;
        double cooldownRemaining = owner.teammate.SpecialCooldownRemaining();
        double cooldownElapsed = owner.teammate.SpecialCooldown() - cooldownRemaining;
        double specialDuration = owner.teammate.SpecialDuration();
        bool isDirty = false;
        // If less cooldown has elapsed than the special lasts, the special is still active; e.g.
        // cooldown 30, remaining 27.4 and duration 5 give elapsed 2.6 and 2.4 s left, shown as 3.
        if (cooldownElapsed < specialDuration)
        {
            timeRemaining = specialDuration - cooldownElapsed;
            if (specialDuration >= 1.0)
            {
                isDirty = (timeRemaining > 0.0 && prevTime < 0.0) || (int)timeRemaining != (int)prevTime;
            }
            else if (!string.IsNullOrEmpty(_text.text))
            {
                _text.text = string.Empty;
            }
        }
        else
        {
            timeRemaining = cooldownRemaining;
            isDirty = (timeRemaining > 0.0 && prevTime < 0.0) || (int)timeRemaining != (int)prevTime;
        }
        if (isDirty)
        {
            _text.text = IdleEngine.Helpers.StringFormatter.TimeStringForSeconds((int)Math.Ceiling(timeRemaining));
        }
    }
}
