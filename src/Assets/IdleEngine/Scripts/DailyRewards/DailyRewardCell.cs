/*
 * Renders one day of the reward calendar: its icon, day number, amount, a highlight for the next
 * claimable day and a grey tint for later days. Only the first reward in the day's list drives the
 * display. Child DailyRewardStateActivators are then given the day so they can toggle their own
 * state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardCell : MonoBehaviour
{
    [SerializeField] private Text debugText;
	[SerializeField] private Text dayLabel;
	[SerializeField] private Text amountLabel;
	[SerializeField] private Image rewardIcon;
	[SerializeField] private Image highlightedDayImage;

    public const string CARD_CATEGORY = "card";
    public const string SHARD_CATEGORY = "shard";

	private void Start()
	{
	}

	public virtual void SetReward(List<DailyReward> dailyRewards)
	{
		// An empty list leaves the cell exactly as the prefab built it.
		if (dailyRewards.Count == 0)
		{
			return;
		}
		
		DailyReward reward =  dailyRewards[0];

		if (reward.boost.Constant == "gold")
		{
			rewardIcon.sprite = SpriteManager.instance.goldLargeSprite;
		}
		else if (reward.boost.Constant == "coin")
		{
			rewardIcon.sprite = SpriteManager.instance.cashLargeSprite;
		}
		else if (reward.boost.Constant == "perk_point")
		{
			rewardIcon.sprite = SpriteManager.instance.GetSprite("icon-perk_point");
		}
        else if (reward.boost.Category == CARD_CATEGORY || reward.boost.Category == SHARD_CATEGORY)
		{
			// This drops as many leading characters as "loot_drop-" has, so Constant must be at
			// least that long; the remainder is the loot-table identifier used to look up a sprite
			// name.
			string identifier = reward.boost.Constant.Substring("loot_drop-".Length);
            string sheetSpriteName = "item-" + LootTableManager.instance.GetSpriteName(identifier);

            Sprite itemImage = SpriteManager.instance.GetSprite(sheetSpriteName);
            // Falls back to the generic card sprite when no sheet sprite has that name.
            rewardIcon.sprite = itemImage ?? SpriteManager.instance.cardLargeSprite;
		}
		else 
		{
            Debug.Log("Missing daily reward icon: " + reward.boost.Constant);
		}

		// This is the day that can be claimed next: with DaysCheckedIn 4 it is 5, so day 5 is
		// highlighted, days 6 and later are greyed, and days 1 to 5 stay white.
		int daysCheckedIn = DailyRewardManager.instance.DaysCheckedIn() + 1;

		if (dayLabel != null)
		{
			var paramManager = dayLabel.GetComponent<I2.Loc.LocalizationParamsManager>();
			if (paramManager != null)
			{
				paramManager.SetParameterValue("DAY", reward.day.ToString());
			}
			else
			{
				dayLabel.text = reward.day.ToString();
			}
		}

		if (highlightedDayImage != null)
		{
			highlightedDayImage.gameObject.SetActive(reward.day == daysCheckedIn);
		}

		if (amountLabel != null)
		{
			amountLabel.text = "x" + IdleEngine.Helpers.StringFormatter.FormatValueString(reward.boost.EffectiveAmount());
		}

		if (reward.day > daysCheckedIn)
		{
			rewardIcon.color = new Color(128f / 255f, 128f / 255f, 128f / 255f);
		}
		else
		{
			rewardIcon.color = Color.white;
		}

        // Only activators on active objects are found, since this overload skips inactive ones.
        DailyRewardStateActivator[] activators = GetComponentsInChildren<DailyRewardStateActivator>();
        for (int i = 0; i < activators.Length; i++)
        {
            activators[i].SetDay(reward.day);
        }
	}
}
