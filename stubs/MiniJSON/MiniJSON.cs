// Stand-in for MiniJSON: the namespace that src/ imports (src/ calls nothing from it).
namespace MiniJSON
{
}
