/*
 * Describes an objective kind: a type string, a numeric range for rolled targets, a specifier
 * naming what the objective is about, and the reward data. Objectives call RandomDelta to roll a
 * target and a difficulty bucket, and the base Objective calls RollLoot when created fresh. Only
 * type and specifier are saved, so a template rebuilt from a dictionary has a zero range and no
 * reward fields. Loaded objectives take their loot and targets from their own saved keys instead.
 */
namespace IdleEngine.Models
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using IdleEngine.Modules;

    /// <summary>
    /// Defines what is required to complete an <see ref="Objective"/>.
    /// Also provides helper methods for preforming certain actions on <see ref="Objective"/>.
    /// </summary>
    public class ObjectiveTemplate
    {
        /// <summary>
        /// One generator shared by all templates and used only by RandomDelta; rival reward amounts
        /// use UnityEngine.Random instead.
        /// </summary>
        private static readonly Random _random = new System.Random();

        private const string TYPE_KEY = "template_type";
        private const string SPECIFIER_KEY = "template_specifier";

        public string type;
        public double min;
        public double max;
        public string specifier;

        public string rewardKind;
        public string rewardIdentifier;
        public int rewardAmount;

        public ObjectiveTemplate(string type, double min, double max, string specifier, string rewardKind, string rewardIdentifier, int rewardAmount)
        {
            this.type = type;
            this.min = min;
            this.max = max;
            this.specifier = specifier;
            this.rewardKind = rewardKind;
            this.rewardIdentifier = rewardIdentifier;
            this.rewardAmount = rewardAmount;
        }

        /// <summary>
        /// success is false if either key is missing. The range and reward fields are zeroed
        /// because they are not part of the saved form.
        /// </summary>
        public ObjectiveTemplate(IDictionary<string, object> serialized, out bool success)
        {
            success = true;
            success &= ObjectiveManager.Deserialize(serialized, TYPE_KEY, out type);
            success &= ObjectiveManager.Deserialize(serialized, SPECIFIER_KEY, out specifier);

            min = 0;
            max = 0;
            rewardKind = null;
            rewardIdentifier = null;
            rewardAmount = 0;
        }

        /// <summary>
        /// Draws a uniform value in [min, max) and names the third of the range it fell in.
        /// Example: min 10, max 20 and a draw of 0.5 return 15 with Medium. When min equals max,
        /// the result is always min with NoRandomness.
        /// </summary>
        public double RandomDelta(out Objective.DifficultyBucket difficulty)
        {
            double random = _random.NextDouble();
            double increment = (double)1 / (double)3;

            if (min == max)
            {
                difficulty = Objective.DifficultyBucket.NoRandomness;
            }
            else
            {
                if (random < increment)
                {
                    difficulty = Objective.DifficultyBucket.Easy;
                }
                else if (random < 2*increment)
                {
                    difficulty = Objective.DifficultyBucket.Medium;
                }
                else
                {
                    difficulty = Objective.DifficultyBucket.Hard;
                }
            }

            return min + random * (max - min);
        }

        /// <summary>
        /// Compared after lowercasing rewardKind; any other kind is parsed as a LootType name
        /// exactly as written.
        /// </summary>
        private const string RIVAL_REWARD = "rivalshard";
        private const string PACK_REWARD = "pack";

        public Loot RollLoot()
        {
            if (rewardKind.ToLower() == RIVAL_REWARD)
            {
                var rival = RivalsManager.instance.CheckAndGetCurrentRival();
                // Stores the rolled amount back into rewardAmount, so the template keeps the last
                // rival roll.
                rewardAmount = RollRewardAmountForRival(rival);
                LootType kind = LootType.Shard;
                return new Loot(kind, rival.Identifier, rewardAmount);
            }
            else if (rewardKind.ToLower() == PACK_REWARD)
            {
                // Only one roll is made whatever rewardAmount is; a larger value only logs an
                // error.
                if (rewardAmount > 1)
                {
                    UnityEngine.Debug.LogErrorFormat("Data says to roll {0} loot on table {1}, but only 1 roll at a time is supported", rewardAmount, rewardIdentifier);
                }

                Loot[] loots = LootTableManager.instance.RollLoot(rewardIdentifier, 1, false);
                // Takes the first loot of that single roll.
                return loots[0];
            }
            else
            {
                LootType kind = (LootType)Enum.Parse(typeof(LootType), rewardKind);
                return new Loot(kind, rewardIdentifier, rewardAmount);
            }
        }

        /// <summary>
        /// Picks a reward from the list for the rival's minimum grade (1 to 6), weighted by the
        /// matching weights list. Example: weights [1, 3] with rewards [5, 10] total 4. A random
        /// value of 0.8 gives 3.2, which passes 1 but not 4, so 10 is returned. Any other grade
        /// uses empty lists and falls through to the logged fallback of 1.
        /// </summary>
        int RollRewardAmountForRival(IAlliedCombatant rival)
        {
            List<int> rewards;
            List<double> weights;
            switch (rival.MinimumGrade)
            {
                case 1:
                    rewards = ConfigManager.instance.RivalShardRewards.OneStarRewards;
                    weights = ConfigManager.instance.RivalShardRewards.OneStarWeights;
                    break;
                case 2:
                    rewards = ConfigManager.instance.RivalShardRewards.TwoStarRewards;
                    weights = ConfigManager.instance.RivalShardRewards.TwoStarWeights;
                    break;
                case 3:
                    rewards = ConfigManager.instance.RivalShardRewards.ThreeStarRewards;
                    weights = ConfigManager.instance.RivalShardRewards.ThreeStarWeights;
                    break;
                case 4:
                    rewards = ConfigManager.instance.RivalShardRewards.FourStarRewards;
                    weights = ConfigManager.instance.RivalShardRewards.FourStarWeights;
                    break;
                case 5:
                    rewards = ConfigManager.instance.RivalShardRewards.FiveStarRewards;
                    weights = ConfigManager.instance.RivalShardRewards.FiveStarWeights;
                    break;
                case 6:
                    rewards = ConfigManager.instance.RivalShardRewards.SixStarRewards;
                    weights = ConfigManager.instance.RivalShardRewards.SixStarWeights;
                    break;
                default:
                    EditorLog.LogError("Cannot grant Rival Objective reward for " + rival.MinimumGrade + " star Teammate.");
                    rewards = new List<int>();
                    weights = new List<double>();
                    break;
            }

            double weightOutOf = 0;
            for (int i = 0; i < weights.Count; i++)
            {
                weightOutOf += weights[i];
            }

            // Random.value can be exactly 1, so the pick can equal the total; the <= comparison
            // still matches it on the last entry.
            double randomPick = UnityEngine.Random.value * weightOutOf;
            double currentWeight = 0;
            for (int i = 0; i < weights.Count; i++)
            {
                currentWeight += weights[i];
                if (randomPick <= currentWeight)
                {
                    return rewards[i];
                }
            }

            EditorLog.LogError("Cannot grant Rival Objective reward for " + rival.MinimumGrade + " star Teammate.");
            return 1;
		}

		/// <summary>
		/// Writes only type and specifier into a new dictionary, which Objective.Save and its
		/// subclasses then extend.
		/// </summary>
		public virtual Dictionary<string, object> Save()
        {
            var serialized = new Dictionary<string, object>();
            serialized.Add(TYPE_KEY, type);
            serialized.Add(SPECIFIER_KEY, specifier);
            return serialized;
        }

        /// <summary>
        /// Returns a <see ref="string"/> representing this <see ref="ObjectiveTemplate"/>. 
        /// This string is useful only for debugging purposes as it may change at any time. Any logic that depends upon contents of this string will be broken.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Type {0}, specifier {1}", type, specifier);
        }
    }
}
