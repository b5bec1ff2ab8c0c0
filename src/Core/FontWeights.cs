using System;

namespace PeglinFonts.Core
{
    /// <summary>
    /// The five font weights, 1 (Light) to 5 (Bold), 3 being the font as drawn.
    /// </summary>
    public static class FontWeights
    {
        private const int Min = 1;
        private const int Max = 5;
        private const int Normal = 3;

        /// <summary>
        /// Face dilate per weight step: small, since a large dilate blurs glyph edges and closes
        /// their counters.
        /// </summary>
        private const float Step = 0.12f;

        private static readonly string[] Labels = { "Light", "Semilight", "Normal", "Semibold", "Bold" };

        public static int Clamp(int weight)
        {
            return Math.Max(Min, Math.Min(Max, weight));
        }

        public static string Label(int weight)
        {
            return Labels[Clamp(weight) - Min];
        }

        /// <summary>Legacy text has no dilate, so it can only be bold or not.</summary>
        public static bool IsBold(int weight)
        {
            return Clamp(weight) > Normal;
        }

        /// <summary>The face-dilate offset added to the font's material: negative thins, positive thickens.</summary>
        public static float Delta(int weight)
        {
            return (Clamp(weight) - Normal) * Step;
        }

        /// <summary>
        /// The game's own font is left exactly as the game draws it.
        /// </summary>
        public static bool AppliesTo(FontChoice choice)
        {
            return choice != null && !choice.IsDefault;
        }
    }
}
