/*
 * Holds an icon and a text found among this object's children, and offers a static helper that
 * sets a best-fit font size on any Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconLabel : MonoBehaviour
{
    public Image icon;
    public Text text;

    void Awake()
    {
        // GetComponentInChildren also checks this object itself, so the first Image and the first
        // Text found in the hierarchy are used.
        icon = GetComponentInChildren<Image>();
        text = GetComponentInChildren<Text>();
    }

    // Use this for initialization
    void Start()
    {
    }

    public void SetText(string textStr, bool resize = true)
    {
        text.text = textStr;
    }

    public static void UpdateTextboxSize(Text text)
    {
        TextGenerator gen = new TextGenerator();
        Vector2 size = text.rectTransform.rect.size;
        // Best fit is measured in a box 1.5 times as wide as the rect, and the resulting size is
        // divided by the root canvas scale factor. For example, a best fit of 30 at scale 2
        // becomes font size 15.
        TextGenerationSettings settings = text.GetGenerationSettings(new Vector2(size.x * 1.5f, size.y));
        settings.resizeTextForBestFit = true;
        settings.resizeTextMinSize = text.resizeTextMinSize;
        settings.resizeTextMaxSize = text.resizeTextMaxSize;

        gen.Populate(text.text, settings);

        text.fontSize = Mathf.CeilToInt(gen.fontSizeUsedForBestFit / Singleton<GameController>.instance.rootCanvas.scaleFactor);
    }
}
