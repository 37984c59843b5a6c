/*
 * Colors whichever renderer this object has with the editor color for the current environment
 * color index. It checks for a SpriteRenderer, then a UI Image, then a TiledQuad, and tints only
 * the first one it finds. The tint is applied at Start and after each fade-out of the environment
 * overlay. SetBlendMode runs in Awake and again on every graphics quality change. It switches off
 * any existing blend effect and puts back the sprite's original shared material.
 */
using UnityEngine;
using UnityEngine.UI;


public class EnvironmentTint : MonoBehaviour
{
    //This one is for renderers like backgrounds, pinwheels, etc.
    SpriteRenderer _spriteRenderer;

    //This one is for renderers like the main menu buttons
    Image _imageRenderer;

	TiledQuad _tiledQuad;

    //Set in the editor including as many colors as desired.
	[SerializeField]
	EnvironmentTintingAsset tintingInfo;
    [SerializeField]
    UnityEngine.Color[] _environments = new UnityEngine.Color[EnvironmentManager.ENVIRONMENT_COLOR_COUNT_V2];
    [SerializeField]
	BlendModes.BlendMode blendMode;
    BlendModes.BlendModeEffect _blendModeEffect;

	Material _defaultMaterial;

    void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _imageRenderer = GetComponent<Image>();
		_tiledQuad = GetComponent<TiledQuad>();

        if (_spriteRenderer != null)
        {
            // The shared material is remembered so that SetBlendMode can put it back.
            _defaultMaterial = _spriteRenderer.sharedMaterial;
        }

        SetBlendMode();

		// Unsubscribed in OnDestroy, matching this subscription in Awake.
		GraphicsSettingsManager.instance.OnQualityChanged += OnQualityChanged;
    }

    void Start()
    {
        SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut += OnFadedOut;
        OnFadedOut();
    }

    void OnDestroy()
    {
        SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut -= OnFadedOut;
		GraphicsSettingsManager.instance.OnQualityChanged -= OnQualityChanged;
    }

    #region Listeners

    public void OnFadedOut()
    {
        //Set default color here!
        if (_spriteRenderer != null)
        {
            // The branches are exclusive, so an object with both a SpriteRenderer and an Image
            // only has the sprite tinted.
            _spriteRenderer.color = _environments[EnvironmentManager.instance.GetEnvironmentColorIndex()];
        }
        else if (_imageRenderer != null)
        {
            _imageRenderer.color = _environments[EnvironmentManager.instance.GetEnvironmentColorIndex()];
        }
		else if(_tiledQuad != null)
		{
			_tiledQuad.color = _environments[EnvironmentManager.instance.GetEnvironmentColorIndex()];
		}
    }

	public void OnQualityChanged(int newQuality)
	{
		SetBlendMode();
	}

    #endregion

    #region BlendMode

    void SetBlendMode()
    {
        bool disabled = true;

        if (disabled)
        {
            if (_blendModeEffect != null)
				_blendModeEffect.enabled = false;

            if (_spriteRenderer != null)
                _spriteRenderer.sharedMaterial = _defaultMaterial;

            return;
        }

        if (_blendModeEffect == null)
        {
            _blendModeEffect = gameObject.AddComponent<BlendModes.BlendModeEffect>();
        }

		BlendModes.RenderMode renderMode = BlendModes.RenderMode.Safe;
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			renderMode = BlendModes.RenderMode.Fastest;
		}

        _blendModeEffect.enabled = true;
        _blendModeEffect.SetBlendMode(blendMode, renderMode);
    }

    #endregion
}
