/*
 * Opens the detailed stats dialog for the enclosing AlliedCombatantPanel's teammate when the
 * button is clicked, after playing the tap sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardStatsButton : MonoBehaviour {
	private AlliedCombatantPanel _owner;

	private void Awake() {
		this._owner = GetComponentInParent<AlliedCombatantPanel>();
	}

	private void Start() {
		GetComponent<Button>().onClick.AddListener(delegate {
			AudioManager.instance.PlaySound(AudioManager.instance.menuTap, 128, false, false, 1f, true);
			GameController.instance.detailedStatsDialog.Combatant = this._owner.teammate;
			GameController.instance.detailedStatsDialog.GetComponentsInParent<GenericDialog>(true)[0].SetDialogVisible(true);
		});
	}
}
