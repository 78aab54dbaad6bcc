/*
 * Checks profile rules on the booted game. ApplySessionStats is fed a session that Run builds for
 * the active runner and monster. Skipping a challenge is checked against the profile saved on the
 * device.
 */
using Network.Api.Data;
using Xunit;

[Collection("booted game")]
public class ProfileRulesTests
{
    public ProfileRulesTests(BootedGame iGame) { }

    /// <summary>
    /// Builds the stats of session 1 against the profile's current score record, then records the
    /// given coins and distance.
    /// </summary>
    static SessionStats Run(int iCoins, float iDistance)
    {
        PlayerProfile lProfile = ProfileManager.profile;
        var lConfig = new SessionConfig(ProfileManager.GetCharacterProgression(lProfile.activeCharacterAvatar), Database.Characters.GetCharacterData(lProfile.activeCharacterAvatar),
            ProfileManager.GetCharacterProgression(lProfile.activeMonsterAvatar), Database.Characters.GetCharacterData(lProfile.activeMonsterAvatar), 1);
        var lStats = new SessionStats(1, lProfile.scoreRecord, lConfig);
        lStats.Record(SessionStats.RecordTarget.Coins, iCoins);
        lStats.Record(SessionStats.RecordTarget.Distance, iDistance);
        return lStats;
    }

    [Fact]
    public void ABankedRunAddsItsDistanceKeepsTheBestScoreAndCountsForAnOpenEventOnly()
    {
        // A record of 1000000 is above this run's score, so the record stays, and the Distance
        // event with target 100 is still open.
        PlayerProfile lProfile = new PlayerProfile { coins = 10, scoreRecord = 1000000, totalDistance = 5 };
        lProfile.prodEventData = new EventData { type = EventData.EventType.Distance, eventTargetContribution = 100 };
        SessionStats lStats = Run(7, 6.45f);
        lProfile.ApplySessionStats(lStats);
        Assert.Equal(5 + lStats.distance, lProfile.totalDistance, 3);
        Assert.Equal(1000000, lProfile.scoreRecord);
        Assert.Equal(12, lProfile.accumulatedEventContribution);

        lProfile.scoreRecord = 0;
        // The event total now reaches its target of 100, so the second apply adds nothing and the
        // pending amount stays 12, while the zeroed record takes the run's score.
        lProfile.prodEventData.eventAccumulatedContribution = 100;
        lProfile.ApplySessionStats(lStats);
        Assert.Equal(lStats.totalScore, lProfile.scoreRecord);
        Assert.Equal(12, lProfile.accumulatedEventContribution);
    }

    [Fact]
    public void ASkippedChallengeIsReplacedInTheSavedProfile()
    {
        Challenge lOld = CommonObjects.challengeController.activeChallenges[0];
        CommonObjects.challengeController.SkipChallenge(0);
        Challenge lSaved = BootedGame.savedProfile.challenges[0];
        Assert.NotEqual(lOld.category, lSaved.category);
        Assert.Equal(CommonObjects.challengeController.activeChallenges[0].GetType(), lSaved.GetType());
    }
}
