/*
 * Each frame, fills its Image by how far the current opponent's attack cooldown has progressed,
 * and hides the parent CanvasGroup while the opponent is paused.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;

[RequireComponent(typeof(Image))]
public class BossAttackBar : MonoBehaviour
{
    private Image _image;
    private CanvasGroup _cg;

    private void Awake()
    {
        _image = GetComponent<Image>();
        _cg = GetComponentInParent<CanvasGroup>();
    }

    private void Update()
    {
        _cg.alpha = CombatManager.instance.OpponentPaused ? 0f : 1f;
        var opp = OpponentManager.instance.CurrentOpponent;
        float cd = (float)opp.Cooldown();
        float remaining = (float)opp.CooldownRemaining();

        // Remaining equal to the cooldown gives 0 and none remaining gives 1. For example, a
        // cooldown of 4 with 1 remaining gives 0.75.
        _image.fillAmount = Mathf.InverseLerp(cd, 0, remaining);
    }
}
