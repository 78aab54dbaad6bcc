/*
 * Transfer form of an event: id, name, type, target and accumulated values.
 */
using System;

public class EventDataPacket
{
    /// <summary>
    /// EventData casts to and from this enum by value, so member order matters.
    /// </summary>
    public enum EventType
    { 
        Coins,
        Distance,
        ObstaclesDestroyed,
        Score,
    }
    public EventDataPacket()
    {

    }
    public int EventId { get; set; }
    public string EventName { get; set; }
    public EventType Type { get; set; }
    public int ValueTarget { get; set; }
    public int ValueAccumulated { get; set; }
}
