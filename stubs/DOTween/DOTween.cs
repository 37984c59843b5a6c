// Stand-in for DOTween: the namespaces that src/ imports (src/ calls nothing from them).
namespace DG.Tweening
{
}

namespace DG.Tweening.Core
{
}

namespace DG.Tweening.Plugins.Core.PathCore
{
}
