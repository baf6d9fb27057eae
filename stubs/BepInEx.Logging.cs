// Stand-in for the BepInEx mod loader's logging types, which cannot be had here: only what the plug-in calls.
using System;

namespace BepInEx.Logging;

/// <summary>
/// Prints each message to the console with its level and the source's name.
/// </summary>
public class ManualLogSource
{
    public ManualLogSource(string sourceName)
    {
        SourceName = sourceName;
    }

    public string SourceName { get; }

    public void LogWarning(object data) => Log("Warning", data);

    public void LogError(object data) => Log("Error", data);

    private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
}
