// Stand-in for Unity's engine (not Unity's code): textures holding Color32 pixels (row-major, row 0 first),
// render textures, Graphics.Blit, ReadPixels, sprites and materials with named textures and colours.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { }
    public enum FilterMode { }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { sRGB }

    public class Texture : Object
    {
        internal Color32[] _px;
        int _w, _h;

        internal Texture(int width, int height)
        {
            _w = Math.Max(0, width);
            _h = Math.Max(0, height);
            _px = new Color32[_w * _h];
        }

        public int width => _w;
        public int height => _h;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : base(width, height) { }

        // copies a block of RenderTexture.active (from its pixel source.x, source.y) to this texture at destX, destY
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            if (rt == null) throw new InvalidOperationException("ReadPixels: no active RenderTexture");
            int sx0 = (int)source.x, sy0 = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = sx0 + x, sy = sy0 + y, dx = destX + x, dy = destY + y;
                    if (sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height && dx >= 0 && dy >= 0 && dx < width && dy < height)
                        _px[dy * width + dx] = rt._px[sy * rt.width + sx];
                }
        }

        // one pixel buffer serves both sides, so there is nothing to upload
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        public Color32[] GetPixels32() => (Color32[])_px.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != _px.Length) throw new ArgumentException("SetPixels32: need " + _px.Length + " pixels");
            Array.Copy(colors, _px, _px.Length);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) _px[y * width + x] = color;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height) { }
        public int antiAliasing { get; set; } = 1;
        public bool Create() => true;
        public void Release() => Array.Clear(_px, 0, _px.Length);
        public static RenderTexture active { get; set; }

        /// <summary>
        /// This always makes a new texture, while Unity keeps a pool and may hand back one that was
        /// released earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height, depth, format);

        public static void ReleaseTemporary(RenderTexture rt)
        {
            if (rt == null) return;
            rt.Release();
            Destroy(rt);
        }
    }

    public class Graphics
    {
        // copies source into dest, taking the nearest source pixel where the sizes differ
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity draws to the screen when dest is null and makes dest the active render
            // texture, but this stub throws on null and leaves RenderTexture.active unchanged.
            if (source == null || dest == null) throw new ArgumentNullException(source == null ? "source" : "dest");
            if (source.width == 0 || source.height == 0) return;
            for (int y = 0; y < dest.height; y++)
            {
                int sy = (int)((y + 0.5f) * source.height / dest.height);
                for (int x = 0; x < dest.width; x++)
                    dest._px[y * dest.width + x] = source._px[sy * source.width + (int)((x + 0.5f) * source.width / dest.width)];
            }
        }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Rect textureRect { get; private set; }
        public Texture2D texture { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot is dropped here, while Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, textureRect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> _tex = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> _col = new Dictionary<string, Color>();

        internal Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source._tex) _tex[kv.Key] = kv.Value;
            foreach (var kv in source._col) _col[kv.Key] = kv.Value;
        }

        /// <summary>
        /// This is true only for names set on this material, while Unity answers true for every
        /// property its shader declares.
        /// </summary>
        public bool HasProperty(string name) => _tex.ContainsKey(name) || _col.ContainsKey(name);
        public Texture GetTexture(string name) => _tex.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => _tex[name] = value;
        public Color GetColor(string name) => _col.TryGetValue(name, out var c) ? c : default(Color);
        public void SetColor(string name, Color value) => _col[name] = value;
    }
}
