// Part of the engine stand-in (UnityEngine): the renderers; they keep the material and color the code sets and draw
// nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;

        // The renderer's own material, made on first use as the engine does.
        public Material material
        {
            get => m_Material ?? (m_Material = new Material());
            set => m_Material = value;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class TextMesh : Component
    {
        public string text = "";
    }
}
