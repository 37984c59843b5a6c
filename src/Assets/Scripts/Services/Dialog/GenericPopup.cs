/*
 * Shows a message popup with an OK and an optional Cancel button on top of a GenericDialog on the
 * same object, and reports the choice through a one-shot callback. ShowDialog stores the callback,
 * fills the labels, pushes a back-button action and makes the dialog visible. OK, Cancel or the
 * back button invoke the callback. Depending on destroyOnClose, the popup is then either destroyed
 * or hidden through GenericDialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericPopup : MonoBehaviour
{
    public delegate void GenericDialogResult(bool okay);
    public Text label;
	public Button okButton;
    public Button cancelButton;
    public Button closeButton;
    public Text headerLabel;
    private GenericDialogResult callback;

    public bool backButtonMeansAccept = true;
    public bool closeAfterUserAction = true;
    public bool destroyOnClose = true;

    void OnDisable()
    {
        // With destroyOnClose set, disabling also destroys the popup, which in turn runs
        // OnDestroy.
        if (destroyOnClose)
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        Singleton<BackButtonManager>.instance.PopAction(BackButtonPressed);
        // Removes the back-button action and tells DialogManager, so a destroyed popup is not left
        // registered.
        SceneSingleton<DialogManager>.instance.HideDialog(gameObject);
    }

    public void BackButtonPressed()
    {
        if (backButtonMeansAccept)
        {
            OkButtonClicked();
        }
        else
        {
            CancelButtonClicked();
        }
    }

    public void OkButtonClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);

        if (callback != null)
        {
            callback.Invoke(true);
        }
        if (closeAfterUserAction)
        {
            // Clearing the callback after a closing action means a later click can no longer
            // invoke it.
            callback = null;
            if (destroyOnClose)
            {
                Destroy(gameObject);
            }
            else
            {
                Singleton<BackButtonManager>.instance.PopAction(BackButtonPressed);
                gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
            }
        }
    }

    public void CancelButtonClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);

        if (callback != null)
        {
            callback.Invoke(false);
        }
        if (closeAfterUserAction)
        {
            callback = null;
            if (destroyOnClose)
            {
                Destroy(gameObject);
            }
            else
            {
                Singleton<BackButtonManager>.instance.PopAction(BackButtonPressed);
                gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
            }
        }
    }

    public void ShowDialog(string labelText, bool showCancel = false, GenericDialogResult callback = null)
    {
        ShowDialog(labelText, null, showCancel, callback);
    }

    public void ShowDialog(string labelText, string headerText, bool showCancel = false, GenericDialogResult callback = null)
    {
        this.callback = callback;
        // The {[BR]} marker becomes a line break, so "Saved{[BR]}Done" shows on two lines.
        label.text = labelText.Replace("{[BR]}", "\n");
        if (!string.IsNullOrEmpty(headerText))
        {
            headerLabel.gameObject.SetActive(true);
            headerLabel.text = headerText.ToUpper();
        }
        else
        {
            headerLabel.gameObject.SetActive(false);
        }

        cancelButton.gameObject.SetActive(showCancel);
        if (showCancel)
        {
            // With a Cancel button shown, the back button cancels instead of accepting; nothing in
            // this class sets the flag back to true.
            backButtonMeansAccept = false;
        }

        // SetDialogVisible then pushes the dialog's own close action after this one.
        Singleton<BackButtonManager>.instance.PushAction(BackButtonPressed);

        gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
    }
}
