// Stand-in for namespaces that src/ names in a using line but takes nothing from.
namespace TLUtils
{
	internal static class NamespaceMarker
	{
	}
}

namespace TLUnityCommon
{
	internal static class NamespaceMarker
	{
	}
}

namespace GameAnalyticsSDK
{
	internal static class NamespaceMarker
	{
	}
}

namespace PaperPlaneTools
{
	internal static class NamespaceMarker
	{
	}
}

namespace ArabicSupport
{
	internal static class NamespaceMarker
	{
	}
}
