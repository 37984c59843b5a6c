/*
 * Walks the player through hiring another teammate via a premium pack, a nine-step guide.
 * CanGuideStart does more than check. Besides the usual gates on config, the ActiveGuide lock and
 * the main tutorial, it can finish the guide itself in two cases: when a started run is past its
 * second step, it makes the hire directly; when the team already has three teammates, it finishes
 * without showing. Otherwise the guide starts once the stage reaches the configured minimum for
 * slot 2.
 */
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections.Generic;

public class HireAgainGuide : GuidedGameplay<HireAgainGuide>
{
    protected override void Awake()
    {
        base.Awake();

        LoadSteps();
    }

    public void LoadSteps()
    {
        AddSteps(new List<GuideStep>()
        {
            new GuideSteps.HireAgain.HireAnother(),
            new GuideSteps.HireAgain.TryPremiumPack(),
            new GuideSteps.HireAgain.TapPremiumPack(),
            new GuideSteps.HireAgain.BuyPremiumPack(),
            new GuideSteps.HireAgain.OpenPremiumPack(),
            new GuideSteps.HireAgain.Awesome(),
            new GuideSteps.HireAgain.TapSlot(),
            new GuideSteps.HireAgain.TapTeammate(),
            new GuideSteps.HireAgain.TapHire()
        });
    }

    public override bool CanGuideStart()
    {
        if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.HireTutorial2Enabled)
            return false;

        if (!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null)
            return false;

        if (HasGuideFinished())
            return false;

        // Test in case it's somehow open and you already have required teammates (use case: removed open value check for min
        // stage, players jumping from higher slot levels)
        if (!HasGuideFinished() && _currentStepIndex > 1)
        {
            // An index above 1 means the run got past TryPremiumPack. Instead of resuming, the
            // teammate is hired directly and the guide is marked finished.
            Teammate bayley = Singleton<TeammateManager>.instance.TeammateForIdentifier("bayley");
            // This is kind of bad but using debug version of hire so theoretically works around check for it
            if (bayley.Grade == 0)
            {
                // Unlocks first when Grade is 0, so the hire below is not made on an unowned
                // teammate.
                bayley.Unlock(1);
            }
            Singleton<CombatManager>.instance.HireTeammate(bayley, 2, true, false);
            // GuideFinish(false) ends the guide, and returning false keeps it from starting in
            // this call.
            GuideFinish(false);
            return false;
        }

        if (Singleton<CombatManager>.instance.GetTeammates().Count >= 3)
        {
            // With three or more teammates there is nothing left to teach, so the guide is marked
            // finished without being shown.
            GuideFinish(false);
            return false;
        }

        // For example, if slot 2 needs stage 10, the guide can start at stage 10 or later once the
        // main tutorial is done.
        return Singleton<GuideManager>.instance.HasGuideFinished() && Singleton<OpponentManager>.instance.Stage >= Singleton<ConfigManager>.instance.GetMinStageForSlot(2);
    }

    public override bool GuideStart()
    {
        if (!base.GuideStart())
            return false;

        // Takes the shared lock so AttemptOtherGuides starts no other guide until CheckIfFinished
        // clears it.
        Singleton<GuideManager>.instance.ActiveGuide = this.GetType().Name;

        return true;
    }

    public override bool CheckIfFinished()
    {
        if (!base.CheckIfFinished())
            return false;

        Singleton<GuideManager>.instance.ActiveGuide = null;
        return true;
    }

    #region Core

    public override void LoadCurrentStep()
    {
        base.LoadCurrentStep();
    }

    public override void Reset()
    {
        base.Reset();
        LoadSteps();
    }

    #endregion
}
