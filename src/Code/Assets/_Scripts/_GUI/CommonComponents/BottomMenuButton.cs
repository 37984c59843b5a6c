/*
 * Bottom-menu tab whose active icon fades in and out and whose panel slides up from below the
 * screen edge. Each coroutine checks its animation state every frame and stops if another
 * animation has taken over. While another panel is already active, panels appear or disappear
 * without sliding. The panel is registered with DialogManager on open and released in
 * ClosePanelImmediately.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BottomMenuButton : TabButton
{
    /// <summary>
    /// Returning true lets a second click on an open tab close it.
    /// </summary>
    protected override bool _clickClosesTab { get { return true; } }

    private const float BUTTON_ANIMATION_DURATION_SEC = 0.25f;
    private const float PANEL_ANIMATION_DURATION_SEC = 0.25f;

    [SerializeField] private Image _activeIcon;
    [SerializeField] private Image _icon;

    RectTransform _rect;
    Vector2 _origAnchorMin;
    Vector2 _origAnchorMax;

    public override void Awake()
    {
        base.Awake();

        // The panel starts hidden, and its design-time anchors are saved so every slide can return
        // to them.
        _panel.SetActive(false);

        _activeIcon.color = Color.clear;

        _rect = _panel.transform as RectTransform;
        _origAnchorMin = _rect.anchorMin;
        _origAnchorMax = _rect.anchorMax;
    }

    protected override IEnumerator AnimateButtonIn()
    {
        float startTime = Time.time;
        float endTime = Time.time + BUTTON_ANIMATION_DURATION_SEC;

        while (Time.time < endTime)
        {
            if (_buttonAnimationState != AnimationState.AnimatingIn)
            {
                yield break;
            }

            // Alpha rises linearly over 0.25 s; for example, 0.1 s in gives alpha 0.4.
            float alpha = (Time.time - startTime) / BUTTON_ANIMATION_DURATION_SEC;
            _activeIcon.color = new Color(1.0f, 1.0f, 1.0f, alpha);

            yield return null;
        }

        _activeIcon.color = Color.white;
    }

    protected override IEnumerator AnimateButtonOut ()
    {
        float startTime = Time.time;
        float endTime = Time.time + BUTTON_ANIMATION_DURATION_SEC;

        while (Time.time < endTime)
        {
            if (_buttonAnimationState != AnimationState.AnimatingOut)
            {
                yield break;
            }

            float alpha = 1.0f - ((Time.time - startTime) / BUTTON_ANIMATION_DURATION_SEC);
            _activeIcon.color = new Color(1.0f, 1.0f, 1.0f, alpha);

            yield return null;
        }

        CloseButtonImmediately();
    }

    private void CloseButtonImmediately()
    {
        _activeIcon.color = Color.clear;
    }

    protected override IEnumerator AnimatePanelIn()
    {
        DialogManager.instance.ShowDialog(gameObject);
        _panel.SetActive(true);

        // When another panel is already showing, this one appears at its final anchors with no
        // slide.
        if (IsOtherPanelActive())
        {
            yield break;
        }

        float startTime = Time.time;
        float endTime = Time.time + PANEL_ANIMATION_DURATION_SEC;

        // The panel starts one height below the bottom edge and rises with its height kept at the
        // original top anchor. With a top anchor of 0.9, progress 0.5 gives anchorMax.y 0.45 and
        // anchorMin.y −0.45.
        _rect.anchorMax = new Vector2(_origAnchorMax.x, 0f);
        _rect.anchorMin = new Vector2(_rect.anchorMin.x, -_origAnchorMax.y);

        while (Time.time < endTime)
        {
            if (_panelAnimationState != AnimationState.AnimatingIn)
            {
                yield break;
            }

            float progress = (Time.time - startTime) / PANEL_ANIMATION_DURATION_SEC;
            _rect.anchorMax = new Vector2(_rect.anchorMax.x, progress * _origAnchorMax.y);
            _rect.anchorMin = new Vector2(_rect.anchorMin.x, (1f - progress) * -_origAnchorMax.y);

            yield return null;
        }

        _rect.anchorMax = _origAnchorMax;
        _rect.anchorMin = _origAnchorMin;
    }

    protected override IEnumerator AnimatePanelOut ()
    {
        // On this path only the panel is deactivated; the anchors and the DialogManager entry are
        // left as they are.
        if (IsOtherPanelActive())
        {
            _panel.SetActive(false);
            yield break;
        }

        float startTime = Time.time;
        float endTime = Time.time + PANEL_ANIMATION_DURATION_SEC;

        while (Time.time < endTime)
        {
            if (_panelAnimationState != AnimationState.AnimatingOut)
            {
                yield break;
            }

            float progress = (Time.time - startTime) / PANEL_ANIMATION_DURATION_SEC;
            _rect.anchorMax = new Vector2(_rect.anchorMax.x, (1f - progress) * _origAnchorMax.y);
            _rect.anchorMin = new Vector2(_rect.anchorMin.x, progress * -_origAnchorMax.y);

            yield return null;
        }

        ClosePanelImmediately();
    }

    private void ClosePanelImmediately ()
    {
        _panel.SetActive(false);
        _rect.anchorMax = _origAnchorMax;
        _rect.anchorMin = _origAnchorMin;
        DialogManager.instance.HideDialog(gameObject);
    }

    /// <summary>
    /// Raises OnAnimateOut before closing and OnAnimatedOut after, the same pair an animated close
    /// goes through, so listeners see both.
    /// </summary>
    public void CloseImmediately ()
    {
        if (OnAnimateOut != null)
        {
            OnAnimateOut();
        }
        CloseButtonImmediately();
        ClosePanelImmediately();
        if (OnAnimatedOut != null)
        {
            OnAnimatedOut();
        }
    }
}
