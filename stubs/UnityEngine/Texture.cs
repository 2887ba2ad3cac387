// Stand-in for Unity's UnityEngine: Texture, Texture2D (real RGBA pixels, PNG/JPG decode, PNG encode), TextureFormat.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14
    }

    public class Texture : Object
    {
        /// <summary>
        /// Base textures report a fixed width and height of 0 in this stub, unlike Unity, which
        /// gives the texture's size in pixels.
        /// </summary>
        public virtual int width { get { return 0; } }
        public virtual int height { get { return 0; } }
    }

    public class Texture2D : Texture
    {
        int m_width;
        int m_height;
        TextureFormat m_format;
        Color[] m_pixels;   // rows from the bottom up, as Unity's GetPixels

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }

        /// <summary>
        /// The mipmap and linear arguments are ignored here, so only one pixel level is kept,
        /// whereas Unity builds mip levels when mipmap is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            m_width = width;
            m_height = height;
            m_format = format;
            m_pixels = new Color[width * height];
        }

        public override int width { get { return m_width; } }
        public override int height { get { return m_height; } }
        public TextureFormat format { get { return m_format; } }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels[y * m_width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }

        /// <summary>
        /// The mip level is ignored and the full-size pixels come back, unlike Unity, which returns
        /// the pixels of the level asked for.
        /// </summary>
        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < m_pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_pixels, m_pixels.Length);
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[m_pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = colors[i];
        }

        // Pixels are kept live, so there is nothing to upload.
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            bool jpg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
            m_format = jpg ? TextureFormat.RGB24 : TextureFormat.ARGB32;
            m_width = image.Width;
            m_height = image.Height;
            m_pixels = new Color[m_width * m_height];
            for (int y = 0; y < m_height; y++)
            {
                int src = (m_height - 1 - y) * m_width * 4;
                for (int x = 0; x < m_width; x++, src += 4)
                    m_pixels[y * m_width + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[m_width * m_height * 4];
            for (int y = 0; y < m_height; y++)
            {
                int dst = (m_height - 1 - y) * m_width * 4;
                for (int x = 0; x < m_width; x++, dst += 4)
                {
                    Color32 c = m_pixels[y * m_width + x];
                    raw[dst] = c.r;
                    raw[dst + 1] = c.g;
                    raw[dst + 2] = c.b;
                    raw[dst + 3] = c.a;
                }
            }
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(raw, m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }
}
