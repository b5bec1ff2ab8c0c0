using System.Collections.Generic;
using System.IO;
using System.Linq;
using PeglinFonts.Core;
using TMPro;
using UnityEngine;

namespace PeglinFonts;

// Makes and keeps the plug-in's fonts, and remembers the game's own so a text can be traced back to one.
internal static class FontLibrary
{
    private static readonly Dictionary<FontChoice, Font> FileFonts = new();
    private static readonly Dictionary<FontChoice, Font> LegacyFonts = new();
    private static readonly Dictionary<(FontChoice, TMP_FontAsset), TMP_FontAsset> Assets = new();
    private static readonly HashSet<TMP_FontAsset> Ours = new();
    private static readonly List<TMP_FontAsset> GameFonts = new();
    // Each missing choice is reported once, not on every text that asks for it.
    private static readonly HashSet<string> Warned = new();

    // The fonts folder ships beside the plug-in's DLL.
    private static string FontsFolder => Path.Combine(Path.GetDirectoryName(typeof(FontLibrary).Assembly.Location) ?? "", "fonts");

    public static Font Legacy(FontChoice choice)
    {
        if (choice == null || choice.IsDefault) return null;
        if (LegacyFonts.TryGetValue(choice, out var cached) && cached != null) return cached;

        var font = FileFont(choice);
        if (font == null)
        {
            // Legacy text and IMGUI can also draw an installed system font.
            var installed = Font.GetOSInstalledFontNames();
            var family = choice.SystemFonts.FirstOrDefault(installed.Contains);
            font = family != null ? Font.CreateDynamicFontFromOSFont(family, 16) : null;
        }
        if (font == null)
        {
            WarnMissing(choice);
            return null;
        }
        return LegacyFonts[choice] = font;
    }

    // One asset per choice and game font, falling back to that game font for glyphs it lacks.
    public static TMP_FontAsset Tmp(FontChoice choice, TMP_FontAsset gameFont)
    {
        if (choice == null || choice.IsDefault) return null;
        if (Assets.TryGetValue((choice, gameFont), out var cached) && cached != null) return cached;

        var font = FileFont(choice);
        var asset = font != null ? TMP_FontAsset.CreateFontAsset(font) : null;
        if (asset == null)
        {
            WarnMissing(choice);
            return null;
        }
        asset.name = $"{choice.DisplayName} ({(gameFont != null ? gameFont.name : "none")})";
        asset.hideFlags = HideFlags.DontUnloadUnusedAsset;
        if (gameFont != null) asset.fallbackFontAssetTable = new List<TMP_FontAsset> { gameFont };
        var face = asset.faceInfo;
        face.scale *= choice.Scale;
        asset.faceInfo = face;
        asset.normalSpacingOffset += choice.Tracking;
        Ours.Add(asset);
        return Assets[(choice, gameFont)] = asset;
    }

    public static bool IsOurs(TMP_FontAsset font) => font != null && Ours.Contains(font);

    public static void AddGameFont(TMP_FontAsset font)
    {
        if (font != null && !IsOurs(font) && !GameFonts.Contains(font)) GameFonts.Add(font);
    }

    public static TMP_FontAsset GameFontWithAtlas(Texture texture)
    {
        return texture == null ? null : GameFonts.FirstOrDefault(f => f != null && f.atlasTexture == texture);
    }

    // Read from what was registered, never from the scene's texts, whose game fonts are looked up through here.
    public static TMP_FontAsset ReferenceGameFont() => GameFonts.FirstOrDefault(f => f != null);

    // Frees every font made for another choice, once nothing shows them any more.
    public static void EvictExcept(FontChoice choice)
    {
        foreach (var key in Assets.Keys.Where(k => k.Item1 != choice).ToList())
        {
            var asset = Assets[key];
            Assets.Remove(key);
            Ours.Remove(asset);
            if (asset == null) continue;
            Object.Destroy(asset.material);
            Object.Destroy(asset.atlasTexture);
            Object.Destroy(asset);
        }
        foreach (var fonts in new[] { FileFonts, LegacyFonts })
        {
            foreach (var other in fonts.Keys.Where(c => c != choice).ToList())
            {
                Object.Destroy(fonts[other]);
                fonts.Remove(other);
            }
        }
    }

    // The choice's own file beside the plug-in, else the OS font file of that name.
    private static Font FileFont(FontChoice choice)
    {
        if (FileFonts.TryGetValue(choice, out var cached) && cached != null) return cached;
        var path = Path.Combine(FontsFolder, choice.FileName);
        if (!File.Exists(path))
        {
            path = Font.GetPathsToOSFonts().FirstOrDefault(p => Path.GetFileName(p) == choice.FileName);
        }
        return path == null ? null : FileFonts[choice] = new Font(path);
    }

    private static void WarnMissing(FontChoice choice)
    {
        if (Warned.Add(choice.Id))
        {
            Plugin.Log.LogWarning($"Font {choice.DisplayName} ({choice.FileName}) wasn't found beside the plug-in or on the system; the game's font stays.");
        }
    }
}
