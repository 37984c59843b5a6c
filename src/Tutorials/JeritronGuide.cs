/*
 * Shows a one-step introduction once the main guide has finished and the opponent stage reaches
 * JeritronTutorialStage. It claims GuideManager.ActiveGuide while it runs and releases it in
 * CheckIfFinished, so other guides wait meanwhile.
 */
using System.Collections.Generic;
using GuideSteps.Jeritron;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class JeritronGuide : GuidedGameplay<JeritronGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion

	#region Steps

	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new IntroJeritron()
		});
	}

	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.JeritronTutorialEnabled) {
			return false;
		}
		if(!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null){
			return false;
		}else if(HasGuideFinished()){
			return false;
		}else if(Singleton<AchievementManager>.instance.GetRecord("num_prestiges") > 5){ // Give up after some prestiges, who cares at that point'
			GuideFinish(false);
			return false;
		}else if(Singleton<JeritronManager>.instance.CurrentBoost != null){
			return false;
		}
		return Singleton<GuideManager>.instance.HasGuideFinished() && Singleton<OpponentManager>.instance.Stage >= Singleton<ConfigManager>.instance.JeritronTutorialStage;
	}

	#endregion

	#region IGuideHandler

	public override bool GuideStart(){
		if(!base.GuideStart()){
			return false;
		}
		Singleton<GuideManager>.instance.ActiveGuide = GetType().Name;
		return true;
	}

	public override bool CheckIfFinished(){
		if(!base.CheckIfFinished()){
			return false;
		}
		Singleton<GuideManager>.instance.ActiveGuide = null;
		return true;
	}

	public override void LoadCurrentStep(){
		base.LoadCurrentStep();
	}

	public override void Reset(){
		base.Reset();
		LoadSteps();
	}

	#endregion

}
