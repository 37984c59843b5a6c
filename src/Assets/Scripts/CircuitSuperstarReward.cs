/*
 * Shows one teammate unlocked by a circuit: its name, a TeammatePanel, a portrait loaded from
 * asset bundles, and greyscale materials and stars when it is not yet available. It subscribes to
 * the backend's bundle-loaded event in Start and unsubscribes in OnDestroy. Each bundle that
 * arrives reloads the portrait, so a sprite that was missing at SetUp can appear later.
 */
using UnityEngine;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine.UI;

public class CircuitSuperstarReward : MonoBehaviour {

	[SerializeField] Text Name;
	[SerializeField] Image TeammatePortrait;
	[SerializeField] Image TeammatePortraitBG;
	[SerializeField] TeammatePanel TeammatePanel;
	[SerializeField] Material greyscale;
	[SerializeField] TeammateGradeStars teammateStars;

	IAlliedCombatant teammate;

	void Start()
	{
		BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleDownloaded;
	}

	void OnDestroy()
	{
		BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleDownloaded;
	}

	public void SetUp (IAlliedCombatant teammate, bool available)
	{
		this.teammate = teammate;
		TeammatePanel.SetTeammate (teammate);
		SetImage ();

		if (!available) {
			TeammatePortrait.material = greyscale;
			TeammatePortraitBG.material = greyscale;
			teammateStars.SetForceGrayscale (true);
		}

		Name.text = teammate.Name;
	}

	void SetImage()
	{
		if (TeammatePortrait != null) {
			TeammatePortrait.sprite = BackendManager.instance.LoadAsset<Sprite>(
				"Sprites/Cards/" + teammate.SpriteName,
				false,
				false);
		}
	}

	public void OnAssetBundleDownloaded (string bundle)
	{
		if (teammate == null) {
			return;
		}
		// Only Teammate instances are refreshed, and a reload happens for any bundle name. Other
		// IAlliedCombatant types, and instances not yet set up, keep their current portrait.
		var downloadedTeammate = teammate as Teammate;
		if (downloadedTeammate == null) {
			return;
		}

		SetImage ();
	}
}
