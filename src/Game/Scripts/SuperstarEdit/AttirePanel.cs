/*
 * Displays one attire card and keeps it in sync with the attire manager. SetAttire sets the image
 * and bonus text, applies the locked or unlocked look through CheckLock, and marks the selected
 * attire with a gold border. OnAttireChanged updates that border whenever a selection changes.
 * Clicking toggles selection, and buying spends currency, updates a record, then refreshes the
 * card.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Helpers;

[RequireComponent(typeof(Button))]
public class AttirePanel : CardPanel
{
	[SerializeField] private Image _image;
	private Button _button;
	[SerializeField] private Text unlockText;
	[SerializeField] private Text bonusText;
	private Attire _attire;
	[SerializeField] private Image _borderImage;
	[SerializeField] private Image _backgroundImage;
	[SerializeField] private Sprite goldBorder;
	[SerializeField] private Sprite lockedBackground;
	[SerializeField] private Button buyButton;
	[SerializeField] private Image buyButtonIcon;
	[SerializeField] private GameObject progressContainer;
	[SerializeField] private Image progressFill;

	private static readonly Color LOCKED_COLOR = Color.white;
	private static readonly Color UNLOCKED_COLOR = Color.green;

	private EditSuperstarDialog _editSuperstarDialog;

	public Action<Attire> OnAttireSet;

	protected override void Awake()
	{
		base.Awake();
		_button = GetComponent<Button>();
	}

	void Start()
	{
		// Subscribed in Start and removed in OnDestroy, so border updates arrive even while the
		// card is disabled.
		AttireManager.instance.OnAttireChanged += OnAttireChanged;
	}

	void OnDestroy()
	{
		AttireManager.instance.OnAttireChanged -= OnAttireChanged;
	}

	void OnEnable()
	{
		// Re-applies the lock state on enable, since inventory or records may have changed while
		// hidden.
		if (_attire != null)
			CheckLock();
	}

	public override System.Object Model()
	{
		return _attire;
	}

	public override string CardNameTerm()
	{
		return _attire.GetNameTerm();
	}

	public override string CardSubtitleTerm()
	{
		return _attire.GetDescriptionTerm();
	}

	private Sprite GetAttireSprite(Attire attire)
	{
		// The parent dialog is looked up once and cached. If none is found, an error is logged and
		// the attire's own sprite is used.
		if (_editSuperstarDialog == null)
			_editSuperstarDialog = GetComponentInParent<EditSuperstarDialog>();
		if (_editSuperstarDialog != null)
			return _editSuperstarDialog.GetAttireSprite(attire.spriteId);
		Debug.LogError("AttirePanel is not child of EditSuperstarDialog");
		return attire.sprite;
	}


	/// <summary>
	/// Read-only display: no border and a non-interactive button. Bonus text is set only when the
	/// attire has a boost, so otherwise it keeps its previous text.
	/// </summary>
	public void SetAttireForPresentation(Attire attire)
	{
		_attire = attire;
		_image.sprite = GetAttireSprite(attire);
		_borderImage.gameObject.SetActive(false);
		_button.interactable = false;

		if (_attire.boost != null) {
			bonusText.text = _attire.Description(null);
			bonusText.color = UNLOCKED_COLOR;
		}
	}

	public void SetAttire(Attire attire)
	{
		_attire = attire;
		_image.sprite = GetAttireSprite(attire);
		bonusText.text = _attire.boost != null ? _attire.Description(null) : string.Empty;

		CheckLock();

		Attire selected = AttireManager.instance.GetSelectedAttire(_attire.category);
		_borderImage.overrideSprite = selected == attire ? goldBorder : null;

		if (OnAttireSet != null)
			OnAttireSet(attire);
	}

	private void CheckLock()
	{
		if (_attire.unlocked) {
			_button.interactable = true;
			progressContainer.SetActive(false);
			buyButton.gameObject.SetActive(false);
			_backgroundImage.overrideSprite = null;
			unlockText.text = string.Empty;
			bonusText.color = UNLOCKED_COLOR;
		} else {
			_button.interactable = false;
			_backgroundImage.overrideSprite = lockedBackground;
			unlockText.text = _attire.UnlockDescription(null);
			unlockText.color = LOCKED_COLOR;
			bonusText.color = LOCKED_COLOR;

			// For purchasable attire, the buy button is enabled only when the owned amount of
			// recordId is at least recordAmount.
			if (_attire.unlockMethod == Attire.UnlockMethod.Purchase) {
				buyButton.gameObject.SetActive(true);
				buyButton.interactable = InventoryManager.instance.InventoryOfItem(_attire.recordId, true) >= _attire.recordAmount;
				buyButton.GetComponentInChildren<Text>().text = StringFormatter.FormatValueString(_attire.recordAmount);
				buyButtonIcon.sprite = SpriteManager.instance.SpriteForCurrency(_attire.recordId, SpriteManager.SpriteSize.Icon, 0d);
			} else {
				buyButton.gameObject.SetActive(false);
			}

			if (_attire.unlockMethod == Attire.UnlockMethod.Record) {
				progressContainer.SetActive(true);
				// Progress is the record value over the required amount, e.g. 30 of 120 gives a
				// fill of 0.25.
				progressFill.fillAmount = (float)(AchievementManager.instance.GetRecord(_attire.recordId) / _attire.recordAmount);
			}
			else if (_attire.unlockMethod == Attire.UnlockMethod.Currency) {
				progressContainer.SetActive(true);
				// Currency unlocks measure lifetime inventory, not the current balance.
				progressFill.fillAmount = (float)(InventoryManager.instance.LifetimeInventoryOfItem(_attire.recordId) / _attire.recordAmount);
			}
			else {
				progressContainer.SetActive(false);
			}
		}
	}
		
	public void OnClick()
	{
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap);

		Attire selected = AttireManager.instance.GetSelectedAttire(_attire.category);
		// Clicking the already-selected attire removes it from its category; any other attire
		// becomes the selection.
		if (selected == _attire) {
			AttireManager.instance.RemoveAttire(_attire.category);
		} else {
			AttireManager.instance.SetAttire(_attire);
		}

	}

	public void BuyButtonClicked()
	{
		// Deducts the price, sets the record named by the attire's identifier to 1, then reruns
		// SetAttire to refresh the lock state and border.
		InventoryManager.instance.ChangeInventory(_attire.recordId, -_attire.recordAmount, false);

		AchievementManager.instance.UpdateRecord(_attire.identifier, 1.0);

		SetAttire(_attire);
	}

	public void OnAttireChanged(Attire attire, Attire.Category category)
	{
		// Only changes in this card's category matter; the border is gold only if this card's
		// attire is the new one.
		if (_attire.category == category) {
			_borderImage.overrideSprite = _attire == attire ? goldBorder : null;
		}
	}
}
