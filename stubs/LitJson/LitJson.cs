// Stand-in for LitJson: the namespace that src/ imports (src/ calls nothing from it).
namespace LitJson
{
}
