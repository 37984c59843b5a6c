/*
 * Drives the player character's Spine animation from combat and prestige events. An attack sets
 * _attackPending until the hit animation event applies the damage, and while it is pending the
 * narrower interruption table is used. Critical hits gather in wasCrit until the hit event uses
 * them to pick the sound and camera shake. During prestige the default state is pinned to
 * Celebrating and the HP bar is hidden; both are restored when prestige ends.
 */
using UnityEngine;
using Spine.Unity;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections.Generic;
using System.Collections;

public class PlayerCharacterAnimation : BasePlayerCharacterAnimation<SkeletonAnimation>
{
    /// <summary>
    /// Compared with VALID_INTERRUPTIONS, the Attacking entry here leaves out Attacking, and Hit
    /// and Defeated have no entries at all.
    /// </summary>
    static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS_ATTACK_PENDING = new Dictionary<CharacterAnimationState, CharacterAnimationState[]>{
        {
            CharacterAnimationState.Attacking, new[]{CharacterAnimationState.Special, CharacterAnimationState.Celebrating}
        }
    };

    static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS = new Dictionary<CharacterAnimationState, CharacterAnimationState[]>{
        {
            CharacterAnimationState.Attacking, new[]{CharacterAnimationState.Special, CharacterAnimationState.Attacking, CharacterAnimationState.Celebrating}
        },
        {
            CharacterAnimationState.Hit, new[]{CharacterAnimationState.Attacking, CharacterAnimationState.Special, CharacterAnimationState.Celebrating}
        },
        {
            CharacterAnimationState.Defeated, new[]{CharacterAnimationState.Attacking, CharacterAnimationState.Hit, CharacterAnimationState.Special, CharacterAnimationState.Celebrating}
        }
    };

    /// <summary>
    /// The table is chosen on each read, so changing _attackPending takes effect at the next
    /// transition request.
    /// </summary>
    protected override Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions { get { return _attackPending ? VALID_INTERRUPTIONS_ATTACK_PENDING : VALID_INTERRUPTIONS; } }
    bool _attackPending;

    protected override int minGraphicsLevelForAnimation { get { return 0; } }

    CharacterAnimationState _defaultState;
    protected override CharacterAnimationState defaultState
    {
        get
        {
            // A pinned Celebrating overrides the knockout check. Otherwise the state is Defeated
            // while the player is knocked out, and Idle if not.
            if (_defaultState == CharacterAnimationState.Celebrating)
                return _defaultState;

            return PlayerManager.instance.Player.IsKnockedOut() ? CharacterAnimationState.Defeated : CharacterAnimationState.Idle;
        }
    }
    protected override bool showWhenDialogShowing { get { return false; } }

    protected override IEnumerator Start()
    {
        yield return base.Start();

        CombatManager.instance.OnPlayerAttack += OnAttack;
		CombatManager.instance.OnPlayerUsedSpecial += OnSpecial;
		GameController.instance.OnPrestigeAnimationBegin += OnPrestigeBegin;
		GameController.instance.OnPrestigeAnimationEnd += OnPrestigeEnd;
		CombatManager.instance.OnTeammateDamaged += OnTeammateDamaged;
		CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;

		SetUpTrailHooks();
	}


	protected override void OnDestroy()
	{
		base.OnDestroy();

		CombatManager.instance.OnPlayerAttack -= OnAttack;
		CombatManager.instance.OnPlayerUsedSpecial -= OnSpecial;
		GameController.instance.OnPrestigeAnimationBegin -= OnPrestigeBegin;
		GameController.instance.OnPrestigeAnimationEnd -= OnPrestigeEnd;
		CombatManager.instance.OnTeammateDamaged -= OnTeammateDamaged;
		CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOut;
	}

	public void OnAttack(double damge, bool wasCrit)
	{
		// The OR keeps an earlier crit when a later non-crit attack arrives before the hit event.
		// For example, a crit followed by a normal attack still leaves this true.
		this.wasCrit = this.wasCrit || wasCrit;

        RequestTransition(CharacterAnimationState.Attacking);
		// Set after the request, so the request itself is judged by the table that was active
		// before this attack.
		_attackPending = true;
	}

	public void OnSpecial(double damage)
	{
        RequestTransition(CharacterAnimationState.Special);
	}

	protected override void OnHitAnimationEvent()
	{
		base.OnHitAnimationEvent();

		// Opponent damage lands on the hit frame, after which the pending flag is cleared.
		CombatManager.instance.ApplyDamageToOpponent(PlayerManager.instance.Player);

		_attackPending = false;


        AudioManager.instance.PlaySound(wasCrit ? AudioManager.instance.teammateCritSounds : AudioManager.instance.teammateAttackSounds, AudioManager.SpamPriority);

        // A special gives a big shake; otherwise a crit gives a small one. wasCrit is then cleared
        // for the next attack.
        if (state == CharacterAnimationState.Special)
        {
            SceneSingleton<CameraShaker>.instance.BigShake();
        }
        else if (wasCrit)
        {
            SceneSingleton<CameraShaker>.instance.SmallShake();
        }

		wasCrit = false;
	}

	protected void OnPrestigeBegin()
	{
		RequestTransition(CharacterAnimationState.Celebrating);
		// Pinning the default keeps the character celebrating once the transition finishes.
		_defaultState = CharacterAnimationState.Celebrating;

		// Passing true also finds the HP bar while it is inactive.
		TeammateHP HPBar = GetComponentInChildren<TeammateHP>(true);
		if (HPBar != null)
		{
			HPBar.gameObject.SetActive(false);
		}
	}

	protected void OnPrestigeEnd()
	{
		// The default is reset first, so the Idle request and any later fallback agree.
		_defaultState = CharacterAnimationState.Idle;
		RequestTransition(CharacterAnimationState.Idle);

		TeammateHP HPBar = GetComponentInChildren<TeammateHP>(true);
		if (HPBar != null)
		{
			HPBar.gameObject.SetActive(true);
		}
	}

	public void OnTeammateDamaged(IAlliedCombatant teammate, double damage)
	{
		// Only the player's own combatant triggers a reaction; other teammates are ignored here.
		if (teammate == PlayerManager.instance.Player)
		{
			if (RequestTransition(CharacterAnimationState.Hit))
			{
                // The hit sound needs an accepted transition, but the flashing below runs on every
                // hit to the player.
                AudioManager.instance.PlaySound(teammate.IsFemale ? AudioManager.instance.femaleHitSounds : AudioManager.instance.maleHitSounds, 254);
            }

			StartFlashing();
		}
	}

	public void OnTeammateKnockedOut(IAlliedCombatant teammate)
	{
		// A knockout reuses the damage reaction with zero damage.
		OnTeammateDamaged(teammate, 0f);
	}

	protected void SetUpTrailHooks()
	{

	}
}
