/*
 * Drives a Spine character skeleton through animation states. Start waits for the "MainGUI" scene
 * before it marks the object ready. SetSkeleton then loads skeleton data into a temporary child
 * and promotes it to the active skeleton once Spine has had a frame to apply it. State changes go
 * through RequestTransition and TransitionTo. Spine events set follow-up animations, spawn hit and
 * held effects, and choose draw-order separators. Update pulses a shader flash, and dialog events
 * hide or show the skeleton's child renderers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using Spine;
using IdleEngine;
using IdleEngine.Modules;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public abstract class CharacterAnimation<T> : MonoBehaviour, ICharacterAnimation
	where T : MonoBehaviour, ISkeletonComponent, IAnimationStateComponent
{
	/// <summary>
	/// Static fields belong to each constructed generic type, so each CharacterAnimation&lt;X&gt;
	/// looks up the shader property IDs once in Awake.
	/// </summary>
	private static bool flashPropertiesSet;
	protected static int flashAmountProperty;
	protected static int flashColorProperty;

	/// <summary>
	/// Length of one flash pulse; FLASH_GROUP_DURATION is how long pulsing lasts after the latest
	/// StartFlashing call.
	/// </summary>
	private const float SINGLE_FLASH_DURATION = 0.25f;
	private const float FLASH_GROUP_DURATION = 1.0f;
	private const string ATTACK_EFFECT_BONE = "fx-attack-01";
	private const string HOLD_EFFECT_BONE = "fx-hold-01";

	protected const string SKELETON_RESOURCE_PREFIX = "Animations/";

	public abstract CharacterAnimationDataType type { get; }
	protected abstract Dictionary<CharacterAnimationState, CharacterAnimationState[]> validInterruptions { get; }
	protected abstract int minGraphicsLevelForAnimation { get; }
	protected abstract bool showWhenDialogShowing { get; }

	/// <summary>
	/// Skeleton still being loaded; SetSkeleton compares it after each yield to find out whether a
	/// newer call replaced or destroyed it.
	/// </summary>
	private T tempSkeleton;
	private GameObject activeHeldGameObject;
	private MeshRenderer[] skeletonParts;
	/// <summary>
	/// float.MinValue for both times means no flash, so neither branch in Update fires.
	/// </summary>
	private float flashStartTime = float.MinValue;
	private float flashEndTime = float.MinValue;

	/// <summary>
	/// Sorting order of each child renderer after the sortingOrder offset is added; the root mesh
	/// renderer is never recorded.
	/// </summary>
	protected readonly Dictionary<MeshRenderer, int> partsDefaultDrawOrder = new Dictionary<MeshRenderer, int>();

	[SerializeField]
	[SortingLayerAttribute]
	private int sortingLayerID;

	[SerializeField]
	private int sortingOrder;

	[SerializeField]
	protected bool flipX;

	[SerializeField]
	private T emptySkeleton;

	/// <summary>
	/// Set by a "transition" event, played when the next TransitionTo re-enters the same state, and
	/// cleared by every TransitionTo.
	/// </summary>
	private string followupAnimation;
	protected bool wasCrit;
	private bool _started = false;

	protected T skeleton { get; private set; }
	protected MeshRenderer meshRenderer { get; private set; }

	protected CharacterAnimationState state { get; private set; }
	protected Color flashColor { get; set; }
	protected virtual CharacterAnimationState defaultState { get { return (CharacterAnimationState.Idle); } }
	protected bool attackPending { get; private set; }

	protected virtual void Awake()
	{
		if (!flashPropertiesSet) {
			flashAmountProperty = Shader.PropertyToID("_FlashAmount");
			flashColorProperty = Shader.PropertyToID("_FlashColor");
			flashPropertiesSet = true;
		}
	}

	/// <summary>
	/// Polls every 0.1 s until the "MainGUI" scene is loaded. Dialog handlers are attached, and
	/// _started is set, only after that.
	/// </summary>
	protected virtual IEnumerator Start()
	{
		GraphicsSettingsManager.instance.OnQualityChanged += this.OnGraphicsQualityChanged;

		bool readyToGo = false;

		while (!readyToGo)
		{
			Scene UIScene = SceneManager.GetSceneByName("MainGUI");
			if (UIScene.IsValid() && UIScene.isLoaded)
			{
				readyToGo = true;
				break;
			}

			yield return new WaitForSeconds(.1f);
		}

		if (!this.showWhenDialogShowing) {
			SceneSingleton<DialogManager>.instance.OnShowDialog += this.OnShowDialog;
			SceneSingleton<DialogManager>.instance.OnHideDialog += this.OnHideDialog;
		}

		this._started = true;
		yield break;
	}

	private void OnDestroy()
	{
		GraphicsSettingsManager.instance.OnQualityChanged -= this.OnGraphicsQualityChanged;

		if (!this.showWhenDialogShowing && SceneSingleton<DialogManager>.instance != null) {
			SceneSingleton<DialogManager>.instance.OnShowDialog -= this.OnShowDialog;
			SceneSingleton<DialogManager>.instance.OnHideDialog -= this.OnHideDialog;
		}
	}

	/// <summary>
	/// The flash is a triangle wave. With flashStartTime at 0, t=0.0625 gives loopTime 0.25 and
	/// amount 0.5; t=0.125 gives 1; t=0.1875 gives 0.5 again.
	/// </summary>
	protected virtual void Update()
	{
		if (Time.time < this.flashEndTime) {
			float timeProgressed = Time.time - this.flashStartTime;
			float loopTime = (timeProgressed % SINGLE_FLASH_DURATION) / SINGLE_FLASH_DURATION;

			if (loopTime <= 0.5f) {
				this.SetFlashAmount(Mathf.InverseLerp(0.0f, 0.5f, loopTime));
			}
			else {
				this.SetFlashAmount(Mathf.InverseLerp(1.0f, 0.5f, loopTime));
			}
		}
		else if (Time.time - Time.deltaTime <= this.flashEndTime) {
			this.SetFlashAmount(0.0f);
		}
	}

	/// <summary>
	/// Only the root renderer's materials get the flash value and the current flashColor; child
	/// parts are not touched.
	/// </summary>
	protected void SetFlashAmount(float flashAmount)
	{
		if (this.meshRenderer == null) {
			return;
		}

		Material[] materials = this.meshRenderer.materials;
		for (int i = 0; i < materials.Length; i++) {
			materials[i].SetFloat(flashAmountProperty, flashAmount);
			materials[i].SetColor(flashColorProperty, this.flashColor);
		}
	}

	private void OnGraphicsQualityChanged(int quality)
	{
		// Re-enters the current state by force so that TransitionTo checks
		// minGraphicsLevelForAnimation again against the new quality.
		this.RequestTransition(this.state, force: true);
	}

	private void OnShowDialog(GameObject dialog)
	{
		if (!this.showWhenDialogShowing && this.skeletonParts != null) {
			int length = this.skeletonParts.Length;
			for (int i = 0; i < length; i++) {
				this.skeletonParts[i].enabled = false;
			}
		}
	}

	private void OnHideDialog(GameObject dialog)
	{
		if (!this.showWhenDialogShowing && this.skeletonParts != null) {
			int length = this.skeletonParts.Length;
			for (int i = 0; i < length; i++) {
				this.skeletonParts[i].enabled = true;
			}
		}
	}

	/// <summary>
	/// Waits for Start, drops any earlier skeleton, and loads the new one. An empty or null name
	/// leaves the object with no skeleton.
	/// </summary>
	protected IEnumerator SetSkeleton(string skeletonName, string skinName, bool flippable = true, bool unloadBundle = false)
	{
		// Let the Start() function run before doing anything on this object.
		yield return new WaitUntil(() => {
			return this._started;
		});

		// An in-flight load from an earlier call is destroyed; that coroutine then sees sg !=
		// tempSkeleton and stops.
		if (this.tempSkeleton != null) {
			Destroy(this.tempSkeleton.gameObject);
			this.tempSkeleton = null;
		}

		// Spine handlers are detached before destroying so the old AnimationState no longer calls
		// into this object.
		if (this.skeleton != null) {
			this.skeleton.AnimationState.Complete -= this.ForceDefaultState;
			this.skeleton.AnimationState.Event -= this.OnAnimationEvent;
			Destroy(this.skeleton.gameObject);
			this.skeleton = null;
			this.meshRenderer = null;
			this.skeletonParts = null;
			this.partsDefaultDrawOrder.Clear();
		}

		if (string.IsNullOrEmpty(skeletonName) == false) {
			GameObject tempGameObject = Instantiate(this.emptySkeleton.gameObject);
			tempGameObject.transform.SetParent(this.transform, false);
			this.tempSkeleton = tempGameObject.GetComponent<T>();
			var sg = this.tempSkeleton;

			// Skins that must not be flipped use the "-right" variant when flipX is set, in place
			// of flipping a "-left" skin.
			if (!flippable && this.flipX) {
				skinName = skinName.Replace("-left", "-right");
			}

			string skeletonBundlePath = SKELETON_RESOURCE_PREFIX + skeletonName;

			SkeletonDataAsset sda = null;

			// This is really ugly, but avoids multi threading issues.
			// If already in a preload, keep waiting, else if could be loaded already from last time, we can just get it
			// from spine async loader, else just do a blocking load as last resort.
			while (Singleton<SpineAsyncLoader>.instance.HasStartedPreloading(skeletonBundlePath))
			{
				if (Singleton<SpineAsyncLoader>.instance.IsPreloadComplete(skeletonBundlePath)) {
					sda = Singleton<SpineAsyncLoader>.instance.GetSkeletonData(skeletonBundlePath);
					break;
				}

				yield return null;
			}

			// Last resort, OR we didn't have the asset bundle preloaded.
			if (sda == null) {
				// Blocking load, reached when no preload was started for this path.
				sda = BackendManager.instance.LoadAsset<SkeletonDataAsset>(skeletonBundlePath, unloadBundle: unloadBundle);
			}

			// A newer SetSkeleton call may have replaced or destroyed the temp skeleton while this
			// one was loading.
			if (sg == null || sg != this.tempSkeleton) {
				yield break;
			}

			// Any T that is not a SkeletonAnimation is handled as a SkeletonGraphic, which needs
			// an explicit Initialize.
			SkeletonAnimation skeletonAnimation = this.tempSkeleton as SkeletonAnimation;
			if (skeletonAnimation != null) {
				skeletonAnimation.initialSkinName = skinName;
				skeletonAnimation.skeletonDataAsset = sda;
			}
			else {
				SkeletonGraphic skeletonGraphic = this.tempSkeleton as SkeletonGraphic;
				skeletonGraphic.initialSkinName = skinName;
				skeletonGraphic.skeletonDataAsset = sda;
				skeletonGraphic.Initialize(overwrite: false);
			}

			this.tempSkeleton.Skeleton.FlipX = this.flipX;

			// Wait for spine to apply this texture
			yield return null;

			// Check if the temp skeleton has been destroyed.
			if (sg == null || sg != this.tempSkeleton) {
				yield break;
			}

			// Promotion happens only after the extra frame, so the previous state never shows an
			// unprepared skeleton.
			this.skeleton = this.tempSkeleton;
			this.tempSkeleton = null;
			this.meshRenderer = this.skeleton.GetComponent<MeshRenderer>();
			this.partsDefaultDrawOrder.Clear();
			this.skeletonParts = this.skeleton.GetComponentsInChildren<MeshRenderer>();
			int length = this.skeletonParts.Length;

			// Each child is offset into this character's sorting range; for example, child order 3
			// with sortingOrder 10 becomes 13, which is recorded. Children start hidden if a
			// dialog is open and the subclass hides during dialogs.
			for (int i = 0; i < length; i++) {
				if (this.skeletonParts[i] != this.meshRenderer) {
					this.skeletonParts[i].sortingOrder += sortingOrder;
					this.skeletonParts[i].sortingLayerID = sortingLayerID;
					this.skeletonParts[i].enabled = this.showWhenDialogShowing || !SceneSingleton<DialogManager>.instance.IsAnyDialogShowing();
					this.partsDefaultDrawOrder.Add(this.skeletonParts[i], this.skeletonParts[i].sortingOrder);
				}
			}

			this.SetFlashAmount(0.0f);

			// Subscribing to Complete makes every finished track-0 animation fall back to the
			// default state; ForceDefaultState starts it right away.
			this.skeleton.AnimationState.Complete += this.ForceDefaultState;
			this.skeleton.AnimationState.Event += this.OnAnimationEvent;
			this.ForceDefaultState();
		}
	}

	/// <summary>
	/// Matches Spine's Complete handler signature; completions on tracks other than 0, such as
	/// effect tracks, are ignored.
	/// </summary>
	private void ForceDefaultState(
		Spine.AnimationState state = null,
		int trackIndex = 0,
		int loopCount = 0)
	{
		if (trackIndex == 0) {
			this.RequestTransition(this.defaultState, force: true);
		}
	}

	/// <summary>
	/// A state with no entry in validInterruptions allows any move. From Unknown, or into Defeated,
	/// the table is bypassed. For example, if Attacking maps to only Idle, a request for Special
	/// fails unless forced. Nothing happens without a skeleton.
	/// </summary>
	protected bool RequestTransition(
		CharacterAnimationState newState,
		bool force = false)
	{
		CharacterAnimationState[] validTransitions;
		bool canTransition =
			!this.validInterruptions.TryGetValue(this.state, out validTransitions) ||
			validTransitions.Contains(newState);
		bool needsForce = this.state == CharacterAnimationState.Unknown || newState == CharacterAnimationState.Defeated;

		if (this.skeleton != null) {
			if (force || canTransition || needsForce) {
				this.TransitionTo(newState);
				return (true);
			}
		}

		return (false);
	}

	/// <summary>
	/// Picks the animation for newState. The state and attackPending are updated even when quality
	/// is too low to restart the animation.
	/// </summary>
	protected void TransitionTo(CharacterAnimationState newState)
	{
		string mainAnimationName =
			CharacterAnimationDataManager.instance.GetRandomAnimationName(this, newState);
		string[] exceptions = CharacterAnimationDataManager.instance.GetSlotResetExceptions(this);

		// A pending follow-up wins only when re-entering the same state, as when ForceDefaultState
		// re-requests the default after a completion.
		if (this.state == newState && !string.IsNullOrEmpty(this.followupAnimation)) {
			if (GraphicsSettingsManager.instance.GetQualityLevel() >= this.minGraphicsLevelForAnimation) {
				this.skeleton.ResetAndStartAnimation(this.followupAnimation, exceptions: exceptions);
				this.ResetDrawOrder();
			}
			this.PlaySpineEffect(this.followupAnimation);
		}
		else if (mainAnimationName != null) {
			if (GraphicsSettingsManager.instance.GetQualityLevel() >= this.minGraphicsLevelForAnimation) {
				this.skeleton.ResetAndStartAnimation(mainAnimationName, exceptions: exceptions);
				this.ResetDrawOrder();
			}
			this.PlaySpineEffect(mainAnimationName);
		}
		else {
			this.skeleton.ResetAnimation(exceptions: exceptions);
			this.ResetDrawOrder();
		}
		this.state = newState;
		this.followupAnimation = null;

		// Only Attacking and Special expect a "hit" event.
		if (this.state == CharacterAnimationState.Attacking || this.state == CharacterAnimationState.Special)
			this.attackPending = true;
		else
			this.attackPending = false;
	}

	/// <summary>
	/// Plays the spine effect that belongs to the given animation, if there is one, on the first open track.
	/// </summary>
	protected void PlaySpineEffect(string mainAnimationName) 
	{
		// Quality is checked here as well, so below minGraphicsLevelForAnimation no effect plays
		// either.
		string effectName = CharacterAnimationDataManager.instance.GetSpineEffectName(this, mainAnimationName);
		
		if (effectName != null && this.skeleton != null &&
			(GraphicsSettingsManager.instance.GetQualityLevel() >= this.minGraphicsLevelForAnimation)) {
			this.skeleton.PlayOnFirstOpenTrack(effectName, loop: false);
		}
	}

	private void OnAnimationEvent(
		Spine.AnimationState state,
		int trackIndex,
		Spine.Event e)
	{
		this.OnAnimationEvent(e);
	}

	protected virtual void OnAnimationEvent(Spine.Event e)
    {
		switch (e.Data.Name) {
			// A hit with no pending attack logs the name of the track-0 animation and spawns
			// nothing.
			case "hit": {
					if (this.attackPending)
						this.OnHitAnimationEvent();
					else
						Debug.LogWarningFormat(
						this,
						"{0} received a hit animation event when an attack was not pending. Are there two hit events? Animation name: {1}",
						this,
						this.skeleton.AnimationState.Tracks.Items[0].Animation.Name);
				} break;
			case "transition": {
					if (string.IsNullOrEmpty(e.String) == true) {
						this.followupAnimation = null;
					}
					else {
						// A comma-separated list picks one entry at random, so "a, b" yields "a"
						// or "b" after trimming.
						this.followupAnimation = e.String.Split(new char[] { ',' }).Random().Trim();
					}
				} break;
			case "hold": {
					// Any previous held effect is recycled first, even when a dialog then stops a
					// new one from spawning.
					if (this.activeHeldGameObject != null) {
						Destroy(this.activeHeldGameObject.GetComponent<BoneFollower>());
						ObjectPool.instance.Recycle(this.activeHeldGameObject);
						this.activeHeldGameObject = null;
					}
					if (!this.showWhenDialogShowing && SceneSingleton<DialogManager>.instance.IsAnyDialogShowing()) {
						break;
					}
					string animationName = this.skeleton.AnimationState.GetCurrent(0).Animation.Name;
					GameObject heldEffect = (this.activeHeldGameObject = CharacterAnimationDataManager.instance.SpawnHeldEffect(this, animationName));
					if (heldEffect != null) {
						heldEffect.transform.SetParent(this.skeleton.transform, worldPositionStays: false);
						heldEffect.transform.localPosition = Vector3.zero;
						ParticleSystemRenderer[] particles = heldEffect.GetComponentsInChildren<ParticleSystemRenderer>();
						for (int i = 0; i < particles.Length; i++) {
							particles[i].sortingOrder += this.sortingOrder;
							particles[i].sortingLayerID = this.sortingLayerID;
						}
						// The effect tracks the hold bone and follows the skeleton's flip.
						BoneFollower follower = heldEffect.AddComponent<BoneFollower>();
						follower.boneName = HOLD_EFFECT_BONE;
						follower.followSkeletonFlip = true;
						follower.SkeletonRenderer = this.skeleton as SkeletonRenderer;
					}
				} break;
			case "draw_order": {
					this.OnDrawOrderAnimationEvent(e.String);
				} break;
		}
	}

	/// <summary>
	/// Clearing attackPending makes later hits in the same attack only log a warning. The held
	/// effect ends, and the attack effect is spawned one frame-end later.
	/// </summary>
	protected virtual void OnHitAnimationEvent()
	{
		this.attackPending = false;

		if (this.activeHeldGameObject != null) {
			Destroy(this.activeHeldGameObject.GetComponent<BoneFollower>());
			ObjectPool.instance.Recycle(this.activeHeldGameObject);
		}
		this.activeHeldGameObject = null;

		string animationName = this.skeleton.AnimationState.GetCurrent(0).Animation.Name;
		this.StartCoroutine(WaitCreateAttackEffect(animationName));
	}

	/// <summary>
	/// Replaces the separator list with the single named slot; ResetDrawOrder clears it again on
	/// each transition.
	/// </summary>
	protected virtual void OnDrawOrderAnimationEvent(string slotName)
	{
		SkeletonRenderer sr = this.skeleton as SkeletonRenderer;
		if (sr != null) {
			List<Slot> slots = sr.separatorSlots;
			slots.Clear();
			slots.Add(sr.Skeleton.FindSlot(slotName));
		} 
	}

	/// <summary>
	/// Skipped while a dialog hides this character. After the frame ends, the skeleton is checked
	/// again because SetSkeleton may have destroyed it.
	/// </summary>
	private IEnumerator WaitCreateAttackEffect(string animationName)
	{
		if (this.showWhenDialogShowing || SceneSingleton<DialogManager>.instance.IsAnyDialogShowing() == false) {
			yield return new WaitForEndOfFrame();

			if (this.skeleton == null) {
				yield break;
			}

			Bone attackEffectBone = this.skeleton.Skeleton.FindBone(ATTACK_EFFECT_BONE);

			if (attackEffectBone == null) {
				Debug.LogErrorFormat(this, "Could not find bone {0} in {1}", ATTACK_EFFECT_BONE, this);
				yield break;
			}

			// Spine bone world coordinates are relative to the skeleton, so they are used as the
			// local position under the skeleton's transform.
			Vector3 attackEffectPoint = new Vector3(attackEffectBone.WorldX, attackEffectBone.WorldY, 0.0f);

			GameObject attackEffect = CharacterAnimationDataManager.instance.SpawnAttackEffect(this, animationName);
			if (attackEffect != null) {
				attackEffect.transform.SetParent(this.skeleton.transform, worldPositionStays: false);
				attackEffect.transform.localPosition = attackEffectPoint;
				ParticleSystemRenderer[] particles = attackEffect.GetComponentsInChildren<ParticleSystemRenderer>();
				for (int i = 0; i < particles.Length; i++) {
					particles[i].sortingOrder += this.sortingOrder;
					particles[i].sortingLayerID = this.sortingLayerID;
				}
			}
		}
	}

	/// <summary>
	/// Extends the flash window; the start time resets only when no flash is running. For example,
	/// calls at t=0 and t=0.6 pulse from 0 until 1.6 without restarting the phase.
	/// </summary>
	protected void StartFlashing()
	{
		if (Time.time > this.flashEndTime) {
			this.flashStartTime = Time.time;
		}
		this.flashEndTime = Time.time + FLASH_GROUP_DURATION;
	}

	/// <summary>
	/// Clears both times to the no-flash value and zeroes the shader value right away.
	/// </summary>
	protected void StopFlashing()
	{
		this.flashStartTime = float.MinValue;
		this.flashEndTime = float.MinValue;
		this.SetFlashAmount(0.0f);
	}

	/// <summary>
	/// Clears the separator slots set by draw_order events, so a new animation starts with no
	/// separators.
	/// </summary>
	protected virtual void ResetDrawOrder () {
		SkeletonRenderer sr = this.skeleton as SkeletonRenderer;
		if (sr != null) {
			List<Slot> slots = sr.separatorSlots;
			slots.Clear();
		} 
	}
}
