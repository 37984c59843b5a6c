using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Prestige
{
    /// <summary>
    /// Leads the player to the wrestler panel button. It runs only while the Player tab is not the
    /// active one.
    /// </summary>
    public class PrestigeUnlocked : PrestigeStep
    {
        #region GuideStep

        public override bool Construct()
        {
            // Skip this step if the prestige button is visible
            BottomMenu bottomMenu = SceneSingleton<BottomMenu>.instance; // Wait until the scene is loaded
            if (bottomMenu.ActiveTab(true) == BottomMenu.Tab.Player)
            {
                ShowNextStep();
                return true;
            }

            // Wait for the dialog queue to empty
            if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowing(true))
                return false;

            // Pause combat so the Teammate Eliminated Icon animation can play fully
            CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

            // Show the assistant
            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            // The index into the BottomMenuButton children relies on PanelType.Wrestler matching
            // that button's position.
            BottomMenuButton wrestlerPanelButton = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[(int)BottomMenuButton.PanelType.Wrestler];
            Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, wrestlerPanelButton.gameObject);
            // The tap arrow sits 30 units above the wrestler panel button.
            Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, wrestlerPanelButton.gameObject, new Vector3(0, 30f, 0));

            // Add a new character
            CharacterDialog dialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0, 0, 0));
            dialog.ContinueText.enabled = false;
            // Uses the same sprite index and header term as PrestigeNow.
            dialog.CharacterImage.sprite = dialog.possibleSprites[1];
            dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            dialog.TypewriterMessageTerm("Guide/Prestige/Message/PrestigeUnlocked");

            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown()
        {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();

            CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;
            return true;
        }

        public override bool Validate()
        {
            // Move to the next step if the wrestler tab button has been pressed
            BottomMenuButton wrestlerPanelButton = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[(int)BottomMenuButton.PanelType.Wrestler];
            // Uses the same IsPanelActive(false, false) test that PrestigeNow waits on, so
            // PrestigeNow's wait is already met when it is constructed.
            if (wrestlerPanelButton.IsPanelActive(false, false))
            {
                ShowNextStep();
                return true;
            }

            return false;
        }

        #endregion GuideStep
    }
}
