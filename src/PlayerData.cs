/*
 * Keeps player settings and progress as string key/value pairs, both in memory and in a text file
 * of "key=value" lines under the persistent data path. Load reads the file once, or writes the
 * defaults when there is no file. The typed getters parse the stored text and add a missing key
 * with its default, and the setters store values as text. Nothing reaches disk until Save is
 * called. Level records use keys of the form "Levels.<level>.<game mode type>.<name>", so each
 * level and mode pair keeps its own values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

internal static class PlayerData
{
    /// <summary>
    /// This store is shared by all accessors; values are kept as text and parsed on each read.
    /// </summary>
    private static Dictionary<string, string> Data = new Dictionary<string, string>();
    /// <summary>
    /// Set after the first Load, so later calls return at once; Save does not check it.
    /// </summary>
    private static bool Loaded = false;

    private static string DataFileName
    {
        get { return Application.persistentDataPath + "/PlayerData.txt"; }
    }

    internal static void Load()
    {
        if (Loaded)
            return;

        // With no file yet, the defaults are written out at once, so the next start finds a file.
        if (!File.Exists(DataFileName))
        {
            SetIninitialParameters();
            Save();
            Loaded = true;
            return;
        }

        // This replaces whatever was stored before loading, including keys added by getters called
        // earlier.
        Data = new Dictionary<string, string>();

        try
        {
            using (StreamReader reader = new StreamReader(DataFileName))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Lines are split on every '=', so only lines with exactly one '=' are loaded;
                    // "a=b=c", an empty line or a line without '=' is logged and skipped.
                    string[] split_string = line.Split('=');

                    if (split_string.Length == 2)
                    {
                        // A repeated key makes Add throw, which stops reading and goes to the
                        // catch below with the lines read so far kept.
                        Data.Add(split_string[0], split_string[1]);
                    }
                    else
                    {
                        Debug.LogError("Error while parsing PlayerData file. Bad line '" + line + "'");
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to read Player data file. " + e.Message);

            // On a read failure the defaults are laid over whatever entries were read before it.
            SetIninitialParameters();
        }

        // Levels 1 to 3 are enabled on every load, whatever the file says.
        SetParametersAfterLoading();

        Loaded = true;
    }

    internal static void Save()
    {
        try
        {
            // A StreamWriter built from a path overwrites the file, so after a successful save the
            // file holds exactly the current entries.
            using (StreamWriter writer = new StreamWriter(DataFileName))
            {
                foreach (var item in Data)
                {
                    writer.WriteLine(item.Key + '=' + item.Value);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to save Player data file. " + e.Message);
        }
    }

    internal static void PrintDebug()
    {
        Debug.Log("Player data dictionary.");
        foreach (var item in Data)
        {
            Debug.Log(item.Key + '=' + item.Value);
        }
    }

    internal static int GetInt(string key, int defaultValue = 0)
    {
        // A missing key is added with the default as text, so it is written on the next Save. A
        // stored value that fails to parse makes the getter return the default, but the value
        // stays in the dictionary unchanged.
        if (!Data.ContainsKey(key))
        {
            Data.Add(key, defaultValue.ToString());
            Debug.Log("Player data doesn't have key '" + key + "'. Key will be added with default value: " + defaultValue.ToString());
        }

        int value;
        if (Int32.TryParse(Data[key], out value))
            return value;

        Debug.LogError("Failed to parse '" + Data[key] + "' as int.");
        return defaultValue;
    }

    internal static float GetFloat(string key, float defaultValue = 0.0f)
    {
        if (!Data.ContainsKey(key))
        {
            Data.Add(key, defaultValue.ToString());
            Debug.Log("Player data doesn't have key '" + key + "'. Key will be added with default value: " + defaultValue.ToString());
        }

        float value;
        if (float.TryParse(Data[key], out value))
            return value;

        Debug.LogError("Failed to parse '" + Data[key] + "' as float.");
        return defaultValue;
    }

    internal static bool GetBool(string key, bool defaultValue = false)
    {
        if (!Data.ContainsKey(key))
        {
            Data.Add(key, defaultValue.ToString());
            Debug.Log("Player data doesn't have key '" + key + "'. Key will be added with default value: " + defaultValue.ToString());
        }

        bool value;
        if (bool.TryParse(Data[key], out value))
            return value;

        Debug.LogError("Failed to parse '" + Data[key] + "' as bool.");
        return defaultValue;
    }

    /// <summary>
    /// Unlike the typed getters, this does no parsing and returns the stored text as it is.
    /// </summary>
    internal static string GetString(string key, string defaultValue = "")
    {
        if (!Data.ContainsKey(key))
        {
            Data.Add(key, defaultValue);
            Debug.Log("Player data doesn't have key '" + key + "'. Key will be added with default value: " + defaultValue);
        }

        return Data[key];
    }

    internal static bool HasKey(string key)
    {
        return Data.ContainsKey(key);
    }

    /// <summary>
    /// Stores the value as its ToString text, either adding the key or overwriting it; the other
    /// Set overloads work the same way.
    /// </summary>
    internal static void Set(string key, int value)
    {
        if (!Data.ContainsKey(key))
            Data.Add(key, value.ToString());
        else
            Data[key] = value.ToString();
    }

    internal static void Set(string key, float value)
    {
        if (!Data.ContainsKey(key))
            Data.Add(key, value.ToString());
        else
            Data[key] = value.ToString();
    }

    internal static void Set(string key, bool value)
    {
        if (!Data.ContainsKey(key))
            Data.Add(key, value.ToString());
        else
            Data[key] = value.ToString();
    }

    internal static void Set(string key, string value)
    {
        if (!Data.ContainsKey(key))
            Data.Add(key, value);
        else
            Data[key] = value;
    }
    
    internal static bool HasBestTime(int level, Type gameModeType)
    {
        return HasValueForLevel("BestTime", level, gameModeType);
    }

    internal static void SetBestTime(int level, Type gameModeType, float timeSeconds)
    {
        SetValueForLevel("BestTime", timeSeconds, level, gameModeType);
    }

    internal static float GetBestTime(int level, Type gameModeType)
    {
        return GetFloatValueForLevel("BestTime", level, gameModeType);
    }

    /// <summary>
    /// Returns true when newTime is stored. That always happens when there is no record yet;
    /// otherwise it happens only when newTime beats the record in the direction biggerIsBest picks.
    /// For example, a record of 40 with newTime 35 and biggerIsBest false gives a new record, and
    /// an equal time never replaces a record.
    /// </summary>
    internal static bool UpdateBestTime(int level, Type gameModeType, float newTime, bool biggerIsBest)
    {
        if (HasBestTime(level, gameModeType))
        {
            float bestTime = GetBestTime(level, gameModeType);

            if ((bestTime < newTime && biggerIsBest) || (bestTime > newTime && !biggerIsBest))
            {
                SetBestTime(level, gameModeType, newTime);
                return true;
            }
        }
        else 
        {
            SetBestTime(level, gameModeType, newTime);
            return true;
        }
        return false;
    }

    internal static bool HasValueForLevel(string valueName, int level, Type gameModeType)
    {
        // The Type is concatenated through its ToString, which is its full name, so level 2 and a
        // mode type Foo give "Levels.2.Foo.BestTime".
        return HasKey("Levels." + level + "." + gameModeType + "." + valueName);
    }

    internal static void SetValueForLevel(string valueName, int value, int level, Type gameModeType)
    {
        Set("Levels." + level + "." + gameModeType + "." + valueName, value);
    }

    internal static void SetValueForLevel(string valueName, float value, int level, Type gameModeType)
    {
        Set("Levels." + level + "." + gameModeType + "." + valueName, value);
    }

    internal static int GetIntValueForLevel(string valueName, int level, Type gameModeType)
    {
        return GetInt("Levels." + level + "." + gameModeType + "." + valueName);
    }

    internal static float GetFloatValueForLevel(string valueName, int level, Type gameModeType)
    {
        return GetFloat("Levels." + level + "." + gameModeType + "." + valueName);
    }

    internal static void SetLevelEnabled(int level, bool enabled)
    {
        Set("Levels." + level + ".Enabled", enabled);
    }

    internal static bool GetLevelEnabled(int level)
    {
        // A level with no entry reads as false, and the entry is added as "False".
        return GetBool("Levels." + level + ".Enabled");
    }

    /// <summary>
    /// True only when every level from FirstLevelNumber to FirstLevelNumber + LevelCount - 1 has
    /// under one second of played time in this mode; with zero levels it returns true.
    /// </summary>
    internal static bool IsFirstTimePlayed(Type gameModeType)
    {
        for (int i = 0; i < LevelLoader.LevelCount; i++)
            if (!IsFirstTimePlayed(i + LevelLoader.FirstLevelNumber, gameModeType))
                return false;

        return true;
    }

    internal static bool IsFirstTimePlayed(int level, Type gameModeType)
    {
        // A level with no record reads as 0 here and so counts as not played; the read also adds
        // the key with 0.
        return GetFloatValueForLevel("PlayedTime", level, gameModeType) < 1.0f;
    }

    internal static void UpdatePlayedTime(int level, Type gameModeType, float time)
    {
        // Adds to the stored total, so the first call starts from 0.
        SetValueForLevel("PlayedTime", GetFloatValueForLevel("PlayedTime", level, gameModeType) + time, level, gameModeType);
    }

    internal static bool GetNeedShowGameModeInfo(Type gameModeType)
    {
        // Defaults to true, so mode information shows until it is turned off.
        return GetBool("GameModes." + gameModeType + ".ShowInformation", true);
    }

    internal static void SetNeedShowGameModeInfo(Type gameModeType, bool needShow)
    {
        Set("GameModes." + gameModeType + ".ShowInformation", needShow);
    }

    internal static void SetMusicVolume(float volume)
    {
        Set("MusicVolume", volume);
    }

    internal static float GetMusicVolume()
    {
        return GetFloat("MusicVolume", 1.0f);
    }

    internal static void SetCameraSpeedFactor(float factor)
    {
        Set("CameraSpeedFactor", factor);
    }

    internal static float GetCameraSpeedFactor()
    {
        return GetFloat("CameraSpeedFactor", 1.0f);
    }

    internal static void SetCameraZoomSpeedFactor(float factor)
    {
        Set("CameraZoomSpeedFactor", factor);
    }

    internal static float GetCameraZoomSpeedFactor()
    {
        return GetFloat("CameraZoomSpeedFactor", 1.0f);
    }

    internal static void SetPostEffectsEnabled(bool value)
    {
        Set("PostEffectsEnabled", value);
    }

    internal static bool GetPostEffectsEnabled()
    {
        return GetBool("PostEffectsEnabled", true);
    }

    private static void SetIninitialParameters()
    {
        // These are the defaults for a first start; levels 1 to 3 are unlocked and the others read
        // as locked until set.
        SetLevelEnabled(1, true);
        SetLevelEnabled(2, true);
        SetLevelEnabled(3, true);

        SetMusicVolume(1.0f);
        SetCameraSpeedFactor(1.0f);
        SetCameraZoomSpeedFactor(1.0f);
        SetPostEffectsEnabled(true);
    }

    private static void SetParametersAfterLoading()
    {
        SetLevelEnabled(1, true);
        SetLevelEnabled(2, true);
        SetLevelEnabled(3, true);
    }
}
