/*
 * Shows the localized name of the panel's combatant and, when an InputField sits on the same
 * object, the raw name for editing. Awake caches the text, the optional field and the parent
 * panel. Start subscribes to teammate changes and player renames, both of which rerun SetName, and
 * OnDestroy unsubscribes.
 */
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantName : MonoBehaviour
{
    private Text text;
    private InputField inputField;
    private AlliedCombatantPanel owner;

    private void Awake()
    {
        text = GetComponent<Text>();
        inputField = GetComponent<InputField>();
        owner = GetComponentInParent<AlliedCombatantPanel>();
    }

    private void Start()
    {
        Singleton<PlayerManager>.instance.OnPlayerNameChanged += OnPlayerNameChanged;
        owner.OnTeammateChanged += OnTeammateChanged;
        SetName();
    }

    private void OnDestroy()
    {
        Singleton<PlayerManager>.instance.OnPlayerNameChanged -= OnPlayerNameChanged;
        owner.OnTeammateChanged -= OnTeammateChanged;
    }

    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        SetName();
    }

    public void OnPlayerNameChanged(string name)
    {
        SetName();
    }

    private void SetName()
    {
        // With no combatant the label is emptied and the input field is left untouched.
        if (owner.teammate == null)
        {
            text.text = string.Empty;
            return;
        }

        string nameTerm = owner.teammate.GetNameTerm();
        // The label is set by term through its Localize component rather than by writing the text
        // directly.
        text.GetComponent<Localize>().SetTerm(nameTerm);
        if (inputField != null)
        {
            // The input field holds the combatant's Name as it is, not the translated term.
            inputField.text = owner.teammate.Name;
        }
    }

    public void ChangeName(string newName)
    {
        // Renames the player, whichever combatant the panel shows.
        Singleton<PlayerManager>.instance.SetPlayerName(newName);
    }
}
