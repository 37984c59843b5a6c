/*
 * Links a source teammate to a target teammate through a boost; the name term is built from both
 * identifiers and the description is delegated to BoostManager.
 */
using IdleEngine.Modules;
using I2.Loc;
using System;

namespace IdleEngine.Models
{
    public class Affinity
    {
        /// <summary>
        /// Source then target identifier, so source "a" and target "b" give
        /// "Config/Affinities/Name/a-b".
        /// </summary>
        const string NAME_TERM = "Config/Affinities/Name/{0}-{1}";
        const string DESCRIPTION_TERM = "Config/Affinities/Description/{0}-{1}";

        public Affinity(Teammate sourceTeammate, Teammate targetTeammate, Boost boost)
        {
            this.SourceTeammate = sourceTeammate;
            this.TargetTeammate = targetTeammate;
            this.Boost = boost;
        }

        public Teammate SourceTeammate { get; protected set; }

        public Teammate TargetTeammate { get; protected set; }

        public Boost Boost { get; protected set; }

        public string GetNameTerm()
        {
            return String.Format(NAME_TERM, SourceTeammate.Identifier, TargetTeammate.Identifier);
        }

        public string Description(string trans = null)
        {
            return BoostManager.instance.GetBoostDescription(Boost, trans);
        }
    }
}
