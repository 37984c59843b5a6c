/*
 * Plays the daily reward intro sound each time the dialog is enabled, and hides the parent
 * GenericDialog when collect is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardDialog : MonoBehaviour
{
    private void OnEnable()
    {
        AudioManager.instance.PlaySound(AudioManager.instance.dailyRewardIntro);
    }

    public void CollectButtonPressed()
    {
        GetComponentInParent<GenericDialog>().SetDialogVisible(false);
    }
}
