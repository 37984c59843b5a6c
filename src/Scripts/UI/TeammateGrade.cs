/*
 * Shows the grade number of the teammate in the parent TeammatePanel as text. It redraws when the
 * panel switches teammate, or when TeammateManager reports an upgrade of that same teammate.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TeammateGrade : MonoBehaviour
{
    public const int Two = 2, Three = 3;
    private Text text;
    private TeammatePanel owner;

    private void Awake()
    {
        text = GetComponent<Text>();
        owner = GetComponentInParent<TeammatePanel>();
    }

    private void Start()
    {
        TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgrade;
        owner.OnTeammateChanged += OnTeammateChanged;
        UpdateText();
    }

    private void OnDestroy()
    {
        TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgrade;
        if (owner != null)
        {
            owner.OnTeammateChanged -= OnTeammateChanged;
        }
    }

    public void OnTeammateUpgrade(IAlliedCombatant teammate)
    {
        if (owner.teammate == teammate)
        {
            UpdateText();
        }
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        UpdateText();
    }

    private void UpdateText()
    {
        if (owner.teammate != null)
        {
            // Reads the teammate's own Grade through a cast to Teammate, not the panel's
            // teammateState; with no teammate the old text stays.
            text.text = ((Teammate)owner.teammate).Grade.ToString();
        }
    }
}
