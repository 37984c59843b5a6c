using Facebook.Unity;
using IdleEngine.Modules;
using Spine;
using Spine.Unity;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Collections.Generic;


/// <summary>
/// Extensions to reset animations with keeping attachments. In Spine Runtime 3.4, AnimationState.ClearTrack is
/// not guaranteed to set the current pose to the setup pose and so attachments depending on any Peak animation 
/// fail.
/// </summary>
/// <remarks>
/// <para>This functions do not touch attachments explicitly overridden in other tracks.</para>
/// <para>Use with ISkeletonComponent and IAnimationStateComponent.</para>
/// </remarks>
public static class SkeletonAnimationExtensions
{
    /// <summary>
    /// Static scratch map reused by every call and cleared first, so entries from a previous
    /// skeleton never carry over.
    /// </summary>
    static Dictionary<string, string> attachmentsToKeep = new Dictionary<string, string>();

    public static void ResetAndStartAnimation<T>(this T skeleton, string name, bool loop = false, string[] exceptions = null)
        where T : ISkeletonComponent, IAnimationStateComponent
    {
        skeleton.ResetAndStartAnimation(0, name, loop, exceptions);
    }

    public static void ResetAndStartAnimation<T>(this T skeleton, int track, string name, bool loop, string[] exceptions = null)
        where T : ISkeletonComponent, IAnimationStateComponent
    {
        skeleton.ResetAnimation(track, exceptions);
        skeleton.AnimationState.SetAnimation(track, name, loop);
    }

    /// <summary>
    /// Attachments of slots named in exceptions are read before the reset, because SetToSetupPose
    /// overwrites them, and are then put back. Only the given track is cleared.
    /// </summary>
    public static void ResetAnimation<T>(this T skeleton, int track = 0, string[] exceptions = null)
        where T : ISkeletonComponent, IAnimationStateComponent
    {
        attachmentsToKeep.Clear();
        if (exceptions != null)
        {
            for (int i = 0; i < skeleton.Skeleton.Slots.Count; i++)
            {
                Slot slot = skeleton.Skeleton.Slots.Items[i];

                if (slot.Attachment != null && System.Array.IndexOf(exceptions, slot.Data.Name) >= 0)
                {
                    attachmentsToKeep[slot.Data.Name] = slot.Attachment.Name;
                }
            }
        }

        skeleton.AnimationState.ClearTrack(track);
        skeleton.Skeleton.SetToSetupPose();

        foreach (var kvp in attachmentsToKeep)
        {
            skeleton.Skeleton.SetAttachment(kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// Scans from minTrack for an empty track. If every existing track is busy, it plays on a new
    /// track at Tracks.Count. The default of 1 leaves track 0, used by ResetAndStartAnimation,
    /// alone.
    /// </summary>
    public static void PlayOnFirstOpenTrack<T>(this T skeleton, string animationName, bool loop, int minTrack = 1)
        where T : ISkeletonComponent, IAnimationStateComponent
    {
        int firstEmptyTrack;
        for (firstEmptyTrack = minTrack; firstEmptyTrack < skeleton.AnimationState.Tracks.Count; firstEmptyTrack++)
        {
            var entry = skeleton.AnimationState.Tracks.Items[firstEmptyTrack];
            if (entry == null)
            {
                break;
            }
        }

        skeleton.AnimationState.SetAnimation(firstEmptyTrack, animationName, loop);
    }
}
