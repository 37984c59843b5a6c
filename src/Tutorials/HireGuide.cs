/*
 * Runs the first hiring tutorial: open a free pack, then hire into a slot. Its structure matches
 * the other guides. Steps are loaded in Awake and Reset, and CanGuideStart returns false while
 * another guide's name is in GuideManager.ActiveGuide. The guide puts its own name there on start
 * and clears it when finished, so two guides never overlap.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.Hire;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class HireGuide : GuidedGameplay<HireGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion
	#region Steps
	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new HireAnother(),
			new AnotherFreePack(),
			new TapFreePack(),
			new OpenFreePack(),
			new LetsHire(),
			new TapSlot(),
			new TapTeammate(),
			new TapHire()
		});
	}
	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.HireTutorial1Enabled) {
			return false;
		}
		if(!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null){
			return false;
		}else if(HasGuideFinished()){
			return false;
		}else if(!HasGuideFinished() && _currentStepIndex > 1){
			var bigCass = Singleton<TeammateManager>.instance.TeammateForIdentifier("big_cass");
			if(bigCass.Grade == 0){
				bigCass.Unlock(1);
			}
			Singleton<CombatManager>.instance.HireTeammate(bigCass, 1, true, false);
			GuideFinish(false);
			return false;
		}else if(Singleton<CombatManager>.instance.GetTeammates().Count >= 2){
			GuideFinish(false);
			return false;
		}
		return Singleton<GuideManager>.instance.HasGuideFinished() && Singleton<OpponentManager>.instance.Stage >= Singleton<ConfigManager>.instance.GetMinStageForSlot(1);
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

	/// <summary>
	/// The steps are added again after the base reset so the guide can run through its list once
	/// more.
	/// </summary>
	public override void Reset(){
		base.Reset();
		LoadSteps();
	}

	#endregion

}
