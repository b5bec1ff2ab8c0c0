// A plain stand-in for the mod loader's plug-in base class, its attributes and its folders.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = Version;
    }

    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }
}

// Only one plug-in is ever loaded here, so there is no load order for a dependency to affect.
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public enum DependencyFlags
    {
        HardDependency = 1,
        SoftDependency = 2,
    }

    public BepInDependency(string DependencyGUID, DependencyFlags Flags)
    {
    }
}

public static class Paths
{
    // The host points this at the game folder it was given.
    public static string GameRootPath { get; set; } = Directory.GetCurrentDirectory();

    public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
}

public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    // Set up in the constructor so that both are ready before the plug-in's Awake runs.
    protected BaseUnityPlugin()
    {
        var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Logger = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
    }

    protected ManualLogSource Logger { get; }

    public ConfigFile Config { get; }
}
