/*
 * Shows the closing banner for a boss-only run. Awake fills the header with the localized end
 * text, replaces the stage-count placeholder with CombatManager's defeated-boss count, and
 * uppercases it. EpicRoutine runs the main-event sequence, but the slow slide lasts a configured
 * number of seconds.
 */
using System.Collections;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;

public class BossOnlyEndEventElement : MainEventElement {

	static readonly string BOSS_ONLY_END_LOC = "UI/Canvas/BossOnlyEnd";

	protected override void Awake() {
		base.Awake();

		performSlideIn = false;
		performZoomOut = false;
		int numBosses = CombatManager.instance.BossOnlyNumDefeated;

		// This runs after base.Awake has set a Localize term on headerLabel, so the direct text
		// assignment below replaces that label text. Example: with 3 bosses defeated,
		// "{[STAGE_COUNT]}" becomes "3".
		var localized = LocalizationManager.GetTermTranslation(BOSS_ONLY_END_LOC)
			.Replace("{[STAGE_COUNT]}", numBosses.ToString());
		headerLabel.text = localized.ToUpper();
	}

	public override IEnumerator EpicRoutine() {
		while (DialogManager.instance.IsAnyDialogShowingOrQueued()) {
			yield return null;
		}
		this.StartCoroutine(ElectricRoutine());

		hasAnimationCompleted = false;
		cGroup.alpha = 1;

		opponentName.transform.parent.gameObject.SetActive(opponentName.gameObject.activeSelf);

		yield return SlideInIfRelevant(0.1f);
		this.StartCoroutine(ZoomOutIfRelevant());
		yield return SlowSlide((float)ConfigManager.instance.BossOnlyEndBannerSeconds);
		yield return AnimateOutRoutine();

		electricityActive = false;
		hasAnimationCompleted = true;

		OnDoneBeingEpic?.Invoke();
	}
}
