/*
 * Swings the local rotation between two Euler angles, alternating forward and backward sweeps of
 * rotationDuration with pauses of pauseDuration between them. The ratio of elapsed to duration is
 * the progress that drives both the interpolation and the state changes.
 */
using UnityEngine;

public class SpotlightRotator : MonoBehaviour
{
    public Vector3 fromRotation;
    public Vector3 toRotation;
    public float rotationDuration;
    public float pauseDuration;
    [Range(0.0f, 1.0f)] public float startRotationPercent = 0.5f;

    public enum State { Forward, Resting, Backward }
    public State startingState;

    private float percent;
    private float duration;
    private float elapsed;

    private State _state;
    private State _lastState;

    private void Start()
    {
        percent = startRotationPercent;
        _state = startingState;

        switch (_state)
        {
            case State.Backward:
                duration = rotationDuration;
                // Backward interpolates with 1-percent, so seeding elapsed this way starts both
                // directions at the same angle; with 0.5 and a duration of 4, elapsed starts at 2.
                elapsed = (1.0f - percent) * duration;
                break;
            case State.Forward:
                duration = rotationDuration;
                elapsed = percent * duration;
                break;
            case State.Resting:
                duration = pauseDuration;
                elapsed = 0.0f;
                break;
        }
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        // This can pass 1 on the frame a phase ends, but Vector3.Lerp clamps it, so the sweep
        // stops exactly at its end angle.
        percent = elapsed / duration;

        switch (_state)
        {
            case State.Forward:
                transform.localRotation = Quaternion.Euler(Vector3.Lerp(fromRotation, toRotation, percent));
                if (percent > 1.0f)
                {
                    _lastState = _state;
                    _state = State.Resting;
                    elapsed = 0.0f;
                    duration = pauseDuration;
                }
                break;
            case State.Backward:
                transform.localRotation = Quaternion.Euler(Vector3.Lerp(fromRotation, toRotation, 1.0f-percent));
                if (percent > 1.0f)
                {
                    _lastState = _state;
                    _state = State.Resting;
                    elapsed = 0.0f;
                    duration = pauseDuration;
                }
                break;
            case State.Resting:
                if (percent > 1.0f)
                {
                    elapsed = 0.0f;
                    duration = rotationDuration;
                    // Alternates the sweep direction; when starting in Resting, _lastState still
                    // holds its default Forward, so the first sweep is Backward.
                    _state = (_lastState == State.Forward) ? State.Backward : State.Forward;
                    _lastState = State.Resting;
                }
                break;
        }
    }
}
