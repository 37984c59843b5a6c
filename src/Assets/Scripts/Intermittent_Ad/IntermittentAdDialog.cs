/*
 * Shows a briefcase-opening reward dialog that either grants a boost directly or first asks the
 * player to watch a video ad. Setup receives the IntermittentAdReward and fills in the texts, the
 * sprite and the button mode. OnEnable hides the reward visuals and starts the case animation once
 * the parent canvas group is interactable, and the Spine Complete event then reveals the reward
 * and fades in the amount. The ad button's AdViewComplete event switches between watch-ad and
 * claim modes. OnDisable grants a claimable reward that was not taken and reads _reward for
 * analytics, so Setup must run before the dialog is hidden.
 */
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Modules;
using IdleEngine.Models;
using IdleEngine.Helpers;

public class IntermittentAdDialog : MonoBehaviour
{
	private void Awake()
	{
		// These lookups replace whatever the inspector assigned to _button and _buttonText; the
		// CanvasGroup is searched upward so WaitStartAnimation can wait on the enclosing dialog.
		this._button = base.GetComponentInChildren<RequestAdViewButton> ();
		this._buttonText = this._button.GetComponentInChildren<Text> ();
		this._canvasGroup = base.GetComponentInParent<CanvasGroup> ();
	}

	private void Start()
	{
		// Subscribed once in Start rather than on every enable, so showing the dialog again adds
		// no duplicate handlers.
		this._button.AdViewComplete += this.OnAdViewed;
		this._caseSkeleton.AnimationState.Complete += this.OnAnimationComplete;
	}

	private void OnEnable()
	{
		// Both sides are paused only in survival mode, and OnDisable undoes this under the same
		// check.
		if (Singleton<CombatManager>.instance.InSurvivalGameType (false)) {
			Singleton<CombatManager>.instance.TeammatesPaused = (Singleton<CombatManager>.instance.OpponentPaused = true);
		}
		// _readyToClaim is deliberately not reset here because Setup decides it.
		this._adWatched = false;
		this._rewardClaimed = false;
		this._rewardImage.gameObject.SetActive (false);
		this._caseGlow.gameObject.SetActive (false);
		this._rewardExplosion.gameObject.SetActive (false);
		this._amountText.gameObject.SetActive (false);
		base.StartCoroutine (this.WaitStartAnimation ());
	}

	private void OnDisable()
	{
		// Closing the dialog without pressing the button still grants a reward that had become
		// claimable; _rewardClaimed stops a second grant after OnClick.
		if (this._readyToClaim && !this._rewardClaimed) {
			this.ClaimReward ();
		}
		if (Singleton<CombatManager>.instance.InSurvivalGameType (false)) {
			Singleton<CombatManager>.instance.TeammatesPaused = (Singleton<CombatManager>.instance.OpponentPaused = false);
		}
		// The attribution event is sent only when an ad was watched, while the analytics event
		// below is sent on every close.
		if (this._adWatched) {
			Singleton<AppsFlyerManager>.instance.TrackEvent ("af_content_view", new Dictionary<string, string> {
				{
					"af_content_type",
					"intermittent-ad-tapped"
				}
			});
		}
		Singleton<AnalyticsManager>.instance.TagEvent ("Intermittent Ad Tapped", new Dictionary<string, object> {
			{
				"Watched Ad",
				this._adWatched
			},
			{
				"Required Ad",
				this._reward.requiresAd
			},
			{
				"Identifier",
				this._reward.boost.Identifier
			},
			{
				"Raw Amount",
				this._reward.boost.Amount
			},
			{
				"Amount",
				this._reward.GetCurrentBoost ().EffectiveAmount ()
			}
		}, 0L);
	}

