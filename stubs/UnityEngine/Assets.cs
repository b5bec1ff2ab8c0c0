// Plain stand-in for the Unity engine's assets: materials as property bags, textures, sprites, fonts and the IMGUI skin.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Shader
    {
        private static readonly Dictionary<string, int> Ids = new();

        /// <summary>
        /// Ids here count up from 1 in order of first use, while Unity assigns its own numbers, so
        /// the same name may give another id there.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> _floats = new();
        private readonly Dictionary<int, Texture> _textures = new();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            _floats = new Dictionary<int, float>(source._floats);
            _textures = new Dictionary<int, Texture>(source._textures);
        }

        // The shader's properties are the ones the material was given.
        public bool HasProperty(int id) => _floats.ContainsKey(id) || _textures.ContainsKey(id);
        public float GetFloat(int id) => _floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetFloat(int id, float value) => _floats[id] = value;
        public Texture GetTexture(int id) => _textures.TryGetValue(id, out var t) ? t : null;
        public void SetTexture(int id, Texture value) => _textures[id] = value;
    }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored here, while Unity builds the texture in
        /// the given format and with mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;

        /// <summary>
        /// Apply does nothing in this stub, while Unity uploads the pixels set so far to the GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot and pixelsPerUnit are dropped here, while Unity keeps both on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }

    public class Font : Object
    {
        // The OS's font files, as the host says they are; none by default.
        public static readonly List<string> OSFontPaths = new();

        public Font()
        {
        }

        // A font from a file, loaded only if the file is there.
        public Font(string path)
        {
            name = Path.GetFileNameWithoutExtension(path);
            Loaded = File.Exists(path);
        }

        internal bool Loaded { get; private set; }

        public static string[] GetPathsToOSFonts() => OSFontPaths.ToArray();
        public static string[] GetOSInstalledFontNames() => OSFontPaths.Select(Path.GetFileNameWithoutExtension).ToArray();

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) =>
            new Font { name = fontname, Loaded = GetOSInstalledFontNames().Contains(fontname) };
    }

    public class GUIStyle
    {
        public FontStyle fontStyle { get; set; }
    }

    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new();
        public GUIStyle label { get; set; } = new();
        public GUIStyle textField { get; set; } = new();
        public GUIStyle textArea { get; set; } = new();
        public GUIStyle button { get; set; } = new();
        public GUIStyle toggle { get; set; } = new();
        public GUIStyle window { get; set; } = new();
        public GUIStyle horizontalSlider { get; set; } = new();
        public GUIStyle horizontalSliderThumb { get; set; } = new();
        public GUIStyle verticalSlider { get; set; } = new();
        public GUIStyle verticalSliderThumb { get; set; } = new();
        public GUIStyle horizontalScrollbar { get; set; } = new();
        public GUIStyle horizontalScrollbarThumb { get; set; } = new();
        public GUIStyle horizontalScrollbarLeftButton { get; set; } = new();
        public GUIStyle horizontalScrollbarRightButton { get; set; } = new();
        public GUIStyle verticalScrollbar { get; set; } = new();
        public GUIStyle verticalScrollbarThumb { get; set; } = new();
        public GUIStyle verticalScrollbarUpButton { get; set; } = new();
        public GUIStyle verticalScrollbarDownButton { get; set; } = new();
        public GUIStyle scrollView { get; set; } = new();
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
    }

    public static class GUI
    {
        // What was drawn this frame, with the skin's font and label style at the time.
        public static readonly List<string> Drawn = new();

        public static GUISkin skin { get; set; } = new GUISkin { name = "GameSkin" };

        public static void Label(Rect position, string text) =>
            Drawn.Add($"\"{text}\" font={(skin.font != null ? skin.font.name : "builtin")} style={skin.label.fontStyle}");
    }
}
