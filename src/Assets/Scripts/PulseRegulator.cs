/*
 * Produces one shared value, scaleModifier, that moves back and forth between 0 and 1 for
 * PulsatingObject instances to read.
 */
using System.Collections;
using UnityEngine;

public class PulseRegulator : Singleton<PulseRegulator>
{
    public const float kUpdateInterval = 0.018f;
    public float scaleModifier = 0.0f;
    public bool active = false;

    private float pulseIndex = 0.0f;

    public IEnumerator UpdateScale()
    {
        bool backwards = false;
        Vector3 beginning = Vector3.zero;
        Vector3 end = Vector3.one;

        float lerpDelta = 0.02f;
        // Steps of 0.02, each followed by a wait of at least 0.018 s, take about 50 steps, roughly
        // 0.9 s, to go from 0 to 1 before reversing. Crossing either bound clamps the index and
        // flips direction. The Lerp from zero to one then just copies pulseIndex into
        // scaleModifier.
        while (active)
        {
            if (backwards)
            {
                pulseIndex -= lerpDelta;

                if (pulseIndex < 0f)
                {
                    pulseIndex = 0f;
                    backwards = false;
                }
            }
            else
            {
                pulseIndex += lerpDelta;

                // End of the cycle
                if (pulseIndex > 1f)
                {
                    pulseIndex = 1f;
                    backwards = true;
                }
            }

            // Cache the new size
            scaleModifier = Vector3.Lerp(beginning, end, pulseIndex).z;

            yield return new WaitForSeconds(kUpdateInterval);
        }
    }

    public void StartScaling()
    {
        active = true;
        StartCoroutine("UpdateScale");
    }
}
