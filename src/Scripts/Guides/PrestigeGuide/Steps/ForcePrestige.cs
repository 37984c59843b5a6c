/*
 * Steers the player to the "prestige now" button once the prestige dialog is on screen. Construct
 * checks whether that dialog is active. If it is not, the step advances at once. If it is, combat
 * is paused, the button is given a sheen, and a spotlight with a cutout around the button is
 * added. Validate waits for the teammate-eliminated prestige animation to start before advancing.
 * Teardown removes the spotlight, stops the sheen and resumes combat.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Prestige
{
    public class ForcePrestige : PrestigeStep
    {
        #region GuideStep

        public override bool Construct()
        {
            // Skip this step if the prestige button is not visible
            if (Singleton<GameController>.instance.prestigeDialog == null // Haven't finished loading the dialog yet
            ||  Singleton<GameController>.instance.prestigeDialog.gameObject == null // Haven't finished loading the dialog yet
            || !Singleton<GameController>.instance.prestigeDialog.gameObject.activeInHierarchy) // Dialog isn't showing right now
            {
                // The step is skipped by advancing straight away. Returning true here tells the
                // caller that Construct finished.
                ShowNextStep();
                return true;
            }

            // Pause combat so the Teammate Eliminated Icon animation can play fully
            CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

            // Show the spotlight at Prestige Now
            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
            // The button is found by the key it was registered under in GuideManager. The `as`
            // cast gives null if the key is missing or holds something other than a GameObject.
            GameObject prestigeNowButtonGameObject = Singleton<GuideManager>.instance.ComponentForKey("PrestigeDialog_PrestigeNowButton") as GameObject;
            if (prestigeNowButtonGameObject == null)
                return false;
            // The true argument also searches inactive children, so the sheen is found even when
            // its object is switched off.
            ImageSheen imageSheen = prestigeNowButtonGameObject.GetComponentInChildren<ImageSheen>(true);
            imageSheen.enabled = true;
            imageSheen.PerformSheen();

            OverlayWithCutout overlayWithCutout = Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, prestigeNowButtonGameObject);
            // The secondary target is the whole PrestigeDialog rect, looked up from the button's
            // parents.
            overlayWithCutout.SetSecondaryTarget(prestigeNowButtonGameObject.GetComponentInParent<PrestigeDialog>().gameObject.transform as RectTransform);

            // Validating right away means the step moves on at once if the prestige animation is
            // already playing.
            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown()
        {
            Singleton<GuideManager>.instance.RemoveSpotlight();

            GameObject prestigeNowButtonGameObject = Singleton<GuideManager>.instance.ComponentForKey("PrestigeDialog_PrestigeNowButton") as GameObject;
            if (prestigeNowButtonGameObject != null)
            {
                // Null is checked because the key may be gone by teardown time. In that case the
                // sheen is left as it is.
                prestigeNowButtonGameObject.GetComponentInChildren<ImageSheen>(true).enabled = false;
            }
            // This clears both pause flags that Construct set, even when Construct skipped the
            // step without setting them.
            CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;
            return true;
        }

        public override bool Validate()
        {
            // Advancing depends only on this static flag, not on a click being detected here.
            if (CanvasTeammateEliminatedIcon.PrestigeAnimationPlaying)
            {
                ShowNextStep();
                return true;
            }

            return false;
        }

        #endregion GuideStep
    }
}
