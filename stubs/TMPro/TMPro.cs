// Plain stand-in for TextMesh Pro: texts, font assets and the distance-field material ids. The members that the
// plug-in patches are declared on the types it names and kept from inlining, so the patches run.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        private TMP_FontAsset _font;
        private Material _material;
        private string _text = "";

        public TMP_FontAsset font
        {
            get => _font;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_font == value) return;
                _font = value;
                // A material made for another atlas can't draw this font, so the font's own takes its place.
                if (value != null && (_material == null || _material.GetTexture(ShaderUtilities.ID_MainTex) != value.atlasTexture))
                {
                    _material = value.material;
                }
                SetVerticesDirty();
            }
        }

        public Material fontSharedMaterial
        {
            get => _material;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _material = value;
                SetMaterialDirty();
            }
        }

        // Reading it gives the text a material of its own, as an instance of the shared one.
        public Material fontMaterial
        {
            get
            {
                if (_material != null && !_material.name.EndsWith(" (Instance)"))
                {
                    _material = new Material(_material) { name = _material.name + " (Instance)" };
                }
                return _material;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _material = value;
                SetMaterialDirty();
            }
        }

        public string text
        {
            get => _text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _text = value;
                SetVerticesDirty();
            }
        }

        public void UpdateMeshPadding()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEnable()
        {
            base.OnEnable();
        }
    }

    public class TextMeshPro : TMP_Text
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEnable()
        {
            base.OnEnable();
        }
    }

    public class TMP_FontAsset : Object
    {
        public Material material { get; set; }
        public Texture2D atlasTexture { get; set; }
        public FaceInfo faceInfo { get; set; } = new FaceInfo { scale = 1f };
        public float normalSpacingOffset { get; set; }
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new();

        // An asset with its own atlas and distance-field material; none when the font can't be loaded.
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            if (font == null || !font.Loaded) return null;
            var atlas = new Texture2D(1024, 1024) { name = font.name + " Atlas" };
            var material = new Material { name = font.name + " Atlas Material" };
            material.SetTexture(ShaderUtilities.ID_MainTex, atlas);
            material.SetFloat(ShaderUtilities.ID_GradientScale, 10f);
            material.SetFloat(Shader.PropertyToID("_TextureWidth"), atlas.width);
            material.SetFloat(Shader.PropertyToID("_TextureHeight"), atlas.height);
            material.SetFloat(ShaderUtilities.ID_WeightNormal, 0f);
            material.SetFloat(ShaderUtilities.ID_WeightBold, 0.75f);
            material.SetFloat(ShaderUtilities.ID_FaceDilate, 0f);
            return new TMP_FontAsset { name = font.name, atlasTexture = atlas, material = material };
        }
    }

    public static class ShaderUtilities
    {
        public static readonly int ID_MainTex = Shader.PropertyToID("_MainTex");
        public static readonly int ID_FaceDilate = Shader.PropertyToID("_FaceDilate");
        public static readonly int ID_GradientScale = Shader.PropertyToID("_GradientScale");
        public static readonly int ID_WeightNormal = Shader.PropertyToID("_WeightNormal");
        public static readonly int ID_WeightBold = Shader.PropertyToID("_WeightBold");

        // The renderer's distance-field ratios aren't drawn here.
        public static void UpdateShaderRatios(Material material)
        {
        }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float scale { get; set; }
    }
}
