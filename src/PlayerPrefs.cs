/*
 * Stores string settings in a ConfigFile in the user data directory. The file is loaded lazily on
 * first access and written back to disk after each change.
 */
using Godot;

public class PlayerPrefs
{
    private static readonly string ConfigPath = System.IO.Path.Combine(OS.GetUserDataDir(), "PlayerPrefs.cfg");
    private static ConfigFile _config;
    private static bool _loaded = false;

    private static void EnsureLoaded()
    {
        // Loading happens once; a missing file leaves an empty config, so reads return defaults.
        if (_loaded) return;
        _config = new ConfigFile();
        _config.Load(ConfigPath); // returns error if not exists, that's fine
        _loaded = true;
    }

    private static void SaveNow() => _config.Save(ConfigPath);

    public static string GetValue(string _section, string _key)
    {
        EnsureLoaded();
        // A missing key yields an empty string, and the cast expects the stored value to be a
        // string.
        return (string)_config.GetValue(_section, _key, "");
    }

    public static void SetValue(string _section, string _key, string _value)
    {
        EnsureLoaded();
        _config.SetValue(_section, _key, _value);
        SaveNow();
    }

    public static bool HasKey(string _section, string _key)
    {
        EnsureLoaded();
        return _config.HasSectionKey(_section, _key);
    }

    public static void DeleteKey(string _section, string _key)
    {
        EnsureLoaded();
        _config.EraseSectionKey(_section, _key);
        SaveNow();
    }

    public static void DeleteAll()
    {
        // A fresh empty config is saved over the file without loading first, so every section and
        // key is gone.
        _config = new ConfigFile();
        SaveNow();
    }
}
