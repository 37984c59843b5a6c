/*
 * Declares enums for character animation states and character data kinds, and an interface that
 * exposes a character's kind.
 */
using UnityEngine;

public enum CharacterAnimationState
{
    Unknown,
    Idle,
    Attacking,
    Hit,
    Special,
    Defeated,
    Celebrating
}

public enum CharacterAnimationDataType
{
    Player,
    Teammate,
    Jobber,
    Boss
}

public interface ICharacterAnimation
{
    CharacterAnimationDataType type { get; }
}
