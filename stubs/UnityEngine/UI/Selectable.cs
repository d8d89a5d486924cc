// Part of the engine stand-in (UnityEngine.UI): the base of the UI controls; one takes input only while it is active,
// enabled and interactable and no CanvasGroup above it turns interaction off.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        protected bool IsInteractable()
        {
            if (!interactable || !isActiveAndEnabled)
            {
                return false;
            }
            for (Transform t = transform; (object)t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
