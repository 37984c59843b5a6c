// Stand-in for the BlendModes plugin: the effect component keeps the mode it is given; nothing is rendered.
using UnityEngine;

namespace BlendModes
{
	public enum BlendMode
	{
		Normal
	}

	public enum RenderMode
	{
		Safe,
		Fastest
	}

	public class BlendModeEffect : MonoBehaviour
	{
		public BlendMode BlendMode { get; private set; }

		public RenderMode RenderMode { get; private set; }

		public void SetBlendMode(BlendMode blendMode, RenderMode renderMode)
		{
			BlendMode = blendMode;
			RenderMode = renderMode;
		}
	}
}
