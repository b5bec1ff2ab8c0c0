using HarmonyLib;
using PeglinFonts.Core;
using PeglinUI.SettingsMenu.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinFonts
{
    /// <summary>
    /// A carousel in the Options menu for the font weight, cloned from the game's own Vignette Intensity
    /// row - arrows, animations, the lot.
    ///
    /// It shows exactly the five weights, as untranslated labels.
    /// </summary>
    internal class FontWeightRow : MonoBehaviour
    {
        private CarouselOptionsInt _carousel;
        private TMP_Text _optionText;
        private Button _leftArrow;
        private Button _rightArrow;
        private CanvasGroup _group;
        private Selectable _selectable;

        public void Initialize(CarouselOptionsInt carousel)
        {
            _carousel = carousel;
            // The carousel's fields are private, so they are read by name. If a field isn't found,
            // the value comes back null, and every use below checks for null.
            _optionText = Traverse.Create(carousel).Field("_optionText").GetValue<TMP_Text>();
            _leftArrow = Traverse.Create(carousel).Field("_leftArrow").GetValue<Button>();
            _rightArrow = Traverse.Create(carousel).Field("_rightArrow").GetValue<Button>();

            if (_optionText == null)
            {
                Plugin.Log.LogWarning("The game's carousel row is laid out differently than expected; the Font Weight row may not show its value.");
            }

            // Carousel index i shows weight i + 1, so indexes 0 to 4 are weights 1 to 5.
            var items = new CarouselTextItem[5];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new CarouselTextItem { item = FontWeights.Label(i + 1), isTranslatable = false };
            }

            carousel.textItems = items;
            // Assigned rather than added to, so Apply is the only handler on the action, whatever
            // the copy carried.
            carousel.changeSettingAction = Apply;

            foreach (var text in GetComponentsInChildren<TMP_Text>(true))
            {
                if (!IsCarouselText(text))
                {
                    text.text = "Font Weight";
                }
            }

            _group = gameObject.GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();
            _selectable = gameObject.GetComponent<Selectable>();
        }

        public void Show()
        {
            var current = Plugin.Current;
            var applies = FontWeights.AppliesTo(current);

            SetArrows(applies);

            if (_selectable != null)
            {
                _selectable.interactable = applies;
            }

            if (_carousel != null)
            {
                if (!applies)
                {
                    // For a font the weight doesn't apply to, the carousel is switched off and its
                    // value replaced by "N/A" instead of a weight.
                    _carousel.enabled = false;
                    if (_optionText != null) { _optionText.text = "N/A"; }
                }
                else
                {
                    _carousel.enabled = true;
                    // Weight back to a carousel index: weight 3 shows index 2.
                    _carousel.ShowOption(FontWeights.Clamp(Plugin.Weight) - 1);
                }
            }

            if (_group != null)
            {
                _group.alpha = applies ? 1f : 0.5f;
            }
        }

        private void Apply(int index)
        {
            // Carousel index to weight: index 2 chooses weight 3.
            Plugin.ChooseWeight(index + 1);
        }

        private void SetArrows(bool on)
        {
            foreach (var arrow in new[] { _leftArrow, _rightArrow })
            {
                if (arrow != null)
                {
                    arrow.interactable = on;
                }
            }
        }

        /// <summary>
        /// Whether this text belongs to the carousel - the value it shows, or one of its two arrows - and so
        /// is left as the game wrote it. Everything else in the row is this setting's own label.
        /// </summary>
        private bool IsCarouselText(TMP_Text text)
        {
            return IsUnder(text.transform, _optionText != null ? _optionText.transform : null)
                || IsUnder(text.transform, _leftArrow != null ? _leftArrow.transform : null)
                || IsUnder(text.transform, _rightArrow != null ? _rightArrow.transform : null);
        }

        private static bool IsUnder(Transform child, Transform parent)
        {
            // A text on the carousel's own object counts as well as one below it.
            return parent != null && (child == parent || child.IsChildOf(parent));
        }
    }
}
