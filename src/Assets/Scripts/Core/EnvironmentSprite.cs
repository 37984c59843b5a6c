/*
 * Sets this object's sprite to the one for the current environment color, once at Start and again
 * each time the environment fade overlay reports that it has faded out.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class EnvironmentSprite : MonoBehaviour
{
    //Set in the editor to the color options for the various environments
    [SerializeField]
    Sprite[] _sprites = new Sprite[EnvironmentManager.ENVIRONMENT_COLOR_COUNT_V2];

    SpriteRenderer _spriteRenderer;

    void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut += OnFadedOut;
        OnFadedOut();
    }

    void OnDestroy()
    {
        SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut -= OnFadedOut;
    }

    public void OnFadedOut()
    {
        // The index is already wrapped to 0..5, so all six editor slots must be filled.
        _spriteRenderer.sprite = _sprites[EnvironmentManager.instance.GetEnvironmentColorIndex()];
    }
}
