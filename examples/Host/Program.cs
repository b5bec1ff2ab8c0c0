// The start: plays the mod loader's and the game's part, then runs one frame after each command read from standard input.
using System;
using System.IO;
using System.Linq;
using PeglinUI.SettingsMenu;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Path.GetFullPath resolves the first argument, or "." when none is given, against the
            // current directory, so the game root is always absolute.
            var plugin = Game.LoadPlugin(Path.GetFullPath(args.Length > 0 ? args[0] : "."));
            SceneManager.LoadScene("Title");
            // One frame after loading lets the new scene's components start before the first
            // command is read.
            EngineLoop.RunFrame();
            Console.WriteLine("Commands: frames N, key KEYCODE, action NAME [AXIS], scene NAME, options, click OBJECT, hover OBJECT, set KEY VALUE, show, quit");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // At most three parts, with empty entries dropped. For "action UIVertical -1" that
                // gives "action", "UIVertical" and "-1". Anything after the second space stays
                // whole in the third part, so "set Key a b" passes "a b" as the value.
                var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                string arg = parts.Length > 1 ? parts[1] : null;
                // Every command, including an unknown one, is followed by one frame, so a press is
                // seen by that frame's Update calls. "frames N" runs N frames instead, and "frames
                // 0" runs none.
                int frames = 1;
                switch (parts[0])
                {
                    case "quit":
                        return;
                    case "frames":
                        frames = int.Parse(arg);
                        break;
                    case "key":
                        Input.Press(Enum.Parse<KeyCode>(arg));
                        break;
                    case "action":
                        // The axis value defaults to 1 when no third part is given.
                        ReInput.players.GetPlayer(0).Press(arg, parts.Length > 2 ? float.Parse(parts[2]) : 1f);
                        break;
                    case "scene":
                        SceneManager.LoadScene(arg);
                        break;
                    case "options":
                        // FindObjectsOfTypeAll also returns inactive objects, which is what
                        // reaches the menu while it is closed. The scene check keeps only an
                        // object that belongs to a loaded scene. Activating the menu runs its
                        // OnEnable and selects its first row.
                        Resources.FindObjectsOfTypeAll<OptionsMenu>().First(m => m.gameObject.scene.IsValid()).gameObject.SetActive(true);
                        break;
                    case "click":
                    case "hover":
                        var target = Find(arg);
                        if (target == null) Console.WriteLine($"No object {arg}");
                        else if (parts[0] == "click") EventSystem.current.Click(target);
                        else EventSystem.current.Hover(target);
                        break;
                    case "set":
                        // The ConfigFile indexer reads a dictionary, so a key the plug-in never
                        // bound in General throws KeyNotFoundException. Text that doesn't parse as
                        // the setting's type is ignored, and a missing value is sent as an empty
                        // string.
                        plugin.Config["General", arg].SetSerializedValue(parts.Length > 2 ? parts[2] : "");
                        break;
                    case "show":
                        Show();
                        break;
                    default:
                        Console.WriteLine($"Unknown command {parts[0]}");
                        break;
                }
                // These frames run after the command, so a state change made above is visible to
                // the same frame's updates.
                for (int i = 0; i < frames; i++) EngineLoop.RunFrame();
            }
        }

        // An active object by name, or by a path from one ("PeglinFonts_FontRow/Button").
        public static GameObject Find(string path)
        {
            // Splitting at the first slash only, as in "Contents/DeleteSaveData/Button", matches
            // the first name against active objects. The rest goes to Transform.Find, and the
            // first object whose remaining path resolves wins. The result is null when none does.
            var names = path.Split('/', 2);
            return Resources.FindObjectsOfTypeAll<Transform>()
                .Where(t => t.name == names[0] && t.gameObject.activeInHierarchy)
                .Select(t => names.Length > 1 ? t.Find(names[1]) : t)
                .FirstOrDefault(t => t != null)?.gameObject;
        }

        /// <summary>
        /// Joins names from the root down, as in "Canvas/Title".
        /// </summary>
        private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        private static void Show()
        {
            // Only texts active in the hierarchy are printed, so the closed Options menu's texts
            // don't appear.
            foreach (var text in Resources.FindObjectsOfTypeAll<TMP_Text>().Where(t => t.gameObject.activeInHierarchy))
            {
                var material = text.fontSharedMaterial;
                Console.WriteLine($"text {PathOf(text.transform)}: \"{text.text}\" font={text.font?.name} material={material?.name} dilate={material?.GetFloat(ShaderUtilities.ID_FaceDilate):0.##}");
            }
            foreach (var text in Resources.FindObjectsOfTypeAll<UnityEngine.UI.Text>().Where(t => t.gameObject.activeInHierarchy))
            {
                Console.WriteLine($"legacy {PathOf(text.transform)}: \"{text.text}\" font={text.font?.name} style={text.fontStyle}");
            }
            // Only Selectables whose parent is named Contents are listed, which leaves out buttons
            // nested in a row and the menu's own buttons. The alpha shows 1 when the row has no
            // CanvasGroup.
            foreach (var row in Resources.FindObjectsOfTypeAll<Selectable>().Where(s => s.isActiveAndEnabled && s.transform.parent?.name == "Contents"))
            {
                var nav = row.navigation;
                Console.WriteLine($"row {row.transform.GetSiblingIndex()} {row.name}: interactable={row.interactable} alpha={row.GetComponent<CanvasGroup>()?.alpha ?? 1f} up={nav.selectOnUp?.name} down={nav.selectOnDown?.name}");
            }
            foreach (var item in Resources.FindObjectsOfTypeAll<Outline>().Where(o => o.gameObject.activeInHierarchy))
            {
                Console.WriteLine($"item {item.name}: color={item.GetComponent<Image>().color} highlight={item.enabled}");
            }
            // Every loaded font asset is listed, used or not.
            Console.WriteLine("font assets: " + string.Join(", ", Resources.FindObjectsOfTypeAll<TMP_FontAsset>().Select(f => f.name)));
            var selected = EventSystem.current?.currentSelectedGameObject;
            // Prints "none" when nothing is selected or there is no current event system.
            Console.WriteLine($"selected: {(selected != null ? PathOf(selected.transform) : "none")}");
            Console.WriteLine($"imgui: skin font={GUI.skin.font?.name ?? "builtin"} label style={GUI.skin.label.fontStyle}");
            foreach (var drawn in GUI.Drawn) Console.WriteLine("imgui label " + drawn);
        }
    }
}
