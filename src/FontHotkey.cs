using PeglinFonts.Core;
using UnityEngine;

namespace PeglinFonts;

// The hotkeys that cycle the font and the weight at any time, and the short message that names the new one.
internal class FontHotkey : MonoBehaviour
{
    // Unscaled seconds, so the message also shows and goes while the game is paused.
    private const float MessageSeconds = 2f;

    private string _message;
    private float _messageUntil;

    private void Update()
    {
        if (Plugin.CycleFontKey.Value.IsDown() || Plugin.ControllerCycleFontButton.Value.IsDown())
        {
            var all = FontCatalog.All;
            var next = all[(FontCatalog.IndexOf(Plugin.Current) + 1) % all.Count];
            Plugin.Choose(next);
            Show(next.DisplayName);
        }
        if (Plugin.CycleWeightKey.Value.IsDown())
        {
            // 5 wraps round to 1.
            Plugin.ChooseWeight(Plugin.Weight % 5 + 1);
            Show(FontWeights.Label(Plugin.Weight));
        }
    }

    private void Show(string message)
    {
        _message = message;
        _messageUntil = Time.unscaledTime + MessageSeconds;
    }

    private void OnGUI()
    {
        if (_message != null && Time.unscaledTime < _messageUntil)
        {
            GUI.Label(new Rect((Screen.width - 400f) / 2f, 20f, 400f, 40f), _message);
        }
    }
}
