/*
 * Mirrors the Superstar upgrade guide for the Teammate path: select the teammate, open its
 * details, upgrade a perk twice and show a final text. It runs first when Teammate was chosen and
 * no prestige has happened. It also runs after a prestige and the post-prestige guide when
 * Superstar was chosen. The level-capped check closes all three perk guides. ActiveGuide is held
 * while the guide runs.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.PerksUpgradeTeammate;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class PerkGuideUpgradeTeammate : GuidedGameplay<PerkGuideUpgradeTeammate> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion

	#region Steps

	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new LetsUpgradeTeammate(),
			new SelectTeammateKofi(),
			new TeammateDetails(),
			new UpgradePerk(),
			new UpgradePerkAgain(),
			new FinalText()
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
		}
		if(Singleton<GuideManager>.instance.PlayerHasAlreadyLevelCappedAFTUEPerk()){
			Singleton<PerkGuide>.instance.GuideFinish(true);
			Singleton<PerkGuideUpgradeSuperstar>.instance.GuideFinish(true);
			Singleton<PerkGuideUpgradeTeammate>.instance.GuideFinish(true);
			return false;
		}

		// Example: choosing Teammate with 0 prestiges starts this guide now. After one prestige,
		// it starts only if Superstar was chosen and PostPrestigeGuide has finished.
		if(Singleton<PerkManager>.instance.PerkGuidePathSelection == PerkManager.PERK_GUIDE_PATH_SELECTION.Teammate &&
			Singleton<PlayerManager>.instance.NumPrestiges() == 0){
			return true;
		}
		return Singleton<PostPrestigeGuide>.instance.HasGuideFinished() && 
			Singleton<PerkManager>.instance.PerkGuidePathSelection == PerkManager.PERK_GUIDE_PATH_SELECTION.Superstar &&
			Singleton<PlayerManager>.instance.NumPrestiges() > 0;
	}

	#endregion

	#region IGuideHandler

	public override bool GuideStart(){
		if(!base.GuideStart()){
			return false;
		}
		// The override is bypassed here, so bailing out leaves ActiveGuide untouched.
		if(base.CheckIfFinished()){ // If rando player purchases perks before we get this far, don't show it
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
