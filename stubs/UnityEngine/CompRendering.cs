// Stand-in for UnityEngine's rendering types (Renderer, SpriteRenderer, LineRenderer, MeshFilter, Mesh,
// Material, Shader, Texture, Texture2D, RenderTexture, TextureFormat) and the immediate-mode GUISkin, GUIStyle,
// GUILayout and Gizmos: nothing is drawn. A renderer's world bounds come from its local box (serialized
// _localBounds, a unit cube by default) through its transform; materials hold their colour, texture and
// shader; a Texture2D holds real pixels and encodes a real PNG. Read-back finds no drawn image: a
// RenderTexture reads clear, the screen black.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Bounds _localBounds = new Bounds(Vector3.zero, Vector3.one);
        [SerializeField] private Material _sharedMaterial;
        [SerializeField] private string _sortingLayerName = "Default";
        [NonSerialized] private Material _ownMaterial;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        /// <summary>The world-space box round the local bounds as the transform places them.</summary>
        public Bounds bounds
        {
            get
            {
                if (transform == null)
                {
                    return _localBounds;
                }
                var min = _localBounds.min;
                var max = _localBounds.max;
                var result = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (var i = 1; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    result.Encapsulate(new Bounds(transform.TransformPoint(corner), Vector3.zero));
                }
                return result;
            }
        }

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set
            {
                _sharedMaterial = value;
                _ownMaterial = null;
            }
        }

        /// <summary>This renderer's own material: the shared one is copied on first use; one assigned here is used as it is.</summary>
        public Material material
        {
            get
            {
                if (_ownMaterial == null || _ownMaterial != _sharedMaterial)
                {
                    // The copy keeps the shared material's name, whereas Unity appends "
                    // (Instance)" to the name of the material it makes for the renderer.
                    _ownMaterial = _sharedMaterial != null ? new Material(_sharedMaterial) : new Material();
                    _sharedMaterial = _ownMaterial;
                }
                return _ownMaterial;
            }
            set
            {
                _sharedMaterial = value;
                _ownMaterial = value;
            }
        }

        public string sortingLayerName
        {
            get => _sortingLayerName;
            set => _sortingLayerName = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Color _color = Color.white;

        public Color color
        {
            get => _color;
            set => _color = value;
        }
    }

    public class LineRenderer : Renderer
    {
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh _sharedMesh;

        public Mesh sharedMesh
        {
            get => _sharedMesh;
            set => _sharedMesh = value;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();

        /// <summary>The shader of that name; the same object each time (shader code is not part of the stand-in).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Any non-empty name gives a shader here, so a name that matches no shader never gives
            // null as it does in Unity's Shader.Find.
            if (!Known.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader { name = name };
                Known[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private Texture _mainTexture;
        [SerializeField] private Shader _shader;

        internal Material()
        {
            name = "Default-Material";
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            name = source.name;
            _color = source._color;
            _mainTexture = source._mainTexture;
            _shader = source._shader;
        }

        public Color color
        {
            get => _color;
            set => _color = value;
        }

        public Texture mainTexture
        {
            get => _mainTexture;
            set => _mainTexture = value;
        }

        public Shader shader
        {
            get => _shader;
            set => _shader = value;
        }
    }

    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public class Texture : Object
    {
        [SerializeField] private protected int _width;
        [SerializeField] private protected int _height;

        public int width => _width;

        public int height => _height;
    }

    public class RenderTexture : Texture
    {
        /// <summary>The target ReadPixels reads from; null for the screen.</summary>
        public static RenderTexture active { get; set; }
    }

    public class Texture2D : Texture
    {
        [SerializeField] private Color[] _pixels;

        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            _width = Math.Max(0, width);
            _height = Math.Max(0, height);
        }

        private Color[] Pixels => _pixels ??= new Color[_width * _height];

        /// <summary>Coordinates outside the texture wrap round (repeat), as a texture's default wrap mode.</summary>
        public Color GetPixel(int x, int y)
        {
            return _width == 0 || _height == 0 ? default : Pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (_width > 0 && _height > 0)
            {
                Pixels[Index(x, y)] = color;
            }
        }

        /// <summary>Copies a block of the active render target (clear) or of the screen (black: nothing is drawn).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var fill = RenderTexture.active != null ? new Color(0f, 0f, 0f, 0f) : Color.black;
            var sourceWidth = RenderTexture.active != null ? RenderTexture.active.width : Screen.width;
            var sourceHeight = RenderTexture.active != null ? RenderTexture.active.height : Screen.height;
            var x0 = (int)source.x;
            var y0 = (int)source.y;
            for (var y = 0; y < (int)source.height; y++)
            {
                for (var x = 0; x < (int)source.width; x++)
                {
                    var sx = x0 + x;
                    var sy = y0 + y;
                    var dx = destX + x;
                    var dy = destY + y;
                    if (sx >= 0 && sy >= 0 && sx < sourceWidth && sy < sourceHeight && dx >= 0 && dy >= 0 && dx < _width && dy < _height)
                    {
                        Pixels[dy * _width + dx] = fill;
                    }
                }
            }
        }

        /// <summary>Uploads to the graphics card in Unity; the pixels here are already where they are read from.</summary>
        public void Apply()
        {
        }

        /// <summary>An 8-bit RGBA PNG of the pixels (row 0 of the texture is the bottom of the image).</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new byte[(_width * 4 + 1) * _height];
            var offset = 0;
            for (var row = 0; row < _height; row++)
            {
                raw[offset++] = 0;
                var y = _height - 1 - row;
                for (var x = 0; x < _width; x++)
                {
                    var c = Pixels[y * _width + x];
                    raw[offset++] = ToByte(c.r);
                    raw[offset++] = ToByte(c.g);
                    raw[offset++] = ToByte(c.b);
                    raw[offset++] = ToByte(c.a);
                }
            }
            byte[] compressed;
            using (var buffer = new MemoryStream())
            {
                using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw, 0, raw.Length);
                }
                compressed = buffer.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                var header = new byte[13];
                WriteBigEndian(header, 0, _width);
                WriteBigEndian(header, 4, _height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        /// <summary>A texture the size the PNG or JPEG data gives, or null when the data is neither; the pixels stay blank.</summary>
        internal static Texture2D FromImageData(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                return new Texture2D(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    var marker = data[i + 1];
                    var length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        var height = (data[i + 5] << 8) | data[i + 6];
                        var width = (data[i + 7] << 8) | data[i + 8];
                        return new Texture2D(width, height);
                    }
                    i += 2 + length;
                }
            }
            return null;
        }

        private int Index(int x, int y)
        {
            x %= _width;
            y %= _height;
            if (x < 0)
            {
                x += _width;
            }
            if (y < 0)
            {
                y += _height;
            }
            return y * _width + x;
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Mathf.Clamp01(value) * 255f);
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        private static void WriteBigEndian(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            png.Write(length, 0, 4);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            png.Write(typeBytes, 0, 4);
            png.Write(data, 0, data.Length);
            var crc = Crc32(typeBytes, 0xFFFFFFFFu);
            crc = Crc32(data, crc) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, (int)crc);
            png.Write(crcBytes, 0, 4);
        }

        private static uint Crc32(byte[] data, uint crc)
        {
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        public Vector2 contentOffset { get; set; }
    }

    public class GUISkin : ScriptableObject
    {
        [SerializeField] private GUIStyle[] _customStyles;

        public GUIStyle[] customStyles
        {
            get => _customStyles ??= new GUIStyle[0];
            set => _customStyles = value;
        }
    }

    /// <summary>Immediate-mode layout calls made from OnGUI: nothing is drawn.</summary>
    public static class GUILayout
    {
        public static void Space(float pixels)
        {
        }

        public static void Label(string text)
        {
        }
    }

    /// <summary>Editor scene-view drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
