/*
 * Shows the main-event opponent banner. A header label and the opponent's name slide in from
 * opposite sides, drift slowly past each other, then slide out before the element destroys itself.
 * Awake chooses the header's localization term from whether boss-only mode is active and whether
 * the current encounter is a circuit boss, and turns off the inherited copy slide and zoom.
 * EpicRoutine waits until no dialog is showing or queued, keeps the electric flicker running
 * throughout, and turns it off at the end.
 */
using System.Collections;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class MainEventElement : ElectricEpicElement {

	static readonly string CIRCUIT_BOSS_LOC = "UI/Canvas/CircuitBoss";
	static readonly string MAIN_EVENT_LOC = "UI/Canvas/MainEvent";
	static readonly string BOSS_ONLY_START_LOC = "UI/Canvas/BossOnly";

	public Text opponentName;
	public Text headerLabel;

	/// <summary>
	/// Fractions of this element's width used as x offsets: 0.7 is well to the side and 0.03 is
	/// just beside the centre. Example: a width of 1000 gives far x ±700 and near x ±30.
	/// </summary>
	const float FAR_SLIDE_POSITION = 0.7f;
	const float NEAR_SLIDE_POSITION = 0.03f;

	protected override void Awake() {
		base.Awake();

		performSlideIn = false;
		performZoomOut = false;

		//Modification: load localized label
		if (CombatManager.instance.BossOnlyActive()) {
			headerLabel.GetComponent<Localize>().SetTerm(BOSS_ONLY_START_LOC);
		}
		else {
			var encounter = OpponentManager.instance.GetCurrentEncounter();
			if (encounter != null && encounter.IsCircuitBoss) {
				headerLabel.GetComponent<Localize>().SetTerm(CIRCUIT_BOSS_LOC);
			}
			else {
				headerLabel.GetComponent<Localize>().SetTerm(MAIN_EVENT_LOC);
			}
		}
	}

	//This is the name in particular.
	public override Text BigText() {
		return opponentName;
	}

	//Designed with flexible behavior in mind. This is the standard, don't break!
	protected override IEnumerator SlideInIfRelevant(float slideDuration) {
		var rectTrans = GetComponent<RectTransform>();
		var headerPos = headerLabel.transform.localPosition;
		var namePos = opponentName.transform.localPosition;
		// The header enters from the left and the name from the right, and each stops just short
		// of the centre on its own side.
		var farHeaderPos = new Vector3(-rectTrans.rect.size.x * FAR_SLIDE_POSITION, headerPos.y);
		var closeHeaderPos = new Vector3(-rectTrans.rect.size.x * NEAR_SLIDE_POSITION, headerPos.y);
		var farNamePos = new Vector3(rectTrans.rect.size.x * FAR_SLIDE_POSITION, namePos.y);
		var closeNamePos = new Vector3(rectTrans.rect.size.x * NEAR_SLIDE_POSITION, namePos.y);

		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.textSlide);
		// The header slide runs in parallel and only the name slide is awaited; both use
		// slideDuration, so they finish together.
		this.StartCoroutine(SlideElement(headerLabel.rectTransform, farHeaderPos, closeHeaderPos, slideDuration));
		yield return SlideElement(opponentName.rectTransform, farNamePos, closeNamePos, slideDuration);
		yield return null;
	}

	protected IEnumerator SlowSlide(float slideDuration) {
		var rectTrans = GetComponent<RectTransform>();
		var headerPos = headerLabel.transform.localPosition;
		var namePos = opponentName.transform.localPosition;
		// The header moves from just left of centre to just right of it, and the name moves the
		// opposite way, so the two cross slowly.
		var closeHeader1 = new Vector3(-rectTrans.rect.size.x * NEAR_SLIDE_POSITION, headerPos.y);
		var closeHeader2 = new Vector3(rectTrans.rect.size.x * NEAR_SLIDE_POSITION, headerPos.y);
		var closeName1 = new Vector3(rectTrans.rect.size.x * NEAR_SLIDE_POSITION, namePos.y);
		var closeName2 = new Vector3(-rectTrans.rect.size.x * NEAR_SLIDE_POSITION, namePos.y);

		this.StartCoroutine(SlideElement(headerLabel.rectTransform, closeHeader1, closeHeader2, slideDuration));
		yield return SlideElement(opponentName.rectTransform, closeName1, closeName2, slideDuration);
	}

	protected override IEnumerator AnimateOutRoutine() {
		// Raised before the exit slide starts; the base fade endings wait holdTime first.
		OnEndAnimationStart?.Invoke();

		var rectTrans = GetComponent<RectTransform>();
		var headerPos = headerLabel.transform.localPosition;
		var namePos = opponentName.transform.localPosition;
		// The exit continues each label's slow-slide direction, moving the header off to the right
		// and the name off to the left in 0.1 s.
		var closeHeaderPos = new Vector3(rectTrans.rect.size.x * NEAR_SLIDE_POSITION, headerPos.y);
		var farHeaderPos = new Vector3(rectTrans.rect.size.x * FAR_SLIDE_POSITION, headerPos.y);
		var closeNamePos = new Vector3(-rectTrans.rect.size.x * NEAR_SLIDE_POSITION, namePos.y);
		var farNamePos = new Vector3(-rectTrans.rect.size.x * FAR_SLIDE_POSITION, namePos.y);

		this.StartCoroutine(SlideElement(headerLabel.rectTransform, closeHeaderPos, farHeaderPos, 0.1f));
		yield return SlideElement(opponentName.rectTransform, closeNamePos, farNamePos, 0.1f);

		Destroy(this.gameObject);
	}

	protected IEnumerator SlideElement(RectTransform element, Vector3 fromPos, Vector3 toPos, float duration) {
		// Snaps to fromPos, then lerps using raw Time.deltaTime, so timescale is ignored. Each
		// step comes after a yield, so the final step has t at or above 1, which Vector3.Lerp
		// clamps to toPos.
		element.localPosition = fromPos;
		var elapsed = 0f;
		var t = 0f;
		while (elapsed < duration) {
			yield return null;
			elapsed += Time.deltaTime;
			t = elapsed / duration;
			element.localPosition = Vector3.Lerp(fromPos, toPos, t);
		}
	}

	public override IEnumerator EpicRoutine() {
		// Holds the banner back while any dialog is showing or queued.
		while (DialogManager.instance.IsAnyDialogShowingOrQueued()) {
			yield return null;
		}
		this.StartCoroutine(ElectricRoutine());

		hasAnimationCompleted = false;
		cGroup.alpha = 1;

		// Shows the name's container only when the name itself is active.
		opponentName.transform.parent.gameObject.SetActive(opponentName.gameObject.activeSelf);

		yield return SlideInIfRelevant(0.1f);
		// Started without waiting; ElectricEpicElement's override ends immediately.
		this.StartCoroutine(ZoomOutIfRelevant());
		yield return SlowSlide(0.8f);
		yield return AnimateOutRoutine();

		electricityActive = false;
		hasAnimationCompleted = true;

		OnDoneBeingEpic?.Invoke();
	}
}
