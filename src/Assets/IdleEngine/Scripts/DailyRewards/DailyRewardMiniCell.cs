/*
 * A compact calendar cell that shows an active or inactive sprite for each day, and for major card
 * or shard rewards shows the loot item's own sprite with a checkmark once that day is reached. It
 * overrides SetReward fully without calling the base, so DailyRewardCell's icon, amount and
 * activator logic does not run here.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardMiniCell : DailyRewardCell
{	
	private Image _image;
	private Text _text;

    public Sprite activeSprite;
    public Sprite inactiveSprite;
    [SerializeField]
    private Image checkmark;
    private bool majorReward;
	
	private void Awake()
	{
		// Takes the first Image and the first Text found on this object or its children.
		_image = base.gameObject.GetComponentInChildren<Image>();
		_text = base.gameObject.GetComponentInChildren<Text>();

	}

	private void Start () 
	{

	}
	
	public override void SetReward(System.Collections.Generic.List<DailyReward> dailyRewards)
	{
        if (dailyRewards.Count == 0)
        {
            return;
        }

        DailyReward reward = dailyRewards[0];
		// The color is reset to white first because only the reached-major branch darkens it.
		_image.color = Color.white;

        majorReward = reward.majorReward;

        // This is the next claimable day: with DaysCheckedIn 2 it is 3, so days 1 to 3 count as
        // reached and day 4 shows inactiveSprite.
        int daysCheckedIn = DailyRewardManager.instance.DaysCheckedIn() + 1;

        if (majorReward && (reward.boost.Category == CARD_CATEGORY || reward.boost.Category == SHARD_CATEGORY))
        {
            string identifier = reward.boost.Constant.Substring("loot_drop-".Length);
            string sheetSpriteName = "item-" + LootTableManager.instance.GetSpriteName(identifier);

            Sprite itemImage = SpriteManager.instance.GetSprite(sheetSpriteName);
			_image.sprite = itemImage;

            if (checkmark != null)
            {
                checkmark.gameObject.SetActive(reward.day <= daysCheckedIn);
            }

			if (reward.day <= daysCheckedIn)
			{
				_image.color = new Color(0.5f, 0.5f, 0.5f);
			}
		}
        else
        {
            if (reward.day > daysCheckedIn)
            {
                _image.sprite = inactiveSprite;
            }
            else
            {
                _image.sprite = activeSprite;
            }

        }
		
		if (_text != null)
		{
			// This requires a LocalizationParamsManager on that Text.
			_text.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("DAY", reward.day.ToString());
		}
    }
}
