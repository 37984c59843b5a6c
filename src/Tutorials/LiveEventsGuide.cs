/*
 * Introduces live events in three steps, once the player can really join one. CanGuideStart reads
 * the current event from the UI component registered under "TimedCanvasIcon". It also reads
 * live-event, opponent-resource and backend-time state. ActiveGuide is set on start and cleared on
 * finish to keep other guides out.
 */
using UnityEngine;
using System.Collections.Generic;
using GuideSteps.LiveEvents;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class LiveEventsGuide : GuidedGameplay<LiveEventsGuide> {

	#region Monobehavior

	protected override void Awake(){
		base.Awake();
		LoadSteps();
	}

	#endregion
	#region Steps
	public void LoadSteps(){
		AddSteps(new List<GuideStep>(){
			new LiveEventsUnlocked(),
			new JoinLiveEvent(),
			new PrestigeToJoin()
		});
	}
	#endregion

	#region GuideUIController

	public override bool CanGuideStart(){
		if (Singleton<GuideManager>.instance.IsTutorialSkipped() || !Singleton<ConfigManager>.instance.LiveEventsTutorialEnabled) {
			return false;
		}
		if(!HasGuideFinished() && Singleton<GuideManager>.instance.ActiveGuide != null){
			return false;
		}else if(HasGuideFinished()){
			return false;
		}else if(!Singleton<GuideManager>.instance.HasGuideFinished()){
			return false;
		}else if(Singleton<AchievementManager>.instance.GetRecord("events_joined") > 0){
			GuideFinish(false);
			return false;
		}
		var timedBut = (TimedCanvasButton)Singleton<GuideManager>.instance.ComponentForKey("TimedCanvasIcon");
		// Any one of these blocks the start: no button or event, the manager not initialized,
		// events locked, resources missing, or under an hour until the event ends. Example: an
		// event ending in 50 minutes gives 3000 seconds, below 3600, so the guide waits.
		if(timedBut == null || timedBut.currentEvent == null || !Singleton<LiveEventsManager>.instance.initialized || !Singleton<LiveEventsManager>.instance.LiveEventsUnlocked() || !Singleton<OpponentManager>.instance.HasRequiredResourcesForEvent(timedBut.currentEvent) || (timedBut.currentEvent.end.Subtract(Singleton<BackendManager>.instance.GetTime(true, true, false)).TotalSeconds < 3600)){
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
