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
		private BlendMode blendMode;
		private RenderMode renderMode;

		public void SetBlendMode(BlendMode blendMode, RenderMode renderMode)
		{
			this.blendMode = blendMode;
			this.renderMode = renderMode;
		}
	}
}
