/*
 * Explains objectives in one step, and only at a quiet moment. The main guide must be done, no
 * dialog may be showing or queued, the stage must have reached ObjectivesTutorialStage, and no
 * bottom-menu tab may be open. A player who has already claimed an achievement level has the guide
 * closed instead.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.Objectives;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

public class ObjectivesGuide : GuidedGameplay<ObjectivesGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion
	#region Steps
	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new ExplainObjectives()
		});
	}
	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.ObjectivesTutorialEnabled) {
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
		}else if(Singleton<OpponentManager>.instance.Stage < Singleton<ConfigManager>.instance.ObjectivesTutorialStage){
			return false;
		}else if(SceneSingleton<BottomMenu>.instance.ActiveTab(true, false) != BottomMenu.Tab.None){
			return false;
		}
		// This runs after every display condition has passed, so the closing happens only at such
		// a moment. Here GuideFinish gets true, where the hire guides pass false.
		if(HasUsedObjectivesBefore()){
			GuideFinish(true);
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
	/// Returns true at the first achievement whose claimedLevel is above 0. An empty achievement
	/// list, or one with nothing claimed, gives false.
	/// </summary>
	public bool HasUsedObjectivesBefore(){
		foreach (var achievement in Singleton<AchievementManager>.instance.achievements) {
			if(achievement.claimedLevel > 0){
				return true;
			}
		}
		return false;
	}

	#endregion

}
