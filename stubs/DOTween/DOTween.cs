// Stand-in for DOTween: the namespaces that src/ imports (src/ calls nothing from them).
namespace DG.Tweening
{
	internal static class NamespaceMarker
	{
	}
}

namespace DG.Tweening.Core
{
	internal static class NamespaceMarker
	{
	}
}

namespace DG.Tweening.Plugins.Core.PathCore
{
	internal static class NamespaceMarker
	{
	}
}
