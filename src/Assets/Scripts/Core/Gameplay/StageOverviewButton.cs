/*
 * Replaces the Button's pointer down, up, enter and exit handling with a pressed flag and a dirty
 * flag, without calling the base Selectable handlers. Enter and exit mark the button dirty only
 * during a press, and Update only clears the flag.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using UnityEngine.EventSystems;

public class StageOverviewButton : Button
{
    private bool isPressed;
    private bool isDirty;

    public override void OnPointerDown(PointerEventData data)
    {
        isPressed = true;
        isDirty = true;
    }

    public override void OnPointerUp(PointerEventData data)
    {
        isPressed = false;
        isDirty = true;
    }

    public override void OnPointerEnter(PointerEventData data)
    {
        if(isPressed)
        {
            isDirty = true;
        }
    }

    public override void OnPointerExit(PointerEventData data)
    {
        if(isPressed)
        {
            isDirty = true;
        }
    }

    private void Update()
    {
        if(isDirty)
        {
            isDirty = false;
        }
    }
}
