/*
 * Stand-in for the engine's rendering assets: textures (PNG decoding hands on to StbImageSharp),
 * render textures, sprites, shaders, materials and renderers. Nothing is drawn.
 */
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        private int _width, _height;

        public virtual int width { get => _width; set => _width = value; }
        public virtual int height { get => _height; set => _height = value; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private byte[] _rgba;

        /// <summary>
        /// The format and mipChain arguments are ignored, and pixels are always kept as 4 bytes
        /// each. Unity keeps the requested format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            _rgba = new byte[width * height * 4];
        }

        /// <summary>Decodes a PNG or JPG and takes on the image's size; false when the data is not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                _rgba = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class RenderTexture : Texture
    {
        private int _width, _height;
        private bool _created;

        public RenderTexture(int width, int height, int depth)
        {
            _width = width;
            _height = height;
        }

        /// <summary>As in the engine, resizing a created render texture is an error.</summary>
        public override int width
        {
            get => _width;
            set
            {
                if (_created) throw new InvalidOperationException("Setting width of already created render texture is not supported!");
                _width = value;
            }
        }

        public override int height
        {
            get => _height;
            set
            {
                if (_created) throw new InvalidOperationException("Setting height of already created render texture is not supported!");
                _height = value;
            }
        }

        public bool IsCreated() => _created;
        public bool Create() => _created = true;
        public void Release() => _created = false;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is dropped, unlike Unity, where the sprite keeps it as its pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture.name };
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _loaded = new Dictionary<string, Shader>();

        internal Shader(string name) { this.name = name; }

        /// <summary>Only shaders that the running game has loaded are found.</summary>
        public static Shader Find(string name) => _loaded.TryGetValue(name, out var s) ? s : null;

        /// <summary>Stand-in extra: the game loads one of its shaders.</summary>
        public static Shader Load(string name) => _loaded.TryGetValue(name, out var s) ? s : _loaded[name] = new Shader(name);

        /// <summary>Stand-in extra: a shader carried by an asset bundle, not known to Find.</summary>
        public static Shader FromBundle(string name) => new Shader(name);
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        /// <summary>
        /// The shared array is returned and set as it is, unlike Unity, where materials hands back
        /// per-renderer copies. In this stub, changing a material found this way changes it for
        /// every renderer that shares it.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        /// <summary>
        /// Unlike Unity, which clones the shared material for this renderer on first access, this
        /// stub gives back the shared material itself.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}
