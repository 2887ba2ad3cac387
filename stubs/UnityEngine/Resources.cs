// Stand-in for Unity's UnityEngine: Resources.Load from Engine.ResourcesPath and prefab builders, and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] m_bytes;
        string m_text;

        internal TextAsset(string assetName, byte[] data)
        {
            name = assetName;
            m_bytes = data;
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }

        public string text
        {
            get
            {
                if (m_text == null)
                    m_text = new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true).ReadToEnd();
                return m_text;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class Resources
    {
        static readonly string[] ImageExtensions = { ".png", ".jpg" };
        static readonly string[] TextExtensions = { ".xml", ".txt", ".bytes", ".json" };
        static Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        internal static void DropCache()
        {
            s_assets.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
            {
                GameObject prefab = Engine.LoadPrefab(path);
                if (prefab != null)
                    return prefab;
            }
            if (type == typeof(Sprite))
                return Cached("sprite:" + path, delegate
                {
                    Texture2D texture = Load<Texture2D>(path);
                    if (texture == null)
                        return null;
                    // The pivot is always the centre and the rect always covers the whole texture,
                    // whereas Unity takes both from the sprite's import settings.
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = texture.name;
                    return sprite;
                });
            if (type.IsAssignableFrom(typeof(Texture2D)))
            {
                Object texture = Cached("texture:" + path, delegate
                {
                    // Only .png and .jpg files under ResourcesPath are found, and they are decoded
                    // at load time; Unity loads imported assets regardless of their source
                    // extension.
                    string file = FindFile(path, ImageExtensions);
                    if (file == null)
                        return null;
                    Texture2D loaded = new Texture2D(2, 2);
                    loaded.LoadImage(File.ReadAllBytes(file));
                    loaded.name = Path.GetFileNameWithoutExtension(file);
                    return loaded;
                });
                if (texture != null)
                    return texture;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
                return Cached("text:" + path, delegate
                {
                    string file = FindFile(path, TextExtensions);
                    return file == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
                });
            return null;
        }

        static Object Cached(string key, Func<Object> load)
        {
            Object asset;
            if (s_assets.TryGetValue(key, out asset) && asset != null)
                return asset;
            asset = load();
            if (asset != null)
                s_assets[key] = asset;
            return asset;
        }

        static string FindFile(string path, string[] extensions)
        {
            if (Engine.ResourcesPath == null)
                return null;
            foreach (string extension in extensions)
            {
                string file = Path.Combine(Engine.ResourcesPath, path + extension);
                if (File.Exists(file))
                    return file;
            }
            return null;
        }
    }
}
