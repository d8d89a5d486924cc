// Part of the engine stand-in (UnityEngine): asset bundles, which the reactive extensions' WWW helpers can download.
// No bundle can be read here: a download's assetBundle is null.
namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
    }

    public struct Hash128
    {
    }
}
