using UnityEngine;

public static class RandomExtensions
{
	/// <summary>
	/// Draws a standard normal sample (mean 0, sd 1) by rejecting points outside the unit circle,
	/// then scaling u.
	/// </summary>
	public static float NextGaussianDouble()
	{
		float U, u, v;
		do
		{
			u = 2 * UnityEngine.Random.value - 1;
			v = 2 * UnityEngine.Random.value - 1;
			U = u * u + v * v;
		} while (U >= 1d);
		double d = Mathf.Sqrt((float)(-2 * Mathf.Log((float)U) / U));
		return (float)(u * d);
	}

	/// <summary>
	/// The sd is a sixth of the range, so about 99.7% of results land in [min, max]; results are
	/// not clamped. Example: 0..10 gives mean 5, sd 1.667.
	/// </summary>
	public static float NormalizedValue (float min, float max)
	{
		float avg = (min + max) / 2f;
		float stdDev = (max - avg) / 3f;
		float ret = (float)RandomExtensions.NextGaussianDouble() * stdDev + avg;
		return ret;
	}
    
    /**
     * Returns a cubic Bezier value in-between start and end based on t.
     */
    public static Vector3 BezierCubic(Vector3 start, Vector3 end, Vector3 ctrlS, Vector3 ctrlE, float t)
    {
        return 
				(-start+3f*(ctrlS-ctrlE)+end)*t*t*t
				 +(3*(start+ctrlE)-6f*ctrlS)*t*t+3f*(ctrlS-start)*t+start;
    }
    
    /**
     * Returns a quadratic Bezier value in-between start and end based on t.
     */
    public static Vector3 BezierQuad(Vector3 start, Vector3 end, Vector3 ctrl, float t)
    {
        return (1f - t) * (1f - t) * start + 2f * t * (1f - t) * ctrl + t * t * end;
    }
}
