/*
 * Rewrites each short-term session's event log so that pressure, setting and flow events become
 * duration-based spans. The spans are limited to the windows defined by End state-change events.
 * For each session, Convert keeps the StateChange, IPAPMinMax and Therapy events unchanged. It
 * then turns each End event into a window from its relative time over its duration, and collects
 * the pressure, setting and flow events that overlap that window. ConvertEvents turns each group
 * into a chain of spans: each new value ends the previous span of the same Type and runs to the
 * window end, while repeated values are merged away. The session's log is then replaced with the
 * kept events followed by the converted spans.
 */
using System;
using System.Collections.Generic;
using PT = Zentevik.Obtedex.TherapyDataContainers.PTD;
using PTE = Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using PTXML = Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Works on one download. Convert must run after the session event logs are filled, because it
    /// replaces them.
    /// </summary>
    public class ConvertEventsToDurationBased
    {
        /// <summary>
        /// The download whose sessions are rewritten in place; its session objects and events are
        /// changed, not copied.
        /// </summary>
        private PTXML.XMLDeviceDataDownload xmlDeviceDataDownload;
        public ConvertEventsToDurationBased(PTXML.XMLDeviceDataDownload xmlDeviceDataDownload)
        {
            this.xmlDeviceDataDownload = xmlDeviceDataDownload;
        }

        /// <summary>
        /// After this runs, any event not in the three kept categories appears in the log only if
        /// it is a pressure, setting or flow event overlapping some End window. Every other event
        /// is removed.
        /// </summary>
        public void Convert()
        {
            try
            {
                // An index loop is used so the session's EventLog can be cleared and refilled
                // through the list after the foreach loops over that log have finished.
                for (int sessionCnt = 0; sessionCnt < xmlDeviceDataDownload.ShortTermSessions.Count; sessionCnt++)
                {
                    PT.TherapySession therapySession = xmlDeviceDataDownload.ShortTermSessions[sessionCnt];
                    IList<PTE.DeviceEvent> newDeviceEvents = new List<PTE.DeviceEvent>();
                    foreach (PTE.DeviceEvent deviceEvent in therapySession.EventLog)
                    {
                        // These categories are carried over as they are, ahead of any converted
                        // events.
                        if (deviceEvent.EventType == PT.DeviceEventCategory.StateChange || deviceEvent.EventType == PT.DeviceEventCategory.IPAPMinMax || deviceEvent.EventType == PT.DeviceEventCategory.Therapy)
                        {
                            newDeviceEvents.Add(deviceEvent);
                        }
                    }

                    IList<PTE.DeviceEvent> rangeEvents = new List<PTE.DeviceEvent>();
                    foreach (PTE.DeviceEvent deviceEvent in therapySession.EventLog)
                    {
                        // Only End state changes define windows. Start state changes are kept in
                        // the output but do not produce ranges.
                        if (deviceEvent.EventType == PT.DeviceEventCategory.StateChange)
                        {
                            PTE.StateChangeEvent stateChangeEvent = (PTE.StateChangeEvent)deviceEvent;
                            if (stateChangeEvent.Type == PT.StateChangeEventType.End)
                            {
                                if (rangeEvents == null)
                                {
                                    rangeEvents = new List<PTE.DeviceEvent>();
                                }
                                rangeEvents.Add(stateChangeEvent);
                            }
                        }
                    }

                    DateTime rangeStartTime = DateTime.MinValue;
                    DateTime rangeEndTime = DateTime.MinValue;
                    foreach (PTE.StateChangeEvent rangeEvent in rangeEvents)
                    {
                        // The window is absolute time. For example, with the session starting at
                        // 22:00 and an End event at relative time 00:30 with a duration of 7
                        // hours, the window is 22:30 to 05:30.
                        rangeStartTime = therapySession.SessionStartTime.Add(rangeEvent.EventRelativeTime);
                        rangeEndTime = rangeStartTime.Add(rangeEvent.Duration);
                        IList<PTE.DeviceEvent> prsEvents = null;
                        IList<PTE.DeviceEvent> stateEvents = null;
                        IList<PTE.DeviceEvent> settingsEvents = null;
                        DateTime eventStartTime = DateTime.MinValue;
                        DateTime eventEndTime = DateTime.MinValue;
                        foreach (PTE.DeviceEvent deviceEvent in therapySession.EventLog)
                        {
                            eventStartTime = therapySession.SessionStartTime.Add(deviceEvent.EventRelativeTime);
                            eventEndTime = therapySession.SessionStartTime.Add(deviceEvent.EventRelativeTime.Add(deviceEvent.Duration));
                            // An event is taken if it starts inside [rangeStart, rangeEnd) or ends
                            // inside (rangeStart, rangeEnd]. An event that starts before and ends
                            // after the window meets neither test and is not collected. An event
                            // overlapping two windows is collected for each of them.
                            if ((eventStartTime >= rangeStartTime && eventStartTime < rangeEndTime) ||
                                (eventEndTime <= rangeEndTime && eventEndTime > rangeStartTime))
                            {
                                // Flow events go into the list named stateEvents. Events of any
                                // other category are not gathered here and so are dropped from the
                                // rebuilt log.
                                if (deviceEvent.EventType == PT.DeviceEventCategory.PressureChange)
                                {
                                    if (prsEvents == null)
                                    {
                                        prsEvents = new List<PTE.DeviceEvent>();
                                    }
                                    prsEvents.Add(deviceEvent);
                                }
                                else if (deviceEvent.EventType == PT.DeviceEventCategory.Setting)
                                {
                                    if (settingsEvents == null)
                                    {
                                        settingsEvents = new List<PTE.DeviceEvent>();
                                    }
                                    settingsEvents.Add(deviceEvent);
                                }
                                else if (deviceEvent.EventType == PT.DeviceEventCategory.Flow)
                                {
                                    if (stateEvents == null)
                                    {
                                        stateEvents = new List<PTE.DeviceEvent>();
                                    }
                                    stateEvents.Add(deviceEvent);
                                }
                            }
                        }
                        // Converted groups are appended in the fixed order settings, then
                        // pressure, then flow. Clearing a returned list only empties that list
                        // after its items have been copied into newDeviceEvents.
                        if (settingsEvents != null && settingsEvents.Count > 0)
                        {
                            settingsEvents = ConvertEvents(settingsEvents, PT.DeviceEventCategory.Setting, therapySession, rangeStartTime, rangeEndTime);
                            foreach (PTE.DeviceEvent settingsEvent in settingsEvents)
                            {
                                newDeviceEvents.Add(settingsEvent);
                            }
                            settingsEvents.Clear();
                        }
                        if (prsEvents != null && prsEvents.Count > 0)
                        {
                            prsEvents = ConvertEvents(prsEvents, PT.DeviceEventCategory.PressureChange, therapySession, rangeStartTime, rangeEndTime);
                            foreach (PTE.DeviceEvent prsEvent in prsEvents)
                            {
                                newDeviceEvents.Add(prsEvent);
                            }
                            prsEvents.Clear();
                        }
                        if (stateEvents != null && stateEvents.Count > 0)
                        {
                            stateEvents = ConvertEvents(stateEvents, PT.DeviceEventCategory.Flow, therapySession, rangeStartTime, rangeEndTime);
                            foreach (PTE.DeviceEvent stateEvent in stateEvents)
                            {
                                newDeviceEvents.Add(stateEvent);
                            }
                            stateEvents.Clear();
                        }
                    }
                    // The log is replaced only after every window of the session has been
                    // processed, because the loops above enumerate this same EventLog.
                    xmlDeviceDataDownload.ShortTermSessions[sessionCnt].EventLog.Clear();
                    foreach (PTE.DeviceEvent deviceEvent in newDeviceEvents)
                    {
                        xmlDeviceDataDownload.ShortTermSessions[sessionCnt].EventLog.Add(deviceEvent);
                    }
                    rangeEvents.Clear();
                }
            }
            catch (Exception exception)
            {
                // Any failure, including one rethrown by ConvertEvents, is rethrown as a
                // SystemException that keeps only the original message text, not the inner
                // exception.
                throw new SystemException("Error converting device events from episodic to duration based. " + exception.Message);
            }
        }

        /// <summary>
        /// Turns one category's overlapping events into spans ending at rangeEndTime, changing the
        /// events' Duration in place. The events must arrive in ascending EventRelativeTime order;
        /// otherwise the shortened durations come out negative. The method returns null when the
        /// list is empty or the category is not pressure, setting or flow.
        /// </summary>
        private static IList<PTE.DeviceEvent> ConvertEvents(IList<PTE.DeviceEvent> deviceEvents, PT.DeviceEventCategory deviceEventType, PT.TherapySession therapySession, DateTime rangeStartTime, DateTime rangeEndTime)
        {
            int cnt = 0;
            bool rangeFound = false;
            try
            {
                IList<PTE.DeviceEvent> events = null;
                PTE.PressureChangeEvent newPrsEvent = null;
                PTE.PressureChangeEvent existPrsEvent = null;
                PTE.SettingsChangeEvent newStgEvent = null;
                PTE.SettingsChangeEvent existStgEvent = null;
                PTE.FlowEvent newFlowEvent = null;
                PTE.FlowEvent existFlowEvent = null;
                switch (deviceEventType)
                {
                    case PT.DeviceEventCategory.PressureChange:
                        foreach (PTE.DeviceEvent deviceEvent in deviceEvents)
                        {
                            // The first event in the list always starts the output, and its span
                            // runs from its own start to the window end.
                            if (events == null)
                            {
                                events = new List<PTE.DeviceEvent>();
                                if (deviceEvent.EventRelativeTime != TimeSpan.FromSeconds(0.00))
                                {
                                    deviceEvent.EventRelativeTime = therapySession.SessionStartTime.Add(deviceEvent.EventRelativeTime) - therapySession.SessionStartTime;
                                    deviceEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(deviceEvent.EventRelativeTime);
                                }
                                else
                                {
                                    // At relative time zero, the event starts at the session
                                    // start, so its span is the full time from the session start
                                    // to the window end.
                                    deviceEvent.Duration = rangeEndTime - therapySession.SessionStartTime;
                                }

                                events.Add(deviceEvent);
                            }
                            else
                            {
                                // Every later item is cast to PressureChangeEvent, so the list
                                // must hold only that type.
                                newPrsEvent = (PTE.PressureChangeEvent)deviceEvent;
                                if (newPrsEvent.EventRelativeTime != TimeSpan.FromSeconds(0.00))
                                {
                                    newPrsEvent.EventRelativeTime = therapySession.SessionStartTime.Add(newPrsEvent.EventRelativeTime) - therapySession.SessionStartTime;
                                }
                                rangeFound = false;
                                // The search runs backwards, so it finds the most recent kept
                                // event with the same Type, which is the span the new value would
                                // end.
                                cnt = events.Count - 1;
                                for (; cnt >= 0; cnt--)
                                {
                                    existPrsEvent = (PTE.PressureChangeEvent)events[cnt];
                                    if (existPrsEvent.Type == newPrsEvent.Type)
                                    {
                                        rangeFound = true;

                                        if (existPrsEvent.Pressure == newPrsEvent.Pressure)
                                        {
                                            // A repeated value with the same Type is not added;
                                            // the earlier span keeps running to the window end,
                                            // which merges the two.
                                            break;
                                        }
                                        // For example, in a window ending at 02:00, a value of 8
                                        // at 00:10 first gets 1:50. A value of 10 at 01:00 then
                                        // shortens it to 00:50 and gets 01:00 of its own. A second
                                        // 8 at 00:40 between them would have been dropped.
                                        existPrsEvent.Duration = newPrsEvent.EventRelativeTime - existPrsEvent.EventRelativeTime;
                                        newPrsEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(newPrsEvent.EventRelativeTime);
                                        events.Add(newPrsEvent);

                                        break;
                                    }
                                }
                                if (!rangeFound)
                                {
                                    // The first event of a new Type opens its own span to the
                                    // window end, without shortening any other span.
                                    newPrsEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(newPrsEvent.EventRelativeTime);
                                    events.Add(newPrsEvent);
                                }
                            }
                        }
                        break;
                    // Same algorithm as the pressure case, but a change is detected by comparing
                    // Setting.
                    case PT.DeviceEventCategory.Setting:
                        foreach (PTE.DeviceEvent deviceEvent in deviceEvents)
                        {
                            if (events == null)
                            {
                                events = new List<PTE.DeviceEvent>();
                                if (deviceEvent.EventRelativeTime != TimeSpan.FromSeconds(0.00))
                                {
                                    deviceEvent.EventRelativeTime = therapySession.SessionStartTime.Add(deviceEvent.EventRelativeTime) - therapySession.SessionStartTime;
                                    deviceEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(deviceEvent.EventRelativeTime);
                                }
                                else
                                {
                                    deviceEvent.Duration = rangeEndTime - therapySession.SessionStartTime;
                                }

                                events.Add(deviceEvent);
                            }
                            else
                            {
                                newStgEvent = (PTE.SettingsChangeEvent)deviceEvent;
                                if (newStgEvent.EventRelativeTime != TimeSpan.FromSeconds(0.00))
                                {
                                    newStgEvent.EventRelativeTime = therapySession.SessionStartTime.Add(newStgEvent.EventRelativeTime) - therapySession.SessionStartTime;
                                }
                                rangeFound = false;
                                cnt = events.Count - 1;
                                for (; cnt >= 0; cnt--)
                                {
                                    existStgEvent = (PTE.SettingsChangeEvent)events[cnt];
                                    if (existStgEvent.Type == newStgEvent.Type)
                                    {
                                        rangeFound = true;

                                        if (existStgEvent.Setting == newStgEvent.Setting)
                                        {
                                            break;
                                        }
                                        existStgEvent.Duration = newStgEvent.EventRelativeTime - existStgEvent.EventRelativeTime;
                                        newStgEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(newStgEvent.EventRelativeTime);
                                        events.Add(newStgEvent);

                                        break;
                                    }
                                }
                                if (!rangeFound)
                                {
                                    newStgEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(newStgEvent.EventRelativeTime);
                                    events.Add(newStgEvent);
                                }
                            }
                        }
                        break;
                    // Same algorithm again, comparing the FlowEvent Value.
                    case PT.DeviceEventCategory.Flow:
                        foreach (PTE.DeviceEvent deviceEvent in deviceEvents)
                        {
                            if (events == null)
                            {
                                events = new List<PTE.DeviceEvent>();
                                if (deviceEvent.EventRelativeTime != TimeSpan.FromSeconds(0.00))
                                {
                                    deviceEvent.EventRelativeTime = therapySession.SessionStartTime.Add(deviceEvent.EventRelativeTime) - therapySession.SessionStartTime;
                                    deviceEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(deviceEvent.EventRelativeTime);
                                }
                                else
                                {
                                    deviceEvent.Duration = rangeEndTime - therapySession.SessionStartTime;
                                }

                                events.Add(deviceEvent);
                            }
                            else
                            {
                                newFlowEvent = (PTE.FlowEvent)deviceEvent;
                                if (newFlowEvent.EventRelativeTime != TimeSpan.FromSeconds(0.00))
                                {
                                    newFlowEvent.EventRelativeTime = therapySession.SessionStartTime.Add(newFlowEvent.EventRelativeTime) - therapySession.SessionStartTime;
                                }
                                rangeFound = false;
                                cnt = events.Count - 1;
                                for (; cnt >= 0; cnt--)
                                {
                                    existFlowEvent = (PTE.FlowEvent)events[cnt];
                                    if (existFlowEvent.Type == newFlowEvent.Type)
                                    {
                                        rangeFound = true;

                                        if (existFlowEvent.Value == newFlowEvent.Value)
                                        {
                                            break;
                                        }
                                        existFlowEvent.Duration = newFlowEvent.EventRelativeTime - existFlowEvent.EventRelativeTime;
                                        newFlowEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(newFlowEvent.EventRelativeTime);
                                        events.Add(newFlowEvent);

                                        break;
                                    }
                                }
                                if (!rangeFound)
                                {
                                    newFlowEvent.Duration = rangeEndTime - therapySession.SessionStartTime.Add(newFlowEvent.EventRelativeTime);
                                    events.Add(newFlowEvent);
                                }
                            }
                        }
                        break;
                }
                return events;
            }
            catch (SystemException sysExc)
            {
                // InvalidCastException from a list of mixed types is a SystemException and is
                // rewrapped here with only its message kept.
                throw new SystemException("Error converting events to duration based. " + sysExc.Message);
            }
        }
    }
}
