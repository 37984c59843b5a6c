/*
 * Drives the Spine animation of one combat teammate slot, picked by teammateIndex and looked up
 * from CombatManager on every access. Start subscribes to combat and asset-bundle events and
 * forces a first skeleton load. It then polls until the MainGUI scene is loaded before subscribing
 * to prestige events, and OnDestroy removes all of these. Combat events for the matching teammate
 * become state transition requests, while the hit animation event applies damage, sound and camera
 * shake. Skeletons come from a downloaded asset or a fallback bundle and are rescaled from the
 * scale captured in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TeammateAnimation : CharacterAnimation<Spine.Unity.SkeletonAnimation>
{
    /// <summary>
    /// Slot index passed to CombatManager.GetTeammate; the inspector limits it to 0..3.
    /// </summary>
    [SerializeField, Range(0, 3)] int teammateIndex;

    /// <summary>
    /// Scale at Awake; SetSkeleton multiplies this stored value, not the current scale, so repeated
    /// skeleton changes do not compound.
    /// </summary>
    protected Vector3 _initialScale;

    public override CharacterAnimationDataType type { get { return CharacterAnimationDataType.Teammate; } }

    protected override Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions { get { return VALID_INTERRUPTIONS; } }
    /// <summary>
    /// A knocked-out teammate rests in Defeated instead of Idle; an empty slot defaults to Idle.
    /// </summary>
    protected override CharacterAnimationState defaultState { get { return Teammate != null && Teammate.IsKnockedOut() ? CharacterAnimationState.Defeated : CharacterAnimationState.Idle; } }
    protected override int minGraphicsLevelForAnimation { get { return 0; } }
    protected override bool showWhenDialogShowing { get { return false; } }

    /// <summary>
    /// Maps a state to an array of other states, consumed by the base class through
    /// validInterruptions.
    /// </summary>
    private static readonly Dictionary<CharacterAnimationState, CharacterAnimationState[]> VALID_INTERRUPTIONS = new Dictionary<CharacterAnimationState, CharacterAnimationState[]>
    {
        { CharacterAnimationState.Attacking, new []{ CharacterAnimationState.Special }},
        { CharacterAnimationState.Hit, new []{ CharacterAnimationState.Attacking, CharacterAnimationState.Special }},
        { CharacterAnimationState.Defeated, new []{ CharacterAnimationState.Attacking, CharacterAnimationState.Hit, CharacterAnimationState.Special }}
    };

    /// <summary>
    /// Resolved fresh on each access, so a roster change is seen at once; it can be null for an
    /// empty slot, which callers check.
    /// </summary>
    public Teammate Teammate { get { return CombatManager.instance.GetTeammate(teammateIndex); } }

    protected override void Awake()
    {
        base.Awake();

        _initialScale = transform.localScale;
    }

    protected override IEnumerator Start()
    {
        yield return base.Start();
        
        flashColor = Color.red;

        // CombatManager and BackendManager are used directly here, while GameController's events
        // wait for AttachListeners.
        CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
        CombatManager.instance.OnTeammateAttack += OnAttack;
        CombatManager.instance.OnTeammateDamaged += OnTeammateDamaged;
        CombatManager.instance.OnTeammateUsedSpecial += OnSpecial;
        CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;
        BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleDownloaded;

        // Make sure we set the skeleton at least once
        OnTeammatesChanged(null);

        StartCoroutine(AttachListeners()); // GameController doesn't exist yet, so we have to wait a frame.
    }

    /// <summary>
    /// Attaches the event listeners to various managers.
    /// This must be called from a coroutine because we must verify that the main GUI scene has been loaded,
    /// so all singletons are guaranteed to exist.
    /// </summary>
    private IEnumerator AttachListeners()
    {
        bool readyToGo = false;
        // The loop ends only through the break below, rechecking every half second until MainGUI
        // is both valid and loaded.
        while (!readyToGo)
        {
            Scene UIScene = SceneManager.GetSceneByName("MainGUI");
            if (UIScene.IsValid() && UIScene.isLoaded)
            {
                // Wait until the main GUI scene is loaded to begin adding listeners.
                break;
            }

            yield return new WaitForSeconds(0.5f);
        }

        GameController.instance.OnPrestigeAnimationBegin += OnPrestigeAnimationBegan;
        GameController.instance.OnPrestigeAnimationEnd += OnPrestigeAnimationEnded;
    }

    void OnDestroy()
    {
        CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
		CombatManager.instance.OnTeammateAttack -= OnAttack;
		CombatManager.instance.OnTeammateDamaged -= OnTeammateDamaged;
		CombatManager.instance.OnTeammateUsedSpecial -= OnSpecial;
		CombatManager.instance.OnTeammateKnockedOut -= OnTeammateKnockedOut;
		BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleDownloaded;
        GameController.instance.OnPrestigeAnimationBegin -= OnPrestigeAnimationBegan;
        GameController.instance.OnPrestigeAnimationEnd -= OnPrestigeAnimationEnded;
    }

    public void OnTeammatesChanged(IList<Teammate> teammates)
    {
        // The list argument is ignored and the skeleton is recomputed from the current Teammate,
        // which is why Start can pass null.
        StartCoroutine(SetSkeleton());
    }

    IEnumerator SetSkeleton()
    {
        // Either remove the animation we have or set the new one
        if (Teammate == null)
            yield return SetSkeleton(null, null, true, false);
        else
        {
            // Three outcomes: a downloaded asset uses the teammate's own skin and flippable flag,
            // a mapped fallback uses a skin taken from the fallback file name and is always
            // flippable, and no fallback clears the skeleton.
            if (BackendManager.instance.IsAssetDownloaded(Teammate.SkeletonName, true))
                yield return SetSkeleton(Teammate.SkeletonName, Teammate.SkeletonSkin, Teammate.Flippable, false);
            else
            {
                // Asset not downloaded; track down its fallback asset bundle
                string skelName = Teammate.SkeletonName;
                string skelNameNoExt = Path.GetFileNameWithoutExtension(skelName);

                string fallbackAsset;
                if (BackendManager.instance.fileToFallbacksMap.TryGetValue(skelNameNoExt, out fallbackAsset))
                {
                    // For example, a fallback path "Hero_SkeletonData.asset" gives the skin name
                    // "Hero".
                    string defaultSkin = Path.GetFileNameWithoutExtension(fallbackAsset).Replace("_SkeletonData", string.Empty);
                    yield return SetSkeleton(Teammate.SkeletonName, defaultSkin, true, false);
                }
                else
                {
                    yield return SetSkeleton(null, null, true, false);
                }
            }
            
            // Adjust the character's scale
            transform.localScale = new Vector3(_initialScale.x * Teammate.SkeletonScale.x, _initialScale.y * Teammate.SkeletonScale.y, _initialScale.z * Teammate.SkeletonScale.z);
        }
    }

    protected override void OnHitAnimationEvent()
    {
        base.OnHitAnimationEvent();

        // Damage lands when the animation reaches its hit event, not when OnAttack is raised.
        CombatManager.instance.ApplyDamageToOpponent(Teammate);

        AudioManager.instance.PlaySound(wasCrit ? AudioManager.instance.teammateCritSounds : AudioManager.instance.teammateAttackSounds);
        
        if (wasCrit)
        {
            AudioManager.instance.PlayVoiceOver("critical_hit", "teammate");
        }
        
        // Special attacks always get the big shake; other attacks shake only on a crit, and then
        // only slightly.
        if (state == CharacterAnimationState.Special)
        {
            CameraShaker.instance.BigShake();
        }
        else if (wasCrit)
        {
            CameraShaker.instance.SmallShake();
        }

        // Clears the crit gathered by OnAttack so the next attack starts as a non-crit.
        wasCrit = false;
    }

    public void OnTeammateDamaged(IAlliedCombatant teammate, double damage)
    {
		// Reference comparison against this slot's teammate, so events for other slots are
		// ignored.
		if (teammate ==  Teammate) 
		{
            // The hit sound plays only if the Hit transition is accepted, but the red flash set in
            // Start plays either way.
            if(RequestTransition(CharacterAnimationState.Hit))
            {
                AudioManager.instance.PlaySound(teammate.IsFemale ? AudioManager.instance.femaleHitSounds :AudioManager.instance.maleHitSounds);
            }
			StartFlashing ();
		}
    }

    public void OnAttack(Teammate teammate, double damage, bool wasCrit)
    {
        if (teammate == Teammate)
        {
            // If just attacked a crit, remember it till the animation completes
            this.wasCrit = this.wasCrit || wasCrit;
            
            RequestTransition(CharacterAnimationState.Attacking);
        }
    }

    public void OnSpecial(Teammate teammate, double damage)
    {
        if (teammate == Teammate)
        {
            RequestTransition(CharacterAnimationState.Special);
        }
    }

    public void OnTeammateKnockedOut(IAlliedCombatant teammate)
    {
        // Reuses the damage path with zero damage, so a knockout requests Hit and flashes, and
        // defaultState reports Defeated once the teammate is knocked out.
        OnTeammateDamaged(teammate, 0.0);
    }

    private void OnPrestigeAnimationBegan()
    {
        // Hides the whole object for the prestige animation; OnPrestigeAnimationEnded shows it
        // again.
        gameObject.SetActive(false);
    }

    private void OnPrestigeAnimationEnded()
    {
        gameObject.SetActive(true);
    }

    private void OnAssetBundleDownloaded(string bundle)
    {
        if (Teammate == null)
        {
            return;
        }

        string skelNameNoExt = Path.GetFileNameWithoutExtension(Teammate.SkeletonName);

        string downloadedBundle;
        // Refreshes only when the reported bundle is the one mapped to the current skeleton's file
        // name without extension.
        if (BackendManager.instance.fileToBundleMap.TryGetValue(skelNameNoExt, out downloadedBundle) &&
            bundle == downloadedBundle)
        {
            // Skeleton we're using was re-downloaded; refresh
            StartCoroutine(SetSkeleton());
        }
    }
}
