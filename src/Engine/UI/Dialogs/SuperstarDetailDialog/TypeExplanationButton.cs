/*
 * Opens the wrestler type overview from the detail panel, highlighting the owner's type together
 * with its neighbours in a fixed ring of five types.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections.Generic;
using UnityEngine;

public class TypeExplanationButton : MonoBehaviour
{
	private AlliedCombatantPanel owner;
	private List<string> types = new List<string>() { "powerhouse", "brawler", "high_flyer", "showboat", "technician" };
	
	public void OnClick()
	{
		// The owner is looked up on every click; if there is none, the click does nothing.
		owner = GetComponentInParent<AlliedCombatantPanel>();

		if (owner == null)
			return;
		
        string ownerType = owner.teammate.GetCombatantType().Identifier;

        WrestlerTypeOverviewContent overviewInstance = GameController.instance.wrestlerTypeContent;

        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        overviewInstance.GetComponentsInParent<GenericDialog>(true) [0].SetDialogVisible(true);
        CombatantType startHighlightedType = ConfigManager.instance.GetCombatentTypeById(ownerType);
		int ownerIndex = types.IndexOf(ownerType);
		// Indices wrap around the ring. For powerhouse at index 0, the previous index is (0 - 1 +
		// 5) % 5 = 4, technician, and the next is brawler.
		int prevIndex = (ownerIndex - 1 + types.Count) % types.Count;
		int nextIndex = (ownerIndex + 1) % types.Count;
		CombatantType prevType = ConfigManager.instance.GetCombatentTypeById(types[prevIndex]);

		CombatantType nextType = ConfigManager.instance.GetCombatentTypeById(types[nextIndex]);

        overviewInstance.SetCombatantType(startHighlightedType, prevType, nextType);
    }
}
