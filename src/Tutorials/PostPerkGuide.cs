/*
 * Shows one closing text after the player has prestiged and both perk upgrade guides have
 * finished. It is gated by the prestige tutorial config. It sets ActiveGuide on start and clears
 * it on finish, like the other guides.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.PostPerk;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class PostPerkGuide : GuidedGameplay<PostPerkGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion

	#region Steps

	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new FinalText()
		});
	}

	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.PrestigeTutorialEnabled) { // Same config as prestige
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
		}else if(!Singleton<PerkGuideUpgradeSuperstar>.instance.HasGuideFinished() || !Singleton<PerkGuideUpgradeTeammate>.instance.HasGuideFinished()){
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
