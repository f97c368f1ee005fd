using UnityEngine;

/// <summary>
/// Keeps every value as a string in PlayerPrefs. A key set with backup is also written to the
/// backup file, and the first Init of a launch restores that file, so a fresh install gets its
/// progress back.
/// </summary>
public static class SPlayerPrefs
{
    static bool isInitialized;

    public static void Init()
    {
        if (isInitialized) return;
        isInitialized = true;

        if (System.IO.File.Exists(Backup.GetFile()))
        {
            Backup.RecoverData();
        }
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static int GetInt(string key)
    {
        int value;
        int.TryParse(PlayerPrefs.GetString(key), out value);
        return value;
    }

    public static void SetInt(string key, int value, bool backup)
    {
        SetString(key, value.ToString(), backup);
    }

    public static void SetBool(string key, bool value, bool backup)
    {
        SetString(key, value.ToString(), backup);
    }

    public static void SetString(string key, string value, bool backup)
    {
        PlayerPrefs.SetString(key, value);

        if (backup)
        {
            Backup.AddToJson(key, value);
        }
    }
}
