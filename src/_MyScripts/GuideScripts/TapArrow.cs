/*
 * Fades a bouncing arrow in over 0.2 s, then moves it up and down along a triangle wave each
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class TapArrow : MonoBehaviour
{
    public Image Arrow;
    const float animationDuration = 0.6f;
    const float arrowDistance = 30f;
    public float animationProgress = 0;
    public bool randomStart;
    const float animateInDuration = 0.2f;

    void Start()
    {
        if (randomStart)
        {
            // A random phase keeps several arrows from bouncing in step.
            animationProgress = Random.Range(0f, animationDuration);
        }
    }

    void Update()
    {
        AnimateIn(Time.deltaTime);
        AnimateArrow(Time.deltaTime);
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
    void AnimateArrow(float delta)
    {
        animationProgress += delta;
        // Wraps progress into the 0.6 s cycle; the loop handles a frame longer than one cycle.
        while (animationProgress > animationDuration)
            animationProgress -= animationDuration;
        const float arg = 0.3f;
        // Triangle wave peaking at 0.3 s: progress 0.15 gives 1 - |(-0.15)/0.3| = 0.5, so the
        // arrow sits 15 of its 30 units up.
        float progress = (1 - Mathf.Abs((animationProgress - arg) / arg));
        Arrow.transform.localPosition = new Vector3(0, arrowDistance * progress, 0);
    }
}
