// Plain stand-in for the translation system: its TMP targets' terms, and a Localize component that puts on the font
// that a text's secondary term names.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class LocalizeTarget_TextMeshPro_UGUI
    {
        public TextMeshProUGUI mTarget;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetFinalTerms(out string primaryTerm, out string secondaryTerm)
        {
            primaryTerm = mTarget.text;
            secondaryTerm = mTarget.font != null ? mTarget.font.name : string.Empty;
        }
    }

    public class LocalizeTarget_TextMeshPro_Label
    {
        public TextMeshPro mTarget;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetFinalTerms(out string primaryTerm, out string secondaryTerm)
        {
            primaryTerm = mTarget.text;
            secondaryTerm = mTarget.font != null ? mTarget.font.name : string.Empty;
        }
    }

    public class Localize : MonoBehaviour
    {
        // The fonts that a translation can name.
        public List<TMP_FontAsset> Fonts = new();

        private void OnEnable() => OnLocalize();

        /// <summary>
        /// Unlike I2's Localize, this never looks up a translation. The secondary term, here the
        /// font's own name, is matched straight against Fonts, and the text itself is left alone.
        /// </summary>
        public void OnLocalize()
        {
            var text = GetComponent<TMP_Text>();
            string secondary = null;
            if (text is TextMeshProUGUI ugui) new LocalizeTarget_TextMeshPro_UGUI { mTarget = ugui }.GetFinalTerms(out _, out secondary);
            else if (text is TextMeshPro world) new LocalizeTarget_TextMeshPro_Label { mTarget = world }.GetFinalTerms(out _, out secondary);
            if (string.IsNullOrEmpty(secondary)) return;
            var font = Fonts.FirstOrDefault(f => f != null && f.name == secondary);
            if (font == null) Debug.LogWarning($"Localize: no font named '{secondary}' for {name}");
            else if (text.font != font) text.font = font;
        }
    }
}
