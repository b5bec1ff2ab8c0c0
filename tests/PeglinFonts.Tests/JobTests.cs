/*
 * Drives the whole plug-in, one feature per test, through the helpers it inherits from PluginTest.
 * Each test calls Start, changes settings with Set, advances with Frames and sends input with
 * Click, Act and Press. It then checks the scene's texts, menus, IMGUI skin and log, along with
 * the saved settings file at ConfigPath. Several tests rest on the naming the swap gives its
 * copies: the chosen font's name followed by the game font's name in parentheses.
 */
using System.IO;
using System.Linq;
using Host;
using I2.Loc;
using PeglinFonts.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace PeglinFonts.Tests;

// One test a job, each through the plug-in as the loader and the game join it.
public class JobTests : PluginTest
{
    [Fact]
    public void Load_BindsTheSettingsAndKeepsAHiddenHostAcrossScenes()
    {
        Start();

        // The load line reports the settings in force, which here are the default font and the
        // neutral weight.
        Assert.Contains("PeglinFonts 1.1.0 loaded. Font: Default, weight Normal.", Log.ToString());
        var host = Resources.FindObjectsOfTypeAll<FontHost>().Single().gameObject;
        // The host must be hidden and never saved with a scene.
        Assert.Equal(HideFlags.HideAndDontSave, host.hideFlags);
        Assert.NotNull(host.GetComponent<FontHotkey>());
        SceneManager.LoadScene("Battle");
        // Unity's bool conversion of an object is false once it is destroyed, so this proves the
        // host outlived the scene load.
        Assert.True(host);
        var saved = File.ReadAllText(ConfigPath);
        foreach (var key in new[] { "Font", "FontWeight", "CycleFontKey", "CycleWeightKey", "ControllerCycleFontButton" })
        {
            // The leading newline makes each key match only at the start of a line, not inside a
            // comment that mentions it.
            Assert.Contains($"\n{key} = ", saved);
        }
    }

