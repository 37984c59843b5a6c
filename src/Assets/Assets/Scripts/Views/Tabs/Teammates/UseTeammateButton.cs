/*
 * Enables the button only on hireable-grid panels whose teammate isn't hired, checked on each
 * enable, and forwards clicks to the parent TeammatePanel.
 */
using UnityEngine;
using UnityEngine.UI;

public class UseTeammateButton : MonoBehaviour {
	void Start () {
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	void OnEnable () {
		TeammatePanel panel = GetComponentInParent<TeammatePanel>();
		GetComponent<Button>().interactable = panel.location == AlliedCombatantPanel.Location.HireableGrid && !panel.IsTeammateHired();
	}

	void OnClick () {
		GetComponentInParent<TeammatePanel>().UseButtonClicked();
	}
}
