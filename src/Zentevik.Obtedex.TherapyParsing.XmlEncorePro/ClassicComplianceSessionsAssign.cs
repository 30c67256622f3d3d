/*
 * Builds TherapySessions from CS compliance session records and their nested CE compliance events,
 * then passes them to AddSessionsToXMLDeviceData. Each CS with a non-blank ST becomes a session;
 * TMT sets its mode, and ET sets its duration and allows event building according to the CST
 * session type. ClassicSession records get an Off and an On state event spanning the whole
 * session, while ClassicWithConnects records get one Off event plus an On event for each
 * PatientConnect CE. Both types then run AssignEPClassicComplianceEventLog, which adds the
 * remaining CE entries as compliance events and calls FixClassicAutoSession for Auto mode
 * sessions. Only sessions whose mode is not Unknown are kept.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Encore.Utilities;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// decodes CS record in xml from device in firmware 6.11.0.0 and less (Encore Pro)
    /// calls method in this class to decode the CE record (compliance event log)
    /// </summary>
    public class ClassicComplianceSessionsAssign : DeviceDataAssign
    {
        /// <summary>
        /// Stores the inputs through the base; nothing is parsed until Assign is called.
        /// </summary>
        public ClassicComplianceSessionsAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        /// <summary>
        /// Handles only the direct CS children of the download node and collects the accepted
        /// sessions into a list that is created together with the first one.
        /// </summary>
        public override void Assign()
        {
            // Node holders and parsed values are declared once and reused; each is assigned from
            // the current CS or CE element before it is read.
            XmlNode xmlNodeST = null;
            XmlNode xmlNodeET = null;
            XmlNode xmlNodeTMT = null;
            XmlNode xmlNodeCST = null;
            DateTime dtST;
            DateTime dtET;
            int iCST = 0;
            //CE elements
            int iCET2 = 0;
            // The variables ending in 2 serve the PatientConnect scan in the ClassicWithConnects
            // branch and are kept apart from the values of the CS record itself.
            XmlNode xmlNodeCET2 = null;
            XmlNode xmlNodeST2 = null;
            XmlNode xmlNodeET2 = null;
            DateTime dtST2;
            DateTime dtET2;
            StateChangeEvent stateChangeEvent;
            TimeSpan relativeTime;
                      
            TherapySession tSession = null;
            IList<TherapySession> shortTermSessions = null;

            foreach (XmlNode node in xmlNodeDeviceDataDownload)
            {
                // Cleared for every child so the mode check further down only sees a session built
                // from the current CS element.
                tSession = null;                
                switch (node.Name)
                {
                    case "CS":
                        // CST is fetched here but only read once ET is known, because the state
                        // events it selects need the session duration.
                        xmlNodeCST = node.GetChildNode("CST");
                        xmlNodeST = node.GetChildNode("ST");
                        // Any non-blank ST is converted with Convert.ToDateTime under the current
                        // culture; a blank ST skips the record.
                        if (xmlNodeST.InnerText.Trim().Length > 0)
                        {
                            dtST = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeST.InnerText.Trim()), tzOffset);
                            tSession = new TherapySession(dtST);

                            xmlNodeTMT = node.GetChildNode("TMT");
                            // A blank TMT leaves the mode as TherapySession set it, and the check
                            // at the end keeps the session only if that mode is not Unknown.
                            if (xmlNodeTMT.InnerText.Trim().Length > 0)
                            {
                                tSession.TherapyMode = DeviceDataAssign.GetTherapyDeviceMode(
                                    (DeviceDataAssign.EPTherapyModeTypes)System.Convert.ToInt32(xmlNodeTMT.InnerText.Trim()));
                            }

                            xmlNodeET = node.GetChildNode("ET");
                            // Without ET the session gets no duration and no events, because all
                            // of the CST handling sits inside this block.
                            if (xmlNodeET.InnerText.Trim().Length > 0)
                            {
                                dtET = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeET.InnerText.Trim()), tzOffset);
                                tSession.Duration = dtET - dtST;

                                // Only ClassicSession and ClassicWithConnects lead to events; any
                                // other CST value leaves the session with a duration but no events
                                // from this method.
                                if (xmlNodeCST.Name == "CST" && xmlNodeCST.InnerText.Trim().Length > 0)
                                {
                                    iCST = System.Convert.ToInt32(xmlNodeCST.InnerText.Trim());
                                    if (iCST == (int)DeviceDataAssign.EPComplianceSessionTypes.ClassicSession)
                                    {
                                        // Create the device state events if we have an Off - On event
                                        stateChangeEvent = new StateChangeEvent(StateChangeEventType.Off, System.TimeSpan.FromSeconds(0) );
                                        // Both state events start at relative time zero and last
                                        // the whole session; for example, ST 22:00 and ET 05:00
                                        // give each of them a 7 hour duration.
                                        stateChangeEvent.Duration = dtET - dtST;
                                        tSession.AddEvent(stateChangeEvent);

                                        stateChangeEvent = new StateChangeEvent(StateChangeEventType.On, System.TimeSpan.FromSeconds(0) );
                                        stateChangeEvent.Duration = dtET - dtST;
                                        tSession.AddEvent(stateChangeEvent);

                                        // Passes the session start, which is used as the reference
                                        // time for every compliance event added from the CE
                                        // entries.
                                        AssignEPClassicComplianceEventLog(node, tSession, dtST);
                                    }
                                    else if (iCST == (int)DeviceDataAssign.EPComplianceSessionTypes.ClassicWithConnects)
                                    {
                                        // Remote upload support for Classic Compliance Event Logs on firmware 6.11 and below.
                                        stateChangeEvent = new StateChangeEvent(StateChangeEventType.Off, System.TimeSpan.FromSeconds(0));
                                        // Only the Off event is added up front here; the On events
                                        // come from the PatientConnect CE entries below instead of
                                        // spanning the whole session.
                                        stateChangeEvent.Duration = tSession.Duration;
                                        tSession.AddEvent(stateChangeEvent);

                                        // Scans the CE children of this CS once for PatientConnect
                                        // entries. AssignEPClassicComplianceEventLog scans the
                                        // same children again and skips those entries, so each CE
                                        // is used by only one of the two passes.
                                        foreach (XmlNode node2 in node)
                                        {
                                            if (node2.Name == "CE")
                                            {
                                                // Reset for every CE so that a blank CET, ST or ET
                                                // in one event does not take the value from the
                                                // previous event.
                                                iCET2 = 0;
                                                dtST2 = DateTime.MinValue;
                                                dtET2 = DateTime.MinValue;

                                                xmlNodeCET2 = node2.GetChildNode("CET");
                                                if (xmlNodeCET2.InnerText.Trim().Length > 0)
                                                {
                                                    iCET2 = System.Convert.ToInt32(xmlNodeCET2.InnerText.Trim());
                                                }

                                                xmlNodeST2 = node2.GetChildNode("ST");
                                                if (xmlNodeST2.InnerText.Trim().Length > 0)
                                                {
                                                    dtST2 = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeST2.InnerText.Trim()), tzOffset);
                                                }

                                                xmlNodeET2 = node2.GetChildNode("ET");
                                                if (xmlNodeET2.InnerText.Trim().Length > 0)
                                                {
                                                    dtET2 = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeET2.InnerText.Trim()), tzOffset);
                                                }

                                                if (iCET2 == (int)DeviceDataAssign.EPComplianceEventTypes.PatientConnect)
                                                {
                                                    // CalcRelativeTime receives the session start and
                                                    // the CE start, and its result places the On event
                                                    // within the session.
                                                    relativeTime = DeviceEvent.CalcRelativeTime(tSession.SessionStartTime, dtST2);
                                                    stateChangeEvent = new StateChangeEvent(StateChangeEventType.On, relativeTime);
                                                    // For example, a connect from 22:45 to 01:15 on the
                                                    // next day gives the On event a duration of 2 hours
                                                    // 30 minutes.
                                                    stateChangeEvent.Duration = dtET2 - dtST2;
                                                    tSession.AddEvent(stateChangeEvent);
                                                }
                                            }
                                        }
                                        AssignEPClassicComplianceEventLog(node, tSession, dtST);
                                    }
                                }
                            }

                            // Sessions whose mode is still Unknown are dropped, even when they
                            // have a duration and events.
                            if (tSession != null && tSession.TherapyMode != TherapyModes.Unknown)
                            {
                                if (shortTermSessions == null)
                                {
                                    shortTermSessions = new List<TherapySession>();
                                    shortTermSessions.Add(tSession);
                                }
                                else
                                {                                    
                                    BuildOrderedTherapySessions(tSession, shortTermSessions);                        
                                }
                            }
                        }
                        break;
                }
            }
            // Reached once after the loop, with a null list when no CS record produced a session
            // with a known mode.
            AddSessionsToXMLDeviceData(shortTermSessions, xmlDeviceDataDownload);
        }

        /// <summary>
        /// Assigns the Compliance Event Log information for Classic firmware.
        /// </summary>
        private void AssignEPClassicComplianceEventLog(XmlNode xmlNodeComplianceSession, TherapySession therapySession, DateTime sessionStartTime)
        {
            XmlNode xmlNodeCET = null;
            XmlNode xmlNodeST1 = null;
            XmlNode xmlNodeET1 = null;
            XmlNode xmlNodeV = null;
            int iCET = 0;
            DateTime dtST1;
            DateTime dtET1;
            float fVal = 0F;
            // Iterates the direct children of the given CS node and handles only the CE elements.
            foreach (XmlNode node in xmlNodeComplianceSession)
            {
                switch (node.Name)
                {
                    case "CE":
                        // Reset for every CE, so one event's missing ST, ET or V never carries
                        // over into the next event.
                        iCET = 0;
                        dtST1 = DateTime.MinValue;
                        dtET1 = DateTime.MinValue;
                        fVal = 0F;

                        xmlNodeCET = node.GetChildNode("CET");
                        if (xmlNodeCET.InnerText.Trim().Length > 0)
                        {
                            iCET = System.Convert.ToInt32(xmlNodeCET.InnerText.Trim());
                        }
                        // PatientConnect entries are skipped here; in the ClassicWithConnects
                        // branch they have already become On state events. A blank CET leaves iCET
                        // at 0, which is then compared like any other value.
                        if (iCET != (int)DeviceDataAssign.EPComplianceEventTypes.PatientConnect)
                        {
                            xmlNodeST1 = node.GetChildNode("ST");
                            if (xmlNodeST1.InnerText.Trim().Length > 0)
                            {
                                dtST1 = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeST1.InnerText.Trim()), tzOffset);
                            }

                            xmlNodeET1 = node.GetChildNode("ET");
                            // ET and V are optional; without them the event is passed with
                            // DateTime.MinValue as its end and 0 as its value.
                            if (xmlNodeET1 != null && xmlNodeET1.InnerText.Trim().Length > 0)
                            {
                                dtET1 = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeET1.InnerText.Trim()), tzOffset);
                            }

                            xmlNodeV = node.GetChildNode("V");
                            if (xmlNodeV != null && xmlNodeV.InnerText.Trim().Length > 0)
                            {
                                // V is parsed with the invariant culture, so a period is always
                                // the decimal separator.
                                fVal = System.Convert.ToSingle(xmlNodeV.InnerText.Trim(), CultureInfo.InvariantCulture);
                            }

                            // An event is added only when both the session start and the event
                            // start are known; a blank ST drops the event without notice.
                            if (sessionStartTime != DateTime.MinValue && dtST1 != DateTime.MinValue)
                            {
                                if (therapySession == null)
                                {
                                    therapySession = new TherapySession(sessionStartTime);
                                }
                                DeviceDataAssign.AddComplianceEvent(therapySession, iCET, sessionStartTime, dtST1, dtET1, fVal);
                            }
                        }                        
                        break;
                }
            }

            // Runs once per session, after all CE entries have been added and only for Auto mode,
            // so FixClassicAutoSession can search the settings events already in the log.
            if (therapySession.TherapyMode == TherapyModes.Auto)
            {                
                FixClassicAutoSession(therapySession);
            }

        }
      
        /// <summary>
        /// Finds the first Setting event of type New and inserts a Treatment PressureChangeEvent
        /// right after it, with the same relative time, value and duration. If a later Treatment
        /// pressure event follows, the new event's duration is set to end where that event starts.
        /// </summary>
        private static void FixClassicAutoSession(TherapySession ts)
        {
            // Edits the list returned by EventLog in place; Insert shifts every later event up by
            // one position.
            IList<DeviceEvent> events = ts.EventLog;

            //find the first new settings change event.
            bool found = false;

            // Count - 1 keeps the last event out of the search, and found stops the loop after the
            // first match, so at most one pressure event is inserted.
            for (int i = 0; i < events.Count - 1 && !found; i++)
            {
                DeviceEvent ev = events[i];
                if (ev.EventType == DeviceEventCategory.Setting)
                {
                    // Events in the Setting category are treated as SettingsChangeEvent instances.
                    SettingsChangeEvent sevent = ev as SettingsChangeEvent;
                    if (sevent.Type == SettingsChangeEventType.New)
                    {
                        found = true;

                        DeviceEvent dEvent = new PressureChangeEvent(PressureChangeEventType.Treatment,
                                sevent.EventRelativeTime, sevent.Value);

                        dEvent.Duration = sevent.Duration;
                        // Inserting at i + 1 keeps the new event directly behind its settings
                        // event.
                        events.Insert(i + 1, dEvent);

                        // The search starts at i + 2 to step over the event just inserted, and
                        // break stops at the first Treatment event. For example, a settings event
                        // at 00:10 lasting 2 hours and a later Treatment event at 01:40 give the
                        // new event 1 hour 30 minutes; with no later Treatment event it keeps 2
                        // hours.
                        for (int j = i + 2; j < events.Count; j++)
                        {
                            ev = events[j];
                            if (ev.EventType == DeviceEventCategory.PressureChange)
                            {
                                PressureChangeEvent sev = ev as PressureChangeEvent;
                                if (sev.Type == PressureChangeEventType.Treatment)
                                {
                                    dEvent.Duration = sev.EventRelativeTime - dEvent.EventRelativeTime;
                                    break;
                                }
                            }
                        }
                    }
                }
            }          
        }
    }
}
