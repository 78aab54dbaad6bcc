// Test helper: a new device for each test (no scene, an empty persistent data folder, outside
// addresses on this machine) and the frame loop the host would run.
using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    public const float FrameTime = 1f / 60f;
    static FtpServer sErrorLogHost;
    const int LocalPagePort = 50871;

    public static string NewDevice()
    {
        if (sErrorLogHost == null)
        {
            sErrorLogHost = new FtpServer(0, Path.Combine(Path.GetTempPath(), "game-tests-ftp"));
            sErrorLogHost.Start();
            Environment.SetEnvironmentVariable("GAME_FTP_ADDRESS", "ftp://127.0.0.1:" + sErrorLogHost.port);
            // A page on this machine that answers every request: the network is reachable.
            var lPage = new HttpListener();
            lPage.Prefixes.Add("http://127.0.0.1:" + LocalPagePort + "/");
            lPage.Start();
            new Thread(() => { while (true) { HttpListenerContext lContext = lPage.GetContext(); lContext.Response.Close(); } }) { IsBackground = true }.Start();
            foreach (string lName in new[] { "GAME_EVENT_SERVER_URL", "GAME_NETWORK_TIME_URL", "GAME_REACHABILITY_URL" })
                Environment.SetEnvironmentVariable(lName, "http://127.0.0.1:" + LocalPagePort + "/");
        }
        Engine.Reset();
        Resources.root = Path.Combine(AppContext.BaseDirectory, "Resources");
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Application.persistentDataPath);
        PlayerPrefs.Reload();
        return Application.persistentDataPath;
    }

    public static void Frames(int iCount)
    {
        for (int i = 0; i < iCount; i++) Engine.Frame(FrameTime);
    }

    /// <summary>Runs frames until the condition holds; false when it never did.</summary>
    public static bool RunUntil(Func<bool> iCondition, int iMaxFrames)
    {
        for (int i = 0; i < iMaxFrames; i++)
        {
            if (iCondition()) return true;
            Engine.Frame(FrameTime);
        }
        return iCondition();
    }
}
