// Part of the engine stand-in (UnityEngine.Networking): the game imports this namespace but calls nothing in it, and
// its web requests go through WWW; the type is here so that the import resolves.
namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
    }
}
