// The host's part of the game, standing in for the scene and the device: it creates the scene's one
// GameObject holding RootGameScript, sets the device up, drives the engine's frame loop at 60 frames
// a second of game time and feeds the device input from the commands read on standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Game time advances only through Frames, so the engine sees input at fixed 1/60 s steps, however
/// fast the commands arrive.
/// </summary>
public static class Player
{
    /// <summary>
    /// This is both the engine's step and each fed touch's deltaTime, so `wait 2s` becomes 2 /
    /// (1/60) = 120 frames.
    /// </summary>
    const float FrameTime = 1f / 60f;
    static readonly CultureInfo sInvariant = CultureInfo.InvariantCulture;

    public static int Main(string[] iArgs)
    {
        for (int i = 0; i < iArgs.Length; i++)
        {
            switch (iArgs[i])
            {
                case "--data": Application.persistentDataPath = Path.GetFullPath(iArgs[++i]); break;
                case "--debug": UnityEngine.Debug.isDebugBuild = true; break;
                case "--language":
                    // An unrecognised language name jumps to the usage message and exits with code
                    // 2.
                    if (!Enum.TryParse(iArgs[++i], out SystemLanguage lLanguage)) goto default;
                    Application.systemLanguage = lLanguage;
                    break;
                case "--size":
                    // `--size 480x800` gives width 480 and height 800, and only the first two
                    // pieces after splitting on 'x' are read.
                    string[] lSize = iArgs[++i].Split('x');
                    Screen.width = int.Parse(lSize[0]);
                    Screen.height = int.Parse(lSize[1]);
                    break;
                default:
                    Console.Error.WriteLine("usage: Player [--data DIR] [--size WxH] [--debug] [--language English]");
                    return 2;
            }
        }
        // The outside addresses point at this machine unless set: the event server stand-in
        // (stubs/EventServer) serves the event, the network time and the reachability check.
        foreach (string lName in new[] { "GAME_EVENT_SERVER_URL", "GAME_NETWORK_TIME_URL", "GAME_REACHABILITY_URL" })
            Environment.SetEnvironmentVariable(lName, Environment.GetEnvironmentVariable(lName) ?? "http://127.0.0.1:5080/");
        Environment.SetEnvironmentVariable("GAME_FTP_ADDRESS", Environment.GetEnvironmentVariable("GAME_FTP_ADDRESS") ?? "ftp://127.0.0.1:2121");
        // The folder is created before the first frame, so anything the game writes there on
        // start-up has a place to go.
        Directory.CreateDirectory(Application.persistentDataPath);
        new GameObject("Root").AddComponent<RootGameScript>();
        // One frame passes before the first command is read.
        Frames(1);

        string lLine;
        while ((lLine = Console.ReadLine()) != null)
        {
            string[] lWords = lLine.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Runs of spaces collapse, and a blank line or one starting with # is neither echoed
            // nor run.
            if (lWords.Length == 0 || lWords[0].StartsWith("#")) continue;
            // The echo marks which command the following output belongs to.
            Console.WriteLine("> " + lLine.Trim());
            try
            {
                // Run returns false only for quit; that and the end of input both end with exit
                // code 0.
                if (!Run(lWords)) break;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // Only parse and argument errors are reported here, and the loop goes on to the
                // next command.
                Console.WriteLine("? " + e.Message + " (commands: tap X Y, hold X Y FRAMES, swipe left|right|up|down, tilt X, back, wait N | wait Ns, screen, quit)");
            }
        }
        return 0;
    }

    static bool Run(string[] iWords)
    {
        switch (iWords[0])
        {
            // Start and end coincide, so Touch feeds Began then Ended, three frames in all with
            // the closing frame.
            case "tap": Touch(Point(iWords, 1), Point(iWords, 1), 0); break;
            // `hold 100 200 30` keeps the finger still for 30 frames (half a second), 33 frames in
            // total.
            case "hold": Touch(Point(iWords, 1), Point(iWords, 1), int.Parse(iWords[3])); break;
            case "swipe":
                Vector2 lCentre = new Vector2(Screen.width / 2f, Screen.height / 2f);
                // A swipe always starts at the screen centre and travels a third of the width,
                // even up or down; on 480x800, right goes from (240,400) to (400,400).
                float lReach = Screen.width / 3f;
                Vector2 lDirection = iWords[1] switch
                {
                    "left" => -Vector2.right, "right" => Vector2.right, "up" => Vector2.up, "down" => -Vector2.up,
                    _ => throw new ArgumentException("swipe left|right|up|down")
                };
                Touch(lCentre, lCentre + lDirection * lReach, 0);
                break;
            // x comes from the command while y stays -1 and z stays 0, and one frame lets the game
            // read it.
            case "tilt": Input.acceleration = new Vector3(float.Parse(iWords[1], sInvariant), -1f, 0f); Frames(1); break;
            case "back": Input.PressKey(KeyCode.Escape); Frames(1); break;
            case "wait":
                string lAmount = iWords[1];
                // A trailing s means seconds rounded to whole frames (0.5s gives 30 and 0.01s
                // gives 0.6, which rounds to 1); without it the number counts frames.
                Frames(lAmount.EndsWith("s") ? (int)Math.Round(float.Parse(lAmount.TrimEnd('s'), sInvariant) / FrameTime) : int.Parse(lAmount));
                break;
            case "screen": foreach (string lItem in ScreenView.Describe()) Console.WriteLine(lItem); break;
            case "quit": return false;
            default: throw new ArgumentException("unknown command " + iWords[0]);
        }
        return true;
    }

    /// <summary>
    /// The invariant culture makes a decimal point parse on any locale, and a missing word raises
    /// IndexOutOfRangeException, which Main reports.
    /// </summary>
    static Vector2 Point(string[] iWords, int iAt) =>
        new Vector2(float.Parse(iWords[iAt], sInvariant), float.Parse(iWords[iAt + 1], sInvariant));

    /// <summary>One finger: down at the start, moved to the end over a few frames, held, then lifted.</summary>
    static void Touch(Vector2 iFrom, Vector2 iTo, int iHoldFrames)
    {
        Feed(TouchPhase.Began, iFrom, iFrom);
        Vector2 lLast = iFrom;
        if (iTo != iFrom)
        {
            // A differing end is reached in three Moved steps at thirds of the way: from x 240 to
            // 400 they land at 293.3, 346.7 and 400, each with a delta of about 53.3.
            for (int i = 1; i <= 3; i++)
            {
                Vector2 lAt = Vector2.Lerp(iFrom, iTo, i / 3f);
                Feed(TouchPhase.Moved, lAt, lLast);
                lLast = lAt;
            }
        }
        // Stationary and Ended are fed at the last position, so a swipe lifts at its end point.
        for (int i = 0; i < iHoldFrames; i++) Feed(TouchPhase.Stationary, lLast, lLast);
        Feed(TouchPhase.Ended, lLast, lLast);
        Frames(1);
    }

    static void Feed(TouchPhase iPhase, Vector2 iAt, Vector2 iBefore)
    {
        // Every touch is finger 0 with tapCount 1, and each is followed by exactly one frame, so
        // the game sees one phase per frame.
        Input.AddTouch(new Touch { fingerId = 0, phase = iPhase, position = iAt, deltaPosition = iAt - iBefore, deltaTime = FrameTime, tapCount = 1 });
        Frames(1);
    }

    static void Frames(int iCount)
    {
        for (int i = 0; i < iCount; i++) Engine.Frame(FrameTime);
    }
}
