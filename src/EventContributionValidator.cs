/*
 * Turns one session's stats into a non-negative contribution toward the profile's current event.
 * The stat used depends on the event's type, and the result is 0 when there is no event, when the
 * event is already completed, or when the type has no case below.
 */
using System;
using Network.Api.Data;

public static class EventContributionValidator
{
    public static int CalculateContribution(SessionStats iSessionStats, EventData iProfileEventData)
    {
        if (iProfileEventData == null)
        {
            return 0;
        }
        if (iProfileEventData.isEventCompleted)
        {
            return 0;
        }

        int contribution;

        switch (iProfileEventData.type)
        {
            case EventData.EventType.Coins:
                contribution = iSessionStats.coins;
                break;
            case EventData.EventType.Distance:
                contribution = (int)iSessionStats.distance;
                break;
            case EventData.EventType.ObstaclesDestroyed:
                contribution = iSessionStats.destroyedObstacles;
                break;
            case EventData.EventType.Score:
                contribution = iSessionStats.totalScore;
                break;
            default:
                contribution = 0;
                UnityEngine.Debug.LogError("Unable to select value for contribution of type " + iProfileEventData.type.ToString());
                break;
        }

        // Clamping to the range from 0 to Int32.MaxValue only raises negative stats to 0, so -5
        // becomes 0 and 120 stays 120. For Distance, the cast above has already truncated the
        // value, so 87.9 becomes 87.
        contribution = UnityEngine.Mathf.Clamp(contribution, 0, Int32.MaxValue);

        return contribution;
    }
}
