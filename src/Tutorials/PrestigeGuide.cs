/*
 * A three-step prestige tutorial that ends in a forced prestige and runs only before the player's
 * first prestige. It closes as soon as the player has prestiged. Otherwise it starts at
 * PrestigeTutorialStage. Players who already unlocked prestige can instead get it whenever no
 * bottom-menu tab is open.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.Prestige;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class PrestigeGuide : GuidedGameplay<PrestigeGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion

	#region Steps
	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new PrestigeUnlocked(),
			new PrestigeNow(),
			new ForcePrestige()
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
		}else if(Singleton<IdleEngine.Modules.PlayerManager>.instance.HasPrestiged()){
			GuideFinish(false);
			return false;
		}
		// Reaching the stage is enough on its own. The tab check applies only to the
		// unlocked-prestige branch below.
		if(Singleton<OpponentManager>.instance.Stage >= Singleton<ConfigManager>.instance.PrestigeTutorialStage){
			return true;
		}else if(Singleton<PlayerManager>.instance.PrestigeUnlocked() && SceneSingleton<BottomMenu>.instance.ActiveTab(true, false) == BottomMenu.Tab.None){ // For players with save data that already unlocked prestige, we still want them to view the tutorial !
			return true;
		}
		return false;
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
