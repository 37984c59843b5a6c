/*
 * Turns screen taps and left clicks that land outside UI into player attacks, tap-count records
 * and, at quality level 1 or above, a randomly chosen particle burst at the tap point. Update
 * reads input and calls OnClick. OnClick unpauses combat when no guide, dialog or circuit
 * animation blocks it, then attacks. Particle objects are pooled per prefab name and go back onto
 * their stack two seconds after playing. A separate pool of Spine click animations is filled in
 * Awake and refilled by OnAnimationComplete.
 */
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;

public class ClickReceiver : Singleton<ClickReceiver>
{
    /// <summary>
    /// When true, Update ignores all input, so taps produce no attacks or effects.
    /// </summary>
    public bool disable = false;

    [SerializeField] private GameObject _clickAnimation;

    private const int CLICK_POOL_SIZE = 16;
    /// <summary>
    /// Depth passed to ScreenToWorldPoint, which places each particle burst one world unit in front
    /// of the main camera.
    /// </summary>
    private const int CAMERA_TO_EMITTER_Z = 1;

    private Stack<SkeletonAnimation> _inactiveClickFX = new Stack<SkeletonAnimation>(CLICK_POOL_SIZE);
    /// <summary>
    /// Maps each clone's AnimationState back to its SkeletonAnimation, so the shared Complete
    /// handler can tell which object finished.
    /// </summary>
    private Dictionary<Spine.AnimationState, SkeletonAnimation> _clickFX = new Dictionary<Spine.AnimationState, SkeletonAnimation>();
    private RandomNoRepeat randomNoRpt;

    [SerializeField] private List<GameObject> particlePrefabs;

    /// <summary>
    /// Idle particle objects keyed by prefab name; two prefabs with the same name would share one
    /// stack.
    /// </summary>
    private Dictionary<string, Stack<GameObject>> prefabPool = new Dictionary<string, Stack<GameObject>>();

    protected override void Awake()
    {
        base.Awake();

        // Prewarms the pool with CLICK_POOL_SIZE inactive clones, each already subscribed to
        // OnAnimationComplete.
        for (int i = 0; i < CLICK_POOL_SIZE; i++)
        {
            CloneAnimation();
        }

        // Values from GetNextValue are used as indexes into particlePrefabs, so the count given
        // here must match that list.
        randomNoRpt = new RandomNoRepeat(particlePrefabs.Count);
    }

    private bool IsPositionOverUIObject(Vector2 position)
    {
        var eventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
        eventData.position = position;
        var results = new List<UnityEngine.EventSystems.RaycastResult>();
        UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, results);
        // A hit from any raycaster counts as over UI, and the tap is then ignored.
        return results.Count > 0;
    }

    private void Update()
    {
        if (disable)
        {
            return;
        }

        if (UnityEngine.EventSystems.EventSystem.current == null)
        {
            return;
        }

        // On mobile, only the first touch that began this frame outside UI triggers a click; the
        // break keeps it to one attack per frame even with several fingers down.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            for (int k = 0; k < Input.touchCount; k++)
            {
                Touch curTouch = Input.GetTouch(k);
                if (curTouch.phase == TouchPhase.Began && !IsPositionOverUIObject(curTouch.position))
                {
                    OnClick(curTouch.position);
                    break;
                }
            }
        }
        else if (Input.GetMouseButtonDown(0) && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            OnClick(Input.mousePosition);
        }
    }

    private SkeletonAnimation CloneAnimation()
    {
        GameObject obj = GameObject.Instantiate(_clickAnimation) as GameObject;
        obj.transform.SetParent(transform);
        obj.SetActive(false);
        SkeletonAnimation animation = obj.GetComponent<SkeletonAnimation>();
        animation.AnimationState.Complete += OnAnimationComplete;
        _inactiveClickFX.Push(animation);
        _clickFX.Add(animation.AnimationState, animation);
        return animation;
    }

    private void OnClick(Vector3 screenPosition)
    {
        // player is in knockout state, bail
        if (Singleton<IdleEngine.Modules.PlayerManager>.instance.Player.IsKnockedOut())
        {
            return;
        }

        // not guide, no opponent busy, no dialog open, and not circuit complete animation
        if (Singleton<GuideManager>.instance.HasGuideFinished()
            && !Singleton<GameController>.instance.revealCardDialog.isActiveAndEnabled
            && !SceneSingleton<DialogManager>.instance.IsAnyDialogShowing()
            && Singleton<GuideManager>.instance.GetActiveCharacterDialog() == null
            && !Singleton<GameController>.instance.CircuitCompletedAnimationShowing
            && !Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow)
        {
            // Both pause flags are cleared in one assignment chain. When any gate holds they stay
            // as they are, but the attack below still happens.
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = false;
        }

        Singleton<IdleEngine.Modules.CombatManager>.instance.PlayerAttack();

        Singleton<IdleEngine.Modules.AchievementManager>.instance.UpdateRecord("num_taps", 1);

        // The attack and the tap record have already run at this point, so a missing camera only
        // skips the visual effect.
        if (Camera.main == null)
        {
            return;
        }

        if (Singleton<GraphicsSettingsManager>.instance.GetQualityLevel() >= 1)
        {
            var whichPrefab = particlePrefabs[randomNoRpt.GetNextValue()];
            GameObject particleObj;

            Stack<GameObject> existing;
            // The stack is created even when a new object has to be instantiated, so TapWait
            // always finds a stack to return the object to.
            if (!prefabPool.TryGetValue(whichPrefab.name, out existing))
            {
                existing = new Stack<GameObject>();
                prefabPool[whichPrefab.name] = existing;
            }

            if (existing.Count > 0) //we have an existing pickup we can use
            {
                particleObj = existing.Pop();
            }
            else //instantiate a new one
            {
                particleObj = Instantiate(whichPrefab);
            }

            particleObj.transform.SetParent(transform);
            screenPosition.z = CAMERA_TO_EMITTER_Z;
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(screenPosition);
            particleObj.gameObject.SetActive(true);
            particleObj.transform.position = worldPosition;
            ParticleSystem particle = particleObj.GetComponent<ParticleSystem>();
            particle.Play();
            // After two seconds the object is pushed back onto its prefab's stack, ready for a
            // later tap.
            StartCoroutine(TapWait(whichPrefab.name, particleObj, 2.0f));
        }
    }

    private IEnumerator TapWait(string key, GameObject theObj, float wait)
    {
        yield return new WaitForSeconds(wait);

        // recycling part
        Stack<GameObject> existing;
        if (prefabPool.TryGetValue(key, out existing))
        {
            existing.Push(theObj);
        }
    }

    /// <summary>
    /// Runs on every clone's Complete event. It deactivates that clone and returns it to the
    /// inactive stack.
    /// </summary>
    private void OnAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        //disable if after it and push back into queue for reuse
        SkeletonAnimation animation = _clickFX[state];
        animation.gameObject.SetActive(false);
        _inactiveClickFX.Push(animation);
    }
}
