/*
 * Shows an eliminated-teammate icon over a teammate or the player character by switching its
 * CanvasGroup alpha between 0 and 1. Awake finds the owner among the parents, and GetCombatant
 * resolves it to that teammate or to the player. UpdateState runs on CombatManager and
 * OpponentManager events, once per whole second of unscaled time from Update, and every frame
 * while PrestigeAnimationPlaying is set. IsActive decides visibility, and UpdateState writes alpha
 * only when that answer changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasTeammateEliminatedIcon : MonoBehaviour
{
    /// <summary>
    /// Static, so one value covers every icon. While it is true, IsActive returns false and Update
    /// re-checks every frame instead of once per second.
    /// </summary>
    public static bool PrestigeAnimationPlaying = false;
    private TeammateAnimation ownerTmt;
    private PlayerCharacterAnimation ownerPlayer;
    private CanvasGroup canvasGroup;

    private int newTime;
    /// <summary>
    /// A truncated time is never -1, so the first Update always runs UpdateState.
    /// </summary>
    private int lastCheck = -1;
    
    /// <summary>
    /// Starts false to match the alpha of 0 set in Awake, so nothing is written until the icon must
    /// appear.
    /// </summary>
    private bool lastActive;

    private void Awake()
    {
        ownerTmt = GetComponentInParent<TeammateAnimation>();
        ownerPlayer = GetComponentInParent<PlayerCharacterAnimation>();
        canvasGroup = GetComponent<CanvasGroup>();
        // The icon never takes input and never blocks clicks on UI beneath it.
        canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0;
    }

    private void Start()
    {
        CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
        CombatManager.instance.OnTeammateDamaged += OnTeammateDamaged;
        CombatManager.instance.OnTeammatesHealed += OnTeammatesHealed;
        CombatManager.instance.OnTeammateRevived += OnTeammateRevived;
        CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;

        OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;

        // Syncs once at start. The null list is fine because the handler ignores its argument.
        OnTeammatesChanged(null);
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

    /// <summary>
    /// A teammate owner is checked before a player owner. Returns null when neither was found in
    /// the parents.
    /// </summary>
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
        // Truncating makes the check fire when the whole-second value changes, for example from
        // 3.9 to 4.0.
        newTime = (int)Time.unscaledTime;
        if (lastCheck != newTime || PrestigeAnimationPlaying)
        {
            lastCheck = newTime;
            UpdateState();
        }
    }

    private void UpdateState()
    {
        var isActive = IsActive();
        if (isActive == lastActive)
        {
            return;
        }
        lastActive = isActive;

        var newAlpha = isActive ? 1 : 0;
        canvasGroup.alpha = newAlpha;
    }

    public void OnTeammatesChanged(IList<Teammate> teammates)
    {
        UpdateState();
    }

    public void OnTeammateDamaged(IAlliedCombatant teammate, double damage)
    {
        if (teammate == GetCombatant())
        {
            UpdateState();
        }
    }

    public void OnOpponentChanged(Opponent opponent)
    {
        UpdateState();
    }

    /// <summary>
    /// The heal event names no combatant, so every icon that has an owner re-checks.
    /// </summary>
    public void OnTeammatesHealed()
    {
        if (GetCombatant() != null)
        {
            UpdateState();
        }
    }

    public void OnTeammateKnockedOut(IAlliedCombatant teammate)
    {
        if (teammate == GetCombatant())
        {
            UpdateState();
        }
    }

    /// <summary>
    /// Visible only when no prestige animation is playing, a combatant exists, the game is the
    /// survival type, the active live event is not lost, and the combatant is knocked out.
    /// </summary>
    private bool IsActive()
    {
        if (PrestigeAnimationPlaying)
        {
            return false;
        }
        var alliedCombatant = GetCombatant();
        if (alliedCombatant == null || !CombatManager.instance.InSurvivalGameType())
        {
            return false;
        }
        
        var liveEvent = LiveEventsManager.instance.FindActiveEvent();
        // A lost live event hides the icon. This is the same case in which RestartSurvivalModeUI
        // shows its banner.
        if (liveEvent != null && liveEvent.lostEvent)
        {
            return false;
        }

        return alliedCombatant.IsKnockedOut();
    }

    public void OnTeammateRevived(IAlliedCombatant teammate)
    {
        if (teammate == GetCombatant())
        {
            UpdateState();
        }
    }
}
