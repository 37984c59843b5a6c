/*
 * Asks one randomly picked unlocked teammate to reach a level above the level it had when the
 * objective was created. The teammate's identifier, start level and target level are saved, and on
 * load the teammate is looked up again by identifier. Each level-up event from TeammateManager
 * rechecks the chosen teammate's level and completes the objective when it reaches the target.
 */
namespace IdleEngine.Models
{
    using UnityEngine;
    using System.Collections.Generic;
    using System.Linq;
    using IdleEngine.Modules;

    public class LevelUpObjective : Objective
    {
        private const string TEAMMATE_KEY = "teammate";
        private const string START_KEY = "start";
        private const string TARGET_KEY = "target";
        private Teammate _teammate;
        private int _startLevel;
        private int _targetLevel;

        public LevelUpObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
            : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                var teammates = TeammateManager.instance.GetAllTeammates();
                teammates.RemoveAll(t => t.IsUnlocked() == false);
                // Random.Range with int arguments excludes the upper bound, so any unlocked
                // teammate can be picked. At least one unlocked teammate must exist, or the index
                // is out of range.
                _teammate = teammates[UnityEngine.Random.Range(0, teammates.Count)];
                _startLevel = _teammate.Level;
                float rand = (float)template.RandomDelta(out _difficulty);
                _targetLevel = _startLevel + Mathf.RoundToInt(rand);
            }
            else
            {
                string teammate;
                ObjectiveManager.Deserialize(saved, TEAMMATE_KEY, out teammate);
                _teammate = TeammateManager.instance.TeammateForIdentifier(teammate);
                ObjectiveManager.Deserialize(saved, START_KEY, out _startLevel);
                ObjectiveManager.Deserialize(saved, TARGET_KEY, out _targetLevel);
            }

            TeammateManager.instance.OnTeammateLeveledUp += OnTeammateLeveledUp;
        }

        protected override void Complete()
        {
            base.Complete();
            TeammateManager.instance.OnTeammateLeveledUp -= OnTeammateLeveledUp;
        }

        public override Dictionary<string, object> Save()
        {
            var serialized = base.Save();
            serialized.Add(TEAMMATE_KEY, _teammate.Identifier);
            serialized.Add(START_KEY, _startLevel);
            serialized.Add(TARGET_KEY, _targetLevel);
            return serialized;
        }

        public override double GetCurrentAmount()
        {
            // Progress compares the absolute level to the target. Example: start 10 with target 13
            // reads 10/13 at creation.
            return _teammate.Level;
        }

        public override double GetAmount()
        {
            return _targetLevel;
        }

        public override string GetTarget()
        {
            return I2.Loc.LocalizationManager.GetTermTranslation(_teammate.GetNameTerm());
        }

        public void OnTeammateLeveledUp(IAlliedCombatant teammate)
        {
            // Ignores which teammate leveled up and checks only the chosen one.
            if (_teammate.Level >= _targetLevel)
                Complete();
        }
    }
}
