using System;
using System.IO;
using UnityEngine;
using Zenject;

/// <summary>
/// Reads and writes the player's save: the JSON of the converter, encrypted, in
/// &lt;persistent&gt;/saveGame.idl, with the same content in saveGameBak.idl in case the main file
/// is lost or damaged. Installers create it with new and inject it by hand while they bind, so it
/// only injects what every installer binds before that point.
/// </summary>
public class SaveLoad
{
    const string SAVE_FILE = "saveGame.idl";
    const string BACKUP_FILE = "saveGameBak.idl";

    /// <summary>
    /// Set when the save could not be copied from the legacy external folder: the game then keeps
    /// saving there.
    /// </summary>
    public static bool androidUsesExternal = false;

    [Inject] private Encryptor encryptor;
    [Inject] private PlayerDataLoader converter;
    [Inject] private TimeService timeService;

    public SaveLoad()
    {
    }

    public static string GetPersistentDataPath()
    {
        return androidUsesExternal ? AndroidFilePaths.GetExternalSavePath() : Application.persistentDataPath;
    }

    /// <summary>
    /// The saved player, from the backup when the main file is missing or unreadable, else a new
    /// player.
    /// </summary>
    public BaseData Load()
    {
        foreach (string file in new[] { SAVE_FILE, BACKUP_FILE })
        {
            if (FileExists(file))
            {
                try
                {
                    string text = encryptor.Decrypt(File.ReadAllText(pathOf(file)));
                    return JSONToBaseData(JSONObject.Create(text));
                }
                catch (Exception e)
                {
                    Debuggable.debug(this, "Could not read " + file + ": " + e.Message);
                }
            }
        }
        Debuggable.debug(this, "No readable save, starting a new player.");
        // A new player gets every field's default, as a save holding only its id would.
        return JSONToBaseData(new JSONObject(JSONObject.Type.OBJECT));
    }

    /// <summary>
    /// Stamps the save time and the reason, then writes the save.
    /// </summary>
    public void Save(BaseData data, string reason)
    {
        data.LastSaved = timeService.NowUTC().Ticks;
        SaveWithPreadjustedTime(data, reason);
    }

    /// <summary>
    /// Writes the save keeping the time stamps as they are (for data whose times were shifted).
    /// </summary>
    public void SaveWithPreadjustedTime(BaseData data, string reason)
    {
        data.LastSavedBy = reason;
        data.DeviceName = SystemInfo.deviceName;
        string text = encryptor.Encrypt(BaseDataToJSON(data).ToString());
        // The backup is written first, so one of the two files is always whole.
        File.WriteAllText(pathOf(BACKUP_FILE), text);
        File.WriteAllText(pathOf(SAVE_FILE), text);
        Debuggable.debug(this, "Saved: " + reason);
    }

    public JSONObject BaseDataToJSON(BaseData data)
    {
        JSONObject j = new JSONObject(JSONObject.Type.OBJECT);
        converter.fillJson(j, data);
        return j;
    }

    public BaseData JSONToBaseData(JSONObject j)
    {
        BaseData data = converter.Create();
        converter.fillBaseData(j, data);
        return data;
    }

    /// <summary>
    /// Whether a file of that name is in the persistent folder.
    /// </summary>
    public bool FileExists(string fileName)
    {
        return File.Exists(pathOf(fileName));
    }

    public void SaveTexture2DAsPNG(Texture2D texture, string fileName)
    {
        File.WriteAllBytes(pathOf(fileName), texture.EncodeToPNG());
    }

    /// <summary>
    /// The PNG of that name in the persistent folder as a width x height texture, or null when there
    /// is none.
    /// </summary>
    public static Texture2D LoadPNGAsTexture2D(string fileName, int width, int height)
    {
        string path = pathOf(fileName);
        if (!File.Exists(path))
        {
            return null;
        }
        Texture2D texture = new Texture2D(width, height);
        texture.LoadImage(File.ReadAllBytes(path));
        return texture;
    }

    static string pathOf(string fileName)
    {
        return Path.Combine(GetPersistentDataPath(), fileName);
    }
}
