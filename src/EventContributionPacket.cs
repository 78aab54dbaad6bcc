/// <summary>
/// Holds one contributor's value toward the event with EventId.
/// </summary>
public class EventContributionPacket
{
    public EventContributionPacket()
    {

    }
    public int EventId;
    public string ContributorKey;
    public int  ContributionValue;
}
