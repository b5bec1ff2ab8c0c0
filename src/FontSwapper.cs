/*
 * Swaps TextMeshPro and legacy UI Text over to fonts from FontLibrary. For each text it remembers
 * the game font and material it had, so that font can pick the replacement or be put back. Harmony
 * postfixes on enable and on the font, text, style and material setters feed the Apply and
 * "changed by game" entry points, and ApplyAll sweeps every text in loaded scenes. TextMeshPro
 * text renders through a cached copy of the game's material with our atlas swapped in, so weight
 * is one shader value that RefreshWeight pushes to every copy. The shared _applying flag marks our
 * own writes, so the setter postfixes ignore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using PeglinFonts.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinFonts
{
    /// <summary>
    /// All state is static and lasts as long as the class is loaded; Prune drops entries whose
    /// Unity object was destroyed, since such objects compare equal to null.
    /// </summary>
    internal static class FontSwapper
    {
        // Game font per text object. The current font is ours once applied, so "what the game picked" is
        // remembered separately; it's rebuilt from what the text can still tell us if a scene reload lost it.
        static readonly Dictionary<TMP_Text, Original> Originals = new Dictionary<TMP_Text, Original>();
        /// <summary>
        /// Game font and style per legacy Text, recorded the first time the text shows a font that
        /// isn't one of ours.
        /// </summary>
        static readonly Dictionary<Text, LegacyOriginal> LegacyOriginals = new Dictionary<Text, LegacyOriginal>();
        /// <summary>
        /// Our material copies, one per pair of game source material and replacement atlas, so
        /// texts sharing a game material and a replacement share one copy and one weight setting.
        /// </summary>
        static readonly Dictionary<MaterialKey, Made> Materials = new Dictionary<MaterialKey, Made>();
        /// <summary>
        /// Maps each copy handed to a text back to the game origin it was made for; it recovers a
        /// text's origin once its font is already ours, and tells RefreshWeight which texts to
        /// rebuild.
        /// </summary>
        static readonly Dictionary<Material, Original> MaterialOrigins = new Dictionary<Material, Original>();
        /// <summary>
        /// Legacy fonts FontLibrary has handed out, so a text already showing one is never recorded
        /// as a game original.
        /// </summary>
        static readonly HashSet<Font> OurLegacyFonts = new HashSet<Font>();

        struct MaterialKey : IEquatable<MaterialKey>
        {
            // Keyed by the game material a copy is based on and the atlas it shows.
            public Material Source;
            public Texture Atlas;

            public bool Equals(MaterialKey other) => Source == other.Source && Atlas == other.Atlas;
            public override bool Equals(object obj) => obj is MaterialKey key && Equals(key);
            /// <summary>
            /// Mixes both references: if Source hashes to 2 and Atlas to 5, the result is (2 * 397)
            /// ^ 5 = 799; a null part contributes 0.
            /// </summary>
            public override int GetHashCode() => ((Source != null ? Source.GetHashCode() : 0) * 397)
                                                 ^ (Atlas != null ? Atlas.GetHashCode() : 0);
        }

        /// <summary>
        /// One copy we own, the replacement font it currently shows, and the dilate its game source
        /// had, so the weight can be reapplied any number of times without piling up.
        /// </summary>
        sealed class Made
        {
            public Material Material;
            public TMP_FontAsset Font;
            public float BaseDilate; // the game's own dilated-mode boldness to add ours on top of

            /// <summary>
            /// Sets face dilate to the stored base plus delta, never the current value plus delta:
            /// base 0.1 and delta 0.2 give 0.3, and a later delta of 0 gives 0.1 again.
            /// </summary>
            public void ApplyWeight(float delta)
            {
                // A copy destroyed by Unity compares equal to null, so nothing is written to it.
                if (!Material)
                {
                    return;
                }
                if (Material.HasProperty(ShaderUtilities.ID_FaceDilate))
                {
                    Material.SetFloat(ShaderUtilities.ID_FaceDilate, BaseDilate + delta);
                }
                ShaderUtilities.UpdateShaderRatios(Material); // re-derive the distance-field weights from that dilate
            }
        }

        /// <summary>
        /// The legacy font and style the game chose before ours replaced them.
        /// </summary>
        struct LegacyOriginal
        {
            public Font Font;
            public FontStyle Style;
        }

        /// <summary>
        /// A TextMeshPro text's game font and the material it rendered with; when Material is null,
        /// the font's own material stands in.
        /// </summary>
        struct Original
        {
            public TMP_FontAsset Font;
            public Material Material; // the material the game had rendering the text
        }

        /// <summary>
        /// True while this class writes to a text; the setter postfixes return at once while it is
        /// set, so our own assignments aren't taken for the game's and don't recurse.
        /// </summary>
        static bool _applying;
        /// <summary>
        /// Count of exceptions Guard has caught; only the first five get logged.
        /// </summary>
        static int _errorsLogged;

        /// <summary>
        /// Points the text at our font, remembering the game's. A no-op when it's already ours, so it's
        /// safe to run every frame.
        /// </summary>
        public static void Apply(TMP_Text text)
        {
            // Texts under a KeepFont component, found on inactive parents too, are left alone;
            // _applying also stops the setters below from re-entering through their postfixes.
            if (_applying || text == null || text.GetComponentInParent<KeepFont>(true) != null)
            {
                return;
            }
            if (!TryGetOriginal(text, out Original original))
            {
                return; // no font the game ever put here
            }
            // The replacement depends on both the user's current choice and the text's game font,
            // so different game fonts can map to different replacements.
            TMP_FontAsset ours = FontLibrary.Tmp(Plugin.Current, original.Font);
            _applying = true;
            try
            {
                if (ours == null)
                {
                    // We have no replacement for this; put back what was there.
                    if (FontLibrary.IsOurs(text.font))
                    {
                        // Only a font of ours is undone, restoring the remembered material or,
                        // lacking one, the game font's default material; a text already on a game
                        // font is left as it is.
                        text.font = original.Font;
                        text.fontSharedMaterial = original.Material != null ? original.Material : original.Font.material;
                    }
                    return;
                }
                // Font and material are compared before being assigned, so repeated calls, such as
                // every enable or text change, don't run the setters or rebuild the text.
                if (text.font != ours)
                {
                    text.font = ours;
                    // Deliberately not the game's material: our atlas hangs off a copy of it whose
                    // specular, lerp and limits are the game's.
                }
                // Gets the cached copy for this origin and replacement, creating or updating it as
                // needed; a null result leaves the text's current material.
                Material made = MaterialFor(original, ours);
                if (made != null && text.fontSharedMaterial != made)
                {
                    text.fontSharedMaterial = made;
                }
            }
            finally
            {
                _applying = false;
            }
        }

        /// <summary>
        /// Records the original the first time a text shows a font that isn't ours. The text then
        /// goes to our legacy font when FontLibrary has one, else back to the recorded font. With a
        /// replacement and a bold weight it becomes our font in Bold; without one it returns to the
        /// recorded font and style.
        /// </summary>
        public static void Apply(Text text)
        {
            if (_applying || text == null || text.GetComponentInParent<KeepFont>(true) != null)
            {
                return;
            }
            if (!LegacyOriginals.TryGetValue(text, out LegacyOriginal original))
            {
                // A text with no font, or already on ours with nothing recorded, has no game
                // original to remember, so it is skipped.
                if (text.font == null || OurLegacyFonts.Contains(text.font))
                {
                    return;
                }
                original = new LegacyOriginal { Font = text.font, Style = text.fontStyle };
                LegacyOriginals[text] = original;
            }

            Font ours = FontLibrary.Legacy(Plugin.Current);
            if (ours != null)
            {
                // Recorded before any text is switched, so the font postfix can tell our font from
                // a game font.
                OurLegacyFonts.Add(ours);
            }
            Font target = ours != null ? ours : original.Font;
            // Bold only on our font with a bold weight chosen; otherwise the game's own style.
            FontStyle wanted = ours != null && FontWeights.IsBold(Plugin.Weight) ? FontStyle.Bold : original.Style;
            // Already in the wanted state: return without writing, so the setters and their layout
            // work don't run.
            if (text.font == target && text.fontStyle == wanted)
            {
                return;
            }
            _applying = true;
            try
            {
                text.font = target;
                text.fontStyle = wanted;
            }
            finally
            {
                _applying = false;
            }
        }

        /// <summary>
        /// Re-decides only the style of texts already recorded, leaving the font alone;
        /// RefreshWeight calls it after a weight change.
        /// </summary>
        static void ApplyLegacyStyle(Text text)
        {
            if (text == null || !LegacyOriginals.TryGetValue(text, out LegacyOriginal original))
            {
                return;
            }
            // A .fnt that gained Bold has to keep Bold: taking it off snaps the already-laid-out
            // advances back to Regular's and the rendered text packs together until the next refresh.
            FontStyle wanted = FontLibrary.Legacy(Plugin.Current) != null && FontWeights.IsBold(Plugin.Weight)
                ? FontStyle.Bold
                : original.Style;
            if (text.fontStyle == wanted)
            {
                return;
            }
            _applying = true;
            try
            {
                text.fontStyle = wanted;
            }
            finally
            {
                _applying = false;
            }
        }

        /// <summary>
        /// A style change from outside is remembered as the new original, unless our bold is what is on (our
        /// legacy font with a bold weight, as in Apply); then an Apply would feed our own choice straight back.
        /// </summary>
        internal static void StyleChangedByGame(Text text)
        {
            if (_applying || text == null)
            {
                return;
            }
            // A text not yet recorded is ignored here; Apply records its style when it first sees
            // it.
            if (LegacyOriginals.TryGetValue(text, out LegacyOriginal original)
                && !(FontLibrary.Legacy(Plugin.Current) != null && FontWeights.IsBold(Plugin.Weight)))
            {
                original.Style = text.fontStyle;
                LegacyOriginals[text] = original;
            }
        }

        /// <summary>Converts everything in any loaded scene that's showing a game font.</summary>
        public static void ApplyAll()
        {
            // The whole sweep runs inside one Guard, so an exception ends the rest of that sweep
            // and is logged, leaving the remaining texts to a later call or their own postfixes.
            Guard(() =>
            {
                // Drops entries for destroyed texts before new ones are added.
                Prune();
                // FindObjectsOfTypeAll also returns inactive objects and loaded assets; InScenes
                // narrows the list to objects in a scene.
                foreach (TMP_Text text in InScenes(Resources.FindObjectsOfTypeAll<TMP_Text>()))
                {
                    Apply(text);
                }
                foreach (Text text in InScenes(Resources.FindObjectsOfTypeAll<Text>()))
                {
                    Apply(text);
                }
            });
        }

        /// <summary>Applies the current weight without rebuilding anything: the weight is a shader value.</summary>
        public static void RefreshWeight()
        {
            Guard(() =>
            {
                // Everything has to re-read the shader at once: Apply no-ops on a font that's already ours,
                // and leaving the text on the old weight until the next rebuild is visible.
                float delta = FontWeights.Delta(Plugin.Weight);
                // Collects every copy whose dilate was just rewritten, to decide below which texts
                // need their mesh rebuilt.
                var changed = new HashSet<Material>();
                foreach (Made made in Materials.Values)
                {
                    made.ApplyWeight(delta);
                    if (made.Material != null)
                    {
                        changed.Add(made.Material);
                    }
                }
                ApplyAll(); // converts anything not converted yet, and is the one place legacy Text gets its weight

                // Only ours can re-read the new weight: the game's own material stays at the game's weight,
                // and dirtying that would redo the layout whether or not the weight had any effect at all.
                foreach (TMP_Text text in InScenes(Resources.FindObjectsOfTypeAll<TMP_Text>()))
                {
                    if (text == null || text.fontSharedMaterial == null)
                    {
                        continue;
                    }
                    // A text counts only if its material is a copy just updated or any copy with a
                    // remembered origin; texts on game materials are skipped.
                    if (!changed.Contains(text.fontSharedMaterial) && !MaterialOrigins.ContainsKey(text.fontSharedMaterial))
                    {
                        continue;
                    }
                    // Dirtying the material and vertices and recomputing padding makes TextMeshPro
                    // rebuild with the new dilate, since its mesh padding is derived from the
                    // material's dilate and weight values.
                    text.SetMaterialDirty();
                    text.SetVerticesDirty();
                    text.UpdateMeshPadding();
                }

                // Legacy text re-decides its style for the new weight.
                foreach (Text text in LegacyOriginals.Keys.ToList())
                {
                    ApplyLegacyStyle(text);
                }

                Prune();
            });
        }

        /// <summary>
        /// The game font a text object has, or null when none is known.
        /// </summary>
        public static TMP_FontAsset GameFontOf(TMP_Text text)
        {
            // Can record a new original as a side effect, since TryGetOriginal stores whatever it
            // works out.
            return text != null && TryGetOriginal(text, out Original original) ? original.Font : null;
        }

        /// <summary>The game's most used font here (null if there's no text yet).</summary>
        public static TMP_FontAsset MostUsedGameFont()
        {
            // Counts remembered game fonts over scene texts: three texts on font A and one on B
            // give A; in a tie the group met first wins, since OrderByDescending is stable.
            return InScenes(Resources.FindObjectsOfTypeAll<TMP_Text>()).Select(GameFontOf).Where(f => f != null)
                .GroupBy(f => f).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
        }

        public static void Prune()
        {
            // Destroyed Unity objects compare equal to null, so these find dead keys; ToList is
            // needed because a dictionary can't be changed while it is enumerated.
            foreach (TMP_Text dead in Originals.Keys.Where(t => t == null).ToList())
            {
                Originals.Remove(dead);
            }
            foreach (Text dead in LegacyOriginals.Keys.Where(t => t == null).ToList())
            {
                LegacyOriginals.Remove(dead);
            }
            // Destroyed targets' copies aren't worth keeping; they get regrown once a new target shows up.
            foreach (Material dead in MaterialOrigins.Keys.Where(m => m == null).ToList())
            {
                MaterialOrigins.Remove(dead);
            }
        }

        // The game keeps fonts around in asset bundles even when nothing's showing them: compiling over
        // all of those is what turns a second into ten. Only objects that are actually in a scene count.
        static IEnumerable<T> InScenes<T>(IEnumerable<T> objects) where T : Component
            => objects.Where(o => o != null && o.gameObject.scene.IsValid());

        /// <summary>
        /// Each object's font is remembered the first time it shows a game font. Anything that can't be
        /// matched to one (a widget that never passed through the game's loader) is given the game's
        /// reference font, because leaving our atlas in a text the game drew its glyphs for is worse than the
        /// wrong face for one widget.
        /// </summary>
        static bool TryGetOriginal(TMP_Text text, out Original original)
        {
            // An entry with a null font is treated as missing and rebuilt below.
            if (Originals.TryGetValue(text, out original) && original.Font != null)
            {
                return true;
            }
            TMP_FontAsset current = text.font;
            if (current == null)
            {
                return false;
            }
            // A text already on our font can't report its game font directly, so it is inferred
            // from the material it shows.
            if (FontLibrary.IsOurs(current))
            {
                original = GuessOriginal(text.fontSharedMaterial);
                if (original.Font == null)
                {
                    return false;
                }
            }
            else
            {
                // A text on a game font records it with a material matching its atlas, and the
                // font is reported to FontLibrary as a game font.
                original = new Original { Font = current, Material = MatchingMaterial(current, text.fontSharedMaterial) };
                FontLibrary.AddGameFont(current);
            }
            // Cached so later calls take the first lookup and return at once.
            Originals[text] = original;
            return true;
        }

        static Original GuessOriginal(Material material)
        {
            if (material != null)
            {
                // Only our copies are keys in MaterialOrigins, so this exact match finds a text
                // still showing a copy we handed out.
                if (MaterialOrigins.TryGetValue(material, out Original remembered))
                {
                    return remembered; // the exact material we replaced, swap or no swap
                }
                // Unity appends " (Instance)" to instantiated material names; stripping it lets "X
                // (Instance)" match a remembered copy named "X".
                string name = material.name.Replace(" (Instance)", "");
                // Right after a scene swap the shared material can be a brand-new instance under the same
                // name, which is still enough to find what the text was showing.
                foreach (KeyValuePair<Material, Original> known in MaterialOrigins)
                {
                    if (known.Key != null && known.Key.name == name)
                    {
                        return known.Value;
                    }
                }
                // Next, a game font whose atlas is the texture this material samples.
                TMP_FontAsset fromMaterial = FontLibrary.GameFontWithAtlas(
                    material.HasProperty(ShaderUtilities.ID_MainTex) ? material.GetTexture(ShaderUtilities.ID_MainTex) : null);
                if (fromMaterial != null)
                {
                    return new Original { Font = fromMaterial, Material = material };
                }
            }
            // Last resort is FontLibrary's reference game font with its own material; if that is
            // null too, the result has no font and TryGetOriginal reports failure.
            TMP_FontAsset reference = FontLibrary.ReferenceGameFont();
            return new Original { Font = reference, Material = reference != null ? reference.material : null };
        }

        /// <summary>
        /// The game material conversion bases on. A game font's own material has to come with the font, or
        /// its glyphs are drawn from one atlas while its bevel and face are configured for another;
        /// whatever font it came with otherwise is fine, since the atlas is replaced anyway.
        /// </summary>
        static Material MatchingMaterial(TMP_FontAsset font, Material material)
        {
            // Keeps the text's material only when it samples the same atlas as the font's own
            // material. An outline variant made for that font is kept, while a material borrowed
            // from another font falls back to the font's default.
            return material != null && font.material != null
                && material.HasProperty(ShaderUtilities.ID_MainTex)
                && material.GetTexture(ShaderUtilities.ID_MainTex) == font.material.GetTexture(ShaderUtilities.ID_MainTex)
                ? material : font.material;
        }

        /// <summary>
        /// Returns the shared copy for this origin material and replacement atlas, making it on
        /// first use; rememberOrigin false keeps preview copies out of MaterialOrigins, so they are
        /// never taken for a text's origin.
        /// </summary>
        static Material MaterialFor(Original original, TMP_FontAsset target, bool rememberOrigin = true)
        {
            if (target == null || target.material == null)
            {
                return null;
            }
            // The copy is based on the game's material, so its shader and face settings are the game's.
            Material source = original.Material != null ? original.Material : original.Font != null ? original.Font.material : null;
            // With neither a remembered material nor a font material, the replacement's own
            // material becomes the base.
            if (source == null)
            {
                source = target.material;
            }
            Texture atlas = target.material.HasProperty(ShaderUtilities.ID_MainTex) ? target.material.GetTexture(ShaderUtilities.ID_MainTex) : null;
            // The atlas comes from the replacement's material, else from its atlasTexture; two
            // replacements sharing an atlas share a copy for the same source.
            var key = new MaterialKey { Source = source, Atlas = atlas != null ? atlas : target.atlasTexture };
            Materials.TryGetValue(key, out Made made);
            // A destroyed copy compares equal to null even though its Made entry still exists.
            if (made != null && made.Material == null)
            {
                Materials.Remove(key); // the game tore the render material out (a scene reload); make a new one
                made = null;
            }
            if (made == null)
            {
                // Material's copy constructor takes the source's shader and all its property
                // values.
                var copy = new Material(source);
                copy.name = source.name + " (" + target.name + ")";
                copy.hideFlags = HideFlags.DontUnloadUnusedAsset; // survives unloading of unused assets
                // BaseDilateFor reads the source before any weight is put on the copy.
                made = new Made { Material = copy, Font = target, BaseDilate = BaseDilateFor(source) };
                CopyFromFont(copy, target);
                // The copy starts at the current weight rather than waiting for the next
                // RefreshWeight.
                made.ApplyWeight(FontWeights.Delta(Plugin.Weight));
                Materials[key] = made;
            }
            else if (made.Font != target || AtlasChanged(made.Material, target))
            {
                made.Font = target;
                // The target font or its atlas changed since this copy was made. Re-copy the atlas while
                // keeping our dilation offset.
                CopyFromFont(made.Material, target);
                made.ApplyWeight(FontWeights.Delta(Plugin.Weight));
            }
            // Remembered once, so the copy can later be traced back to the game's material.
            if (rememberOrigin && !MaterialOrigins.ContainsKey(made.Material))
            {
                // The first origin to reach a copy is kept; other texts sharing the copy don't
                // overwrite it.
                MaterialOrigins[made.Material] = original;
            }
            return made.Material;
        }

        /// <summary>True once a new target font produces atlas bindings that differ from the existing one.</summary>
        static bool AtlasChanged(Material material, TMP_FontAsset target)
        {
            // A material without a main texture has no binding to compare, so it never counts as
            // changed.
            if (material == null || !material.HasProperty(ShaderUtilities.ID_MainTex))
            {
                return false;
            }
            Texture current = material.GetTexture(ShaderUtilities.ID_MainTex);
            Texture next = target.atlasTexture != null ? target.atlasTexture
                           : target.material != null && target.material.HasProperty(ShaderUtilities.ID_MainTex) ? target.material.GetTexture(ShaderUtilities.ID_MainTex) : null;
            // A replacement with no atlas at all isn't treated as a change.
            return next != null && current != next;
        }

        /// <summary>
        /// A copy for showing a font on its own: the font is its own origin, and the copy stays out
        /// of MaterialOrigins.
        /// </summary>
        public static Material PreviewMaterial(TMP_FontAsset font)
        {
            return font == null ? null : MaterialFor(new Original { Font = font, Material = font.material }, font, rememberOrigin: false);
        }

        /// <summary>
        /// The game's dilated-mode boldness, read off the game's own material rather than invented. A copy we
        /// made (or one with the same instance name) is never a source: its stored base is used instead.
        /// </summary>
        static float BaseDilateFor(Material source)
        {
            // Two passes: first a copy that is the source itself, then one whose name without "
            // (Instance)" matches. Either way the stored base is returned, because a copy's live
            // dilate already includes our delta and reading it would add the delta twice.
            string sourceName = InstanceName(source);
            foreach (Made made in Materials.Values)
            {
                if (made.Material == source)
                {
                    return made.BaseDilate;
                }
            }
            foreach (Made made in Materials.Values)
            {
                if (made.Material != null && InstanceName(made.Material) == sourceName)
                {
                    return made.BaseDilate;
                }
            }
            // A plain game material gives its own dilate, or 0 when its shader has none.
            return source.HasProperty(ShaderUtilities.ID_FaceDilate) ? source.GetFloat(ShaderUtilities.ID_FaceDilate) : 0f;
        }

        static string InstanceName(Material material)
        {
            return material != null ? material.name.Replace(" (Instance)", "") : string.Empty;
        }

        /// <summary>
        /// Changes only the atlas and the values tied to it, so the copy keeps the source's shader
        /// and every other setting, such as outline and colour.
        /// </summary>
        static void CopyFromFont(Material material, TMP_FontAsset target)
        {
            Material face = target.material;
            if (face == null)
            {
                return;
            }
            if (material.HasProperty(ShaderUtilities.ID_MainTex))
            {
                // The font's atlas, else the one its material shows.
                Texture atlas = target.atlasTexture != null ? target.atlasTexture
                    : face.HasProperty(ShaderUtilities.ID_MainTex) ? face.GetTexture(ShaderUtilities.ID_MainTex) : null;
                if (atlas != null)
                {
                    material.SetTexture(ShaderUtilities.ID_MainTex, atlas);
                }
            }
            // Face geometry and the distance-field extents, borrowed as a set. GradientScale and the
            // texture size travel together: keeping one while changing the other rebuilds extents that
            // don't match any generated image, which is how text ends up looking taken apart.
            CopyFloat(face, material, ShaderUtilities.ID_GradientScale);
            // Texture size is looked up by property name, and CopyFloat skips any property either
            // shader lacks.
            CopyFloat(face, material, Shader.PropertyToID("_TextureWidth"));
            CopyFloat(face, material, Shader.PropertyToID("_TextureHeight"));
            CopyFloat(face, material, ShaderUtilities.ID_WeightNormal);
            CopyFloat(face, material, ShaderUtilities.ID_WeightBold);
        }

        static void CopyFloat(Material from, Material to, int property)
        {
            if (from.HasProperty(property) && to.HasProperty(property))
            {
                to.SetFloat(property, from.GetFloat(property));
            }
        }

        /// <summary>
        /// The game set a font: a game font becomes the text's new original, then ours goes back on.
        /// </summary>
        internal static void FontChangedByGame(TMP_Text text)
        {
            if (_applying || text == null)
            {
                return;
            }
            // When the setter brought one of our fonts, nothing is recorded and the text is simply
            // re-applied.
            TMP_FontAsset font = text.font;
            if (font != null && !FontLibrary.IsOurs(font))
            {
                // A game setter can also replace a text already using our font with an unrelated game
                // font. Register that new origin immediately so the setter postfix repairs the scene-load
                // frame instead of waiting for the next sweep to notice it.
                bool remembered = Originals.TryGetValue(text, out Original original) && original.Font != null;
                // Re-recorded only when the game font differs, so setting the same font again
                // keeps the material already remembered.
                if (!remembered || original.Font != font)
                {
                    // The remembered material is preferred over the shown one, which may be our
                    // copy; MatchingMaterial swaps in the new font's material if its atlas doesn't
                    // match.
                    Material material = remembered && original.Material != null ? original.Material : text.fontSharedMaterial;
                    Originals[text] = new Original { Font = font, Material = MatchingMaterial(font, material) };
                }
                FontLibrary.AddGameFont(font);
            }
            Apply(text);
        }

        internal static void FontChangedByGame(Text text)
        {
            if (_applying || text == null)
            {
                return;
            }
            // Any font the game sets that isn't ours replaces the recorded font and style
            // outright.
            if (text.font != null && !OurLegacyFonts.Contains(text.font))
            {
                LegacyOriginals[text] = new LegacyOriginal { Font = text.font, Style = text.fontStyle };
            }
            Apply(text);
        }

        /// <summary>
        /// The game's material for this font changed (a "Bold" option, or a skin or animation retargeting
        /// the text). That becomes the new origin, if it uses the game's atlas; otherwise the font's own
        /// material does, and ours goes back on.
        /// </summary>
        internal static void MaterialChangedByGame(TMP_Text text)
        {
            if (_applying || text == null)
            {
                return;
            }
            Material shown = text.fontSharedMaterial;
            if (shown == null)
            {
                return;
            }
            // With no usable original yet, Apply works one out from what the text shows.
            if (!Originals.TryGetValue(text, out Original original) || original.Font == null)
            {
                Apply(text);
                return;
            }
            // When the shown material is one of our copies, its recorded origin material is taken
            // over instead of the copy itself.
            if (MaterialOrigins.TryGetValue(shown, out Original shownOrigin))
            {
                original.Material = shownOrigin.Font != original.Font
                    ? MatchingMaterial(original.Font, shownOrigin.Material) // a skin-for-another-font doesn't drag us along
                    : shownOrigin.Material;
            }
            else
            {
                // A material of the game's own: it becomes the origin if it fits the font.
                original.Material = MatchingMaterial(original.Font, shown);
            }
            // Stored before Apply, so MaterialFor bases the copy on the new material.
            Originals[text] = original;
            Apply(text);
        }

        /// <summary>
        /// Runs the action and catches any exception, so a failure inside a Harmony postfix doesn't
        /// reach the game code that triggered it.
        /// </summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // The counter is shared by every call, so at most five errors are logged while the
                // class is loaded.
                if (_errorsLogged++ < 5)
                {
                    Plugin.Log.LogError($"Font swap failed (the text keeps its current font): {e}");
                }
            }
        }
    }

    /// <summary>Keeps TMP text on our font when it's enabled and when the game sets its font, text or material.</summary>
    [HarmonyPatch]
    internal static class TmpPatches
    {
        /// <summary>
        /// Postfixes run after the game's own method, so the text already holds whatever the game
        /// just assigned.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(TextMeshProUGUI), "OnEnable")]
        static void UguiEnabled(TMP_Text __instance)
        {
            FontSwapper.Guard(() => FontSwapper.Apply(__instance));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(TextMeshPro), "OnEnable")]
        static void WorldEnabled(TMP_Text __instance)
        {
            FontSwapper.Guard(() => FontSwapper.Apply(__instance));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(TMP_Text), nameof(TMP_Text.font), MethodType.Setter)]
        static void FontSet(TMP_Text __instance)
        {
            FontSwapper.Guard(() => FontSwapper.FontChangedByGame(__instance));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(TMP_Text), nameof(TMP_Text.text), MethodType.Setter)]
        static void TextSet(TMP_Text __instance)
        {
            // Changing the text is a frequent point of contact, so a text missed on enable is
            // converted here; Apply writes nothing when the text already has the right font and
            // material.
            FontSwapper.Guard(() => FontSwapper.Apply(__instance));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(TMP_Text), nameof(TMP_Text.fontSharedMaterial), MethodType.Setter)]
        static void SharedMaterialSet(TMP_Text __instance)
        {
            // The shared and per-instance material setters both route to the same handler.
            FontSwapper.Guard(() => FontSwapper.MaterialChangedByGame(__instance));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(TMP_Text), nameof(TMP_Text.fontMaterial), MethodType.Setter)]
        static void MaterialSet(TMP_Text __instance)
        {
            FontSwapper.Guard(() => FontSwapper.MaterialChangedByGame(__instance));
        }
    }

    /// <summary>
    /// Same scheme for legacy UI Text, plus the style setter, so the game's own style changes get
    /// recorded.
    /// </summary>
    [HarmonyPatch]
    internal static class LegacyTextPatches
    {
        [HarmonyPostfix, HarmonyPatch(typeof(Text), "OnEnable")]
        static void Enabled(Text __instance)
        {
            FontSwapper.Guard(() => FontSwapper.Apply(__instance));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Text), nameof(Text.font), MethodType.Setter)]
        static void FontSet(Text __instance)
        {
            FontSwapper.Guard(() => FontSwapper.FontChangedByGame(__instance));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Text), nameof(Text.fontStyle), MethodType.Setter)]
        static void StyleSet(Text __instance)
        {
            FontSwapper.Guard(() => FontSwapper.StyleChangedByGame(__instance));
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Text), nameof(Text.text), MethodType.Setter)]
        static void TextSet(Text __instance)
        {
            FontSwapper.Guard(() => FontSwapper.Apply(__instance));
        }
    }

    /// <summary>The translation system (I2) works from the secondary term it computes; when the text shows our font, give it the game's font name instead.</summary>
    [HarmonyPatch]
    internal static class LocalizationPatches
    {
        /// <summary>
        /// secondaryTerm is taken by ref, so this postfix can overwrite the value the method
        /// produced.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch(typeof(I2.Loc.LocalizeTarget_TextMeshPro_UGUI), "GetFinalTerms")]
        static void Ugui(I2.Loc.LocalizeTarget_TextMeshPro_UGUI __instance, ref string secondaryTerm)
        {
            GameFontTerm(__instance.mTarget, ref secondaryTerm);
        }

        [HarmonyPostfix, HarmonyPatch(typeof(I2.Loc.LocalizeTarget_TextMeshPro_Label), "GetFinalTerms")]
        static void World(I2.Loc.LocalizeTarget_TextMeshPro_Label __instance, ref string secondaryTerm)
        {
            GameFontTerm(__instance.mTarget, ref secondaryTerm);
        }

        /// <summary>
        /// Only texts currently on our font are changed; the term becomes the remembered game
        /// font's name, or an empty string when none is known. Errors here are logged on every
        /// call, without Guard's limit.
        /// </summary>
        static void GameFontTerm(TMP_Text target, ref string secondaryTerm)
        {
            try
            {
                if (target != null && FontLibrary.IsOurs(target.font))
                {
                    TMP_FontAsset remembered = FontSwapper.GameFontOf(target);
                    secondaryTerm = remembered != null ? remembered.name : string.Empty;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Couldn't give the translation system the game's font name: {e}");
            }
        }
    }
}
