/*
 * Client-side model of an event that is built from an EventDataPacket and turned back into one by
 * copying each field. Update takes only the accumulated value, and only from a packet with the
 * same id. isEventCompleted compares that value to the target.
 */
using System;
using UnityEngine;


namespace Network.Api.Data
{
    public class EventData
    {
        public enum EventType
        { 
            Coins,
            Distance,
            ObstaclesDestroyed,
            Score,
        }

        public EventData()
        {

        }

        public EventData(EventDataPacket iDataPacket)
        {
            id = iDataPacket.EventId;
            name = iDataPacket.EventName;
            // The enum is cast by numeric value, so its members must keep the same order as
            // EventDataPacket.EventType.
            type = (EventType)iDataPacket.Type;
            eventTargetContribution = iDataPacket.ValueTarget;
            eventAccumulatedContribution = iDataPacket.ValueAccumulated;
        }
        public int id { get; set; }
        public string name { get; set; }
        public EventType type { get; set; }
        public int eventTargetContribution { get; set; }
        public int eventAccumulatedContribution { get; set; }

        public bool isEventCompleted
        { 
            get
            {
                // A target of 500 with 500 accumulated counts as completed. A target of 0 is
                // complete at any non-negative total.
                return eventTargetContribution <= eventAccumulatedContribution;
            }
        }

        public void Update(EventDataPacket iDataPacket)
        {
            // A mismatched packet is logged and ignored, and the stored value stays unchanged.
            if (iDataPacket.EventId != id)
            {
                Debug.LogError("EventData Update: Event Packet id mismatch");
                return;
            }
            eventAccumulatedContribution = iDataPacket.ValueAccumulated;
        }

        public EventDataPacket GetPacket()
        {
            EventDataPacket packet = new EventDataPacket
            {
                EventId = this.id,
                EventName = this.name,
                Type = (EventDataPacket.EventType)this.type,
                ValueTarget = this.eventTargetContribution,
                ValueAccumulated = this.eventAccumulatedContribution
            };
            return packet;
        }
    }
}
