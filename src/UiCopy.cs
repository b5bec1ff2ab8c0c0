using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinFonts
{
    /// <summary>
    /// Helpers for copying the game's own UI: colours, stripping scripts from a copy, and a dropdown
    /// arrow for buttons.
    /// </summary>
    internal static class UiCopy
    {
        /// <summary>The menus' green.</summary>
        public static readonly Color Green = new Color(0.435f, 0.612f, 0.275f, 1f);

        /// <summary>The tan of the menus' buttons.</summary>
        public static readonly Color Tan = new Color(0.72f, 0.66f, 0.55f, 1f);

        public static readonly Color Frame = new Color(0.27f, 0.18f, 0.13f, 0.97f);
        public static readonly Color Highlight = new Color(1f, 0.93f, 0.55f, 1f);

        /// <summary>Name of the arrow object, so a button never gets a second one.</summary>
        public const string ArrowName = "PeglinFonts_Arrow";

        /// <summary>
        /// Built once and shared by every arrow.
        /// </summary>
        private static Sprite _arrow;

        /// <summary>Removes scripts that would reformat or relocalize the copy; keep the visuals and clicks.</summary>
        public static void RemoveScripts(GameObject root, params string[] typeNames)
        {
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Matched on the bare type name, so a script of that name from any namespace is
                // removed.
                if (mb != null && typeNames.Contains(mb.GetType().Name))
                {
                    // Immediate, so the scripts are gone before the copy is first activated;
                    // Destroy would wait until the end of the frame.
                    UnityEngine.Object.DestroyImmediate(mb);
                }
            }
        }

        /// <summary>A small triangle at the right end of the button.</summary>
        public static void AddDropdownArrow(Button button)
        {
            // A button that already has an arrow is left as it is, so calling this again is
            // harmless.
            if (button.transform.Find(ArrowName) != null)
            {
                return;
            }

            var arrow = new GameObject(ArrowName, typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)arrow.transform;
            rect.SetParent(button.transform, false);
            // Pinned to the button's right middle: 14 by 8 units, 8 units in from the right edge.
            rect.anchorMin = new Vector2(1f, 0.5f);
            rect.anchorMax = new Vector2(1f, 0.5f);
            rect.pivot = new Vector2(1f, 0.5f);
            rect.sizeDelta = new Vector2(14f, 8f);
            rect.anchoredPosition = new Vector2(-8f, 0f);

            var image = arrow.GetComponent<Image>();
            image.sprite = ArrowSprite();
            image.color = new Color(0.20f, 0.13f, 0.10f, 1f);
            image.raycastTarget = false;
        }

        private static Sprite ArrowSprite()
        {
            if (_arrow != null)
            {
                return _arrow;
            }

            // Pointing down.
            var tex = new Texture2D(7, 4, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp };
            tex.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 7; x++)
                {
                    // Row y keeps pixels within y of the centre column: y = 0 lights only x = 3, y
                    // = 3 lights all 7. Row 0 is the bottom, so the tip points down.
                    bool on = Mathf.Abs(x - 3) <= y;
                    tex.SetPixel(x, y, on ? Color.white : Color.clear);
                }
            }
            tex.Apply();
            _arrow = Sprite.Create(tex, new Rect(0, 0, 7, 4), new Vector2(0.5f, 0.5f), 100f);
            _arrow.hideFlags = HideFlags.HideAndDontSave;
            return _arrow;
        }
    }
}