	private IEnumerator WaitStartAnimation()
	{
		// The SkeletonGraphic may not have built its AnimationState yet on the first enable, so
		// this polls once per frame.
		while (this._caseSkeleton.AnimationState == null) {
			yield return null;
		}
		// Clearing the track and restoring the setup pose makes a reused dialog start with the
		// case closed rather than on the last frame of the previous opening.
		this._caseSkeleton.AnimationState.ClearTrack (0);
		this._caseSkeleton.Skeleton.SetToSetupPose ();
		yield return null;
		// Waits until the dialog accepts input, then one more frame, before the glow sound and the
		// opening start together.
		while (!this._canvasGroup.interactable) {
			yield return null;
		}
		yield return null;
		Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.briefcaseGlow, 128, false, false, 1f, true);
		this._caseSkeleton.AnimationState.SetAnimation (0, "case-opening", false);
		yield break;
	}

	/// <summary>
	/// Fires when the non-looping case-opening entry finishes; it is the only animation this class
	/// sets.
	/// </summary>
	public void OnAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		this._rewardImage.gameObject.SetActive (true);
		this._caseGlow.gameObject.SetActive (true);
		this._rewardExplosion.gameObject.SetActive (true);
		this._amountText.gameObject.SetActive (true);
		base.StartCoroutine (this.FadeInAmount ());
	}

	private IEnumerator FadeInAmount()
	{
		// Alpha rises linearly over AMOUNT_FADE_IN_TIME of scaled time; at 0.25 s progress is 0.5.
		// The loop exits before reaching 1, so the colour is forced to opaque black afterwards.
		float startTime = Time.time;
		float endTime = Time.time + 0.5f;
		while (Time.time < endTime) {
			float progress = Mathf.InverseLerp (startTime, endTime, Time.time);
			this._amountText.color = new Color (0f, 0f, 0f, progress);
			yield return null;
		}
		this._amountText.color = Color.black;
		yield break;
	}

	public void Setup(IntermittentAdReward reward)
	{
		this._readyToClaim = false;
		this._reward = reward;
		// The effective amount drives the label, the description and the sprite choice; for
		// example 1500 is formatted once into arg, placed in the per-boost description, wrapped in
		// the cyan highlight, then placed in the ad or no-ad frame text.
		double num = this._reward.GetCurrentBoost ().EffectiveAmount ();
		string arg = StringFormatter.FormatValueString (num);
		string termTranslation = LocalizationManager.GetTermTranslation ("Config/IntermittentAd/Description/" + reward.boost.Identifier);
		string text = string.Format (termTranslation, arg);
		text = string.Format ("<color=#00c8f0>{0}</color>", text);
		string text2 = LocalizationManager.GetTermTranslation (reward.requiresAd ? "Dialogs/IntermittentAdReward/DescriptionAd" : "Dialogs/IntermittentAdReward/DescriptionNoAd");
		this._descriptionText.text = string.Format (text2, text);
		this._rewardImage.sprite = Singleton<SpriteManager>.instance.SpriteForCurrency (reward.boost.Constant, SpriteManager.SpriteSize.Large, num);
		this._amountText.text = string.Format (LocalizationManager.GetTermTranslation ("Dialogs/IntermittentAdReward/Amount"), arg);
		if (this._reward.requiresAd) {
			this.SetupWatchAdButton ();
		} else {
			this.SetupClaimButton ();
		}
	}

	/// <summary>
	/// Disabling the RequestAdViewButton component means a tap no longer requests an ad, and the
	/// Button is made interactable again a frame later in case the watch-ad state had disabled it.
	/// </summary>
	private void SetupClaimButton()
	{
		this._buttonText.GetComponent<Localize> ().SetTerm ("Dialogs/IntermittentAdReward/ClaimButton", null);
		this._buttonImage.gameObject.SetActive (false);
		this._button.enabled = false;
		this._readyToClaim = true;
		base.StartCoroutine (this.WaitEnableClaimButton ());
	}

	private IEnumerator WaitEnableClaimButton()
	{
		yield return null;
		this._button.GetComponent<Button> ().interactable = true;
		yield break;
	}

	private void SetupWatchAdButton()
	{
		this._buttonText.GetComponent<Localize> ().SetTerm ("Dialogs/IntermittentAdReward/WatchAdButton", null);
		string termTranslation = LocalizationManager.GetTermTranslation ("General/Currency/" + this._reward.boost.Constant);
		this._buttonText.GetComponent<LocalizationParamsManager> ().SetParameterValue ("CURRENCY", termTranslation, true);
		this._buttonImage.gameObject.SetActive (true);
		// The button stays disabled when no video ad can be shown right now.
		this._button.GetComponent<Button> ().interactable = Singleton<AdManager>.instance.canShowVideoAd (null);
		this._button.enabled = true;
	}

	/// <summary>
	/// A skipped or failed view goes back to watch-ad mode, which also rechecks ad availability.
	/// </summary>
	public void OnAdViewed(bool adWatched)
	{
		this._adWatched = adWatched;
		if (this._adWatched) {
			this.SetupClaimButton ();
		} else {
			this.SetupWatchAdButton ();
		}
	}

	public void OnClick()
	{
		if (this._reward.requiresAd && !this._adWatched) {
			return;
		}
		this.ClaimReward ();
		// Hiding the dialog triggers OnDisable, where _rewardClaimed is already true so nothing is
		// granted twice.
		base.gameObject.GetComponentInParent<GenericDialog> ().SetDialogVisible (false);
	}

	/// <summary>
	/// The boost runs at once, but the currency is redeemed only when the floating animation calls
	/// back; _rewardClaimed is set before that callback runs.
	/// </summary>
	public void ClaimReward()
	{
		Boost currentBoost = this._reward.GetCurrentBoost ();
		Singleton<BoostManager>.instance.RunBoost (currentBoost, true);
		FloatingCurrency.FloatingCurrencyType type;
		// Unrecognised currency constants use the cash visuals, while the redeem call still uses
		// the real constant.
		switch (this._reward.boost.Constant) {
		case "coin":
			type = FloatingCurrency.FloatingCurrencyType.Cash;
			break;
		case "gold":
			type = FloatingCurrency.FloatingCurrencyType.Gold;
			break;
		case "perk_point":
			type = FloatingCurrency.FloatingCurrencyType.PerkPoint;
			break;
		default:
			type = FloatingCurrency.FloatingCurrencyType.Cash;
			break;
		}
		FloatingCurrencyConfig floatingCurrencyConfig = new FloatingCurrencyConfig();
		floatingCurrencyConfig.startPosition = new Vector3?(this._rewardImage.transform.position);
		floatingCurrencyConfig.type = type;
		floatingCurrencyConfig.callback = delegate() {
			Singleton<InventoryManager>.instance.RedeemPendingCurrency (this._reward.boost.Constant, currentBoost.EffectiveAmount (), true, CurrencySource.IntermittentAdReward);
		};
		floatingCurrencyConfig.desiredZ = -0.5f;
		floatingCurrencyConfig.burstRadius = 2f;
		Singleton<GameController>.instance.PresentCurrencyAnimation (floatingCurrencyConfig);
		this._rewardClaimed = true;
	}

	private const string WATCH_AD_TERM = "Dialogs/IntermittentAdReward/WatchAdButton";

	private const string CLAIM_TERM = "Dialogs/IntermittentAdReward/ClaimButton";

	private const string DESCRIPTION_TEXT_AD_TERM = "Dialogs/IntermittentAdReward/DescriptionAd";

	private const string DESCRIPTION_TEXT_NO_AD_TERM = "Dialogs/IntermittentAdReward/DescriptionNoAd";

	private const string DESCRIPTION_TERM_PREFIX = "Config/IntermittentAd/Description/";

	private const string AMOUNT_TEXT_TERM = "Dialogs/IntermittentAdReward/Amount";

	private const string HIGHLIGHT = "<color=#00c8f0>{0}</color>";

	private const string CURRENCY_PREFIX = "General/Currency/";

	private const float AMOUNT_FADE_IN_TIME = 0.5f;

	private const string CASE_ANIMATION_NAME = "case-opening";

	[SerializeField]
	private RequestAdViewButton _button;

	[SerializeField]
	private Text _buttonText;

	[SerializeField]
	private Image _buttonImage;

	[SerializeField]
	private Text _descriptionText;

	[SerializeField]
	private Image _rewardImage;

	[SerializeField]
	private Text _amountText;

	[SerializeField]
	private SkeletonGraphic _caseSkeleton;

	[SerializeField]
	private ParticleSystem _caseGlow;

	[SerializeField]
	private ParticleSystem _rewardExplosion;

	private CanvasGroup _canvasGroup;

	private IntermittentAdReward _reward;

	/// <summary>
	/// _adWatched holds the outcome of the last ad view in this showing, _readyToClaim marks the
	/// reward as grantable, and _rewardClaimed prevents granting it twice.
	/// </summary>
	private bool _adWatched;

	private bool _readyToClaim;

	private bool _rewardClaimed;
}
