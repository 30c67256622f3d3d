/*
 * Turns the compliance-session ("CS") elements of a device download node into state-change events
 * on the download's short-term therapy sessions. Assign walks the node's children once. For each
 * CS with a non-empty session type, it reads the type, the start and end times (converted to UTC
 * with tzOffset) and the therapy mode. It then finds the first short-term session whose time
 * window fully contains the compliance interval and sets that session's TherapyMode. A classic
 * session gets a Start and an End event. A session "with connects" gets a Start event, plus one
 * End event for each patient-connect ("CE") child that falls inside a session.
 */
using System;
using System.Xml;
using PT = Zentevik.Obtedex.TherapyDataContainers.PTD;
using PTE = Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using PTXML = Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using PDC = Zentevik.Obtedex.TherapyDataContainers;
using EU = Encore.Utilities;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Fills in compliance data on sessions that must already be in
    /// xmlDeviceDataDownload.ShortTermSessions; if that list is empty when Assign runs, nothing is
    /// changed.
    /// </summary>
    public class ComplianceSessionsAssign : DeviceDataAssign
    {
        /// <summary>
        /// The node, the download and the offset are passed to the base class; Assign reads them
        /// back through the base members of the same names.
        /// </summary>
        public ComplianceSessionsAssign(XmlNode xmlNodeDeviceDataDownload, PTXML.XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        /// <summary>
        /// Mutates the existing TherapySession objects in place and returns nothing. A compliance
        /// interval that lies inside no session is silently ignored.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeTherapyModeType = null;
            XmlNode xmlNodeComplianceSessionStartTime = null;
            XmlNode xmlNodeComplianceSessionEndTime = null;
            DateTime utcComplianceSessionStartTime = DateTime.MinValue;
            DateTime utcComplianceSessionEndTime = DateTime.MinValue;
            PTE.StateChangeEvent stateChangeEvent;
            TimeSpan relativeTime;
            int therapyModeInt = 0;
            PDC.TherapyModes enabledTherapy = PDC.TherapyModes.Unknown;
            XmlNode xmlNodeComplianceSessionType = null;
            XmlNode xmlNodeComplianceEventType = null;
            XmlNode xmlNodeComplianceEventStartTime = null;
            XmlNode xmlNodeComplianceEventEndTime = null;
            int complianceEventTypeInt = 0;
            int complianceSessionTypeInt = 0;
            foreach (XmlNode xmlNodeChild in xmlNodeDeviceDataDownload)
            {
                switch (xmlNodeChild.Name)
                {
                    // Every per-session value is reset for each CS element, so a missing child
                    // cannot inherit the previous session's type, times or therapy. Because
                    // enabledTherapy goes back to Unknown, a CS without a usable TMT matches no
                    // session at all.
                    case "CS":
                        complianceSessionTypeInt = 0;
                        utcComplianceSessionStartTime = DateTime.MinValue;
                        utcComplianceSessionEndTime = DateTime.MinValue;
                        enabledTherapy = PDC.TherapyModes.Unknown;
                        xmlNodeComplianceSessionType = EU.Utility.GetChildNode(xmlNodeChild, "CST");
                        // An empty CST skips the whole CS element. Non-numeric text makes
                        // Convert.ToInt32 throw a FormatException, which is not caught here.
                        if (xmlNodeComplianceSessionType.InnerText.Trim().Length > 0)
                        {
                            complianceSessionTypeInt = System.Convert.ToInt32(xmlNodeComplianceSessionType.InnerText.Trim());
                            xmlNodeComplianceSessionStartTime = EU.Utility.GetChildNode(xmlNodeChild, "ST");
                            if (xmlNodeComplianceSessionStartTime.InnerText.Trim().Length > 0)
                            {
                                // Convert.ToDateTime parses with the current culture. An empty ST
                                // leaves the start at DateTime.MinValue, which fails the ">=
                                // SessionStartTime" test below, so no session is matched.
                                utcComplianceSessionStartTime = EU.Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeComplianceSessionStartTime.InnerText.Trim()), tzOffset);
                            }
                            xmlNodeTherapyModeType = EU.Utility.GetChildNode(xmlNodeChild, "TMT");
                            if (xmlNodeTherapyModeType.InnerText.Trim().Length > 0)
                            {
                                therapyModeInt = System.Convert.ToInt32(xmlNodeTherapyModeType.InnerText.Trim());
                                // The raw number is cast to the enum without a range check. If
                                // GetTherapyDeviceMode yields Unknown, the containment checks
                                // below never succeed for this CS.
                                enabledTherapy = DeviceDataAssign.GetTherapyDeviceMode((DeviceDataAssign.EPTherapyModeTypes)therapyModeInt);
                            }
                            xmlNodeComplianceSessionEndTime = EU.Utility.GetChildNode(xmlNodeChild, "ET");
                            if (xmlNodeComplianceSessionEndTime.InnerText.Trim().Length > 0)
                            {
                                // An empty ET leaves the end at DateTime.MinValue, which always
                                // satisfies the "<= session end" bound in the tests below.
                                utcComplianceSessionEndTime = EU.Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeComplianceSessionEndTime.InnerText.Trim()), tzOffset);
                            }

                            // Any session type other than the two handled cases falls to default
                            // and adds nothing.
                            switch ((DeviceDataAssign.EPComplianceSessionTypes)complianceSessionTypeInt)
                            {
                                case DeviceDataAssign.EPComplianceSessionTypes.ClassicSession:
                                    // A session matches when the compliance interval lies entirely
                                    // inside it. For example, a session starting 22:00 with an
                                    // 8-hour duration ends 06:00; a compliance interval of
                                    // 22:30–05:30 matches, and 22:30–06:15 does not.
                                    foreach (PT.TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
                                    {
                                        if (enabledTherapy != PDC.TherapyModes.Unknown && utcComplianceSessionStartTime >= therapySession.SessionStartTime && utcComplianceSessionEndTime <= (therapySession.SessionStartTime + therapySession.Duration))
                                        {
                                            therapySession.TherapyMode = enabledTherapy;

                                            relativeTime = PTE.DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, utcComplianceSessionStartTime);
                                            // The Start and End events are built with the same
                                            // relative time, and each carries the full compliance
                                            // duration. In the 22:30–05:30 example, both events
                                            // have a duration of 7 hours.
                                            stateChangeEvent = new PTE.StateChangeEvent(PT.StateChangeEventType.Start, relativeTime);
                                            stateChangeEvent.Duration = utcComplianceSessionEndTime - utcComplianceSessionStartTime;
                                            therapySession.AddEvent(stateChangeEvent);

                                            stateChangeEvent = new PTE.StateChangeEvent(PT.StateChangeEventType.End, relativeTime);
                                            stateChangeEvent.Duration = utcComplianceSessionEndTime - utcComplianceSessionStartTime;
                                            therapySession.AddEvent(stateChangeEvent);
                                            // Only the first containing session in list order
                                            // receives the events.
                                            break;
                                        }
                                    }
                                    break;
                                // Only the Start event is added here. End events for this type
                                // come from the patient-connect children handled below.
                                case DeviceDataAssign.EPComplianceSessionTypes.ClassicWithConnects:
                                    foreach (PT.TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
                                    {
                                        if (enabledTherapy != PDC.TherapyModes.Unknown && utcComplianceSessionStartTime >= therapySession.SessionStartTime && utcComplianceSessionEndTime <= (therapySession.SessionStartTime + therapySession.Duration))
                                        {
                                            therapySession.TherapyMode = enabledTherapy;
                                            relativeTime = PTE.DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, utcComplianceSessionStartTime);
                                            stateChangeEvent = new PTE.StateChangeEvent(PT.StateChangeEventType.Start, relativeTime);
                                            stateChangeEvent.Duration = utcComplianceSessionEndTime - utcComplianceSessionStartTime;
                                            therapySession.AddEvent(stateChangeEvent);
                                            break;
                                        }
                                    }
                                    // The CS element's own children are scanned for CE entries;
                                    // other children such as CST, ST, TMT and ET fall to default.
                                    foreach (XmlNode xmlNodeComplianceEvent in xmlNodeChild)
                                    {
                                        switch (xmlNodeComplianceEvent.Name)
                                        {
                                            case "CE":
                                                // The event type is reset for each CE. The event
                                                // times are locals scoped to this case, so they
                                                // start at MinValue for every CE.
                                                complianceEventTypeInt = 0;
                                                DateTime utcComplianceEventStartTime = DateTime.MinValue;
                                                DateTime utcComplianceEventEndTime = DateTime.MinValue;
                                                xmlNodeComplianceEventType = EU.Utility.GetChildNode(xmlNodeComplianceEvent, "CET");
                                                if (xmlNodeComplianceEventType.InnerText.Trim().Length > 0)
                                                {
                                                    complianceEventTypeInt = System.Convert.ToInt32(xmlNodeComplianceEventType.InnerText.Trim());
                                                }
                                                xmlNodeComplianceEventStartTime = EU.Utility.GetChildNode(xmlNodeComplianceEvent, "ST");
                                                if (xmlNodeComplianceEventStartTime.InnerText.Trim().Length > 0)
                                                {
                                                    utcComplianceEventStartTime = EU.Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeComplianceEventStartTime.InnerText.Trim()), tzOffset);
                                                }
                                                xmlNodeComplianceEventEndTime = EU.Utility.GetChildNode(xmlNodeComplianceEvent, "ET");
                                                if (xmlNodeComplianceEventEndTime.InnerText.Trim().Length > 0)
                                                {
                                                    utcComplianceEventEndTime = EU.Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeComplianceEventEndTime.InnerText.Trim()), tzOffset);
                                                }
                                                // Only PatientConnect events are turned into session
                                                // events; any other CET value is ignored.
                                                switch (complianceEventTypeInt)
                                                {
                                                    case (int)DeviceDataAssign.EPComplianceEventTypes.PatientConnect:
                                                        foreach (PT.TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
                                                        {
                                                            // The containment test uses the connect event's own
                                                            // interval but the therapy mode of the enclosing CS,
                                                            // so a CS with Unknown therapy produces no connect
                                                            // events either.
                                                            if (enabledTherapy != PDC.TherapyModes.Unknown && utcComplianceEventStartTime >= therapySession.SessionStartTime && utcComplianceEventEndTime <= (therapySession.SessionStartTime + therapySession.Duration))
                                                            {
                                                                therapySession.TherapyMode = enabledTherapy;
                                                                relativeTime = PTE.DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, utcComplianceEventStartTime);
                                                                // The End event is placed at the connect start, with
                                                                // the connect's length as its duration. The
                                                                // session's TherapyMode is set again to the same
                                                                // value.
                                                                stateChangeEvent = new PTE.StateChangeEvent(PT.StateChangeEventType.End, relativeTime);
                                                                stateChangeEvent.Duration = utcComplianceEventEndTime - utcComplianceEventStartTime;
                                                                therapySession.AddEvent(stateChangeEvent);
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    default:
                                                        break;
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
