/*
 * Sets a fixed free-pack target above the start value, with no randomness.
 */
namespace IdleEngine.Models
{
    using System.Collections.Generic;
    using IdleEngine.Modules;
    using UnityEngine;

    public class FreePacksObjective : RecordObjective
    {
        public FreePacksObjective(ObjectiveTemplate template, int count, IDictionary<string, object> saved, int storyIndex)
            : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                // The count is clamped to the template bounds truncated to int. Example: count 7
                // with min 1 and max 5 adds 5.
                _targetValue = _startValue + Mathf.Clamp(count, (int)template.min, (int)template.max);
                _difficulty = DifficultyBucket.NoRandomness;
            }
        }
    }
}
