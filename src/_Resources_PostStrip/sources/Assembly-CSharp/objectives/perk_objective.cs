/*
 * Tracks how many perk levels the player gains after the objective is created. A new objective
 * records the current total perk levels as its start and sets the target to that start plus a
 * rounded random delta. A restored objective reads both values from the saved dictionary. It then
 * subscribes to perk level-ups and completes once the total reaches the target, unsubscribing at
 * that point.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    public class PerkObjective : Objective
    {
        private const string START_KEY = "start";
        private const string TARGET_KEY = "target";

        private int _startValue;
        private int _targetValue;

        public PerkObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex) : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                _startValue = PerkManager.instance.GetTotalPerkLevels();
                // The delta is rounded before it is added. For example, start 12 and delta 3.6
                // give target 16. RandomDelta also fills _difficulty through its out parameter.
                _targetValue = _startValue + (int)Math.Round(template.RandomDelta(out _difficulty));
            } else {
                ObjectiveManager.Deserialize(saved, START_KEY, out _startValue);
                ObjectiveManager.Deserialize(saved, TARGET_KEY, out _targetValue);
            }

            PerkManager.instance.OnPerkLeveledUp += OnPerkLeveledUp;
            OnPerkLeveledUp(null); // Check once on creation in case the perk was already leveled up or game is continuing.
        }

        protected override void Complete()
        {
            base.Complete();
            // Unsubscribing stops later level-ups from calling Complete again.
            PerkManager.instance.OnPerkLeveledUp -= OnPerkLeveledUp;
        }

        public override Dictionary<string, object> Save()
        {
            Dictionary<string, object> state = base.Save();
            state.Add(START_KEY, _startValue);
            state.Add(TARGET_KEY, _targetValue);
            return state;
        }

        protected override string GetLocalizationIdentifier()
        {
            return "perks_upgraded";
        }

        public override double GetCurrentAmount()
        {
            // Progress is measured from the start snapshot. With start 12, target 16 and 14 levels
            // now, this returns 2 of the 4 that GetAmount reports.
            return PerkManager.instance.GetTotalPerkLevels() - _startValue;
        }

        public override double GetAmount()
        {
            return _targetValue - _startValue;
        }

        public virtual void OnPerkLeveledUp(Perk perk)
        {
            // Only absolute totals are compared and the perk argument is never read, which is why
            // the constructor can pass null.
            if (PerkManager.instance.GetTotalPerkLevels() >= _targetValue)
                Complete();
        }
    }
}
