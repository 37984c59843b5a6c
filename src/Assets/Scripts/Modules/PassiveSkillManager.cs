/*
 * Loads passive skills from the "passive_skills" CSV, groups them into one list per teammate
 * identifier in file row order, and tracks which ones are owned. Saving stores, for each teammate,
 * only the LevelRequired of the last skill in an unbroken run of owned skills from the start of
 * the list. Loading marks every skill up to that level as owned, so ownership is treated as a
 * prefix of each list. Unlocking a skill charges coins, runs its reward boosts and raises
 * OnPassiveSkillUnlocked. LoadData has to finish before Start, the save hooks or the lookups run,
 * because they read the dictionary it builds.
 */
using IdleEngine.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;

namespace IdleEngine.Modules
{
	public class PassiveSkillManager : Singleton<PassiveSkillManager>, ICSVLoadingManager
	{
		/// <summary>
		/// Keyed by teammate identifier, with "player" for the player's own skills. Each list keeps
		/// CSV row order, and FindPassiveSkill and the save and load code treat that order as the
		/// unlock order.
		/// </summary>
		private Dictionary<string, List<PassiveSkill>> passiveSkills;

		public PassiveSkillManager() { }

		protected override void Awake()
		{
			base.Awake();
		}

		public IEnumerator LoadData()
		{
			yield return LoadPassiveSkills();
		}


		/// <summary>
		/// Runs in the editor only. It flags keys that TeammateManager does not know, and creates
		/// the builder lazily so nothing is logged when every key matches.
		/// </summary>
		void Start()
		{
			if(Application.isEditor)
			{
				StringBuilder addSpacer = null;
				foreach(var teammate in passiveSkills.Keys)
				{
					// Skip the player passive skill check, no player passive skills will exist
					if(teammate == "player")
					{
						continue;
					}
					if(Singleton<TeammateManager>.instance.TeammateForIdentifier(teammate) == null)
					{
						if(addSpacer == null)
						{
							addSpacer = new StringBuilder();
							addSpacer.AppendFormat("<size=18><color=red><b>INVALID PASSIVE SKILLS FOUND:</b></color></size>");
						}
						addSpacer.AppendFormat("\tTeammate: {0}", teammate);
					}
				}
				if(addSpacer != null)
				{
					EditorLog.LogWarning(addSpacer.ToString());
				}

			}
		}

		public void AttachSaveListeners()
		{
			Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
			Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		}

		/// <summary>
		/// Example: a saved value of {"a": 20} and skills needing levels 10, 20 and 30 marks the
		/// first two as owned and stops at 30. Flags are only ever set to true here, and teammates
		/// missing from the save keep whatever Owned values they already had.
		/// </summary>
		public void LoadFromSaveState(ISaveState saveState)
		{
			var unlockedPassives = saveState.ValueOrDefault<Dictionary<string, double>>("passives", null, "teammate_data");
			if(unlockedPassives == null || unlockedPassives.Count == 0)
			{
				return;
			}
			// Assume everything's locked at first, and set it to unlocked as needed
			var passiveKeys = new List<string>(passiveSkills.Keys);
			for(int i = 0; i < passiveKeys.Count; i++)
			{
				var key = passiveKeys[i];
				var skills = passiveSkills[key];
				double unlockedLevel = 0;
				// Make sure this teammate had any passive skills to unlock
				if(!unlockedPassives.TryGetValue(key, out unlockedLevel))
				{
					continue;
				}
				for(int j = 0; j < skills.Count; j++)
				{
					var skill = skills[j];
					// Skip this one since it wasn't unlocked, and subsequent skills will be locked
					if(skill.LevelRequired > unlockedLevel)
					{
						break;
					}
					skill.Owned = true;
				}
			}
		}

		/// <summary>
		/// Example: skills at levels 10 (owned), 20 (owned) and 30 (not owned) save 20. A teammate
		/// whose first skill is unowned, or needs level 0, is left out of the saved dictionary.
		/// </summary>
		public void SaveToSaveState(ISaveState saveState)
		{

			var unlockedPassives = new Dictionary<string, int>();
			var passiveKeys = new List<string>(passiveSkills.Keys);
			for(int i = 0; i < passiveKeys.Count; i++)
			{
				var key = passiveKeys[i];
				var skills = passiveSkills[key];

				int greatestUnlockedLevel = 0;
				for(int j = 0; j < skills.Count; j++)
				{
					var skill = skills[j];
					if(!skill.Owned)
					{
						break;
					}
					greatestUnlockedLevel = skill.LevelRequired;
				}

				if(greatestUnlockedLevel > 0)
				{
					unlockedPassives[key] = greatestUnlockedLevel;
				}
			}
			saveState.SetValue("passives", unlockedPassives, "teammate_data");
		}

