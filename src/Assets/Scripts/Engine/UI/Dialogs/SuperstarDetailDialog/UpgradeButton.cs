/*
 * Drives the upgrade button on the superstar detail panel. It turns the sheen on only while the
 * owner's teammate can grade up, and it picks the label text. On click it does one of three
 * things: opens the upgrade card dialog, shows the circuit rewards listing, or closes the detail
 * dialog and opens the shop tab. Refresh ignores its argument and rereads the owner's teammate, so
 * it can serve both the panel's change event and the manager's upgrade event.
 */
using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using I2.Loc;

[RequireComponent(typeof(UnityEngine.UI.Button), typeof(ImageSheen))]
public class UpgradeButton : MonoBehaviour
{
	private const string UPGRADE_READY_TERM = "Dialogs/SuperstarDetail/UpgradeReady";
    private const string FIND_SHARDS_TERM = "Dialogs/SuperstarDetail/FindShards";
    private const string CIRCUIT_AVAILABILITY_TERM = "Dialogs/SuperstarDetail/CircuitAvailability";
    private const string BR_PARAM = "BR";
    private const string CIRCUIT_PARAM = "CIRCUIT";
	private TeammatePanel _owner;
	private ImageSheen _sheen;
	private Localize _text;
	private LocalizationParamsManager _textParams;

	private void Awake ()
	{
		_owner = GetComponentInParent<TeammatePanel>();
		_sheen = GetComponent<ImageSheen>();
		_text = GetComponentInChildren<Localize>();
		_textParams = _text.GetComponent<LocalizationParamsManager>();
    }

	private void Start ()
	{
		_owner.OnTeammateChanged += Refresh;
		Refresh(_owner.teammate);
	}

	private void OnEnable ()
	{
		Refresh(_owner.teammate);
		TeammateManager.instance.OnTeammateUpgrade += Refresh;
	}

	private void OnDisable ()
	{
		TeammateManager.instance.OnTeammateUpgrade -= Refresh;
	}

	void OnDestroy()
	{
		_owner.OnTeammateChanged -= Refresh;
	}

	private bool CanUpgrade()
	{
		Teammate teammate = (Teammate) _owner.teammate;

        // The teammate must be unlocked, below the max grade, and hold at least
        // FragmentsForNextGrade fragments. For example, 30 of 30 passes and 29 does not.
        return teammate.IsUnlocked() &&  teammate.Grade < ConfigManager.instance.MaxGrade() && !(teammate.Fragments < teammate.FragmentsForNextGrade());
    }

	public void Refresh(IAlliedCombatant combatant)
	{
		bool upgradeable = CanUpgrade();
		_sheen.enabled = upgradeable;

        Teammate teammate = (Teammate)_owner.teammate;
        bool need_circuit = teammate.CircuitsParticipant() && !teammate.AvailableInPlayersCurrentCircuit();

        // The circuit notice replaces the label even when the teammate is upgradeable.
        if (need_circuit)
        {
            _text.SetTerm(CIRCUIT_AVAILABILITY_TERM);
            _textParams.SetParameterValue(CIRCUIT_PARAM, CircuitsManager.instance.GetCircuitForId(teammate.MinCircuit).LocalizedName());
        }
        else
        {
            _text.SetTerm(upgradeable ? UPGRADE_READY_TERM : FIND_SHARDS_TERM);
        }


    }

	public void OnClick()
	{
		if (CanUpgrade())
		{
			GameController.instance.upgradeCardDialog.UpgradeTeammate(_owner.teammate as Teammate);

            Refresh(_owner.teammate);
		}
        else
        {
            Teammate teammate = (Teammate)_owner.teammate;
            bool need_circuit = teammate.CircuitsParticipant() && !teammate.AvailableInPlayersCurrentCircuit();

            // A circuit participant that is unavailable in the player's current circuit sends the
            // click to the circuit rewards listing, with the teammate's MinCircuit stored in the
            // static override first.
            if (need_circuit)
            {
                CircuitRewardsDialog.NextCircuitToDisplayOverride = teammate.MinCircuit;
                GameController.instance.CircuitsRewardsListingDialog.SetDialogVisible(true);
                return;
            }
            else {
				// With too few fragments and no circuit block, the enclosing dialog is closed and
				// the shop tab opened.
				GetComponentInParent<GenericDialog>().SetDialogVisible(false);
				SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Shop, BottomMenu.OpenContext.None);
			}
        }
	}
}
