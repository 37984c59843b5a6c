/*
 * Ties an objective to beating the current rival teammate at a given stage. A new objective takes
 * the rival from RivalsManager; a restored one looks it up by its saved identifier. Both then
 * register with OpponentManager, passing the encounter level, which is -1 until it is set through
 * UpdateLevel or restored. Progress compares the current opponent stage with that level. When a
 * knockout leaves the stage above it, the objective completes and claims its reward at once.
 */
using System.Collections.Generic;
using IdleEngine.Modules;
using I2.Loc;

namespace IdleEngine.Models
{
    public class RivalEncounterObjective : Objective
    {
        private const string LOC_DESC_TERM = "Config/Objectives/Description/rival_encounter";
        private const string ID_TERM = "rival_encounter";
        private const string TEAMMATE_KEY = "teammate";
        private const string LEVEL_KEY = "level";

        public readonly Teammate rival;

        /// <summary>
        /// -1 means no level has been stored yet. GetAmount reports this value as the goal.
        /// </summary>
        private int encounterLevel = -1;

        public RivalEncounterObjective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex) : base(template, saved, storyIndex)
        {
            if (saved == null)
            {
                rival = (Teammate)RivalsManager.instance.CheckAndGetCurrentRival();
                // New objectives pass -1 here; restored ones pass their saved level.
                OpponentManager.instance.CheckRegisterAndUpdateRivalEncounter(this, encounterLevel);
            } else {
                string teammateId;
                ObjectiveManager.Deserialize(saved, TEAMMATE_KEY, out teammateId);
                rival = TeammateManager.instance.TeammateForIdentifier(teammateId);
                ObjectiveManager.Deserialize(saved, LEVEL_KEY, out encounterLevel);
                OpponentManager.instance.CheckRegisterAndUpdateRivalEncounter(this, encounterLevel);
            }

            OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        }

        protected override void Complete()
        {
            base.Complete();
            OpponentManager.instance.DeregisterRivalEncounter(this);
        }

        public override Dictionary<string, object> Save()
        {
            Dictionary<string, object> state = base.Save();
            // Saves only the rival's identifier and the level, which is all the constructor's
            // restore path reads.
            state.Add(TEAMMATE_KEY, rival.Identifier);
            state.Add(LEVEL_KEY, encounterLevel);
            return state;
        }

        public override double GetCurrentAmount()
        {
            // Progress is the current stage itself, not a count since creation.
            return OpponentManager.instance.Stage;
        }

        public override double GetAmount()
        {
            return encounterLevel;
        }

        public override string GetTarget()
        {
            return LocalizationManager.GetTermTranslation(rival.GetNameTerm());
        }

        protected override string GetLocalizationIdentifier()
        {
            return ID_TERM;
        }

        internal void UpdateLevel(int level)
        {
            encounterLevel = level;
        }

        internal void OnOpponentKnockedOut(Opponent opponent, double reward)
        {
            /* Only complete if we have cleared the stage,
               otherwise we'll complete when the retreat the current stage and move to next */
            if(!completed && OpponentManager.instance.Stage > encounterLevel)
            {
                // The !completed guard keeps repeated knockouts from completing it twice. With an
                // encounter level of 10, the first knockout while at stage 11 completes it.
                Complete();
                // completed is read again after Complete, so the reward flag and Claim run only
                // when completion took effect.
                if(completed)
                {
                    // Flag the reward and claim it immediately.
                    RevealCardDialog.RivalDefeatedReward = true;
                    Claim();
                }
            }
        }
    }
}
