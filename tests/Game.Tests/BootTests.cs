/*
 * Tests of the game started by the shared booted-game fixture, and of player processes of their
 * own. Boot must reach the menu at the Controls tutorial step, owning the active runner and
 * monster. An exception logged through the engine must land as a file in the error log host
 * folder. The profile editor must open only in a player started with --debug.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[Collection("booted game")]
public class BootTests
{
    readonly BootedGame mGame;
    public BootTests(BootedGame iGame) { mGame = iGame; }

    [Fact]
    public void StartReachesTheMenuWithANewProfileOwningTheFreeCharacters()
    {
        Assert.Equal(GameManager.GameState.Menu, mGame.state);
        Assert.Equal(TutorialController.TutorialState.Controls, mGame.startTutorialState);
        Assert.True(ProfileManager.GetCharacterPurchased(ProfileManager.profile.activeCharacterAvatar));
        Assert.True(ProfileManager.GetCharacterPurchased(ProfileManager.profile.activeMonsterAvatar));
    }

    [Fact]
    public void AnExceptionLoggedByTheGameArrivesAsAFileAtTheErrorLogHost()
    {
        // A fresh mark means only this exception can match, even if the host folder keeps files
        // from earlier runs.
        string lMark = Guid.NewGuid().ToString("N");
        UnityEngine.Debug.LogException(new InvalidOperationException(lMark));
        string lHost = Path.Combine(Path.GetTempPath(), "game-tests-ftp");
        Assert.True(TestGame.WaitFor(() => Directory.EnumerateFiles(lHost, "*", SearchOption.AllDirectories).Any(_f => File.ReadAllText(_f).Contains(lMark)), 10));
    }

    /// <summary>The player program, a process of its own on a new device: the screen it shows after the commands.</summary>
    static string PlayOnANewDevice(string iArguments, string iCommands)
    {
        // A new data folder per call gives each process a new device, and the returned text starts
        // at the last echo of the appended screen command.
        string lLog = TestGame.Play(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")), iArguments, iCommands + "screen\n");
        return lLog.Substring(lLog.LastIndexOf("> screen"));
    }

    [Fact]
    public void ADevelopmentBuildsProfileEditorAddsCoinsAndOtherBuildsOfferNoDebugWindow()
    {
        // The menu's third debug button opens the profile editor; its first + button adds coins.
        const string Commands = "wait 5s\ntap 58 812\nwait 30\ntap 217 1243\nwait 2\n";
        Assert.Contains("Coins: 10000", PlayOnANewDevice("--debug", Commands));
        Assert.DoesNotContain("Coins:", PlayOnANewDevice("", Commands));
    }
}
