/*
 * Reads the CS child elements of a device-download XML node and turns them into compliance
 * state-change events on the therapy sessions already held in
 * xmlDeviceDataDownload.ShortTermSessions. Assign first scans the CS nodes to learn which session
 * kinds their CST codes name. It then calls AddComplianceSessions and
 * AddClassicComplianceSessionswithConnects in an order set by the last classic kind it saw. Each
 * of those methods walks the CS nodes again, converts their ST and ET text through
 * Utility.ToUTCTime with the constructor's tzOffset, and looks for therapy sessions whose time
 * span holds the compliance span. Before adding events it scans the session's EventLog for
 * overlapping compliance events, so events written by an earlier call suppress later ones and the
 * call order decides which kind wins where spans overlap.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Assigns the REMstarAUTO data pulled via XML from the Device
    /// </summary>
    public class REMstarAutoComplianceSessionsAssign : DeviceDataAssign
    {
        /// <summary>
        /// Initializes a new instance of the REMstarAutoComplianceSessionsAssign class
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">The xmlnode of the devicedatadownload element.</param>
        /// <param name="xmlDeviceDataDownload">the instance of the XMLdevicedatadownload object in which the data
        /// that is read from the xml node has to be saved.</param>
        /// <param name="tzOffset">The tzOffset representing the timezone in minutes.</param>
        public REMstarAutoComplianceSessionsAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
            {
            }

        /// <summary>
        /// Assigns the REMstarAUTO data pulled via XML from the Device
        /// to ShortTermSession object.
        /// </summary>
        public override void Assign()
        {
            // These codes carry across loop iterations. Only iComplianceSessionModeTypeCode is
            // reset per CS node, so the classic and profile codes keep the value from the last CS
            // node that named each kind, and stay 0 if none did.
            XmlNode xmlNodeComplianceSessionTypeCode = null;
            int iComplianceSessionModeTypeCode = 0;
            int iComplianceSessionTypeCode = 0;
            int iComplianceSessionTypeForProfileSession = 0;

            // Only direct children are visited here; CE elements nested inside a CS node are read
            // later, by AddClassicComplianceSessionswithConnects.
            foreach (XmlNode xmlNodeComplianceSession in this.xmlNodeDeviceDataDownload)
            {
                if (xmlNodeComplianceSession.Name == "CS")
                {
                    iComplianceSessionModeTypeCode = 0;
                    xmlNodeComplianceSessionTypeCode = Utility.GetChildNode(xmlNodeComplianceSession, "CST");
                    // A blank CST leaves the node out of the scan. Text that is not an integer
                    // makes Convert.ToInt32 throw a FormatException, which is not caught here.
                    if (xmlNodeComplianceSessionTypeCode.InnerText.Trim().Length > 0)
                    {
                        iComplianceSessionModeTypeCode = Convert.ToInt32(xmlNodeComplianceSessionTypeCode.InnerText.Trim());
                        // The cast does not check that the number is a defined member, so an
                        // unlisted code simply falls to the default branch.
                        EPComplianceSessionTypes epComplianceSessionType = (EPComplianceSessionTypes)iComplianceSessionModeTypeCode;
                        switch (epComplianceSessionType)
                        {
                            case EPComplianceSessionTypes.ClassicSession:
                                iComplianceSessionTypeCode = (int)EPComplianceSessionTypes.ClassicSession;
                                break;
                            case EPComplianceSessionTypes.ClassicWithConnects:
                                iComplianceSessionTypeCode = (int)EPComplianceSessionTypes.ClassicWithConnects;
                                break;
                            case EPComplianceSessionTypes.RemstarAutoProfile:
                                // The profile code is kept apart from the classic code, since one
                                // download can mix profile CS nodes with classic ones and both
                                // kinds are processed below.
                                iComplianceSessionTypeForProfileSession = (int)EPComplianceSessionTypes.RemstarAutoProfile;
                                break;
                            default:
                                // For all the other Modes will not construct Compliance session.
                                break;
                        }
                    }
                }
            }

            // Only the last classic kind seen decides the path; if both classic kinds appear, the
            // later CS node wins. When the classic code matches neither case, no events are added
            // at all, not even for profile sessions.
            switch ((EPComplianceSessionTypes)iComplianceSessionTypeCode)
            {
                case EPComplianceSessionTypes.ClassicSession:
                    // Profile sessions go first, so their ON and OFF events are already in the
                    // EventLog when the classic call runs, and a classic session whose start or
                    // end falls inside a profile OFF window is then skipped. If no profile CS node
                    // was seen, the argument is the cast of 0 and the call matches only CS nodes
                    // whose CST parses to 0.
                    this.AddComplianceSessions((EPComplianceSessionTypes)iComplianceSessionTypeForProfileSession);
                    this.AddComplianceSessions(EPComplianceSessionTypes.ClassicSession);
                    break;

                case EPComplianceSessionTypes.ClassicWithConnects:
                    // Here classic connect sessions go first, so their PatientConnect OFF events
                    // are in place and the profile call below skips profile sessions that overlap
                    // a connect window.
                    this.AddClassicComplianceSessionswithConnects();
                    this.AddComplianceSessions((EPComplianceSessionTypes)iComplianceSessionTypeForProfileSession);
                    break;
            }
        }

        /// <summary>
        /// Function that parses the REMstarAutoCompliance Session XML data and
        /// adds the same to ShortTermSession object
        /// </summary>
        private void AddComplianceSessions(EPComplianceSessionTypes epComplianceSessionType)
        {
            // Per-node values; start, end and mode are reset for each CS node below so that one
            // node's times never carry into the next.
            XmlNode xmlNodeTherapyModeTypeCode = null;
            XmlNode xmlNodeComplianceSessionStartTime = null;
            XmlNode xmlNodeComplianceSessionEndTime = null;
            DateTime dtComplianceSessionStartTime = DateTime.MinValue;
            DateTime dtComplianceSessionEndTime = DateTime.MinValue;
            StateChangeEvent stateChangeEventForTurnOff;
            TimeSpan tsEventRelativeTime;
            int iTherapyModeTypeCode = 0;
            TherapyModes ecTherapyMode = TherapyModes.Unknown;
            XmlNode xmlNodeComplianceSessionType = null;
            int iComplianceSessionType = 0;
            // Reused for every matching therapy session and cleared before each use.
            IList<StateChangeEvent> turnOffList = new List<StateChangeEvent>();
            DateTime startTimeDateTime, endTimeDateTime;
            bool bIsEventFound = false;

            foreach (XmlNode xmlNodeComplianceSession in this.xmlNodeDeviceDataDownload)
            {
                if (xmlNodeComplianceSession.Name == "CS")
                {
                    // iTherapyModeTypeCode is not reset, but ecTherapyMode is, so a CS node with a
                    // blank TMT keeps mode Unknown and is skipped by the session test below.
                    iComplianceSessionType = 0;
                    dtComplianceSessionStartTime = DateTime.MinValue;
                    dtComplianceSessionEndTime = DateTime.MinValue;
                    ecTherapyMode = TherapyModes.Unknown;
                    xmlNodeComplianceSessionType = Utility.GetChildNode(xmlNodeComplianceSession, "CST");
                    if (xmlNodeComplianceSessionType.InnerText.Trim().Length > 0)
                    {
                        iComplianceSessionType = Convert.ToInt32(xmlNodeComplianceSessionType.InnerText.Trim());
                        // Only CS nodes of the requested kind are used; all others are passed over
                        // in this call.
                        if (iComplianceSessionType == (int)epComplianceSessionType)
                        {
                            xmlNodeComplianceSessionStartTime = Utility.GetChildNode(xmlNodeComplianceSession, "ST");
                            // A blank ST leaves the start at DateTime.MinValue, which fails the
                            // start >= SessionStartTime test for any session that starts later, so
                            // such a node adds nothing.
                            if (xmlNodeComplianceSessionStartTime.InnerText.Trim().Length > 0)
                            {
                                dtComplianceSessionStartTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeComplianceSessionStartTime.InnerText.Trim()), this.tzOffset);
                            }
                            xmlNodeTherapyModeTypeCode = Utility.GetChildNode(xmlNodeComplianceSession, "TMT");
                            if (xmlNodeTherapyModeTypeCode.InnerText.Trim().Length > 0)
                            {
                                iTherapyModeTypeCode = Convert.ToInt32(xmlNodeTherapyModeTypeCode.InnerText.Trim());
                                // GetTherapyDeviceMode, on the base class, maps the device's mode
                                // code to a TherapyModes value; a result of Unknown keeps the node
                                // from touching any session.
                                ecTherapyMode = DeviceDataAssign.GetTherapyDeviceMode((EPTherapyModeTypes)iTherapyModeTypeCode);
                            }
                            xmlNodeComplianceSessionEndTime = Utility.GetChildNode(xmlNodeComplianceSession, "ET");
                            // A blank ET leaves the end at DateTime.MinValue, so the end-side
                            // overlap test below is false for every existing event.
                            if (xmlNodeComplianceSessionEndTime.InnerText.Trim().Length > 0)
                            {
                                dtComplianceSessionEndTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeComplianceSessionEndTime.InnerText.Trim()), this.tzOffset);
                            }
                            // When no short-term sessions were parsed, the node is read but
                            // produces nothing.
                            if (this.xmlDeviceDataDownload.ShortTermSessions != null)
                            {
                                foreach (TherapySession therapySession in this.xmlDeviceDataDownload.ShortTermSessions)
                                {
                                    // Only the compliance start must lie in the session, both ends
                                    // inclusive; the compliance end may run past the session end.
                                    // Example: a session from 22:00 lasting 8 hours covers 22:00
                                    // to 06:00, so a span from 05:30 to 07:00 matches, as does one
                                    // starting exactly at 06:00. A start on a shared boundary can
                                    // match two adjacent sessions, and each gets its own events.
                                    if (ecTherapyMode != TherapyModes.Unknown &&
                                        dtComplianceSessionStartTime >= therapySession.SessionStartTime &&
                                        dtComplianceSessionStartTime <= therapySession.SessionStartTime.Add(therapySession.Duration))
                                    {
                                        // The mode is written before the overlap check, so a
                                        // session takes this mode even when the events below are
                                        // skipped.
                                        therapySession.TherapyMode = ecTherapyMode;
                                        // Offset of the compliance start from the session start,
                                        // as computed by DeviceEvent.CalcRelativeTime; both new
                                        // events use it.
                                        tsEventRelativeTime = DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, dtComplianceSessionStartTime);
                                        turnOffList.Clear();
                                        // Gathers this session's existing compliance OFF events,
                                        // including any added by an earlier CS node or an earlier
                                        // call. The cast assumes that every StateChange event is a
                                        // StateChangeEvent; any other type would throw
                                        // InvalidCastException.
                                        foreach (DeviceEvent deviceEvent in therapySession.EventLog)
                                        {
                                            if (deviceEvent.EventType == DeviceEventCategory.StateChange)
                                            {
                                                StateChangeEvent stateChangeEventTurnOff = (StateChangeEvent)deviceEvent;
                                                if (stateChangeEventTurnOff.Type == StateChangeEventType.TurnOffRemstarAutoCompliance)
                                                {
                                                    turnOffList.Add(stateChangeEventTurnOff);
                                                }
                                            }
                                        }

                                        bIsEventFound = false;
                                        foreach (StateChangeEvent stateChangeEvent in turnOffList)
                                        {
                                            startTimeDateTime = DateTime.MinValue;
                                            endTimeDateTime = DateTime.MinValue;
                                            // Turns the event's relative offset back into an
                                            // absolute window. Example: session start 22:00,
                                            // offset 1:00 and duration 2:00 give 23:00 to 01:00.
                                            startTimeDateTime = therapySession.SessionStartTime.Add(stateChangeEvent.EventRelativeTime);
                                            endTimeDateTime = startTimeDateTime.Add(stateChangeEvent.Duration);

                                            // An overlap means the compliance start falls in the
                                            // window, start inclusive and end exclusive, or the
                                            // compliance end falls in it, start exclusive and end
                                            // inclusive. With the 23:00 to 01:00 window, 00:30 to
                                            // 02:00 matches on its start and 22:00 to 23:30 on its
                                            // end; 22:00 to 02:00 matches neither test, since
                                            // neither end lies inside the window.
                                            if ((dtComplianceSessionStartTime >= startTimeDateTime && dtComplianceSessionStartTime < endTimeDateTime) ||
                                                (dtComplianceSessionEndTime > startTimeDateTime && dtComplianceSessionEndTime <= endTimeDateTime))
                                            {
                                                bIsEventFound = true;
                                                break;
                                            }
                                        }

                                        // Only a session with no overlapping OFF event gets new
                                        // events; the first match ends the scan above.
                                        if (!bIsEventFound)
                                        {
                                            // Adding ON event
                                            stateChangeEventForTurnOff = new StateChangeEvent(StateChangeEventType.TurnOnRemstarAutoCompliance, tsEventRelativeTime);
                                            // Duration is end minus start, so a span from 23:00 to
                                            // 01:00 the next day gives 2 hours.
                                            stateChangeEventForTurnOff.Duration = dtComplianceSessionEndTime - dtComplianceSessionStartTime;
                                            therapySession.AddEvent(stateChangeEventForTurnOff);

                                            // Adding OFF event
                                            stateChangeEventForTurnOff = new StateChangeEvent(StateChangeEventType.TurnOffRemstarAutoCompliance, tsEventRelativeTime);
                                            // The OFF event repeats the ON event's offset and
                                            // duration, so both describe one window; later CS
                                            // nodes and later calls test against this OFF event.
                                            stateChangeEventForTurnOff.Duration = dtComplianceSessionEndTime - dtComplianceSessionStartTime;
                                            therapySession.AddEvent(stateChangeEventForTurnOff);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function that parses the classic sessions with connects XML data and
        /// adds the same to ShortTermSession object
        /// </summary>
        private void AddClassicComplianceSessionswithConnects()
        {
            // Holds the CS node's values; the CE values further down are read per connect element
            // and kept in their own variables.
            XmlNode xmlNodeTherapyModeTypeCode = null;
            XmlNode xmlNodeComplianceSessionStartTime = null;
            XmlNode xmlNodeComplianceSessionEndTime = null;
            DateTime dtComplianceSessionStartTime = DateTime.MinValue;
            DateTime dtComplianceSessionEndTime = DateTime.MinValue;
            StateChangeEvent stateChangeEventForTurnOff;
            TimeSpan tsEventRelativeTime;
            int iTherapyModeTypeCode = 0;
            TherapyModes ecTherapyMode = TherapyModes.Unknown;

            XmlNode xmlNodeConnectSession = null;
            XmlNode xmlNodeConnectSessionStartTime = null;
            XmlNode xmlNodeConnectSessionEndTime = null;
            int iConnectSessionEventType = 0;
            int iComplianceSessionModeTypeCode = 0;
            DateTime dtConnectSessionStartTime, dtConnectSessionEndTime;
            // turnOnList is checked against classic sessions and turnOffList against patient
            // connects; each is cleared before it is filled for a session.
            IList<StateChangeEvent> turnOnList = new List<StateChangeEvent>();
            DateTime startTimeDateTime, endTimeDateTime;
            bool bIsEventFound = false;
            IList<StateChangeEvent> turnOffList = new List<StateChangeEvent>();

            foreach (XmlNode xmlNodeComplianceSession in this.xmlNodeDeviceDataDownload)
            {
                if (xmlNodeComplianceSession.Name == "CS")
                {
                    iComplianceSessionModeTypeCode = 0;
                    dtComplianceSessionStartTime = DateTime.MinValue;
                    dtComplianceSessionEndTime = DateTime.MinValue;
                    ecTherapyMode = TherapyModes.Unknown;
                    // This variable first holds the CST child and is reassigned to the TMT child
                    // below.
                    xmlNodeTherapyModeTypeCode = Utility.GetChildNode(xmlNodeComplianceSession, "CST");
                    if (xmlNodeTherapyModeTypeCode.InnerText.Trim().Length > 0)
                    {
                        iComplianceSessionModeTypeCode = Convert.ToInt32(xmlNodeTherapyModeTypeCode.InnerText.Trim());
                        // Only ClassicWithConnects nodes are handled, and their CE children are
                        // read only inside this branch.
                        if (iComplianceSessionModeTypeCode == (int)EPComplianceSessionTypes.ClassicWithConnects)
                        {
                            xmlNodeComplianceSessionStartTime = Utility.GetChildNode(xmlNodeComplianceSession, "ST");
                            if (xmlNodeComplianceSessionStartTime.InnerText.Trim().Length > 0)
                            {
                                dtComplianceSessionStartTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeComplianceSessionStartTime.InnerText.Trim()), this.tzOffset);
                            }
                            xmlNodeTherapyModeTypeCode = Utility.GetChildNode(xmlNodeComplianceSession, "TMT");
                            if (xmlNodeTherapyModeTypeCode.InnerText.Trim().Length > 0)
                            {
                                iTherapyModeTypeCode = Convert.ToInt32(xmlNodeTherapyModeTypeCode.InnerText.Trim());
                                ecTherapyMode = DeviceDataAssign.GetTherapyDeviceMode((EPTherapyModeTypes)iTherapyModeTypeCode);
                            }
                            xmlNodeComplianceSessionEndTime = Utility.GetChildNode(xmlNodeComplianceSession, "ET");
                            if (xmlNodeComplianceSessionEndTime.InnerText.Trim().Length > 0)
                            {
                                dtComplianceSessionEndTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeComplianceSessionEndTime.InnerText.Trim()), this.tzOffset);
                            }

                            // ShortTermSessions must not be null here, since it is enumerated
                            // without a check.
                            foreach (TherapySession therapySession in this.xmlDeviceDataDownload.ShortTermSessions)
                            {
                                // Here the whole compliance span must lie inside the session,
                                // unlike the start-only test in AddComplianceSessions. Example: a
                                // session from 22:00 to 06:00 holds 23:00 to 05:00 but not 05:30
                                // to 07:00.
                                if (ecTherapyMode != TherapyModes.Unknown &&
                                    dtComplianceSessionStartTime >= therapySession.SessionStartTime &&
                                    dtComplianceSessionEndTime <= therapySession.SessionStartTime.Add(therapySession.Duration))
                                {
                                    // Collects existing compliance ON events, so a classic session
                                    // already marked by an earlier CS node is not added twice.
                                    turnOnList.Clear();
                                    foreach (DeviceEvent deviceEvent in therapySession.EventLog)
                                    {
                                        if (deviceEvent.EventType == DeviceEventCategory.StateChange)
                                        {
                                            StateChangeEvent stateChangeEventTurnOn = (StateChangeEvent)deviceEvent;
                                            if (stateChangeEventTurnOn.Type == StateChangeEventType.TurnOnRemstarAutoCompliance)
                                            {
                                                turnOnList.Add(stateChangeEventTurnOn);
                                            }
                                        }
                                    }

                                    bIsEventFound = false;
                                    foreach (StateChangeEvent stateChangeEvent in turnOnList)
                                    {
                                        startTimeDateTime = DateTime.MinValue;
                                        endTimeDateTime = DateTime.MinValue;
                                        startTimeDateTime = therapySession.SessionStartTime.Add(stateChangeEvent.EventRelativeTime);
                                        endTimeDateTime = startTimeDateTime.Add(stateChangeEvent.Duration);

                                        // Same overlap rule as in AddComplianceSessions, applied
                                        // to ON windows instead of OFF windows.
                                        if ((dtComplianceSessionStartTime >= startTimeDateTime && dtComplianceSessionStartTime < endTimeDateTime) ||
                                            (dtComplianceSessionEndTime > startTimeDateTime && dtComplianceSessionEndTime <= endTimeDateTime))
                                        {
                                            bIsEventFound = true;
                                            break;
                                        }
                                    }

                                    if (!bIsEventFound)
                                    {
                                        // Unlike AddComplianceSessions, the mode is set only when
                                        // an event is actually added.
                                        therapySession.TherapyMode = ecTherapyMode;
                                        tsEventRelativeTime = DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, dtComplianceSessionStartTime);
                                        // Adding ON event
                                        stateChangeEventForTurnOff = new StateChangeEvent(StateChangeEventType.TurnOnRemstarAutoCompliance, tsEventRelativeTime);
                                        // Only an ON event is written for a classic-with-connects
                                        // session; the OFF events come from the PatientConnect CE
                                        // elements below.
                                        stateChangeEventForTurnOff.Duration = dtComplianceSessionEndTime - dtComplianceSessionStartTime;
                                        therapySession.AddEvent(stateChangeEventForTurnOff);
                                    }
                                }
                            }

                            // compliance connect session
                            foreach (XmlNode xmlNodeComplianceEvent in xmlNodeComplianceSession)
                            {
                                // CE children of the current CS node are read whether or not the
                                // ON event above was added, and they use that CS node's therapy
                                // mode.
                                if (xmlNodeComplianceEvent.Name == "CE")
                                {
                                    // Reset per CE element so a blank child never reuses the
                                    // previous connect's values.
                                    iConnectSessionEventType = 0;
                                    dtConnectSessionStartTime = DateTime.MinValue;
                                    dtConnectSessionEndTime = DateTime.MinValue;

                                    xmlNodeConnectSession = Utility.GetChildNode(xmlNodeComplianceEvent, "CET");
                                    // A blank CET leaves the type at 0, which is then compared
                                    // with PatientConnect like any other code.
                                    if (xmlNodeConnectSession.InnerText.Trim().Length > 0)
                                    {
                                        iConnectSessionEventType = Convert.ToInt32(xmlNodeConnectSession.InnerText.Trim());
                                    }

                                    xmlNodeConnectSessionStartTime = Utility.GetChildNode(xmlNodeComplianceEvent, "ST");
                                    if (xmlNodeConnectSessionStartTime.InnerText.Trim().Length > 0)
                                    {
                                        dtConnectSessionStartTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeConnectSessionStartTime.InnerText.Trim()), this.tzOffset);
                                    }
                                    xmlNodeConnectSessionEndTime = Utility.GetChildNode(xmlNodeComplianceEvent, "ET");
                                    if (xmlNodeConnectSessionEndTime.InnerText.Trim().Length > 0)
                                    {
                                        dtConnectSessionEndTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeConnectSessionEndTime.InnerText.Trim()), this.tzOffset);
                                    }

                                    // Only PatientConnect events become OFF events; other CE types
                                    // are read and dropped.
                                    if (iConnectSessionEventType == (int)EPComplianceEventTypes.PatientConnect)
                                    {
                                        foreach (TherapySession therapySession in this.xmlDeviceDataDownload.ShortTermSessions)
                                        {
                                            // The connect span must lie wholly inside a therapy
                                            // session, and the parent CS node's mode must be
                                            // known.
                                            if (ecTherapyMode != TherapyModes.Unknown &&
                                                dtConnectSessionStartTime >= therapySession.SessionStartTime &&
                                                dtConnectSessionEndTime <= therapySession.SessionStartTime.Add(therapySession.Duration))
                                            {
                                                // Collects existing OFF events, which include those
                                                // added by earlier CE elements in this call.
                                                turnOffList.Clear();
                                                foreach (DeviceEvent deviceEvent in therapySession.EventLog)
                                                {
                                                    if (deviceEvent.EventType == DeviceEventCategory.StateChange)
                                                    {
                                                        StateChangeEvent stateChangeEventTurnOff = (StateChangeEvent)deviceEvent;
                                                        if (stateChangeEventTurnOff.Type == StateChangeEventType.TurnOffRemstarAutoCompliance)
                                                        {
                                                            turnOffList.Add(stateChangeEventTurnOff);
                                                        }
                                                    }
                                                }

                                                bIsEventFound = false;
                                                foreach (StateChangeEvent stateChangeEvent in turnOffList)
                                                {
                                                    startTimeDateTime = DateTime.MinValue;
                                                    endTimeDateTime = DateTime.MinValue;
                                                    startTimeDateTime = therapySession.SessionStartTime.Add(stateChangeEvent.EventRelativeTime);
                                                    endTimeDateTime = startTimeDateTime.Add(stateChangeEvent.Duration);

                                                    // Same overlap rule, tested with the connect's own
                                                    // start and end.
                                                    if ((dtConnectSessionStartTime >= startTimeDateTime && dtConnectSessionStartTime < endTimeDateTime) ||
                                                        (dtConnectSessionEndTime > startTimeDateTime && dtConnectSessionEndTime <= endTimeDateTime))
                                                    {
                                                        bIsEventFound = true;
                                                        break;
                                                    }
                                                }

                                                // The OFF event carries the connect's own offset and
                                                // duration, not the compliance session's. Example:
                                                // session start 22:00 and a connect from 00:00 to
                                                // 00:20 give offset 2:00 and duration 20 minutes.
                                                if (!bIsEventFound)
                                                {
                                                    therapySession.TherapyMode = ecTherapyMode;
                                                    tsEventRelativeTime = DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, dtConnectSessionStartTime);
                                                    // Adding OFF event
                                                    stateChangeEventForTurnOff = new StateChangeEvent(StateChangeEventType.TurnOffRemstarAutoCompliance, tsEventRelativeTime);
                                                    stateChangeEventForTurnOff.Duration = dtConnectSessionEndTime - dtConnectSessionStartTime;
                                                    therapySession.AddEvent(stateChangeEventForTurnOff);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
