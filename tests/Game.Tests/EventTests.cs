using Assets.Scripts.Network;
using Xunit;

[Collection("booted game")]
public class EventTests
{
    public EventTests(BootedGame iGame) { }

    [Fact]
    public void TheServersEventIsJoinedAndAContributionIsAddedToIt()
    {
        Assert.True(TestGame.WaitFor(() => NetworkController.eventServerClient.eventAvailable, 10));
        Assert.Equal("Winter Run", ProfileManager.profile.prodEventData.name);
        Assert.Equal(1000, ProfileManager.profile.prodEventData.eventTargetContribution);
        int lServerTotal = ProfileManager.profile.prodEventData.eventAccumulatedContribution;
        int lPlayerTotal = ProfileManager.profile.eventPlayerContribution;

        ProfileManager.profile.accumulatedEventContribution = 30;
        NetworkController.eventServerClient.MakeContribution();
        Assert.True(TestGame.WaitFor(() => ProfileManager.profile.accumulatedEventContribution == 0, 10));
        Assert.Equal(lPlayerTotal + 30, ProfileManager.profile.eventPlayerContribution);
        Assert.Equal(lServerTotal + 30, ProfileManager.profile.prodEventData.eventAccumulatedContribution);
    }
}
