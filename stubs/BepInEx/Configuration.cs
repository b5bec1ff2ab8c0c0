// A plain stand-in for the mod loader's settings file, its entries and their acceptable values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly string _path;
    private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new();

    // Every value read from the file, so that keys nobody binds are written back unchanged.
    private readonly Dictionary<(string Section, string Key), string> _read = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        _path = configPath;
        if (File.Exists(_path))
        {
            var section = "";
            foreach (var raw in File.ReadAllLines(_path))
            {
                var line = raw.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _read[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        if (saveOnInit)
        {
            Save();
        }
    }

    public ConfigEntryBase this[string section, string key] => _entries[(section, key)];

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        if (_entries.TryGetValue((section, key), out var bound))
        {
            return (ConfigEntry<T>)bound;
        }

        // A value in the file that can't be read as a T leaves the default in place.
        var value = _read.TryGetValue((section, key), out var text) && ConfigEntryBase.Parse(text, typeof(T)) is T read
            ? read
            : defaultValue;
        var entry = new ConfigEntry<T>(this, defaultValue, value, configDescription ?? new ConfigDescription(""));
        _entries[(section, key)] = entry;
        Save();
        return entry;
    }

    public void Save()
    {
        var text = new StringBuilder();
        foreach (var section in _entries.Keys.Concat(_read.Keys).Select(k => k.Section).Distinct())
        {
            text.AppendLine($"[{section}]").AppendLine();
            foreach (var pair in _entries.Where(p => p.Key.Section == section))
            {
                var entry = pair.Value;
                text.AppendLine("## " + entry.Description.Description);
                text.AppendLine("# Setting type: " + entry.SettingType.Name);
                text.AppendLine("# Default value: " + ConfigEntryBase.Write(entry.DefaultValue));
                if (entry.Description.AcceptableValues != null)
                {
                    text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                }

                text.AppendLine($"{pair.Key.Key} = {entry.GetSerializedValue()}").AppendLine();
            }

            foreach (var pair in _read.Where(p => p.Key.Section == section && !_entries.ContainsKey(p.Key)))
            {
                text.AppendLine($"{pair.Key.Key} = {pair.Value}").AppendLine();
            }
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
        File.WriteAllText(_path, text.ToString());
    }
}

public abstract class ConfigEntryBase
{
    protected ConfigEntryBase(Type settingType, object defaultValue, ConfigDescription description)
    {
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = description;
    }

    public ConfigDescription Description { get; }

    public Type SettingType { get; }

    public object DefaultValue { get; }

    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => Write(BoxedValue);

    // Text that can't be read as the setting's type is ignored, as a settings manager would.
    public void SetSerializedValue(string value)
    {
        var parsed = Parse(value, SettingType);
        if (parsed != null)
        {
            BoxedValue = parsed;
        }
    }

    // The text forms of the setting types the plug-in uses; null when the text doesn't fit.
    internal static object Parse(string text, Type type)
    {
        if (type == typeof(string))
        {
            return text;
        }

        if (type == typeof(int))
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : null;
        }

        if (type == typeof(KeyboardShortcut))
        {
            // Only string, int and KeyboardShortcut convert here, and any other type throws
            // NotSupportedException. BepInEx's own type converter also handles types such as bool,
            // float and enums.
            return KeyboardShortcut.Deserialize(text);
        }

        throw new NotSupportedException($"Settings of type {type.Name} aren't supported.");
    }

    internal static string Write(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private readonly ConfigFile _file;
    private T _value;

    internal ConfigEntry(ConfigFile file, T defaultValue, T value, ConfigDescription description)
        : base(typeof(T), defaultValue, description)
    {
        _file = file;
        _value = Accept(value);
    }

    public event EventHandler SettingChanged;

    public T Value
    {
        get => _value;
        set
        {
            var accepted = Accept(value);
            // Compared as text, so that two shortcuts of the same keys count as the same value.
            if (Write(accepted) == Write(_value))
            {
                return;
            }

            _value = accepted;
            _file.Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public override object BoxedValue
    {
        get => Value;
        set => Value = (T)value;
    }

    private T Accept(T value)
    {
        var acceptable = Description.AcceptableValues;
        return acceptable != null && !acceptable.IsValid(value) ? (T)acceptable.Clamp(value) : value;
    }
}

public class ConfigDescription
{
    /// <summary>
    /// The tags are dropped here, whereas BepInEx's ConfigDescription keeps them in its Tags
    /// property.
    /// </summary>
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }

    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    protected AcceptableValueBase(Type valueType)
    {
        ValueType = valueType;
    }

    public Type ValueType { get; }

    public abstract object Clamp(object value);

    public abstract bool IsValid(object value);

    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// The bounds aren't checked here. BepInEx's constructor throws ArgumentException unless
    /// minValue is lower than maxValue.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }

    public T MaxValue { get; }

    public override object Clamp(object value) =>
        MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

    public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

    public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
}
