// Part of the engine stand-in (UnityEngine.UI): the base of the drawn UI components; it keeps its material and tells
// its dirty-callbacks when what it shows changes. Nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        // The engine's shared default UI material, given while none is set.
        static Material defaultGraphicMaterial;

        Material m_Material;
        UnityAction dirtyLayout;
        UnityAction dirtyVertices;
        UnityAction dirtyMaterial;

        public virtual Material material
        {
            get
            {
                if ((object)m_Material != null)
                {
                    return m_Material;
                }
                return defaultGraphicMaterial ?? (defaultGraphicMaterial = new Material { name = "Default UI Material" });
            }
            set
            {
                if (!ReferenceEquals(m_Material, value))
                {
                    m_Material = value;
                    SetMaterialDirty();
                }
            }
        }

        public void RegisterDirtyLayoutCallback(UnityAction action) => dirtyLayout += action;

        public void UnregisterDirtyLayoutCallback(UnityAction action) => dirtyLayout -= action;

        public void RegisterDirtyVerticesCallback(UnityAction action) => dirtyVertices += action;

        public void UnregisterDirtyVerticesCallback(UnityAction action) => dirtyVertices -= action;

        public void RegisterDirtyMaterialCallback(UnityAction action) => dirtyMaterial += action;

        public void UnregisterDirtyMaterialCallback(UnityAction action) => dirtyMaterial -= action;

        protected void SetLayoutDirty() => dirtyLayout?.Invoke();

        protected void SetVerticesDirty() => dirtyVertices?.Invoke();

        protected void SetMaterialDirty() => dirtyMaterial?.Invoke();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
