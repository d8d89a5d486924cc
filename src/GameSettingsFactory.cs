/*
 * Builds GameSettings by overlaying the JSON stored in the string cache under "Settings" onto a
 * default instance.
 */
using System;
using UnityEngine;
using Big;
using Zenject;

public class GameSettingsFactory : IFactory<GameSettings>
{
    [Inject]
    private StringCache cache;

    public GameSettings Create()
    {
        return customizedSettings(new GameSettings());
    }

    public GameSettings customizedSettings(GameSettings defaultSettings)
    {
        return Customized(defaultSettings, cache);
    }

    public static GameSettings Customized(GameSettings defaultSettings, StringCache c)
    {
        try
        {
		    string settingsText = c.Get("Settings");
            JSONObject obj = JSONObject.Create(settingsText, -2, false, false);
            return GameSettings.JSONToSettings(obj, defaultSettings);
        }
        catch (Exception)
        {
        }

        // Reached only when reading, parsing or applying the JSON threw, in which case the
        // exception is swallowed.
        return defaultSettings;
    }
}
