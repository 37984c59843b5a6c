/*
 * Step shown after the player's first prestige. Players with more than one recorded prestige skip
 * it at once. Otherwise it waits for a prestige and for no dialog to be showing, then pauses
 * teammates and opponent, spotlights the teammate panel and shows a message with the perk amount
 * from the last prestige. Tapping the spotlight advances the guide.
 */
using IdleEngine;
using IdleEngine.Guides;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;

namespace GuideSteps.PostPrestige
{
	public class PostPrestige : PostPrestigeStep
	{
		public override bool Construct()
		{
			// A record above 1 means more than one prestige, so the step advances immediately
			// without building any UI.
			if (Singleton<AchievementManager>.instance.GetRecord("num_prestiges") > 1.0)
			{
				ShowNextStep();
				return true;
			}
			if (!Singleton<PlayerManager>.instance.HasPrestiged())
			{
				return false;
			}
			if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowing(true, false))
			{
				return false;
			}
			Singleton<CombatManager>.instance.TeammatesPaused = (Singleton<CombatManager>.instance.OpponentPaused = true);
			Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
			Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, Singleton<GameController>.instance.teammatePanel.gameObject, null);
			CharacterDialog characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0f, 150f, 0f));
			characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[1];
			characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena", null);
			// The {[AMOUNT]} placeholder in the localized text is replaced with the formatted
			// LastPrestigePerkAttained value.
			characterDialog.TypewriterMessageText(LocalizationManager.GetTermTranslation("Guide/Prestige/Message/PostPrestige").Replace("{[AMOUNT]}", StringFormatter.FormatValueString(Singleton<PerkManager>.instance.LastPrestigePerkAttained)));
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			Singleton<GuideManager>.instance.RemoveSpotlight();
			Singleton<GuideManager>.instance.RemoveCharacterDialog();
			Singleton<CombatManager>.instance.TeammatesPaused = (Singleton<CombatManager>.instance.OpponentPaused = false);
			return true;
		}

		public override bool Validate()
		{
			if (Singleton<GuideManager>.instance.Spotlight.HasBeenClicked)
			{
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
