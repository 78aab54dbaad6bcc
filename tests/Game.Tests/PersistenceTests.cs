/*
 * Round-trips a profile through ProfilePersistenceController on a new device and checks how
 * loading fails or falls back. After a save, a damaged main file must load the backup, which holds
 * the profile from the save before. A missing file and non-XML files must each fail with their own
 * reason.
 */
using System.Collections.Generic;
using System.IO;
using ProfilePersistence;
using Xunit;

public class PersistenceTests
{
    [Fact]
    public void SavedProfileLoadsBackEqualAndTheBackupStandsInForADamagedFile()
    {
        string lData = TestGame.NewDevice();
        var lController = new ProfilePersistenceController();
        var lSerializer = new ProfileSerializer();
        PlayerProfile lProfile = PlayerProfile.Create();
        lProfile.coins = 120;
        lProfile.scoreRecord = 4321;
        lProfile.challenges = new Challenge[] { new CollectCoinsChallenge() };
        lProfile.packProducts = new List<string> { "pack.starter.1" };
        lProfile.analyticsFirstTimeMenu = new List<MainMenuGui.State> { MainMenuGui.State.Shop };
        lController.SaveProfile(lProfile, true);

        lController.LoadProfile(out ProfileLoadRequest lLoaded);
        Assert.Equal(ProfileLoadRequest.Status.Completed, lLoaded.status);
        // Comparing the serialized text checks every saved field, including the challenge subclass
        // and the lists set above.
        Assert.Equal(lSerializer.SerializeProfile(lProfile), lSerializer.SerializeProfile(lLoaded.profile));

        lProfile.coins = 500;
        lController.SaveProfile(lProfile, true);
        // Exactly one XML file without "backup" in its name is expected, and the truncated XML
        // written to it cannot be parsed.
        string lMainFile = Assert.Single(Directory.GetFiles(lData, "*.xml"), _f => !_f.Contains("backup"));
        File.WriteAllText(lMainFile, "<?xml version=\"1.0\"?><PlayerProfile><coins>");

        lController.LoadProfile(out ProfileLoadRequest lFromBackup);
        Assert.Equal(ProfileLoadRequest.Status.Completed, lFromBackup.status);
        Assert.True(lFromBackup.isBackup);
        // The saves held 120 and then 500, so the restored backup holds 120 and keeps the same
        // guid.
        Assert.Equal(120, lFromBackup.profile.coins);
        Assert.Equal(lProfile.guid, lFromBackup.profile.guid);

        // The first save after the restore leaves the backup readable.
        lController.SaveProfile(lFromBackup.profile, true);
        File.WriteAllText(lMainFile, "<?xml version=\"1.0\"?><PlayerProfile><coins>");
        lController.LoadProfile(out ProfileLoadRequest lAgain);
        Assert.Equal(120, lAgain.profile.coins);
    }

    [Fact]
    public void NoProfileFileIsReportedMissingAndTextThatIsNotXmlCorrupted()
    {
        string lData = TestGame.NewDevice();
        var lController = new ProfilePersistenceController();
        lController.LoadProfile(out ProfileLoadRequest lNothing);
        Assert.Equal(ProfileLoadRequest.Status.Failed, lNothing.status);
        Assert.Equal(ProfilePersistenceController.LoadResult.FileMissing, lNothing.failReason);

        lController.SaveProfile(PlayerProfile.Create(), true);
        // Every XML file, the backup included, is overwritten, so no copy can stand in and loading
        // fails as corrupted.
        foreach (string lFile in Directory.GetFiles(lData, "*.xml")) File.WriteAllText(lFile, "c2VjcmV0");
        lController.LoadProfile(out ProfileLoadRequest lScrambled);
        Assert.Equal(ProfileLoadRequest.Status.Failed, lScrambled.status);
        Assert.Equal(ProfilePersistenceController.LoadResult.FileCorrupted, lScrambled.failReason);
    }
}
