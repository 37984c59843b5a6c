/*
 * Shows the hire/swap preview for a chosen teammate. UpdateState takes the slot being filled and
 * the candidate card, fills the child TeammatePanel card and the four SwapStat rows, resizes the
 * layout and toggles the child SwapTeammateButtons. Stats at a level other than the current one
 * are read by applying a speculative state to the teammate, reading Damage, TotalHealth and
 * CalculatePower, then undoing it, so the teammate ends unchanged. Awake must run before
 * UpdateState because every resize works from the sizes captured there. A swap press is passed on
 * to the parent TeammatesTab.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Helpers;
using IdleEngine.Modules;

public class HirePanel : MonoBehaviour
{
	[SerializeField] private Text instructionsLabel;
	[SerializeField] private SwapStat lvlLabel;
	[SerializeField] private SwapStat pwrLabel;
	[SerializeField] private SwapStat dmgLabel;
	[SerializeField] private SwapStat hpLabel;
	[SerializeField] private RectTransform container;
	[SerializeField] private RectTransform statHeader;
	[SerializeField] private Text swappedLabel;
	
	/// <summary>
	/// These are the layout sizes from the prefab. Each later resize is computed from them, not
	/// from the current size, so repeated calls don't keep shrinking the layout.
	/// </summary>
	private Vector2 origContainerSize;
	private Vector2 origHeaderSize;

	void Awake()
	{
		origContainerSize = container.sizeDelta;
		origHeaderSize = statHeader.sizeDelta;
	}

	public void UpdateState(TeammatePanel slotPanel, TeammatePanel targetPanel)
	{
		if (targetPanel == null)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		var targetCard = GetComponentInChildren<TeammatePanel>();
		int minLevel = 0;
		int newLevel = 0;
		double swapCost = 0;
		bool isFree = false;

		// A slot target raises the candidate to the slot's minimum level. A level 12 teammate for
		// a slot with minimum 20 is previewed at 20, while one at level 25 stays at 25.
		if (slotPanel != null)
		{
			minLevel = CombatManager.instance.MinLevelForSlot(slotPanel.slot);
			newLevel = Mathf.Max(minLevel, targetPanel.teammate.Level);

			swapCost = 0;
			isFree = CombatManager.instance.GetTeammate(slotPanel.slot) == null;

			SetStatLabels(targetPanel.teammate, slotPanel.slot);

			var curTeamPower = slotPanel.teammate != null ? slotPanel.teammate.CalculatePower(true, true) : 1;

			targetCard.SetTeammate(targetPanel.teammate, new AlliedCombatantPanel.AlliedCombatantState(targetPanel.teammate.Grade, newLevel, targetPanel.teammate.Fragments, curTeamPower, slotPanel.slot));
		}
		else
		{
			SetStatLabels(targetPanel.teammate);
			targetCard.SetTeammate(targetPanel.teammate, null);
		}

		// A level below the slot minimum is the only case where the level row shows a second
		// value, so the full width with the swapped column is kept. Otherwise the layout narrows
		// by the width of that column, matching SwapStat's own collapse.
		if (slotPanel != null && targetPanel.teammate.Level < minLevel)
		{
			swappedLabel.gameObject.SetActive(true);
			container.sizeDelta = origContainerSize;
			statHeader.sizeDelta = origHeaderSize;
		}
		else
		{
			swappedLabel.gameObject.SetActive(false);

			container.sizeDelta = new Vector2(origContainerSize.x - lvlLabel.swappedContainer.rect.width, origContainerSize.y);
			statHeader.sizeDelta = new Vector2(origHeaderSize.x - lvlLabel.swappedContainer.rect.width, origHeaderSize.y);
		}

		var buttons = GetComponentsInChildren<SwapTeammateButton>(true);
		for (int i = 0; i < buttons.Length; ++i)
		{
			if (slotPanel != null)
			{
				// With swapCost at zero, only buttons whose IsFree is false stay active.
				buttons[i].gameObject.SetActive(!buttons[i].IsFree || swapCost > 0);
				buttons[i].UpdateState(swapCost, isFree);
			}
			else
			{
				buttons[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Reads current stats through an apply/unapply pair at the current level. It recomputes them
	/// only when the slot minimum raises the level; otherwise the new values equal the current ones
	/// and each SwapStat hides its second column.
	/// </summary>
	private void SetStatLabels(IAlliedCombatant teammate, int slot = -1)
	{
		int curLevel = teammate.Level;
		var go = teammate.ApplySpeculative(curLevel, teammate.Grade, teammate.Fragments, true, true);
		double curDmg = teammate.Damage(true, true);
		double curHealth = teammate.TotalHealth(true, true);
        double curPow = teammate.CalculatePower(true, true);
        teammate.UnApplySpeculative(go, curLevel, teammate.Grade, teammate.Fragments, true, true);

		int newLevel = Mathf.Max(curLevel, CombatManager.instance.MinLevelForSlot(slot));
		double newDmg = curDmg;
		double newHealth = curHealth;
        double newPow = curPow;

        if (newLevel != curLevel)
		{
			go = teammate.ApplySpeculative(newLevel, teammate.Grade, teammate.Fragments, true, true);
			newDmg = teammate.Damage(true, true);
			newHealth = teammate.TotalHealth(true, true);
			newPow = teammate.CalculatePower(true, true);
			teammate.UnApplySpeculative(go, curLevel, teammate.Grade, teammate.Fragments, true, true);
		}

		lvlLabel.SetStat("Lvl", curLevel, newLevel);
		pwrLabel.SetStat("Pwr", curPow, newPow);
		dmgLabel.SetStat("Dmg", curDmg, newDmg);
		hpLabel.SetStat("Hp", curHealth, newHealth);
	}
		
	public void SwapPressed(bool isFree)
	{
		var tab = GetComponentInParent<TeammatesTab>();
		tab.Swap();
	}
}
