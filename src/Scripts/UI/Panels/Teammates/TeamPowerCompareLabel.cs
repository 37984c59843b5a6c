/*
 * Shows how team power would change if the target took the slot. It applies the target
 * speculatively at the slot's minimum level or its own, whichever is higher, reads TeamPower, then
 * restores the grade, level and fragments saved beforehand. A team power of 1000 before and 1200
 * after prints a green "+" followed by the formatted 200; a drop is printed in red without "+".
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;
using IdleEngine.Helpers;
using System;

public class TeamPowerCompareLabel : MonoBehaviour 
{
	public void UpdateState(TeammatePanel slotPanel, TeammatePanel targetPanel)
	{
		if (targetPanel == null || slotPanel == null)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		double curPower = CombatManager.instance.TeamPower(true, true);

		var state = new AlliedCombatantPanel.AlliedCombatantState
			(
				targetPanel.teammate.Grade, 
				targetPanel.teammate.Level, 
				targetPanel.teammate.Fragments,
				0,
				-1
			);

		var go = targetPanel.teammate.ApplySpeculative(Mathf.Max(CombatManager.instance.MinLevelForSlot(slotPanel.slot), targetPanel.teammate.Level), targetPanel.teammate.Grade, targetPanel.teammate.Fragments, true, true, slotPanel.slot);
		double newPower = CombatManager.instance.TeamPower(true, true);
		targetPanel.teammate.UnApplySpeculative(go, state.Level, state.Grade, state.Fragments, true, true);

		double compare = newPower - curPower;

		GetComponent<Text>().text = string.Format("<color={1}>{0}{2}</color>", 
													compare < 0 ? String.Empty : "+", 
													compare < 0 ? "red" : "#00FF00", 
													StringFormatter.FormatValueString(compare));
	}
}
