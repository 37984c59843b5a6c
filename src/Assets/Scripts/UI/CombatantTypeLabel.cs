/*
 * Shows a combatant type's localized name, wrapped in a rich-text color tag when its identifier is
 * one of the five keys in colorMap; any other identifier keeps plain text. SetCombatantType writes
 * into this object's Text, and ColoredCombatantNameString returns the same kind of string without
 * needing a label.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using System.Collections.Generic;

public class CombatantTypeLabel : MonoBehaviour 
{
	private static readonly Dictionary<string,Color> colorMap = new Dictionary<string, Color>() 
	{
		{ "powerhouse", new Color(0.77254903f, 0.29803923f, 0.9607843f) },
		{ "brawler", new Color(0.9254902f, 0.0f, 0.0f) },
		{ "high_flyer", new Color(0.972549f, 0.5686275f, 0.0f) },
		{ "showboat", new Color(0.18431373f, 0.76862746f, 0.003921569f) },
		{ "technician", new Color(0.0f, 0.78431374f, 0.9411765f) }
	};

	private Text label;


	private void Awake() 
	{
		label = GetComponent<Text>();
	}

	private void Start() 
	{
		
	}

	private void Update() 
	{
		
	}

	public void SetCombatantType(CombatantType type) 
	{
		// If the object has no Text component, Awake leaves label null and this call does nothing.
		if (label != null) 
		{
			// if the label has a Localize script attached to it, localize it in the i2 localization manager
			I2.Loc.Localize localize = label.GetComponent<I2.Loc.Localize>();
			if (localize != null)
			{
				localize.SetTerm(type.GetNameTerm());
			}
			else // otherwise, do manual translation look up
			{
				label.text = I2.Loc.LocalizationManager.GetTermTranslation (type.GetNameTerm());
			}

			// wrap the text with a color tag
			Color textColor;
			// Wraps whatever text the label holds after the localization step above.
			if (colorMap.TryGetValue(type.Identifier, out textColor)) 
			{
				label.text = string.Format ("<color=#{0}>{1}</color>", textColor.ToHexWithAlpha(), label.text);
			}
		}
	}

	public static string ColoredCombatantNameString(CombatantType type)
	{
		string s = I2.Loc.LocalizationManager.GetTermTranslation (type.GetNameTerm());

		Color textColor;
		if (colorMap.TryGetValue(type.Identifier, out textColor)) 
		{
			s = string.Format ("<color=#{0}>{1}</color>", textColor.ToHexWithAlpha(), s);
		}

		return s;
	}

}
