/// <summary>
/// Carries only the id of the event being requested.
/// </summary>
public class EventRequestPacket
{
    public EventRequestPacket()
    {

    }
    public int EventId { get; set; }
}
