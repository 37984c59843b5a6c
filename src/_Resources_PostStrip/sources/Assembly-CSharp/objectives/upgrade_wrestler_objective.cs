/*
 * Tracks a goal of raising teammate grades by some number of steps after the objective is created.
 * The step count is the sum, over unlocked teammates, of each grade above its minimum grade. It is
 * taken as the baseline on creation and compared with the target on each teammate upgrade event.
 * Complete removes the handler.
 */
using UnityEngine;
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    public class UpgradeWrestlerObjective : Objective
    {
        private const string START_KEY = "start";
        private const string TARGET_KEY = "target";

        private int _startValue;
        private int _targetValue;

        public UpgradeWrestlerObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex) : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                _startValue = GetUpgradeCount();
                // The random delta is cast to float and rounded to the nearest int before it is
                // added to the start.
                _targetValue = _startValue + Mathf.RoundToInt((float) template.RandomDelta(out _difficulty));
            } else {
                ObjectiveManager.Deserialize(saved, START_KEY, out _startValue);
                ObjectiveManager.Deserialize(saved, TARGET_KEY, out _targetValue);
            }

            // Subscribing first and checking second means a target already reached completes, and
            // unsubscribes, right away.
            TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgrade;
            CheckCompletion();
        }

        protected override void Complete()
        {
            base.Complete();
            TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgrade;
        }

		public override Dictionary<string, object> Save()
        {
            Dictionary<string, object> state = base.Save();
            state.Add(START_KEY, _startValue);
            state.Add(TARGET_KEY, _targetValue);
            return state;
        }

        private void CheckCompletion()
        {
            if (GetUpgradeCount() >= _targetValue)
                Complete();
        }

        /// <summary>
        /// Two unlocked teammates at grades 3 and 5 with minimum grades 1 and 2 give 2 + 3 = 5.
        /// Locked teammates add nothing.
        /// </summary>
        private int GetUpgradeCount()
        {
            List<Teammate> teammates = TeammateManager.instance.GetAllTeammates();
            int upgrades = 0;
            for (int i = 0; i < teammates.Count; i++)
                if(teammates[i].IsUnlocked())
                    upgrades += teammates[i].Grade - teammates[i].MinimumGrade;

			return upgrades;
        }

        /// <summary>
        /// The teammate argument is ignored, and the full count is recomputed.
        /// </summary>
        public void OnTeammateUpgrade(IAlliedCombatant teammate)
        {
            CheckCompletion();
        }

        protected override string GetLocalizationIdentifier()
        {
            return "upgrade_wrestler";
        }

        public override double GetCurrentAmount()
        {
            // Progress is steps gained since creation: a start of 5 and a current count of 7 give
            // 2.
            return GetUpgradeCount() - _startValue;
        }

        public override double GetAmount()
        {
            return _targetValue - _startValue;
        }
    }
}
