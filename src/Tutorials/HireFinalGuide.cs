/*
 * Runs a tutorial that buys and opens a premium pack, then hires a teammate. Awake and Reset both
 * fill the step list through LoadSteps. Each CanGuideStart check decides whether the guide runs,
 * waits, or closes. While the guide runs, its type name sits in GuideManager.ActiveGuide, and that
 * blocks every other guide's CanGuideStart until CheckIfFinished clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.HireFinal;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class HireFinalGuide : GuidedGameplay<HireFinalGuide> {

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#region Steps

	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new HireAnother(),
			new AnotherPremiumPack(),
			new TapPremiumPack(),
			new BuyPremiumPack(),
			new OpenPremiumPack(),
			new MuchStronger(),
			new TapSlot(),
			new TapTeammate(),
			new TapHire()
		});
	}

	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.HireTutorial3Enabled) {
			return false;
		}
		if(!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null){
			return false;
		}else if(HasGuideFinished()){
			return false;
		}else if(!HasGuideFinished() && _currentStepIndex > 1){
			var kofi = Singleton<TeammateManager>.instance.TeammateForIdentifier("kofi_kingston");
			if(kofi.Grade == 0){
				kofi.Unlock(1);
			}
			Singleton<CombatManager>.instance.HireTeammate(kofi, 3, true, false);
			GuideFinish(false);
			return false;
		}else if(Singleton<CombatManager>.instance.GetTeammates().Count >= 4){
			GuideFinish(false);
			return false;
		}
		// The guide starts only after the main guide has finished and the stage has reached the
		// minimum for slot 3.
		return Singleton<GuideManager>.instance.HasGuideFinished() && Singleton<OpponentManager>.instance.Stage >= Singleton<ConfigManager>.instance.GetMinStageForSlot(3);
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
