// Part of the engine stand-in (UnityEngine.EventSystems): delivers the pointer input the host (or a test) gives to an
// object, as the engine's event system does after its raycast: each handler on the object's enabled components is called.
using System;

namespace UnityEngine.EventSystems
{
    public static class PointerInput
    {
        public static void Enter(GameObject target) => Send<IPointerEnterHandler>(target, (h, e) => h.OnPointerEnter(e));

        public static void Down(GameObject target) => Send<IPointerDownHandler>(target, (h, e) => h.OnPointerDown(e));

        public static void Up(GameObject target) => Send<IPointerUpHandler>(target, (h, e) => h.OnPointerUp(e));

        public static void Click(GameObject target) => Send<IPointerClickHandler>(target, (h, e) => h.OnPointerClick(e));

        // An inactive object, or a disabled component, gets no event; a handler's exception is logged and the others still run.
        static void Send<T>(GameObject target, Action<T, PointerEventData> call)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return;
            }
            PointerEventData eventData = new PointerEventData();
            foreach (T handler in target.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.enabled)
                {
                    continue;
                }
                try
                {
                    call(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
