// Stand-in for namespaces that src/ names in a using line but takes nothing from.
namespace Valteren
{
}

namespace TorleRex
{
}

namespace TLUtils
{
}

namespace TLUnityCommon
{
}

namespace GameAnalyticsSDK
{
}

namespace PaperPlaneTools
{
}

namespace ArabicSupport
{
}
