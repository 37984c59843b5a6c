/*
 * Character preview for the edit screen that requests an attack animation roughly once per second,
 * stays visible while dialogs are showing, and lets an attack be interrupted only by a special.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using IdleEngine.Helpers;

public class PreviewAnimation : BasePlayerCharacterAnimation<SkeletonAnimation>
{
	private float _lastAttackTime;
	private const float ATTACK_COOLDOWN = 1.0f;

	private static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS = new Dictionary<CharacterAnimationState, CharacterAnimationState[]>() {
		{ CharacterAnimationState.Attacking, new []{ CharacterAnimationState.Special } },
	};
	protected override Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions { get { return VALID_INTERRUPTIONS; } }
	protected override int minGraphicsLevelForAnimation { get { return 1; } }
    protected override bool showWhenDialogShowing { get { return true; } }

	protected override void Update()
	{
		base.Update();
		// A new attack is requested once more than one second has passed since the last one, e.g.
		// last at 3.0 s, next just after 4.0 s.
		if (Time.time > _lastAttackTime + ATTACK_COOLDOWN) {
			RequestTransition(CharacterAnimationState.Attacking);
			_lastAttackTime = Time.time;
		}
	}
}
