/*
 * Stretches this slider's anchors to cover slot index of count equal horizontal slots, so index 2
 * of 5 spans 0.4 to 0.6.
 */
using UnityEngine;
using UnityEngine.UI;


public class SuperstarDetailSlider : MonoBehaviour
{
    public void Setup(int index, int count)
    {
        RectTransform rectTransform = (RectTransform)transform;
        float chunkSize = 1f / count;
        rectTransform.anchorMin = new Vector2(index * chunkSize, 0f);
        rectTransform.anchorMax = new Vector2((index + 1) * chunkSize, 1f);
    }
}
