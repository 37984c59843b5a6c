/*
 * Hides this canvas group while dialog blackouts stack up, and restores its earlier alpha as they
 * close, by listening to DialogManager's blackout event. Each rise in the overlay count while a
 * blackout is active pushes the current alpha, and each drop pops one.
 */
using System.Collections.Generic;
using IdleEngine.Graphics;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class DialogBlackoutListener : MonoBehaviour 
{
    CanvasGroup cGroup;
    Stack<float> alphaStack = new Stack<float>();
    int lastOverlayCount;

    void Start()
    {
        cGroup = GetComponent<CanvasGroup>();

        SceneSingleton<DialogManager>.instance.OnDialogBlackoutChanged += BlackoutChanged;
    }

    void OnDestroy()
    {
        if (SceneSingleton<DialogManager>.instance != null)
        {
            SceneSingleton<DialogManager>.instance.OnDialogBlackoutChanged -= BlackoutChanged;
        }
    }

    void BlackoutChanged(bool blackoutActive, int activeOverlays)
    {
        // For example, starting at alpha 1: overlays going 0 to 1 pushes 1 and sets alpha 0; 1 to
        // 2 pushes 0; 2 to 1 restores 0; 1 to 0 restores 1.
        if (blackoutActive && activeOverlays > lastOverlayCount)
        {
            alphaStack.Push(cGroup.alpha);

            if (cGroup.alpha > 0)
            {
                cGroup.alpha = 0;
            }
        }
        else if (activeOverlays < lastOverlayCount && alphaStack.Count > 0)
        {
            cGroup.alpha = alphaStack.Pop();
        }

        lastOverlayCount = activeOverlays;
    }
}
