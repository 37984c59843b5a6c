// Stand-in for the UI Extensions library: the Gradient text effect, holding its gradient.
namespace UnityEngine.UI
{
	public class Gradient : BaseMeshEffect
	{
		public UnityEngine.Gradient EffectGradient { get; set; } = new UnityEngine.Gradient();
	}
}
