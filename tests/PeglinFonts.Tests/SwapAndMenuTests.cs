/*
 * Checks narrower rules of the font swap, the Options menu rows, the font list and font loading,
 * again through PluginTest's helpers. FontSwapperTests change a text behind the plug-in's back and
 * check that its record of the game's original is updated or ignored as the rules say.
 * OptionsMenuPatchTests reopen the menu and add a Controls row to test row placement and
 * navigation links. FontDropdownTests check how the list holds input away from the game's menus,
 * and FontLibraryTests remove a font file to exercise the fallback.
 */
using System.IO;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace PeglinFonts.Tests;

// The rules that the font swap keeps when the game changes a text under it.
public class FontSwapperTests : PluginTest
{
    [Fact]
    public void GameFontSetAfterTheSwap_BecomesTheTextsNewOriginal()
    {
        Start();
        Set("Font", "inter");
        var score = Tmp("Canvas/Score");

        // The game reassigns its sans font after the swap; the setter result shows it is swapped
        // again at once.
        score.font = Game.SansFont;
        Assert.Equal("Inter (GameSans SDF)", score.font.name);
        Set("Font", "default");
        // That reassigned font is recorded as the text's original, so Default restores it.
        Assert.Same(Game.SansFont, score.font);
        Assert.Same(Game.SansFont.material, score.fontSharedMaterial);
    }

    [Fact]
    public void GameMaterial_BecomesTheOriginOnlyWhenItFitsTheFont()
    {
        Start();
        Set("Font", "inter");
        var title = Tmp("Canvas/Title");

        // A material copied from the game's sans material fits the font, so it becomes the origin,
        // and its copy carries its new name.
        title.fontSharedMaterial = new Material(Game.SansFont.material) { name = "GameSans Outline" };
        Assert.Equal("GameSans Outline (Inter (GameSans SDF))", title.fontSharedMaterial.name);
        // The pixel material belongs to another font, so the sans font's own material is used as
        // the origin instead.
        title.fontSharedMaterial = Game.PixelFont.material;
        Assert.Equal("GameSans SDF Material (Inter (GameSans SDF))", title.fontSharedMaterial.name);
    }

    [Fact]
    public void TextUnderKeepFont_IsLeftAlone()
    {
        Start();
        // A KeepFont component on an ancestor exempts the text beneath it from the swap.
        var keep = new GameObject("Previews", typeof(KeepFont));
        var text = new GameObject("Preview", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        text.transform.SetParent(keep.transform, false);
        text.font = Game.PixelFont;

        Set("Font", "inter");
        Assert.Same(Game.PixelFont, text.font);
    }

    [Fact]
    public void LegacyStyleSetByTheGame_IsKeptUnlessOurBoldIsOn()
    {
        Start();
        Set("Font", "inter");
        var legacy = Get<Text>("Canvas/LegacyLabel");

        legacy.fontStyle = FontStyle.Normal;
        Set("FontWeight", "5");
        // The italic is set while bold is on, so it is not recorded; dropping to weight 3 brings
        // back the Normal set before bold.
        legacy.fontStyle = FontStyle.Italic;
        Set("FontWeight", "3");
        Assert.Equal(FontStyle.Normal, legacy.fontStyle);

        // The weight doesn't apply to the game's own font, so a bold weight keeps the game's style there.
        Set("Font", "default");
        Set("FontWeight", "5");
        legacy.fontStyle = FontStyle.Italic;
        legacy.text = "Changed";
        // Changing the text must not reapply a style, since no bold is in force on the default
        // font.
        Assert.Equal(FontStyle.Italic, legacy.fontStyle);
    }
}

// Where the Options menu's new rows go and how they are linked.
public class OptionsMenuPatchTests : PluginTest
{
    [Fact]
    public void OpeningTheMenuAgain_AddsNoSecondRow_AndUpFromTheTopStillWraps()
    {
        Start();
        var menu = OpenOptions();
        // The first open adds the rows, and this count is the baseline.
        int rows = Contents(menu).childCount;
        menu.gameObject.SetActive(false);
        OpenOptions();

        // Reopening adds nothing: the child count and the single font row stay the same.
        Assert.Equal(rows, Contents(menu).childCount);
        Assert.Single(Contents(menu).Cast<Transform>(), t => t.name == OptionsMenuPatch.RowName);
        Assert.Equal("DeleteSaveData", Contents(menu).Find(OptionsMenuPatch.RowName).GetComponent<Selectable>().navigation.selectOnUp.name);
    }

