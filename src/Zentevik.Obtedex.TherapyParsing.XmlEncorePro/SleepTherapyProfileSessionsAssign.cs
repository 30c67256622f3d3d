/*
 * Attaches sleep-therapy-profile compliance data from the device XML to short-term therapy
 * sessions that the download object already holds. Assign walks each CS child of the device node
 * and parses its compliance type, start time and therapy mode. For profile-type sessions with a
 * known mode, it searches ShortTermSessions for a session whose time window contains the CS start,
 * then looks in that session's event log for a classic-session disconnect whose span also contains
 * it. On a match, AddProfileComplianceEvents turns the CS node's CE children into compliance
 * events on that session. Nothing is attached unless ShortTermSessions was filled by earlier
 * parsing.
 */
using System;
using System.Globalization;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    public class SleepTherapyProfileSessionsAssign : DeviceDataAssign
    {
        public SleepTherapyProfileSessionsAssign(XmlNode xmlNodeDeviceDataDownload, TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset) :
                       base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }
        /// <summary>
        /// Only CS children are handled, and any other child name falls through the switch
        /// untouched. The state needed to judge one CS is reset at the top of each case, so a
        /// missing field does not take the previous CS's value.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeTherapyMode = null;
            XmlNode xmlNodeStartTime = null;
            XmlNode xmlNodeEndTime = null;
            DateTime therapySessionStart = DateTime.MinValue;
            DateTime therapySessionEnd = DateTime.MinValue;

            StateChangeEvent stateChangeEvent;
            int therapyTypeAsInt = 0;
            TherapyModes therapyMode = TherapyModes.Unknown;
            TherapySession therapySession;
            XmlNode xmlNodeComplianceSessionType = null;
            int complianceSessionTypeAsInt = 0;
            int sessionIndex;
            bool foundSession;

            foreach (XmlNode xmlNodeComplianceSession in xmlNodeDeviceDataDownload)
            {
                switch (xmlNodeComplianceSession.Name)
                {
                    case "CS":
                        // therapyMode is reset to Unknown here, so a CS with an empty TMT fails
                        // the Unknown check below instead of reusing the previous CS's mode.
                        complianceSessionTypeAsInt = 0;
                        therapySessionStart = DateTime.MinValue;
                        therapyMode = TherapyModes.Unknown;
                        xmlNodeComplianceSessionType = Encore.Utilities.Utility.GetChildNode(xmlNodeComplianceSession, "CST");
                        // An empty CST skips the whole CS. Text that is not an integer makes
                        // Convert.ToInt32 throw a FormatException, which is not caught here.
                        if (xmlNodeComplianceSessionType.InnerText.Trim().Length > 0)
                        {
                            complianceSessionTypeAsInt = Convert.ToInt32(xmlNodeComplianceSessionType.InnerText.Trim());

                            xmlNodeStartTime = Encore.Utilities.Utility.GetChildNode(xmlNodeComplianceSession, "ST");
                            if (xmlNodeStartTime.InnerText.Trim().Length > 0)
                            {
                                // The start is parsed by Convert.ToDateTime under the current
                                // culture and shifted with the constructor's tzOffset through
                                // ToUTCTime. If ST is empty, it stays DateTime.MinValue.
                                therapySessionStart = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeStartTime.InnerText.Trim()), tzOffset);
                            }
                            xmlNodeTherapyMode = Encore.Utilities.Utility.GetChildNode(xmlNodeComplianceSession, "TMT");
                            if (xmlNodeTherapyMode.InnerText.Trim().Length > 0)
                            {
                                therapyTypeAsInt = Convert.ToInt32(xmlNodeTherapyMode.InnerText.Trim());
                                // The device's numeric TMT code is cast to EPTherapyModeTypes and
                                // mapped to the container's TherapyModes by the inherited
                                // GetTherapyDeviceMode.
                                therapyMode = GetTherapyDeviceMode((EPTherapyModeTypes)therapyTypeAsInt);
                            }

                            xmlNodeEndTime = Encore.Utilities.Utility.GetChildNode(xmlNodeComplianceSession, "ET");
                            if (xmlNodeEndTime.InnerText.Trim().Length > 0)
                            {
                                therapySessionEnd = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeEndTime.InnerText.Trim()), tzOffset);

                            }

                            EPComplianceSessionTypes complianceSessionType = (EPComplianceSessionTypes)complianceSessionTypeAsInt;

                            // Both conditions must hold, so other compliance session types are
                            // ignored, and so are profile sessions whose mode maps to Unknown.
                            if ((complianceSessionType == EPComplianceSessionTypes.SleepTherapyProfile) && (therapyMode != TherapyModes.Unknown))
                            {
                                //need to find the session
                                sessionIndex = 0;
                                foundSession = false;
                                if (xmlDeviceDataDownload.ShortTermSessions != null)
                                {

                                    // Linear search in list order that stops after the first
                                    // session with a matching disconnect event, or at the end of
                                    // the list.
                                    while (!foundSession && sessionIndex < xmlDeviceDataDownload.ShortTermSessions.Count)
                                    {
                                        therapySession = xmlDeviceDataDownload.ShortTermSessions[sessionIndex];
                                        // The window test is inclusive at both ends. For example,
                                        // a session starting 01:00 with Duration 2:00 accepts CS
                                        // starts from 01:00 through 03:00.
                                        if (therapySessionStart >= therapySession.SessionStartTime && therapySessionStart <= (therapySession.SessionStartTime + therapySession.Duration))
                                        {
                                            // The mode is set as soon as the window matches, even
                                            // if no disconnect event matches below. Every session
                                            // passed over whose window contains the start
                                            // therefore also receives this mode while the search
                                            // goes on.
                                            therapySession.TherapyMode = therapyMode;

                                            foreach (DeviceEvent deviceEvent in therapySession.EventLog)
                                            {
                                                if (deviceEvent.EventType == DeviceEventCategory.StateChange)
                                                {
                                                    stateChangeEvent = (StateChangeEvent)deviceEvent;
                                                    if (stateChangeEvent.Type == StateChangeEventType.ClassicSessionDisconnect)
                                                    {
                                                        // The CS start must fall inside the disconnect
                                                        // event's own span, measured from the session start
                                                        // plus the event's relative offset. For example,
                                                        // session start 01:00, offset 0:30 and duration 0:10
                                                        // give 01:30 through 01:40.
                                                        if (therapySessionStart >= (therapySession.SessionStartTime + stateChangeEvent.EventRelativeTime) &&
                                                            therapySessionStart <= (therapySession.SessionStartTime + stateChangeEvent.EventRelativeTime + stateChangeEvent.Duration))
                                                        {
                                                            AddProfileComplianceEvents(xmlDeviceDataDownload, xmlDeviceDataDownload.ShortTermSessions[sessionIndex], xmlNodeComplianceSession);
                                                            therapySession.TherapyMode = therapyMode;
                                                            foundSession = true;
                                                            // break leaves only the event loop. sessionIndex is
                                                            // still incremented below, and foundSession then
                                                            // ends the while loop.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        sessionIndex++;
                                    }
                                }
                            }

                        }
                        break;
                }

            }

        }

        /// <summary>
        /// Turns the CE children of one CS node into compliance events on the matched session
        /// through the inherited AddComplianceEvent, with each event tied to the session's start
        /// time. A CE is skipped when its start time is missing.
        /// </summary>
        private void AddProfileComplianceEvents(TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload xmlDeviceDataDownload, TherapySession shortTermSession, XmlNode xmlNodeComplianceSession)
        {
            XmlNode xmlNodeComplianceEventType = null;
            XmlNode xmlNodeStartTime = null;
            XmlNode xmlNodeEndTime = null;
            XmlNode xmlNodeValue = null;
            int complianceEventTypeAsInt = 0;
            DateTime complianceEventStart = DateTime.MinValue;
            DateTime complianceEventEnd = DateTime.MinValue;
            float complianceEventValue = 0;



            foreach (XmlNode complianceEvent in xmlNodeComplianceSession)
            {
                switch (complianceEvent.Name)
                {
                    case "CE":
                        // Every CE starts from zero and DateTime.MinValue defaults, so an optional
                        // field that is missing does not carry over from the previous CE.
                        complianceEventTypeAsInt = 0;
                        complianceEventStart = DateTime.MinValue;
                        complianceEventEnd = DateTime.MinValue;
                        complianceEventValue = 0;
                        xmlNodeComplianceEventType = Encore.Utilities.Utility.GetChildNode(complianceEvent, "CET");
                        if (xmlNodeComplianceEventType.InnerText.Trim().Length > 0)
                        {
                            complianceEventTypeAsInt = Convert.ToInt32(xmlNodeComplianceEventType.InnerText.Trim());
                        }

                        xmlNodeStartTime = Encore.Utilities.Utility.GetChildNode(complianceEvent, "ST");
                        if (xmlNodeStartTime.InnerText.Trim().Length > 0)
                        {
                            complianceEventStart = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeStartTime.InnerText.Trim()), tzOffset);
                        }

                        xmlNodeEndTime = Encore.Utilities.Utility.GetChildNode(complianceEvent, "ET");
                        // ET and V are optional. When either is absent, the event is still added,
                        // with end DateTime.MinValue or value 0.
                        if ((xmlNodeEndTime != null) && (xmlNodeEndTime.InnerText.Trim().Length > 0))
                        {
                            complianceEventEnd = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeEndTime.InnerText.Trim()), tzOffset);
                        }

                        xmlNodeValue = Encore.Utilities.Utility.GetChildNode(complianceEvent, "V");
                        if ((xmlNodeValue != null) && (xmlNodeValue.InnerText.Trim().Length > 0))
                        {
                            // Invariant culture reads a decimal point the same on any locale. For
                            // example, "12.5" gives 12.5f.
                            complianceEventValue = Convert.ToSingle(xmlNodeValue.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }

                        // An event is dropped when the session or the event has no start time,
                        // because AddComplianceEvent receives both.
                        if (shortTermSession.SessionStartTime != DateTime.MinValue && complianceEventStart != DateTime.MinValue)
                        {
                            //DevDataDownload 100 DC snapshot it expressed as CPAP with a therapy type of Unsupported
                            if (complianceEventTypeAsInt == (int)EPComplianceEventTypes.IpapPressureChange && shortTermSession.IsSessionCPaPMode)
                            {
                                complianceEventTypeAsInt = (int)EPComplianceEventTypes.CPAPPressureChange;
                            }

                            // The type code passed here may be the remapped CPAP code from the
                            // step above.
                            AddComplianceEvent(shortTermSession, complianceEventTypeAsInt, shortTermSession.SessionStartTime, complianceEventStart, complianceEventEnd, complianceEventValue);
                        }
                        break;
                }
            }
        }
    }
}
