// Stand-in for UnityEngine's textures and sprites: Texture, Texture2D (pixels kept), RenderTexture, Sprite.

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public class Texture2D : Texture
    {
        [SerializeField] Color[] m_Pixels;
        [SerializeField] TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipChain argument is ignored and only the full-size pixels are kept, unlike Unity,
        /// which builds mip levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Pixels = new Color[width * height];
            name = "";
        }

        // Bytes in the texture's format, rows from the bottom as Unity stores them.
        public void LoadRawTextureData(byte[] data)
        {
            int stride = m_Format == TextureFormat.RGB24 ? 3 : 4;
            // Data too short for the texture fills only the pixels it covers and leaves the rest
            // as they were, where Unity raises an error. Extra bytes, such as mip levels, are
            // ignored.
            for (int i = 0; i < m_Pixels.Length && (i + 1) * stride <= data.Length; i++)
            {
                int o = i * stride;
                if (m_Format == TextureFormat.RGB24)
                    m_Pixels[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, 1f);
                else if (m_Format == TextureFormat.ARGB32)
                    m_Pixels[i] = new Color(data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f, data[o] / 255f);
                else
                    m_Pixels[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f);
            }
        }

        // Uploading to the GPU: nothing to do.
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // pivot is given 0..1 of the rect, kept in pixels as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite
            {
                name = "", texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };
    }
}
