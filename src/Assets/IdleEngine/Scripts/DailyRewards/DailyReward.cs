/*
 * Represents one possible daily reward built from a Boost, classifying it into a RewardType as
 * soon as it is constructed and turning it into localized text for display. The type is decided
 * once from the boost's Constant and Category, and DisplayText then branches on that stored type
 * to choose a translation term and fill its placeholders.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;

public class DailyReward {
	public enum RewardType{
        Unknown=0,
        Cash=1,
        Gold=2,
        Shard=3,
        Card=4,
    } 

    public Boost boost;

    protected string displayName;

	public int day;

    public RewardType rewardType;

    public bool majorReward;

    /// <summary>
    /// SetType runs here, so rewardType is settled before any caller reads it; a later change to
    /// boost would need SetType to be called again.
    /// </summary>
    public DailyReward(Boost boost, bool major = false){
    	this.boost = boost;
        this.majorReward = major;
        SetType();
    }

    /// <summary>
    /// Any constant with the loot_drop- prefix is a Shard if the constant contains "shard" or the
    /// category is "shard", and a Card otherwise. For example, "loot_drop-rare" with category
    /// "shard" is a Shard. Only the exact constants "gold" and "cash" map to Gold and Cash, and
    /// everything else is Unknown.
    /// </summary>
    public void SetType(){
        if(boost.Constant.StartsWith("loot_drop-")){
            String rewardName = boost.Constant;
            if(rewardName.Contains("shard") || boost.Category == "shard"){
                rewardType = RewardType.Shard;
            }
            else{
                rewardType = RewardType.Card;
            }
        }
        else if(boost.Constant == "gold"){
            rewardType = RewardType.Gold;
        }
        else if(boost.Constant == "cash"){
            rewardType = RewardType.Cash;
        }
        else{
            rewardType = RewardType.Unknown;
        }
    }

    public String DisplayText(){
        String displayText = String.Empty;
    	if(rewardType == RewardType.Card){
    		// Removing the prefix leaves the pack name, which becomes the suffix of the
    		// localization term. If that term has no translation, the {[TYPE]} placeholder is
    		// filled with an empty string.
    		String cardName = boost.Constant.Replace("loot_drop-",String.Empty);
    		String cardDisplayType;
            // The cast truncates, so an effective amount of 2.9 is shown as 2. That truncated
            // value also picks the singular or plural term.
            int amount = (int)(boost.EffectiveAmount());
            string cardLocalKey = "Config/Packages/Name/card_pack."+cardName;
            if(!LocalizationManager.TryGetTermTranslation(cardLocalKey, out cardDisplayType))
            {
                cardDisplayType = string.Empty;
            }
            string localKey;
            if(amount > 1){
                localKey = LocalizationManager.GetTermTranslation("Dialogs/DailyRewards/GainedCards");
            }
            else{
                localKey = LocalizationManager.GetTermTranslation("Dialogs/DailyRewards/GainedCard");
            }
            localKey = localKey.Replace("{[AMOUNT]}", amount.ToString());
            localKey = localKey.Replace("{[TYPE]}", cardDisplayType);
            displayText = localKey;
        }else if(rewardType == RewardType.Shard){
        	string shardName = boost.Constant.Replace("loot_drop-",String.Empty);
            int amount = (int)(boost.EffectiveAmount());
            List<Loot> aloot=Singleton<LootTableManager>.instance.FeaturedLoot(shardName,1);
            // The boost amount is replaced by the quantity of the first featured loot entry for
            // this shard name, so the text shows that quantity instead.
            amount = aloot[0].quantity;
            string localKey;
            if(amount > 1){
                localKey = LocalizationManager.GetTermTranslation("Dialogs/DailyRewards/GainedShards");
            }
            else{
                localKey = LocalizationManager.GetTermTranslation("Dialogs/DailyRewards/GainedShard");
            }
            localKey = localKey.Replace("{[AMOUNT]}", amount.ToString());
            displayText = localKey;
        }else if(rewardType == RewardType.Cash){
            displayText = LocalizationManager.GetTermTranslation("Dialogs/DailyRewards/GainedCash");
            displayText = displayText.Replace("{[AMOUNT]}", StringFormatter.FormatValueString(boost.EffectiveAmount()));
        }else if(rewardType == RewardType.Gold){
            displayText = LocalizationManager.GetTermTranslation("Dialogs/DailyRewards/GainedGold");
            displayText = displayText.Replace("{[AMOUNT]}", StringFormatter.FormatValueString(boost.EffectiveAmount()));
        }else{
            // Unknown rewards have no translation term, so they show only a plus sign followed by
            // the formatted amount.
            displayText = "+" + StringFormatter.FormatValueString(boost.EffectiveAmount());
        }
        return displayText;
    }
}
