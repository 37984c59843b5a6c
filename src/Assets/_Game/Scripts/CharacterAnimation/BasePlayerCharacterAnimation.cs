using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Spine;
using Spine.Unity;

using UnityEngine;

public abstract class BasePlayerCharacterAnimation<T> : CharacterAnimation<T>
    where T : MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
{
    // Skins are set by name, so take care when changing player data
    private const string MALE_SKELETON = "Player/player-male/player-male_SkeletonData";
    private const string FEMALE_SKELETON = "Player/player-female/player-female_SkeletonData";
    private const string DEFAULT_SKIN = "player-male-01";

    private const string HEAD_ATTACHMENT_SLOT = "headwear-01";
    private const string HEAD_ATTACHMENT_SLOT_2 = "headwear-02";
    private const string BODY_ATTACHMENT_SLOT = "backwear-01";
    private const string BODY_ATTACHMENT_SLOT_2 = "backwear-02";
    private const string BODY_ATTACHMENT_SLOT_3 = "backwear-03";

    private const string ANIMATION_EFFECT_FORMAT = "{0}-fx-{1}";

    private readonly Dictionary<IdleEngine.Models.Attire.Category, string[]> categorySlots;

    protected BasePlayerCharacterAnimation()
    {
        categorySlots = new Dictionary<IdleEngine.Models.Attire.Category, string[]> {{
            IdleEngine.Models.Attire.Category.Body, new [] {
                BODY_ATTACHMENT_SLOT, BODY_ATTACHMENT_SLOT_2, BODY_ATTACHMENT_SLOT_3
            }}, {

            IdleEngine.Models.Attire.Category.Head, new [] {
                HEAD_ATTACHMENT_SLOT, HEAD_ATTACHMENT_SLOT_2
            }
            }};
    }

    public override CharacterAnimationDataType type
    {
        get
        {
            return CharacterAnimationDataType.Player;
        }
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();

        Singleton<IdleEngine.Modules.AttireManager>.instance.OnAttireChanged += OnAttireChanged;

        yield return SetAllAttire();
    }

    protected virtual void OnDestroy()
    {
        Singleton<IdleEngine.Modules.AttireManager>.instance.OnAttireChanged -= OnAttireChanged;
    }

    public void OnAttireChanged(IdleEngine.Models.Attire attire, IdleEngine.Models.Attire.Category category)
    {
        StartCoroutine(ChangeAttire(category));
    }

    private IEnumerator SetAllAttire()
    {
        yield return ChangeAttire(IdleEngine.Models.Attire.Category.Skin);
        yield return ChangeAttire(IdleEngine.Models.Attire.Category.FX);
    }

    private IEnumerator ChangeAttire(IdleEngine.Models.Attire.Category category)
    {
        IdleEngine.Models.Attire attire = Singleton<IdleEngine.Modules.AttireManager>.instance.GetSelectedAttire(category);

        switch (category)
        {
            case IdleEngine.Models.Attire.Category.Skin:

                string skinName = (null == attire) ? DEFAULT_SKIN : attire.attachment;
                string skeletonName = skinName.Contains("female") ? FEMALE_SKELETON : MALE_SKELETON;

                yield return StartCoroutine(SetSkeleton(skeletonName, skinName, true, false));
                yield return ChangeAttire(IdleEngine.Models.Attire.Category.Head);
                yield return ChangeAttire(IdleEngine.Models.Attire.Category.Body);
                break;
            
            case IdleEngine.Models.Attire.Category.Head:
            case IdleEngine.Models.Attire.Category.Body:
                
                while(null == skeleton || null == skeleton.Skeleton)
                {
                    yield return null;
                }

                foreach(string slotName in categorySlots[category])
                {
                    if(null == attire || attire.slotName != slotName)
                    {
                        skeleton.Skeleton.SetAttachment(slotName, null);
                    }
                    else
                    {
                        skeleton.Skeleton.SetAttachment(slotName, attire.attachment);
                    }
                }

                break;
            
            case IdleEngine.Models.Attire.Category.FX:
                // No weapons or FX in this version.
                break;
        }
    }

    protected override void OnDrawOrderAnimationEvent(string slotName)
    {
        base.OnDrawOrderAnimationEvent(slotName);

        foreach (var slotMesh in partsDefaultDrawOrder)
        {
            slotMesh.Key.sortingOrder = slotMesh.Value;
        }
    }

    protected override void ResetDrawOrder()
    {
        base.ResetDrawOrder();

        if (partsDefaultDrawOrder.Count > 0)
        {
            int max = partsDefaultDrawOrder.Values.Max();

            foreach (var slotMesh in partsDefaultDrawOrder)
            {
                slotMesh.Key.sortingOrder = max;
            }
        }
    }
}
