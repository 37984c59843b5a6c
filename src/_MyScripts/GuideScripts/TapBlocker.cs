/*
 * A full-screen tap catcher that fades in and records a click only after a delay, and only once
 * any active character dialog can continue; a tap during typing finishes the text instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TapBlocker : MonoBehaviour
{
    public Image BlockerImage;
    public Button GiantButton;
    /// <summary>
    /// Set outside this class; OnClick measures the delay from it using wall-clock DateTime, not
    /// scaled game time.
    /// </summary>
    public DateTime TimeAdded;
    public bool HasBeenClicked;
    public float TapToContinueDelay = tapToContinueDelayDefault;
    const float animateInDuration = 0.2f;
    const float tapToContinueDelayDefault = 1f;

    void Update()
    {
        AnimateIn(Time.deltaTime);
    }
    void AnimateIn(float delta)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup.alpha < 1f)
        {
            float alpha = canvasGroup.alpha / 1f;
            alpha += delta / animateInDuration;
            alpha = Mathf.Min(1f, alpha);
            canvasGroup.alpha = alpha;
        }
    }

    public void Reset()
    {
        HasBeenClicked = false;
        // Restores the 1 s default for the next use.
        TapToContinueDelay = tapToContinueDelayDefault;
    }
    
    public void OnClick()
    {
        CharacterDialog activeBigDialog = GuideManager.instance.GetActiveCharacterDialog();
        if (activeBigDialog == null || activeBigDialog.CanContinue())
        {
            // With the default 1 s delay, a tap 0.8 s after TimeAdded is ignored and a tap at 1.2
            // s counts.
            if (DateTime.Now - TimeAdded > TimeSpan.FromSeconds(TapToContinueDelay))
            {
                HasBeenClicked = true;
            }
        }
        else if (activeBigDialog != null)
        {
            activeBigDialog.CancelTypewriter();
        }
    }
}
