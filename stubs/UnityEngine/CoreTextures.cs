// Stand-in for the Unity engine's textures and sprites: sizes and pixel arrays in memory, no GPU.
// ImageConversion.LoadImage reads a PNG's size from its header; the pixels stay blank.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32,
    }

    public enum FilterMode
    {
        Bilinear,
        Trilinear,
    }

    public enum TextureWrapMode
    {
        Clamp,
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;
        private Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        public static Texture2D whiteTexture => white ? white : (white = new Texture2D(4, 4, TextureFormat.RGBA32, false));

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color32[newWidth * newHeight];
        }

        // The callers give one colour (each channel in 0..1) per pixel.
        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = colors[i];
                pixels[i] = new Color32((byte)(c.r * 255f), (byte)(c.g * 255f), (byte)(c.b * 255f), (byte)(c.a * 255f));
            }
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            pixels = (Color32[])colors.Clone();
        }

        // Nothing to upload without a GPU.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect textureRect { get; internal set; }
    }

    public static class ImageConversion
    {
        // The plug-in's logo is a PNG: an 8-byte signature and its IHDR chunk, whose first fields
        // are the big-endian width and height at bytes 16 and 20.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            int BigEndian(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            tex.Resize(BigEndian(16), BigEndian(20));
            return true;
        }
    }
}
