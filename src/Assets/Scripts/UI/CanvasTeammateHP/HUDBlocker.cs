/*
 * Turns its Image on only while BottomMenu reports a tab other than None. Until the first tab
 * change, the image keeps its initial enabled state.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HUDBlocker : MonoBehaviour
{
    private Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    private void Start()
    {
        SceneSingleton<BottomMenu>.instance.OnTabChanged += OnTabChanged;
    }

    private void OnDestroy()
    {
        // Checks for null before unsubscribing, unlike Start, which assumes the singleton exists.
        if (SceneSingleton<BottomMenu>.instance != null)
        {
            SceneSingleton<BottomMenu>.instance.OnTabChanged -= OnTabChanged;
        }
    }

    private void OnTabChanged(BottomMenu.Tab tab)
    {
        image.enabled = (tab != BottomMenu.Tab.None);
    }
}
