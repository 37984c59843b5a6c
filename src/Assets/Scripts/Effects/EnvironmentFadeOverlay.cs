using System.Collections;
using UnityEngine;

/// <summary>
/// Fades out and then back into transparency.
/// This represents going to a new environment and then
/// being back at the main scene. Typically used to fade to
/// black and then fade back.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class EnvironmentFadeOverlay : SceneSingleton<EnvironmentFadeOverlay>
{
	private SpriteRenderer _spriteRenderer;

	private const float FADE_OUT_TIME = 0.25f;
	private const float FADED_WAIT = 0.1f;
	private const float FADE_IN_TIME = 0.25f;

	public event System.Action OnFadedOut;

	protected override void Awake()
	{
		base.Awake();
		_spriteRenderer = GetComponent<SpriteRenderer>();
	}

	private void Start()
	{
		Singleton<EnvironmentManager>.instance.OnEnvironmentChanged += OnEnvironmentChanged;
		// Subscribes first, then hides. The overlay stays inactive until a fade is requested.
		gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		Singleton<EnvironmentManager>.instance.OnEnvironmentChanged -= OnEnvironmentChanged;
	}

	public void OnEnvironmentChanged(bool environmentIsDifferent)
	{
		if (environmentIsDifferent)
		{
			StartFadeInOut();
		}
	}

	// Start fading in and out
	public void StartFadeInOut()
	{
		// Activate before StartCoroutine, since Unity cannot start a coroutine on an inactive
		// object.
		gameObject.SetActive(true);
		StartCoroutine(FadeInOut());
	}

	private IEnumerator FadeInOut()
	{
		// Do all the time math in local space since that will
		// be shifted after we notify OnFadedOut
		float startTime = Time.time;
		// Starting at t = 10: full black at 10.25, held until 10.35, clear again at 10.6.
		float blackStartTime = startTime + FADE_OUT_TIME;
		float blackEndTime = blackStartTime + FADED_WAIT;
		float endTime = blackEndTime + FADE_IN_TIME;
		
		while (Time.time <= blackStartTime)
		{
			var lerp = Mathf.InverseLerp(startTime, blackStartTime, Time.time);
			_spriteRenderer.color = Color.Lerp(Color.clear, Color.black, lerp);
			yield return null;
		}
		// Forced to full black because the last lerp frame may fall short. OnFadedOut then fires
		// with the screen fully covered.
		_spriteRenderer.color = Color.black;
		if (OnFadedOut != null)
		{
			OnFadedOut();
		}

		// Wait for the FAdED_WAIT interval before returning back to transparency
		while (Time.time <= blackEndTime)
		{
			yield return null;
		}

		while (Time.time <= endTime)
		{
			var lerp = Mathf.InverseLerp(blackEndTime, endTime, Time.time);
			_spriteRenderer.color = Color.Lerp(Color.black, Color.clear, lerp);
			yield return null;
		}
		_spriteRenderer.color = Color.clear;
		gameObject.SetActive(false);
	}
}
