/*
 * Builds the daily reward grid by instantiating one cell per day from dayStart to dayEnd, with
 * empty spacers for days outside the reward list. Start loads the list and calls PopulateCells.
 * Subclasses change the range, the list source or the cell choice through the virtual methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardGrid : MonoBehaviour
{	
	protected GridLayoutGroup _gridLayout;

	[SerializeField]
	public DailyRewardCell dailyRewardCell;
	[SerializeField]
	private DailyRewardCell majorRewardCell;
	
	protected DailyRewardInformation dailyRewardList;

    /// <summary>
    /// A value of -1 means unset; PopulateCells then uses 1 for dayStart and the list's Days() for
    /// dayEnd.
    /// </summary>
    [HideInInspector]
    public int dayStart = -1;
    [HideInInspector]
    public int dayEnd = -1;

    /// <summary>
    /// Clears any children left in the scene so that only generated cells remain.
    /// </summary>
    private void Awake()
	{
		//clear all the children
		this.transform.DestroyAllChildren();
	}

	protected virtual void Start () 
	{
		dailyRewardList = DailyRewardManager.instance.Rewards();
		PopulateCells();
	}

	protected virtual void PopulateCells()
	{
		if (dayStart == -1)
        {
            dayStart = 1;
        }
        if (dayEnd == -1)
        {
            dayEnd = dailyRewardList.Days();
        }
        for (int day = dayStart; day <= dayEnd; day++)
		{
			AddCell(day);
		}
	}

	protected virtual void AddCell(int day)
	{
		// A day outside 1..Count gets an empty object with the cell template's RectTransform
		// copied onto it, which keeps the grid layout's spacing; for example, day 0 yields a blank
		// slot.
		if (day < 1 || day > dailyRewardList.Count)
		{
			GameObject go = new GameObject();
			RectTransform rt = go.AddComponent<RectTransform>();
			rt.CloneRectTransform(dailyRewardCell.transform as RectTransform);
			go.transform.SetParent (this.transform, false);
		}
		else 
		{
			// Day numbers are 1-based and list entries are 0-based, so day 1 reads entry 0.
			List<DailyReward> rewards = dailyRewardList[day - 1];
			DailyRewardCell dailyRewardCell = CellForRewards(rewards);
			dailyRewardCell.transform.SetParent (this.transform, false );
		}
	}

	protected virtual DailyRewardCell CellForRewards(List<DailyReward> rewards)
	{
        DailyReward reward = rewards[0];
		DailyRewardCell instance;
		bool isMajor = reward.majorReward;
		// The major prefab is used only when the reward is major and a major prefab is also
		// assigned.
		if (majorRewardCell != null && isMajor)
		{
			instance = Instantiate(majorRewardCell);
		}
		else
        {
			instance = Instantiate(dailyRewardCell);
		}
		instance.SetReward(rewards);
		
		return instance;
	}
}
