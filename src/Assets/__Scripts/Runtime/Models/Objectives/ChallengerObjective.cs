/*
 * Wraps an encounter as an objective whose progress is the current opponent stage measured against
 * the encounter's stage. Its template is built on the spot, with min and max both set to the
 * encounter stage and a shard reward for the encounter's opponent. The base constructor receives
 * no saved data, so it always rolls fresh loot and stamps new assignment times.
 */
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Models
{
    public class ChallengerObjective : Objective
    {
        public readonly Encounter encounter;

        /// <summary>
        /// Reward kind "Shard" falls through to the LootType parse in RollLoot. The amount is the
        /// encounter override when it is positive, otherwise the config fraction truncated to int.
        /// Story index -1 equals RANDOM_OBJECTIVE_STORY_INDEX.
        /// </summary>
        public ChallengerObjective(Encounter encounter) : base(
            new ObjectiveTemplate(
                "encounter", 
                encounter.EncounterStage, encounter.EncounterStage, 
                encounter.OpponentId,
                "Shard", encounter.OpponentId,
                encounter.ShardRewardAmountOverride > 0 ? encounter.ShardRewardAmountOverride : (int)ConfigManager.instance.ProgressionFragmentFraction),
            null, -1
        )
        {
            this.encounter = encounter;
        }

        public override bool showTrueReward
        {
            get
            {
                // Hide until at least at Callout stage
                return OpponentManager.instance.Stage >= encounter.CalloutStage;
            }
        }

        public override Dictionary<string, object> Save()
        {
            return null; // Challenger Objective is not saved, it's handled by Encounters
        }

        public override double GetCurrentAmount()
        {
            return OpponentManager.instance.Stage;
        }

        public override double GetAmount()
        {
            return encounter.EncounterStage;
        }

        public override string GetTarget()
        {
            return LocalizationManager.GetTermTranslation(TeammateManager.instance.TeammateForIdentifier(encounter.OpponentId).GetNameTerm());
        }

        /// <summary>
        /// Before the callout stage the text uses the no_challenger terms, in step with
        /// showTrueReward.
        /// </summary>
        protected override string GetLocalizationIdentifier()
        {
            if (OpponentManager.instance.Stage >= encounter.CalloutStage)
            {
                return "next_challenger";
            }
            else
            {
                return "no_challenger";
            }
        }
    }
}