		/// <summary>
		/// Clears Owned on every skill for every teammate. The full flag does not change what this
		/// does.
		/// </summary>
		public void Reset(bool full = false)
		{
			var passiveKeys = new List<string>(passiveSkills.Keys);
			for(int i = 0; i < passiveKeys.Count; i++)
			{
				var key = passiveKeys[i];
				var skills = passiveSkills[key];

				for(int j = 0; j < skills.Count; j++)
				{
					var skill = skills[j];
					skill.Owned = false;
				}
			}
		}


		/// <summary>
		/// Each CSV row becomes one PassiveSkill appended to its teammate's list. int.Parse and
		/// double.Parse throw if a required column is empty or malformed.
		/// </summary>
		IEnumerator LoadPassiveSkills()
		{
			passiveSkills = new Dictionary<string, List<PassiveSkill>>();

			yield return CSVLoader.ReadCSVFromFileRoutine("passive_skills",
				delegate(Dictionary<string, string> lineDict)
				{
					// Create some boosts first
					var boosts = new List<Boost>();
					{
						int boostIndex = 0;
						string constant;
						// Boost columns are read as boost0., boost1. and so on. Reading stops at
						// the first index whose constant column is missing or empty, so a gap ends
						// the list.
						while(lineDict.TryGetValue(string.Format("boost{0}.constant", boostIndex), out constant) && !string.IsNullOrEmpty(constant))
						{
							boosts.Add(Boost.FromCSVDict(lineDict, string.Format("boost{0}.", boostIndex)));
							boostIndex++;
						}
					}

					var skill = new PassiveSkill(
						lineDict["teammate_identifier"],
						lineDict["localization_id"],
						int.Parse(lineDict["grade_required"]),
						int.Parse(lineDict["level_required"]),
						double.Parse(lineDict["cost"], CultureInfo.InvariantCulture),
						boosts
					);

					List<PassiveSkill> skillsForTeammate;
					if(!passiveSkills.TryGetValue(skill.TeammateId, out skillsForTeammate))
					{
						skillsForTeammate = new List<PassiveSkill>();
						passiveSkills[skill.TeammateId] = skillsForTeammate;
					}
					skillsForTeammate.Add(skill);

				}
			);
		}

		/// <summary>
		/// Deducts Cost and marks the skill owned as given. Any affordability or already-owned
		/// check belongs to the caller.
		/// </summary>
		public void UnlockPassiveSkill(PassiveSkill passiveSkill)
		{
			Singleton<InventoryManager>.instance.ChangeCoins(-passiveSkill.Cost);
			passiveSkill.Owned = true;

			var rewards = passiveSkill.GetRewards();
			for(int r = 0; r < rewards.Count; r++)
			{
				Singleton<BoostManager>.instance.RunBoost(rewards[r]);
			}

			Singleton<AchievementManager>.instance.UpdateRecord("passive_skills_unlocked", 1);

			if(OnPassiveSkillUnlocked != null)
			{
				OnPassiveSkillUnlocked(passiveSkill);
			}
		}

		/// <summary>
		/// Runs or cancels rewards for owned skills, and also for skills whose LevelRequired is at
		/// most forceLevel. With the default of -1 only owned skills count. An identifier with no
		/// skills throws KeyNotFoundException.
		/// </summary>
		public void SetPassiveSkillsFor(string identifier, bool enabled, int forceLevel = -1)
		{
			List<PassiveSkill> passives = passiveSkills[identifier];
			for(int p = 0; p < passives.Count; p++)
			{
				var passive = passives[p];
				if(passive.Owned || passive.LevelRequired <= forceLevel)
				{
					var rewards = passive.GetRewards();
					for(int r = 0; r < rewards.Count; r++)
					{
						if(enabled)
						{
							Singleton<BoostManager>.instance.RunBoost(rewards[r]);
						}
						else
						{
							Singleton<BoostManager>.instance.CancelBoost(rewards[r]);
						}
					}
				}
			}
		}

