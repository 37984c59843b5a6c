/*
 * Plays a one-shot banner animation on a UI element faded through its CanvasGroup. BeEpic resets
 * copyMap, records the starting local position and starts EpicRoutine. EpicRoutine slides the
 * element in while a duplicate slides in from the opposite side, zooms and fades a ghost
 * duplicate, destroys the duplicates, then runs the chosen end animation and raises
 * OnDoneBeingEpic. Duplicates come from GetCopy and are tracked in copyMap by key, so reset,
 * disable and destroy all remove them. Subclasses override individual stage methods to change
 * single steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class EpicElement : MonoBehaviour {

	public enum EndAnimation {None, FadeOut, FadeOutAndSlideUp, ScaleRepeatedly };

	/// <summary>
	/// Set false when EpicRoutine starts and true after the end animation returns. With
	/// ScaleRepeatedly it stays false, because that ending loops until the coroutine is stopped.
	/// </summary>
	public bool hasAnimationCompleted { get; protected set; }

	public Action OnEndAnimationStart;
	public Action OnDoneBeingEpic;
	public EndAnimation endAnimation;
	public bool performSlideIn = true;
	public bool performZoomOut = true;

	protected const float SLIDE_IN_DURATION = 0.3f;
	protected const float ZOOM_OUT_DURATION = 0.3f;
	public const float PRE_FADE_OUT_PAUSE = 0.1f;
	protected const float FADE_OUT_DURATION = 0.3f;

	protected static readonly Vector3 ZOOM_OUT_TARGET = new Vector3(1.5f, 1.5f, 1.5f);
	protected const float SLIDE_UP_DISTANCE = 150f;

	protected static readonly Vector3 SCALE_TARGET = new Vector3(1.1f, 1.1f, 1.1f);
	protected const float SCALE_CHANGE_TIME = 0.1f;
	protected const float SCALE_HOLD_TIME = 0.4f;

	/// <summary>
	/// Seconds to wait before a FadeOut or FadeOutAndSlideUp ending starts fading; this value is
	/// not multiplied by timescale.
	/// </summary>
	public float holdTime = 0.1f;
	/// <summary>
	/// Multiplies Time.deltaTime for slide, zoom and fade progress, so 2 plays them twice as fast.
	/// The ScaleRepeatedly pulse ignores it.
	/// </summary>
	public float timescale = 1;

	protected CanvasGroup cGroup;
	protected const string SLIDE_COPY = "slide";
	protected const string ZOOM_COPY = "zoom";
	protected Dictionary<string, EpicElement> copyMap; //Key dictates which element is which
	/// <summary>
	/// The local position captured by BeEpic. The slide-in returns here, ResetStatus restores it,
	/// and the fade endings read its Value, so BeEpic must run before those stages.
	/// </summary>
	Vector2? _originalPosition;

	protected virtual void Awake() {
		cGroup = GetComponent<CanvasGroup>();
		// The element stays invisible until EpicRoutine sets alpha to 1.
		cGroup.alpha = 0;
	}

	public void BeEpic() {
		// Each run starts a new map; call ResetStatus first so the previous run's copies are
		// destroyed while they are still tracked.
		copyMap = new Dictionary<string, EpicElement>();
		_originalPosition = transform.localPosition;
		this.StartCoroutine(EpicRoutine());
	}

	public void ResetStatus() {
		if (cGroup == null) {
			cGroup = GetComponent<CanvasGroup>();
		}
		cGroup.alpha = 0;
		if (_originalPosition.HasValue) {
			transform.localPosition = _originalPosition.Value;
		}
		DestroyAllCopies();
	}

	public void OnDestroy() {
		DestroyAllCopies();
	}

	void OnDisable() {
		DestroyAllCopies();
	}

	public virtual Text BigText() {
		return GetComponentInChildren<Text>();
	}

	//Can override in children to yield and call things that won't happen in the standard EpicRoutine.
	protected virtual IEnumerator SlideInIfRelevant(float slideDuration) {
		//See if a copy for this key already exists, otherwise make one.
		EpicElement copy;
		// Reuses a slide copy left from an earlier call; otherwise it duplicates this element
		// under the same parent.
		if (!copyMap.TryGetValue(SLIDE_COPY, out copy)) {
			copy = GetCopy();
			copyMap[SLIDE_COPY] = copy;
		}
		// The suffix is appended on every call, so the name of a reused copy keeps growing.
		copy.name = copy.name + "SlideCopy";
		var copyGroup = copy.GetComponent<CanvasGroup>();
		copyGroup.alpha = 1;

		var myTransform = GetComponent<RectTransform>();
		var copyTransform = copy.GetComponent<RectTransform>();
		var parentTransform = transform.parent.GetComponent<RectTransform>();

		var originalPosition = _originalPosition.Value;
		var elapsed = 0f;
		if (performSlideIn) {
			Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.textSlide);
			// Places this element just past the parent's right edge and the copy just past the
			// left edge, so they meet at the original position. Example: a parent 800 wide and an
			// element 200 wide give start x values of 600 and -600.
			var mySource = new Vector2(parentTransform.rect.size.x * 0.5f + myTransform.rect.size.x, myTransform.localPosition.y);
			var copySource = new Vector2(parentTransform.rect.size.x * -0.5f - copyTransform.rect.size.x, copyTransform.localPosition.y);
			myTransform.localPosition = mySource;
			copyTransform.localPosition = copySource;

			// t rises from 0 toward 1 over slideDuration, scaled by timescale. The last frame's t
			// is below 1, so both positions are snapped to the target after the loop.
			while (elapsed < slideDuration) {
				float t = elapsed / slideDuration;

				myTransform.localPosition = Vector2.Lerp(mySource, originalPosition, t);
				copyTransform.localPosition = Vector2.Lerp(copySource, originalPosition, t);

				elapsed += Time.deltaTime * timescale;
				yield return null;
			}
			myTransform.localPosition = originalPosition;
			copyTransform.localPosition = originalPosition;
		}
	}

	protected virtual IEnumerator ZoomOutIfRelevant() {
		EpicElement copy;
		// When zooming, the slide copy is moved to the zoom key and becomes the ghost; otherwise
		// the slide copy is destroyed immediately.
		if (performZoomOut) {
			if (!copyMap.TryGetValue(ZOOM_COPY, out copy)) {
				//If there's a slide copy reuse it. But don't keep it. Cute?
				if (copyMap.TryGetValue(SLIDE_COPY, out copy)) {
					copyMap.Remove(SLIDE_COPY);
				}
				else {
					copy = GetCopy();
				}
				copyMap[ZOOM_COPY] = copy;
			}
			copy.name = copy.name + "ZoomCopy";

			var elapsed = 0f;
			var copyGroup = copy.GetComponent<CanvasGroup>();
			copyGroup.alpha = 1;
			elapsed = 0f;
			while (elapsed < ZOOM_OUT_DURATION) {
				float t = elapsed / ZOOM_OUT_DURATION;
				// The ghost's alpha falls from 0.9 toward about 0 while its x and y scale grow
				// from 1 toward 1.5. Example: at t=0.5, alpha is 0.4 and scale is 1.25.
				var alpha = 0.9f - t;

				copyGroup.alpha = alpha;

				copy.transform.localScale = Vector3.Lerp(Vector2.one, ZOOM_OUT_TARGET, t);

				elapsed += Time.deltaTime * timescale;
				yield return null;
			}
		}
		else if (copyMap.TryGetValue(SLIDE_COPY, out copy)) {
			Destroy(copy.gameObject);
			copyMap.Remove(SLIDE_COPY);
		}
	}

	/// <summary>
	/// None only raises OnEndAnimationStart and leaves the element in place. The fade endings wait
	/// holdTime, fade out (optionally lifting the element 150 units) and destroy this GameObject.
	/// ScaleRepeatedly pulses without end.
	/// </summary>
	protected virtual IEnumerator AnimateOutRoutine() {
		var myTransform = GetComponent<RectTransform>();
		var elapsed = 0f;

		//OnEndAnimationStart is still invoked when animation signals as complete.
		switch (endAnimation) {
			case EndAnimation.None:
				OnEndAnimationStart?.Invoke();
				break;
			case EndAnimation.FadeOut:
			case EndAnimation.FadeOutAndSlideUp:
				yield return new WaitForSeconds(holdTime);
				OnEndAnimationStart?.Invoke();

				var slideUpTarget = new Vector2(_originalPosition.Value.x, _originalPosition.Value.y + SLIDE_UP_DISTANCE);
				elapsed = 0f;
				while (elapsed < FADE_OUT_DURATION) {
					float t = elapsed / FADE_OUT_DURATION;
					var alpha = 0.9f - t;

					cGroup.alpha = alpha;

					if (endAnimation == EndAnimation.FadeOutAndSlideUp) {
						myTransform.localPosition = Vector3.Lerp(_originalPosition.Value, slideUpTarget, t);
					}

					elapsed += Time.deltaTime * timescale;
					yield return null;
				}
				Destroy(this.gameObject);
				break;

			case EndAnimation.ScaleRepeatedly:
				OnEndAnimationStart?.Invoke();

				var elapsedThisCycle = 0f;
				// One pulse is a 0.1 s grow with sine ease-out, a 0.4 s hold at 1.1x, and a 0.1 s
				// shrink with ease-in, for 0.6 s in total.
				var cycleLength = SCALE_CHANGE_TIME * 2 + SCALE_HOLD_TIME;
				while (true) {
					Vector3 scale;
					if (elapsedThisCycle < SCALE_CHANGE_TIME) {
						var t = Mathf.InverseLerp(0, SCALE_CHANGE_TIME, elapsedThisCycle);
						var easeT = GoEaseSinusoidal.EaseOut(t, 0, 1, 1f);
						scale = Vector3.Lerp(Vector3.one, SCALE_TARGET, easeT);
					}
					else if (elapsedThisCycle < SCALE_CHANGE_TIME + SCALE_HOLD_TIME) {
						scale = SCALE_TARGET;
					}
					else {
						var t = Mathf.InverseLerp(SCALE_CHANGE_TIME + SCALE_HOLD_TIME, SCALE_CHANGE_TIME * 2 + SCALE_HOLD_TIME, elapsedThisCycle);
						var easeT = GoEaseSinusoidal.EaseIn(t, 0, 1, 1f);
						scale = Vector3.Lerp(SCALE_TARGET, Vector3.one, easeT);
					}
					myTransform.localScale = scale;

					// Elapsed time wraps with modulo using raw Time.deltaTime. Example: 0.58 +
					// 0.05 wraps to 0.03.
					elapsedThisCycle = (elapsedThisCycle + Time.deltaTime) % (cycleLength);

					yield return null;
				}
		}
	}

	//Designed with flexible behavior in mind. This is the standard, don't break!
	public virtual IEnumerator EpicRoutine() {
		/*Standard behavior: 
		 * Fade in. Slide / Special Entry.
		 * Zoom out & fade to ghost, also move it forward.
		 * Pause, then delete the ghost. Fade out the actual element.
		 */
		hasAnimationCompleted = false;
		cGroup.alpha = 1;
		yield return SlideInIfRelevant(0.3f);
		yield return ZoomOutIfRelevant();
		// Both copies are removed before the end animation, so only the element itself animates
		// out.
		DestroyCopyWithKey(SLIDE_COPY);
		DestroyCopyWithKey(ZOOM_COPY);
		yield return AnimateOutRoutine();

		hasAnimationCompleted = true;

		OnDoneBeingEpic?.Invoke();
	}

	protected void DestroyCopyWithKey(string key) {
		EpicElement copy;
		// Does nothing when the map is null or the key is absent.
		if (copyMap != null && copyMap.TryGetValue(key, out copy)) {
			copyMap.Remove(key);
			Destroy(copy.gameObject);
		}
	}

	protected void DestroyAllCopies() {
		if (copyMap == null) {
			return;
		}

		// The keys are copied to a list first because DestroyCopyWithKey removes entries, and
		// removing during dictionary enumeration throws.
		var keys = new List<string>(copyMap.Keys);
		for (var i = 0; i < keys.Count; ++i) {
			DestroyCopyWithKey(keys[i]);
		}
	}

	protected virtual EpicElement GetCopy() {
		// Clones this whole GameObject, including this component and its field values, under the
		// same parent.
		return Instantiate(this, transform.parent);
	}
}
