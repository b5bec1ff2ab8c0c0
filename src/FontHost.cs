using System.Collections;
using System.Collections.Generic;
using PeglinFonts.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeglinFonts;

// Applies the chosen font on start and after each scene load, frees fonts that
// are no longer used, and keeps the IMGUI skin on the chosen font.
internal class FontHost : MonoBehaviour
{
    public static FontHost Instance { get; private set; }

    private void Awake()
    {
        // The host that wakes last is the one other code reaches.
        Instance = this;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        // Removed here so a host that is gone no longer adds a repeat apply on every scene load.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
        FontSwapper.ApplyAll();
    }

    // Frees the fonts other than the chosen one two frames later, once the
    // views on screen have been built.
    public static void EvictUnusedFontsSoon()
    {
        if (Instance != null) Instance.StartCoroutine(Instance.EvictUnusedFontsAfterFrame());
    }

    private IEnumerator EvictUnusedFontsAfterFrame()
    {
        // Two frames are skipped before fonts are freed.
        yield return null;
        yield return null;
        // A failure to free fonts is logged and does not stop the host.
        try { FontLibrary.EvictExcept(Plugin.Current); }
        catch (System.Exception ex) { Plugin.Log.LogWarning($"Couldn't free the fonts that are no longer used: {ex}"); }
    }

    // A new scene brings new texts, so the font is applied again.
    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        FontSwapper.ApplyAll();
    }

    // The skin styles' own font styles, put back when no font is chosen.
    private readonly Dictionary<GUIStyle, FontStyle> _skinStyles = new();
    private bool _capturedSkinFont;
    private Font _skinFont;

    private void OnGUI()
    {
        var skin = GUI.skin;
        if (skin == null) return;

        // The first skin font seen is the game's own.
        if (!_capturedSkinFont)
        {
            _capturedSkinFont = true;
            _skinFont = skin.font;
        }

        var legacy = FontLibrary.Legacy(Plugin.Current);
        // With no legacy font for the choice, the game's own skin font is put back.
        var wanted = legacy != null ? legacy : _skinFont;
        if (skin.font != wanted) skin.font = wanted;

        var style = FontWeights.IsBold(Plugin.Weight) ? FontStyle.Bold : FontStyle.Normal;
        foreach (var guiStyle in Styles(skin))
        {
            if (guiStyle == null) continue;
            // A style's own font style is recorded the first time it is seen, before it is
            // changed.
            if (!_skinStyles.ContainsKey(guiStyle)) _skinStyles[guiStyle] = guiStyle.fontStyle;
            // When a legacy font is in use, every style follows the chosen weight; otherwise each
            // style gets back the font style recorded for it.
            var target = legacy != null ? style : _skinStyles[guiStyle];
            if (guiStyle.fontStyle != target) guiStyle.fontStyle = target;
        }
    }

    private static IEnumerable<GUIStyle> Styles(GUISkin skin)
    {
        yield return skin.box;
        yield return skin.label;
        yield return skin.textField;
        yield return skin.textArea;
        yield return skin.button;
        yield return skin.toggle;
        yield return skin.window;
        yield return skin.horizontalSlider;
        yield return skin.horizontalSliderThumb;
        yield return skin.verticalSlider;
        yield return skin.verticalSliderThumb;
        yield return skin.horizontalScrollbar;
        yield return skin.horizontalScrollbarThumb;
        yield return skin.horizontalScrollbarLeftButton;
        yield return skin.horizontalScrollbarRightButton;
        yield return skin.verticalScrollbar;
        yield return skin.verticalScrollbarThumb;
        yield return skin.verticalScrollbarUpButton;
        yield return skin.verticalScrollbarDownButton;
        yield return skin.scrollView;
        if (skin.customStyles != null)
            foreach (var style in skin.customStyles) yield return style;
    }
}
