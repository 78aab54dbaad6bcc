// Test helper: a new device for each test (no scene, an empty persistent data folder, outside
// addresses on this machine) and the frame loop the host would run.
using System;
using System.Diagnostics;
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
    const int EventServerPort = 50872;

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
            foreach (string lName in new[] { "GAME_NETWORK_TIME_URL", "GAME_REACHABILITY_URL" })
                Environment.SetEnvironmentVariable(lName, "http://127.0.0.1:" + LocalPagePort + "/");
            StartEventServer();
        }
        Engine.Reset();
        Resources.root = Path.Combine(AppContext.BaseDirectory, "Resources");
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Application.persistentDataPath);
        PlayerPrefs.Reload();
        return Application.persistentDataPath;
    }

    /// <summary>The event server stand-in (stubs/EventServer), holding the event "Winter Run".</summary>
    static void StartEventServer()
    {
        Process lProcess = Process.Start(new ProcessStartInfo("dotnet", $"\"{BuiltProgram("stubs/EventServer", "EventServer")}\" {EventServerPort} 7 \"Winter Run\" Coins 1000") { RedirectStandardOutput = true });
        AppDomain.CurrentDomain.ProcessExit += (_, _) => lProcess.Kill();
        while (!lProcess.StandardOutput.ReadLine().Contains("Application started")) { }
        Environment.SetEnvironmentVariable("GAME_EVENT_SERVER_URL", "http://127.0.0.1:" + EventServerPort + "/");
    }

    /// <summary>A program of this repository as built with the tests (same configuration and framework).</summary>
    public static string BuiltProgram(string iProjectFolder, string iName) =>
        Path.Combine(AppContext.BaseDirectory.Replace("tests/Game.Tests", iProjectFolder), iName + ".dll");

    /// <summary>The player program, a process of its own on the device folder, fed the commands: its log.</summary>
    public static string Play(string iData, string iArguments, string iCommands)
    {
        Process lProcess = Process.Start(new ProcessStartInfo("dotnet", $"\"{BuiltProgram("player", "Player")}\" --data \"{iData}\" {iArguments}") { RedirectStandardInput = true, RedirectStandardOutput = true });
        lProcess.StandardInput.Write(iCommands);
        lProcess.StandardInput.Close();
        string lLog = lProcess.StandardOutput.ReadToEnd();
        lProcess.WaitForExit();
        return lLog;
    }

    public static void Frames(int iCount)
    {
        for (int i = 0; i < iCount; i++) Engine.Frame(FrameTime);
    }

    /// <summary>A finger down and up at a screen point (pixels, origin bottom-left).</summary>
    public static void Tap(float iX, float iY)
    {
        Input.AddTouch(new Touch { phase = TouchPhase.Began, position = new Vector2(iX, iY) });
        Frames(1);
        Input.AddTouch(new Touch { phase = TouchPhase.Ended, position = new Vector2(iX, iY) });
        Frames(1);
    }

    /// <summary>Runs frames, 10 ms of real time apart, until an answer from outside makes the condition hold.</summary>
    public static bool WaitFor(Func<bool> iCondition, float iSeconds)
    {
        Stopwatch lClock = Stopwatch.StartNew();
        while (!iCondition() && lClock.Elapsed.TotalSeconds < iSeconds)
        {
            Engine.Frame(FrameTime);
            Thread.Sleep(10);
        }
        return iCondition();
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
