/*
 * Checks that a rewarded video's watched result is not reported inside ShowRewardedVideo but
 * reaches the callback as true once two frames have run.
 */
using Xunit;

[Collection("booted game")]
public class AdTests
{
    public AdTests(BootedGame iGame) { }

    [Fact]
    public void AWatchedRewardedVideoIsReportedOnTheNextFrame()
    {
        bool? lWatched = null;
        CommonObjects.adController.ShowRewardedVideo(AdController.Placement.EndGame, _watched => lWatched = _watched);
        Assert.Null(lWatched);
        TestGame.Frames(2);
        Assert.True(lWatched);
    }
}
