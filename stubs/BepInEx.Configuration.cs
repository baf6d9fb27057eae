// Stand-in for the BepInEx mod loader's config types, which cannot be had here: only what the plug-in calls.
using System;
using System.Globalization;
using System.IO;

namespace BepInEx.Configuration;

/// <summary>
/// A plain text config file: "[section]" lines, then "key = value" lines; "#" starts a comment.
/// </summary>
public class ConfigFile
{
    private readonly string path;

    public ConfigFile(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// Reads the key's value under its section; where the file lacks it, writes it there with its
    /// default and the description as a comment, so a user can edit it.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        string currentSection = null;
        foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>())
        {
            string text = line.Trim();
            int equals = text.IndexOf('=');
            if (text.StartsWith("[") && text.EndsWith("]"))
            {
                currentSection = text.Substring(1, text.Length - 2).Trim();
            }
            else if (currentSection == section && equals > 0 && !text.StartsWith("#") && text.Substring(0, equals).Trim() == key)
            {
                string value = text.Substring(equals + 1).Trim();
                return new ConfigEntry<T>((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
            }
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string defaultText = Convert.ToString(defaultValue, CultureInfo.InvariantCulture);
        File.AppendAllText(path, $"[{section}]\n## {description}\n{key} = {defaultText}\n\n");
        return new ConfigEntry<T>(defaultValue);
    }
}

/// <summary>
/// One bound config value.
/// </summary>
public class ConfigEntry<T>
{
    internal ConfigEntry(T value)
    {
        Value = value;
    }

    public T Value { get; set; }
}
