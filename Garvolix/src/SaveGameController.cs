using System.IO;
using UnityEngine;

/// <summary>
/// Saves GameState into json file
/// </summary>
public class SaveGameController
{
    /// <summary>
    /// The file name of the only save that can be loaded when restarting the game.
    /// </summary>
    public const string SaveGameFilename = "SaveGame";

    /// <summary>
    /// Resource path to the default save.
    /// </summary>
    public static string DefaultSaveGamePath = "Config/DefaultSave";

    /// <summary>
    /// Full path to saves.
    /// </summary>
    public static string SaveGamePath = Application.persistentDataPath + "/";

    /// <summary>
    /// Constructor.
    /// </summary>
    public SaveGameController()
    {
    }

    /// <summary>
    /// Creates save from game state and naming it as parameter filename.
    /// </summary>
    /// <param name="gameState">Game state for saving</param>
    /// <param name="filename">Name of the save</param>
    public static void SaveLocalSaveGame(GameState gameState, string filename = SaveGameFilename)
    {
        // The pretty-printed string is built twice, once for the log and once for the file.
        IEncoder encoder = new JSONEncoder(JSONObject.nullJO);
        encoder.Add("gameState", (IEncodable)gameState);
        Debug.Log("Serialized GameState - also saved to file!\n" + encoder.GetString(true));

        SaveLocalSaveGame(encoder.GetString(true), filename);
    }

    /// <summary>
    /// Saves GameState as string with name filename. 
    /// If file already exists, overwrites existing one. 
    /// </summary>
    /// <param name="gameStateStr"></param>
    /// <param name="filename"></param>
    public static void SaveLocalSaveGame(string gameStateStr, string filename)
    {
        // File.WriteAllText replaces any existing file and throws if the folder is missing or not
        // writable.
        File.WriteAllText(GetSaveGameFullPath(filename), gameStateStr);
    }

    /// <summary>
    /// Returns full path to the saved game from the file name.
    /// </summary>
    /// <param name="filename">The name of the file from which the data we want to read.</param>
    /// <returns>Absolute path to the save game.</returns>
    public static string GetSaveGameFullPath(string filename)
    {
        // Appends ".sav", so filename must come without an extension. DeleteAllSaves matches files
        // by this extension.
        return SaveGamePath + filename + ".sav";
    }

    /// <summary>
    /// Returns save game with the name filename if it exists.
    /// </summary>
    /// <param name="filename">Name of the save game</param>
    /// <returns>Save game</returns>
    public static string GetLocalSaveGameString(string filename = SaveGameFilename)
    {
        var fullPath = GetSaveGameFullPath(filename);
        if (File.Exists(fullPath))
        {
            return File.ReadAllText(fullPath);
        }
        // Returns null when the file is missing, so callers have to handle null.
        return null;
    }

    /// <summary>
    /// Gets default save game. That is save with unlocked all levels.
    /// </summary>
    /// <returns>Default save game.</returns>
    public static string GetDefaultSaveGameString()
    {
        // Returns null when the resource cannot be loaded.
        TextAsset textAsset = Assets.Load<TextAsset>(DefaultSaveGamePath, null);
        if (textAsset != null)
        {
            return textAsset.text;
        }
        return null;
    }

    /// <summary>
    /// Deleting save with name filename. Can be used to delete last or any other available saves.
    /// </summary>
    /// <param name="filename"></param>
    public static void DeleteSave(string filename = SaveGameFilename)
    {
        var fullPath = GetSaveGameFullPath(filename);
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }

        // SaveGameReset fires only for the main save slot, and it fires even when no file existed.
        if (filename == SaveGameFilename)
        {
            EventManager.Instance.CallEvent(EventData.Create(GameEvent.SaveGameReset, StateManager.Instance));
        }
    }

    /// <summary>
    /// Deletes all saves.
    /// </summary>
    public static void DeleteAllSaves()
    {
        var folder = new DirectoryInfo(SaveGamePath);
        // Deletes only *.sav files at the top level of the save folder. The reset event fires even
        // when there were none.
        foreach (var saveFile in folder.GetFiles("*.sav"))
        {
            saveFile.Delete();
        }

        EventManager.Instance.CallEvent(EventData.Create(GameEvent.SaveGameReset, StateManager.Instance));
    }
}
