/*
 * Wraps Unity PlayerPrefs in static calls: getters pass a default through for missing keys, and
 * each setter calls PlayerPrefs.Save right after writing so the change is flushed at once.
 * Booleans are kept as ints, 1 for true and 0 for false.
 */
using UnityEngine;

public class BilibiliPlayerPrefs
{
    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
        PlayerPrefs.Save();
    }

    public static string GetString(string key, string defaultValue = "")
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.Save();
    }

    public static bool GetBool(string key, bool defaultValue = false)
    {
        // Any nonzero stored int reads as true; a missing key reads the default as 1 or 0.
        if (PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0)
            return true;
        else
            return false;
    }

    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        PlayerPrefs.Save();
    }
}
