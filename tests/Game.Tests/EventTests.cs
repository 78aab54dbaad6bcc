/*
 * Checks the event server client against the booted game: the event is joined, and a pending
 * contribution is sent, cleared, and added to both the player's total and the event's total.
 */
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
        // Both totals are read first because the shared profile may already hold contributions
        // from earlier tests.
        int lServerTotal = ProfileManager.profile.prodEventData.eventAccumulatedContribution;
        int lPlayerTotal = ProfileManager.profile.eventPlayerContribution;

        ProfileManager.profile.accumulatedEventContribution = 30;
        NetworkController.eventServerClient.MakeContribution();
        Assert.True(TestGame.WaitFor(() => ProfileManager.profile.accumulatedEventContribution == 0, 10));
        Assert.Equal(lPlayerTotal + 30, ProfileManager.profile.eventPlayerContribution);
        Assert.Equal(lServerTotal + 30, ProfileManager.profile.prodEventData.eventAccumulatedContribution);

        // A run's end or a share that adds to the contribution while the server answers stays to be sent.
        ProfileManager.profile.accumulatedEventContribution = 20;
        NetworkController.eventServerClient.MakeContribution();
        // This is added after the send has started, so only 20 is sent and 10 stays pending, while
        // both totals rise from +30 to +50.
        ProfileManager.profile.accumulatedEventContribution += 10;
        Assert.True(TestGame.WaitFor(() => ProfileManager.profile.eventPlayerContribution != lPlayerTotal + 30, 10));
        Assert.Equal(10, ProfileManager.profile.accumulatedEventContribution);
        Assert.Equal(lPlayerTotal + 50, ProfileManager.profile.eventPlayerContribution);
        Assert.Equal(lServerTotal + 50, ProfileManager.profile.prodEventData.eventAccumulatedContribution);
        // Clears the pending amount so later tests on the shared profile have nothing left to
        // send.
        ProfileManager.profile.accumulatedEventContribution = 0;
    }
}
