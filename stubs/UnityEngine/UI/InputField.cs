// Part of the engine stand-in (UnityEngine.UI): a text input; text fires onValueChanged when it changes. Nobody types
// here, so onEndEdit fires only when a caller invokes it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onEndEdit = new SubmitEvent();

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (m_Text != v)
                {
                    m_Text = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }
}
