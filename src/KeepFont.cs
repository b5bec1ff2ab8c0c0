using UnityEngine;

namespace PeglinFonts;

// Marks a hierarchy whose texts keep the fonts they were given, such as the font list's previews.
internal class KeepFont : MonoBehaviour
{
}
