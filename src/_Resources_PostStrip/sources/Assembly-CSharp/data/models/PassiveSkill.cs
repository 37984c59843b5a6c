/*
 * Describes a skill that a teammate or the player can buy once grade and level requirements are
 * met. It carries a list of Boost rewards and a cost scaled by a global boost. Description merges
 * optional translated text with BoostManager descriptions, one line per reward.
 */
using IdleEngine.Modules;
using System;
using System.Collections.Generic;

namespace IdleEngine.Models
{
    public class PassiveSkill
    {
        private double _cost;

        private List<Boost> rewards = new List<Boost>();
        private const string DESCRIPTION_TERM = "Config/PassiveSkills/Description/{0}-{1}";

        public PassiveSkill(string teammateId, string localizationId, int gradeRequired, int levelRequired,
                double cost, List<Boost> rewards)
        {
            TeammateId = teammateId;
            LocalizationId = localizationId;
            GradeRequired = gradeRequired;
            LevelRequired = levelRequired;
            Cost = cost;
            this.rewards = rewards;
        }

        public string TeammateId { get; protected set; }
        public string LocalizationId { get; protected set; }
        public int GradeRequired { get; protected set; }
        public int LevelRequired { get; protected set; }
        public double Cost { get {
                // The boost is read on every get, so a stored cost of 100 with a constant of 0.2
                // returns 120. The id "player" selects the player constant; every other id selects
                // the teammate one.
                return _cost * (1d + BoostManager.instance.GetConstantValue((TeammateId == "player") ? "player_skill_cost" : "teammate_skill_cost")); } protected set { _cost = value; } }
        public bool Owned { get; set; }

        /// <summary>
        /// Returns a new list, so changes made by callers do not alter the stored reward list.
        /// </summary>
        public List<Boost> GetRewards() { return new List<Boost>(rewards); }

        public string Description(string trans = null)
        {
            var rewards = GetRewards();
            var descriptions = new List<string>();
            if (!string.IsNullOrEmpty(trans))
            {
                // Splits on newlines or {[BR]} and drops empty pieces. Lines beyond the reward
                // count are kept unchanged. With two lines and three rewards, the third reward is
                // described from an empty string.
                descriptions.AddRange(trans.Split(new string[] { Environment.NewLine, "{[BR]}" }, StringSplitOptions.RemoveEmptyEntries));
            }
            for (int i = 0; i < rewards.Count; i++)
            {
                if (i >= descriptions.Count)
                    descriptions.Add(string.Empty);

                descriptions[i] = BoostManager.instance.GetBoostDescription(rewards[i], descriptions[i]);
            }
            return string.Join(Environment.NewLine, descriptions.ToArray());
        }
    }
}
