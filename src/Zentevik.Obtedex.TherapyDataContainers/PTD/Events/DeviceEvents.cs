/*
 * Defines the events of a therapy session: an abstract base holds the category, the time relative
 * to the session's start and a duration, and five subclasses each fix the category in their
 * constructor and add their own type value. The pressure change, settings change and flow events
 * also carry a float reading. CalcRelativeTime gives the offset the constructors take, event time
 * minus session start. Category and type are set once at construction, while relative time and
 * duration stay settable.
 */
using System;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD.Events
{
    /// <summary>
    /// An event of a therapy session, timed relative to the session's start.
    /// </summary>
    public abstract class DeviceEvent
    {
        /// <summary>
        /// Protected, so only a subclass can create an event, and that subclass chooses the
        /// category.
        /// </summary>
        protected DeviceEvent(DeviceEventCategory eventType, TimeSpan eventRelativeTime)
        {
            this.EventType = eventType;
            this.EventRelativeTime = eventRelativeTime;
        }

        public DeviceEventCategory EventType { get; private set; }

        public TimeSpan EventRelativeTime { get; set; }

        /// <summary>
        /// Stays TimeSpan.Zero unless set. TherapyDeviceDataFactory sums these durations into the
        /// large leak and variable breathing minutes, so an event left at zero adds nothing there.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// The time of an event relative to the start of its session.
        /// </summary>
        public static TimeSpan CalcRelativeTime(DateTime sessionStart, DateTime eventStart)
        {
            // Example: a session start of 22:00 and an event at 23:30 give 01:30. An event before
            // the start gives a negative TimeSpan.
            return eventStart - sessionStart;
        }
    }

    public class StateChangeEvent : DeviceEvent
    {
        public StateChangeEvent(StateChangeEventType type, TimeSpan eventRelativeTime)
            : base(DeviceEventCategory.StateChange, eventRelativeTime)
        {
            this.Type = type;
        }

        public StateChangeEventType Type { get; private set; }
    }

    public class PressureChangeEvent : DeviceEvent
    {
        public PressureChangeEvent(PressureChangeEventType type, TimeSpan eventRelativeTime, float pressure)
            : base(DeviceEventCategory.PressureChange, eventRelativeTime)
        {
            this.Type = type;
            this.Pressure = pressure;
        }

        public PressureChangeEventType Type { get; private set; }

        /// <summary>
        /// TherapyDeviceDataFactory averages this over every pressure change event of a session,
        /// whatever its type, into AveragePressure.
        /// </summary>
        public float Pressure { get; private set; }
    }

    public class SettingsChangeEvent : DeviceEvent
    {
        public SettingsChangeEvent(SettingsChangeEventType type, TimeSpan eventRelativeTime, float setting)
            : base(DeviceEventCategory.Setting, eventRelativeTime)
        {
            this.Type = type;
            this.Setting = setting;
        }

        public SettingsChangeEventType Type { get; private set; }

        public float Setting { get; private set; }

        /// <summary>The setting's value: the same as Setting</summary>
        public float Value
        {
            get { return this.Setting; }
        }
    }

    public class TherapyEvent : DeviceEvent
    {
        public TherapyEvent(TherapyEventType type, TimeSpan eventRelativeTime)
            : base(DeviceEventCategory.Therapy, eventRelativeTime)
        {
            this.Type = type;
        }

        /// <summary>
        /// TherapyDeviceDataFactory counts events of each type per hour of the session for the
        /// summary indices.
        /// </summary>
        public TherapyEventType Type { get; private set; }
    }

    public class FlowEvent : DeviceEvent
    {
        public FlowEvent(FlowEventType type, TimeSpan eventRelativeTime, float value)
            : base(DeviceEventCategory.Flow, eventRelativeTime)
        {
            this.Type = type;
            this.Value = value;
        }

        public FlowEventType Type { get; private set; }

        /// <summary>
        /// For Leak-type events, TherapyDeviceDataFactory averages these values into AvgLeak and
        /// takes their maximum as MaxLeak.
        /// </summary>
        public float Value { get; private set; }
    }
}
