using System;
using System.IO;
using System.Linq;
using Xunit;

public class TutorialTests
{
    [Fact]
    public void ANewPlayersFirstSessionMovesThroughTheTutorialStepsAndTheSavedProfileHoldsTheStepReached()
    {
        // The player program plays the README's first session on a new device: the controls and
        // monster tutorials, then the menu steps. Each step reached is logged as a progression.
        string lData = TestGame.NewDevice();
        string lLog = TestGame.Play(lData, "", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../player/first-session.txt")));
        var lSteps = lLog.Split('\n').Where(_l => _l.Contains("Progression:Tutorial "))
            .Select(_l => (int)Enum.Parse<TutorialController.TutorialState>(_l.Split(' ')[4]));
        Assert.Equal(Enumerable.Range(1, 7), lSteps);
        Assert.Equal(TutorialController.TutorialState.CharacterPurchase, BootedGame.savedProfile.tutorialState);
    }

    [Fact]
    public void TheSkipButtonSkipsTheControlsTutorialOnlyUntilItHasFadedOut()
    {
        // The button shows about 4 s after the start and fades out 6 s later.
        foreach ((int lSeconds, bool lSkips) in new[] { (6, true), (13, false) })
        {
            string lLog = TestGame.Play(TestGame.NewDevice(), "", $"wait 5s\ntap 578 129\nwait {lSeconds}s\ntap 360 1065\nwait 2s\n");
            Assert.Equal(lSkips, lLog.Contains("Progression:ControlsTutorialSkipped"));
        }
    }
}