    [Fact]
    public void WithAControlsRow_TheFontRowGoesAfterIt_LeavesFirstSelectable_AndTheNeighboursPointBack()
    {
        Start();
        var menu = Get<PeglinUI.SettingsMenu.OptionsMenu>("Canvas/OptionsMenu");
        var controls = new GameObject(OptionsMenuPatch.ControlsRowName, typeof(RectTransform)).AddComponent<Selectable>();
        controls.transform.SetParent(Contents(menu), false);
        controls.transform.SetSiblingIndex(1);
        // Explicit navigation lets the test read the link the patch writes into the Controls row.
        controls.navigation = new Navigation { mode = Navigation.Mode.Explicit };
        var firstSelectable = menu.firstSelectable;

        OpenOptions();
        var row = Contents(menu).Find(OptionsMenuPatch.RowName);
        var weightRow = Contents(menu).Find(OptionsMenuPatch.WeightRowName);
        // The font row goes right after the Controls row at 2, with the weight row after it at 3.
        Assert.Equal(2, row.GetSiblingIndex());
        Assert.Equal(3, weightRow.GetSiblingIndex());
        // The menu's first selectable stays as it was, since the font row no longer comes first.
        Assert.Same(firstSelectable, menu.firstSelectable);
        Assert.Same(row.GetComponent<Selectable>(), controls.navigation.selectOnDown);
        // The row below points back up to the weight row, the last of the two new rows.
        Assert.Same(weightRow.GetComponent<Selectable>(), menu.VignetteIntensity.GetComponent<Selectable>().navigation.selectOnUp);
    }
}

// The font list's hold on the game's menus.
public class FontDropdownTests : PluginTest
{
    [Fact]
    public void ASecondOpenIsRefused_TheFrameTakesClicks_AndTheBackdropCloses()
    {
        Start();
        var menu = OpenOptions();
        Click("PeglinFonts_FontRow/Button");
        var first = FontDropdown.Current;

        var row = Contents(menu).Find(OptionsMenuPatch.RowName);
        // A second Open while one list is open is refused, leaving the same list and a single
        // dropdown object.
        FontDropdown.Open(menu, row, row.GetComponentInChildren<Button>());
        Assert.Same(first, FontDropdown.Current);
        Assert.Single(menu.transform.Cast<Transform>(), t => t.name == "PeglinFonts_Dropdown");

        // Clicks on the list's frame are taken by it and don't close it; a click on the backdrop
        // does.
        Click("PeglinFonts_Dropdown/List");
        Assert.Same(first, FontDropdown.Current);
        Click("PeglinFonts_Dropdown");
        Assert.Null(FontDropdown.Current);
    }

    [Fact]
    public void WhileOpenAndTwoFramesAfter_TheGameMenusIgnoreInput_ThenTheShortcutsAreHandedBack()
    {
        Start();
        var menu = OpenOptions();
        var pausePanel = Program.Find("PauseMenu").transform.Find("PausePanel").gameObject;
        Click("PeglinFonts_FontRow/Button");
        // While the list is open, the menu's accept button is disabled so it can't act on input.
        Assert.False(menu.acceptButton.enabled);

        // Pause closes the list without opening the pause panel.
        Act("Pause");
        Assert.Null(FontDropdown.Current);
        Assert.False(pausePanel.activeSelf);
        // These two cancels fall within the frames after closing, so the menu stays open; the
        // third one reaches it.
        Act("UICancel");
        Act("UICancel");
        Assert.True(menu.gameObject.activeSelf);
        Act("UICancel");
        Assert.False(menu.gameObject.activeSelf);

        Frames(10);
        // Later, the accept button and the mapped-button override are both enabled again.
        Assert.True(menu.acceptButton.enabled);
        Assert.True(menu.mappedButtonOverride.enabled);
    }
}

// Where the plug-in's fonts come from, and what happens when one can't be found.
public class FontLibraryTests : PluginTest
{
    [Fact]
    public void AChoiceWithNoFile_WarnsOnce_KeepsTheGameFonts_AndLegacyTextTakesAnInstalledSystemFont()
    {
        Start();
        // Frees every other choice's fonts, so the missing file is looked for again.
        Set("Font", "inter");
        Frames(2);
        // The font file is moved aside for the test, then moved back and the added system path
        // cleared in the finally block, so later tests find both as they were.
        var file = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "fonts", "OpenDyslexic-Regular.otf");
        File.Move(file, file + ".gone");
        try
        {
            Set("Font", "opendyslexic");
            Assert.Same(Game.SansFont, Tmp("Canvas/Title").font);
            Assert.Same(Game.LegacyFont, Get<Text>("Canvas/LegacyLabel").font);
            // The missing file is reported once, and both kinds of text keep the game's fonts.
            Assert.Single(Log.ToString().Split('\n'), line => line.Contains("OpenDyslexic-Regular.otf) wasn't found"));

            // With a matching installed system font, legacy text takes it while TMP text still
            // keeps the game's font.
            Font.OSFontPaths.Add("/usr/share/fonts/OpenDyslexic3.ttf");
            Set("Font", "default");
            Set("Font", "opendyslexic");
            Assert.Equal("OpenDyslexic3", Get<Text>("Canvas/LegacyLabel").font.name);
            Assert.Same(Game.SansFont, Tmp("Canvas/Title").font);
        }
        finally
        {
            File.Move(file + ".gone", file);
            Font.OSFontPaths.Clear();
        }
    }
}
