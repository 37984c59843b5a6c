/*
 * Opens the prestige dialog when clicked. On each enable it sets the button's interactable state
 * and label term from whether prestige is unlocked and whether a survival game type is active.
 * Awake registers the button and its parent panel with GuideManager under fixed keys.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class PrestigeButton : MonoBehaviour
{
	private Button button;

	void Awake()
	{
		button = GetComponent<Button>();
		
		GuideManager.instance.SetComponentForKey("PrestigeButton", this, true);
		GuideManager.instance.SetComponentForKey("PrestigePanel", transform.parent.gameObject, true);
	}

	void Start()
	{
		if (button == null) {
			button = GetComponent<Button>();
		}

		button.onClick.AddListener(() => {
			AsyncDialog aDialog = GameController.instance.prestigeDialog;
			// The load-complete handler presents the loaded dialog. It is added on every click,
			// before LoadAndShow starts the load.
			aDialog.OnLoadComplete += (GameObject go) => { go.GetComponent<PrestigeDialog>().Present(false); };
            aDialog.LoadAndShow("Dialogs/Prestige/Title", false);
		});
	}

	// for checking unlocked prestiges
	private void OnEnable()
	{
		// Three label states are possible: locked and non-interactable, unlocked in survival, and
		// unlocked otherwise.
		if (PlayerManager.instance.PrestigeUnlocked()) {
			button.interactable = true;
			bool survival = CombatManager.instance.InSurvivalGameType(false);
			if (survival) {
				button.GetComponentInChildren<Localize>().SetTerm("Panels/Wrestler/Tabs/Prestige/ButtonSurvival");
			} else {
				button.GetComponentInChildren<Localize>().SetTerm("Panels/Wrestler/Tabs/Prestige/Button");
			}
		} else {
			button.interactable = false;
			button.GetComponentInChildren<Localize>().SetTerm("Panels/Wrestler/Tabs/Prestige/Locked");
		}
	}
}
