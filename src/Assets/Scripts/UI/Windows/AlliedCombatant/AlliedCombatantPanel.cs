/*
 * Defines the abstract card-panel contract that the allied-combatant widgets in this folder read
 * from: the shown combatant, an optional stats snapshot, the slot state and where the card is
 * placed. It also holds two callbacks that subclasses raise, and widgets subscribe to
 * OnTeammateChanged to refresh themselves.
 */
using System;
using UnityEngine;

public abstract class AlliedCombatantPanel : CardPanel
{
	public Action<IdleEngine.Models.IAlliedCombatant> OnTeammateChanged;

	public Action<AlliedCombatantPanel.State> OnStateChanged;

	public abstract IdleEngine.Models.IAlliedCombatant teammate { get; }

	public abstract AlliedCombatantPanel.AlliedCombatantState teammateState { get; }

	public abstract AlliedCombatantPanel.State state { get; }

	public abstract AlliedCombatantPanel.Location location { get; set; }

	public string cardPackagePreviewAssociatedEventId { get; set; }

	/// <summary>
	/// Snapshot of a combatant's stats. When a panel supplies one, widgets use it instead of the
	/// live combatant. The power widget compares only when RelativePower is above 0, and
	/// RelativeSlot defaults to -1.
	/// </summary>
	public class AlliedCombatantState
	{
		public int Grade { get; protected set; }

		public int Level { get; protected set; }

		public int Fragments { get; protected set; }

		public double RelativePower { get; protected set; }

		public int RelativeSlot { get; protected set; }

		public AlliedCombatantState(int grade, int level, int fragments, double relativePower = 0, int relativeSlot = -1)
		{
			Grade = grade;
			Level = level;
			Fragments = fragments;
			RelativePower = relativePower;
			RelativeSlot = relativeSlot;
		}

		/// <summary>
		/// Two nulls count as equal and one null as unequal. Otherwise all five fields must match,
		/// with RelativePower compared exactly.
		/// </summary>
		public static bool CustomEquals(AlliedCombatantPanel.AlliedCombatantState a, AlliedCombatantPanel.AlliedCombatantState b)
		{
			if (a == null && b == null)
			{
				return true;
			}
			if (a == null || b == null)
			{
				return false;
			}
			if (a.Grade == b.Grade && a.Level == b.Level && a.Fragments == b.Fragments && a.RelativePower == b.RelativePower && a.RelativeSlot == b.RelativeSlot)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Each value is a distinct bit, so locations can be OR-ed into a mask.
	/// </summary>
	[Flags]
	public enum Location
	{
		HUD = 1,
		TeammatesTabHired = 2,
		HireableGrid = 4,
		PlayerWrestlerTab = 8,
		UnhireableGrid = 0x10,
		TeammateDetailDialog = 0x20,
		PackagePreview = 0x40
	}

	public enum State
	{
		Locked,
		Open,
		Occupied
	}
}
