/*
 * Shakes the object's local position for a random total duration taken from a small or big preset,
 * but only while the bottom menu has no active tab. Each shake is a chain of legs.
 * RandomizeShakeTarget picks the next target, alternating sides of the rest position with an
 * amplitude that eases down to zero, and LateUpdate interpolates toward that target each frame.
 * The last leg is clipped to the total end time and returns to the rest position captured in
 * Awake. StopShaking, also called just before a screenshot, snaps back and ends the shake.
 */
using System.Collections;
using UnityEngine;

public class CameraShaker : SceneSingleton<CameraShaker> {

    [UnityEngine.SerializeField]
    private ShakePreset _smallShake;
    [UnityEngine.SerializeField]
    private ShakePreset _bigShake;

    [System.Serializable]
    public struct ShakePreset
    {
        public Vector2 maxDisplacement;
        public float singleShakeDuration;
        public float minTotalShakeDuration;
        public float maxTotalShakeDuration;
    }

    private float _totalShakeStartTime;
    private float _totalShakeEndTime;
    private ShakePreset _currentShakePreset;

    private float _singleShakeStartTime;
    private float _singleShakeEndTime;
    private Vector2 _shakeStartPos;
    private Vector2 _shakeEndPos;
	private bool _lastShakePositiveX;

    private Vector3 _startPos;

    protected override void Awake()
    {
        _startPos = transform.localPosition;
    }

    /// <summary>
    /// Polls each frame until the dialog manager exists, then subscribes; OnDestroy removes the
    /// subscription.
    /// </summary>
    IEnumerator Start()
    {
        while (SceneSingleton<DialogManager>.instance == null)
        {
            yield return null;
        }

        SceneSingleton<DialogManager>.instance.OnWillTakeScreenshot += OnWillTakeScreenshot;
	}

    private void OnDestroy()
    {
        if (SceneSingleton<DialogManager>.instance != null)
        {
            SceneSingleton<DialogManager>.instance.OnWillTakeScreenshot -= OnWillTakeScreenshot;
        }
    }

    public void SmallShake()
    {
        Shake(_smallShake);
    }

    public void BigShake()
    {
        Shake(_bigShake);
    }

    public void StopShaking()
    {
        transform.localPosition = _startPos;
        // Setting the end time to now makes LateUpdate hold the rest position from the next frame
        // on.
        _totalShakeEndTime = Time.time;
    }

    public void OnWillTakeScreenshot()
    {
        StopShaking();
    }

    private void Shake(ShakePreset preset)
    {
        if (SceneSingleton<BottomMenu>.instance.ActiveTab() == BottomMenu.Tab.None)
        {
            _totalShakeStartTime = Time.time;
            _totalShakeEndTime = Time.time + UnityEngine.Random.Range(preset.minTotalShakeDuration, preset.maxTotalShakeDuration);
            _currentShakePreset = preset;
            RandomizeShakeTarget();
        }
    }

    void LateUpdate()
    {
        if (Time.time >= _totalShakeEndTime)
        {
            // Only x and y are reset; z is kept from the current position.
            transform.localPosition = new Vector3(_startPos.x, _startPos.y, transform.localPosition.z);
        }
        else
        {
            float t = Mathf.InverseLerp(_singleShakeStartTime, _singleShakeEndTime, Time.time);
            Vector2 newPosition = Vector2.Lerp(_shakeStartPos, _shakeEndPos, t);
            transform.localPosition = new Vector3(newPosition.x, newPosition.y, transform.localPosition.z);

            if (Time.time > _singleShakeEndTime)
            {
                RandomizeShakeTarget();
            }
        }
    }

    private void RandomizeShakeTarget()
    {
        _singleShakeStartTime = Time.time;
        _shakeStartPos = transform.localPosition;
        // A leg lasts singleShakeDuration unless that would pass the total end; in that case it
        // ends exactly there and targets the rest position.
        _singleShakeEndTime = Mathf.Min(Time.time + _currentShakePreset.singleShakeDuration, _totalShakeEndTime);

        if (_singleShakeEndTime == _totalShakeEndTime)
        {
            _shakeEndPos = _startPos;
        }
        else
        {
            // The arguments are reversed, so the fraction is 1 when the shake starts and 0 at its
            // end, shrinking the amplitude over time.
            float amount = Mathf.InverseLerp(_totalShakeEndTime, _totalShakeStartTime, Time.time);
            amount = EaseInOutCubic(amount);

            _shakeEndPos = new Vector2(
				UnityEngine.Random.Range(0f, _currentShakePreset.maxDisplacement.x * amount) + _startPos.x, 
				UnityEngine.Random.Range(0f, _currentShakePreset.maxDisplacement.y * amount) + _startPos.y);

			// Mirrors across the rest x on every other leg: with a rest x of 0 and a random offset
			// of 3, the target becomes -3. The y offset is never negative.
			if (_lastShakePositiveX)
			{
				_shakeEndPos.x = 2f * _startPos.x - _shakeEndPos.x;
			}

			_lastShakePositiveX = !_lastShakePositiveX;
        }
    }

    /// <summary>
    /// Cubic ease, slow at both ends: 0.25 maps to 0.0625 and 0.75 maps to 0.9375.
    /// </summary>
    private float EaseInOutCubic(float t)
    {
        if (t < 0.5f)
        {
            return 4f * t * t * t;
        }
        else
        {
            t = 2f * t - 2f;
            return 0.5f * t * t * t + 1;
        }
    }
}
