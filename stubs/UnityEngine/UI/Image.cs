// Part of the engine stand-in (UnityEngine.UI): a UI image; it keeps the sprite it shows.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (!ReferenceEquals(m_Sprite, value))
                {
                    m_Sprite = value;
                    SetLayoutDirty();
                    SetVerticesDirty();
                }
            }
        }
    }
}
