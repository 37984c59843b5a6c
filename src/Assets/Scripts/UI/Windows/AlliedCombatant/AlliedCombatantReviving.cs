/*
 * Shows knock-out status on a combatant card and blocks the card while the combatant is down.
 * SetText runs from Start, every 0.25 s in Update, and on panel-change, knock-out and revive
 * events for this panel's combatant. In survival mode it shows a fixed knocked-out message or a
 * call-to-action that also turns off the listed graphics, and the outline is shown. Elsewhere it
 * shows an upper-cased reviving message with a countdown. With no combatant, or one that is not
 * knocked out, the text, blocker and outline are off and the graphics are restored.
 */
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class AlliedCombatantReviving : MonoBehaviour
{
    private const float TickRate = 0.25f;

    private static readonly string LOC_KNOCKED_OUT_CTA = "UI/Card/AlliedCombatant/KnockedOutCTA";

    private static readonly string LOC_KNOCKED_OUT = "UI/Card/AlliedCombatant/KnockedOut";

    private static readonly string LOC_REVIVING = "UI/Card/AlliedCombatant/Reviving";

    private static readonly string LOC_TIME = "TIME";

    private static readonly string LOC_BR = "BR";

    /// <summary>
    /// Appends a newline, then the remaining seconds in red as 0:SS, so 7 seconds prints 0:07.
    /// </summary>
    private static readonly string LOC_TIMER_COLOR_FORMAT = "\n<color=#ff0000ff>0:{0:D2}</color>";

    private AlliedCombatantPanel owner;

    private Text text;

    private float elapsed;

    [SerializeField]
    private Image reviveBlocker;

    [SerializeField]
    private Outline eliminatedOutline;

    [SerializeField]
    private MaskableGraphic[] disabledWhenEliminated;

    /// <summary>
    /// Last state applied to disabledWhenEliminated. It starts false, which matches graphics that
    /// are enabled.
    /// </summary>
    private bool maskableGraphicsDisabled;

    private Localize localizer;

    private LocalizationParamsManager paramManager;

    private void Awake()
    {
        owner = GetComponentInParent<AlliedCombatantPanel>();
        text = GetComponent<Text>();
    }

    private void Start()
    {
        // Both components are read from the Text's GameObject, and SetText uses them only in the
        // knocked-out branch.
        localizer = text.GetComponent<Localize>();
        paramManager = text.GetComponent<LocalizationParamsManager>();
        owner.OnTeammateChanged = (Action<IAlliedCombatant>)Delegate.Combine(owner.OnTeammateChanged, new Action<IAlliedCombatant>(OnTeammateChanged));
        CombatManager singleton = Singleton<CombatManager>.instance;
        singleton.OnTeammateKnockedOut = (Action<IAlliedCombatant>)Delegate.Combine(singleton.OnTeammateKnockedOut, new Action<IAlliedCombatant>(OnTeammateChanged));
        CombatManager singleton2 = Singleton<CombatManager>.instance;
        singleton2.OnTeammateRevived = (Action<IAlliedCombatant>)Delegate.Combine(singleton2.OnTeammateRevived, new Action<IAlliedCombatant>(OnTeammateChanged));
        SetText();
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed >= 0.25f)
        {
            elapsed = 0f;
            SetText();
        }
    }

    private void OnDestroy()
    {
        owner.OnTeammateChanged = (Action<IAlliedCombatant>)Delegate.Remove(owner.OnTeammateChanged, new Action<IAlliedCombatant>(OnTeammateChanged));
        CombatManager singleton = Singleton<CombatManager>.instance;
        singleton.OnTeammateKnockedOut = (Action<IAlliedCombatant>)Delegate.Remove(singleton.OnTeammateKnockedOut, new Action<IAlliedCombatant>(OnTeammateChanged));
        CombatManager singleton2 = Singleton<CombatManager>.instance;
        singleton2.OnTeammateRevived = (Action<IAlliedCombatant>)Delegate.Remove(singleton2.OnTeammateRevived, new Action<IAlliedCombatant>(OnTeammateChanged));
    }

    /// <summary>
    /// Shared handler for panel-change, knock-out and revive events. Events about other combatants
    /// are ignored by reference comparison.
    /// </summary>
    public void OnTeammateChanged(IAlliedCombatant teammate)
    {
        if (owner.teammate == teammate)
        {
            SetText();
        }
    }

    private void SetText()
    {
        if (owner.teammate == null)
        {
            text.enabled = false;
            reviveBlocker.enabled = false;
            if (eliminatedOutline != null && eliminatedOutline.enabled)
            {
                eliminatedOutline.enabled = false;
            }
            DisableHideWhenEliminatedUI(false);
        }
        else if (owner.teammate.IsKnockedOut())
        {
            text.enabled = true;
            bool flag = false;
            if (Singleton<CombatManager>.instance.InSurvivalGameType(false))
            {
                localizer.PrimaryTermModifier = Localize.TermModification.DontModify;
                // Player cards and cards on the hireable grid get the plain knocked-out term and
                // keep their graphics. Other cards get the call-to-action term, with BR set to a
                // newline.
                if (owner.teammate as Player != null || owner.location == AlliedCombatantPanel.Location.HireableGrid)
                {
                    localizer.SetTerm(LOC_KNOCKED_OUT, null);
                    DisableHideWhenEliminatedUI(false);
                }
                else
                {
                    DisableHideWhenEliminatedUI(true);
                    localizer.SetTerm(LOC_KNOCKED_OUT_CTA, null);
                    paramManager.SetParameterValue(LOC_BR, Environment.NewLine, true);
                }
                flag = true;
            }
            else
            {
                // The cooldown is rounded to whole seconds, so 7.6 becomes 8. Math.Round's default
                // banker's rounding turns 2.5 into 2.
                double num = owner.teammate.KnockoutCooldownRemaining();
                localizer.PrimaryTermModifier = Localize.TermModification.ToUpper;
                localizer.SetTerm(LOC_REVIVING, null);
                paramManager.SetParameterValue(LOC_TIME, string.Format(LOC_TIMER_COLOR_FORMAT, (int)Math.Round(num)), true);
                DisableHideWhenEliminatedUI(false);
            }
            reviveBlocker.enabled = true;
            // The outline is on only in survival mode (flag), and it is written only when its
            // state differs.
            if (eliminatedOutline != null && eliminatedOutline.enabled != flag)
            {
                eliminatedOutline.enabled = flag;
            }
        }
        else
        {
            text.enabled = false;
            reviveBlocker.enabled = false;
            if (eliminatedOutline != null && eliminatedOutline.enabled)
            {
                eliminatedOutline.enabled = false;
            }
            DisableHideWhenEliminatedUI(false);
        }
    }

    private void DisableHideWhenEliminatedUI(bool disabled)
    {
        // Returning early when the state is unchanged keeps the quarter-second ticks from touching
        // the graphics every time.
        if (disabled == maskableGraphicsDisabled)
        {
            return;
        }
        maskableGraphicsDisabled = disabled;
        for (int i = 0; i < disabledWhenEliminated.Length; i++)
        {
            MaskableGraphic maskableGraphic = disabledWhenEliminated[i];
            // Each graphic ends up enabled exactly when disabled is false, and it is written only
            // if it is not already in that state.
            if (maskableGraphic.enabled == disabled)
            {
                maskableGraphic.enabled = !disabled;
            }
        }
    }
}
