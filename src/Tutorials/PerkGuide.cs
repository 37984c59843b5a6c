/*
 * Explains collecting perk points and choosing a perk path. It needs the main guide finished, no
 * dialog or bottom-menu tab open, and the stage at PerkTutorialStage or above. It shares a
 * level-capped check with the two perk upgrade guides. When that check holds, all three guides are
 * closed together, so none of them shows later. It holds ActiveGuide while running.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.Perks;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class PerkGuide : GuidedGameplay<PerkGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion

	#region Steps

	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new ExplainCollect(),
			new CollectPerkPoints(),
			new ChoosePerkPath()
		});
	}

	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.PerkTutorialEnabled) {
			return false;
		}
		if(!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null){
			return false;
		}else if(HasGuideFinished()){
			return false;
		}else if(!Singleton<GuideManager>.instance.HasGuideFinished()){
			return false;
		}else if(SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued(false)){
			return false;
		}else if(Singleton<OpponentManager>.instance.Stage < Singleton<ConfigManager>.instance.PerkTutorialStage){
			return false;
		}else if(SceneSingleton<BottomMenu>.instance.ActiveTab(true, false) != BottomMenu.Tab.None){
			return false;
		}
		if(Singleton<GuideManager>.instance.PlayerHasAlreadyLevelCappedAFTUEPerk()){
			// Closing the two upgrade guides here as well stops them from starting on their own
			// later checks.
			Singleton<PerkGuide>.instance.GuideFinish(true);
			Singleton<PerkGuideUpgradeSuperstar>.instance.GuideFinish(true);
			Singleton<PerkGuideUpgradeTeammate>.instance.GuideFinish(true);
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

	#region Private

	/// <summary>
	/// Returns true once any perk from PerkManager has Level above 1. An empty perk list gives
	/// false.
	/// </summary>
	public bool HasPlayerEverPurchasedPerk(){
		foreach (var perk in Singleton<PerkManager>.instance.GetAllPerks()) {
			if(perk.Level > 1){
				return true;
			}
		}
		return false;
	}

	#endregion
}
