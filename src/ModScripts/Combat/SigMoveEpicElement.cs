/*
 * Plays the signature-move banner, tinted by the move's combatant type. EpicRoutine waits a frame,
 * applies the gradient, detaches and flashes the two bloom images, runs the base slide-in, starts
 * two ghost copies wiggling in opposite directions, runs the base zoom, and finishes with the base
 * end animation. SetGradient maps the type identifier to a pair of colours, and GetCopy passes the
 * type to each duplicate so they share the tint. Wiggle copies are stored in the inherited copyMap
 * under numbered keys, so the base cleanup also removes them.
 */
using System.Collections;
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;

public class SigMoveEpicElement : EpicElement {

	Vector2? _originalPosition;

	[SerializeField]
	Image bloomLeft;

	[SerializeField]
	Image bloomRight;

	public CombatantType sigMoveType;
	UnityEngine.Gradient gradient;
	public bool performWiggle = true;

	protected override void Awake() {
		base.Awake();
		if (gradient == null) {
			// SetGradient writes its colour keys into this cached gradient.
			gradient = GetComponent<UnityEngine.UI.Gradient>().EffectGradient;
		}
	}

	void Start() {
		
	}

	void Update() {
		
	}

	void OnEnable() {
		// Reapplies the colours on re-enable, but only once a type is set.
		if (sigMoveType != null) {
			SetGradient();
		}
	}

	/// <summary>
	/// Shared by all instances; the count of active wiggles builds each copy's key. Example: a
	/// second wiggle running at the same time uses "Wiggle2".
	/// </summary>
	static int activeWiggles = 0;
	public IEnumerator WiggleRoutine(float destinationAngle, float interval = 0.5f, float fullWiggles = 2f) {
		var copy = GetCopy() as SigMoveEpicElement;
		var copyGroup = copy.GetComponent<CanvasGroup>();
		// The ghost is faint, drawn behind its siblings, and scaled to 1.08x.
		copyGroup.alpha = 0.35f;
		copyGroup.transform.SetAsFirstSibling();
		copy.transform.localScale = Vector3.one * 1.08f;

		activeWiggles++;
		var copyKey = "Wiggle" + activeWiggles;
		copyMap[copyKey] = copy;

		copy.name = copy.name + "WiggleCopy";

		// Example from EpicRoutine: an interval of 0.25 and 2 wiggles give 0.5 s.
		float duration = interval * fullWiggles;
		float elapsed = 0f;
		float t = 0f;
		var rotation = Vector3.zero;
		while (elapsed < duration) {
			t = elapsed / duration;
			// The amplitude decays from destinationAngle to a tenth of it while the sine term
			// swings the ghost back and forth. With interval 0.25, t=0.125 gives an amplitude of
			// about 29.3 and sin(PI/2)=1, so the angle is about 29.3 degrees.
			float angle = Mathf.Lerp(destinationAngle, destinationAngle * 0.1f, t);
			float theta = Mathf.Sin(Mathf.PI * t / interval);
			rotation.Set(0, 0, theta * angle);
			copy.transform.localRotation = Quaternion.Euler(rotation);
			elapsed += Time.deltaTime * timescale;
			yield return null;
		}
		copy.transform.localRotation = Quaternion.Euler(Vector3.zero);

		elapsed = 0f;
		var startAlpha = copyGroup.alpha;
		// The ghost then fades out over 0.15 s and is removed from copyMap before it is destroyed.
		while (elapsed < 0.15f) {
			t = elapsed / 0.15f;
			copyGroup.alpha = Mathf.Lerp(startAlpha, 0, t);
			elapsed += Time.deltaTime * timescale;
			yield return null;
		}
		copyGroup.alpha = 0;
		copyMap.Remove(copyKey);
		Destroy(copy.gameObject);
		activeWiggles--;
	}

