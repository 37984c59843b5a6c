/*
 * Sets a damage target scaled by the summed team and player DPS estimates.
 */
namespace IdleEngine.Models
{
    using UnityEngine;
    using System.Collections.Generic;
    using IdleEngine.Modules;

    public class DealDamageObjective : RecordObjective
    {
        public DealDamageObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
            : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                double dps = CombatManager.instance.GetTeamDPS(true, true) + CombatManager.instance.GetPlayerEstimatedDPS(true, true);
                double rand = template.RandomDelta(out _difficulty);
                // Applies to new objectives only. Example: team DPS 200 plus player 50 with a roll
                // of 20 set the target 5000 above the start value.
                _targetValue = _startValue + dps * rand;
            }
        }
    }
}
