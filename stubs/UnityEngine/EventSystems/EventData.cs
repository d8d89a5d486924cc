// Part of the engine stand-in (UnityEngine.EventSystems): the data passed to the event handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class AxisEventData : BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }
}
