using System.Linq;
using HarmonyLib;
using PeglinFonts.Core;
using PeglinUI.SettingsMenu.Options;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinFonts
{
    /// <summary>
    /// Adds the font row to Options > General: a copy of the Delete Save Data button, turned into a
    /// selector of its own, followed by the font weight row.
    /// </summary>
    [HarmonyPatch(typeof(PeglinUI.SettingsMenu.OptionsMenu), "OnEnable")]
    internal static class OptionsMenuPatch
    {
        /// <summary>Fixed name, so lookups can find the row.</summary>
        public const string RowName = "PeglinFonts_FontRow";

        /// <summary>
        /// Fixed name, so the weight row is found again instead of being added twice.
        /// </summary>
        public const string WeightRowName = "PeglinFonts_FontWeightRow";

        /// <summary>
        /// Must match the name PeglinKeybinds gives its row, or the font row's placement and
        /// first-selectable choice ignore that row.
        /// </summary>
        public const string ControlsRowName = "PeglinKeybinds_ControlsRow";

        /// <summary>
        /// Runs after PeglinKeybinds, so its Controls row (when installed) is already in the list.
        /// </summary>
        [HarmonyAfter(Plugin.KeybindsGuid)]
        private static void Prefix(PeglinUI.SettingsMenu.OptionsMenu __instance)
        {
            // A throw out of this prefix would stop the menu's own OnEnable as well, so every
            // failure is logged and the menu opens without the rows.
            try
            {
                if (FontDropdown.Current == null)
                {
                    FontDropdown.Resume();
                }

                var row = FindOrAddRow(__instance);
                if (row == null)
                {
                    // No weight row either, since it is placed and linked relative to the font
                    // row.
                    return;
                }

                var weightRow = FindOrAddWeightRow(__instance, row);
                // Runs on every OnEnable, even when both rows already exist, so order and
                // navigation are set again each time the menu opens.
                Place(row, weightRow);
                UpdateLabel(row);
                if (weightRow != null)
                {
                    var weight = weightRow.GetComponent<FontWeightRow>();
                    if (weight != null)
                    {
                        weight.Show();
                    }
                }

                // Without the Controls row, the font row is the menu's first selectable.
                if (row.parent.Find(ControlsRowName) == null)
                {
                    __instance.firstSelectable = row.gameObject;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Couldn't add the Font row to the Options menu: {ex}");
            }
        }

        /// <summary>Called when the font changes, so the row's label can follow.</summary>
        public static void UpdateAllLabels()
        {
            // This also returns menus outside any loaded scene; Contents returns null for those,
            // so they are skipped.
            foreach (var menu in Resources.FindObjectsOfTypeAll<PeglinUI.SettingsMenu.OptionsMenu>())
            {
                var contents = Contents(menu);
                var row = contents != null ? contents.Find(RowName) : null;
                if (row != null)
                {
                    UpdateLabel(row);
                }

                var weightRow = contents != null ? contents.Find(WeightRowName) : null;
                var weight = weightRow != null ? weightRow.GetComponent<FontWeightRow>() : null;
                if (weight != null)
                {
                    weight.Show();
                }
            }
        }

        /// <summary>
        /// The menu's list - the parent of its Delete Save Data row - for menus in a loaded scene only.
        /// </summary>
        private static Transform Contents(PeglinUI.SettingsMenu.OptionsMenu menu)
        {
            if (menu == null || !menu.gameObject.scene.IsValid() || menu.deleteButtonSelectable == null)
            {
                return null;
            }

            return menu.deleteButtonSelectable.transform.parent;
        }

        public static void UpdateLabel(Transform row)
        {
            // The first button's text is the value shown, not the "Font" label set when the row
            // was built.
            var button = row != null ? row.GetComponentInChildren<Button>(true) : null;
            var text = button != null ? button.GetComponentInChildren<TMPro.TMP_Text>(true) : null;
            if (text != null)
            {
                text.text = Plugin.Current.DisplayName;
            }
        }

        private static Transform FindOrAddRow(PeglinUI.SettingsMenu.OptionsMenu menu)
        {
            Selectable anchor = menu.deleteButtonSelectable;
            if (anchor == null || anchor.transform.parent == null)
            {
                Plugin.Log.LogWarning("Options menu layout not recognised (no Delete Save Data row); the Font row wasn't added.");
                return null;
            }

            Transform contents = anchor.transform.parent;
            var existing = contents.Find(RowName);
            if (existing != null)
            {
                return existing;
            }

            // Built in an inactive holder and only parented into the list, fully built, at the end.
            var holder = new GameObject("PeglinFonts_Holder");
            // The holder is inactive, so the copy stays inactive in the hierarchy while it is
            // stripped and rewired, even after its own SetActive(true).
            holder.SetActive(false);
            var row = Object.Instantiate(anchor.gameObject, holder.transform, false);
            row.name = RowName;
            // Removed before the row ever becomes active, so a localizer can't overwrite the
            // "Font" label.
            UiCopy.RemoveScripts(row, "Localize", "EventTrigger");
            row.SetActive(true);

            var button = row.GetComponentInChildren<Button>(true);
            if (button == null)
            {
                Object.Destroy(holder);
                Plugin.Log.LogWarning("Options menu's Delete Save Data row has no button; the Font row wasn't added.");
                return null;
            }

            // A new event rather than removing listeners, so the Delete Save Data handlers copied
            // with the button, persistent ones included, are all gone.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => FontDropdown.Open(menu, row.transform, button));

            // Recoloured to the menus' tan.
            if (button.TryGetComponent<Image>(out var image))
            {
                image.color = UiCopy.Tan;
            }

            foreach (var text in row.GetComponentsInChildren<TMPro.TMP_Text>(true))
            {
                // Texts under the button show the font's name; every other text in the row is the
                // label.
                if (!text.transform.IsChildOf(button.transform))
                {
                    text.text = "Font";
                }
            }
            UiCopy.AddDropdownArrow(button);

            // Parenting into the active list is what first activates the row.
            row.transform.SetParent(contents, false);
            Object.Destroy(holder);
            return row.transform;
        }

        /// <summary>
        /// The weight row: a copy of the Vignette Intensity carousel row, driven to show the font weight.
        /// </summary>
        private static Transform FindOrAddWeightRow(PeglinUI.SettingsMenu.OptionsMenu menu, Transform fontRow)
        {
            var contents = fontRow.parent;
            var existing = contents.Find(WeightRowName);
            if (existing != null)
            {
                return existing;
            }

            var source = menu.VignetteIntensity;
            if (source == null)
            {
                Plugin.Log.LogWarning("Options menu layout not recognised (no Vignette Intensity carousel); the Font Weight row wasn't added.");
                return null;
            }

            var holder = new GameObject("PeglinFonts_WeightHolder");
            holder.SetActive(false);
            var row = Object.Instantiate(source.gameObject, holder.transform, false);
            row.name = WeightRowName;
            UiCopy.RemoveScripts(row, "Localize");   // like ours: not a localization key

            var carousel = row.GetComponentInChildren<CarouselOptionsInt>(true);
            if (carousel == null)
            {
                Object.Destroy(holder);
                Plugin.Log.LogWarning("Options menu's Vignette Intensity row has no carousel; the Font Weight row wasn't added.");
                return null;
            }

            // Set up while still inactive, so the labels and the action are in place before the
            // carousel first runs.
            row.AddComponent<FontWeightRow>().Initialize(carousel);
            row.transform.SetParent(contents, false);
            // Activated only after being parented.
            row.SetActive(true);
            Object.Destroy(holder);
            return row.transform;
        }

        /// <summary>
        /// Moves the font row to its place in the list, the weight row right after it, and links their
        /// navigation.
        /// </summary>
        private static void Place(Transform row, Transform weightRow)
        {
            var contents = row.parent;
            // The index is worked out as if neither new row were in the list, as (name, has a
            // Selectable) pairs.
            var existingSelectables = contents
                .Cast<Transform>()
                .Where(child => child != row && child != weightRow)
                .Select(child =>
                    (
                        child.name,
                        child.GetComponent<Selectable>() != null
                    ))
                .ToList();
            var fontIndex = MenuLayout.FontRowIndex(existingSelectables, ControlsRowName);
            if (row.GetSiblingIndex() != fontIndex)
            {
                row.SetSiblingIndex(fontIndex);
            }

            if (weightRow != null)
            {
                // Read after the font row has moved, so the weight row always ends up directly
                // below it.
                var weightIndex = row.GetSiblingIndex() + 1;
                if (weightRow.GetSiblingIndex() != weightIndex)
                {
                    weightRow.SetSiblingIndex(weightIndex);
                }
            }

            LinkNavigation(row, weightRow, contents);
        }

        /// <summary>
        /// Wires the new rows into the list's navigation: the weight row (where there is one) goes
        /// directly under the font row, so moving down out of the font row lands on it.
        /// </summary>
        private static void LinkNavigation(Transform row, Transform weightRow, Transform contents)
        {
            var rowSelect = row.GetComponent<Selectable>();
            if (rowSelect == null)
            {
                return;
            }

            var weightSelect = weightRow != null ? weightRow.GetComponent<Selectable>() : null;
            var above = Neighbour(contents, row.GetSiblingIndex(), -1);
            // Down is searched from past the weight row when there is one, so it isn't found as
            // its own neighbour.
            var after = weightRow != null ? weightRow.GetSiblingIndex() : row.GetSiblingIndex();
            var below = Neighbour(contents, after, 1);
            // Index -1 and childCount start the scan at each end, giving the first and last active
            // selectables.
            var first = Neighbour(contents, -1, 1);
            var last = Neighbour(contents, contents.childCount, -1);

            var up = above;
            if (up == null && below != null)
            {
                // Nothing above: Up goes where the row below used to point, unless that is one of
                // the new rows, linked there when the menu was last opened.
                var belowUp = below.navigation.selectOnUp;
                if (below.navigation.mode == Navigation.Mode.Explicit && belowUp != null && belowUp != rowSelect && belowUp != weightSelect)
                {
                    up = belowUp;
                }
            }
            // Still nothing: Up wraps round to the last selectable in the list.
            if (up == null && last != null && last != rowSelect)
            {
                up = last;
            }

            rowSelect.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = up,
                selectOnDown = weightSelect != null ? weightSelect : below,
            };

            if (weightSelect != null)
            {
                // Down goes to the next row, or else wraps to the first, never back to the weight
                // row itself.
                var afterThat = below != null ? below : (first != null && first != weightSelect ? first : null);
                weightSelect.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = rowSelect,
                    selectOnDown = afterThat,
                };
            }

            // The neighbours point back at the new rows.
            if (above != null)
            {
                var n = above.navigation;
                // Only explicit navigation is rewritten; rows on automatic modes are left to find
                // their neighbours themselves.
                if (n.mode == Navigation.Mode.Explicit)
                {
                    n.selectOnDown = rowSelect;
                    above.navigation = n;
                }
            }
            if (below != null)
            {
                var n = below.navigation;
                if (n.mode == Navigation.Mode.Explicit)
                {
                    n.selectOnUp = weightSelect != null ? weightSelect : rowSelect;
                    below.navigation = n;
                }
            }

            // At the top of the list: whatever further down pointed Down at the row below now points
            // at the font row instead.
            if (above == null && below != null)
            {
                for (int i = below.transform.GetSiblingIndex() + 1; i < contents.childCount; i++)
                {
                    var next = contents.GetChild(i).GetComponent<Selectable>();
                    if (next == null)
                    {
                        continue;
                    }
                    var n = next.navigation;
                    if (n.mode == Navigation.Mode.Explicit && n.selectOnDown == below)
                    {
                        n.selectOnDown = rowSelect;
                        next.navigation = n;
                    }
                }
            }
        }

        /// <summary>The nearest active selectable, scanning from <paramref name="index"/>.</summary>
        private static Selectable Neighbour(Transform contents, int index, int direction)
        {
            // The start index itself is never checked, only those past it in the given direction.
            for (int i = index + direction; i >= 0 && i < contents.childCount; i += direction)
            {
                var candidate = contents.GetChild(i).GetComponent<Selectable>();
                // Rows that are themselves inactive are skipped.
                if (candidate != null && candidate.gameObject.activeSelf)
                {
                    return candidate;
                }
            }

            return null;
        }
    }

    [HarmonyPatch(typeof(PeglinUI.SettingsMenu.OptionsMenu), "Update")]
    internal static class OptionsMenuUpdatePatch
    {
        /// <summary>
        /// The Options menu doesn't read its own keys while the font dropdown is open.
        /// </summary>
        private static bool Prefix()
        {
            // Returning false skips the menu's own Update for this frame.
            return !FontDropdown.BlocksGameMenus;
        }
    }

    [HarmonyPatch(typeof(PauseMenu), "Update")]
    internal static class PauseMenuUpdatePatch
    {
        /// <summary>
        /// The pause menu doesn't react to keys while the font dropdown is open.
        /// </summary>
        private static bool Prefix()
        {
            return !FontDropdown.BlocksGameMenus;
        }
    }
}
