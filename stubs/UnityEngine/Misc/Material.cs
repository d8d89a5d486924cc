// Part of the engine stand-in (UnityEngine): a material; it keeps the textures and texture offset the code sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Vector2 mainTextureOffset;

        // A blank material (the views' placeholders are made with it).
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            mainTextureOffset = source.mainTextureOffset;
            foreach (KeyValuePair<string, Texture> t in source.textures)
            {
                textures[t.Key] = t.Value;
            }
        }

        public void SetTexture(string name, Texture value) => textures[name] = value;
    }
}
