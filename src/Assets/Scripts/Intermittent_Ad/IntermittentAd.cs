/*
 * Runs a pickup that appears, plays a looping sound and hides itself after the configured
 * duration. OnEnable shows the closed sprite, starts the sounds and starts the hide timer. OnClick
 * does nothing until SetReward has supplied a reward, and it uses that reward only once. A coin
 * reward that needs no ad opens the sprite and shows cash; any other reward opens the ad dialog.
 * Hide then plays the end animation and deactivates the object, and OnDisable records the
 * deactivation time and stops the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Models;

[RequireComponent(typeof(Animator))]
public class IntermittentAd : MonoBehaviour
{
	private const string END_TRIGGER = "end";

	/// <summary>
	/// The animator parameter hash is cached statically, so it is computed once and shared by every
	/// instance.
	/// </summary>
	static int _endPropertyId;
	static bool _endPropertyIdSet;

	[SerializeField]
	Sprite _closedSprite;
	[SerializeField]
	Sprite _openSprite;

	AudioSource adSound;

	public const float OPEN_TIME = 0.25f;

	SpriteRenderer _renderer;
	Animator _animator;

	IntermittentAdReward? _reward;

	void Awake()
	{
		_renderer = GetComponentInChildren<SpriteRenderer>();
		_animator = GetComponent<Animator>();

		if (!_endPropertyIdSet)
		{
			_endPropertyId = Animator.StringToHash(END_TRIGGER);
			_endPropertyIdSet = true;
		}
	}

    void Start()
    {
        LootTableManager.instance.OnLootRolled += OnLootDrop;
    }

    void OnDestroy()
    {
        LootTableManager.instance.OnLootRolled -= OnLootDrop;
    }

    private void OnLootDrop(Loot[] loot, string tableID)
    {
        // Rolled loot silences the loop early, but only while this object is active.
        if(isActiveAndEnabled && adSound != null)
        {
            adSound.Stop();
            adSound = null;
        }
    }

    void OnEnable()
    {
        _renderer.sprite = _closedSprite;

        AudioManager.instance.PlaySound(AudioManager.instance.briefcaseSpawn, AudioManager.NormalPriority);
        // The handle is kept so that the looping sound can be stopped later.
        adSound = AudioManager.instance.PlaySound(AudioManager.instance.briefcaseLoop, 128, true);

        StartCoroutine(WaitThenHide());
    }

    void OnDisable()
    {
        SceneSingleton<IntermittentAdManager>.instance.SetDeactivateTime();
        if (adSound != null)
        {
            adSound.Stop();
            adSound = null;
        }
    }

    IEnumerator WaitThenHide()
    {
        // Clears the end flag on each enable, so that Hide's guard lets this cycle run.
        _animator.SetBool(_endPropertyId, false);
		yield return new WaitForSeconds((float)ConfigManager.instance.IntermittentAdDuration);
        yield return Hide();
    }

    IEnumerator Hide()
    {
        // If the end flag is already set, another Hide is running, so a second timer or tap exits
        // here.
        if (_animator.GetBool(_endPropertyId))
            yield break;

        _animator.SetBool(_endPropertyId, true);
        // Waits one frame so the animator has begun its transition before the next state's length
        // is read.
        yield return null;
        yield return new WaitForSeconds(_animator.GetNextAnimatorStateInfo(0).length);
        gameObject.SetActive(false);
    }

	public bool Tapped()
	{
		// True once the reward has been taken by a click, or if none was ever set.
		return !_reward.HasValue;
	}

    public void AnimateHide()
    {
        StartCoroutine(Hide());
    }

	public void OnClick()
    {
		if (_reward.HasValue)
        {
			StartCoroutine(OnClickCoroutine(_reward.Value));
			// Clearing the reward makes repeated clicks start no second coroutine.
			_reward = null;
        }
    }

	public IEnumerator OnClickCoroutine(IntermittentAdReward reward)
	{
		if (!reward.requiresAd)
		{
			AudioManager.instance.PlaySound(AudioManager.instance.briefcaseOpen, AudioManager.NormalPriority);
		}

		IdleEngine.Modules.AchievementManager.instance.UpdateRecord("drones_collected", 1);

		// Only a coin boost that needs no ad pays out on the spot, with the open sprite held for
		// OPEN_TIME.
		if (!reward.requiresAd && reward.boost.Constant == "coin")
		{
			_renderer.sprite = _openSprite;
			IntermittentAdManager.instance.ShowCashReward(reward);
			yield return new WaitForSeconds(OPEN_TIME);
		}
		else
		{
            IntermittentAdManager.instance.ShowIntermittentAdDialog(reward);
        }

		yield return Hide();
	}

    public void SetReward(IntermittentAdReward reward)
    {
        _reward = reward;
    }
}
