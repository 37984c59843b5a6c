/*
 * Presents the income earned while idle: the time counts down while the amount counts up over 60
 * frames, bundles of cash fall, and a bar fills against the configured maximum idle time.
 * PresentIdleIncome is the entry point; it shows the dialog, stores the amount and whole-second
 * duration, and starts AnimateIdleIncome. When the double button starts an ad,
 * ShortCircuitAnimation jumps to the final values. A watched ad runs DoubleAmount, which adds
 * coins and animates the label up to the multiplied total. The coroutines share cashFallContainer,
 * the pooled cash-fall objects and the looping _cashFallSound, which OnDisable and
 * ShortCircuitAnimation both stop and clear out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;

public class IdleCurrencyDialog : MonoBehaviour
{
	private void Awake()
	{
		// Falls back to a child RequestAdViewButton when none is assigned in the inspector.
		if (this._doubleButton == null) {
			this._doubleButton = base.GetComponentInChildren<RequestAdViewButton> ();
		}
		// The prefab is detached from the dialog and hidden from the hierarchy view so that it
		// serves only as the template for the pool built in CashFallRoutine.
		this.cashFallPrefab.transform.SetParent (null);
		this.cashFallPrefab.hideFlags = HideFlags.HideInHierarchy;
		this.dialogParent = base.GetComponentInParent<GenericDialog> ();
	}

	private void Start()
	{
		this._doubleButton.AdViewComplete += this.AdViewComplete;
		// Without a time label, a copy of the HUD's CashContainer is parented under this dialog.
		if (this.timeText == null) {
			this._cashContainer = Singleton<GameController>.instance.hudCanvas.GetComponentInChildren<CashContainer> ();
			this._cashContainer = UnityEngine.Object.Instantiate<CashContainer> (this._cashContainer);
			this._cashContainer.transform.SetParent (base.transform, false);
		}
	}

	private void OnEnable()
	{
		// Subscribed on each enable and removed in OnDisable, so availability updates arrive only
		// while the dialog is shown.
		Singleton<AdManager>.instance.availabilityChangedCallback += this.OnAdAvailabilityChanged;
		Singleton<CombatManager>.instance.TeammatesPaused = (Singleton<CombatManager>.instance.OpponentPaused = true);
		// These lines reset what DoubleAmount changes: the button becomes interactable, and the
		// collect button gets its normal style and the DontDouble text.
		this._doubleButton.GetComponent<Button> ().interactable = true;
		this._doubleButton.GetComponent<RequestAdViewButton> ().OnAdStarted += this.AdStarted;
		if (this.collectButton != null && this.normalCollectStyle != null) {
			StandardButton standardButton = this.collectButton.GetComponent<StandardButton> ();
			standardButton.SetButtonStyle (this.normalCollectStyle, true);
			standardButton.ApplyButtonStyle ();
		}
		if (this.collectButton != null) {
			this.collectButton.GetComponentInChildren<Localize> ().SetTerm ("Dialogs/Idle/DontDouble", null);
		}
	}

	private void OnDisable()
	{
		Singleton<AdManager>.instance.availabilityChangedCallback -= this.OnAdAvailabilityChanged;
		Singleton<CombatManager>.instance.TeammatesPaused = (Singleton<CombatManager>.instance.OpponentPaused = false);
		this._doubleButton.GetComponent<RequestAdViewButton> ().OnAdStarted -= this.AdStarted;
		this._maxRoutine = null;
		if (this._cashFallSound != null && this._cashFallSound.isPlaying) {
			this._cashFallSound.Stop ();
			this._cashFallSound = null;
		}
		// Walks from the last child to the first so that recycling a bundle, if that moves it out
		// of the container, does not skip the next index.
		for (int i = this.cashFallContainer.childCount - 1; i >= 0; i--) {
			Singleton<ObjectPool>.instance.Recycle (this.cashFallContainer.GetChild (i).gameObject);
		}
		if (this.wasDoubled) {
			Singleton<AppsFlyerManager>.instance.TrackEvent ("af_content_view", new Dictionary<string, string> {
				{
					"af_content_type",
					"idle-double"
				}
			});
		}
		Singleton<AnalyticsManager>.instance.TagEvent ("Idle Double", new Dictionary<string, object> {
			{
				"Watched Ad",
				this.wasDoubled
			}
		}, 0L);
	}

	public void SetAmountLabel(double amount)
	{
		this.amountText.text = string.Format ("+ {0}", Singleton<InventoryManager>.instance.FormatValueString (amount));
	}

	/// <summary>
	/// Anything under a minute shows as one minute. For example, 45 s shows as 1 minute, and so
	/// does the zero or negative remainder that the countdown in AnimateIdleIncome can reach.
	/// </summary>
	public void SetTimeLabel(TimeSpan time)
	{
		if (time.TotalSeconds < 60.0) {
			time = new TimeSpan (0, 0, 60);
		}
		this.timeText.text = StringFormatter.LongTimeString (time);
	}

	public void PresentIdleIncome(double amount, double time = 0.0)
	{
		if (base.GetComponent<GenericDialog> () != null) {
			base.gameObject.GetComponent<GenericDialog> ().SetDialogVisible (true);
		} else {
			base.gameObject.SetActive (true);
		}
		this.amount = amount;
		// Fractional seconds are truncated, so 3725.9 becomes 1 h 2 min 5 s.
		this.timespan = new TimeSpan (0, 0, (int)time);
		// The counting animation runs only when both labels exist; otherwise the amount is written
		// at once.
		if (this.amountText != null && this.timeText != null) {
			base.StartCoroutine ("AnimateIdleIncome");
		} else {
			this.amountText.text = string.Format ("+ {0}", Singleton<InventoryManager>.instance.FormatValueString (amount));
		}
		// Sets the loading indicator immediately instead of waiting for the next availability
		// change.
		this.OnAdAvailabilityChanged (Singleton<AdManager>.instance.canShowVideoAd (null));
	}

	/// <summary>
	/// Stops every coroutine on this component, including the cash falls, and recycles the bundles
	/// still falling, then shows the end state of AnimateIdleIncome at once.
	/// </summary>
	public void ShortCircuitAnimation()
	{
		base.StopAllCoroutines ();
		this._maxRoutine = null;
		if (this._cashFallSound != null) {
			this._cashFallSound.Stop ();
		}
		this._cashFallSound = null;
		for (int i = this.cashFallContainer.childCount - 1; i >= 0; i--) {
			Singleton<ObjectPool>.instance.Recycle (this.cashFallContainer.GetChild (i).gameObject);
		}
		this.SetAmountLabel (this.amount);
		this.amountText.gameObject.SetActive (true);
		this.SetTimeLabel (this.timespan);
		this.timeText.gameObject.SetActive (true);
		this.timeHeaderText.gameObject.SetActive (true);
		this.timeSubtitleText.gameObject.SetActive (true);
		// The fill is the idle time divided by the maximum, kept between 0.25 and 1; with an 8 h
		// maximum, 1 h gives 0.125, which is raised to 0.25, and 4 h gives 0.5.
		this.rewardImage.fillAmount = Mathf.Clamp ((float)(this.timespan.TotalSeconds / Singleton<ConfigManager>.instance.IdleIncomeMaxTime), 0.25f, 1f);
		this._presentingIdleIncome = false;
	}

	public void CollectClicked()
	{
		Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.idleCashCollect, 128, false, false, 1f, true);
		this.dialogParent.SetDialogVisible (false);
		// The double button is shown again so it is visible the next time the dialog opens, since
		// DoubleAmount hides it.
		this._doubleButton.gameObject.SetActive (true);
	}

	/// <summary>
	/// Adds the current amount to the coins once more, then restyles the collect button and starts
	/// the count-up.
	/// </summary>
	public void DoubleAmount()
	{
		this.wasDoubled = true;
		this._doubleButton.gameObject.SetActive (false);
		Singleton<InventoryManager>.instance.ChangeCoins (this.amount, false);
		if (this.collectButton != null && this.doubledCollectStyle != null) {
			StandardButton standardButton = this.collectButton.GetComponent<StandardButton> ();
			standardButton.SetButtonStyle (this.doubledCollectStyle, true);
			standardButton.ApplyButtonStyle ();
		}
		if (this.collectButton != null) {
			this.collectButton.GetComponentInChildren<Localize> ().SetTerm ("Dialogs/Idle/Collect", null);
		}
		this.maxIncomeReachedObject.gameObject.SetActive (false);
		this.maxIncomeReachedObject.GetComponentInChildren<Localize> ().SetTerm ("Dialogs/Idle/Doubled", null);
		// DoubleAmountRoutine reads this.amount before its first yield, so it starts from the
		// undoubled value even though the field is multiplied on the next line; for example, with
		// 500 and a multiplier of 2 the label counts up to 1000, and the field then holds 1000.
		base.StartCoroutine (this.DoubleAmountRoutine ());
		this.amount = this.amount * Singleton<ConfigManager>.instance.IdleIncomeMultiplier;
	}

	/// <summary>
	/// Reveals the header, subtitle and time in stages before the count, then runs 60 frames of
	/// changes: the time goes down by ceil(seconds/60) each frame, the amount goes up by amount/60
	/// and the bar grows by one sixtieth of its target. For example, 7200 s against a 28800 s
	/// maximum moves 120 s per frame toward a fill of 0.25.
	/// </summary>
	public IEnumerator AnimateIdleIncome()
	{
		this._presentingIdleIncome = true;
		IconLabel reward = this.amountText.transform.parent.GetComponent<IconLabel> ();
		this.maxIncomeReachedObject.SetActive (false);
		this.timeText.gameObject.SetActive (false);
		this.timeSubtitleText.gameObject.SetActive (false);
		this.timeHeaderText.gameObject.SetActive (false);
		reward.gameObject.SetActive (false);
		this.rewardImage.fillAmount = 0f;
		double maxTime = Singleton<ConfigManager>.instance.IdleIncomeMaxTime;
		TimeSpan maxTimespan = new TimeSpan (0, 0, (int)maxTime);
		yield return new WaitForSeconds (0.25f);
		yield return null;
		this.timeHeaderText.gameObject.SetActive (true);
		yield return new WaitForSeconds (0.3f);
		this.timeSubtitleText.gameObject.SetActive (true);
		yield return new WaitForSeconds (0.15f);
		// Rebuilt from whole days, hours, minutes and seconds, which drops any fraction of a
		// second.
		TimeSpan presentedTime = new TimeSpan (this.timespan.Days, this.timespan.Hours, this.timespan.Minutes, this.timespan.Seconds);
		this.SetTimeLabel (presentedTime);
		this.timeText.gameObject.SetActive (true);
		yield return new WaitForSeconds (0.6f);
		this.SetAmountLabel (0.0);
		reward.gameObject.SetActive (true);
		double grantedCurrency = 0.0;
		double deductedTime = 0.0;
		double currencyInterval = this.amount / 60.0;
		int timeInterval = (int)Math.Ceiling (this.timespan.TotalSeconds / 60.0);
		float barDestination = Mathf.Clamp ((float)(this.timespan.TotalSeconds / maxTime), 0.25f, 1f);
		float barInterval = barDestination / 60f;
		base.StartCoroutine (this.CashFallRoutine (40));
		for (int i = 0; i < 60; i++) {
			presentedTime = presentedTime.Subtract (new TimeSpan (0, 0, timeInterval));
			this.SetTimeLabel (presentedTime);
			deductedTime += (double)timeInterval;
			this.rewardImage.fillAmount += barInterval;
			// Once the counted-down seconds pass the maximum, the cap notice is shown a single
			// time with text such as "1d12h" for a 36 h maximum, or "8h" when there are no whole
			// days.
			if (deductedTime > maxTime && this.maxIncomeReachedObject != null && !this.maxIncomeReachedObject.activeSelf) {
				string timeString = string.Format ("{0}{1}h", (maxTimespan.Days <= 0) ? string.Empty : (maxTimespan.Days + "d"), maxTimespan.Hours);
				this.maxIncomeReachedObject.GetComponentInChildren<Localize> ().SetTerm ("Dialogs/Idle/MaxTime", null);
				this.maxIncomeReachedObject.GetComponentInChildren<LocalizationParamsManager> ().SetParameterValue ("TIME", timeString, true);
				this.maxIncomeReachedObject.SetActive (true);
				Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.idleCashMax, 128, false, false, 1f, true);
			}
			grantedCurrency += currencyInterval;
			this.SetAmountLabel (grantedCurrency);
			yield return null;
		}
		// The exact amount replaces the running sum of 60 floating-point steps, and the time label
		// blinks for 0.1 s before showing the full duration.
		this.SetAmountLabel (this.amount);
		this.timeText.gameObject.SetActive (false);
		yield return new WaitForSeconds (0.1f);
		this.timeText.gameObject.SetActive (true);
		this.SetTimeLabel (this.timespan);
		this._presentingIdleIncome = false;
		yield break;
	}

	public IEnumerator MaxedTimeRoutine()
	{
		// Only clears the handle, so DoubleAmountRoutine can start it again later.
		this._maxRoutine = null;
		yield break;
	}

	/// <summary>
	/// Creates the pool on first use, starts the looping pile-up sound and spawns one bundle per
	/// frame just above the container's top edge at a random x. Every bundle except the last falls
	/// in its own coroutine; the last is awaited so the sound stops when it lands.
	/// </summary>
	public IEnumerator CashFallRoutine(int cashBundles = 40)
	{
		if (!Singleton<ObjectPool>.instance.PoolExists (POOL_NAME)) {
			Singleton<ObjectPool>.instance.CreatePool (this.cashFallPrefab, POOL_NAME, cashBundles);
		}
		this._cashFallSound = Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.idleCashPileup, 128, true, false, 1f, true);
		RectTransform spawnRectTrans = this.cashFallContainer.GetComponent<RectTransform> ();
		for (int i = 0; i < cashBundles; i++) {
			GameObject cash = Singleton<ObjectPool>.instance.Spawn (POOL_NAME);
			cash.SetActive (true);
			RectTransform cashTransform = cash.transform as RectTransform;
			cashTransform.SetParent (spawnRectTrans, false);
			cashTransform.localPosition = new Vector2 (UnityEngine.Random.Range (-0.5f * spawnRectTrans.rect.width, 0.5f * spawnRectTrans.rect.width), 0.5f * spawnRectTrans.rect.height + cashTransform.rect.height);
			if (i == cashBundles - 1) {
				yield return this.IndividualCashFallRoutine (cashTransform, spawnRectTrans);
				if (this._cashFallSound != null) {
					this._cashFallSound.Stop ();
				}
				this._cashFallSound = null;
			} else {
				base.StartCoroutine (this.IndividualCashFallRoutine (cashTransform, spawnRectTrans));
			}
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// Each bundle is randomly flipped upside down, then moves 21 units down and turns 3 degrees
	/// about z every frame, so its speed depends on the frame rate. It is recycled once below 40%
	/// of the container height under the centre; in a container 1000 units high it falls from 500
	/// plus its own height down to -400.
	/// </summary>
	public IEnumerator IndividualCashFallRoutine(RectTransform cash, RectTransform container)
	{
		if (UnityEngine.Random.value > 0.5f) {
			cash.localScale = Vector3.one;
		} else {
			cash.localScale = new Vector3 (1f, -1f, 1f);
		}
		while (cash.localPosition.y > -0.4f * container.rect.height) {
			cash.localPosition = cash.localPosition + new Vector3 (0f, -21f);
			cash.localRotation = Quaternion.Euler (cash.localRotation.eulerAngles + Vector3.back * 3f);
			yield return null;
		}
		Singleton<ObjectPool>.instance.Recycle (cash.gameObject);
	}

	public IEnumerator DoubleAmountRoutine()
	{
		double displayAmount = this.amount;
		// The rounded target is applied after the count. The 60 ticks of amount/60 end at twice
		// the amount, so with a multiplier of 3 the label counts 500 to 1000 and then jumps to
		// 1500.
		double finalAmount = Math.Round (this.amount * Singleton<ConfigManager>.instance.IdleIncomeMultiplier);
		double tickAmount = this.amount / 60.0;
		// The count waits until the game controller's screen blocker is no longer active.
		while (Singleton<GameController>.instance.screenBlocker.gameObject.activeSelf) {
			yield return null;
		}
		if (this.maxIncomeReachedObject.activeSelf && this._maxRoutine == null) {
			this._maxRoutine = base.StartCoroutine ("MaxedTimeRoutine");
		}
		yield return new WaitForSeconds (0.15f);
		base.StartCoroutine (this.CashFallRoutine (40));
		for (int i = 0; i < 60; i++) {
			yield return null;
			displayAmount += tickAmount;
			this.SetAmountLabel (displayAmount);
		}
		this.SetAmountLabel (finalAmount);
		// Shows the cap object again, which DoubleAmount hid and relabelled Doubled.
		this.maxIncomeReachedObject.gameObject.SetActive (true);
		Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.idleCashDouble, 128, false, false, 1f, true);
	}

	private void AdViewComplete(bool watched)
	{
		if (watched) {
			this.DoubleAmount ();
		}
	}

	private void AdStarted()
	{
		// An ad only cuts the animation short while the first presentation is still running.
		if (this._presentingIdleIncome) {
			this.ShortCircuitAnimation ();
		}
	}

	private void OnAdAvailabilityChanged(bool newStatus)
	{
		// Events that arrive while the dialog is inactive are ignored; PresentIdleIncome calls
		// this method directly after showing the dialog.
		if (!base.isActiveAndEnabled) {
			return;
		}
		if (this.adLoadingObject != null) {
			// The loading indicator is visible only when no ad is available, and it pulses until
			// hidden; it is reset to full alpha and scale when an ad becomes available.
			this.adLoadingObject.gameObject.SetActive (!newStatus);
			if (this.adLoadingObject.gameObject.activeSelf) {
				base.StartCoroutine (this.WaitingForAdRoutine ());
			} else {
				this.adLoadingObject.alpha = 1f;
				this.adLoadingObject.transform.localScale = Vector3.one;
			}
		}
	}

	private IEnumerator WaitingForAdRoutine()
	{
		float elapsed = 0f;
		while (this.adLoadingObject.gameObject.activeSelf) {
			// The scale is 0.975 + 0.025·cos(πt), a 2 s cycle between 1.0 at t = 0 and 0.95 at t =
			// 1.
			float scale = 0.975f + Mathf.Cos (elapsed * Mathf.PI) * 0.025f;
			this.adLoadingObject.transform.localScale = Vector3.one * scale;
			elapsed += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Pool key shared by every CashFallRoutine call, so the pool is created once and then reused.
	/// </summary>
	private static string POOL_NAME = "cash-fall";

	[SerializeField]
	private Text amountText;

	[SerializeField]
	private Image rewardImage;

	[SerializeField]
	private RequestAdViewButton _doubleButton;

	[SerializeField]
	private Button collectButton;

	[SerializeField]
	private ButtonStyle normalCollectStyle;

	[SerializeField]
	private ButtonStyle doubledCollectStyle;

	/// <summary>
	/// The reward shown in the dialog, multiplied by IdleIncomeMultiplier after DoubleAmount.
	/// </summary>
	private double amount;

	[SerializeField]
	private Text timeHeaderText;

	[SerializeField]
	private Text timeSubtitleText;

	[SerializeField]
	private Text timeText;

	[SerializeField]
	private RectTransform cashFallContainer;

	[SerializeField]
	private GameObject maxIncomeReachedObject;

	[SerializeField]
	private GameObject cashFallPrefab;

	[SerializeField]
	private CanvasGroup adLoadingObject;

	private TimeSpan timespan;

	/// <summary>
	/// True while AnimateIdleIncome is running, and cleared at its end or by ShortCircuitAnimation.
	/// </summary>
	private bool _presentingIdleIncome;

	private Coroutine _maxRoutine;

	private AudioSource _cashFallSound;

	private CashContainer _cashContainer;

	/// <summary>
	/// Set by DoubleAmount and reported by the analytics events in OnDisable.
	/// </summary>
	private bool wasDoubled;

	private GenericDialog dialogParent;
}
