/*
 * Fills one prize row from a live event reward tier: the tier number and rank range go into
 * localized labels, and each reward entry gets one reward label with its currency sprite and
 * formatted amount.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PrizePanel : MonoBehaviour
{
    public Text titleLabel;
    public Text rankLabel;
    public Image backgroundImage;

    [SerializeField]
	private List<GameObject> rewardLabels;
	public IdleEngine.Models.LiveEventRewardTier rewardTier;

    private static string RANK_X = "Dialogs/LiveEvent/RankX";
    private static string RANK_X_to_Y = "Dialogs/LiveEvent/RankXToY";
    private static string PRIZE_REWARD_AMOUNT = "Dialogs/LiveEvent/PrizePanelRewardAmount";
    private static string AMOUNT = "AMOUNT";

    /// <summary>
    /// The tier and rank labels are set only when both label references exist. Equal min and max
    /// ranks use the single-rank term with RANK0. Otherwise the range term is used, for example
    /// RANK0 = 4 and RANK1 = 10.
    /// </summary>
    public void SetRewardTier(IdleEngine.Models.LiveEventRewardTier tier, int index)
    {
        this.rewardTier = tier;

		if (titleLabel != null && rankLabel != null) {
            titleLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("TIER", index.ToString(InventoryManager.instance.GetCultureInfo()));
            if (tier.minRank == tier.maxRank)
            {
                rankLabel.GetComponent<Localize>().SetTerm(RANK_X);
                rankLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("RANK0", tier.minRank.ToString(InventoryManager.instance.GetCultureInfo()));
            }
            else
            {
                rankLabel.GetComponent<Localize>().SetTerm(RANK_X_to_Y);
                rankLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("RANK0", tier.minRank.ToString(InventoryManager.instance.GetCultureInfo()));
                rankLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("RANK1", tier.maxRank.ToString(InventoryManager.instance.GetCultureInfo()));
            }
		}

        // Rewards fill labels in the dictionary's key order. Extra labels are hidden, and rewards
        // beyond the number of labels are not shown.
        var keys = new List<string>(this.rewardTier.rewards.Keys);
        for (int i = 0; i < this.rewardLabels.Count; i++)
        {
            var label = this.rewardLabels[i];
            if (i < keys.Count)
            {
                label.gameObject.SetActive(true);
                var key = keys[i];
                var amt = this.rewardTier.rewards[key];

                var sp = SpriteManager.instance.SpriteForCurrency(key, SpriteManager.SpriteSize.Large, amt);
                // When no sprite is found for the currency, the label keeps its previous sprite.
                if (sp != null)
                {
                    label.GetComponentInChildren<Image>().sprite = sp;
                }

                var amtLabel = label.GetComponentInChildren<Text>();
                amtLabel.GetComponent<Localize>().SetTerm(PRIZE_REWARD_AMOUNT);
                amtLabel.GetComponent<LocalizationParamsManager>().SetParameterValue(AMOUNT, InventoryManager.instance.FormatValueString(amt));
            }
            else
            {
                label.gameObject.SetActive(false);
            }
        }
    }
}
