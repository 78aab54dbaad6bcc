/*
 * Holds single static instances of the sound, tile and character databases and initializes them
 * together at startup. Initialize runs characters, then sound, then tiles, timing each step, and
 * logs the times in debug builds.
 */
using System.Diagnostics;

using UnityEngine;
using Debug = UnityEngine.Debug;

public static class Database
{
    #region sounds
    /// <summary>
    /// Instances exist as soon as the class is first used but stay empty until Initialize fills
    /// them.
    /// </summary>
    public static readonly SoundDatabase Sound = new SoundDatabase();
    #endregion

    #region tiles
    public static readonly TileDatabase Tiles = new TileDatabase();
    #endregion

    #region characters
    public static readonly CharacterDatabase Characters = new CharacterDatabase();
    #endregion

    public static bool Initialize()
    {
        bool lResult = true;

        Stopwatch watcherCharacters = new Stopwatch();
        Stopwatch watcherSound = new Stopwatch();
        Stopwatch watcherTiles = new Stopwatch();

        watcherCharacters.Start();

        Characters.Initialize(false);

        watcherCharacters.Stop();

        watcherSound.Start();

        Sound.Initialize();

        watcherSound.Stop();

        watcherTiles.Start();

        Tiles.Initialize(false);

        watcherTiles.Stop();

        if (Debug.isDebugBuild)
        {
            System.TimeSpan lTimeSpan = watcherCharacters.Elapsed + watcherSound.Elapsed + watcherTiles.Elapsed;
            // Times print as hours:minutes:seconds; hours come from the truncated TotalHours, so
            // 90 minutes reads 01:30:00, and anything under a second reads 00:00:00.
            Debug.Log("Database Initialization Time\n" +
                      "Total : " + ((int)lTimeSpan.TotalHours).ToString("00") + ":" + lTimeSpan.Minutes.ToString("00") + ":" + lTimeSpan.Seconds.ToString("00") + "\n" + 
                      "Characters : " + ((int)watcherCharacters.Elapsed.TotalHours).ToString("00") + ":" + watcherCharacters.Elapsed.Minutes.ToString("00") + ":" + watcherCharacters.Elapsed.Seconds.ToString("00") + "\n" +
                      "Sound : " + ((int)watcherSound.Elapsed.TotalHours).ToString("00") + ":" + watcherSound.Elapsed.Minutes.ToString("00") + ":" + watcherSound.Elapsed.Seconds.ToString("00") + "\n" +
                      "Tiles : " + ((int)watcherTiles.Elapsed.TotalHours).ToString("00") + ":" + watcherTiles.Elapsed.Minutes.ToString("00") + ":" + watcherTiles.Elapsed.Seconds.ToString("00")
                      );
        }

        return lResult;
    }
}
