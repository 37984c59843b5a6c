/*
 * Decides when the boss-only guide may run and plays its two steps through the GuidedGameplay base
 * class. CanGuideStart only passes when all of these hold: the tutorial config flag is on, the
 * main tutorial has finished, no other guide holds the lock, the prestige count has reached the
 * configured threshold, boss-only combat is active and the current opponent is not a boss.
 * GuideStart sets GuideManager.ActiveGuide to this class name and CheckIfFinished clears it, which
 * keeps other guides from starting meanwhile.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;
using System.Collections.Generic;

public class BossOnlyGuide : GuidedGameplay<BossOnlyGuide>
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
            new GuideSteps.BossOnly.BossOnlyA(),
            new GuideSteps.BossOnly.BossOnlyB()
        });
    }

    public override bool CanGuideStart()
    {
        if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.BossOnlyTutorialEnabled)
            return false;

        // Another guide holds the ActiveGuide lock; finished guides are refused by the next check
        // anyway.
        if (!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null)
            return false;

        if (HasGuideFinished())
            return false;

        // Uses the num_prestiges record, e.g. with a configured count of 2 a player with 1
        // prestige is still refused.
        if (Singleton<AchievementManager>.instance.GetRecord("num_prestiges") < Singleton<ConfigManager>.instance.BossOnlyTutorialPrestigeCount)
            return false;

        if (!Singleton<CombatManager>.instance.BossOnlyActive())
            return false;

        if (Singleton<OpponentManager>.instance.CurrentOpponent.IsBoss)
            return false;

        // GuideManager's own HasGuideFinished reports the main tutorial, so this guide never
        // starts before it completes.
        return Singleton<GuideManager>.instance.HasGuideFinished();
    }

    public override bool GuideStart()
    {
        if (!base.GuideStart())
            return false;

        // The type name is the lock value every other guide checks against null.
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

    #region Core Methods

    public override void LoadCurrentStep()
    {
        base.LoadCurrentStep();
    }

    public override void Reset()
    {
        base.Reset();
        // Steps are added again after base.Reset, as Awake does at startup.
        LoadSteps();
    }

    #endregion
}
