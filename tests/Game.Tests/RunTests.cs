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

    [Fact]
    public void ARunFromTheMenuCollectsCoinsEndsOnAnObstacleAndIsBanked()
    {
        // A player past the tutorial who has joined the event and seen its popup.
        Assert.True(TestGame.WaitFor(() => NetworkController.eventServerClient.eventAvailable, 10));
        ProfileManager.profile.eventNewNotified = true;
        ProfileManager.tutorialState = TutorialController.TutorialState.Completed;
        int lCoins = ProfileManager.profile.coins;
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
        Assert.True(lStats.distance > 10);
        Assert.True(lStats.coins > 0);
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.Menu, 60 * 30));
        Assert.Equal(lCoins + lStats.coins, ProfileManager.profile.coins);
        Assert.Equal(lStats.totalScore, ProfileManager.profile.scoreRecord);
    }
}
