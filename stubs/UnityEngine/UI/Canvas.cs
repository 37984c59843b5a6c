// Stand-in for the Unity engine: Canvas, CanvasGroup and CanvasRenderer.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }

		public int sortingLayerID { get; set; }

		public bool overrideSorting { get; set; }

		public float scaleFactor { get; set; } = 1f;
	}

	public sealed class CanvasGroup : Behaviour
	{
		private float _alpha = 1f;

		public float alpha
		{
			get
			{
				return _alpha;
			}
			set
			{
				_alpha = Mathf.Clamp01(value);
			}
		}

		public bool interactable { get; set; } = true;

		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class CanvasRenderer : Component
	{
		private float _alpha = 1f;

		public void SetAlpha(float alpha)
		{
			_alpha = alpha;
		}

		public float GetAlpha()
		{
			return _alpha;
		}
	}
}
