/*
 * Retargets an inventory objective at an amount scaled by the current knockout reward.
 */
namespace IdleEngine.Models
{
    using UnityEngine;
    using System.Collections.Generic;
    using IdleEngine.Modules;

    public class CollectCashObjective : InventoryObjective
    {
        public CollectCashObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
            : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                double reward = OpponentManager.instance.RewardForKnockout();
                double rand = template.RandomDelta(out _difficulty);
                // Replaces the base class's target and difficulty with a second roll, and this
                // target is not rounded. Example: reward 500 and a roll of 2.5 give start + 1250.
                _targetValue = _startValue + reward * rand;
            }
        }
    }
}
