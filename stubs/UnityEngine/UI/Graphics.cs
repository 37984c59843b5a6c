// Stand-in for the Unity engine: UnityEngine.UI graphics (Graphic, MaskableGraphic, Text, Image, RawImage) and text measuring.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum HorizontalWrapMode
	{
		Wrap = 0,
		Overflow = 1
	}

	public struct TextGenerationSettings
	{
		public int fontSize;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize;
		public int resizeTextMaxSize;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
	}

	public class TextGenerator
	{
		public int fontSizeUsedForBestFit { get; private set; }

		public bool Populate(string str, TextGenerationSettings settings)
		{
			int size = settings.fontSize;
			if (settings.resizeTextForBestFit)
			{
				size = settings.resizeTextMinSize;
				for (int s = settings.resizeTextMaxSize; s >= settings.resizeTextMinSize; s--)
				{
					if (Fits(str, s, settings))
					{
						size = s;
						break;
					}
				}
			}
			fontSizeUsedForBestFit = size;
			return true;
		}

		private static bool Fits(string str, int size, TextGenerationSettings settings)
		{
			Vector2 extents = settings.generationExtents;
			bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap;
			Vector2 needed = TextMetrics.Measure(str, size, wrap ? extents.x : float.PositiveInfinity);
			return needed.y <= extents.y && (wrap || needed.x <= extents.x);
		}
	}

	internal static class TextMetrics
	{
		public const float CharWidth = 0.5f;
		public const float LineHeight = 1.15f;

		// Estimates the size of a text from its character count: each character half the font size wide.
		public static Vector2 Measure(string str, int fontSize, float maxWidth)
		{
			if (string.IsNullOrEmpty(str) || fontSize <= 0)
			{
				return new Vector2(0f, 0f);
			}
			float charWidth = fontSize * CharWidth;
			int perLine = float.IsInfinity(maxWidth) ? int.MaxValue : Math.Max(1, (int)(maxWidth / charWidth));
			int lines = 0;
			int widest = 0;
			foreach (string line in StripTags(str).Split('\n'))
			{
				int length = line.Length;
				lines += Math.Max(1, (length + perLine - 1) / perLine);
				widest = Math.Max(widest, Math.Min(length, perLine));
			}
			return new Vector2(widest * charWidth, lines * fontSize * LineHeight);
		}

		private static string StripTags(string str)
		{
			return System.Text.RegularExpressions.Regex.Replace(str, "<[^>]*>", string.Empty);
		}
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		private Color m_Color = Color.white;
		[SerializeField]
		private Material m_Material;

		public virtual Color color
		{
			get
			{
				return m_Color;
			}
			set
			{
				m_Color = value;
			}
		}

		private static Material s_DefaultUI;

		public static Material defaultGraphicMaterial
		{
			get
			{
				if (s_DefaultUI == null)
				{
					s_DefaultUI = new Material((Shader)null);
				}
				return s_DefaultUI;
			}
		}

		public virtual Material defaultMaterial
		{
			get
			{
				return defaultGraphicMaterial;
			}
		}

		public virtual Material material
		{
			get
			{
				return m_Material != null ? m_Material : defaultMaterial;
			}
			set
			{
				m_Material = value;
			}
		}

		public CanvasRenderer canvasRenderer
		{
			get
			{
				CanvasRenderer result = GetComponent<CanvasRenderer>();
				if (result == null)
				{
					result = gameObject.AddComponent<CanvasRenderer>();
				}
				return result;
			}
		}

		public RectTransform rectTransform
		{
			get
			{
				return transform as RectTransform;
			}
		}

		public virtual void SetAllDirty()
		{
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField]
		private string m_Text = string.Empty;
		[SerializeField]
		private int m_FontSize = 14;

		public virtual string text
		{
			get
			{
				return m_Text;
			}
			set
			{
				m_Text = value ?? string.Empty;
			}
		}

		public int fontSize
		{
			get
			{
				return m_FontSize;
			}
			set
			{
				m_FontSize = value;
			}
		}

		public bool resizeTextForBestFit { get; set; }

		public int resizeTextMinSize { get; set; } = 10;

		public int resizeTextMaxSize { get; set; } = 40;

		public HorizontalWrapMode horizontalOverflow { get; set; }

		public float preferredWidth
		{
			get
			{
				return TextMetrics.Measure(m_Text, m_FontSize, float.PositiveInfinity).x;
			}
		}

		public float preferredHeight
		{
			get
			{
				bool wrap = horizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null;
				return TextMetrics.Measure(m_Text, m_FontSize, wrap ? rectTransform.rect.width : float.PositiveInfinity).y;
			}
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			TextGenerationSettings settings = new TextGenerationSettings();
			settings.fontSize = m_FontSize;
			settings.resizeTextForBestFit = resizeTextForBestFit;
			settings.resizeTextMinSize = resizeTextMinSize;
			settings.resizeTextMaxSize = resizeTextMaxSize;
			settings.horizontalOverflow = horizontalOverflow;
			settings.generationExtents = extents;
			return settings;
		}
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		[SerializeField]
		private Sprite m_Sprite;
		private Sprite m_OverrideSprite;
		private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get
			{
				return m_Sprite;
			}
			set
			{
				m_Sprite = value;
			}
		}

		public Sprite overrideSprite
		{
			get
			{
				return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
			}
			set
			{
				m_OverrideSprite = value;
			}
		}

		public Type type { get; set; }

		public float fillAmount
		{
			get
			{
				return m_FillAmount;
			}
			set
			{
				m_FillAmount = Mathf.Clamp01(value);
			}
		}

		public bool preserveAspect { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get; set; }

		public Rect uvRect
		{
			get
			{
				return m_UVRect;
			}
			set
			{
				m_UVRect = value;
			}
		}
	}
}
