// Stand-in for the Unity engine: namespaces that src/ names in a using line but takes nothing from.
namespace UnityEngine.Networking
{
}

namespace UnityEngine.Assertions
{
}

namespace UnityEngine.Serialization
{
}
