/*
 * Adds a flickering electric overlay to an epic banner. While electricityActive is true,
 * ElectricRoutine swaps electricImage to a random sprite every 0.05 seconds, sometimes flips it
 * vertically, and varies the bloom alpha. EpicRoutine starts that loop alongside the base slide,
 * zoom and fade stages, then clears the flag at the end unless LoopElectricityForever is set.
 * Slide-in is handed to an EpicElement on the big-text child when one exists, and zoom-out is
 * turned off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class ElectricEpicElement : EpicElement {

	protected bool electricityActive;

	[SerializeField]
	List<Sprite> electricSprites;

	[SerializeField]
	Image electricImage;

	[SerializeField]
	CanvasGroup bloomCanvasGroup;

	RandomNoRepeat randomizer;

	[SerializeField]
	bool LoopElectricityForever;

	void Start() {
		
	}

	void OnEnable() {
		// The randomizer is created on the first enable and sized to the sprite list.
		// ElectricRoutine indexes electricSprites with its values, so the component must be
		// enabled before that routine runs.
		if (randomizer == null) {
			randomizer = new RandomNoRepeat(electricSprites.Count);
		}
	}

	void Update() {
		
	}

    public override IEnumerator EpicRoutine() {
        this.StartCoroutine(ElectricRoutine());

		hasAnimationCompleted = false;
		cGroup.alpha = 1;
		yield return SlideInIfRelevant(0.3f);
		yield return ZoomOutIfRelevant();
		DestroyCopyWithKey(SLIDE_COPY);
		DestroyCopyWithKey(ZOOM_COPY);
		// Holds the banner on screen for 5.5 seconds between the zoom stage and the closing
		// animation.
		yield return new WaitForSeconds(5.5f);
		yield return AnimateOutRoutine();

		if (!LoopElectricityForever) {
			electricityActive = false;
		}

		hasAnimationCompleted = true;

		OnDoneBeingEpic?.Invoke();
	}

	protected IEnumerator ElectricRoutine() {
		electricityActive = true;
		var wait = new WaitForSeconds(0.05f);

		while (electricityActive) {
			electricImage.sprite = electricSprites[randomizer.GetNextValue()];
			// On roughly 40% of ticks the y scale changes sign, which mirrors the sprite
			// vertically.
			if (Random.value > 0.6f) {
				electricImage.transform.localScale = new Vector3(electricImage.transform.localScale.x, -electricImage.transform.localScale.y, electricImage.transform.localScale.z);
			}
			bloomCanvasGroup.alpha = Random.Range(0.25f, 0.75f);
			yield return wait;
		}
	}

	protected override IEnumerator SlideInIfRelevant(float slideDuration) {
		//Prefer to use the stock behavior, defined above as the underlying "main text"
		//  value's own shenanigans for this, so welcome to double-epicing behavior!
		//Stock will call SlideIn anyways so that's nice. Yay!
		var bigText = BigText();
		if (bigText != null) {
			var bigTextEpic = bigText.GetComponent<EpicElement>();
			if (bigTextEpic != null) {
				bigTextEpic.performSlideIn = performSlideIn;
				bigTextEpic.performZoomOut = performZoomOut;
				bigTextEpic.endAnimation = EndAnimation.None;

				// The child plays its own slide and zoom but no ending, so this element's
				// AnimateOutRoutine still controls the exit.
				bigTextEpic.BeEpic();

				// The wait covers the child's slide and zoom at 0.3 s each, plus 0.1 s. Example:
				// both on gives 0.7 s; both off gives 0.1 s.
				var wait = 0f;
				wait += performSlideIn ? 0.3f : 0f;
				wait += performZoomOut ? 0.3f : 0f;
				yield return new WaitForSeconds(wait + 0.1f);
			}
			else {
				yield return base.SlideInIfRelevant(slideDuration);
			}
		}
	}

	protected override IEnumerator ZoomOutIfRelevant() {
		// Turns out we just don't want zoom out
		yield break;
	}
}
