/*
 * Hosts the superstar edit screen. It maps bundled attire sprites by name for cards to look up,
 * and when closed it reports the selected attire of each category to analytics and refreshes
 * public player info.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;

public class EditSuperstarDialog : MonoBehaviour
{
	public PreviewAnimation preview;
	[SerializeField]
	private List<Sprite> attireImages;
	private Dictionary<string, Sprite> attireImagesMap = new Dictionary<string, Sprite>();

	void Awake()
	{
		// Sprites are keyed by asset name; if two share a name, the later one wins.
		for (int i = 0; i < attireImages.Count; i++)
			attireImagesMap[attireImages[i].name] = attireImages[i];
	}

	void OnDisable()
	{
		// Tag event when Superstar edit dialog is closed
		Dictionary<string, object> attireSelection = new Dictionary<string, object>();

		for (int i = 0; i < AttireManager.ATTIRE_CATEGORY_COUNT; ++i) {
			// get attire
			Attire attire = AttireManager.instance.GetSelectedAttire((Attire.Category)i);
			string value = "None";
			// Categories with no selection, or a selection without an identifier, are reported as
			// "None".
			if (attire != null && attire.identifier != null) {
				value = attire.identifier;
			}

			attireSelection.Add(AttireManager.ATTIRE_CATEGORY_NAMES[i], value);
		}

		AnalyticsManager.instance.TagEvent("Superstar Attire Changed", attireSelection);

		GameManager.instance.UpdatePublicInfo();
	}

    public Sprite GetAttireSprite(string attireId) 
    {
        Sprite sprite;
        // A local sprite is preferred; otherwise the global sprite manager is asked for the same
        // id.
        if (attireImagesMap.TryGetValue(attireId, out sprite))
            return sprite;
        return SpriteManager.instance.GetSprite(attireId);
    }
}
