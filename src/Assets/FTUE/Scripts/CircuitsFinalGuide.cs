/*
 * Runs a one-step circuits outro guide once the player is on any circuit other than the first. It
 * is gated by the HireTutorial2Enabled flag rather than a flag of its own, and waits until the
 * main tutorial has finished and no other guide holds the lock. GuideStart takes the
 * GuideManager.ActiveGuide lock and CheckIfFinished releases it.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;
using System.Collections.Generic;

public class CircuitsFinalGuide : GuidedGameplay<CircuitsFinalGuide>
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
            new GuideSteps.CircuitsFinal.CircuitsOutro()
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

        // Holds off while the circuit-completed animation is showing or about to show, so the
        // outro does not start on top of it.
        if (Singleton<GameController>.instance.CircuitCompletedAnimationShowing || Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow)
            return false;

        // The object casts make this a reference comparison, which skips any overloaded == on the
        // circuit type; it is true for every circuit except the one FirstCircuit returns.
        return Singleton<GuideManager>.instance.HasGuideFinished() && (object)Singleton<CircuitsManager>.instance.PlayersCurrentCircuit != (object)Singleton<CircuitsManager>.instance.FirstCircuit();
    }

    public override bool GuideStart()
    {
        if (!base.GuideStart())
            return false;

        Singleton<GuideManager>.instance.ActiveGuide = this.GetType().Name;

        return true;
    }

    public override bool CheckIfFinished()
    {
        if (!base.CheckIfFinished())
            return false;

        Singleton<GuideManager>.instance.ActiveGuide = null;
        // Releasing the lock lets AttemptOtherGuides start the next eligible guide.
        return true;
    }

    #region Core Methods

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
