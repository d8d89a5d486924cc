// Part of the engine stand-in (UnityEngine): a canvas group; one that is not interactable turns off the UI controls
// below it.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable = true;
    }
}
