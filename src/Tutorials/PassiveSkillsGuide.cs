/*
 * Teaches levelling up the player and buying the first passive skill. FirstSkill picks the skill
 * with the lowest level requirement. CanGuideStart closes the guide if that skill is owned or the
 * player has prestiged. Otherwise it starts the guide by player level or by opponent stage.
 * ActiveGuide is set and cleared as in the other guides.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.PassiveSkills;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class PassiveSkillsGuide : GuidedGameplay<PassiveSkillsGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion
	#region Steps
	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new LevelUpPlayer(),
			new BuySkill(),
			new PostBuySkill()
		});
	}
	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.PassiveSkillTutorialEnabled) {
			return false;
		}
		if(!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null){
			return false;
		}else if(HasGuideFinished()){
			return false;
		}else if(!Singleton<GuideManager>.instance.HasGuideFinished()){
			return false;
		}
		var skill = FirstSkill();
		if(skill.Owned || Singleton<PlayerManager>.instance.HasPrestiged()){
			GuideFinish(false);
			return false;
		}else if(Singleton<PlayerManager>.instance.Player.Level == skill.LevelRequired){ // Always show if about to level up, even if current stage is less than requirment
			return true;
		}else if(Singleton<OpponentManager>.instance.Stage < Singleton<ConfigManager>.instance.PassiveSkillTutorialStage){
			return false;
		}
		return true;
	}

	#endregion

	#region Private

	/// <summary>
	/// Copies the player's skills into a new list, so sorting leaves the manager's own collection
	/// in its order. The copy is sorted ascending by LevelRequired and its first item is returned.
	/// At least one skill must exist. Among skills with equal requirements, which comes first is
	/// not fixed, because List.Sort is unstable.
	/// </summary>
	public PassiveSkill FirstSkill(){
		var allSkills = new List<PassiveSkill>(Singleton<PassiveSkillManager>.instance.GetAllSkillsForTeammate(Singleton<PlayerManager>.instance.Player));
		allSkills.Sort((x, y) => {return x.LevelRequired.CompareTo(y.LevelRequired);});
		return allSkills[0];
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
