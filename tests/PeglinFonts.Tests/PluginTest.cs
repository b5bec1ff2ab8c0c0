using System;
using System.IO;
using BepInEx;
using HarmonyLib;
using Host;
using PeglinUI.SettingsMenu;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in and the plug-in keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeglinFonts.Tests;

// Each test starts the game afresh: an empty world, a new game folder, the plug-in loaded as the loader does and
// the first scene built as the host builds it.
public abstract class PluginTest : IDisposable
{
    private readonly TextWriter _console = Console.Out;
    private BaseUnityPlugin _plugin;
    protected readonly StringWriter Log = new();
    protected readonly string GameDir = Path.Combine(Path.GetTempPath(), "peglinfonts-" + Guid.NewGuid().ToString("N"));

    protected string ConfigPath => Path.Combine(GameDir, "BepInEx", "config", "PeglinFonts.cfg");

    protected void Start(string config = null)
    {
        EngineLoop.Reset();
        // A new game process starts unpatched.
        new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
        if (config != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, config);
        }
        Console.SetOut(Log);
        _plugin = Game.LoadPlugin(GameDir);
        SceneManager.LoadScene("Title");
        Frames();
    }

    public void Dispose()
    {
        Console.SetOut(_console);
        EngineLoop.Reset();
        if (Directory.Exists(GameDir)) Directory.Delete(GameDir, true);
    }

    protected static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++) EngineLoop.RunFrame();
    }

    protected void Set(string key, string value) => _plugin.Config["General", key].SetSerializedValue(value);

    protected static T Get<T>(string path) => Program.Find(path).GetComponent<T>();

    protected static TMP_Text Tmp(string path) => Get<TMP_Text>(path);

    protected static void Press(KeyCode key)
    {
        Input.Press(key);
        Frames();
    }

    protected static void Act(string action, float axis = 1f)
    {
        ReInput.players.GetPlayer(0).Press(action, axis);
        Frames();
    }

    protected static void Click(string path)
    {
        EventSystem.current.Click(Program.Find(path));
        Frames();
    }

    protected static OptionsMenu OpenOptions()
    {
        var menu = Get<OptionsMenu>("Canvas/OptionsMenu");
        menu.gameObject.SetActive(true);
        Frames();
        return menu;
    }

    protected static Transform Contents(OptionsMenu menu) => menu.deleteButtonSelectable.transform.parent;
}
