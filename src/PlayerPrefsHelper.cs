using UnityEngine;

/// <summary>
/// PlayerPrefs with the defaults at the call site. Every set is saved at once, so a value typed
/// once comes back at the next start.
/// </summary>
public class PlayerPrefsHelper
{
    public string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.Save();
    }

    public void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }

    public int GetStreamingImageWidth()
    {
        return GetInt("streamsizewidth", 1280);
    }

    public int GetStreamingImageHeight()
    {
        return GetInt("streamsizeheight", 720);
    }
}
