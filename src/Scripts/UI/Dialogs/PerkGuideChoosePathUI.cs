/*
 * Shows a guide character asking where to spend perks, records Superstar or Teammate in
 * PerkManager when a button is pressed, and closes the parent GenericDialog.
 */
using UnityEngine;

public class PerkGuideChoosePathUI : MonoBehaviour
{
	[SerializeField]
	private CharacterDialog characterDialog;
	[SerializeField]
	private I2.Loc.LocalizationParamsManager[] ParamsToReplaceBR;

	private void Start()
	{
		// Always uses the first sprite in possibleSprites and hides the continue prompt, since a
		// button press is the only way on.
		characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[0];
		characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
		characterDialog.TypewriterMessageText(I2.Loc.LocalizationManager.GetTermTranslation("Guide/Perk/Message/WhereDoYouWantToPerk", null, false));
		characterDialog.ContinueText.enabled = false;
		// Each listed parameter manager gets BR set to Environment.NewLine, which lets those terms
		// contain line breaks.
		for(int i = 0; i < ParamsToReplaceBR.Length; i++)
			ParamsToReplaceBR[i].SetParameterValue("BR", System.Environment.NewLine);
	}

	public void SuperstarSelected()
	{
		Singleton<IdleEngine.Modules.PerkManager>.instance.SetPerkGuidePathSelection(IdleEngine.Modules.PerkManager.PERK_GUIDE_PATH_SELECTION.Superstar);
		GetComponentInParent<GenericDialog>().SetDialogVisible(false);
	}

	public void TeammatesSelected()
	{
		Singleton<IdleEngine.Modules.PerkManager>.instance.SetPerkGuidePathSelection(IdleEngine.Modules.PerkManager.PERK_GUIDE_PATH_SELECTION.Teammate);
		GetComponentInParent<GenericDialog>().SetDialogVisible(false);
	}

	private void OnDisable()
	{
		// If the dialog closes with no choice made, Superstar is stored, so the selection is not
		// left as None after the dialog is disabled.
		if(Singleton<IdleEngine.Modules.PerkManager>.instance.PerkGuidePathSelection == IdleEngine.Modules.PerkManager.PERK_GUIDE_PATH_SELECTION.None)
		{
			Singleton<IdleEngine.Modules.PerkManager>.instance.SetPerkGuidePathSelection(IdleEngine.Modules.PerkManager.PERK_GUIDE_PATH_SELECTION.Superstar);
		}
	}
}
