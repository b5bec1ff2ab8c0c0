// A plain stand-in for the mod loader's log source: every line goes to the console.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    private readonly string _sourceName;

    public ManualLogSource(string sourceName)
    {
        _sourceName = sourceName;
    }

    public void LogInfo(object data) => Write("Info", data);

    public void LogWarning(object data) => Write("Warning", data);

    public void LogError(object data) => Write("Error", data);

    public void LogDebug(object data) => Write("Debug", data);

    // Levels are padded so that the messages line up.
    private void Write(string level, object data) => Console.Out.WriteLine($"[{level,-7}:{_sourceName}] {data}");
}
