using UnityEngine;

/// <summary>
/// Determines if a feature is turned on for the run environment. If the referenced feature
/// is enabled the feature will be visible and appropriate interactions applied, otherwise it
/// won't be visible and interactions based on the feature will not take place.
/// </summary>
public class EnvironmentFeature : MonoBehaviour
{
	[SerializeField] private bool _showWhenFeatureDisabled;
	[SerializeField]
	private EnvironmentManager.Feature _feature = EnvironmentManager.Feature.Cage;

	private void Start()
	{
		SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut += OnFadedOut;
		// Applied once now so the state is right before any fade happens.
		OnFadedOut();
	}

	private void OnDestroy()
	{
		SceneSingleton<EnvironmentFadeOverlay>.instance.OnFadedOut -= OnFadedOut;
	}

	public void OnFadedOut()
	{
		// XOR inverts the result. With _showWhenFeatureDisabled set, the object is active only
		// while the feature is off.
		gameObject.SetActive(Singleton<EnvironmentManager>.instance.GetFeatureActive(_feature) ^ _showWhenFeatureDisabled);
	}
}
