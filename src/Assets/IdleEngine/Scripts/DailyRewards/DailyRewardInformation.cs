/*
 * Holds the reward lists for each day in order, with one inner list per day slot, and maps any day
 * number onto a slot by wrapping around.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using IdleEngine.Modules;
using IdleEngine.Models;
using IdleEngine.Helpers;
using System.Linq;

public class DailyRewardInformation : List<List<DailyReward>>{
	public List<DailyReward> RewardsForDay(int day){
		// With 7 slots, day 9 gives (9-1)%7 = 1, the second slot.
		return this.Get<List<DailyReward>>((day-1)%this.Count);
	}

	public int Days(){
		return this.Count;
	}
}
