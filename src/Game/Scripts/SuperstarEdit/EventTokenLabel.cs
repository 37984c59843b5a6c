/*
 * Shows the current event-point count and refreshes it whenever that item's inventory changes.
 * Tapping it opens an explanation popup, during which the character preview is hidden.
 */
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class EventTokenLabel : MonoBehaviour
{
	private Text text;
	// Use this for initialization
	void OnEnable()
	{
		text = GetComponent<Text>();

		InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
		// Called once with a zero delta so the label is filled right away instead of waiting for
		// the next change.
		OnInventoryChanged("event_point", 0);
	}

	void OnDisable()
	{
		InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
	}

	public void OnInventoryChanged(string itemID, double delta)
	{
		// Changes to other items are ignored.
		if(itemID != "event_point")
			return;

		text.text = StringFormatter.FormatValueString(InventoryManager.instance.InventoryOfItem("event_point", false));
	}

	public void EventTokenPressed()
	{
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap);

		// The preview is hidden while the popup is up and shown again in its callback, whatever
		// the answer.
		GetComponentInParent<EditSuperstarDialog>().preview.gameObject.SetActive(false);
		GameController.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/EditSuperstar/EventTokenPopupDetails"), I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/EditSuperstar/EventTokenPopupHeader"), false, delegate(bool okay) {
			GetComponentInParent<EditSuperstarDialog>().preview.gameObject.SetActive(true);
		});
	}
}
