/*
 * Announces spawned perk points with a toast that slides out, holds, and slides back. Clicking it
 * opens the shop tab. The text is either a points-full notice or a "plus amount points" message
 * whose currency word is chosen by plural form.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using IdleEngine.Modules;
using IdleEngine.Helpers;
using I2.Loc;

public class PerkToast : MonoBehaviour
{
    private Vector2 startPos;
    private void Awake()
    {
        // The subscription happens in Awake, so spawns are handled even before Start has run.
        PerkManager.instance.OnPerkPointSpawn += OnPerkPointSpawn;
    }
    private void Start()
    {
        // The resting position is captured once in Start, and each toast slides back to it.
        startPos = (transform as RectTransform).anchoredPosition;
    }

    public void OnPerkPointSpawn(int amount)
    {
        if (PerkManager.instance.IsPerkPointsFull())
        {
            GetComponentInChildren<Localize>().SetTerm("UI/Canvas/PerkToast/PointsFull");
        }
        else
        {
            GetComponentInChildren<Localize>().SetTerm("UI/Canvas/PerkToast/PlusPoints");
            var paramManager = GetComponentInChildren<LocalizationParamsManager>();
            paramManager.SetParameterValue("AMOUNT", StringFormatter.FormatValueString(amount));
            // The plural form of the currency term is picked from the amount, so 1 and 3 can read
            // differently.
            paramManager.SetParameterValue("POINTS", LocalizationManager.GetTermTranslation(StringFormatter.GetTermForPlural("General/Currency/perk_point", amount)));
        }

        RectTransform rect = (transform as RectTransform);

        GoTweenConfig slideOut = new GoTweenConfig();
        // The toast slides left by its own width. For example, starting at x=0 with a 300-wide
        // rect, it ends at x=-300.
        Vector2 endPoint = new Vector2(startPos.x - rect.rect.width, startPos.y);
        slideOut.anchoredPosition(endPoint);
        GoTweenChain chain = new GoTweenChain();
        chain.append(new GoTween(
            rect,
            0.25f,
            slideOut
        ));
        // The whole chain lasts 2.5 seconds: 0.25 seconds out, a 2-second hold, then 0.25 seconds
        // back.
        chain.appendDelay(2);
        chain.append(new GoTween(
            rect,
            0.25f,
            new GoTweenConfig()
                .anchoredPosition(startPos)
        ));
        // Each spawn builds and plays a new chain, and the chain removes itself once complete.
        chain.autoRemoveOnComplete = true;
        chain.play();
    }

    public void ButtonClicked()
    {
        SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Shop, BottomMenu.OpenContext.None);
    }
}
