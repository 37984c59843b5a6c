/*
 * Describes a staged opponent encounter: its opponent, callout and encounter stages, narrative
 * text for each outcome, a shard reward override, and HP and damage modifiers. GetText looks up
 * the localized text for a narrative type and falls back to the matching constructor description.
 * IsRepeat is the only property that outside code can set.
 */
using System;
using IdleEngine.Helpers;

namespace IdleEngine.Models
{
    public class Encounter
    {
        public Encounter(
            string identifier,
            string opponentId,
            int calloutStage,
            int encounterStage,
            string calloutDescription,
            string encounterDescription,
            string prestigeDescription,
            string winDescription,
            string lossDescription,
            bool isGeneric,
            int shardRewardAmt,
			double hpMod,
			double damageMod
        )
        {
            Identifier = identifier;
            OpponentId = opponentId;
            CalloutStage = calloutStage;
            EncounterStage = encounterStage;
            CalloutDescription = calloutDescription;
            EncounterDescription = encounterDescription;
            PrestigeDescription = prestigeDescription;
            WinDescription = winDescription;
            LoseDescription = lossDescription;
            IsGeneric = isGeneric;
            ShardRewardAmountOverride = shardRewardAmt;
			HPMod = hpMod;
			DamageMod = damageMod;
        }

        public string Identifier  {get; protected set; }
        public string OpponentId  {get; protected set; }
        public int CalloutStage   {get; protected set; }
        public int EncounterStage {get; protected set; }
        public string CalloutDescription {get; protected set; }
        public string EncounterDescription {get; protected set; }
        public string PrestigeDescription {get; protected set; }
        public string WinDescription {get; protected set; }
        public string LoseDescription {get; protected set; }
        public bool IsGeneric {get; protected set; }
        public bool IsRepeat {get; set; }
		public double HPMod {get; protected set;}
		public double DamageMod {get; protected set;}
		public int ShardRewardAmountOverride { get; protected set; }

		/// <summary>
		/// Recomputed on each access. For example, EncounterStage 49 is a boss when some circuit
		/// starts at stage 50.
		/// </summary>
		public bool IsCircuitBoss => Singleton<CircuitsManager>.instance.HasCircuitThatStartsAtStage (EncounterStage + 1);

		public string GetText(NarrativeType narrativeType)
		{
			// The enum member name is a path segment, giving terms such as
			// "Config/Encounters/Win/" plus the identifier, so renaming a member changes which
			// term is read.
			var text = I2.Loc.LocalizationManager.GetTermTranslation("Config/Encounters/" + narrativeType.ToString() + "/" + Identifier);
			if (string.IsNullOrEmpty(text))
			{
				// The fallback must not be null, because Replace is called on the result. Every
				// "{[STAGE]}" is then replaced with the formatted EncounterStage.
				text = GetDescriptionByType(narrativeType);
			}
			return text.Replace("{[STAGE]}", StringFormatter.FormatValueString(EncounterStage));
		}

		public string GetDescriptionByType(NarrativeType narrativeType)
		{
			switch (narrativeType)
			{
				case NarrativeType.Callout:
					return CalloutDescription;
				case NarrativeType.Encounter:
					return EncounterDescription;
				case NarrativeType.Loss:
					return LoseDescription;
				case NarrativeType.Prestige:
					return PrestigeDescription;
				case NarrativeType.Win:
					return WinDescription;
			}
            // Reached only for values outside the five named members, such as a cast integer.
            return null;
		}

		public enum NarrativeType
		{
			Encounter,
			Win,
			Loss,
			Callout,
			Prestige
		}
    }
}
