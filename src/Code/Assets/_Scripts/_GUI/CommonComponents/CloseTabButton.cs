using IdleEngine.Enums;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Button))]
public class CloseTabButton : MonoBehaviour
{
    [SerializeField] BottomMenu.Tab tab;

    /// <summary>
    /// Registered with the back button only while this button is enabled. It is popped both on
    /// click and on disable.
    /// </summary>
    void OnEnable()
    {
        // Add a listener when this button is active
        BackButtonManager.instance.PushAction(OnClick);
    }

    void OnDisable()
    {
        // Unregister this button
        BackButtonManager.instance.PopAction(OnClick);
    }

    public void OnClick()
    {
        // Sound effects
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap, 128, false, false, 1f, true);

        // Activating the open tab again closes it, so tab should name the tab this button sits in.
        BottomMenu.instance.ActivateTab(tab); // will close existing tab

        // Unregister this button
        BackButtonManager.instance.PopAction(OnClick);
    }
}
