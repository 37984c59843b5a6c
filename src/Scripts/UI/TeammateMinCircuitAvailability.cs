/*
 * Shows or hides a localized note saying when a locked teammate becomes available by circuit,
 * re-evaluated whenever the parent TeammatePanel changes teammate. The note is hidden when there
 * is no teammate, the teammate is unlocked, circuits are disabled, a participant's minimum circuit
 * is already reached, or the term is missing. Otherwise it sets the term and its parameters.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;
public class TeammateMinCircuitAvailability : MonoBehaviour
{
    private const string CIRCUIT_PARAM = "CIRCUIT";
    private const string BR_LOC = "BR";
    [SerializeField]
    private Text MinCircuitText;

    TeammatePanel owner;
    I2.Loc.LocalizationParamsManager manager;
    I2.Loc.Localize localizer;
    void Start()
    {
        owner = GetComponentInParent<TeammatePanel>();
        manager = MinCircuitText.GetComponent<I2.Loc.LocalizationParamsManager>();
        localizer = MinCircuitText.GetComponent<I2.Loc.Localize>();
        // The subscription lives on the panel, so a hidden object can still be shown again by a
        // later change.
        owner.OnTeammateChanged += UpdateState;
        // The argument is unused: UpdateState always reads owner.teammate, so passing null just
        // forces a first pass.
        UpdateState(null);
    }
    void UpdateState(IAlliedCombatant combatant)
    {
        Teammate teammate = (Teammate)owner.teammate;
        if (teammate == null || teammate.IsUnlocked())
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            return;
        }
        bool participant = teammate.CircuitsParticipant();
        string circuitline = teammate.CircuitAvailabiltyLoc;
        //if its not an NPC and we've reached that circuit, no text needed
        //or if we've got no local term OR circuit is disabled, abort
        if (!CircuitsManager.CIRCUITS_ENABLED
            || (participant &&
                CircuitsManager.instance.CircuitReached(teammate.MinCircuit)))
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            return;
        }
        if(string.IsNullOrEmpty(circuitline))
        {
            // The warning is logged only for participants; for other teammates an empty term just
            // hides the note.
            if(participant)
            {
                Debug.LogWarning("Expecting to display Circuit Availability, but no circuit_availability_loc defined for: " + teammate.Identifier);
            }
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            return;
        }

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        localizer.SetTerm(teammate.CircuitAvailabiltyLoc);
        // Only participants get the CIRCUIT parameter, set to the name of the teammate's
        // MinCircuit.
        if (participant)
        {
            manager.SetParameterValue(CIRCUIT_PARAM,
                CircuitsManager.instance.GetCircuitForId(teammate.MinCircuit).LocalizedName());
        }
        manager.SetParameterValue(BR_LOC, System.Environment.NewLine);
	}
}
