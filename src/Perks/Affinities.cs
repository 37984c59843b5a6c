/*
 * Fills affinity rows on a teammate panel, one row per entry in the shown teammate's affinity
 * dictionary, up to the number of configured rows. Each row shows the partner teammate and the
 * affinity description, coloured green when that partner is in the current battle team and grey
 * otherwise. The component finds its owning TeammatePanel in Awake, draws in Start, and redraws
 * whenever that panel's teammate changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;

public class Affinities : MonoBehaviour
{
    [System.Serializable]
    public struct AffinityUI 
    {
        public GameObject container;
        public TeammatePanel teammatePanel;
        public Text description;
    }

    private static readonly Color ACTIVE_COLOR = new Color32(18, 199, 4, 255);
    private static readonly Color INACTIVE_COLOR = new Color32(101, 101, 101, 255);

    private TeammatePanel _owner;
    
    [SerializeField] private AffinityUI[] _affinityUI;

    private void Awake() 
    {
        _owner = GetComponentInParent<TeammatePanel>();    
    }

    private void Start() 
    {
        _owner.OnTeammateChanged += SetAffinities;    

        SetAffinities(_owner.teammate);
    }

    private void OnDestroy() 
    {
        _owner.OnTeammateChanged -= SetAffinities;        
    }

    public void SetAffinities(IAlliedCombatant combatant)
    {
        // The cast throws InvalidCastException if the panel holds an IAlliedCombatant that is not
        // a Teammate.
        Teammate owner = (Teammate) combatant;

        List<Teammate> activeTeammates = CombatManager.instance.GetTeammates();

        int i = 0;
        foreach(KeyValuePair<string, Affinity> affin in owner.Affinities)
        {
            // Extra affinities beyond the available rows are logged and left undrawn.
            if (i >= _affinityUI.Length)
            {
                Debug.LogWarningFormat(this, "{0} has {1} affinities but only {2} are currently supported in the UI", owner.Name, owner.Affinities.Count, _affinityUI.Length);
                break;
            }

            _affinityUI[i].container.SetActive(true);

            Teammate affinityTeammate = TeammateManager.instance.TeammateForIdentifier(affin.Key);
            _affinityUI[i].teammatePanel.SetTeammate(affinityTeammate);

            _affinityUI[i].description.text = affin.Value.Description();

            if (activeTeammates.Contains(affinityTeammate))
            {
                _affinityUI[i].description.color = ACTIVE_COLOR;
            }
            else
            {
                _affinityUI[i].description.color = INACTIVE_COLOR;
            }

            i++;
        }

        // Rows beyond the number of affinities are hidden, so a teammate with 1 affinity and 3
        // rows leaves rows 1 and 2 inactive.
        for (;i < _affinityUI.Length; ++i)
        {
            _affinityUI[i].container.SetActive(false);            
        }
    }
}
