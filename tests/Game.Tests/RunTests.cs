using System.Linq;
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

    [Fact]
    public void TheFreeResurrectionRunnerIsRevivedOnceForFreeAndPaysGemsForTheSecondRevival()
    {
        Assert.True(TestGame.WaitFor(() => NetworkController.eventServerClient.eventAvailable, 10));
        ProfileManager.profile.eventNewNotified = true;
        ProfileManager.tutorialState = TutorialController.TutorialState.Completed;
        ServerModel.Profile.CharacterProgression[] lOwned = ProfileManager.profile.characterProgressions;
        string lActive = CommonObjects.runnerController.characterAvatar;
        CharacterData lData = Database.Characters.mCharacterDatas.Values.Single(_d => _d.defaultStats.ability == DefaultStats.Ability.FirstResurrectionIsFree);
        ProfileManager.AddPurchasedCharacter(lData);
        CommonObjects.runnerController.characterAvatar = lData.characterName;
        ProfileManager.profile.gems = 10;
        TestGame.Frames(300);
        Tap(new Vector2(578, 129));
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.RunSession, 120));
        var lRun = (RunSuperState)mGame.gameManager.gameState;
        RunSubstate lResurrection = lRun.mGameStatesProcessors[(int)RunSuperState.SubState.Resurrection];

        // The first knock-out offers FREE, the second SAVE ME for 4 gems, at the same button.
        foreach (int lGemsAfter in new[] { 10, 6 })
        {
            Assert.True(TestGame.RunUntil(() => lResurrection.state == RunSubstate.State.Running, 60 * 60));
            TestGame.Frames(60);
            Tap(new Vector2(225, 142));
            Assert.Equal(RunSubstate.State.Suspended, lResurrection.state);
            Assert.Equal(lGemsAfter, ProfileManager.profile.gems);
        }
        Assert.Equal(2, lRun.sessionStats.resurrections);
        // The run's end asks the event server for the event again: its answer is awaited, so the
        // next test finds the event client idle.
        var lEvent = ProfileManager.profile.prodEventData;
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.Menu, 60 * 90));
        TestGame.WaitFor(() => ProfileManager.profile.prodEventData != lEvent, 10);
        ProfileManager.profile.characterProgressions = lOwned;
        CommonObjects.runnerController.characterAvatar = lActive;
    }
}
