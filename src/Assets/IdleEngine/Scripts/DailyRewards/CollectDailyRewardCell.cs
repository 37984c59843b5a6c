/*
 * Shows today's daily reward on the collect panel and closes the enclosing reward dialog when its
 * button is pressed. Start finds the parent DailyRewardDialog, wires the button and fills the cell
 * from DailyRewardManager's rewards for today. SetReward can also be called again from outside to
 * refill it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CollectDailyRewardCell : MonoBehaviour
{
    [SerializeField] private Text todaysRewardLabel;
    [SerializeField] private Image todaysRewardIcon;
    [SerializeField] private Button collectRewardButton;
   	
    private DailyRewardDialog _rewardDialog;
	private List<DailyReward> _rewards;

    // Use this for initialization
	private void Start ()
    {
        _rewardDialog = GetComponentInParent<DailyRewardDialog>();
        collectRewardButton.onClick.AddListener(CollectReward);
		// This runs only after the button listener is registered, so the cell can be collected as
		// soon as it is filled.
		SetReward(DailyRewardManager.instance.RewardsForToday());
    }

	public void SetReward(List<DailyReward> rewards)
	{
		_rewards = rewards;

		// An empty list writes an error label and returns before the icon or the normal label is
		// touched.
		if (_rewards.Count == 0) 
		{
			todaysRewardLabel.text = "ERROR: NO REWARDS";
			return;
		}

		string displayString = "";
		// More than one reward for the day is shown as a single mystery box instead of being
		// listed.
		if (_rewards.Count > 1) 
		{
			displayString = "MYSTERY";

			todaysRewardIcon.sprite = SpriteManager.instance.mysteryBoxLargeSprite;
		}
		else 
		{
			DailyReward reward = _rewards[0];
			displayString = reward.DisplayText();

			// The icon is chosen by Constant first, then by Category; a reward that matches none
			// of them is logged and keeps whatever sprite the image already had.
			if (reward.boost.Constant == "gold")
			{
				todaysRewardIcon.sprite = SpriteManager.instance.goldLargeSprite;
			}
			else if (reward.boost.Constant == "coin")
			{
				todaysRewardIcon.sprite = SpriteManager.instance.cashLargeSprite;
			}
			else if (reward.boost.Category == "card")
			{
				todaysRewardIcon.sprite = SpriteManager.instance.cardLargeSprite;
			}
			else if (reward.boost.Category == "shard")
			{
				todaysRewardIcon.sprite = SpriteManager.instance.shardLargeSprite;
			}
			else
			{
				EditorLog.Log("NO Reward Icon for: " + reward.boost.Constant);
			}
		}

		todaysRewardLabel.text = displayString;
	}
	
	public void CollectReward()
    {
        _rewardDialog.CollectButtonPressed();
    }
}
