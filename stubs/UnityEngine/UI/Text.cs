// Part of the engine stand-in (UnityEngine.UI): a UI text; it keeps the string it shows.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (m_Text != v)
                {
                    m_Text = v;
                    SetLayoutDirty();
                    SetVerticesDirty();
                }
            }
        }
    }
}
