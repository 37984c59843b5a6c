// Stand-in for the Unity engine: namespaces that src/ names in a using line but takes nothing from.
namespace UnityEngine.Networking
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.Assertions
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.Serialization
{
	internal static class NamespaceMarker
	{
	}
}
