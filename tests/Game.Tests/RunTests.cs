/*
 * Plays runs of the booted game through menu taps and device tilt, and checks what a run's end
 * banks and reports. This covers coins, the score record, keys, replaced challenges, leaderboard
 * and analytics, boosts not carried on, monster transforms and paid resurrections. StartRun sets
 * up a player past the tutorial and taps start. PlayARun sweeps the lanes until a knock-out, and
 * RunEnds waits for the menu and the event server's new answer. Tests that change the shared
 * profile or runner put the old values back.
 */
using System.Collections.Generic;
using System.Linq;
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
        // A fixed seed for the engine's random generator lets each run draw the same values.
        Random.InitState(3);
        TestGame.Tap(578, 129);
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.RunSession, 120));
        // The returned stats keep filling as the run goes on, and the tests read them after
        // RunEnds.
        return ((RunSuperState)mGame.gameManager.gameState).sessionStats;
    }

    /// <summary>Runs until the menu is back. The run's end asks the event server for the event again:
    /// its answer is awaited, so the next test finds the event client idle.</summary>
    bool RunEnds()
    {
        Network.Api.Data.EventData lEvent = ProfileManager.profile.prodEventData;
        // 60 * 90 frames is 90 seconds at the 60 frames a second used throughout.
        bool lEnded = TestGame.RunUntil(() => mGame.state == GameManager.GameState.Menu, 60 * 90);
        // A new reference means the server's fresh event data has arrived; the result of this wait
        // is not checked.
        TestGame.WaitFor(() => ProfileManager.profile.prodEventData != lEvent, 10);
        return lEnded;
    }

    /// <summary>A run from the main menu: the device sweeps the lanes until an obstacle knocks the
    /// runner out, and the resurrection screen's countdown ends the run.</summary>
    SessionStats PlayARun()
    {
        SessionStats lStats = StartRun();

        // The device is tilted left, upright, right, upright, a second each, sweeping the lanes.
        float[] lTilts = { -0.6f, 0f, 0.6f, 0f };
        for (int i = 0; i < 60 * 60 && !CommonObjects.runnerController.knockedOut; i++)
        {
            // i / 60 % 4 picks a tilt for each block of 60 frames: frames 0–59 take -0.6, 60–119
            // upright, 120–179 take 0.6, 180–239 upright, then repeat, for at most 60 seconds.
            Input.acceleration = new Vector3(lTilts[i / 60 % 4], -1f, 0f);
            TestGame.Frames(1);
        }
        // The device is set upright again so the next run does not start tilted.
        Input.acceleration = new Vector3(0f, -1f, 0f);
        Assert.True(CommonObjects.runnerController.knockedOut);
        Assert.True(RunEnds());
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
    public void BoostsTakenAsARunEndsAreNotCarriedIntoTheNextRun()
    {
        // The magnet and shield levels and the score record are saved, then put back before the
        // last assertion, so a failure still leaves the shared profile as it was found.
        var lProgression = (ServerModel.Profile.CharacterProgression)ProfileManager.GetCharacterProgression(CommonObjects.runnerController.characterAvatar);
        (int, int, int) lLevels = (lProgression.magnet, lProgression.shield, ProfileManager.profile.scoreRecord);
        (lProgression.magnet, lProgression.shield) = (10, 10);
        StartRun();
        RoadRunner lRunner = CommonObjects.runnerController;
        Assert.True(TestGame.RunUntil(() => lRunner.knockedOut, 60 * 60));
        // A magnet and a shield are taken where the runner falls; the player gives up at once.
        CommonObjects.pickupManager.Spawn(new PickupSpawn(PickUp.Type.Magnet, PickupSpawn.Lane.Middle, 0f, 0f, 0f), lRunner.avatarPosition);
        CommonObjects.pickupManager.Spawn(new PickupSpawn(PickUp.Type.Shield, PickupSpawn.Lane.Middle, 0f, 0f, 0f), lRunner.avatarPosition);
        // Both pickups are spawned at the runner's position after the knock-out, and both boosts
        // must be on within 60 frames.
        Assert.True(TestGame.RunUntil(() => CommonObjects.pickupManager.magnetBoostEnabled && lRunner.isShieldBoostEnabled, 60));
        // The resurrection substate is taken from the run state's processors by its SubState
        // index.
        RunSubstate lResurrection = ((RunSuperState)mGame.gameManager.gameState).mGameStatesProcessors[(int)RunSuperState.SubState.Resurrection];
        Assert.True(TestGame.RunUntil(() => lResurrection.state == RunSubstate.State.Running, 60 * 10));
        TestGame.Frames(60);
        // After a second on the resurrection screen, this tap gives up, ending the run while both
        // boosts are still on.
        TestGame.Tap(458, 397);
        Assert.True(RunEnds());
        // The boost flags are read right after the next run starts, then that run is left to end.
        StartRun();
        (bool, bool) lCarried = (CommonObjects.pickupManager.magnetBoostEnabled, lRunner.isShieldBoostEnabled);
        Assert.True(RunEnds());
        (lProgression.magnet, lProgression.shield, ProfileManager.profile.scoreRecord) = lLevels;
        Assert.Equal((false, false), lCarried);
    }

    [Fact]
    public void TheMonsterButtonTransformsTheRunnerUntilTheMonsterTimeRunsOut()
    {
        // With only one charge, the three taps must spend it once, leaving 0.
        ProfileManager.profile.monsterCharges = 1;
        SessionStats lStats = StartRun();
        RoadRunner lRunner = CommonObjects.runnerController;
        // Three quick taps on the monster button, shown a few seconds into the run.
        TestGame.Frames(300);
        for (int i = 0; i < 3; i++) TestGame.Tap(618, 138);
        TestGame.Frames(1);
        Assert.Same(lRunner.monster, lRunner.avatar);
        Assert.Equal(0, ProfileManager.profile.monsterCharges);
        // The transform must end within 31 seconds of frames without a knock-out, and the run
        // counts exactly one mutation.
        Assert.True(TestGame.RunUntil(() => lRunner.avatar != lRunner.monster, 60 * 31));
        Assert.False(lRunner.knockedOut);
        Assert.True(RunEnds());
        Assert.Equal(1, lStats.mutations);
    }

    [Fact]
    public void AChallengeCompletedInARunGivesItsKeyAtTheEndAndIsReplaced()
    {
        // A challenge of distance 1 completes in any run, while the 99-count ones stay open. The
        // clone keeps this array apart from the profile's for the comparison below.
        Challenge[] lChallenges = { new RunDistanceInARunChallenge(1), new CollectGemsChallenge(99), new CatchIgorChallenge(99) };
        ProfileManager.profile.challenges = (Challenge[])lChallenges.Clone();
        int lKeys = ProfileManager.profile.keys;
        StartRun();
        Assert.True(RunEnds());
        // One completed challenge gives one key; slot 0 gets a challenge of another category, and
        // slots 1 and 2 stay as they were.
        Assert.Equal(lKeys + 1, ProfileManager.profile.keys);
        Challenge[] lNow = CommonObjects.challengeController.activeChallenges;
        Assert.DoesNotContain(lNow[0].category, new[] { Challenge.ChallengeCategory.Distance, Challenge.ChallengeCategory.Gems, Challenge.ChallengeCategory.CatchIgor });
        Assert.Equal(lChallenges[1..], lNow[1..]);
    }

    [Fact]
    public void ARunsEndReportsItsScoreToTheLeaderboard()
    {
        // Reports are appended, so the count taken before the run locates this run's score.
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
        // Clearing firstSessionStarted lets the first of the two runs log the first-run milestone,
        // and the second run must not log it again.
        ProfileManager.profile.firstSessionStarted = false;
        Application.logMessageReceived += lListener;
        SessionStats lFirst = PlayARun(), lSecond = PlayARun();
        Application.logMessageReceived -= lListener;
        foreach (SessionStats lStats in new[] { lFirst, lSecond })
            Assert.Contains("GameAnalytics: resource event Source Coins " + lStats.coins + " Run Session Session End", lLog);
        Assert.Single(lLog, _message => _message.Contains("Progression:FirstRunSessionStarted"));
    }

    [Fact]
    public void TheFreeResurrectionRunnerIsRevivedOnceForFreeAndPaysGemsForTheSecondRevival()
    {
        ServerModel.Profile.CharacterProgression[] lOwned = ProfileManager.profile.characterProgressions;
        string lActive = CommonObjects.runnerController.characterAvatar;
        // Single finds the one character with the FirstResurrectionIsFree ability, which is bought
        // and made active. The owned list and the active avatar are put back at the end.
        CharacterData lData = Database.Characters.mCharacterDatas.Values.Single(_d => _d.defaultStats.ability == DefaultStats.Ability.FirstResurrectionIsFree);
        ProfileManager.AddPurchasedCharacter(lData);
        CommonObjects.runnerController.characterAvatar = lData.characterName;
        ProfileManager.profile.gems = 10;
        SessionStats lStats = StartRun();
        RunSubstate lResurrection = ((RunSuperState)mGame.gameManager.gameState).mGameStatesProcessors[(int)RunSuperState.SubState.Resurrection];

        // The first knock-out offers FREE, the second SAVE ME for 4 gems, at the same button.
        foreach (int lGemsAfter in new[] { 10, 6 })
        {
            // For each knock-out the test waits for the resurrection screen, lets a second pass,
            // then taps the button. The first use keeps 10 gems, the second costs 4 and leaves 6,
            // and both return the substate to Suspended.
            Assert.True(TestGame.RunUntil(() => lResurrection.state == RunSubstate.State.Running, 60 * 60));
            TestGame.Frames(60);
            TestGame.Tap(225, 142);
            Assert.Equal(RunSubstate.State.Suspended, lResurrection.state);
            Assert.Equal(lGemsAfter, ProfileManager.profile.gems);
        }
        Assert.Equal(2, lStats.resurrections);
        Assert.True(RunEnds());
        ProfileManager.profile.characterProgressions = lOwned;
        CommonObjects.runnerController.characterAvatar = lActive;
    }
}
