using System.Collections;
using System.Collections.Generic;

using Spine;
using Spine.Unity;

using UnityEngine;

public abstract class BaseOpponentAnimation<T> : CharacterAnimation<T>
    where T : MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
{
    protected static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS =
        new Dictionary<CharacterAnimationState, CharacterAnimationState[]> {
            {
                CharacterAnimationState.Hit, new [] { CharacterAnimationState.Attacking, CharacterAnimationState.Hit }
            }
        };

    protected const float FADE_OUT_TIME = 0.1f;
    protected const float EMPTY_TIME = 0.1f;
    protected const float SCALE_IN_TIME = 0.1f;
    protected const float SCALE_START_FACTOR = 0.75f;

    protected Vector3 _initialScale;
    protected IdleEngine.Models.Opponent opponent;

    public override CharacterAnimationDataType type
    {
        get
        {
            if (null != opponent && opponent.OppType == IdleEngine.Models.Opponent.OpponentType.Boss)
            {
                return CharacterAnimationDataType.Boss;
            }

            return CharacterAnimationDataType.Jobber;
        }
    }

    protected override Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions
    {
        get { return VALID_INTERRUPTIONS; }
    }

    protected override void Awake()
    {
        base.Awake();

        _initialScale = transform.localScale;
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();
    }

    protected IEnumerator SetOpponent(IdleEngine.Models.Opponent opponent)
    {
        this.opponent = opponent;
        SetFlip();

        yield return SetSkeleton(
            opponent.SkeletonName,
            opponent.SkeletonSkin,
            true,
            false
        );
    }

    private void SetFlip()
    {
        switch (opponent.flip)
        {
            case IdleEngine.Models.Opponent.Flip.Always:
                flipX = true;
                break;
            case IdleEngine.Models.Opponent.Flip.Never:
                flipX = false;
                break;
            case IdleEngine.Models.Opponent.Flip.Random:
                flipX = Random.Range(0, 2) == 0;
                break;
        }
    }
}
