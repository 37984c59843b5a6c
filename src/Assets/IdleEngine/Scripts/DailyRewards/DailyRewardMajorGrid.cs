/*
 * Lists every entry from the manager's major-reward list in order, one cell each, ignoring
 * dayStart, dayEnd and spacer slots.
 */
using System.Collections.Generic;

public class DailyRewardMajorGrid : DailyRewardGrid
{
	protected override void Start()
	{
		dailyRewardList = DailyRewardManager.instance.MajorRewards();
		PopulateCells();
	}

	protected override void PopulateCells()
	{
		for (int i = 0; i < dailyRewardList.Count; i++)
		{
			List<DailyReward> rewards = dailyRewardList[i];
			DailyRewardCell cell = CellForRewards(rewards);
			cell.transform.SetParent(transform, false);
		}
	}
}
