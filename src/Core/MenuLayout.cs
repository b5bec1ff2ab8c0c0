using System;
using System.Collections.Generic;

namespace PeglinFonts.Core
{
    /// <summary>
    /// Where the plug-in's rows and list go in the Options menu, worked out without the engine.
    /// </summary>
    public static class MenuLayout
    {
        /// <summary>
        /// The most items a column of the font list holds: ten rows of 34-unit cells fit the menu's
        /// screen with room for the panel's padding.
        /// </summary>
        private const int MaxRowsPerColumn = 10;

        /// <summary>
        /// The font row goes first among the settings, but after the Controls row, which the game
        /// keeps at the top.
        /// </summary>
        public static int FontRowIndex(IReadOnlyList<(string Name, bool HasSelectable)> rows, string controlsRowName)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].Name == controlsRowName)
                {
                    return i + 1;
                }
            }

            // Headers and spacers come before the first setting, so the row goes below them.
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].HasSelectable)
                {
                    return i;
                }
            }

            return rows.Count;
        }

        public static int Columns(int count)
        {
            return Math.Max(1, (count + MaxRowsPerColumn - 1) / MaxRowsPerColumn);
        }

        /// <summary>
        /// The item reached from <paramref name="index"/> in a grid filled down each column first.
        /// Up and down follow the list order, so every item can be reached; left and right keep the
        /// row, skipping columns too short to have it (the first column always has it).
        /// </summary>
        public static int Move(int index, int dx, int dy, int count, int columns)
        {
            int rows = (count + columns - 1) / columns;
            index = Wrap(index + dy, count);
            if (dx == 0)
            {
                return index;
            }

            int row = index % rows;
            int column = Wrap(index / rows + dx, columns);
            while (column * rows + row >= count)
            {
                column = Wrap(column + Math.Sign(dx), columns);
            }

            return column * rows + row;
        }

        /// <summary>
        /// How far to move [min, max] so it lies inside [lo, hi]. A span too large to fit keeps the
        /// edge that matters: the high one for <paramref name="keepHigh"/>, else the low one.
        /// </summary>
        public static float ShiftInto(float min, float max, float lo, float hi, bool keepHigh)
        {
            if (max - min > hi - lo)
            {
                return keepHigh ? hi - max : lo - min;
            }

            if (min < lo)
            {
                return lo - min;
            }

            return max > hi ? hi - max : 0f;
        }

        private static int Wrap(int value, int count)
        {
            return ((value % count) + count) % count;
        }
    }
}
