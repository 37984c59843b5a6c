/*
 * Turns a whole object, its Animator, or its blend-mode effect on or off according to the current
 * graphics quality level. The check runs at Start and again on each quality change until
 * OnDestroy.
 */
using UnityEngine;
 
public class QualitySettingActivator : MonoBehaviour
{
	public enum Comparator
	{
		LessOrEqualTo,
		GreaterOrEqualTo
	}
	
	public enum QualitySetting
	{
		Low = 0,
		Medium,
		High
	}
	
	public enum Component
	{
		WholeObject,
		Animator,
		BlendEffect
	}
	
	public Comparator compareMode;
	public QualitySetting quality;
	[SerializeField]
	private Material defaultMaterial;	// for sprite renderer quality stuff
	public Component componentToMonitor;
	
	void Start()
	{
		GraphicsSettingsManager.instance.OnQualityChanged += QualitySettingChanged;
		QualitySettingChanged(GraphicsSettingsManager.instance.GetQualityLevel());
	}

	void Update()
	{
	
	}

	void OnDestroy()
	{
		GraphicsSettingsManager.instance.OnQualityChanged -= QualitySettingChanged;
	}

	private void QualitySettingChanged(int newLevel)
	{
		bool enabled;
		// Example: with quality Medium (1) and LessOrEqualTo, levels 0 and 1 enable and level 2
		// disables; GreaterOrEqualTo with Medium enables 1 and 2.
		if (compareMode == Comparator.LessOrEqualTo) {
			enabled = newLevel <= (int)quality;
		}
		else {
			enabled = newLevel >= (int)quality;
		}
		
		if (componentToMonitor == Component.WholeObject) {
			// The subscription lasts while the object is inactive, so a later quality change can
			// turn it back on.
			if (gameObject.activeSelf != enabled) {
				gameObject.SetActive(enabled);
			}
		}
		else if (componentToMonitor == Component.Animator) {
			Animator anim = GetComponent<Animator>();
			if (anim != null && anim.enabled != enabled) {
				anim.enabled = enabled;
			}
		}
		else if (componentToMonitor == Component.BlendEffect) {
			BlendModes.BlendModeEffect fx = GetComponent<BlendModes.BlendModeEffect>();
			if (fx != null) {
				fx.enabled = enabled;
			}
			
			// if we're disabling blend mode, also replace with default
			SpriteRenderer rend = GetComponent<SpriteRenderer>();
			// Only disabling touches the material; enabling leaves whatever material the renderer
			// already has.
			if (rend != null && !enabled) {
				rend.material = defaultMaterial;
			}
		}
	}
}
