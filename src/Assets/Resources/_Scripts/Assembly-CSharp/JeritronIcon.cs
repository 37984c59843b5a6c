/*
 * Drives a HUD icon whose look follows the manager's current boost. OnBoostUpdated switches
 * between an active look (pulsing multiplier text, spinning shine) and an inactive one (cycling
 * static frames, cash icon). Update refreshes the countdown once per second. While no boost runs,
 * it also cycles the frames and fires a wiggle and a cash-icon sheen every five seconds each.
 * Update hides the icon while the guide has not finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;

public class JeritronIcon : MonoBehaviour
	{
    const float WiggleInterval = 5.0f;
    const float SpinInterval = 5.0f;

    [SerializeField] private Text bonusText;
	[SerializeField] private Text timerText;
	[SerializeField] private Image cashIcon;
	[SerializeField] private Image staticImage;
	[SerializeField] private Image shineImage;

	[SerializeField] private List<Sprite> staticSprites;

	int lastTime;
	int newTime;
    float wiggleElapsed;
    /// <summary>
    /// Starts half full, so the first sheen comes 2.5 seconds in and sheens stay offset from
    /// wiggles.
    /// </summary>
    float spinElapsed = SpinInterval / 2;
	GoTweenConfig wiggleAnim;

    bool active;

	void Start()
		{
		// Subscribes, then calls once so the icon matches the boost state that already exists
		// before any event fires.
		Singleton<JeritronManager>.instance.OnBoostUpdated += OnBoostUpdated;
		OnBoostUpdated();

        //Move anchor, transform to position
        RectTransform rt = transform as RectTransform;
        Vector2 oldPivot = rt.pivot;
        rt.pivot = new Vector2(0.5f, 0.5f);
        // Moving the pivot to the centre would shift the visual, so localPosition is compensated.
        // A 100×40 rect with pivot (0, 0) moves by (50, 20) and stays put on screen, and later
        // wiggle scaling grows from the centre.
        rt.localPosition += new Vector3(rt.rect.size.x * (rt.pivot.x - oldPivot.x), rt.rect.size.y * (rt.pivot.y - oldPivot.y));

        Singleton<GuideManager>.instance.SetComponentForKey("JeritronIcon", this, false);
		}

	void SetBoostActive()
		{
		PulsatingObject pulse = bonusText.GetComponent<PulsatingObject>();
        timerText.color = Color.white;
        if (timerText.GetComponent<UnityEngine.UI.Gradient>() != null)
            timerText.GetComponent<UnityEngine.UI.Gradient>().enabled = false;
		timerText.resizeTextMaxSize = 24;
		timerText.fontSize = 24;
		cashIcon.gameObject.SetActive(false);
		staticImage.gameObject.SetActive(false);
		shineImage.gameObject.SetActive(true);
		bonusText.gameObject.SetActive(true);
		if (pulse != null && !pulse.Pulsing)
			pulse.StartPulsing();
		}

	void SetBoostInactive()
		{
		PulsatingObject pulse = bonusText.GetComponent<PulsatingObject>();
		timerText.GetComponent<I2.Loc.Localize>().SetTerm("Canvas/Jeritron/Inactive");
        if (timerText.GetComponent<UnityEngine.UI.Gradient>() != null)
            timerText.GetComponent<UnityEngine.UI.Gradient>().enabled = true;
		timerText.resizeTextMaxSize = 30;
		timerText.fontSize = 30;
		cashIcon.gameObject.SetActive(true);
        staticImage.gameObject.SetActive(true);
        shineImage.gameObject.SetActive(false);
		bonusText.gameObject.SetActive(false);
		if (pulse != null && pulse.Pulsing)
			pulse.StopPulsing();
		}

	void Update()
		{
        gameObject.SetActive(Singleton<GuideManager>.instance.HasGuideFinished());
        Boost boost = Singleton<JeritronManager>.instance.CurrentBoost;

		// Countdown text is rewritten only when the whole-second value of unscaled time changes,
		// showing the remaining seconds truncated.
		newTime = (int)Time.unscaledTime;
		if (newTime != lastTime)
			{
			if (boost != null)
				{
				timerText.text = IdleEngine.Helpers.StringFormatter.TimeStringForSeconds((int)(boost.Duration - boost.TimeElapsed));
				}

			lastTime = newTime;
			}

		if (boost == null)
			{
			// A new frame every 0.1 seconds: with 4 sprites, Time.time 1.23 gives index 12 % 4 =
			// 0.
			staticImage.sprite = staticSprites[(int)(Time.time / 0.1f) % staticSprites.Count];

			wiggleElapsed += Time.deltaTime;
			if (wiggleElapsed >= WiggleInterval)
				{
				Wiggle();
				wiggleElapsed = 0f;
				}

            spinElapsed += Time.deltaTime;
            if (spinElapsed > SpinInterval)
				{
                if (cashIcon.GetComponent<ImageSheen>() != null)
                    cashIcon.GetComponent<ImageSheen>().PerformSheen();

                spinElapsed = 0f;
				}
			}
		else
			{
			(shineImage.transform as RectTransform).Rotate(new Vector3(0, 0, Time.deltaTime * 36f));
			}
		}

	void Wiggle()
		{
		RectTransform targetTransform = transform as RectTransform;

		// A null config means no wiggle is running, so calls made during a wiggle are ignored.
		if (wiggleAnim == null)
			{
			wiggleAnim = new GoTweenConfig();
			wiggleAnim.scale(new Vector3(0.93f, 1.12f, 1f), false);
			// Six 0.08-second ping-pong legs last about 0.48 seconds. Completion resets the scale
			// and clears the config so the next wiggle can start.
			wiggleAnim.iterations = 6;
			wiggleAnim.loopType = GoLoopType.PingPong;
			wiggleAnim.onComplete(x =>
				{
				wiggleAnim = null;
				targetTransform.localScale = Vector3.one;
				});
			Go.to(targetTransform, 0.08f, wiggleAnim);
			}
		}

	IEnumerator SpinCash()
		{
		float velocity = 600f;
		float rotation = 0f;
		float elapsed = 0f;

        Vector3 eulerRotation = cashIcon.transform.localRotation.eulerAngles;

        // Turns at 600 degrees per second for the first half turn, then eases along a sine curve
        // down to 180 degrees per second until the full turn.
        while (rotation < 360f)
			{
			if (rotation > 180f)
				{
				float r = (rotation - 180f) / (180f);
				r = Mathf.Sin(r * Mathf.PI * 0.5f);
				velocity = Mathf.Lerp(1f, 0.3f, r) * 600f;
				}

			float delta = velocity * Time.deltaTime;
			rotation += delta;

            eulerRotation.Set(0f, 0f, rotation);
            cashIcon.transform.localRotation = Quaternion.Euler(eulerRotation);

			elapsed += Time.deltaTime;
			yield return null;
			}

		yield break;
		}

	void OnBoostUpdated()
		{
		Boost boost = Singleton<JeritronManager>.instance.CurrentBoost;

		// The displayed multiplier is the bonus plus one, so a bonus of 2 reads 3x.
		bonusText.text = string.Format("{0}x", Singleton<JeritronManager>.instance.GetCurrentBonus() + 1);

		if (boost != null)
			{
			SetBoostActive();
			}
		else if (boost == null)
			{
			SetBoostInactive();
			}
		}

	public void OnClick()
		{
		Singleton<GameController>.instance.jeritronDialog.LoadAndShow();
		}
	}