		public PassiveSkill NextPassiveSkillForTeammate(Teammate teammate)
		{
			return FindPassiveSkill(teammate.Identifier, teammate.Level, teammate.Grade, true);
		}

		public PassiveSkill NextPassiveSkillForPlayer()
		{
			Player player = Singleton<PlayerManager>.instance.Player;
			return FindPassiveSkill("player", player.Level, 0, true);
		}

		public PassiveSkill MostRecentPassiveSkillForTeammate(Teammate teammate)
		{
			return FindPassiveSkill(teammate.Identifier, teammate.Level, teammate.Grade, false);
		}

		public PassiveSkill MostRecentPassiveSkillForPlayer()
		{
			Player player = Singleton<PlayerManager>.instance.Player;
			return FindPassiveSkill("player", player.Level, 0, false);
		}

		/// <summary>
		/// Wraps the live list read-only, so later Owned changes show through it. An unknown
		/// identifier throws.
		/// </summary>
		public IList<PassiveSkill> GetAllSkillsForTeammate(IAlliedCombatant teammate)
		{
			return passiveSkills[teammate.Identifier].AsReadOnly();
		}

		/// <summary>
		/// A skill counts as reached when it is owned and the grade and level both meet its
		/// requirements. With next set, this returns the first unreached skill, or null when all
		/// are reached. Otherwise it returns the last reached skill before the first gap. Example:
		/// skills at 10 and 20 owned, 30 not, level 25 gives 30 for next and 20 for most recent.
		/// Player lookups pass grade 0.
		/// </summary>
		private PassiveSkill FindPassiveSkill(string identifier, int level, int grade, bool next)
		{
			List<PassiveSkill> passivesForTeammate;
			if(!passiveSkills.TryGetValue(identifier, out passivesForTeammate))
			{
				return null;
			}

			PassiveSkill returnThis = null;

			for(int i = 0; i < passivesForTeammate.Count; i++)
			{
				var skill = passivesForTeammate[i];
				if(!skill.Owned || grade < skill.GradeRequired || level < skill.LevelRequired)
				{
					if(next)
					{
						return skill;
					}
					else
					{
						return returnThis;
					}
				}
				returnThis = skill;
			}
			return next ? null : returnThis;
		}

		/// <summary>
		/// Unlike FindPassiveSkill, this does not stop at the first unmet skill. It collects every
		/// unowned skill whose grade and level requirements are met.
		/// </summary>
		private List<PassiveSkill> UnownedSkillsUpToLevel(Teammate teammate, int level)
		{
			List<PassiveSkill> unowned = new List<PassiveSkill>();
			List<PassiveSkill> passivesForTeammate;
			if(!passiveSkills.TryGetValue(teammate.Identifier, out passivesForTeammate))
			{
				return unowned;
			}
			for(int i = 0; i < passivesForTeammate.Count; i++)
			{
				var skill = passivesForTeammate[i];
				if(!skill.Owned && teammate.Grade >= skill.GradeRequired && level >= skill.LevelRequired)
				{
					unowned.Add(skill);
				}
			}
			return unowned;
		}

		/// <summary>
		/// Sums Cost over the skills UnownedSkillsUpToLevel returns, giving 0 when the teammate has
		/// none.
		/// </summary>
		public double TotalCostUpToLevel(Teammate teammate, int level)
		{
			var notOwned = UnownedSkillsUpToLevel(teammate, level);
			double cost = 0;
			for(int i = 0; i < notOwned.Count; i++)
			{
				var passive = notOwned[i];
				cost += passive.Cost;
			}
			return cost;
		}

		/// <summary>
		/// Marks the skills as owned without charging coins, running boosts or raising
		/// OnPassiveSkillUnlocked.
		/// </summary>
		public void UnlockSkillsUpToCurrentLevel(Teammate teammate)
		{
			var notOwned = UnownedSkillsUpToLevel(teammate, teammate.Level);
			for(int i = 0; i < notOwned.Count; i++)
			{
				var passive = notOwned[i];
				passive.Owned = true;
			}
		}

		public Action<PassiveSkill> OnPassiveSkillUnlocked;
	}
}
