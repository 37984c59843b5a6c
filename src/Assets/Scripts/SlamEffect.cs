/*
 * Plays a scale punch: the transform jumps to slamScale and eases back to its starting scale over
 * slamDuration seconds, either on enable or when Slam is called.
 */
using System.Collections;
using UnityEngine;

public class SlamEffect : MonoBehaviour
{
    public Vector3 slamScale = new Vector3(2, 2, 2);
    public bool slamOnEnable = true;
    public float slamDuration = 0.3f;
    private Vector3 _startScale;
    
    void Start ()
    {
    
    }

    void OnEnable()
    {
        _startScale = transform.localScale;

        if (slamOnEnable)
        {
            Slam();
        }
    }

    void OnDisable()
    {
        // Stopping by name works because SlamRoutine is started by name; restoring the scale keeps
        // a disable mid-slam from leaving the object enlarged.
        StopCoroutine("SlamRoutine");
        transform.localScale = _startScale;
    }
    
    public void Slam()
    {
        StartCoroutine("SlamRoutine");
    }

    public IEnumerator SlamRoutine()
    {
        float elapsed = 0.0f;
        _startScale = transform.localScale;
        while (elapsed < slamDuration)
        {
            // With slamDuration 0.3 and elapsed 0.15, t is 0.5, so the scale is halfway between
            // slamScale and the start.
            float t = elapsed / slamDuration;

            transform.localScale = Vector3.Lerp(slamScale, _startScale, t);

            elapsed += Time.deltaTime;
            yield return null;
        }

        transform.localScale = _startScale;
    }
}
