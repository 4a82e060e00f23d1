/*
 * Tracks the current level number, game mode type and grid data, and switches scenes. LoadLevel
 * validates the number and calls Game's pre-load hook before changing any static state. It then
 * calls the leave hook, resets GameDesign, and loads the level scene on its own with the shared
 * scene added on top. LoadMainMenu clears the number and mode and loads the menu scene, and
 * ReloadLevel repeats the last LoadLevel arguments.
 */
using System;
using UnityEngine;

static class LevelLoader
{
    internal static int FirstLevelNumber = 1;
    /// <summary>
    /// Valid level numbers run from 1 to LevelCount inclusive.
    /// </summary>
    internal const int LevelCount = 7;

    internal class LevelData
    {
        /// <summary>
        /// Index is the level number minus one, and WidthCells and HeightCells give the level's
        /// grid size in cells.
        /// </summary>
        internal LevelData(string sceneName, int index, int widthCells, int heightCells)
        {
            SceneName = sceneName;
            Index = index;
            WidthCells = widthCells;
            HeightCells = heightCells;
        }

        internal string SceneName { get; private set; }
        internal int Index { get; private set; }
        internal int WidthCells { get; private set; }
        internal int HeightCells { get; private set; }
    }

    internal static LevelData CurrentLevelData { get; private set; }
    internal static int LevelNumber { get; private set; }
    internal static Type GameModeType { get; private set; }

    /// <summary>
    /// For example, 0 and 8 fail while 1 and 7 pass. The logging flag lets callers test a number
    /// without producing an error.
    /// </summary>
    internal static bool CheckLevelNumber(int levelNumber, bool printErrorToLog)
    {
        if (levelNumber <= 0 || levelNumber > LevelCount)
        {
            if (printErrorToLog)
            {
                Debug.LogError("Invalid level mode number: " + levelNumber + ", must be > 0 and <= " + LevelCount);
            }
            return false;
        }
        return true;
    }

    internal static void LoadLevel(int levelNumber, Type gameModeType)
    {
        if (!CheckLevelNumber(levelNumber, true))
        {
            return;
        }

        // Called before LevelNumber and GameModeType change, so any read of them inside this hook
        // still sees the previous level.
        Game.BeforeLoadingNewLevel();
        LevelNumber = levelNumber;
        GameModeType = gameModeType;
        // Each number maps to a fixed scene and grid. For example, 3 gives "Level_3" with index 2
        // and a 90 by 70 grid.
        if (LevelNumber == 1)
        {
            CurrentLevelData = new LevelData("Level_1", 0, 40, 40);
        }
        if (LevelNumber == 2)
        {
            CurrentLevelData = new LevelData("Level_2", 1, 60, 60);
        }
        if (LevelNumber == 3)
        {
            CurrentLevelData = new LevelData("Level_3", 2, 90, 70);
        }
        if (LevelNumber == 4)
        {
            CurrentLevelData = new LevelData("Level_4", 3, 110, 90);
        }
        if (LevelNumber == 5)
        {
            CurrentLevelData = new LevelData("Level_5", 4, 120, 120);
        }
        if (LevelNumber == 6)
        {
            CurrentLevelData = new LevelData("Level_6", 5, 150, 60);
        }
        if (LevelNumber == 7)
        {
            CurrentLevelData = new LevelData("Level_7", 6, 120, 120);
        }
        if (CurrentLevelData == null)
        {
            Debug.LogError("Can't load level. Bad level number: " + levelNumber);
            return;
        }

        Game.BeforeLeavingLevel();
        GameDesign.Reset();
        // The single-mode load replaces every open scene, then SharedScene is added additively, so
        // every level gets its contents.
        UnityEngine.SceneManagement.SceneManager.LoadScene(CurrentLevelData.SceneName);
        UnityEngine.SceneManagement.SceneManager.LoadScene("SharedScene", UnityEngine.SceneManagement.LoadSceneMode.Additive);
    }

    internal static void ReloadLevel()
    {
        // After LoadMainMenu, LevelNumber is 0, so a reload fails the number check and loads
        // nothing.
        LoadLevel(LevelNumber, GameModeType);
    }

    internal static void LoadMainMenu()
    {
        // CurrentLevelData is not cleared here, so it keeps the last level's data while the menu
        // is open.
        Game.BeforeLoadingNewLevel();
        LevelNumber = 0;
        GameModeType = null;
        Game.BeforeLeavingLevel();
        GameDesign.Reset();
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
    }
}
