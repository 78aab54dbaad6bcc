using Assets.Scripts.Network;
using UnityEngine;
using Xunit;

[Collection("booted game")]
public class RunTests
{
    readonly BootedGame mGame;
    public RunTests(BootedGame iGame) { mGame = iGame; }

    /// <summary>Starts a run from the main menu as a player past the tutorial who has joined the event and seen its popup.</summary>
    SessionStats StartRun()
    {
        Assert.True(TestGame.WaitFor(() => NetworkController.eventServerClient.eventAvailable, 10));
        ProfileManager.profile.eventNewNotified = true;
        ProfileManager.tutorialState = TutorialController.TutorialState.Completed;
        mGame.menu.state = MainMenuGui.State.Main;
        TestGame.Frames(300);
        Random.InitState(3);
        TestGame.Tap(578, 129);
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.RunSession, 120));
        return ((RunSuperState)mGame.gameManager.gameState).sessionStats;
    }

    bool RunEnds() => TestGame.RunUntil(() => mGame.state == GameManager.GameState.Menu, 60 * 60);

    [Fact]
    public void ARunFromTheMenuCollectsCoinsEndsOnAnObstacleAndIsBanked()
    {
        int lCoins = ProfileManager.profile.coins;
        SessionStats lStats = StartRun();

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
        Assert.True(RunEnds());
        Assert.Equal(lCoins + lStats.coins, ProfileManager.profile.coins);
        Assert.Equal(lStats.totalScore, ProfileManager.profile.scoreRecord);
    }

    [Fact]
    public void TheMonsterButtonTransformsTheRunnerUntilTheMonsterTimeRunsOut()
    {
        ProfileManager.profile.monsterCharges = 1;
        SessionStats lStats = StartRun();
        RoadRunner lRunner = CommonObjects.runnerController;
        // Three quick taps on the monster button, shown a few seconds into the run.
        TestGame.Frames(300);
        for (int i = 0; i < 3; i++) TestGame.Tap(618, 138);
        TestGame.Frames(1);
        Assert.Same(lRunner.monster, lRunner.avatar);
        Assert.Equal(0, ProfileManager.profile.monsterCharges);
        Assert.True(TestGame.RunUntil(() => lRunner.avatar != lRunner.monster, 60 * 31));
        Assert.False(lRunner.knockedOut);
        Assert.True(RunEnds());
        Assert.Equal(1, lStats.mutations);
    }

    [Fact]
    public void AChallengeCompletedInARunGivesItsKeyAtTheEndAndIsReplaced()
    {
        Challenge[] lChallenges = { new RunDistanceInARunChallenge(1), new CollectGemsChallenge(99), new CatchIgorChallenge(99) };
        ProfileManager.profile.challenges = (Challenge[])lChallenges.Clone();
        int lKeys = ProfileManager.profile.keys;
        StartRun();
        Assert.True(RunEnds());
        Assert.Equal(lKeys + 1, ProfileManager.profile.keys);
        Challenge[] lNow = CommonObjects.challengeController.activeChallenges;
        Assert.DoesNotContain(lNow[0].category, new[] { Challenge.ChallengeCategory.Distance, Challenge.ChallengeCategory.Gems, Challenge.ChallengeCategory.CatchIgor });
        Assert.Equal(lChallenges[1..], lNow[1..]);
    }
}
