/*
 * Coordinates the TeammatePanel children of the support deck. It keeps one panel selected at a
 * time, turns swap-selection mode on or off for all panels or for a knocked-out or revived
 * teammate, and passes a chosen slot on to the parent TeammatesTab. When the bottom menu was
 * opened with the hire context, it selects the first open slot one frame after start or re-enable.
 */
using IdleEngine.Models;
using System.Collections.Generic;
using UnityEngine;

public class SupportDeckPanel : MonoBehaviour
{
	/// <summary>
	/// OnEnable runs before the first Start, so this flag keeps the deferred context check from
	/// being started twice on first activation.
	/// </summary>
	private bool started = false;

	public void TeammateSelected(TeammatePanel teammatePanel)
	{
		var panels = GetComponentsInChildren<TeammatePanel>();

		for (int i = 0; i < panels.Length; ++i)
		{
			if (panels[i] != teammatePanel)
				panels[i].Deselected();
		}
	}

	void Start()
	{
		StartCoroutine(DelayedCheckForContext());
		started = true;
	}

	System.Collections.IEnumerator DelayedCheckForContext()
	{
		yield return null;
		CheckForContext();
	}

	public void OnTeammateKnockedOut(IAlliedCombatant tmt)
	{
		var panels = GetComponentsInChildren<TeammatePanel>();
		for (int i = 0; i < panels.Length; ++i)
		{
			if (tmt == panels[i].teammate)
				panels[i].SetSwapSelectionMode(false, true, true);
		}
	}

	public void OnTeammateRevived(IAlliedCombatant tmt)
	{
		var panels = GetComponentsInChildren<TeammatePanel>();
		for (int i = 0; i < panels.Length; ++i)
		{
			if (tmt == panels[i].teammate)
				panels[i].SetSwapSelectionMode(true, true, true);
		}
	}

	private void CheckForContext()
	{
		if (BottomMenu.instance.CurrentOpenContext == BottomMenu.OpenContext.HireTeammate)
		{
			// Includes inactive panels. Only the first Open slot is selected, and the context is
			// cleared even when no slot is found, so the check acts once per opening.
			var panels = GetComponentsInChildren<TeammatePanel>(true);
			for (int i = 0 ; i < panels.Length ; ++i)
			{
				if (panels[i].state == AlliedCombatantPanel.State.Open)
				{
					panels[i].SlotSelected();
					break;
				}
			}

            BottomMenu.instance.ClearOpenContext();
        }
	}

	void OnEnable()
	{
		if (started)
			StartCoroutine(DelayedCheckForContext());
	}

	public void SelectSlotForHireMode()
	{
		SetSwapSelectionMode(true);
	}

	public void ToggleSlotsForHireMode(TeammatePanel currentPanel)
	{
		var panels = GetComponentsInChildren<TeammatePanel>();
		for (int i = 0; i < panels.Length; ++i)
		{
			// Every panel enters selection mode; the third argument is true only for the panel
			// passed in.
			panels[i].SetSwapSelectionMode(true, true, (currentPanel == panels[i]));
		}
	}

	public void EndSelectSlotForHireMode()
	{
		SetSwapSelectionMode(false);
	}

	private void SetSwapSelectionMode(bool enabled)
	{
		var panels = GetComponentsInChildren<TeammatePanel>();
		for (int i = 0; i < panels.Length; ++i)
		{
			panels[i].SetSwapSelectionMode(enabled, true, true);
		}
	}

    public void SlotSelected(TeammatePanel teammatePanel)
	{
		TeammateSelected(teammatePanel);
		var tab = GetComponentInParent<TeammatesTab>();
		tab.SetSlotForSwap(teammatePanel);
	}

}
