using System;
using System.Collections.Generic;

namespace PeglinFonts.Core
{
    /// <summary>
    /// Every font the player can pick: the game's own, then free fonts under open licences, so they
    /// can ship beside the plug-in.
    /// </summary>
    public static class FontCatalog
    {
        private static readonly FontChoice[] Choices =
        {
            new FontChoice("default", "Default", FontCategory.Game, null, null),
            new FontChoice("inter", "Inter", FontCategory.Sans, "Inter-Regular.ttf", new[] { "Inter" }),
            // Merriweather is drawn large for its size, so it is brought in line with the others.
            new FontChoice("merriweather", "Merriweather", FontCategory.Serif, "Merriweather-Regular.ttf",
                           new[] { "Merriweather" }, scale: 0.9f),
            new FontChoice("jetbrains-mono", "JetBrains Mono", FontCategory.Monospace, "JetBrainsMono-Regular.ttf",
                           new[] { "JetBrains Mono" }),
            // Patrick Hand is drawn small for its size.
            new FontChoice("patrick-hand", "Patrick Hand", FontCategory.Casual, "PatrickHand-Regular.ttf",
                           new[] { "Patrick Hand" }, scale: 1.15f),
            // Atkinson Hyperlegible reads best with a little air between letters.
            new FontChoice("atkinson-hyperlegible", "Atkinson Hyperlegible", FontCategory.Accessible,
                           "AtkinsonHyperlegible-Regular.ttf", new[] { "Atkinson Hyperlegible" }, tracking: 2f),
            // OpenDyslexic's letters are wide, so it is scaled down to keep lines from overflowing.
            new FontChoice("opendyslexic", "OpenDyslexic", FontCategory.Accessible, "OpenDyslexic-Regular.otf",
                           new[] { "OpenDyslexic", "OpenDyslexic3" }, scale: 0.85f)
        };

        /// <summary>The catalog in menu order; the first entry is the game's own font.</summary>
        public static IReadOnlyList<FontChoice> All { get; } = Array.AsReadOnly(Choices);

        private static FontChoice Default => Choices[0];

        /// <summary>
        /// The choice with exactly this id, else the default, so a stale or mistyped setting still
        /// gives a font.
        /// </summary>
        public static FontChoice Find(string id)
        {
            foreach (var choice in Choices)
            {
                if (choice.Id == id)
                {
                    return choice;
                }
            }

            return Default;
        }

        /// <summary>
        /// The choice's place in <see cref="All"/>; an unknown choice gives the default's, so it can
        /// always index a list built from the catalog.
        /// </summary>
        public static int IndexOf(FontChoice choice)
        {
            var index = Array.IndexOf(Choices, choice);
            return index < 0 ? 0 : index;
        }
    }
}
