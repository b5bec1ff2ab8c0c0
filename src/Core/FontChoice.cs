namespace PeglinFonts.Core
{
    /// <summary>
    /// A font the player can pick.
    /// </summary>
    public sealed class FontChoice
    {
        public FontChoice(string id, string displayName, FontCategory category, string fileName, string[] systemFonts,
                          float scale = 1f, float tracking = 0f)
        {
            // Null becomes an empty array, so the list can always be looped over.
            SystemFonts = systemFonts ?? new string[0];
            Id = id;
            DisplayName = displayName;
            Category = category;
            FileName = fileName;
            Scale = scale;
            Tracking = tracking;
        }

        /// <summary>Used as-is in the config file.</summary>
        public string Id { get; }

        public string DisplayName { get; }

        public FontCategory Category { get; }

        /// <summary>
        /// The font's file name, or <c>null</c> for the game's own font.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Extra glyph scale: 1.0 leaves the size as it is.
        /// </summary>
        public float Scale { get; }

        /// <summary>
        /// Extra spacing between characters: 0 adds none.
        /// </summary>
        public float Tracking { get; }

        /// <summary>
        /// System font names for this choice.
        /// </summary>
        public string[] SystemFonts { get; }

        /// <summary>
        /// Only a null file name makes a choice the game's own font; display name and id play no
        /// part.
        /// </summary>
        public bool IsDefault => FileName == null;
    }
}
