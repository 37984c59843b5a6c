/*
 * Defines a creatable asset for one button look: sprites and text, outline and shadow colors for
 * the normal, highlighted and disabled states. It also holds a font choice and flags saying which
 * states apply text color and shadow.
 */
using System;
using UnityEngine;

[CreateAssetMenu]
public class ButtonStyle : ScriptableObject
{
	[Serializable]
	public struct ButtonStyleSprites
	{
		public Sprite normal;

		public Sprite highlighted;

		public Sprite disabled;

		public ButtonStyleSprites(Sprite normal, Sprite highlighted, Sprite disabled)
		{
			this.normal = normal;
			this.highlighted = highlighted;
			this.disabled = disabled;
		}
	}

	[Serializable]
	public struct ButtonStyleColors
	{
		public Color normal;

		public Color highlighted;

		public Color disabled;

		public ButtonStyleColors(Color normal, Color highlighted, Color disabled)
		{
			this.normal = normal;
			this.highlighted = highlighted;
			this.disabled = disabled;
		}
	}

	/// <summary>
	/// Bit flags, so states can be combined; None means no state is set.
	/// </summary>
	[Flags]
	public enum TextStyle
	{
		None = 0,
		Normal = 1,
		Disabled = 2,
		Highlight = 4
	}

	public enum Font
	{
		ButtonSmallFont = 0,
		ButtonMediumFont = 1,
		ButtonLargeFont = 2
	}

	public ButtonStyleSprites sprites;

	public ButtonStyleColors textColors = new ButtonStyleColors(Color.white, Color.white, Color.white);

	[Tooltip("If Normal is set but Disabled or Highlight is not, those states fall back to Normal. If textStyle is completely unset, StandardButton will not change text color")]
	[EnumFlags]
	public TextStyle textStyle = (TextStyle.Normal | TextStyle.Disabled | TextStyle.Highlight);

	public Font font;

	public ButtonStyleColors outlineColors = new ButtonStyleColors(Color.clear, Color.clear, Color.clear);

	/// <summary>
	/// Shadow colors default to black, but shadowStyle enables only the Normal state by default, so
	/// only normal buttons draw a shadow.
	/// </summary>
	public ButtonStyleColors shadowColors = new ButtonStyleColors(Color.black, Color.black, Color.black);

	[Tooltip("If the current state is not set, no shadow will be drawn")]
	[EnumFlags]
	public TextStyle shadowStyle = TextStyle.Normal;
}
