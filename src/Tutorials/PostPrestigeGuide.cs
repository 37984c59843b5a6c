/*
 * Shows a one-step message after the player's first prestige, gated by the prestige config and the
 * main guide. Its finished state is also required by the perk upgrade guides' post-prestige
 * branch.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.PostPrestige;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class PostPrestigeGuide : GuidedGameplay<PostPrestigeGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion

	#region Steps

	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new PostPrestige()
		});
	}

	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.PrestigeTutorialEnabled) {
			return false;
		}
		if(!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null){
			return false;
		}else if(HasGuideFinished()){
			return false;
		}else if(!Singleton<GuideManager>.instance.HasGuideFinished()){
			return false;
		}else if(!Singleton<PlayerManager>.instance.HasPrestiged()){
			return false;
		}else if(Singleton<AchievementManager>.instance.GetRecord("num_prestiges") > 1){
			GuideFinish(false);
			return false;
		}
		return true;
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
