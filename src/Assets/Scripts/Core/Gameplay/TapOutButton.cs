/*
 * Hides itself in Update while the guide is unfinished or only the boss is active. A click reports
 * a tap-out to the opponent manager. Once the object is inactive, Update stops running, so it
 * never turns itself back on.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

[RequireComponent(typeof(Button))]
public class TapOutButton : MonoBehaviour
{
    private void Update()
    {
        if (!GuideManager.instance.HasGuideFinished())
        {
            gameObject.SetActive(false);
            return;
        }
        if (CombatManager.instance.BossOnlyActive())
        {
            gameObject.SetActive(false);
            return;

        }
    }

    public void OnClick()
    {
        OpponentManager.instance.PlayerTappedOut();
    }
}
