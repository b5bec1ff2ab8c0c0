/*
 * Sets the mod up when BepInEx loads it: binds the font, weight and hotkey settings, makes every
 * change to font or weight flow out to the game's text and the Options rows, applies the Harmony
 * patches, and starts a host object that survives scene loads. Everything else reads the choice
 * through Current and Weight and writes it through Choose and ChooseWeight, so the config entries
 * stay the single shared state. Awake has to run before any of that, since every static entry is
 * null until it binds them.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using PeglinFonts.Core;
using UnityEngine;

namespace PeglinFonts
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(KeybindsGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Harmony also uses this as its patch id.
        /// </summary>
        public const string Guid = "PeglinFonts";
        public const string Name = "PeglinFonts";
        public const string Version = "1.1.0";

        /// <summary>
        /// A soft dependency, so this mod loads with or without PeglinKeybinds, but after it when
        /// it is there.
        /// </summary>
        internal const string KeybindsGuid = "PeglinKeybinds";

        internal static BepInEx.Logging.ManualLogSource Log;
        internal static ConfigEntry<string> FontSetting;
        internal static ConfigEntry<int> WeightSetting;
        internal static ConfigEntry<KeyboardShortcut> CycleFontKey;
        internal static ConfigEntry<KeyboardShortcut> CycleWeightKey;
        internal static ConfigEntry<KeyboardShortcut> ControllerCycleFontButton;

        /// <summary>The chosen font, as the catalog resolves the configured id.</summary>
        internal static FontChoice Current => FontCatalog.Find(FontSetting?.Value);

        /// <summary>The chosen weight, always a valid one - whether it applies depends on the font.</summary>
        internal static int Weight => FontWeights.Clamp(WeightSetting?.Value ?? 3);

        private void Awake()
        {
            Log = Logger;

            // FontIds gives the entry its list of accepted values and maps an unknown id through
            // FontCatalog.Find.
            FontSetting = Config.Bind(
                "General",
                "Font",
                "default",
                new ConfigDescription(
                    "The font used for all text in the game, including other mods' text. Easiest to change from Options > Font " +
                    "(edits to this file only take effect when the game is closed).",
                    new FontIds()));

            // Hooked after Bind, so loading the saved value doesn't trigger it; the text is
            // swapped first, then the rows' labels are updated, and fonts left unused are evicted
            // afterwards.
            FontSetting.SettingChanged += (_, __) =>
            {
                FontSwapper.ApplyAll();
                OptionsMenuPatch.UpdateAllLabels();
                FontHost.EvictUnusedFontsSoon();
            };

            // The 1 to 5 range is enforced by BepInEx and matches the five carousel entries.
            WeightSetting = Config.Bind(
                "General",
                "FontWeight",
                3,
                new ConfigDescription(
                    "How thick or thin to draw the chosen font, from 1 (Light) to 5 (Bold); 3 is Normal. " +
                    "Easiest to change from Options > Font Weight. It doesn't apply to Peglin's own (default) font.",
                    new AcceptableValueRange<int>(1, 5)));

            // A weight change redraws the current font, so it doesn't evict any font files.
            WeightSetting.SettingChanged += (_, __) =>
            {
                FontSwapper.RefreshWeight();
                OptionsMenuPatch.UpdateAllLabels();
            };

            CycleFontKey = Config.Bind(
                "General", "CycleFontKey", new KeyboardShortcut(KeyCode.F9),
                "Switches to the next font, at any time. The new font's name shows briefly at the top of the screen. Set to None to turn it off.");

            CycleWeightKey = Config.Bind(
                "General", "CycleWeightKey", new KeyboardShortcut(KeyCode.F8),
                "Switches to the next font weight (1 Light to 5 Bold), at any time. The weight shows briefly at the top of the screen. Set to None to turn it off.");

            // Can also be set from the game's Controls tab when PeglinKeybinds is installed.
            ControllerCycleFontButton = Config.Bind(
                "General", "ControllerCycleFontButton", new KeyboardShortcut(),
                "Switches to the next font, at any time, from a controller. Unset by default, since every " +
                "controller button is already in use; set it from Options > Controls (PeglinKeybinds) or here.");

            // Run only once every setting is bound, because the patched menus read Current and
            // Weight.
            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

            // Owns the scene-change fix-up and the hotkeys; outlives any scene.
            var host = new GameObject("PeglinFonts");
            // With these flags and DontDestroyOnLoad, the host isn't saved, isn't shown in the
            // hierarchy and isn't unloaded when the scene changes.
            host.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(host);
            host.AddComponent<FontHost>();
            host.AddComponent<FontHotkey>();

            // This is the first read of Current, so the log shows whatever FontCatalog.Find
            // resolves the configured id to.
            Log.LogInfo($"{Name} {Version} loaded. Font: {Current.DisplayName}, weight {FontWeights.Label(Weight)}. " +
                        $"Change them from Options > Font and Font Weight, or press {CycleFontKey.Value} / {CycleWeightKey.Value} to cycle.");
        }

        /// <summary>Used by the dropdown: keeps one code path for applying a font.</summary>
        internal static void Choose(FontChoice choice)
        {
            if (choice == null)
            {
                return;
            }

            // The setting is written only when the id differs, so choosing the font that is
            // already set does nothing.
            if (FontSetting.Value != choice.Id)
            {
                FontSetting.Value = choice.Id;
            }
        }

        /// <summary>Used by the Options menu's weight row.</summary>
        internal static void ChooseWeight(int weight)
        {
            // The weight row passes its carousel index plus one, so a value of 1 to 5 comes in;
            // clamping first means the comparison and the stored value are the same number.
            var clamped = FontWeights.Clamp(weight);
            if (WeightSetting.Value != clamped)
            {
                WeightSetting.Value = clamped;
            }
        }

        /// <summary>Makes the acceptable-values list on the config line say what the catalog has.</summary>
        private sealed class FontIds : AcceptableValueBase
        {
            public FontIds() : base(typeof(string))
            {
            }

            public override object Clamp(object value)
            {
                // Finding the id and reading it back turns any value into an id from the catalog.
                return FontCatalog.Find(value as string).Id;
            }

            public override bool IsValid(object value)
            {
                var id = value as string;
                // An id must match a catalog id exactly, with the same case; a null or non-string
                // value is rejected.
                return id != null && FontCatalog.All.Any(c => c.Id == id);
            }

            public override string ToDescriptionString()
            {
                return "# Acceptable values: " + string.Join(", ", FontCatalog.All.Select(c => c.Id).ToArray());
            }
        }
    }
}
