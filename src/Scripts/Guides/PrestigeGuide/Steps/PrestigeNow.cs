/*
 * Guides the player from the open wrestler panel to the prestige button. Construct skips the step
 * when the bottom menu's active tab is not Player. It returns false until the wrestler panel is
 * open. Once both hold, it pauses combat, opens the prestige tab, gives the prestige button a
 * sheen and a spotlight, and shows a character dialog. Validate moves on when the prestige dialog
 * is loaded and active, which is the condition ForcePrestige.Construct needs so that it does not
 * skip itself. Teardown undoes the spotlight, the dialog, the sheen and the pause.
 */
using IdleEngine.Guides;
using UnityEngine;
using IdleEngine.Modules;

namespace GuideSteps.Prestige
{
    public class PrestigeNow : PrestigeStep
    {
        #region GuideStep

        public override bool Construct()
        {
            // Skip this step if the prestige button is not visible
            if (SceneSingleton<BottomMenu>.instance.ActiveTab(true) != BottomMenu.Tab.Player)
            {
                ShowNextStep();
                return true;
            }

            // Wait until the wrestler panel is open
            BottomMenuButton wrestlerPanelButton = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[(int)BottomMenuButton.PanelType.Wrestler];
            // Returning false here leaves everything unchanged. No pause or overlay is added until
            // the panel is active.
            if (wrestlerPanelButton.IsPanelActive(false, false) == false)
            {
                return false;
            }

            // Pause combat so the Teammate Eliminated Icon animation can play fully
            CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            // These direct casts throw if a key holds an object of another type. A missing key
            // yields null, which is then dereferenced without a check.
            WrestlerTabButton wrestlerTabButton = (WrestlerTabButton)Singleton<GuideManager>.instance.ComponentForKey("PrestigeTabButton");
            // Clicking the tab button opens the prestige tab, so the spotlighted button and panel
            // are on screen.
            wrestlerTabButton.OnClick(); // Make sure the tab is shown open
            GameObject wrestlerTabPanel = (GameObject)Singleton<GuideManager>.instance.ComponentForKey("PrestigePanel");

            PrestigeButton prestigeButton = (PrestigeButton)Singleton<GuideManager>.instance.ComponentForKey("PrestigeButton");
            ImageSheen imageSheen = prestigeButton.GetComponent<ImageSheen>();
            imageSheen.enabled = true;
            imageSheen.PerformSheen();

            OverlayWithCutout overlayWithCutout = Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, prestigeButton.gameObject);
            // The secondary target is the prestige panel's rect, given alongside the cutout around
            // the button.
            overlayWithCutout.SetSecondaryTarget(wrestlerTabPanel.transform as RectTransform);

            // Show the character
            CharacterDialog dialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0f, 150f, 0f));
            // The continue prompt is hidden because this step advances when the prestige dialog
            // opens, not on a tap.
            dialog.ContinueText.enabled = false;
            dialog.CharacterImage.sprite = dialog.possibleSprites[1]; // John Cena
            dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            dialog.TypewriterMessageTerm("Guide/Prestige/Message/PrestigeNow");

            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown()
        {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();
            PrestigeButton prestigeButton = (PrestigeButton)Singleton<GuideManager>.instance.ComponentForKey("PrestigeButton");
            // Null is checked because the registered button may be gone by teardown time.
            if (prestigeButton != null)
            {
                prestigeButton.GetComponent<ImageSheen>().enabled = false;
            }
            CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;
            return true;
        }

        public override bool Validate()
        {
            // Both checks are needed: isLoaded guards against a dialog that exists but has not
            // finished loading, and activeInHierarchy guards against one that is loaded but
            // hidden.
            if (Singleton<GameController>.instance.prestigeDialog.isLoaded
            && Singleton<GameController>.instance.prestigeDialog.gameObject.activeInHierarchy)
            {
                ShowNextStep();
                return true;
            }

            return false;
        }

        #endregion GuideStep
    }
}
