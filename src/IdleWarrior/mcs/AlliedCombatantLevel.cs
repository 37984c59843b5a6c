/*
 * Shows the level of the panel's combatant as formatted text. The text is hidden while the level
 * is zero or below. Level-up, player level-up, prestige reset and panel teammate changes all lead
 * to UpdateText.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine;
using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent(typeof(Text))]
public class AlliedCombatantLevel : MonoBehaviour {

    private Text text;
    private AlliedCombatantPanel owner;

    void Awake() {
        text = GetComponent<Text>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

	// Use this for initialization
	void Start () {
		TeammateManager.instance.OnTeammateLeveledUp += OnTeammateLeveledUp;
		// Player level-ups use the same handler, which only refreshes when the levelled combatant
		// is the one this panel shows.
		PlayerManager.instance.OnPlayerLeveledUp += OnTeammateLeveledUp;
		PlayerManager.instance.OnPrestige += OnPrestige;
		owner.OnTeammateChanged += OnTeammateChanged;
		UpdateText();
	}

    void OnDestroy()
    {
		TeammateManager.instance.OnTeammateLeveledUp -= OnTeammateLeveledUp;
		PlayerManager.instance.OnPlayerLeveledUp -= OnTeammateLeveledUp;
		PlayerManager.instance.OnPrestige -= OnPrestige;
		owner.OnTeammateChanged -= OnTeammateChanged;
	}
	
	public void OnTeammateLeveledUp(IAlliedCombatant teammate) {
		if(owner.teammate == teammate) {
			UpdateText();
		}
	}

	public void OnTeammateChanged(IAlliedCombatant teammate) {
		UpdateText();
	}

    public void OnPrestige(bool reset)
    {
        // A prestige without a reset leaves levels unchanged, so the text is refreshed only when
        // reset is true.
        if(reset) {
            UpdateText();
        }
    }

	private void UpdateText() {
        if(owner.teammate == null) {
            return;
        }

		// The panel's teammateState, when present, takes priority over the teammate's own Level
		// for the value shown.
		int level = (owner.teammateState == null ? owner.teammate.Level : owner.teammateState.Level);

		text.enabled = (level > 0);
		if(text.enabled) {
			text.text = InventoryManager.instance.FormatValueString(level);
		}
	}
}
