using System.Collections.Generic;
using Assets.Scripts.Network;
using UnityEngine;
using Xunit;

[Collection("booted game")]
public class RunTests
{
    readonly BootedGame mGame;
    public RunTests(BootedGame iGame) { mGame = iGame; }

    static void Tap(Vector2 iAt)
    {
        Input.AddTouch(new Touch { phase = TouchPhase.Began, position = iAt });
        TestGame.Frames(1);
        Input.AddTouch(new Touch { phase = TouchPhase.Ended, position = iAt });
        TestGame.Frames(1);
    }

    /// <summary>A run from the main menu: the device sweeps the lanes until an obstacle knocks the
    /// runner out, and the resurrection screen's countdown ends the run.</summary>
    SessionStats PlayARun()
    {
        // A player past the tutorial who has joined the event and seen its popup.
        Assert.True(TestGame.WaitFor(() => NetworkController.eventServerClient.eventAvailable, 10));
        ProfileManager.profile.eventNewNotified = true;
        ProfileManager.tutorialState = TutorialController.TutorialState.Completed;
        mGame.menu.state = MainMenuGui.State.Main;
        TestGame.Frames(300);
        Random.InitState(3);
        Tap(new Vector2(578, 129));
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.RunSession, 120));
        SessionStats lStats = ((RunSuperState)mGame.gameManager.gameState).sessionStats;

        // The device is tilted left, upright, right, upright, a second each, sweeping the lanes.
        float[] lTilts = { -0.6f, 0f, 0.6f, 0f };
        for (int i = 0; i < 60 * 60 && !CommonObjects.runnerController.knockedOut; i++)
        {
            Input.acceleration = new Vector3(lTilts[i / 60 % 4], -1f, 0f);
            TestGame.Frames(1);
        }
        Input.acceleration = new Vector3(0f, -1f, 0f);
        Assert.True(CommonObjects.runnerController.knockedOut);
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.Menu, 60 * 30));
        return lStats;
    }

    [Fact]
    public void ARunFromTheMenuCollectsCoinsEndsOnAnObstacleAndIsBanked()
    {
        int lCoins = ProfileManager.profile.coins;
        SessionStats lStats = PlayARun();
        Assert.True(lStats.distance > 10);
        Assert.True(lStats.coins > 0);
        Assert.Equal(lCoins + lStats.coins, ProfileManager.profile.coins);
        Assert.Equal(lStats.totalScore, ProfileManager.profile.scoreRecord);
    }

    [Fact]
    public void ARunsEndReportsItsScoreToTheLeaderboard()
    {
        int lReported = PlatformGameService.reportedScores.Count;
        SessionStats lStats = PlayARun();
        Assert.Equal(lReported + 1, PlatformGameService.reportedScores.Count);
        Assert.Equal(lStats.totalScore, PlatformGameService.reportedScores[lReported]);
    }

    [Fact]
    public void ARunsEndRecordsItsCoinsAsASourceAndTheFirstRunMilestoneOnce()
    {
        var lLog = new List<string>();
        System.Action<string, string, LogType> lListener = (_message, _, _) => lLog.Add(_message);
        ProfileManager.profile.firstSessionStarted = false;
        Application.logMessageReceived += lListener;
        SessionStats lFirst = PlayARun(), lSecond = PlayARun();
        Application.logMessageReceived -= lListener;
        foreach (SessionStats lStats in new[] { lFirst, lSecond })
            Assert.Contains("GameAnalytics: resource event Source Coins " + lStats.coins + " Run Session Session End", lLog);
        Assert.Single(lLog, _message => _message.Contains("Progression:FirstRunSessionStarted"));
    }
}
