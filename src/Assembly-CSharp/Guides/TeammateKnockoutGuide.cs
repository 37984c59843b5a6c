/*
 * Runs a two-step guide the first time an unlocked teammate is seen knocked out. CanGuideStart
 * decides whether it may begin. GuideStart records this class's name in GuideManager.ActiveGuide,
 * and CheckIfFinished clears it once the base class reports completion, so other code that checks
 * ActiveGuide holds off meanwhile. Awake and Reset both rebuild the step list through LoadSteps.
 */
using System.Collections.Generic;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;
using GuideSteps.TeammateKnockout;

public class TeammateKnockoutGuide : GuidedGameplay<TeammateKnockoutGuide>
{
	protected override void Awake()
	{
		base.Awake();

		LoadSteps();
	}

	public void LoadSteps()
	{
		AddSteps(new List<GuideStep>
		{
			new IntroTeammateKnockout(),
			new TeammateKnockout2(),
		});
	}

	public override bool CanGuideStart()
	{
		if (GuideManager.instance.IsTutorialSkipped() || !(ConfigManager.instance.TeammateKnockoutTutorialEnabled))
		{
			return false;
		}
		else if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null)
		{
			return false;
		}
		else if (HasGuideFinished())
		{
			return false;
		}
		else if (AchievementManager.instance.GetRecord("num_prestiges") > 5)
		{
			GuideFinish(false);
			return false;
		}
		else
		{
			// Check if any teammate is knocked out
			bool anyKnockout = false;
			List<Teammate> allTeammates = TeammateManager.instance.GetAllTeammates();
			for (int i = 0; i < allTeammates.Count; ++i)
			{
				Teammate teammate = allTeammates[i];

				if (teammate.IsUnlocked() && teammate.IsKnockedOut())
				{
					anyKnockout = true;
					break;
				}
			}

			if (!anyKnockout)
			{
				return false;
			}

			// Even with a knockout present, it waits until GuideManager itself reports its guide
			// finished.
			return GuideManager.instance.HasGuideFinished();
		}
	}

	public override bool GuideStart()
	{
		if (!base.GuideStart())
		{
			return false;
		}

		GuideManager.instance.ActiveGuide = this.GetType().Name;

		return true;
	}

	public override bool CheckIfFinished()
	{
		if (!base.CheckIfFinished())
		{
			return false;
		}

		GuideManager.instance.ActiveGuide = null;
		return true;
	}

	public override void LoadCurrentStep()
	{
		base.LoadCurrentStep();
	}

	public override void Reset()
	{
		base.Reset();

		// The base reset is followed by reloading the two steps so the guide can run again from
		// its first step.
		LoadSteps();
	}
}
