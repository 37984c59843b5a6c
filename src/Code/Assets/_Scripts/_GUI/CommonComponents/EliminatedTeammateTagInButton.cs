/*
 * Opens the Teammates tab in hire-teammate context, but only when the combat manager reports a
 * survival game type.
 */
using UnityEngine;
using UnityEngine.UI;


using IdleEngine.BattleCore;
using IdleEngine.Modules;

public class EliminatedTeammateTagInButton : MonoBehaviour
{
    public void TagInTapped()
	{
        if (CombatManager.instance.InSurvivalGameType(false))
        {
            BottomMenu.instance.ActivateTab(BottomMenu.Tab.Teammates, BottomMenu.OpenContext.HireTeammate);
        }
    }
}
