// Stand-in for the platform game service (Google Play Games on Android: sign-in, saved games and
// leaderboard). It signs the local player in through Social, keeps the saved game in a file in the
// persistent data folder, hands it to CloudSaveFileStringLoaded after each sign-in, and records and
// logs the scores reported to the leaderboard; the leaderboard UI logs them best first.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class PlatformGameService
{
    private const string SavedGameFileName = "PlatformSavedGame.txt";

    private static bool mInitialized;

    public static event Action<string> CloudSaveFileStringLoaded;

    public static bool isPlayerConnected { get; private set; }

    /// <summary>
    /// True once the saved games were read after a sign-in, so that a save cannot overwrite a saved
    /// game not yet seen.
    /// </summary>
    public static bool firstTimeSnapShotsLoaded { get; private set; }

    /// <summary>
    /// The scores reported to the leaderboard, in order.
    /// </summary>
    public static readonly List<int> reportedScores = new List<int>();

    private static string savedGamePath
    {
        get { return Path.Combine(Application.persistentDataPath, SavedGameFileName); }
    }

    /// <summary>
    /// Signs the player in on the first call only; later calls do nothing.
    /// </summary>
    public static void Initialize()
    {
        if (mInitialized)
        {
            return;
        }
        mInitialized = true;
        Connect();
    }

    public static void Connect()
    {
        Social.localUser.Authenticate(OnAuthenticated);
    }

    public static void Disconnect()
    {
        isPlayerConnected = false;
    }

    public static void ShowLeaderboard()
    {
        Debug.Log("PlatformGameService: leaderboard " + string.Join(", ", reportedScores.OrderByDescending(iScore => iScore)));
        Social.ShowLeaderboardUI();
    }

    public static void ReportLeaderboard(SessionStats iSessionStats)
    {
        if (!isPlayerConnected)
        {
            return;
        }
        reportedScores.Add(iSessionStats.totalScore);
        Debug.Log("PlatformGameService: reported score " + iSessionStats.totalScore);
    }

    public static void TrySaveGame(string iData)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(savedGamePath, iData);
    }

    private static void OnAuthenticated(bool iSuccess)
    {
        isPlayerConnected = iSuccess;
        if (!iSuccess)
        {
            return;
        }

        firstTimeSnapShotsLoaded = true;
        if (File.Exists(savedGamePath) && CloudSaveFileStringLoaded != null)
        {
            CloudSaveFileStringLoaded(File.ReadAllText(savedGamePath));
        }
    }
}
