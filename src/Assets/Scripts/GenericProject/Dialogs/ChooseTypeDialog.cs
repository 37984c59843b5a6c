/*
 * Lets the player pick a combatant type from a row of buttons that matches the serialized type-id
 * list by index. Pressing a button moves the highlight and pulse animation there and shows that
 * type's description and icon. The Play button saves the chosen id to the player and closes the
 * dialog. Each time the dialog opens, the selection is reset to the player's current type.
 */
using IdleEngine.Modules;
using IdleEngine.Models;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChooseTypeDialog : MonoBehaviour
{
    [SerializeField]
    List<Button> typeButtons;
    [SerializeField]
    List<string> combatantTypes;
    [SerializeField]
    Text descriptionLabel;
    [SerializeField]
    Image typeIcon;
    int currentIndex;
    bool started;

    void Start()
    {
        for (int i = 0; i < typeButtons.Count; i++)
        {
            // A fresh local per loop pass makes each listener capture its own index instead of the
            // final value of i.
            int idx = i;
            typeButtons[idx].onClick.AddListener (
                () => { 
                    AudioManager.instance.PlaySound( AudioManager.instance.menuTap, loop: false, randomizePitch: true );
                    TypeButtonPressed (idx);
                }
            );
        }

        // OnEnable runs before Start on the first enable, so the flag keeps ReInit from running
        // before the listeners are wired. Later enables reinitialise through OnEnable.
        started = true;
        ReInit();
    }

    void OnEnable()
    {
        if ( started )
        {
            ReInit();
        }
    }

    void ReInit ()
    {
        currentIndex = combatantTypes.IndexOf( PlayerManager.instance.Player.CombatantTypeId );
        TypeButtonPressed (currentIndex);
    }

    /// <summary>
    /// The previous button is cleared before the new one is marked. When ReInit passes the same
    /// index, the button is switched off and back on, which leaves it selected.
    /// </summary>
    void TypeButtonPressed (int idx)
    {
        typeButtons[currentIndex].transform.GetChild (0).GetComponent<Image>().enabled = false;
        typeButtons[currentIndex].GetComponent<Animator>().SetBool ("Pulse", false);
        typeButtons[idx].transform.GetChild (0).GetComponent<Image>().enabled = true;
        typeButtons[idx].GetComponent<Animator>().SetBool ("Pulse", true);

        currentIndex = idx;

        CombatantType type = ConfigManager.instance.GetCombatentTypeById (combatantTypes[currentIndex]);
        descriptionLabel.GetComponent<I2.Loc.Localize>().SetTerm ("General/CombatantTypes/SimpleDescription/" + type.Identifier);
        typeIcon.sprite = SpriteManager.instance.GetSprite( "button-sig_move-icon-" + type.Identifier );
    }

    /// <summary>
    /// Only the currently highlighted type is saved, and the public info is refreshed before the
    /// dialog closes.
    /// </summary>
    public void PlayButtonClicked ()
    {
        PlayerManager.instance.SetCombatantType (combatantTypes[currentIndex]);
        GameManager.instance.UpdatePublicInfo();
        GetComponentInParent<GenericDialog>().SetDialogVisible (false);
    }
}
