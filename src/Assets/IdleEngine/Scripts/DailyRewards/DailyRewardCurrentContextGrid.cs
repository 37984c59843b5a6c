using System.Collections.Generic;
using UnityEngine;

public class DailyRewardCurrentContextGrid : DailyRewardGrid
{
    [SerializeField]
    protected int before;   // the 'day'(s) preceding the current day
    [SerializeField]
    protected int after;    // the 'day'(s) succeeding the current day

    [SerializeField]
    protected DailyRewardCell currentDayCell;

    protected override void PopulateCells()
    {
        // assuming a 'happy path', where we are currently on our 'Nth' day
        int currentDay = DailyRewardManager.instance.DaysCheckedIn() + 1;  // we want the next unlocked day, not the start of a 0 based array
        // With before 2, after 2 and 4 check-ins, the window is days 3 to 7. Days outside the
        // reward list become empty spacers in AddCell.
        dayStart = currentDay - before;
        dayEnd = currentDay + after;
        base.PopulateCells();
    }

    protected override DailyRewardCell CellForRewards(List<DailyReward> rewards)
    {
        int currentDay = DailyRewardManager.instance.DaysCheckedIn() + 1;  // we want the next unlocked day, not the start of a 0 based array
        DailyRewardCell cell;
        DailyReward reward = rewards[0];
        // Only the claimable day uses the special prefab, and only when one is assigned.
        if (reward.day == currentDay && currentDayCell != null)
        {
            cell = Instantiate(currentDayCell.gameObject).GetComponent<DailyRewardCell>();
            cell.SetReward(rewards);
        }
        else
        {
            cell = base.CellForRewards(rewards);
        }
        return cell;
    }
}
