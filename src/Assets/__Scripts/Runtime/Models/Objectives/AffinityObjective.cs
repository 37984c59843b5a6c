/*
 * Tracks an objective that completes once enough affinity links exist inside the current team. A
 * new objective rolls its target count from the template range and rounds it. A loaded objective
 * reads the count back from the saved dictionary. It listens for team changes from CombatManager,
 * re-counts the links on each change and once at construction, and stops listening when completed.
 */
namespace IdleEngine.Models
{
    using UnityEngine;
    using System.Collections.Generic;
    using IdleEngine.Modules;

    public class AffinityObjective : Objective
    {
        private const string COUNT_KEY = "count";
        /// <summary>
        /// Whole number: new objectives round the rolled value with Mathf.RoundToInt, so a roll of
        /// 2.6 gives 3.
        /// </summary>
        private int _count; // The target amount of the objective

        public AffinityObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
            : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                float rand = (float)template.RandomDelta(out _difficulty);
                _count = Mathf.RoundToInt(rand);
            }
            else
            {
                ObjectiveManager.Deserialize(saved, COUNT_KEY, out _count);
            }

            // Subscribed before the first check, so an objective already satisfied at construction
            // runs Complete, and the unsubscribe in Complete removes this handler.
            CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;

            CheckCompletion();
        }

        protected override void Complete()
        {
            base.Complete();
            CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
        }

        public override Dictionary<string, object> Save()
        {
            var serialized = base.Save();
            serialized.Add(COUNT_KEY, _count);
            return serialized;
        }

        void CheckCompletion(IList<Teammate> teammates = null)
        {
            if (GetActiveAffinityCount(teammates) >= _count)
                Complete();
        }

        /// <summary>
        /// Counts every (teammate, affinity key) pair whose key equals the identifier of a teammate
        /// in the same list, so a mutual link counts twice. Example: on a team of A and B, A holds
        /// keys B and C and B holds key A; the result is 2. With no list passed, it asks
        /// CombatManager for the current team.
        /// </summary>
        int GetActiveAffinityCount(IList<Teammate> teammates = null)
        {
            if (teammates == null)
                teammates = CombatManager.instance.GetTeammates();

            int count = 0;

            for (int i = 0; i < teammates.Count; i++)
            {
                Teammate teammate = teammates[i];
                foreach (string key in teammate.Affinities.Keys)
                {
                    for (int o = 0; o < teammates.Count; o++)
                    {
                        if (key == teammates[o].Identifier)
                        {
                            count++;
                        }
                    }
                }
            }

            return count;
        }

        public void OnTeammatesChanged(IList<Teammate> teammates)
        {
            CheckCompletion(teammates);
        }

        public override double GetCurrentAmount()
        {
            return GetActiveAffinityCount();
        }

        public override double GetAmount()
        {
            return _count;
        }
    }
}
