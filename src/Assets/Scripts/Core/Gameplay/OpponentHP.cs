/*
 * Shows the current opponent's remaining health as a localized amount and as a fill ratio. It
 * refreshes when the opponent is damaged or replaced. While alive it is registered with the guide
 * under the key "OpponentHP".
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;
using I2.Loc;

[RequireComponent(typeof(Image))]
public class OpponentHP : MonoBehaviour
{
    [SerializeField]
    private Text text;
    private Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    private void Start()
    {
        CombatManager.instance.OnOpponentDamaged += Refresh;
        OpponentManager.instance.OnOpponentChanged += Refresh;
        Refresh(OpponentManager.instance.CurrentOpponent);
        GuideManager.instance.SetComponentForKey("OpponentHP", this, true);
    }

    private void OnDestroy()
    {
        CombatManager.instance.OnOpponentDamaged -= Refresh;
        OpponentManager.instance.OnOpponentChanged -= Refresh;
        GuideManager.instance.RemoveComponentForKey("OpponentHP");
    }

    /// <summary>
    /// This overload matches the damage event's signature. It ignores the damage amount and the
    /// special flag, and re-reads health from whichever opponent is current.
    /// </summary>
    public void Refresh(double damage, bool wasSpecial)
    {
        Refresh(OpponentManager.instance.CurrentOpponent);
    }

    public void Refresh(Opponent opponent)
    {
        // Remaining health is clamped at zero, so overkill damage never shows a negative amount or
        // fill.
        var currentHp = System.Math.Max(0d, opponent.TotalHealth - opponent.SustainedDamage);

        // The amount goes in through the Text's LocalizationParamsManager as the AMOUNT parameter,
        // so that component must sit beside the Text.
        text.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", InventoryManager.instance.FormatValueString(currentHp), true);

        // For example, 1000 total health with 250 sustained damage gives 750 / 1000 = 0.75.
        image.fillAmount = (float)(currentHp / opponent.TotalHealth);
    }
}
