using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IdleEngine.Models;
using System.Collections;
using System.Globalization;
using IdleEngine.Guides;
using IdleEngine.Modules;

public class IntermittentAdManager : SceneSingleton<IntermittentAdManager>
{
	[SerializeField] AsyncDialog _adDialog;
	[SerializeField] GameObject _intermittentAdPrefab;
	
	IntermittentAd _intermittentAd;

	bool m_AdWasHiddenDueToBossFight = false;

	float _lastAdDeactivateTime;
	List<IntermittentAdReward> _rewards = new List<IntermittentAdReward>();

	protected override void Awake()
	{
		base.Awake();

		_lastAdDeactivateTime = Time.time;

		// Rows are stored with running-total weights, which the picker in Update relies on. For
		// example, weights 2, 3, 5 become 2, 5, 10. Disabled rows are left out entirely.
		CSVLoader.ReadCSVFromFile("intermittent_ads", (Dictionary<string, string> lineDict) => 
		{
			if (bool.Parse(lineDict["enabled"]))
			{
				float weight = float.Parse(lineDict["weight"], CultureInfo.InvariantCulture);
				if (_rewards.Count != 0)
				{
					weight += _rewards.Last().accumulatedWeight;
				}
				_rewards.Add(new IntermittentAdReward(
					bool.Parse(lineDict["require_ad"]),
					Boost.FromCSVDict(lineDict, "boost."),
					weight));
			}
		});
	}

	bool isEnabled = true;
	void Update()
	{
		// HACK - Only spawn when there are no active guides
		if (!GuideManager.instance.HasGuideFinished() || GuideManager.instance.ActiveGuide != null)
		{
			if (_intermittentAd != null)
			{
				_intermittentAd.gameObject.SetActive(false);
			}
			// Do not count as the ad being active if a guide is open, so the timer
			// pauses during the tutorial or between chapter events
			return;
		}


		// HACK - Section here until the cooldown resets
		if (OpponentManager.instance.CurrentOpponent.IsBoss)
		{
			// A boss hides a visible ad. If it was not tapped, the flag makes the ad come back
			// without a full cooldown once the boss is gone.
			if (_intermittentAd != null && _intermittentAd.gameObject.activeInHierarchy)
			{
				if (!_intermittentAd.Tapped())
				{
					m_AdWasHiddenDueToBossFight = true;
				}
				_intermittentAd.AnimateHide();
			}
			return;
		}
		// End HACK

		if(_intermittentAd != null && _intermittentAd.gameObject.activeInHierarchy)
			return;

		if (m_AdWasHiddenDueToBossFight)
		{
			// Backdating the deactivate time by exactly one cooldown makes the strict check below
			// pass from the next frame on.
			_lastAdDeactivateTime = (float) (Time.time - GetCooldown());
			m_AdWasHiddenDueToBossFight = false;
		}

		if (isEnabled && Time.time > _lastAdDeactivateTime + GetCooldown())
		{
			// At least one enabled row must exist, or indexing the list throws. The first row
			// whose running weight reaches the roll wins: with totals 2, 5, 10 a roll of 4.1 picks
			// the second row.
			IntermittentAdReward reward = _rewards[0];
			float randWeight = Random.Range(0f, _rewards.Last().accumulatedWeight);
			for (int i = 0; i < _rewards.Count; i++)
			{
				IntermittentAdReward current = _rewards[i];
				if (randWeight <= current.accumulatedWeight)
				{
					reward = current;
					break;
				}
			}

			// Returning here leaves the deactivate time unchanged. The roll and these checks
			// repeat every frame until an ad can be shown.
			if(ConfigManager.instance.IntermittentAdsAllRequireConnection && !AdManager.instance.canShowVideoAd())
			{
				return;
			}

			if(reward.requiresAd && !AdManager.instance.canShowVideoAd())
			{
				// Reward required an ad, but we couldn't get one
				return;
			}

			// A boss_only_time reward is held back until the boss-only guide has finished.
			if (reward.boost.Constant == "boss_only_time")
            {
                if (!BossOnlyGuide.instance.HasGuideFinished())
                {
					return;
                }
            }

			// The ad object is created once and kept. Later cycles only reactivate it and swap its
			// reward.
			if (_intermittentAd == null)
			{
				// HACK - First call our bandaid GetComponent before we rewrite all the
				// code with a real layout.
				_intermittentAd = Instantiate(_intermittentAdPrefab.gameObject).GetComponent<IntermittentAd>();
				_intermittentAd.transform.SetParent(this.transform);
			}
			_intermittentAd.gameObject.SetActive(true);
			_intermittentAd.SetReward(reward);
		}
	}

	double GetCooldown()
	{
		// The boost value scales the base cooldown. For example, 60 s with a value of -0.25 gives
		// 45 s, and a positive value lengthens it.
		return ConfigManager.instance.IntermittentAdCooldown
		                   * (1 + BoostManager.instance.GetConstantValue("lower_briefcase_time"));
	}

	public void SetDeactivateTime()
	{
		_lastAdDeactivateTime = Time.time;
	}

	public void ShowCashReward(IntermittentAdReward reward)
	{
		m_AdWasHiddenDueToBossFight = false;
		StartCoroutine(DoShowCashReward(reward));
	}

	/// <summary>
	/// The ad object must already exist, since the burst and label start from its sprite position.
	/// </summary>
	IEnumerator DoShowCashReward(IntermittentAdReward reward)
	{
		Boost boostedReward = reward.GetCurrentBoost();
		BoostManager.instance.RunBoost(boostedReward);
		Vector3 adPosition = _intermittentAd.GetComponentInChildren<SpriteRenderer>(true).transform.position;

		FloatingCurrencyConfig config = new FloatingCurrencyConfig();
		config.startPosition = adPosition + new Vector3(0, 1, 0);
		config.type = FloatingCurrency.FloatingCurrencyType.Cash;
		// we don't actually give the cash until the particle burst stops; this gives us both the fun particles and a
		// clean place to do a callback.
		config.callback = () => {
			InventoryManager.instance.RedeemPendingCurrency(boostedReward.Constant, boostedReward.EffectiveAmount());
		};
		config.burstRadius = 1.0f;

		// Position in front of intermittent AD
		config.desiredZ = -0.5f;

		GameController.instance.PresentCurrencyAnimation(config);

		// The delays stage the effects. The label appears just after the burst starts, then holds
		// still for 0.375 s before it moves.
		yield return new WaitForSeconds(0.125f);

		Vector3 start = adPosition + new Vector3(-0.5f, -1.7f, 0);
		Vector3 end = adPosition + new Vector3(-0.5f, 0.5f, 0);

		ClickIcon _clickIcon = ClickIcon.CreateAtPosition(
			start, end,
			InventoryManager.instance.FormatValueStringShort(boostedReward.EffectiveAmount()),
			SpriteManager.instance.cashSprite,
			GameController.instance.dialogCanvas.transform,
			true
		);

		_clickIcon.pause = true;
		yield return new WaitForSeconds(0.375f);
		_clickIcon.pause = false;
	}

	public void ShowIntermittentAdDialog(IntermittentAdReward reward)
	{
		_adDialog.OnLoadComplete += (GameObject go) =>
		{
			go.GetComponent<IntermittentAdDialog>().Setup(reward);
		};
		_adDialog.LoadAndShow();
	}

	public void SetEnabled(bool enabled) {
		isEnabled = enabled;
		// Set intermittent ad state to "inactive" if it's currently on screen
		if (!enabled && _intermittentAd != null) {
			_intermittentAd.gameObject.SetActive(false);
		}
	}
}
