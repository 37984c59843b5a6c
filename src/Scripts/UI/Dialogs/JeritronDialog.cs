/*
 * Shows the Jeritron boost held by JeritronManager and offers two actions: watch ads to start or
 * extend the boost, or buy the "jeritron_upgrade" package to raise the bonus. Update calls
 * RefreshTimer every frame, which rewrites the countdown and ads-left texts once per whole second
 * of unscaled time, and animates a glow ring while a boost runs or cycles static sprites while
 * none does. RefreshUI rewrites every bonus-dependent label and runs on Start, on re-enable, after
 * a completed ad and after the upgrade animation. The ad flow depends on AdButtonClicked setting
 * watchingAd before AdCompleted arrives. The purchase flow subscribes to InventoryManager events
 * per attempt and unsubscribes in both outcomes. Combat is paused while the dialog is enabled.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using GameAnalyticsSDK;
using I2.Loc;
using IdleEngine.Assets;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class JeritronDialog : MonoBehaviour {
	/// <summary>
	/// One glow pulse lasts GlowLoopDuration seconds, during which the ring grows from scale 0 to
	/// GlowLoopScale while fading from opaque to clear.
	/// </summary>
	const float GlowLoopDuration = 2f, GlowLoopScale = 2f;

	[SerializeField]
	Text headerText;
	[SerializeField]
	GameObject timeRemainingContainer;
	[SerializeField]
	Text currentBonusText;
	[SerializeField]
	TextWithIcons instructionsText;
	[SerializeField]
	Text adsLeftText;
	[SerializeField]
	Button upgradeDialogButton;
	[SerializeField]
	RequestAdViewButton watchAdButton;
	[SerializeField]
	Image tvBgImage;

	[SerializeField]
	Image glowRing;
	[SerializeField]
	Image staticImage;
	[SerializeField]
	Text inactiveText;
	[SerializeField]
	List<Sprite> staticSprites;

	[SerializeField]
	GameObject upgradeFX;
	[SerializeField]
	GenericDialog upgradeDialog;
	[SerializeField]
	Text nextUpgradeText;
	[SerializeField]
	Text currentUpgradeText;
	[SerializeField]
	Button upgradeButton;
	[SerializeField]
	Text upgradeButtonText;

	[SerializeField]
	Button closeButton;

	/// <summary>
	/// lastTime and newTime hold whole seconds of unscaled time to throttle text updates.
	/// adsWatched is never reset, so it counts every ad completed over the component's lifetime.
	/// </summary>
	int lastTime, newTime, adsWatched, initialViewsAvailable;
	float elapsed;
	bool started, watchingAd, hadBoostOnOpen;

	/// <summary>
	/// Setting the active or inactive panels here makes them match the boost state before the first
	/// frame.
	/// </summary>
	void Awake() {
		RefreshTimer();
	}

	void Start() {
		// With automatic interactability off, RefreshTimer alone sets the button's interactable
		// state each frame.
		watchAdButton.updateInteractabilityOnAvailabilityChanged = false;
		watchAdButton.AdViewComplete += AdCompleted;

		RefreshUI();
		// OnEnable runs before Start on the first activation, so this flag makes OnEnable skip
		// RefreshUI until Start has done it once.
		started = true;

		closeButton.onClick.AddListener(OnCloseButtonClicked);
	}

	void AdCompleted(bool completed) {
		if (completed && watchingAd) {
			// The boost is read before ExtendJeritronBoost so the sound reflects the earlier
			// state: power-on when there was none, extend when one was running.
			Boost boost = Singleton<JeritronManager>.instance.CurrentBoost;
			if (boost == null) {
				Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.jeritronPowerOn);
			} else {
				Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.jeritronExtend);
			}

			Singleton<JeritronManager>.instance.ExtendJeritronBoost();
			RefreshUI();

			adsWatched += 1;
		}
		// Cleared on any result, completed or not, so RefreshTimer can make the button
		// interactable again.
		watchingAd = false;
	}

	void OnEnable() {
		// Both sides of combat stay paused while the dialog is open; OnDisable unpauses them.
		Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;
		
		if (started) {
			RefreshUI();
		}

		// Snapshots taken at open, for the analytics event sent in OnDisable.
		hadBoostOnOpen = Singleton<JeritronManager>.instance.CurrentBoost != null;
		initialViewsAvailable = GetAdsLeft();
	}

	void OnDisable() {
		Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = false;
		
		Singleton<AnalyticsManager>.instance.TagEvent("Jeritron Viewed", new Dictionary<string, object> {
			{ "Ads Watched", adsWatched },
			{ "Upgrade Count", Singleton<JeritronManager>.instance.GetNumUpgrades() },
			{ "Already Had Boost", hadBoostOnOpen },
			{ "Views Remaining", GetAdsLeft() },
			{ "Initial Views Available", initialViewsAvailable }
		});

		hadBoostOnOpen = false;
		initialViewsAvailable = 0;
	}

	void Update() {
		RefreshTimer();

		elapsed += Time.deltaTime;
		// Wraps the pulse timer: at 2.01 s it resets to 0. At 1 s the ring has scale 1 and alpha
		// 0.5.
		if (elapsed > GlowLoopDuration) {
			elapsed = 0;
		}

		Boost boost = Singleton<JeritronManager>.instance.CurrentBoost;
		if (boost != null) {
			glowRing.transform.localScale = new Vector3((elapsed / GlowLoopDuration) * GlowLoopScale, (elapsed / GlowLoopDuration) * GlowLoopScale);
			glowRing.GetComponent<CanvasRenderer>().SetAlpha(1f - (elapsed / GlowLoopDuration));
		} else {
			// The sprite index advances every 0.1 s of scaled time. With 4 sprites at Time.time
			// 1.23 it is (int)12.3 % 4 = 0. The list must not be empty.
			staticImage.sprite = staticSprites[(int)(Time.time / 0.1f) % staticSprites.Count];
		}
	}

	void RefreshTimer() {
		Boost boost = Singleton<JeritronManager>.instance.CurrentBoost;
		// Unscaled time keeps the countdown ticking even when Time.timeScale is 0.
		newTime = (int)Time.unscaledTime;
		if (newTime != lastTime) {
			// The container's activeInHierarchy stands for the currently shown state, so
			// SetJeritronActive only runs when the boost state and the shown state disagree.
			if (boost != null && !timeRemainingContainer.activeInHierarchy) {
				SetJeritronActive(true);
			} else if (boost == null && timeRemainingContainer.activeInHierarchy) {
				SetJeritronActive(false);
			}

			if (boost != null) {
				// Remaining time is Duration minus TimeElapsed, truncated to whole seconds.
				timeRemainingContainer.GetComponentInChildren<LocalizationParamsManager>().SetParameterValue(
					"TIME",
					string.Format("<color=#00FF00>{0}</color>", StringFormatter.TimeStringForSeconds((int)(boost.Duration - boost.TimeElapsed), false))
				);
			}

			adsLeftText.GetComponent<LocalizationParamsManager>().SetParameterValue(
				"AMOUNT",
				string.Format("<color=#EDF013>{0}</color>", GetAdsLeft())
			);

			lastTime = newTime;
		}

		// This is outside the once-per-second block, so the button reacts at once to ad
		// availability and to watchingAd.
		watchAdButton.GetComponent<Button>().interactable = !watchingAd && GetAdsLeft() > 0 && watchAdButton.adAvailable;
	}

	void RefreshUI() {
		Boost boost = Singleton<JeritronManager>.instance.CurrentBoost;
		int bonus = Singleton<JeritronManager>.instance.GetCurrentBonus();

		// The header number is 5500 + 500 per bonus step; a bonus of 2 gives 6500.
		headerText.GetComponent<LocalizationParamsManager>().SetParameterValue("VERSION", (5500 + (bonus * 500)).ToString());

		// The shown multiplier is bonus + 1, and the upgrade offers bonus + 2. A bonus of 0 shows
		// 1x, with 2x as the next step.
		currentBonusText.text = string.Format("{0}x", bonus + 1);

		instructionsText.GetComponent<Localize>().SetTerm(boost == null ? "Dialogs/Jeritron/Instructions" : "Dialogs/Jeritron/Instructions2");
		LocalizationParamsManager manager = instructionsText.GetComponent<LocalizationParamsManager>();
		manager.SetParameterValue("BONUS", (bonus + 1).ToString());
		// The interval is cast to int and then integer-divided by 3600, giving whole hours: 5400
		// gives 1.
		manager.SetParameterValue("AMOUNT", ((int)Singleton<ConfigManager>.instance.JeritronInterval / 3600).ToString());
		// Icon replacement runs after the term and parameters are set, so it works on the final
		// text.
		Singleton<SpriteManager>.instance.ReplaceTextWithIcons(instructionsText);
		instructionsText.imageOffset = new Vector2(0f, -5f);

		upgradeDialogButton.GetComponentInChildren<LocalizationParamsManager>().SetParameterValue("AMOUNT", string.Format("{0}x", bonus + 2));
		// The upgrade entry is hidden once the upgrade count reaches JeritronMaxUpgrades.
		upgradeDialogButton.gameObject.SetActive(Singleton<JeritronManager>.instance.GetNumUpgrades() < Singleton<ConfigManager>.instance.JeritronMaxUpgrades);

		watchAdButton.GetComponentInChildren<LocalizationParamsManager>().SetParameterValue("AMOUNT", string.Format("{0}x", bonus + 1));

		currentUpgradeText.text = string.Format("{0}x", bonus + 1);
		nextUpgradeText.text = string.Format("{0}x", bonus + 2);

		Package package = GetPackage();
		// IAP packages show the store price. Other packages treat Revenue as cents and format it
		// as currency in the current culture, so 499 shows as 4.99.
		if (package.IsIAP()) {
			upgradeButtonText.text = Singleton<IAPManager>.instance.PriceForPackage(package);
		} else {
			upgradeButtonText.text = string.Format("{0:C}", package.Revenue / 100f);
		}
	}

	/// <summary>
	/// The TV background and countdown appear together only while a boost runs; the inactive text
	/// and static image are their opposites.
	/// </summary>
	void SetJeritronActive(bool active) {
		tvBgImage.gameObject.SetActive(active);
		timeRemainingContainer.SetActive(active);
		inactiveText.gameObject.SetActive(!active);
		staticImage.gameObject.SetActive(!active);
	}

	Package GetPackage() {
		return Singleton<InventoryManager>.instance.packages["jeritron_upgrade"];
	}

	/// <summary>
	/// The local elapsed holds the remaining boost time and hides the field of the same name. The
	/// result is floor((JeritronMaxDuration - remaining) / JeritronInterval). With a max of 14400,
	/// an interval of 3600 and 5000 s remaining, that is floor(9400 / 3600) = 2. With no boost it
	/// is 4.
	/// </summary>
	int GetAdsLeft() {
		Boost boost = Singleton<JeritronManager>.instance.CurrentBoost;
		double elapsed = 0;
		if (boost != null) {
			elapsed = boost.Duration - boost.TimeElapsed;
		}

		return Mathf.FloorToInt((float)((Singleton<ConfigManager>.instance.JeritronMaxDuration - elapsed) / Singleton<ConfigManager>.instance.JeritronInterval));
	}

	public void AdButtonClicked() {
		// The flag must be set before the request, because AdCompleted ignores results that arrive
		// while it is false.
		watchingAd = true;
		watchAdButton.RequestAd();
	}

	public void UpgradeButtonClicked() {
		// When purchases are not allowed, it returns before the button is disabled or any handler
		// is attached.
		if (!Singleton<GameManager>.instance.CanMakeIAPPurchase()) {
			return;
		}

		// The button stays disabled until one of the two purchase handlers runs, which blocks a
		// second attempt while one is pending.
		upgradeButton.interactable = false;

		Singleton<InventoryManager>.instance.OnPackagePurchased += PackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;
		Singleton<InventoryManager>.instance.PurchasePackage(GetPackage(), 1);
	}

	// InventoryManager.PackagePurchaseListener
	void PackagePurchased(Package package, int count) {
		// Both handlers are detached in whichever one fires, so one attempt never leaves listeners
		// behind to catch a later purchase.
		Singleton<InventoryManager>.instance.OnPackagePurchased -= PackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;

		upgradeButton.interactable = true;
		upgradeDialog.SetDialogVisible(false);

		// The purchase is recorded before the animation starts, so GetCurrentBonus inside the
		// animation already returns the new bonus.
		Singleton<JeritronManager>.instance.PackagePurchased();
		StartCoroutine(UpgradeAnimation());
	}

	IEnumerator UpgradeAnimation() {
		yield return new WaitForSeconds(0.25f);

		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.jeritronUpgrade);

		// The clone of the bonus label is parented to the dialog canvas at 20x scale. It is placed
		// over the original by converting the original's world position into canvas-local space,
		// then shrinks to scale 1.
		var newBonusText = Instantiate(currentBonusText);
		newBonusText.transform.SetParent(Singleton<GameController>.instance.dialogCanvas.transform, false);
		newBonusText.transform.localScale = new Vector3(20f, 20f);
		newBonusText.text = string.Format("{0}x", Singleton<JeritronManager>.instance.GetCurrentBonus() + 1);
		newBonusText.transform.localPosition = Singleton<GameController>.instance.dialogCanvas.transform.InverseTransformPoint(currentBonusText.transform.TransformPoint(Vector3.zero));

		var flow = new GoTweenFlow();
		// Both tweens start at time 0 in the same flow; the original label's alpha is tweened to 1
		// over 0.05 s.
		flow.insert(0f, new GoTween(currentBonusText.GetComponent<CanvasRenderer>(), 0.05f, new GoTweenConfig().floatProp("alpha", 1)));
		flow.insert(0f, new GoTween(newBonusText.transform, 0.25f, new GoTweenConfig().scale(1f)));
		// When the flow ends, the clone is destroyed and the original's alpha is restored.
		// RefreshUI then writes the new multiplier into the original label and every other bonus
		// text, and the upgrade effect is shown.
		flow.setOnCompleteHandler(delegate (AbstractGoTween tween) {
			Destroy(newBonusText.gameObject);
			currentBonusText.GetComponent<CanvasRenderer>().SetAlpha(1f);
			RefreshUI();

			upgradeFX.SetActive(true);
		});
		flow.autoRemoveOnComplete = true;
		flow.play();
	}

	// InventoryManager.PackagePurchaseFailureListener
	void PackagePurchaseFailed(Package package, bool userCanceled, string reason) {
		Singleton<InventoryManager>.instance.OnPackagePurchased -= PackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;

		// On failure or cancel, only the button is re-enabled, and the upgrade sub-dialog stays
		// open.
		upgradeButton.interactable = true;
	}

	void OnCloseButtonClicked()
	{
		// Closes the nearest GenericDialog up the hierarchy, which in turn triggers OnDisable and
		// its analytics.
		GetComponentInParent<GenericDialog>().SetDialogVisible(false);
	}
}
