/*
 * Shows one message as a brief banner made of two child Text objects that hold the same string and
 * colour. SetText fills every Text and its matching Outline. ShowAnimation then shows the texts
 * and builds two GoKit tween chains, one per text: either a scale pulse, or a hold followed by the
 * two copies sliding off in opposite directions. When a chain finishes, HideAnimation tears down
 * both chains, hides the texts and raises HasAnimationCompleted, which callers can poll. Awake
 * must run before either public method, since it fills the arrays they index.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class BigTextDisplay : MonoBehaviour
{
    /// <summary>
    /// Filled once in Awake from all children; SetText pairs texts[i] with outlines[i], so the two
    /// arrays need matching order and at least as many outlines as texts.
    /// </summary>
    Text[] texts;
    Outline[] outlines;
    /// <summary>
    /// Tween step lengths in seconds; each chain runs in + hold + out = 0.1 + 0.4 + 0.1 = 0.6 s.
    /// </summary>
    const float flashInTime = 0.1f;
    const float flashOutTime = 0.1f;
    const float slideInTime = 0.1f;
    const float slideHoldTime = 0.4f;
    const float slideOutTime = 0.1f;
    /// <summary>
    /// Chains for texts[0] and texts[1], kept so later calls and OnDestroy can stop them.
    /// </summary>
    GoTweenChain leftTextChain;
    GoTweenChain rightTextChain;
    public bool UseScalingAnimation;
    /// <summary>
    /// Cleared when an animation starts and set in HideAnimation once a chain has finished.
    /// </summary>
    public bool HasAnimationCompleted;

    void Awake()
    {
        texts = GetComponentsInChildren<Text>();
        outlines = GetComponentsInChildren<Outline>();
        // Texts start hidden; ShowAnimation turns them on and HideAnimation turns them off again.
        for (int i = 0; i < texts.Length; i++) texts[i].gameObject.SetActive(false);
    }
    void OnDestroy()
    {
        // Destroying the chains stops them from tweening transforms that are being destroyed along
        // with this object.
        if (leftTextChain != null) { leftTextChain.destroy(); leftTextChain = null; }
        if (rightTextChain != null) { rightTextChain.destroy(); rightTextChain = null; }
    }

    public void SetText(string text, string textColorHex = null)
    {
        Color textColor = Color.white;
        // A null hex keeps the text white; the outline is always black.
        if (textColorHex != null)
            ColorUtility.TryParseHtmlString(textColorHex, out textColor);
        Color outlineColor = Color.black;
        for (int i = 0; i < texts.Length; i++)
        {
            texts[i].color = textColor;
            outlines[i].effectColor = outlineColor;
            texts[i].text = text;
        }
    }

    public void ShowAnimation()
    {
        HasAnimationCompleted = false;
        for (int i = 0; i < texts.Length; i++) texts[i].gameObject.SetActive(true);
        // A chain left from an earlier call is finished and discarded before new ones are made, so
        // old tweens do not keep moving the same transforms.
        if (leftTextChain != null) { leftTextChain.complete(); leftTextChain.destroy(); leftTextChain = null; }
        if (rightTextChain != null) { rightTextChain.complete(); rightTextChain.destroy(); rightTextChain = null; }
        // Both copies restart centred 120 units up at normal scale, whatever an interrupted
        // animation left behind; only texts[0] and texts[1] are animated, so at least two Text
        // children are required.
        texts[0].transform.localPosition = new Vector3(0, 120, 0);
        texts[1].transform.localPosition = new Vector3(0, 120, 0);
        texts[0].transform.localScale = Vector3.one;
        texts[1].transform.localScale = Vector3.one;
        if (UseScalingAnimation)
        {
            // Pulse: grow to 110% in 0.1 s, hold that scale for 0.4 s, then shrink back in 0.1 s;
            // an iteration count of -1 sets the chain to repeat rather than play once.
            leftTextChain = new GoTweenChain(new GoTweenCollectionConfig().setIterations(-1)).append(new GoTween(texts[0].transform, flashInTime, 
                new GoTweenConfig().scale(Vector3.one * 1.10f, false).setEaseType(GoEaseType.SineOut), null))
                .append(new GoTween(texts[0].transform, slideHoldTime, new GoTweenConfig().scale(Vector3.one * 1.10f, false).setEaseType(GoEaseType.SineOut), null))
                .append(new GoTween(texts[0].transform, flashOutTime,
                new GoTweenConfig().scale(Vector3.one * 1f, false).setEaseType(GoEaseType.SineIn), null));
            leftTextChain.setOnCompleteHandler(HideAnimation);
            leftTextChain.play();
            rightTextChain = new GoTweenChain(new GoTweenCollectionConfig().setIterations(-1)).append(new GoTween(texts[1].transform, flashInTime,
                new GoTweenConfig().scale(Vector3.one * 1.10f, false).setEaseType(GoEaseType.SineOut), null))
                .append(new GoTween(texts[1].transform, slideHoldTime, new GoTweenConfig().scale(Vector3.one * 1.10f, false).setEaseType(GoEaseType.SineOut), null))
                .append(new GoTween(texts[1].transform, flashOutTime,
                new GoTweenConfig().scale(Vector3.one * 1f, false).setEaseType(GoEaseType.SineIn), null));
            rightTextChain.setOnCompleteHandler(HideAnimation);
            rightTextChain.play();
        }
        else
        {
            // Slide: the first two steps target the position just set, so the text stays still for
            // 0.1 + 0.4 s; it then slides 1000 units left in 0.1 s (the right-hand copy goes 1000
            // right), once.
            leftTextChain = new GoTweenChain(new GoTweenCollectionConfig().setIterations(1)).append(new GoTween(texts[0].transform, slideInTime,
                new GoTweenConfig().localPosition(new Vector3(0, 120, 0), false).setEaseType(GoEaseType.SineOut), null))
                .append(new GoTween(texts[0].transform, slideHoldTime, new GoTweenConfig().localPosition(new Vector3(0, 120, 0), false).setEaseType(GoEaseType.SineOut), null))
                .append(new GoTween(texts[0].transform, slideOutTime,
                new GoTweenConfig().localPosition(new Vector3(-1000, 120, 0), false).setEaseType(GoEaseType.SineIn), null));
            leftTextChain.setOnCompleteHandler(HideAnimation);
            leftTextChain.play();
            rightTextChain = new GoTweenChain(new GoTweenCollectionConfig().setIterations(1)).append(new GoTween(texts[1].transform, slideInTime,
                new GoTweenConfig().localPosition(new Vector3(0, 120, 0), false).setEaseType(GoEaseType.SineOut), null))
                .append(new GoTween(texts[1].transform, slideHoldTime, new GoTweenConfig().localPosition(new Vector3(0, 120, 0), false).setEaseType(GoEaseType.SineOut), null))
                .append(new GoTween(texts[1].transform, slideOutTime,
                new GoTweenConfig().localPosition(new Vector3(1000, 120, 0), false).setEaseType(GoEaseType.SineIn), null));
            rightTextChain.setOnCompleteHandler(HideAnimation);
            rightTextChain.play();
        }
    }
    /// <summary>
    /// Completion handler shared by both chains; it ignores which tween finished and resets both at
    /// once.
    /// </summary>
    private void HideAnimation(AbstractGoTween tween)
    {
        leftTextChain.destroy();
        leftTextChain = null;
        rightTextChain.destroy();
        rightTextChain = null;
        for (int i = 0; i < texts.Length; i++) texts[i].gameObject.SetActive(false);
        HasAnimationCompleted = true;
    }
}
