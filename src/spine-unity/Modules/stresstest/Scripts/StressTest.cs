/*
 * Plays every animation of a SkeletonAnimation in turn every two seconds, looped on track 0, and
 * switches through its skins every ten seconds.
 */
using System;
using UnityEngine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonAnimation))]
public class StressTest : MonoBehaviour
{
    SkeletonAnimation skeleton;

    const float ANIMATION_CHANGE_TIME_SEC = 2f;
    float nextAnimationChangeTime;
    int animationIndex;

    const float SKIN_CHANGE_TIME_SEC = 10f;
    float nextSkinChangeTime;
    int skinIndex;

    void Start ()
    {
		skeleton = GetComponent<SkeletonAnimation>();
    }

    void Update ()
    {
        // Both next-change times start at 0, so the first frame after time zero switches both the
        // animation and the skin.
        if (Time.time > nextAnimationChangeTime)
        {
            nextAnimationChangeTime = Time.time + ANIMATION_CHANGE_TIME_SEC;
            CycleAnimation();
        }

        if (Time.time > nextSkinChangeTime)
        {
            nextSkinChangeTime = Time.time + SKIN_CHANGE_TIME_SEC;
            CycleSkin();
        }
    }

    void CycleAnimation ()
    {
        var animations = skeleton.Skeleton.Data.Animations;
        // The index is incremented before use, so with three animations the order is 1, 2, 0, 1.
        animationIndex = ((animationIndex + 1) % animations.Count);
        skeleton.AnimationState.SetAnimation(0, animations.Items[animationIndex].Name, true);
    }

    void CycleSkin ()
    {
        var skins = skeleton.Skeleton.Data.Skins;
        skinIndex = ((skinIndex + 1) % skins.Count);
        skeleton.skeleton.SetSkin(skins.Items[skinIndex]);
    }
}
