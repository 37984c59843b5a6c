using UnityEngine;
using UnityEngine.UI;

public class PerkPointText : MonoBehaviour {

	private double _lastTokenCount;
	private Text _text;

	private void Awake() {
		_text = GetComponent<Text>();
		UpdateText();
	}

	private void Update() {
		double tempAmount;
		tempAmount = InventoryManager.instance.InventoryOfItem("perk_point", false);

		// If the current amount does not match the last shown amount, update the text
		if(System.Math.Round(tempAmount) != System.Math.Round(_lastTokenCount)) {
			UpdateText();
			_lastTokenCount = tempAmount;
		}
	}

	private void UpdateText() {
		_text.text = string.Format("{0}", InventoryManager.instance.FormatValueString(InventoryManager.instance.InventoryOfItem("perk_point", false)));
	}
}
