/*
 * Shows the current opponent's Spine skeleton, reacts to combat events and manages preloading and
 * freeing of skeleton assets. Start finishes base setup and loads the current opponent. It then
 * subscribes to combat, opponent-change and fade-out events. A coroutine waits for the MainGUI
 * scene before hooking prestige events and preloading the next opponent and the boss. Each
 * opponent change plays a defeat, fade-to-white, swap and scale-in sequence. _clearDataIndex
 * counts changes so that assets are purged now and then, and a fade-out purges at once and resets
 * the count.
 */
using UnityEngine;
using Spine.Unity;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;

public class OpponentAnimation : BaseOpponentAnimation<SkeletonAnimation>
{
    private static readonly Color FADE_OUT_COLOR = Color.white;
    private static readonly Color HIT_COLOR = Color.red;

    private static readonly string ROAR_O1_ANIMATION = "roar-01";

	int _clearDataIndex;
	/// <summary>
	/// The post-increment is compared with this limit, so a purge happens on the 53rd change since
	/// the last reset. That call sees 52, which is greater than 51.
	/// </summary>
	const int MAX_OPPONENTS_BEFORE_CLEAR = 51;

	protected override int minGraphicsLevelForAnimation { get { return 0; } }
	protected override bool showWhenDialogShowing { get { return false; } }

	protected override void Awake()
	{
		base.Awake();

		// Captured so that the scale-in after a change ends at the original size.
		_initialScale = transform.localScale;
	}

	protected override IEnumerator Start()
	{
		yield return base.Start();

		// Handlers are subscribed only after the first opponent is set, so none of them runs
		// before a skeleton exists.
		yield return SetOpponent(OpponentManager.instance.CurrentOpponent);

        CombatManager.instance.OnOpponentDamaged += OnHit;
		CombatManager.instance.OnOpponentAttack += OnAttack;
		OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
		SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut += OnFadedOut;

        StartCoroutine(AttachListeners());

		GuideManager.instance.SetComponentForKey("OpponentAnimation", this);
    }

    private IEnumerator AttachListeners()
    {
        bool readyToGo = false;
        // Polls every half second until MainGUI is valid and loaded, and only then hooks the
        // prestige events and preloads.
        while (!readyToGo)
        {
            Scene UIScene = SceneManager.GetSceneByName("MainGUI");
            if (UIScene.IsValid() && UIScene.isLoaded)
            {
                readyToGo = true;
                break;
            }
            yield return new WaitForSeconds(0.5f);
        }

        GameController.instance.OnPrestigeAnimationBegin += OnPrestigeAnimationBegan;
        GameController.instance.OnPrestigeAnimationEnd += OnPrestigeAnimationEnded;

        SpineAsyncLoader.instance.Preload(SKELETON_RESOURCE_PREFIX + OpponentManager.instance.NextOpponent.SkeletonName);
        SpineAsyncLoader.instance.Preload(SKELETON_RESOURCE_PREFIX + OpponentManager.instance.CurrentBoss.SkeletonName);
    }

    void OnDestroy()
    {
        CombatManager.instance.OnOpponentDamaged -= OnHit;
        CombatManager.instance.OnOpponentAttack -= OnAttack;
        OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
		GameController.instance.OnPrestigeAnimationBegin -= OnPrestigeAnimationBegan;
		GameController.instance.OnPrestigeAnimationEnd -= OnPrestigeAnimationEnded;

		SpineAsyncLoader.instance.ClearPreloadedAssets();

		GuideManager.instance.RemoveComponentForKey("OpponentAnimation");
	}

    public void OnOpponentChanged(Opponent opponent)
	{
		// The incoming skeleton is preloaded before the change coroutine loads it, and the one
		// after it is preloaded so it is ready next time.
		string changingPath = SKELETON_RESOURCE_PREFIX + opponent.SkeletonName;
		SpineAsyncLoader.instance.Preload(changingPath);

		StartCoroutine(AnimateOpponentChange(opponent));

		string afterPath = SKELETON_RESOURCE_PREFIX + OpponentManager.instance.NextOpponent.SkeletonName;
		SpineAsyncLoader.instance.Preload(afterPath);

		if (_clearDataIndex++ > MAX_OPPONENTS_BEFORE_CLEAR)
		{
			// Passes the two paths still in use, then lets Unity free any assets no longer
			// referenced.
			SpineAsyncLoader.instance.ClearPreloadedAssets(changingPath, afterPath);

			Resources.UnloadUnusedAssets();
			_clearDataIndex = 0;
		}
	}

