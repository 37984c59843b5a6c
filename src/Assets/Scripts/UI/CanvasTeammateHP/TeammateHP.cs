/*
 * Health bar for a teammate or the player character, built from two fill Images.
 * snapToCurrentImage jumps to the current health fraction. animateDownImage follows after a hold
 * and a short lerp, which leaves a lagging strip showing the lost health. Visibility comes from a
 * CanvasGroup added at runtime. In survival, the bar shows for any combatant that is not knocked
 * out. Otherwise, it shows only while the combatant is damaged but not at zero health, and fades
 * out after a second without that condition.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections.Generic;


[RequireComponent(typeof(Image))]
public class TeammateHP : MonoBehaviour
{
    /// <summary>
    /// Wait before the lagging fill starts moving.
    /// </summary>
    private const float FILL_CHANGE_HOLD_TIME = 0.5f;
    /// <summary>
    /// Duration of the lagging fill's lerp. It also sets the fade speed: alpha drops by 1 every 0.5
    /// seconds.
    /// </summary>
    private const float FILL_CHANGE_TIME = 0.5f;

    [SerializeField]
    private Image animateDownImage;

    [SerializeField]
    private Image snapToCurrentImage;

    private TeammateAnimation ownerTmt;
    private PlayerCharacterAnimation ownerPlayer;

    /// <summary>
    /// True while AnimateFill runs, so UpdateFill leaves animateDownImage alone. It is cleared in
    /// OnDisable so a coroutine stopped by deactivation does not lock UpdateFill out.
    /// </summary>
    private bool isAnimating;
    private CanvasGroup canvasGroup;

    /// <summary>
    /// Seconds spent inactive but still visible outside survival. The fade starts once this reaches
    /// 1.
    /// </summary>
    private float elapsed;

    private void Awake()
    {
        ownerTmt = GetComponentInParent<TeammateAnimation>();
        ownerPlayer = GetComponentInParent<PlayerCharacterAnimation>();
        // Added at runtime, because RequireComponent only guarantees the Image.
        canvasGroup = gameObject.AddComponent<CanvasGroup>();
        canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
    }

    private void Start()
    {
        CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
        CombatManager.instance.OnTeammateDamaged += OnTeammateDamaged;
        CombatManager.instance.OnTeammatesHealed += OnTeammatesHealed;
        CombatManager.instance.OnTeammateRevived += OnTeammateRevived;
        CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;
        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;

        OnTeammatesChanged(null);
    }

    private void OnDisable()
    {
        isAnimating = false;
    }

    private void OnDestroy()
    {
        CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
        CombatManager.instance.OnTeammateDamaged -= OnTeammateDamaged;
        CombatManager.instance.OnTeammatesHealed -= OnTeammatesHealed;
        CombatManager.instance.OnTeammateRevived -= OnTeammateRevived;
        CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOut;
        OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
    }

    private IAlliedCombatant GetCombatant()
    {
        if (ownerTmt != null)
            return ownerTmt.Teammate;
        else if (ownerPlayer != null)
            return PlayerManager.instance.Player;
        return null;
    }

    private void Update()
    {
        var active = IsActive();
        var newAlpha = canvasGroup.alpha;
        if (active && newAlpha < 1)
        {
            canvasGroup.alpha = 1;
            elapsed = 0;
        }
        else if (!active && newAlpha > 0)
        {
            // In survival, the bar hides instantly, with no delay or fade.
            if (CombatManager.instance.InSurvivalGameType())
            {
                canvasGroup.alpha = 0;
                elapsed = 0;
                return;
            }

            // At 60 fps, elapsed reaches 1 after about 60 frames. Alpha then drops by about 0.033
            // per frame and reaches 0 about 30 frames later.
            if (elapsed >= 1f)
            {
                canvasGroup.alpha = newAlpha - (Time.deltaTime / FILL_CHANGE_TIME);
            }
            else
            {
                elapsed += Time.deltaTime;
            }
        }
        else
        {
            // Clears the delay whenever visibility already matches IsActive, so a later fade waits
            // a full second again.
            elapsed = 0;
        }
    }

    public void OnTeammatesChanged(IList<Teammate> teammates)
    {
        // Sets alpha directly with no fade.
        canvasGroup.alpha = (IsActive() ? 1 : 0);
        if (GetCombatant() != null)
        {
            UpdateFill();
        }
    }

    public void OnTeammateDamaged(IAlliedCombatant teammate, double damage)
    {
        if (teammate == GetCombatant())
        {
            StartCoroutine(AnimateFill());
        }
    }

    public void OnOpponentChanged(Opponent opponent)
    {
    }

    public void OnTeammatesHealed()
    {
        if (GetCombatant() != null)
        {
            UpdateFill();
        }
    }

    public void OnTeammateKnockedOut(IAlliedCombatant teammate)
    {
        if (teammate == GetCombatant())
        {
            StartCoroutine(AnimateFill());
        }
    }

    private void UpdateFill()
    {
        double maxHealth = GetCombatant().TotalHealth();
        // Health fraction. With 200 total health and 50 damage sustained, (200 - 50) / 200 = 0.75.
        snapToCurrentImage.fillAmount = (float)((maxHealth - GetCombatant().SustainedDamage) / maxHealth);

        if (!isAnimating)
        {
            animateDownImage.fillAmount = snapToCurrentImage.fillAmount;            
        }
    }

    private IEnumerator AnimateFill()
    {
        isAnimating = true;
        
        double maxHealth = GetCombatant().TotalHealth();
        // Taken before the snap, so the lagging bar starts from the previous health fraction.
        float startingFill = snapToCurrentImage.fillAmount;
        // Going from 0.75 to 0.5, this bar jumps to 0.5. After 0.5 s, the lagging bar moves from
        // 0.75 to 0.5 over another 0.5 s.
        snapToCurrentImage.fillAmount = (float)((maxHealth - GetCombatant().SustainedDamage) / maxHealth);
        yield return new WaitForSeconds(FILL_CHANGE_HOLD_TIME);

        // Uses scaled time, like WaitForSeconds, so the animation slows or pauses with the time
        // scale.
        float startingTime = Time.time;
        float endingTime = Time.time + FILL_CHANGE_TIME;
        while (Time.time < endingTime)
        {
            var progress = Mathf.InverseLerp(startingTime, endingTime, Time.time);
            animateDownImage.fillAmount = Mathf.Lerp(startingFill, snapToCurrentImage.fillAmount, progress);
            yield return null;
        }
        // The loop ends before progress reaches exactly 1, so the final value is set here.
        animateDownImage.fillAmount = snapToCurrentImage.fillAmount;
        // Re-evaluates visibility after the animation, for example to hide the bar after a
        // knockout in survival.
        canvasGroup.alpha = (IsActive() ? 1 : 0);
        isAnimating = false;
    }

    /// <summary>
    /// Knocked out in survival means hidden. Otherwise survival shows any existing combatant, and
    /// other modes apply the damage rule below.
    /// </summary>
    private bool IsActive()
    {
        var alliedCombatant = GetCombatant();
        bool inSurvivalMode = CombatManager.instance.InSurvivalGameType();
        if (alliedCombatant != null && inSurvivalMode && alliedCombatant.IsKnockedOut())
        {
            return false;
        }
        if (inSurvivalMode)
        {
            return alliedCombatant != null;
        }

        // Outside survival, the bar hides at full health and at zero remaining health.
        return alliedCombatant != null && (alliedCombatant.SustainedDamage < alliedCombatant.TotalHealth() && alliedCombatant.SustainedDamage > 0);
    }

    public void OnTeammateRevived(IAlliedCombatant teammate)
    {
        if (teammate == GetCombatant())
        {
            // Shows or hides at once and refreshes the fill, since a revive changes health without
            // a damage event.
            canvasGroup.alpha = (IsActive() ? 1 : 0);
            UpdateFill();
        }
    }
}
