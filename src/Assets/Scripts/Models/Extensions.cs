/*
 * Extension methods on IAlliedCombatant that score combat power and pick the next purchase. The
 * speculative CalculatePower temporarily applies a level, grade and fragment count to a teammate,
 * and its team slot too when boosts apply, through ApplySpeculative. It then computes power and
 * restores everything with UnApplySpeculative, which must receive the list ApplySpeculative
 * returned. For a Player only the level is swapped. CanBuy and NextPurchase prefer an unlocked
 * passive skill over a level upgrade.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Modules;

namespace IdleEngine.Models {
	public static class IAlliedCombatantExtensions {
		public enum Buyable {
			Nothing,
			PassiveSkill,
			Level
		}
		
		/// <summary>
		/// A Player ignores grade and fragments, and any other combatant type ignores all three
		/// values and simply returns its current power.
		/// </summary>
		public static double CalculatePower(this IAlliedCombatant combatant, int level, int grade, int fragments, bool applyBoosts = true, bool applyFinite = true, int slot = -1)
		{
			int prevLevel = combatant.Level;
			int prevGrade = combatant.Grade;
			int prevFragments = 0;
			
			if(combatant is Teammate)
			{
				Teammate teammate = combatant as Teammate;
				List<Teammate> originalTeam = null;
				prevFragments = teammate.Fragments;
				originalTeam = teammate.ApplySpeculative(level, grade, fragments, applyBoosts, applyFinite, slot);
				double retValue = combatant.CalculatePower(applyBoosts, applyFinite);
				teammate.UnApplySpeculative(originalTeam, prevLevel, prevGrade, prevFragments, applyBoosts, applyFinite);
				return retValue;
			}
			else if(combatant is Player)
			{
				Player player = combatant as Player;
				player.SetLevel(level);
				double retValue = combatant.CalculatePower(applyBoosts, applyFinite);
				player.SetLevel(prevLevel);
				return retValue;
			}
			return combatant.CalculatePower(applyBoosts, applyFinite);
		}
		
		/// <summary>
		/// The combatant must be a Teammate, because it is cast and used without a null check.
		/// Returns null when boosts are off or the teammate is already on the team, meaning there
		/// is no team to restore. With a slot, only that slot is replaced, and the returned list
		/// holds its previous occupant, if there was one. With no slot, every slot is cleared from
		/// last to first and the teammate goes into slot 0.
		/// </summary>
		public static List<Teammate> ApplySpeculative(this IAlliedCombatant combatant, int level, int grade, int fragments, bool applyBoosts = true, bool applyFinite = true, int slot = -1)
		{
			Teammate teammate = combatant as Teammate;
			teammate.SetTempState(level, grade, fragments);
			if(!applyBoosts)
				return null;
			
			
			List<Teammate> originalTeam = null;
			
			List<Teammate> originalTeammates = CombatManager.instance.GetTeammates();
			if(originalTeammates.Contains(teammate)){
				//This guy already with us
				return originalTeam;
			}
			
			if(slot >= 0)
			{
				originalTeam = new List<Teammate>();
				Teammate oldTeammate = CombatManager.instance.GetTeammate(slot);
				if(oldTeammate != null) originalTeam.Add(oldTeammate);
				CombatManager.instance.HireTeammate(teammate, slot, false, true);
			}
			else
			{
				originalTeam = originalTeammates;
				for(int i = originalTeam.Count - 1; i >= 0; --i)
				{
					CombatManager.instance.HireTeammate(null, i, false, true);
				}
				CombatManager.instance.HireTeammate(teammate, 0, false, true);	
			}
			return originalTeam;
		}
		
		/// <summary>
		/// A list of exactly one entry goes back into the teammate's current slot. Otherwise that
		/// slot is cleared and each previous teammate is rehired at its list index, so an empty
		/// list just empties the slot. Temporary state is always restored.
		/// </summary>
		public static void UnApplySpeculative(this IAlliedCombatant combatant, List<Teammate> prevTeammates, int prevLevel, int prevGrade, int prevFragments, bool applyBoosts = true, bool applyFinite = true)
		{
			Teammate teammate = combatant as Teammate;
			
			if(prevTeammates != null && applyBoosts)
			{
				List<Teammate> currentTeammates = CombatManager.instance.GetTeammates();
				int slot = currentTeammates.IndexOf(teammate);
				if(slot < 0)
				{
					EditorLog.LogError("Attempting to spec swap out a teammate not in the roster");
				}
				if(prevTeammates.Count == 1)
				{
					CombatManager.instance.HireTeammate(prevTeammates[0], slot, false, true);
				}
				else
				{
					CombatManager.instance.HireTeammate(null, slot, false, true);
					for(int i = 0; i < prevTeammates.Count; ++i)
					{
						CombatManager.instance.HireTeammate(prevTeammates[i], i, false, true);
					}
				}
			}
			teammate.SetTempState(prevLevel, prevGrade, prevFragments);
		}
		
		/// <summary>
		/// Crit chance is capped at 1. With damage 100, crit chance 0.2, crit damage 3 and cooldown
		/// 2, the base hit is 100*0.8 + 100*3*0.2 = 140, and the hit effort is 140 / 2 = 70.
		/// </summary>
		public static double CalculatePower(this IAlliedCombatant combatant, bool applyBoosts = true, bool applyFinite = true)
		{
			double damage = combatant.Damage(applyBoosts, applyFinite);
			double critChance = combatant.CritChance(applyBoosts, applyFinite);
			if(critChance > 1) critChance = 1;
			
			double critDamage = combatant.CritDamage(applyBoosts, applyFinite);
			double cooldown =combatant.Cooldown(applyBoosts, applyFinite);
			double baseHit = damage*(1-critChance) + damage*critDamage*critChance;
			
			double baseHitEffort = baseHit/cooldown;
			
			double scoreValue = combatant.GetCombatantType().SpecialPowerFunctionScore;
			
			double specialStrength = combatant.SpecialStrength(applyBoosts, applyFinite);
			double specialDuration = combatant.SpecialDuration(applyBoosts, applyFinite);
			double specialDamageModifier = combatant.SpecialDamageModifier(applyBoosts, applyFinite);
			double specialCooldown = combatant.SpecialCooldown(applyBoosts, applyFinite);
							
			// Special effort is the combatant type's score times special strength and duration,
			// plus base damage per cooldown times the special damage modifier, all divided by the
			// special cooldown.
			double specialEffortNumerator = scoreValue*specialStrength*specialDuration + damage/cooldown*specialDamageModifier;
			double specialEffortDenominator = specialCooldown;
			double specialEffort = (specialEffortNumerator*1)/specialEffortDenominator;
			
			double health = combatant.TotalHealth(applyBoosts, applyFinite);
			
			double damageWeight = ConfigManager.instance.PowerFormulaDamageWeight;
			double specialWeight = ConfigManager.instance.PowerFormulaSpecialWeight;
			double hpWeight = ConfigManager.instance.PowerFormulaHPWeight;
			
			// Combines hit effort, special effort and total health using the three weights from
			// ConfigManager.
			double power = baseHitEffort*damageWeight + specialEffort*specialWeight + health*hpWeight;
			
			return power;
		}
		
		/// <summary>
		/// Returns Nothing for a null or knocked-out combatant. When the next passive skill is
		/// unlocked by grade and level, only its cost is checked, so enough coins for a level
		/// upgrade still return Nothing if the skill costs more.
		/// </summary>
		public static Buyable CanBuy(this IAlliedCombatant combatant)
		{
			if(combatant == null || combatant.IsKnockedOut())
				return Buyable.Nothing;
					
			PassiveSkill next = combatant.NextPassiveSkill();
			double coins = InventoryManager.instance.InventoryOfItem("coin", false);
			if(next != null && combatant.Grade >= next.GradeRequired && combatant.Level >= next.LevelRequired)
			{
				return coins >= next.Cost ? Buyable.PassiveSkill : Buyable.Nothing;
			}
			else
			{
				return coins >= combatant.LevelUpgradeCost() ? Buyable.Level : Buyable.Nothing;
			}
		}
		
		/// <summary>
		/// Makes the same choice as CanBuy but ignores coins and knockout, and it has no null
		/// check.
		/// </summary>
		public static Buyable NextPurchase(this IAlliedCombatant combatant)
		{
			PassiveSkill next = combatant.NextPassiveSkill();
			if(next != null && combatant.Grade >= next.GradeRequired && combatant.Level >= next.LevelRequired)
			{
				return Buyable.PassiveSkill;
			}
			else
			{
				return Buyable.Level;
			}
		}
	}
}
