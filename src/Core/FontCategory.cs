namespace PeglinFonts.Core
{
    /// <summary>
    /// The kind of a font, so the list can offer one of each.
    /// </summary>
    public enum FontCategory
    {
        /// <summary>The game's own font.</summary>
        Game,
        Sans,
        Serif,
        Monospace,
        /// <summary>Handwritten and casual faces.</summary>
        Casual,
        /// <summary>Faces made to be easier to read, e.g. with dyslexia or low vision.</summary>
        Accessible
    }
}
