/*
 * Turns the download's CS compliance-session nodes into ClassicSessionConnect and
 * ClassicSessionDisconnect state-change events on the short-term therapy sessions, and sets each
 * touched session's TherapyMode from the node's TMT value. Assign first scans every CS node's CST
 * type to see which kinds are present. It then runs the passes in an order set by the classic type
 * it found: profile sessions before plain classic sessions, or classic-with-connects sessions
 * before profile sessions. AddComplianceSessions handles one CST type and adds a connect and a
 * disconnect per node. AddClassicComplianceSessionswithConnects adds a connect per CS node and a
 * disconnect per qualifying CE child. Each addition is first checked for overlap with existing
 * events in the session's EventLog, so events from an earlier pass can block those of a later one.
 */
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Keeps no fields of its own: every method reads the inherited download node, parsed download
    /// and tzOffset, and each call rescans the whole XML.
    /// </summary>
    public class SleepTherapyComplianceSessionsAssign : DeviceDataAssign
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SleepTherapyComplianceSessionsAssign" /> class.
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">The Device Data Download node.</param>
        /// <param name="xmlDeviceDataDownload">The companion XML device data download.</param>
        /// <param name="tzOffset">The time zone offset.</param>
        public SleepTherapyComplianceSessionsAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        /// <summary>
        /// Assign Private Compliance sessions to therapy sessions
        /// Two (2) trips through the Therapy Compliance Session nodes, the first
        /// for the classic compliance session, the second for the Sleep Therapy 
        /// Profile sessions.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeComplianceSessionType = null;
            //set starting values for the 2 compliance session types
            int complianceSessionType = 0;
            // firstTrip records whether any SleepTherapyProfile node exists, and secondTrip
            // records which classic type was seen. Both stay 0 when none is found, and a firstTrip
            // of 0 passed on below selects only CS nodes whose CST parses to 0.
            int firstTrip = 0;
            int secondTrip = 0;

            //loop through the children to determine if there are Classic Compliance sessions,
            //either Classic by themselves, or Classic with Connects
            foreach (XmlNode xmlNode in this.xmlNodeDeviceDataDownload)
            {
                switch (xmlNode.Name)
                {
                    case "CS":
                        complianceSessionType = 0;
                        xmlNodeComplianceSessionType = Utility.GetChildNode(xmlNode, "CST");
                        // Blank CST text leaves the node unclassified, and type values other than
                        // the three below match no case.
                        if (xmlNodeComplianceSessionType.InnerText.Trim().Length > 0)
                        {
                            complianceSessionType = Convert.ToInt32(xmlNodeComplianceSessionType.InnerText.Trim());

                            switch ((EPComplianceSessionTypes)complianceSessionType)
                            {
                                // When ClassicSession and ClassicWithConnects nodes both occur,
                                // the one later in document order overwrites secondTrip and
                                // decides which branch runs.
                                case EPComplianceSessionTypes.ClassicSession:
                                    secondTrip = (int)EPComplianceSessionTypes.ClassicSession;
                                    break;
                                case EPComplianceSessionTypes.ClassicWithConnects:
                                    secondTrip = (int)EPComplianceSessionTypes.ClassicWithConnects;
                                    break;
                                case EPComplianceSessionTypes.SleepTherapyProfile:
                                    firstTrip = (int)EPComplianceSessionTypes.SleepTherapyProfile;
                                    break;
                            }
                        }
                        break;
                }
            }

            // If no classic-type node was found, secondTrip is 0, no case matches, and nothing is
            // assigned, profile sessions included.
            switch ((EPComplianceSessionTypes)secondTrip)
            {
                // The profile pass runs first here, so its disconnect events are already in each
                // EventLog when the classic pass runs. A classic node that overlaps one of them
                // adds no events, though it still sets the session's TherapyMode.
                case EPComplianceSessionTypes.ClassicSession:
                    // first, assign the Profile Sessions
                    //if there are profile sessions, make the first trip through the sessions node
                    this.AddComplianceSessions((EPComplianceSessionTypes)firstTrip);

                    //then assign the classic compliance sessions, possibly overwriting profile session data
                    this.AddComplianceSessions(EPComplianceSessionTypes.ClassicSession);
                    break;
                // Here the connects pass runs first, so the disconnects it adds from CE children
                // are what the later profile pass checks for overlap. The profile pass then sets
                // TherapyMode, with a known mode, for every session holding a profile start,
                // replacing what the connects pass wrote.
                case EPComplianceSessionTypes.ClassicWithConnects:
                    //first, assign the Classic with Connects sessions
                    this.AddClassicComplianceSessionswithConnects();

                    //then assign any profile sessions
                    this.AddComplianceSessions((EPComplianceSessionTypes)firstTrip);

                    break;
            }
        }

        /// <summary>
        /// Sets the compliance sessions using data from the device data node.
        /// </summary>
        /// <param name="epComplianceSessionType">Type of compliance session.</param>
        private void AddComplianceSessions(EPComplianceSessionTypes epComplianceSessionType)
        {
            XmlNode xmlNodeTherapyMode = null;
            XmlNode xmlNodeST = null;
            XmlNode xmlNodeET = null;
            DateTime dtAdjSessionStart = DateTime.MinValue;
            DateTime dtAdjSessionEnd = DateTime.MinValue;
            StateChangeEvent stateChangeEvent;
            TimeSpan ts;
            int therapyMode = 0;
            TherapyModes therapyDeviceMode = TherapyModes.Unknown;
            XmlNode xmlNodeComplianceSessionType = null;
            int complianceSessionType = 0;
            // Scratch list reused for every qualifying session and cleared before each use.
            IList<StateChangeEvent> ComplianceSessionStateChangeEvents = new List<StateChangeEvent>();
            DateTime dtCSEventStart;
            DateTime dtCSEventEnd;
            bool EventMatchFound = false;

            //loop through the children,i.e. therapy compliance sessions
            foreach (XmlNode node in this.xmlNodeDeviceDataDownload)
            {
                switch (node.Name)
                {
                    case "CS":
                        // Start, end and mode are reset for every CS node, so a node with a blank
                        // ST, ET or TMT does not inherit values from the one before. A blank TMT
                        // leaves the mode Unknown, which keeps the node out of every session.
                        complianceSessionType = 0;
                        dtAdjSessionStart = DateTime.MinValue;
                        dtAdjSessionEnd = DateTime.MinValue;
                        therapyDeviceMode = TherapyModes.Unknown;
                        xmlNodeComplianceSessionType = Utility.GetChildNode(node, "CST");
                        if (xmlNodeComplianceSessionType.InnerText.Trim().Length > 0)
                        {
                            // Only nodes whose CST parses to the requested type are processed;
                            // Convert.ToInt32 throws on non-numeric text.
                            complianceSessionType = Convert.ToInt32(xmlNodeComplianceSessionType.InnerText.Trim());

                            //confirm the type
                            if (complianceSessionType == (int)epComplianceSessionType)
                            {
                                //get time and date
                                xmlNodeST = Utility.GetChildNode(node, "ST");
                                // Start and end are shifted by tzOffset the same way the histogram
                                // times are, before being compared with SessionStartTime.
                                if (xmlNodeST.InnerText.Trim().Length > 0)
                                {
                                    dtAdjSessionStart = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeST.InnerText.Trim()), this.tzOffset);
                                }

                                //get the therapy mode
                                xmlNodeTherapyMode = Utility.GetChildNode(node, "TMT");
                                if (xmlNodeTherapyMode.InnerText.Trim().Length > 0)
                                {
                                    therapyMode = Convert.ToInt32(xmlNodeTherapyMode.InnerText.Trim());
                                    // GetTherapyDeviceMode is inherited; a result of Unknown stops
                                    // this node from touching any session.
                                    therapyDeviceMode = GetTherapyDeviceMode((EPTherapyModeTypes)therapyMode);
                                }

                                //get the sleep adjusted end time time
                                xmlNodeET = Utility.GetChildNode(node, "ET");
                                if (xmlNodeET.InnerText.Trim().Length > 0)
                                {
                                    dtAdjSessionEnd = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeET.InnerText.Trim()), this.tzOffset);
                                }

                                //loop through the PTD therapy sessions
                                foreach (TherapySession ptdSession in this.xmlDeviceDataDownload.ShortTermSessions)
                                {
                                    // The session loop has no break, so every session whose window
                                    // contains the start gets the mode and events, not just the
                                    // first.
                                    if (therapyDeviceMode != TherapyModes.Unknown)
                                    {
                                        //the start time is within the PTD session
                                        if (dtAdjSessionStart >= ptdSession.SessionStartTime)
                                        {
                                            // Only the start has to fall inside the session,
                                            // inclusive at both ends, and the end may run past the
                                            // session's end. Example: for a session at 22:00
                                            // lasting 8 hours, a node from 05:30 to 07:00 is
                                            // accepted. TherapyMode is set next, before the
                                            // overlap test, so it changes even when no events end
                                            // up added.
                                            if (dtAdjSessionStart <= (ptdSession.SessionStartTime + ptdSession.Duration))
                                            {
                                                //update the therapy mode in the PTD session
                                                ptdSession.TherapyMode = therapyDeviceMode;

                                                //calculate the relative time and create a connect start state change event
                                                ts = DeviceEvent.CalcRelativeTime(ptdSession.SessionStartTime, dtAdjSessionStart);

                                                //collect the disconnect events already in this PTD session
                                                ComplianceSessionStateChangeEvents.Clear();
                                                // Only ClassicSessionDisconnect events are gathered.
                                                // They include any added earlier in this same pass,
                                                // so a second node overlapping the first within one
                                                // session is skipped.
                                                foreach (DeviceEvent deviceEvent in ptdSession.EventLog)
                                                {
                                                    if (deviceEvent.EventType == DeviceEventCategory.StateChange)
                                                    {
                                                        // The cast relies on every event in the StateChange
                                                        // category being a StateChangeEvent.
                                                        stateChangeEvent = (StateChangeEvent)deviceEvent;
                                                        if (stateChangeEvent.Type == StateChangeEventType.ClassicSessionDisconnect)
                                                        {
                                                            ComplianceSessionStateChangeEvents.Add(stateChangeEvent);
                                                        }
                                                    }
                                                }

                                                //look for an existing event overlapping the compliance session
                                                EventMatchFound = false;
                                                // EventMatchFound is reset for each qualifying
                                                // session, so an overlap in one session does not
                                                // block adding the events to another session that
                                                // also contains the start.
                                                foreach (StateChangeEvent existingEvent in ComplianceSessionStateChangeEvents)
                                                {
                                                    // Events store an offset from the session start, so
                                                    // the absolute interval is rebuilt by adding
                                                    // EventRelativeTime back to SessionStartTime.
                                                    dtCSEventStart = ptdSession.SessionStartTime.Add(existingEvent.EventRelativeTime);
                                                    dtCSEventEnd = dtCSEventStart.Add(existingEvent.Duration);
                                                    // A match means the new start lies in [existing
                                                    // start, existing end) or the new end lies in
                                                    // (existing start, existing end]. Example: with an
                                                    // existing disconnect from 23:00 to 01:00, a node
                                                    // from 23:30 to 00:30 matches. A node from 22:30 to
                                                    // 01:30, which starts before and ends after it,
                                                    // passes neither test.
                                                    if ((dtAdjSessionStart >= dtCSEventStart && dtAdjSessionStart < dtCSEventEnd) || (dtAdjSessionEnd > dtCSEventStart && dtAdjSessionEnd <= dtCSEventEnd))
                                                    {
                                                        EventMatchFound = true;
                                                        break;
                                                    }
                                                }

                                                //if there's not an existing session voluntary disconnect in this PTDSession, proceed
                                                //to add the events and the end state change event object
                                                if (!EventMatchFound)
                                                {
                                                    // The connect and the disconnect share the same
                                                    // relative time and the same duration, end minus
                                                    // start. The disconnect is what later nodes and
                                                    // passes test for overlap.
                                                    stateChangeEvent = new StateChangeEvent(StateChangeEventType.ClassicSessionConnect, ts);
                                                    //set the duration
                                                    stateChangeEvent.Duration = dtAdjSessionEnd - dtAdjSessionStart;
                                                    //add to the PTD session
                                                    ptdSession.AddEvent(stateChangeEvent);

                                                    //create a disconnect end state change event
                                                    stateChangeEvent = new StateChangeEvent(StateChangeEventType.ClassicSessionDisconnect, ts);
                                                    //set the duration
                                                    stateChangeEvent.Duration = dtAdjSessionEnd - dtAdjSessionStart;
                                                    //add to the PTD session
                                                    ptdSession.AddEvent(stateChangeEvent);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        ///   Adds the Classic with Connects sessions.
        /// </summary>
        private void AddClassicComplianceSessionswithConnects()
        {
            XmlNode xmlNodeTherapyMode = null;
            XmlNode xmlNodeCSConnectST = null;
            XmlNode xmlNodeCSConnectET = null;
            DateTime dtAdjCSConnectStart = DateTime.MinValue;
            DateTime dtAdjCSConnectEnd = DateTime.MinValue;
            StateChangeEvent stateChangeEvent;
            TimeSpan ts;
            int therapyMode = 0;
            TherapyModes therapyDeviceMode = TherapyModes.Unknown;
            XmlNode xmlNodeComplianceSessionType = null;
            XmlNode xmlNodeCSDisConnectType = null;
            XmlNode xmlNodeCSDisConnectEventST = null;
            XmlNode xmlNodeCSDisConnectEventET = null;
            int complianceSessionType = 0;
            int complianceDisConnectEventType = 0;
            DateTime dtCSDisConnectEventStart = DateTime.MinValue;
            DateTime dtCSDisConnectEventEnd = DateTime.MinValue;
            // Two scratch lists: existing connects for the CS-level check and existing disconnects
            // for the CE-level check, each cleared per qualifying session.
            IList<StateChangeEvent> ComplianceSessionStartEvents = new List<StateChangeEvent>();
            DateTime dtCSEventStart;
            DateTime dtCSEventEnd;
            bool EventMatchFound = false;
            IList<StateChangeEvent> ComplianceSessionEndEvents = new List<StateChangeEvent>();
            DateTime dtCSExistingDisconnectStart;
            DateTime dtCSExistingDisconnectEnd;

            //loop through the children, i.e. therapy compliance sessions
            foreach (XmlNode xmlNode in this.xmlNodeDeviceDataDownload)
            {
                switch (xmlNode.Name)
                {
                    case "CS":
                        // Per-node reset as in AddComplianceSessions; the mode taken from this CS
                        // node also governs its CE children below.
                        complianceSessionType = 0;
                        dtAdjCSConnectStart = DateTime.MinValue;
                        dtAdjCSConnectEnd = DateTime.MinValue;
                        therapyDeviceMode = TherapyModes.Unknown;
                        xmlNodeComplianceSessionType = Utility.GetChildNode(xmlNode, "CST");
                        if (xmlNodeComplianceSessionType.InnerText.Trim().Length > 0)
                        {
                            complianceSessionType = Convert.ToInt32(xmlNodeComplianceSessionType.InnerText.Trim());

                            // Only ClassicWithConnects nodes are processed here; other types are
                            // left to AddComplianceSessions.
                            if (complianceSessionType == (int)EPComplianceSessionTypes.ClassicWithConnects)
                            {
                                //get the Connect start informaion
                                xmlNodeCSConnectST = Utility.GetChildNode(xmlNode, "ST");
                                if (xmlNodeCSConnectST.InnerText.Trim().Length > 0)
                                {
                                    dtAdjCSConnectStart = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeCSConnectST.InnerText.Trim()), this.tzOffset);
                                }

                                //get the therapy mode
                                xmlNodeTherapyMode = Utility.GetChildNode(xmlNode, "TMT");
                                // The mode is mapped once per CS node. An unmapped or blank TMT
                                // yields Unknown, and then neither the connect nor any of the
                                // node's CE disconnects is added.
                                if (xmlNodeTherapyMode.InnerText.Trim().Length > 0)
                                {
                                    therapyMode = Convert.ToInt32(xmlNodeTherapyMode.InnerText.Trim());
                                    therapyDeviceMode = GetTherapyDeviceMode((EPTherapyModeTypes)therapyMode);
                                }

                                //get the Connect end information
                                xmlNodeCSConnectET = Utility.GetChildNode(xmlNode, "ET");
                                if (xmlNodeCSConnectET.InnerText.Trim().Length > 0)
                                {
                                    dtAdjCSConnectEnd = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeCSConnectET.InnerText.Trim()), this.tzOffset);
                                }

                                //loop through the PTD therapy sessions
                                foreach (TherapySession ptdSession in this.xmlDeviceDataDownload.ShortTermSessions)
                                {
                                    //if the therapy mode was found
                                    if (therapyDeviceMode != TherapyModes.Unknown)
                                    {
                                        //the Compliance Connect start and end is contained within the PTD session
                                        if (dtAdjCSConnectStart >= ptdSession.SessionStartTime && dtAdjCSConnectEnd <= (ptdSession.SessionStartTime + ptdSession.Duration))
                                        {
                                            //collect the connect events already in the therapy session
                                            ComplianceSessionStartEvents.Clear();
                                            // Unlike AddComplianceSessions, both the start and the
                                            // end must lie within the session window, so a connect
                                            // interval running past the session's end is added
                                            // nowhere. Only ClassicSessionConnect events are
                                            // gathered for the overlap test.
                                            foreach (DeviceEvent deviceEvent in ptdSession.EventLog)
                                            {
                                                if (deviceEvent.EventType == DeviceEventCategory.StateChange)
                                                {
                                                    stateChangeEvent = (StateChangeEvent)deviceEvent;
                                                    if (stateChangeEvent.Type == StateChangeEventType.ClassicSessionConnect)
                                                    {
                                                        ComplianceSessionStartEvents.Add(stateChangeEvent);
                                                    }
                                                }
                                            }

                                            //look for an existing connect event overlapping this one
                                            EventMatchFound = false;
                                            foreach (StateChangeEvent existingEvent in ComplianceSessionStartEvents)
                                            {
                                                dtCSEventStart = ptdSession.SessionStartTime.Add(existingEvent.EventRelativeTime);
                                                dtCSEventEnd = dtCSEventStart.Add(existingEvent.Duration);
                                                // Same overlap rule as in AddComplianceSessions,
                                                // applied to existing connects. Only when none
                                                // overlaps is TherapyMode set and a single connect
                                                // added, with no paired disconnect and with ET minus
                                                // ST as its duration.
                                                if ((dtAdjCSConnectStart >= dtCSEventStart && dtAdjCSConnectStart < dtCSEventEnd) || (dtAdjCSConnectEnd > dtCSEventStart && dtAdjCSConnectEnd <= dtCSEventEnd))
                                                {
                                                    EventMatchFound = true;
                                                    break;
                                                }
                                            }

                                            //if there's not an existing connect event in the therapy session, proceed
                                            //to add the connect event object
                                            if (!EventMatchFound)
                                            {
                                                //therapy modes for connect/disconnect events override therapy modes from the profile sessions
                                                ptdSession.TherapyMode = therapyDeviceMode;

                                                //calculate the relative time and create a connect state change event
                                                ts = DeviceEvent.CalcRelativeTime(ptdSession.SessionStartTime, dtAdjCSConnectStart);
                                                //create a connect event
                                                stateChangeEvent = new StateChangeEvent(StateChangeEventType.ClassicSessionConnect, ts);
                                                //set the duration
                                                stateChangeEvent.Duration = dtAdjCSConnectEnd - dtAdjCSConnectStart;
                                                //add to the PTD session
                                                ptdSession.AddEvent(stateChangeEvent);
                                            }
                                        }
                                    }
                                }

                                //get the disconnects
                                //loop through the children of the Sleep Trend Connect Event node
                                foreach (XmlNode xmlNodeCSChild in xmlNode)
                                {
                                    // Disconnects come from the CS node's CE children; other child
                                    // names fall to default and are ignored.
                                    switch (xmlNodeCSChild.Name)
                                    {
                                        //each event disconnect has its own node
                                        case "CE":
                                            // Reset per CE child so a blank CET, ST or ET does not
                                            // carry over from the previous child; a blank CET
                                            // leaves the type at 0.
                                            complianceDisConnectEventType = 0;
                                            dtCSDisConnectEventStart = DateTime.MinValue;
                                            dtCSDisConnectEventEnd = DateTime.MinValue;

                                            //get the Connect Start information
                                            //get the type
                                            xmlNodeCSDisConnectType = Utility.GetChildNode(xmlNodeCSChild, "CET");
                                            if (xmlNodeCSDisConnectType.InnerText.Trim().Length > 0)
                                            {
                                                complianceDisConnectEventType = Convert.ToInt32(xmlNodeCSDisConnectType.InnerText.Trim());
                                            }

                                            //get the date/time
                                            xmlNodeCSDisConnectEventST = Utility.GetChildNode(xmlNodeCSChild, "ST");
                                            // CE times are converted with tzOffset like the parent
                                            // node's times.
                                            if (xmlNodeCSDisConnectEventST.InnerText.Trim().Length > 0)
                                            {
                                                dtCSDisConnectEventStart = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeCSDisConnectEventST.InnerText.Trim()), this.tzOffset);
                                            }

                                            //get the Connect End information
                                            //get the date/time
                                            xmlNodeCSDisConnectEventET = Utility.GetChildNode(xmlNodeCSChild, "ET");
                                            if (xmlNodeCSDisConnectEventET.InnerText.Trim().Length > 0)
                                            {
                                                dtCSDisConnectEventEnd = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeCSDisConnectEventET.InnerText.Trim()), this.tzOffset);
                                            }

                                            //is this a disconnect?
                                            if (complianceDisConnectEventType == (int)EPComplianceEventTypes.PatientConnect)
                                            {
                                                //loop through the PTD therapy sessions
                                                foreach (TherapySession ptdSession in this.xmlDeviceDataDownload.ShortTermSessions)
                                                {
                                                    //if the therapy mode was found
                                                    if (therapyDeviceMode != TherapyModes.Unknown)
                                                    {
                                                        //the Compliance Connect start and end is contained within the PTD session
                                                        if (dtCSDisConnectEventStart >= ptdSession.SessionStartTime && dtCSDisConnectEventEnd <= (ptdSession.SessionStartTime + ptdSession.Duration))
                                                        {
                                                            //collect the disconnect events already in the therapy session
                                                            ComplianceSessionEndEvents.Clear();
                                                            // Only CE children whose CET equals
                                                            // EPComplianceEventTypes.PatientConnect reach here,
                                                            // only while the parent CS's mode is known, and only
                                                            // for sessions that fully contain the CE interval.
                                                            // Existing ClassicSessionDisconnect events,
                                                            // including any added from earlier CE children, are
                                                            // gathered for the overlap test.
                                                            foreach (DeviceEvent deviceEvent in ptdSession.EventLog)
                                                            {
                                                                if (deviceEvent.EventType == DeviceEventCategory.StateChange)
                                                                {
                                                                    stateChangeEvent = (StateChangeEvent)deviceEvent;
                                                                    if (stateChangeEvent.Type == StateChangeEventType.ClassicSessionDisconnect)
                                                                    {
                                                                        ComplianceSessionEndEvents.Add(stateChangeEvent);
                                                                    }
                                                                }
                                                            }

                                                            //look for an existing disconnect event overlapping this one
                                                            EventMatchFound = false;
                                                            // The scan stops at the first overlapping
                                                            // disconnect; with none, EventMatchFound stays false
                                                            // from its reset above.
                                                            foreach (StateChangeEvent existingEvent in ComplianceSessionEndEvents)
                                                            {
                                                                dtCSExistingDisconnectStart = ptdSession.SessionStartTime.Add(existingEvent.EventRelativeTime);
                                                                dtCSExistingDisconnectEnd = dtCSExistingDisconnectStart.Add(existingEvent.Duration);
                                                                // A CE interval that overlaps an existing
                                                                // disconnect, such as one added from an earlier CE
                                                                // child, adds nothing and leaves TherapyMode
                                                                // unchanged.
                                                                if ((dtCSDisConnectEventStart >= dtCSExistingDisconnectStart && dtCSDisConnectEventStart < dtCSExistingDisconnectEnd) || (dtCSDisConnectEventEnd > dtCSExistingDisconnectStart && dtCSDisConnectEventEnd <= dtCSExistingDisconnectEnd))
                                                                {
                                                                    EventMatchFound = true;
                                                                    break;
                                                                }
                                                            }

                                                            //if there's not an existing session voluntary disconnect in the therapy session, proceed
                                                            //to add disconnect end event
                                                            if (!EventMatchFound)
                                                            {
                                                                // The disconnect takes the CE's own start as its
                                                                // offset and the CE's ET minus ST as its duration,
                                                                // and the parent CS's mode is written to the
                                                                // session.
                                                                ptdSession.TherapyMode = therapyDeviceMode;

                                                                //calculate the relative time and create a disconnect end state change event
                                                                ts = DeviceEvent.CalcRelativeTime(ptdSession.SessionStartTime, dtCSDisConnectEventStart);
                                                                //create the state change event object (disconnect end)
                                                                stateChangeEvent = new StateChangeEvent(StateChangeEventType.ClassicSessionDisconnect, ts);
                                                                //set the duration
                                                                stateChangeEvent.Duration = dtCSDisConnectEventEnd - dtCSDisConnectEventStart;
                                                                //add to the PTD session
                                                                ptdSession.AddEvent(stateChangeEvent);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
