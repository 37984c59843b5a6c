/*
 * Restyles a Button's texts, outlines, shadows and icons from a ButtonStyle, based on pointer,
 * tab-selection and interactable state. Pointer handlers and TabButton animation events only set
 * flags and mark the button dirty. Update then applies the style at most once per frame, when the
 * button is dirty or its interactability has changed. SetButtonStyle swaps the background sprites
 * and can run before Awake. Start also plays a tap sound on every click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using IdleEngine.Models;


[RequireComponent( typeof( Button ) )]
public class StandardButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    ButtonStyle style;

    [SerializeField]
    Sprite normalIcon;

    [SerializeField]
    Sprite highlightedIcon;

    [SerializeField]
    Sprite disabledIcon;

    private Button button;
	private TabButton tabButton;
    /// <summary>
    /// Child components are gathered once in Awake, so children added later are not styled.
    /// </summary>
    Text[] texts;
    Outline[] outlines;
    Shadow[] shadows;
    Image[] icons;
    bool isPressed;
    bool isOver;
    bool isSelected;
    bool isDisabled;
    /// <summary>
    /// Set by any state change; Update clears it after restyling.
    /// </summary>
    bool isDirty;
    
	protected virtual void Awake()
    {
        button = GetComponent<Button>();
		tabButton = GetComponent< TabButton >();
        texts = GetComponentsInChildren<Text>();
        outlines = GetComponentsInChildren<Outline>();
        // In Unity UI, Outline derives from Shadow, so this array also holds the outlines;
        // ApplyButtonStyle skips them when setting shadows.
        shadows = GetComponentsInChildren<Shadow>();
        icons = GetComponentsInChildren<Image>();
    }

	protected virtual void Start()
    {
		if (tabButton != null)
		{
			tabButton.OnAnimateIn += OnTabDirtied;
			tabButton.OnAnimateOut += OnTabDirtied;
		}
			
		SetButtonStyle(style);
		button.onClick.AddListener(delegate() { AudioManager.instance.PlaySound(AudioManager.instance.menuTap); });
	}

	protected virtual void OnDestroy()
	{
		if (tabButton != null)
		{
			tabButton.OnAnimateIn -= OnTabDirtied;
			tabButton.OnAnimateOut -= OnTabDirtied;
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
        isOver = true;
		// Entering or leaving only matters while pressed, because the pressed look requires both
		// isPressed and isOver.
		if (isPressed)
		{
			isDirty = true;
		}
    }

    public void OnPointerExit(PointerEventData data)
    {
        isOver = false;
		if (isPressed)
		{
			isDirty = true;
		}
    }

	public void OnTabDirtied()
	{
        isSelected = tabButton.IsPanelActive();
		isDirty = true;
	}

    protected virtual void OnEnable()
    {
        isDirty = true;
    }

    protected virtual void Update()
    {
        // The interactable comparison catches changes made by other scripts, which raise no event
        // here.
        if (isDirty || isDisabled != !button.IsInteractable())
        {
            isDirty = false;
            isDisabled = !button.IsInteractable();
            ApplyButtonStyle();
        }
    }

    public void SetButtonStyle(ButtonStyle style, bool apply = true)
    {
        this.style = style;

        // If this runs before Awake, for example from another script during setup, the component
        // caches are filled first.
        if (button == null)
        {
            Awake();
        }

        var image = GetComponent<Image>();
        if (image)
        {
            var spriteState = new SpriteState();
            // The pressed state reuses the style's highlighted sprite.
            spriteState.pressedSprite = style.sprites.highlighted;
            spriteState.disabledSprite = style.sprites.disabled;
            button.spriteState = spriteState;
            image.sprite = style.sprites.normal;
        }

        if (apply)
        {
            ApplyButtonStyle();
        }
    }

    public void ApplyButtonStyle()
    {
        // TextStyle is treated as bit flags: the Disabled and Highlight bits decide whether those
        // states get their own colours or fall back to normal.
        if (style.textStyle != ButtonStyle.TextStyle.None)
        {
            Color textColor;
            Color outlineColor = Color.clear;
            if (isDisabled)
            {
                textColor = (style.textStyle & ButtonStyle.TextStyle.Disabled) == 0 ? style.textColors.normal : style.textColors.disabled;
                outlineColor = (style.textStyle & ButtonStyle.TextStyle.Disabled) == 0  ? style.outlineColors.normal : style.outlineColors.disabled;
            }
			else if (isPressed && isOver)
			{
                textColor = (style.textStyle & ButtonStyle.TextStyle.Highlight) == 0  ? style.textColors.normal : style.textColors.highlighted;
                outlineColor = (style.textStyle & ButtonStyle.TextStyle.Highlight) == 0  ? style.outlineColors.normal : style.outlineColors.highlighted;
			}
			else if (isSelected)
			{
                textColor = (style.textStyle & ButtonStyle.TextStyle.Highlight) == 0  ? style.textColors.normal : style.textColors.highlighted;
                outlineColor = (style.textStyle & ButtonStyle.TextStyle.Highlight) == 0  ? style.outlineColors.normal : style.outlineColors.highlighted;
			}
			else
			{
                textColor = style.textColors.normal;
                outlineColor = style.outlineColors.normal;
            }

            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].color = textColor;
            }

            for (int i = 0; i < outlines.Length; i++)
            {
                outlines[i].effectColor = outlineColor;
            }
        }

		Color shadowColor = Color.clear;
		bool shadowEnabled = false;
		if (isDisabled)
		{
            shadowColor = style.shadowColors.disabled;
            shadowEnabled = (style.shadowStyle & ButtonStyle.TextStyle.Disabled) != 0;
        }
		else if (isPressed && isOver)
		{
            shadowColor = style.shadowColors.highlighted;
            shadowEnabled = (style.shadowStyle & ButtonStyle.TextStyle.Highlight) != 0;
		}
		else if (isSelected)
		{
            shadowColor = style.shadowColors.highlighted;
            shadowEnabled = (style.shadowStyle & ButtonStyle.TextStyle.Highlight) != 0;
		}
		else
		{
            shadowColor = style.shadowColors.normal;
            // In the normal state the shadow appears only if the style's Normal bit is set.
            shadowEnabled = (style.shadowStyle & ButtonStyle.TextStyle.Normal) != 0;
        }

        for (int i = 0; i < shadows.Length; i++)
        {
            var shadow = shadows[i];
            // Outlines were already coloured with the text outline colour above.
            if (shadow is Outline)
            {
                continue;
            }
            shadow.effectColor = shadowColor;
            shadow.enabled = shadowEnabled;
        }

        // With no icon sprites configured, child Images keep their sprites; otherwise a state
        // without its own sprite falls through to the next matching branch.
        if (normalIcon != null || highlightedIcon != null || disabledIcon != null)
        {
            for (int i = 0; i < icons.Length; i++)
            {
                if (i == 0)
                {
                    // Index 0 is left alone; when this object has its own Image, that background
                    // comes first in the array and keeps the sprites set by SetButtonStyle.
                    continue;
                }

                var icon = icons[i];
                if (isDisabled && disabledIcon != null)
                {
                    icon.sprite = disabledIcon;
                }
                else if (isPressed && isOver && highlightedIcon != null)
                {
                    icon.sprite = highlightedIcon;
                }
                else if (isSelected && highlightedIcon != null)
                {
                    icon.sprite = highlightedIcon;
                }
                else if (normalIcon != null)
                {
                    icon.sprite = normalIcon;
                }
            }
        }
    }
}