    [Fact]
    public void FontEverywhere_FollowsTheChoiceAcrossScenesAndNewTexts_AndDefaultPutsTheGameFontsBack()
    {
        Start();

        Set("Font", "inter");
        // Each game font gets its own copy of the chosen face, so sans and pixel texts stay
        // distinguishable: "Inter (GameSans SDF)" and "Inter (GamePixel SDF)".
        Assert.Equal("Inter (GameSans SDF)", Tmp("Canvas/Title").font.name);
        Assert.Equal("Inter (GamePixel SDF)", Tmp("World/WorldLabel").font.name);
        // A copied material keeps the game material's name and appends the name of the font copy
        // it belongs to.
        Assert.Equal("GamePixel SDF Material (Inter (GamePixel SDF))", Tmp("Canvas/Score").fontSharedMaterial.name);
        Assert.Equal("Inter-Regular", Get<Text>("Canvas/LegacyLabel").font.name);

        SceneManager.LoadScene("Battle");
        var late = new GameObject("Late", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        // This text is created after the scene change and given a game font afterwards, yet it is
        // still swapped.
        late.font = Game.PixelFont;
        Assert.Equal("Inter (GameSans SDF)", Tmp("Canvas/Title").font.name);
        Assert.Equal("Inter (GamePixel SDF)", late.font.name);

        Set("Font", "default");
        // Default must restore the very same game font and material objects, not copies of them.
        Assert.Same(Game.SansFont, Tmp("Canvas/Title").font);
        Assert.Same(Game.SansFont.material, Tmp("Canvas/Title").fontSharedMaterial);
        Assert.Same(Game.PixelFont.material, late.fontSharedMaterial);
        Assert.Same(Game.LegacyFont, Get<Text>("Canvas/LegacyLabel").font);
    }

    [Fact]
    public void Weight_DilatesOurMaterialCopiesAndBoldsLegacyText()
    {
        Start();
        Set("Font", "inter");
        var title = Tmp("Canvas/Title");
        var legacy = Get<Text>("Canvas/LegacyLabel");

        Set("FontWeight", "5");
        // The dilation is the game material's 0.1 plus Delta(5), compared to 4 decimal places.
        Assert.Equal(0.1f + FontWeights.Delta(5), title.fontSharedMaterial.GetFloat(ShaderUtilities.ID_FaceDilate), 4);
        // The game's own material stays at 0.1, so the weight lands only on the plug-in's copies.
        Assert.Equal(0.1f, Game.SansFont.material.GetFloat(ShaderUtilities.ID_FaceDilate));
        Assert.Equal(FontStyle.Bold, legacy.fontStyle);

        Set("FontWeight", "1");
        Assert.Equal(0.1f + FontWeights.Delta(1), title.fontSharedMaterial.GetFloat(ShaderUtilities.ID_FaceDilate), 4);
        // At the lightest weight, legacy text, which has no dilation, is shown in italic instead.
        Assert.Equal(FontStyle.Italic, legacy.fontStyle);
    }

    [Fact]
    public void OptionsFontRow_ComesFirstShowsTheFontAndOpensTheList()
    {
        Start();
        Set("Font", "merriweather");

        var menu = OpenOptions();
        var row = Contents(menu).Find(OptionsMenuPatch.RowName);
        // Index 1 puts the row first under the header, since no Controls row exists here.
        Assert.Equal(1, row.GetSiblingIndex());
        Assert.Equal("Font", row.Find("Label").GetComponent<TMP_Text>().text);
        Assert.Equal("Merriweather", row.Find("Button/Text").GetComponent<TMP_Text>().text);
        Assert.Same(row.gameObject, EventSystem.current.currentSelectedGameObject);
        var navigation = row.GetComponent<Selectable>().navigation;
        // The row sits between the delete button above (reached by wrapping up from the top) and
        // the weight row below.
        Assert.Equal(OptionsMenuPatch.WeightRowName, navigation.selectOnDown.name);
        Assert.Equal("DeleteSaveData", navigation.selectOnUp.name);
        // The link is set on both ends, so moving down from the delete button reaches the font
        // row.
        Assert.Same(row.GetComponent<Selectable>(), menu.deleteButtonSelectable.navigation.selectOnDown);

        Click("PeglinFonts_FontRow/Button");
        Assert.NotNull(FontDropdown.Current);
    }

    [Fact]
    public void FontList_ShowsEachFontInItsOwnFace_MovesTheHighlight_AndChoosing()
    {
        Start();
        var menu = OpenOptions();
        Click("PeglinFonts_FontRow/Button");
        Frames();

        // Items are named "Font_" plus the id, in catalog order.
        var items = FontCatalog.All.Select(c => Program.Find("Font_" + c.Id)).ToList();
        Assert.Equal("Default", items[0].GetComponentInChildren<TMP_Text>().text);
        Assert.Same(Game.SansFont, items[0].GetComponentInChildren<TMP_Text>().font);
        // Each entry is drawn in its own face, with the copy made from the game's sans font.
        Assert.Equal("Patrick Hand (GameSans SDF)", items[4].GetComponentInChildren<TMP_Text>().font.name);
        // The highlight opens on the current choice, which is the default here.
        Assert.Same(items[0], EventSystem.current.currentSelectedGameObject);

        // A negative vertical input moves the highlight down the list.
        Act("UIVertical", -1f);
        Assert.Same(items[1], EventSystem.current.currentSelectedGameObject);
        Assert.True(items[1].GetComponent<Outline>().enabled);
        Assert.False(items[0].GetComponent<Outline>().enabled);
        // Green marks the current choice and tan the others, separate from the outline that marks
        // the highlight.
        Assert.Equal(UiCopy.Green, items[0].GetComponent<Image>().color);
        Assert.Equal(UiCopy.Tan, items[2].GetComponent<Image>().color);

        Click("Font_patrick-hand");
        Assert.Equal("patrick-hand", Plugin.Current.Id);
        // Choosing updates the row's button label and closes the list, removing its object from
        // the menu.
        Assert.Equal("Patrick Hand", Contents(menu).Find("PeglinFonts_FontRow/Button/Text").GetComponent<TMP_Text>().text);
        Assert.Null(FontDropdown.Current);
        Assert.Null(menu.transform.Find("PeglinFonts_Dropdown"));

        Frames(2);
        Click("PeglinFonts_FontRow/Button");
        // Cancel closes the list without changing the choice.
        Act("UICancel");
        Assert.Null(FontDropdown.Current);
        Assert.Equal("patrick-hand", Plugin.Current.Id);
    }

    [Fact]
    public void WeightRow_StepsTheWeight_AndIsNotApplicableToTheDefaultFont()
    {
        Start();
        var row = Contents(OpenOptions()).Find(OptionsMenuPatch.WeightRowName);
        var value = row.Find("Value").GetComponent<TMP_Text>();
        Assert.Equal("Font Weight", row.Find("Label").GetComponent<TMP_Text>().text);
        // With the default font the weight doesn't apply, so the row shows N/A, can't be selected
        // and is dimmed to half alpha.
        Assert.Equal("N/A", value.text);
        Assert.False(row.GetComponent<Selectable>().interactable);
        Assert.Equal(0.5f, row.GetComponent<CanvasGroup>().alpha);

        Set("Font", "inter");
        Assert.Equal("Normal", value.text);
        Assert.True(row.GetComponent<Selectable>().interactable);

        Click("PeglinFonts_FontWeightRow/RightArrow");
        // The right arrow steps the weight from 3 to 4, which is labelled Semibold.
        Assert.Equal(4, Plugin.Weight);
        Assert.Equal("Semibold", value.text);
    }

    [Fact]
    public void Hotkeys_CycleTheFontAndWeight_AndNameThemBriefly()
    {
        // The font starts on opendyslexic at weight 5, and joystick button 5 is bound as a second
        // font-cycle key.
        Start("[General]\nFont = opendyslexic\nFontWeight = 5\nControllerCycleFontButton = JoystickButton5\n");

        // F9 steps the font forward, wrapping from opendyslexic to default; the controller button
        // then steps on to inter.
        Press(KeyCode.F9);
        Assert.Equal("default", Plugin.Current.Id);
        Assert.Contains(GUI.Drawn, label => label.StartsWith("\"Default\""));
        Press(KeyCode.JoystickButton5);
        Assert.Equal("inter", Plugin.Current.Id);
        // F8 steps the weight up from 5, which wraps to 1.
        Press(KeyCode.F8);
        Assert.Equal(1, Plugin.Weight);
        Assert.Contains(GUI.Drawn, label => label.StartsWith("\"Light\""));
        // F10 changes neither setting.
        Press(KeyCode.F10);
        Assert.Equal("inter", Plugin.Current.Id);
        Assert.Equal(1, Plugin.Weight);

        Frames(130);
        // After 130 frames the label naming the change is no longer drawn.
        Assert.Empty(GUI.Drawn);
    }

    [Fact]
    public void SettingsFile_FallsBackClampsListsTheIds_AndAppliesLiveChanges()
    {
        // Neither value is valid: the id is not in the catalog and the weight is above 5.
        Start("[General]\nFont = comic-sans\nFontWeight = 9\n");

        // The unknown id falls back to default, and the 9 is clamped to 5, logged as Bold.
        Assert.Contains("Font: Default, weight Bold.", Log.ToString());
        var saved = File.ReadAllText(ConfigPath);
        Assert.Contains("Font = default", saved);
        Assert.Contains("FontWeight = 5", saved);
        // The saved file's comment lists every catalog id in order.
        Assert.Contains("# Acceptable values: " + string.Join(", ", FontCatalog.All.Select(c => c.Id)), saved);

        Set("Font", "jetbrains-mono");
        Assert.Equal("JetBrains Mono (GameSans SDF)", Tmp("Canvas/Title").font.name);
        // A live change is applied to the scene at once and written back to the file.
        Assert.Contains("Font = jetbrains-mono", File.ReadAllText(ConfigPath));
    }

    [Fact]
    public void Imgui_SkinFollowsTheFontAndWeight_AndGetsItsOwnStylesBack()
    {
        Start();
        // The button is given an italic style first; the plug-in must restore it later.
        GUI.skin.button = new GUIStyle { fontStyle = FontStyle.Italic };
        Frames();

        Set("Font", "inter");
        Set("FontWeight", "4");
        Frames();
        Assert.Equal("Inter-Regular", GUI.skin.font.name);
        // At weight 4 the skin's button style becomes bold.
        Assert.Equal(FontStyle.Bold, GUI.skin.button.fontStyle);

        Set("Font", "default");
        Frames();
        // A null skin font means IMGUI's built-in font is back in use, and the button gets its own
        // italic back.
        Assert.Null(GUI.skin.font);
        Assert.Equal(FontStyle.Italic, GUI.skin.button.fontStyle);
        Assert.Equal(FontStyle.Normal, GUI.skin.label.fontStyle);
    }

    [Fact]
    public void Translation_IsGivenTheGameFontName_SoItKeepsOurFont()
    {
        Start();
        Set("Font", "inter");
        var translated = (TextMeshProUGUI)Tmp("Canvas/Translated");

        // The secondary term handed to the translation is the game font's name even while Inter is
        // shown, so looking it up finds the game's font.
        new LocalizeTarget_TextMeshPro_UGUI { mTarget = translated }.GetFinalTerms(out _, out var secondary);
        Assert.Equal("GameSans SDF", secondary);
        new LocalizeTarget_TextMeshPro_Label { mTarget = (TextMeshPro)Tmp("World/WorldLabel") }.GetFinalTerms(out _, out secondary);
        Assert.Equal("GamePixel SDF", secondary);

        translated.GetComponent<Localize>().OnLocalize();
        // After localizing, the text still shows the Inter copy, and no missing-font message is
        // logged.
        Assert.Equal("Inter (GameSans SDF)", translated.font.name);
        Assert.DoesNotContain("Localize: no font", Log.ToString());
    }

    [Fact]
    public void FreeingFonts_TwoFramesAfterAChange_TheOtherChoicesFontsGo()
    {
        Start();
        Set("Font", "inter");
        var inter = Tmp("Canvas/Title").font;
        // Three frames let any earlier frees finish before the change is made.
        Frames(3);

        Set("Font", "merriweather");
        Frames();
        // One frame after the change, the old choice's font still exists; it is destroyed on the
        // second frame.
        Assert.True(inter);
        Frames();
        Assert.False(inter);
        Assert.True(Tmp("Canvas/Title").font);
    }
}
