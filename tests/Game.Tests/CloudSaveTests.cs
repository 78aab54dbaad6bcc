/*
 * Tests how a saved game from the platform service is merged with the local profile at sign-in. A
 * helper copies the current profile, changes its coins, guid, distance and timestamp, stores it
 * with the platform service and connects. Each test then checks whether the profile took the saved
 * game or a popup asked the player which one to keep.
 */
using System;
using System.IO;
using ProfilePersistence;
using Xunit;

[Collection("booted game")]
public class CloudSaveTests
{
    readonly BootedGame mGame;
    public CloudSaveTests(BootedGame iGame) { mGame = iGame; }

    static void SignInWithSavedGame(int iCoins, float iExtraDistance, TimeSpan iAge, string iGuid = null)
    {
        var lSerializer = new ProfileSerializer();
        // Serializing and then deserializing the live profile gives a separate copy to change, so
        // the local profile is left as it was.
        lSerializer.DeserializeProfile(lSerializer.SerializeProfile(ProfileManager.profile), out PlayerProfile lSaved);
        lSaved.coins = iCoins;
        lSaved.guid = iGuid ?? lSaved.guid;
        lSaved.totalDistance += iExtraDistance;
        // A positive age makes the saved game older than the local profile and a negative one
        // makes it newer: TimeSpan.FromHours(-1) puts it one hour ahead.
        lSaved.mModificationTimestamp = ProfileManager.profile.mModificationTimestamp - iAge;
        PlatformGameService.TrySaveGame(lSerializer.SerializeProfile(lSaved));
        PlatformGameService.Connect();
        // Five frames give the connection time to handle the saved game before the caller checks
        // the result.
        TestGame.Frames(5);
    }

    [Fact]
    public void AFresherSavedGameWithMoreProgressReplacesTheProfileAndAnOlderOneDoesNot()
    {
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.Menu, 600));
        int lCoins = ProfileManager.profile.coins;
        // One more coin and 100 more distance, but an hour older, so the local coin count must
        // stay.
        SignInWithSavedGame(lCoins + 1, 100, TimeSpan.FromHours(1));
        Assert.Equal(lCoins, ProfileManager.profile.coins);
        Assert.False(ProfileManager.hasProfileConflict);

        SignInWithSavedGame(4242, 100, TimeSpan.FromHours(-1));
        Assert.Equal(4242, ProfileManager.profile.coins);
    }

    [Fact]
    public void ADifferentSavedGameIsNotOverwrittenWhileThePlayerIsAskedWhichToKeep()
    {
        Assert.True(TestGame.RunUntil(() => mGame.state == GameManager.GameState.Menu, 600));
        string lSavedGame = Path.Combine(UnityEngine.Application.persistentDataPath, "PlatformSavedGame.txt");
        // The guid differs from the local one while the timestamp is equal, and the popup must
        // come up.
        SignInWithSavedGame(7, 0, TimeSpan.Zero, "another-device");
        Assert.True(PopupManager.isEnabled);
        // A save while the question is open (an event contribution's, say) stays on the device.
        ProfileManager.SaveActiveProfile();
        Assert.Contains("another-device", File.ReadAllText(lSavedGame));

        // The player answers NO: the local profile stays, and is saved to the cloud again.
        PopupManager.Instance.DisablePopup();
        TestGame.Frames(2);
        ProfileManager.SaveActiveProfile();
        Assert.DoesNotContain("another-device", File.ReadAllText(lSavedGame));
        Assert.False(ProfileManager.hasProfileConflict);
    }
}