	//Detaches the two bloom images, brightens them once and fades them out.
	public IEnumerator BloomEffectRoutine() {
		//De-couple and move them up in the hierarchy.
		var BL = bloomLeft;
		// Reparents both bloom images to this element's parent, behind their siblings, and nulls
		// the fields. After that, destroying this element does not take the blooms with it.
		bloomLeft.transform.SetParent(transform.parent);
		var BR = bloomRight;
		bloomRight.transform.SetParent(transform.parent);
		BL.transform.SetAsFirstSibling();
		BR.transform.SetAsFirstSibling();
		bloomLeft = null;
		bloomRight = null;

		yield return new WaitForSeconds(0.05f);

		//Fade out
		BL.gameObject.SetActive(true);
		BR.gameObject.SetActive(true);
		// Both fade from 1 to 0 over 0.2 s divided by timescale; only the right one is awaited
		// because they finish together.
		this.StartCoroutine(BL.gameObject.FadeAlphaRoutine(1, 0, 0.2f / timescale));
		yield return BR.gameObject.FadeAlphaRoutine(1, 0, 0.2f / timescale);

		Destroy(BL.gameObject);
		Destroy(BR.gameObject);
	}

	//Wiggles, brightens and disappears. Then disappears itself, standard style.
	public override IEnumerator EpicRoutine() {
		yield return null;//wait a frame to catch sig move set
		SetGradient();

		hasAnimationCompleted = false;
		cGroup.alpha = 1;

		this.StartCoroutine(BloomEffectRoutine());

		yield return base.SlideInIfRelevant(0.25f);

		if (performWiggle) {
			// Two ghosts swing in opposite directions at the same time. They are not awaited, so
			// they keep running through the zoom and the end animation.
			this.StartCoroutine(WiggleRoutine(33f, 0.25f, 2f));
			this.StartCoroutine(WiggleRoutine(-33f, 0.25f, 2f));
		}

		yield return base.ZoomOutIfRelevant();
		DestroyCopyWithKey(SLIDE_COPY);
		DestroyCopyWithKey(ZOOM_COPY);

		yield return new WaitForSeconds(0.2f);

		yield return base.AnimateOutRoutine();

		hasAnimationCompleted = true;

		OnDoneBeingEpic?.Invoke();
	}

	void SetGradient() {
		//Time to make tears bloom!
		var topColor = Color.clear;
		var bottomColor = Color.clear;

		// A null or unknown type leaves both colours clear, so the gradient keeps its current
		// keys.
		switch (sigMoveType?.Identifier) {
			case "brawler": //RED
				ColorUtility.TryParseHtmlString("#ff6d6d", out topColor);
				ColorUtility.TryParseHtmlString("#f20000", out bottomColor);
				break;
			case "powerhouse": //WEIRD PURPLE
				ColorUtility.TryParseHtmlString("#eb63ff", out topColor);
				ColorUtility.TryParseHtmlString("#820dff", out bottomColor);
				break;
			case "high_flyer": //YELLOW/ORANGE/CORN?
				ColorUtility.TryParseHtmlString("#fcb800", out topColor);
				ColorUtility.TryParseHtmlString("#ff6b00", out bottomColor);
				break;
			case "technician": //TEAL: light blue to bubblegum blue
				ColorUtility.TryParseHtmlString("#51e3ff", out topColor);
				ColorUtility.TryParseHtmlString("#0087b3", out bottomColor);
				break;
			case "showboat": //green
				ColorUtility.TryParseHtmlString("#98ff4d", out topColor);
				ColorUtility.TryParseHtmlString("#258101", out bottomColor);
				break;
		}

		// The top colour is keyed at time 1 and the bottom colour at time 0, both fully opaque.
		if (topColor != Color.clear && bottomColor != Color.clear) {
			gradient.SetKeys(
				new GradientColorKey[] {
					new GradientColorKey(topColor, 1),
					new GradientColorKey(bottomColor, 0)
				},
				new GradientAlphaKey[] {
					new GradientAlphaKey(1, 0),
					new GradientAlphaKey(1, 1)
				});
		}
	}

	public void SetSigMoveType(CombatantType type) {
		sigMoveType = type;
		SetGradient();
	}

	protected override EpicElement GetCopy() {
		var copy = base.GetCopy();
		var castCopy = copy as SigMoveEpicElement;
		// Each copy gets the same type so its tint matches; base.GetCopy clones this subclass, so
		// the cast holds.
		castCopy.SetSigMoveType(sigMoveType);
		return castCopy;
	}
}
