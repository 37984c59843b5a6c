/*
 * A wrestler panel tab button that swaps its sprite, label color and label shadow between active
 * and inactive looks, and shows or hides its panel at once. At Start, the first sibling under the
 * parent becomes the active tab and the rest become inactive. Later switches come through the base
 * class's animation hooks, each of which finishes within one frame. A non-interactable button
 * always uses the disabled label color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Modules;

public class WrestlerTabButton : TabButton
{
	// colors
	private static readonly Color ACTIVE_TEXT_COLOR = Color.white;
	private static readonly Color INACTIVE_TEXT_COLOR = new Color(50/255f, 50/255f, 50/255f);
	private static readonly Color DISABLED_TEXT_COLOR = new Color(200/255f, 200/255f, 200/255f);

	[SerializeField]
	private Sprite activeSprite;
	[SerializeField]
	private Sprite inactiveSprite;
	
	protected Text _label;
	private Button _button;
	private Image _image;
	private Badge _badge;
	
	// for detecting when we're turned on at start
	private bool _started;
	
	/// <summary>
	/// Overridden to false for the base TabButton's click handling.
	/// </summary>
	protected override bool _clickClosesTab {
		get { return false; }
	}
	
	public override void Awake()
	{
		base.Awake();
		
		_image = GetComponent<Image>();
		_label = GetComponentInChildren<Text>();
		_badge = GetComponentInChildren<Badge>(true);
		_button = GetComponent<Button>();
	}

	private void Start()
	{
		// are we being turned on?
		if (transform.parent.GetChild(0).GetComponent<WrestlerTabButton>() == this) {
			// Opening tab: shadow on, panel shown and any badge cleared, the same look
			// AnimateButtonIn and AnimatePanelIn give later.
			_image.sprite = activeSprite;
			_label.color = _button.interactable ? ACTIVE_TEXT_COLOR : DISABLED_TEXT_COLOR;
			_label.GetComponent<Shadow>().enabled = true;
			_panel.SetActive(true);
			
			if (_badge != null) {
				_badge.RemoveBadge();
			}
		}
		else {
			_image.sprite = inactiveSprite;
			_label.color = _button.interactable ? INACTIVE_TEXT_COLOR : DISABLED_TEXT_COLOR;
			_label.GetComponent<Shadow>().enabled = false;
			_panel.SetActive(false);
		}
		_started = true;
	}
	
	private void OnEnable()
	{
		// _started keeps this from running on the first enable, before Start has decided which
		// panel is shown. After that, re-enabling the button while its panel is open clears the
		// badge.
		if (_badge != null && _panel.activeSelf && _started) {
			_badge.RemoveBadge();
		}
	}
	
	public void SetInteractable(bool interactable)
	{
		_button.interactable = interactable;
		// Example: turning interaction back on while the panel is hidden gives the inactive color,
		// not the active one.
		if (interactable) {
			// active or inactive state
			_label.color = _panel.activeSelf ? ACTIVE_TEXT_COLOR : INACTIVE_TEXT_COLOR;
		} else {
			// disabled
			_label.color = DISABLED_TEXT_COLOR;
		}
	}

	protected override IEnumerator AnimateButtonIn()
	{
		_image.sprite = activeSprite;
		_label.color = _button.interactable ? ACTIVE_TEXT_COLOR : DISABLED_TEXT_COLOR;
		_label.GetComponent<Shadow>().enabled = true;
		
		yield return null;
	}

	protected override IEnumerator AnimateButtonOut()
	{
		_image.sprite = inactiveSprite;
		_label.color = _button.interactable ? INACTIVE_TEXT_COLOR : DISABLED_TEXT_COLOR;
		_label.GetComponent<Shadow>().enabled = false;
		
		yield return null;
	}

	protected override IEnumerator AnimatePanelIn()
	{
		_panel.SetActive(true);
		yield break;
	}

	protected override IEnumerator AnimatePanelOut()
	{
		_panel.SetActive(false);
		yield break;
	}
}
