/*
 * Ignores clicks until the guide has finished; after that it plays the tap sound and loads and
 * shows the linked dialog.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Button))]
public class AsyncDialogButton : MonoBehaviour
{
    [SerializeField]
    private AsyncDialog _dialog;
    
    public void OnClick ()
    {
        if (!GuideManager.instance.HasGuideFinished ())
        {
            return;
        }

        AudioManager.instance.PlaySound (AudioManager.instance.menuTap, loop: false, randomizePitch: true);
        _dialog.LoadAndShow ();
    }
}
