using System;
using ProfilePersistence;
using Xunit;

[Collection("booted game")]
public class CloudSaveTests
{
    readonly BootedGame mGame;
    public CloudSaveTests(BootedGame iGame) { mGame = iGame; }

    static void SignInWithSavedGame(int iCoins, float iExtraDistance, TimeSpan iAge)
    {
        var lSerializer = new ProfileSerializer();
        // A serialize and deserialize round trip gives a separate copy, so the edits below leave
        // the live profile alone.
        lSerializer.DeserializeProfile(lSerializer.SerializeProfile(ProfileManager.profile), out PlayerProfile lSaved);
        lSaved.coins = iCoins;
        lSaved.totalDistance += iExtraDistance;
        // A positive age makes the saved game older than the live profile; a negative one makes it
        // newer.
        lSaved.mModificationTimestamp = ProfileManager.profile.mModificationTimestamp - iAge;
        PlatformGameService.TrySaveGame(lSerializer.SerializeProfile(lSaved));
        PlatformGameService.Connect();
        TestGame.Frames(5);
    }

    [Fact]
    public void AFresherSavedGameWithMoreProgressReplacesTheProfileAndAnOlderOneDoesNot()
    {
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.Menu, 600));
        int lCoins = ProfileManager.profile.coins;
        // One coin more but an hour older: the live profile stays and no conflict is raised.
        SignInWithSavedGame(lCoins + 1, 100, TimeSpan.FromHours(1));
        Assert.Equal(lCoins, ProfileManager.profile.coins);
        Assert.False(ProfileManager.hasProfileConflict);

        // An hour newer with 100 more distance: the saved game replaces the profile.
        SignInWithSavedGame(4242, 100, TimeSpan.FromHours(-1));
        Assert.Equal(4242, ProfileManager.profile.coins);
    }
}
