/*
 * Opens the assigned dialog on click once the guide has finished, playing the tap sound first. A
 * GenericDialog is shown through SetDialogVisible, and any other object is simply activated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialogButton : MonoBehaviour 
{
    [SerializeField] 
    private GameObject _dialog;

    public void OnClick()
    {
        if (!GuideManager.instance.HasGuideFinished())
        {
            return;
        }

        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        // The coroutine reaches yield break on its first step, so the dialog opens within this
        // call.
        StartCoroutine(AnimateDialogIn());
    }

    IEnumerator AnimateDialogIn()
    {
        GenericDialog diag = _dialog.GetComponent<GenericDialog>();

        if (diag != null)
        {
            diag.SetDialogVisible(true);
        }
        else
        {
            _dialog.gameObject.SetActive(true);
        }

        yield break;
    }
}