	public void OnFadedOut()
	{
		// Dump the old data while the transition is off-screen, keeping only the next opponent
		SpineAsyncLoader.instance.ClearPreloadedAssets(SKELETON_RESOURCE_PREFIX + OpponentManager.instance.NextOpponent.SkeletonName);
		// For a boss, also frees unreferenced assets and forces a garbage collection while the
		// screen is covered.
		if (opponent != null && opponent.IsBoss)
		{
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		// The boss skeleton is preloaded again after the clear, so it stays ready.
		SpineAsyncLoader.instance.Preload(SKELETON_RESOURCE_PREFIX + OpponentManager.instance.CurrentBoss.SkeletonName);

		// Restarts the periodic purge count, because a purge has just happened.
		_clearDataIndex = 0;
	}

	protected override void OnHitAnimationEvent()
	{
		base.OnHitAnimationEvent();

		// Teammate damage lands on the animation's hit frame, so it lines up with the strike.
		CombatManager.instance.ApplyDamageToTeammates();

		SceneSingleton<CameraShaker>.instance.BigShake();

		Spine.TrackEntry hitEntry = skeleton.AnimationState.GetCurrent(0);
		// The roar sound plays only while track 0 is playing roar-01, with the voice chosen from
		// the current opponent's IsFemale.
		if (hitEntry != null && hitEntry.Animation.Name.Equals(ROAR_O1_ANIMATION))
		{
			AudioManager.instance.PlaySound(OpponentManager.instance.CurrentOpponent.IsFemale ? AudioManager.instance.bossRoarFemale : AudioManager.instance.bossRoarMale, AudioManager.NormalPriority);
		}
	}

	public void OnAttack(List<IAlliedCombatant> teammates, List<double> damage)
	{
		// The attack sound plays only if the transition is accepted and the current animation is
		// not the roar, which has its own sound at the hit event.
		if (RequestTransition(CharacterAnimationState.Attacking)
			&& !skeleton.AnimationState.GetCurrent(0).Animation.Name.Equals(ROAR_O1_ANIMATION))
		{
            AudioManager.instance.PlaySound(AudioManager.instance.bossAttack, AudioManager.NormalPriority);
		}
	}

	public void OnHit(double damage, bool wasSpecial)
	{
		if(RequestTransition(CharacterAnimationState.Hit))
		{

		}

		// Red flashing is only for special hits, and never once defeated.
		if(wasSpecial && state != CharacterAnimationState.Defeated)
		{
			flashColor = HIT_COLOR;
			StartFlashing();
		}
	}

	IEnumerator AnimateOpponentChange(Opponent nextOpponent)
	{
        RequestTransition(CharacterAnimationState.Defeated, true);

		StopFlashing();

		float fadeStartTime = Time.time;
		float fadeEndTime = Time.time + 0.1f;
		while (Time.time < fadeEndTime)
		{
			// Start and end are swapped, so alpha runs from 1 to 0 over 0.1 s. Halfway through,
			// alpha is 0.5 and the white flash is 0.5.
			float alpha = Mathf.InverseLerp(fadeEndTime, fadeStartTime, Time.time);

			if (skeleton != null)
			{
				skeleton.Skeleton.A = alpha;

				flashColor = FADE_OUT_COLOR;
				SetFlashAmount(1f - alpha);
			}

			yield return null;
		}

		// The loop can exit before alpha reaches exactly 0, so the fully faded values are set
		// here.
		if (skeleton != null)
		{
			skeleton.Skeleton.A = 0f;

			flashColor = FADE_OUT_COLOR;
			SetFlashAmount(1f);
        }

        yield return new WaitForSeconds(0.1f);

		// Waits until the new opponent is set up before making it visible again.
		yield return SetOpponent(nextOpponent);

		if (skeleton != null)
		{
			skeleton.Skeleton.A = 1f;

			flashColor = FADE_OUT_COLOR;
			SetFlashAmount(0f);
		}

		float scaleStartTime = Time.time;
		float scaleEndTime = Time.time + 0.1f;
		while (Time.time < scaleEndTime)
		{
			float lerp = Mathf.InverseLerp(scaleStartTime, scaleEndTime, Time.time);

			// Grows from SCALE_START_FACTOR to full size over 0.1 s; halfway through, the factor
			// is the midpoint of the two.
			float scaleFactor = Mathf.Lerp(SCALE_START_FACTOR, 1f, lerp);
			transform.localScale = _initialScale * scaleFactor;

			yield return null;
		}

		// Snaps to the exact scale, because the last frame may stop short of 1.
		transform.localScale = _initialScale;
    }

    private void OnPrestigeAnimationBegan()
    {
        gameObject.SetActive(false);
    }

    private void OnPrestigeAnimationEnded()
    {
        gameObject.SetActive(true);
    }
}
