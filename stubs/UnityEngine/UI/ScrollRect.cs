// Part of the engine stand-in (UnityEngine.UI): a scroll view; its normalized position fires onValueChanged when it
// changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        Vector2 m_NormalizedPosition;

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            set
            {
                if (m_NormalizedPosition != value)
                {
                    m_NormalizedPosition = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
