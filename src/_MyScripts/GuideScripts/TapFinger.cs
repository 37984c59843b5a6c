/*
 * Fades a tapping finger in over 0.2 s and rotates it back and forth in each 0.4 s cycle, flashing
 * a tap image while it is near rest.
 */
using UnityEngine;
using UnityEngine.UI;

public class TapFinger : MonoBehaviour
{
    public Image Finger;
    public Image Tap;
    const float animationDuration = 0.4f;
    const float fingerRotation = 45f;
    public float animationProgress = 0;
    public bool randomStart;
    const float animateInDuration = 0.2f;

    void Start()
    {
        if (randomStart)
        {
            animationProgress = Random.Range(0f, animationDuration);
        }
    }

    void Update()
    {
        AnimateIn(Time.deltaTime);
        AnimateFinger(Time.deltaTime);
    }
    void AnimateIn(float delta)
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup.alpha < 1f)
        {
            float alpha = canvasGroup.alpha / 1f;
            alpha += delta / animateInDuration;
            alpha = Mathf.Min(1f, alpha);
            canvasGroup.alpha = alpha;
        }
    }
    void AnimateFinger(float delta)
    {
        animationProgress += delta;
        while (animationProgress > animationDuration)
            animationProgress -= animationDuration;
        // The wave peaks at 0.2 s, so the rotation goes from 0° to 45° and back over each cycle.
        const float arg = animateInDuration;
        float progress = (1 - Mathf.Abs((animationProgress - arg) / arg));
        Finger.transform.localEulerAngles = new Vector3(0, 0, fingerRotation * progress);
        // progress < 0.1 holds only within 0.02 s of either cycle edge (under 4.5° of rotation),
        // so the tap image shows for about 0.04 s of each 0.4 s cycle.
        Tap.enabled = progress < 0.1f;
    }
}
