// The game's part: the scenes' texts on two game fonts, an event system, the Options menu and a pause menu, laid out
// as the game lays them out. The tests build their scenes through here too.
using System.Linq;
using BepInEx;
using HarmonyLib;
using I2.Loc;
using PeglinFonts;
using PeglinUI.SettingsMenu;
using PeglinUI.SettingsMenu.Options;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds each scene's objects and loads the plug-in. The three fonts are static, so they are
    /// made once, on the class's first use, and every scene built afterwards shares the same font
    /// assets and materials.
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Both game fonts come from GameFont and differ only in name. The name is what Localize
        /// matches a text's secondary term against, and it is what Show prints as font=.
        /// </summary>
        public static readonly TMP_FontAsset SansFont = GameFont("GameSans SDF");
        public static readonly TMP_FontAsset PixelFont = GameFont("GamePixel SDF");
        public static readonly Font LegacyFont = new Font { name = "GameLegacy" };

        // The loader's part: the plug-in on a new object that outlives scene loads, with its config under the game folder.
        public static Plugin LoadPlugin(string gameDir)
        {
            // The game root is set before the plug-in component exists, so anything the plug-in
            // builds from Paths points into gameDir rather than the default.
            Paths.GameRootPath = gameDir;
            SceneManager.Content = Build;
            var manager = new GameObject("BepInEx_Manager");
            // Without this, the manager, and with it the plug-in and its config, would go with the
            // scene objects each time a scene loads.
            Object.DontDestroyOnLoad(manager);
            return manager.AddComponent<Plugin>();
        }

        /// <summary>
        /// Each call makes a fresh 512 by 512 atlas and a material named after the font, for
        /// example "GameSans SDF Material". Show's material= column therefore tells which font's
        /// material a text carries, and its dilate= column prints this face dilate of 0.1 as 0.1.
        /// </summary>
        private static TMP_FontAsset GameFont(string name)
        {
            var atlas = new Texture2D(512, 512) { name = name + " Atlas" };
            var material = new Material { name = name + " Material" };
            material.SetTexture(ShaderUtilities.ID_MainTex, atlas);
            material.SetFloat(ShaderUtilities.ID_GradientScale, 6f);
            // These match the atlas size made above, 512 by 512.
            material.SetFloat(Shader.PropertyToID("_TextureWidth"), 512f);
            material.SetFloat(Shader.PropertyToID("_TextureHeight"), 512f);
            material.SetFloat(ShaderUtilities.ID_WeightNormal, 0f);
            material.SetFloat(ShaderUtilities.ID_WeightBold, 0.5f);
            material.SetFloat(ShaderUtilities.ID_FaceDilate, 0.1f);
            return new TMP_FontAsset { name = name, atlasTexture = atlas, material = material };
        }

        public static void Build(string sceneName)
        {
            // The event system's OnEnable makes it EventSystem.current. OptionsMenu's selection
            // and Program's click and hover commands all go through that.
            new GameObject("EventSystem", typeof(EventSystem));
            // A 1920 by 1080 root with no parent, centred at 960, 540.
            var canvas = Ui("Canvas", null, 1920f, 1080f, 960f, 540f);
            canvas.gameObject.AddComponent<Canvas>();

            // The Title label shows the scene's name, so each loaded scene can be told apart in
            // Show's output.
            Text<TextMeshProUGUI>("Title", canvas, sceneName, SansFont);
            Text<TextMeshProUGUI>("Score", canvas, "Score: 0", PixelFont);
            // The world label is a TextMeshPro under a plain World object rather than the canvas.
            // Text still gives it a RectTransform.
            Text<TextMeshPro>("WorldLabel", new GameObject("World").transform, "Peg!", PixelFont);
            // The only legacy UI Text in the scene. It sits 400 units below the canvas centre with
            // LegacyFont in italics, and Show reports it as a legacy line with style=Italic.
            var legacy = Ui("LegacyLabel", canvas, 300f, 30f, 0f, -400f).gameObject.AddComponent<UnityEngine.UI.Text>();
            legacy.font = LegacyFont;
            legacy.fontStyle = FontStyle.Italic;
            legacy.text = "Legacy text";
            // Filled before it first runs, as a scene's saved fields are.
            var translated = Text<TextMeshProUGUI>("Translated", canvas, "Play", SansFont).gameObject;
            // Adding Localize to an inactive object holds back its OnEnable, which calls
            // OnLocalize, until the Fonts list is filled. If it ran first, the secondary term
            // "GameSans SDF" would match nothing in an empty list and log a warning. Filled first,
            // the term matches SansFont, which the text already has, so the font stays.
            translated.SetActive(false);
            translated.AddComponent<Localize>().Fonts.AddRange(new[] { SansFont, PixelFont });
            translated.SetActive(true);

            // The Options menu is built inactive, so it stays hidden until Program's options
            // command turns it on.
            BuildOptions(canvas);
            var pause = new GameObject("PauseMenu");
            var panel = new GameObject("PausePanel");
            // Only the panel starts off. The PauseMenu object stays active so its Update keeps
            // reading the Pause action and can toggle the panel open.
            panel.SetActive(false);
            panel.transform.SetParent(pause.transform, false);
            pause.AddComponent<PauseMenu>().panel = panel;
        }

        // Inactive until opened, as the game keeps it.
        private static void BuildOptions(Transform canvas)
        {
            var menuRect = Ui("OptionsMenu", canvas, 1200f, 800f, 0f, 0f);
            // Deactivated before OptionsMenu is added, so its OnEnable only runs once the fields
            // below are set and the menu is opened. OnEnable is what enables the buttons and
            // selects firstSelectable.
            menuRect.gameObject.SetActive(false);
            var menu = menuRect.gameObject.AddComponent<OptionsMenu>();
            // Show lists rows by their parent's name, so the rows must sit directly under an
            // object named Contents.
            var contents = Ui("Contents", menuRect, 800f, 600f, 0f, 200f);
            Text<TextMeshProUGUI>("Header", contents, "General", SansFont);

            var vignette = Row("VignetteIntensity", contents, "Vignette Intensity", -50f);
            var value = Text<TextMeshProUGUI>("Value", vignette.transform, "50%", SansFont);
            var left = RowButton("LeftArrow", vignette.transform, "<", 100f);
            var right = RowButton("RightArrow", vignette.transform, ">", 300f);
            var carousel = vignette.gameObject.AddComponent<CarouselOptionsInt>();
            // Three fixed labels. Step clamps the index to 0 to 2, so the right arrow pressed on
            // "100%" stays there.
            carousel.textItems = new[] { "0%", "50%", "100%" }.Select(t => new CarouselTextItem { item = t, isTranslatable = false }).ToArray();
            // Step passes the clamped index, so a right-arrow press from index 0 prints "Vignette
            // Intensity set to 50%".
            carousel.changeSettingAction = i => System.Console.WriteLine($"[Game] Vignette Intensity set to {carousel.textItems[i].item}");
            // The text and arrow fields are private, so they are filled through Traverse. This has
            // to happen before the carousel's Awake, which adds the arrow listeners and would fail
            // on a null arrow. Because the menu is inactive, Awake waits until the menu is first
            // opened.
            var fields = Traverse.Create(carousel);
            fields.Field("_optionText").SetValue(value);
            fields.Field("_leftArrow").SetValue(left);
            fields.Field("_rightArrow").SetValue(right);

            var delete = Row("DeleteSaveData", contents, "Delete Save Data", -100f);
            var deleteButton = RowButton("Button", delete.transform, "Delete", 200f);
            deleteButton.onClick.AddListener(() => System.Console.WriteLine("[Game] Delete Save Data clicked"));
            // Handed to the menu as mappedButtonOverride, so OptionsMenu's OnEnable enables it
            // along with the four buttons.
            var overrideMap = delete.gameObject.AddComponent<OverrideButtonMapWhenSelected>();

            // The two rows point at each other both ways, so a vertical move wraps. With the
            // vignette row selected, UIVertical at -1 takes selectOnDown to DeleteSaveData, and +1
            // also lands there.
            vignette.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = delete, selectOnDown = delete };
            delete.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = vignette, selectOnDown = vignette };

            menu.deleteButtonSelectable = delete;
            menu.VignetteIntensity = carousel;
            // The vignette row is what OnEnable selects each time the menu opens.
            menu.firstSelectable = vignette.gameObject;
            menu.mappedButtonOverride = overrideMap;
            // The four menu buttons share y 0 under the menu itself and are spread along x at
            // -300, -100, 100 and 300.
            menu.acceptButton = RowButton("Accept", menuRect, "Accept", -300f);
            menu.applyButton = RowButton("Apply", menuRect, "Apply", -100f);
            menu.cancelButton = RowButton("Cancel", menuRect, "Cancel", 100f);
            menu.deleteButton = RowButton("Delete", menuRect, "Delete", 300f);
        }

        /// <summary>
        /// The row's Selectable sits on the row object itself, which is what gets navigation and
        /// what Show counts as a row. The label is a child text named Label.
        /// </summary>
        private static Selectable Row(string name, Transform contents, string label, float y)
        {
            var row = Ui(name, contents, 800f, 40f, 0f, y);
            Text<TextMeshProUGUI>("Label", row, label, SansFont);
            return row.gameObject.AddComponent<Selectable>();
        }

        /// <summary>
        /// The Button shares its object with an Image, and its label is a child named Text. A click
        /// aimed at that child walks up to this Button in EventSystem.Click.
        /// </summary>
        private static Button RowButton(string name, Transform parent, string label, float x)
        {
            var rect = Ui(name, parent, 200f, 34f, x, 0f);
            rect.gameObject.AddComponent<Image>();
            Text<TextMeshProUGUI>("Text", rect, label, SansFont);
            return rect.gameObject.AddComponent<Button>();
        }

        /// <summary>
        /// Every text gets a RectTransform, even one under a non-UI parent. Passing false to
        /// SetParent keeps its local values rather than the world position.
        /// </summary>
        private static T Text<T>(string name, Transform parent, string text, TMP_FontAsset font) where T : TMP_Text
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var tmp = go.AddComponent<T>();
            tmp.font = font;
            tmp.text = text;
            return tmp;
        }

        private static RectTransform Ui(string name, Transform parent, float width, float height, float x, float y)
        {
            // A RectTransform is requested at creation, so the cast on transform holds.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            // Because worldPositionStays is false, localPosition below is measured from the
            // parent's origin. With a null parent, as for Canvas, it is measured from the world
            // origin.
            rect.SetParent(parent, false);
            rect.sizeDelta = new Vector2(width, height);
            rect.localPosition = new Vector3(x, y, 0f);
            return rect;
        }
    }
}
