/*
 * Stores a single SaveData record as JSON in a file under Application.persistentDataPath and reads
 * it back. A save overwrites the whole file. A load returns a default SaveData when the file is
 * missing or empty, and in the missing case it creates an empty file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

public class SaveGameManager
{
    [System.Serializable]
    public struct SaveData
    {
        public string userName;

        public string currentSkinID;
        public string currentHelmetID;

        public List<string> availableSkinsID;
        public List<string> availableHelmetsID;

        public bool soundMute;

        /// <summary>
        /// Mode could be, RIGHT_HANDED or LEFT_HANDED
        /// </summary>
        public PlayMode mode;

        public int playedGamesCount;

        public bool isRatedUs;

        public enum PlayMode
        {
            RIGHT_HANDED , LEFT_HANDED
        }

    }
    private const string FILE_NAME = "/SaveData.json";

    public static void SaveGameData(SaveData data)
    {
        string path = Application.persistentDataPath + FILE_NAME;
        // File.Create truncates an existing file, so each save fully replaces the previous record.
        FileStream fs = File.Create(path);

        var jsonData = JsonConvert.SerializeObject(data);

        Debug.Log("Saved Data : " + jsonData);

        byte[] infoToFile = new System.Text.UTF8Encoding(true).GetBytes(jsonData);

        fs.Write(infoToFile, 0, infoToFile.Length);
        fs.Dispose();
        fs.Close();
    }

    public static SaveData GetGameSavedData()
    {
        string path = Application.persistentDataPath + FILE_NAME;
        string extractedData = string.Empty;
        SaveData data = new SaveData();

        if (File.Exists(path))
        {
            using StreamReader reader = new StreamReader(path);
            // The loop keeps only the last line it reads; unformatted JsonConvert output has no
            // line breaks, so one saved record is that single line.
            while (!reader.EndOfStream)
            {
                extractedData = reader.ReadLine();
            }
            Debug.Log("Game Data : " + extractedData);

            if (!string.IsNullOrEmpty(extractedData))
                data = JsonConvert.DeserializeObject<SaveData>(extractedData);

            reader.Dispose();
            reader.Close();
        }
        else
        {
            // An empty file is left behind, so the next load finds the file, reads nothing and
            // again returns the default struct: null lists, zero counts and the RIGHT_HANDED mode.
            File.Create(path).Dispose();
        }

        return data;
    }
}
