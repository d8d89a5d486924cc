// Part of the engine stand-in (UnityEngine.UI): a dropdown; value selects one of the options, is shown in captionText
// and fires onValueChanged when it changes.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public DropdownEvent onValueChanged = new DropdownEvent();

        public Text captionText;

        public List<OptionData> options = new List<OptionData>();

        int m_Value;

        public int value
        {
            get => m_Value;
            set
            {
                int v = Mathf.Clamp(value, 0, options.Count - 1);
                if (m_Value != v)
                {
                    m_Value = v;
                    RefreshShownValue();
                    onValueChanged.Invoke(v);
                }
            }
        }

        void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text : "";
            }
        }
    }
}
