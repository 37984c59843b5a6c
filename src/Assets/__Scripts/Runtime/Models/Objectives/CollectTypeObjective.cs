/*
 * Completes when the number of unlocked teammates of one combatant type, named by the template
 * specifier, reaches a rolled count. The count is rounded from the template range for new
 * objectives or read back from save. Unlock events from TeammateManager trigger a recount only
 * when the unlocked teammate has that type. The handler is removed on completion.
 */
namespace IdleEngine.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using IdleEngine.Modules;
    using UnityEngine;

    public class CollectTypeObjective : Objective
    {
        private int _count;
        private string COUNT_KEY = "count";

        public CollectTypeObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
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

            // Subscribed before the initial check, so an immediate completion can unsubscribe it.
            TeammateManager.instance.OnTeammateUnlocked += OnTeammateUnlocked;

            CheckCompletion();
        }

        protected override void Complete()
        {
            base.Complete();
            TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUnlocked;
        }

        public override Dictionary<string, object> Save()
        {
            var serialized = base.Save();
            serialized.Add(COUNT_KEY, _count);
            return serialized;
        }

        private void CheckCompletion()
        {
            if (GetUnlockedCount() >= this._count)
                Complete();
        }

        /// <summary>
        /// Recounts across all teammates each time instead of keeping a running total. Progress is
        /// therefore absolute, and teammates of the type that are already unlocked count toward the
        /// goal at once.
        /// </summary>
        int GetUnlockedCount()
        {
            List<Teammate> allteammates = TeammateManager.instance.GetAllTeammates();
            int count = allteammates.Count(t => t.IsUnlocked() && t.CombatantTypeId == this.template.specifier);
            return count;
        }

        public void OnTeammateUnlocked(IAlliedCombatant teammate)
        {
            var type = teammate.GetCombatantType();
            if (type.Identifier == this.template.specifier)
                CheckCompletion();
        }

        public override double GetCurrentAmount()
        {
            return GetUnlockedCount();
        }

        public override double GetAmount()
        {
            return _count;
        }

        public override string GetTarget()
        {
            // Looks up the combatant type by specifier and returns its translated name for
            // display.
            return I2.Loc.LocalizationManager.GetTermTranslation(ConfigManager.instance.GetCombatentTypeById(this.template.specifier).GetNameTerm());
        }
    }
}
