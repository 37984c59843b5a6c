/*
 * Extends an objective template with an identifier and an optional start and end date. Only the
 * identifier is added to the saved form. A template loaded through the dictionary constructor
 * therefore has null dates.
 */
using System.Collections.Generic;

namespace IdleEngine.Models
{
    using System;
    using IdleEngine.Modules;

    public class IncentivizedObjectiveTemplate : ObjectiveTemplate
    {
        public DateTime? startDate;
        public DateTime? endDate;
        public string identifier;
        
        public const string IDENTIFIER_KEY = "inc_template_identifier";

        public IncentivizedObjectiveTemplate(string type, double min, double max, string specifier, string rewardKind,
            string rewardIdentifier, int rewardAmount, string identifier, DateTime? startDate, DateTime? endDate)
            : base (type, min, max, specifier, rewardKind, rewardIdentifier, rewardAmount)
        {
            this.startDate = startDate;
            this.endDate = endDate;
            this.identifier = identifier;
        }

        public IncentivizedObjectiveTemplate(IDictionary<string, object> serialized, out bool success)
            : base(serialized, out success)
        {
            // Loading succeeds only if the base type key, the base specifier key and this
            // identifier are all present.
            success &= ObjectiveManager.Deserialize(serialized, IDENTIFIER_KEY, out identifier);
        }

        public override Dictionary<string, object> Save()
        {
            var serialized = base.Save();
            // Uses indexer assignment, so an existing key is overwritten instead of raising an
            // exception.
            serialized[IDENTIFIER_KEY] = identifier;
            return serialized;
        }
    }
}
