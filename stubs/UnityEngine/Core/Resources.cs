// Part of the engine stand-in (UnityEngine): assets of the Resources folder beside the assembly (EngineHost.ResourcesFolder).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".tsv", ".json", ".bytes" };

        // Loaded assets by path and type, as the engine keeps them.
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        // A view file gives a prefab, another text file a TextAsset; art, sounds and prefabs without a file a blank placeholder.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            if (cache.TryGetValue(key, out Object cached) && cached != null)
            {
                return cached;
            }
            Object asset = LoadAsset(path, systemTypeInstance);
            cache[key] = asset;
            return asset;
        }

        static Object LoadAsset(string path, Type type)
        {
            string basePath = Path.Combine(EngineHost.ResourcesFolder, path);
            string name = Path.GetFileName(path);
            bool anyType = type == typeof(Object);
            if ((anyType || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) && ViewLoader.IsView(basePath + ".json"))
            {
                GameObject prefab = ViewLoader.LoadPrefab(basePath + ".json", name);
                return type == typeof(GameObject) || anyType ? prefab : prefab.GetComponent(type);
            }
            if (anyType || type == typeof(TextAsset))
            {
                foreach (string ext in textExtensions)
                {
                    if (File.Exists(basePath + ext))
                    {
                        return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = name };
                    }
                }
                if (!anyType)
                {
                    return null;
                }
            }
            return ViewLoader.Placeholder(anyType ? typeof(GameObject) : type, name);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded here: the cache keeps every asset and the operation is done at
            // once, whereas Unity frees unreferenced assets.
            return new AsyncOperation { m_IsDone = true, m_Progress = 1f };
        }

        internal static void Clear()
        {
            cache.Clear();
        }
    }
}
