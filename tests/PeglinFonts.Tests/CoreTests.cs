/*
 * Checks the engine-free rules in PeglinFonts.Core by calling their static methods directly and
 * comparing plain values. MenuLayout supplies where the font row goes, how the highlight moves
 * through a column-first grid and how far to scroll a span into view. FontCatalog and FontWeights
 * supply the font lookups and the weight range, with its labels and dilation steps.
 */
using System.Collections.Generic;
using System.Linq;
using PeglinFonts.Core;
using Xunit;

namespace PeglinFonts.Tests;

// The engine-free rules that the menu rows, the font list and the settings rest on.
public class CoreTests
{
    [Fact]
    public void FontRowIndex_GoesAfterTheControlsRow_ElseAtTheFirstSelectable()
    {
        // Rows are (name, selectable) pairs. With no "Controls" row, the index is 1, the first
        // selectable row.
        var rows = new List<(string, bool)> { ("Header", false), ("Vignette", true), ("Delete", true) };
        Assert.Equal(1, MenuLayout.FontRowIndex(rows, "Controls"));
        // Once "Controls" sits at index 2, the expected index becomes 3, the slot just after it.
        rows.Insert(2, ("Controls", true));
        Assert.Equal(3, MenuLayout.FontRowIndex(rows, "Controls"));
        // A list with no selectable row still yields 1, just below the unselectable header.
        Assert.Equal(1, MenuLayout.FontRowIndex(new List<(string, bool)> { ("Header", false) }, "Controls"));
    }

    [Fact]
    public void Move_ReachesEveryItemAndWraps_InAColumnFirstGrid()
    {
        foreach (int count in new[] { 7, 23 })
        {
            int columns = MenuLayout.Columns(count);
            // This is the ceiling of count / columns: 23 items in 3 columns gives (23 + 2) / 3 = 8
            // rows.
            int rows = (count + columns - 1) / columns;
            // Columns must pick enough columns that no column is taller than 10.
            Assert.True(rows <= 10);
            var reached = new HashSet<int>();
            // Stepping down from 0 count times must visit every index exactly once, so moving down
            // off a column's foot continues into the next column.
            for (int i = 0, step = 0; step < count; step++, i = MenuLayout.Move(i, 0, 1, count, columns)) reached.Add(i);
            Assert.Equal(count, reached.Count);
            Assert.Equal(0, MenuLayout.Move(count - 1, 0, 1, count, columns));
            Assert.Equal(count - 1, MenuLayout.Move(0, 0, -1, count, columns));
            for (int i = 0; i < count; i++)
            {
                int right = MenuLayout.Move(i, 1, 0, count, columns);
                Assert.InRange(right, 0, count - 1);
                // In column-first order an index is column * rows + row, so a sideways move must
                // keep i % rows.
                Assert.Equal(i % rows, right % rows);
            }
        }
        // 23 items in 3 columns of 8: the last column is one short, so a move into its gap wraps to the first.
        Assert.Equal(8, MenuLayout.Move(0, 1, 0, 23, 3));
        // Index 15 is row 7 of column 1. Row 7 of column 2 would be 23, which is past the end, so
        // the move wraps to column 0, giving 7.
        Assert.Equal(7, MenuLayout.Move(15, 1, 0, 23, 3));
        // Moving left from column 0 wraps to column 2: 2 * 8 + 4 = 20.
        Assert.Equal(20, MenuLayout.Move(4, -1, 0, 23, 3));
    }

    [Fact]
    public void ShiftInto_BringsASpanOnScreen_AndKeepsTheChosenEdgeWhenItCantFit()
    {
        // The first two arguments are the span's edges and the next two the visible range. The
        // result is the shift to apply, and it is 0 when the span already fits.
        Assert.Equal(0f, MenuLayout.ShiftInto(10f, 20f, 0f, 100f, true));
        Assert.Equal(5f, MenuLayout.ShiftInto(-5f, 20f, 0f, 100f, false));
        Assert.Equal(-10f, MenuLayout.ShiftInto(90f, 110f, 0f, 100f, false));
        // A 150-long span can't fit in 100. With true, the shift of -50 puts its end on 100; with
        // false, the shift of 20 puts its start on 0.
        Assert.Equal(-50f, MenuLayout.ShiftInto(0f, 150f, 0f, 100f, true));
        Assert.Equal(20f, MenuLayout.ShiftInto(-20f, 150f, 0f, 100f, false));
    }

    [Fact]
    public void Catalog_FindsExactIdsOrTheDefault_AndWeightsStayInRange()
    {
        Assert.Equal("default", FontCatalog.All[0].Id);
        // The ids are lower case ("inter" elsewhere), so "Inter" has no exact match and Find falls
        // back to entry 0, as it does for null.
        Assert.Same(FontCatalog.All[0], FontCatalog.Find("Inter"));
        Assert.Same(FontCatalog.All[0], FontCatalog.Find(null));
        Assert.Same(FontCatalog.All[1], FontCatalog.Find(FontCatalog.All[1].Id));
        // IndexOf must be the inverse of indexing All for every entry.
        Assert.All(FontCatalog.All, c => Assert.Equal(c, FontCatalog.All[FontCatalog.IndexOf(c)]));
        Assert.Contains(FontCatalog.All, c => c.Scale != 1f);
        Assert.Contains(FontCatalog.All, c => c.Tracking != 0f);

        // Weights are clamped into 1..5: -2 becomes 1 and 9 becomes 5.
        Assert.Equal(new[] { 1, 1, 3, 5, 5 }, new[] { -2, 1, 3, 5, 9 }.Select(FontWeights.Clamp));
        Assert.Equal(new[] { false, false, false, true, true }, Enumerable.Range(1, 5).Select(FontWeights.IsBold));
        // Weight 3 is the neutral weight with no dilation, and Delta rises with the weight on both
        // sides.
        Assert.Equal(0f, FontWeights.Delta(3));
        Assert.True(FontWeights.Delta(1) < FontWeights.Delta(2) && FontWeights.Delta(4) < FontWeights.Delta(5));
        Assert.Equal("Semilight", FontWeights.Label(2));
        // The weight has no effect on the game's own font, entry 0.
        Assert.False(FontWeights.AppliesTo(FontCatalog.All[0]));
    }
}
