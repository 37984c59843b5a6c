/*
 * Tracks an item's lifetime inventory total against a target set above the total at creation. New
 * objectives record the current lifetime total as the start and add a rolled, rounded amount;
 * loaded ones restore both numbers. Inventory change events for the matching item re-read the
 * lifetime total and complete the objective once it reaches the target. The handler is then
 * removed.
 */
namespace IdleEngine.Models
{
    using System.Collections.Generic;
    using IdleEngine.Modules;

    public class InventoryObjective : Objective
    {
        private const string START_KEY = "start";
        private const string TARGET_KEY = "target";
        protected double _startValue;
        protected double _targetValue; // The target amount of the objective

        public InventoryObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
            : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                _startValue = InventoryManager.instance.LifetimeInventoryOfItem(template.specifier);
                // Math.Round rounds halves to even, so a roll of 2.5 adds 2 and a roll of 3.5 adds
                // 4.
                _targetValue = _startValue + System.Math.Round(template.RandomDelta(out _difficulty));
            }
            else
            {
                ObjectiveManager.Deserialize(saved, START_KEY, out _startValue);
                ObjectiveManager.Deserialize(saved, TARGET_KEY, out _targetValue);
            }

            InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
        }

        protected override void Complete()
        {
            base.Complete();
            InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
        }

        public override Dictionary<string, object> Save()
        {
            var serialized = base.Save();
            serialized.Add(START_KEY, _startValue);
            serialized.Add(TARGET_KEY, _targetValue);
            return serialized;
        }

        /// <summary>
        /// Uses the item identifier in the localization terms instead of the template type.
        /// </summary>
        protected override string GetLocalizationIdentifier()
        {
            return template.specifier;
        }

        /// <summary>
        /// Returns the absolute lifetime total, not the gain since start, so Progress is total
        /// divided by target. Example: start 100 and target 150 show about 0.67 at creation.
        /// </summary>
        public override double GetCurrentAmount()
        {
            return InventoryManager.instance.LifetimeInventoryOfItem(template.specifier);
        }

        public override double GetAmount()
        {
            return _targetValue;
        }

        public void OnInventoryChanged(string id, double value)
        {
            if (id == template.specifier && InventoryManager.instance.LifetimeInventoryOfItem(template.specifier) >= _targetValue)
                Complete();
        }
    }
}
