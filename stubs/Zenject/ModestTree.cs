// Stand-in for Zenject's helper namespace (ModestTree), which the game imports and uses nothing from.
namespace ModestTree
{
    internal static class Namespace
    {
    }
}
