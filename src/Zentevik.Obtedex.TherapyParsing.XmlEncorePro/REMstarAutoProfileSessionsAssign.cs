using System;
using System.Globalization;
using System.Xml;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Assigns the REMstarAuto Profile data pulled via XML from the Device
    /// </summary>
    public class REMstarAutoProfileSessionsAssign : DeviceDataAssign
    {
        /// <summary>
        /// Initializes a new instance of the REMstarAutoProfileSessionsAssign class
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">The xmlnode of the devicedatadownload element.</param>
        /// <param name="xmlDeviceDataDownload">the instance of the XMLdevicedatadownload object in which the data
        /// that is read from the xml node has to be saved.</param>
        /// <param name="tzOffset">The tzOffset representing the timezone in minutes.</param>
        public REMstarAutoProfileSessionsAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
            {
            }

        /// <summary>
        /// Assigns the REMstarAUTO Profile data pulled via XML from the Device
        /// to ShortTermSession object.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeTherapyModeTypeCode = null;
            XmlNode xmlNodeComplianceSessionStartTime = null;
            XmlNode xmlNodeComplianceSessionEndTime = null;
            StateChangeEvent stateChangeEvent;
            DateTime dtComplianceSessionStartTime = DateTime.MinValue;
            DateTime dtComplianceSessionEndTime = DateTime.MinValue;
            int iTherapyModeTypeCode = 0;
            TherapySession therapySession;
            TherapyModes ecTherapyMode = TherapyModes.Unknown;
            int shortTermSessionIndex;
            bool bIsFound;
            XmlNode xmlNodeComplianceSessionType = null;
            int iComplianceSessionType = 0;

            // Each profile CS node is attached to at most one short-term session, and only to a
            // session that already holds a TurnOff event covering the profile start.
            foreach (XmlNode xmlNodeComplianceSession in this.xmlNodeDeviceDataDownload)
            {
                if (xmlNodeComplianceSession.Name == "CS")
                {
                    // Start and mode are reset per node. The end time is not reset, but it plays
                    // no part in the matching below.
                    iComplianceSessionType = 0;
                    dtComplianceSessionStartTime = DateTime.MinValue;
                    ecTherapyMode = TherapyModes.Unknown;
                    xmlNodeComplianceSessionType = Utility.GetChildNode(xmlNodeComplianceSession, "CST");
                    // ST, TMT and ET are parsed before the type filter below, so a malformed value
                    // in a CS node of any type raises FormatException. CST, ST, TMT and ET must
                    // all be present.
                    if (xmlNodeComplianceSessionType.InnerText.Trim().Length > 0)
                    {
                        iComplianceSessionType = Convert.ToInt32(xmlNodeComplianceSessionType.InnerText.Trim());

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

                        EPComplianceSessionTypes sessionType = (EPComplianceSessionTypes)iComplianceSessionType;
                        // Only profile sessions with a known mode are mapped.
                        if (sessionType == EPComplianceSessionTypes.RemstarAutoProfile && ecTherapyMode != TherapyModes.Unknown)
                        {
                            // Sessions are tried in list order, and the first whose range and
                            // TurnOff event both cover the start wins.
                            shortTermSessionIndex = 0;
                            bIsFound = false;
                            if (this.xmlDeviceDataDownload.ShortTermSessions != null)
                            {
                                // Mapping the remstar compliance event to the correct short term session
                                while (!bIsFound && shortTermSessionIndex < this.xmlDeviceDataDownload.ShortTermSessions.Count)
                                {
                                    therapySession = this.xmlDeviceDataDownload.ShortTermSessions[shortTermSessionIndex];
                                    if (dtComplianceSessionStartTime >= therapySession.SessionStartTime &&
                                        dtComplianceSessionStartTime <= therapySession.SessionStartTime.Add(therapySession.Duration))
                                    {
                                        // The mode is written on every session whose range holds
                                        // the start, even one with no covering TurnOff event.
                                        therapySession.TherapyMode = ecTherapyMode;
                                        foreach (DeviceEvent deviceEvent in therapySession.EventLog)
                                        {
                                            if (deviceEvent.EventType == DeviceEventCategory.StateChange)
                                            {
                                                stateChangeEvent = (StateChangeEvent)deviceEvent;
                                                if (stateChangeEvent.Type == StateChangeEventType.TurnOffRemstarAutoCompliance)
                                                {
                                                    // Inclusive at both ends, unlike the half-open
                                                    // overlap test used when the TurnOff events were
                                                    // added.
                                                    if (dtComplianceSessionStartTime >= therapySession.SessionStartTime.Add(stateChangeEvent.EventRelativeTime) &&
                                                        dtComplianceSessionStartTime <= therapySession.SessionStartTime.Add(stateChangeEvent.EventRelativeTime).
                                                            Add(stateChangeEvent.Duration))
                                                    {
                                                        this.AddProfileComplianceEvents(this.xmlDeviceDataDownload,
                                                            this.xmlDeviceDataDownload.ShortTermSessions[shortTermSessionIndex],
                                                            xmlNodeComplianceSession);
                                                        therapySession.TherapyMode = ecTherapyMode;
                                                        bIsFound = true;
                                                        // The break leaves the EventLog loop straight after
                                                        // the events are added for this session. bIsFound
                                                        // then ends the while, so no later session is tried.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    shortTermSessionIndex++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function that parses the REMstararCompliance Profile Events XML data and
        /// adds the same to ShortTermSession object
        /// </summary>
        /// <param name="xmlDeviceDataDownload">xml device data</param>
        /// <param name="shortTermSession">short term session</param>
        /// <param name="xmlNodeComplianceSession">xml node of compliance session</param>
        private void AddProfileComplianceEvents(XMLDeviceDataDownload xmlDeviceDataDownload, TherapySession shortTermSession, XmlNode xmlNodeComplianceSession)
        {
            XmlNode xmlNodeComplianceEvent = null;
            XmlNode xmlNodeStartTime = null;
            XmlNode xmlNodeEndTime = null;
            XmlNode xmlNodeComplianceEventValue = null;
            int iComplianceSessionEventType = 0;
            DateTime dtStartTime = DateTime.MinValue;
            DateTime dtEndTime = DateTime.MinValue;
            float fValue = 0f;

            // Reads every CE child of the given CS node. CET and ST must be present; ET and V are
            // optional and default to DateTime.MinValue and 0.
            foreach (XmlNode complianceEvent in xmlNodeComplianceSession)
            {
                if (complianceEvent.Name == "CE")
                {
                    // Reset per CE so blank children never carry over values from the previous
                    // event.
                    iComplianceSessionEventType = 0;
                    dtStartTime = DateTime.MinValue;
                    dtEndTime = DateTime.MinValue;
                    fValue = 0f;

                    xmlNodeComplianceEvent = Utility.GetChildNode(complianceEvent, "CET");
                    if (xmlNodeComplianceEvent.InnerText.Trim().Length > 0)
                    {
                        iComplianceSessionEventType = Convert.ToInt32(xmlNodeComplianceEvent.InnerText.Trim());
                    }

                    xmlNodeStartTime = Utility.GetChildNode(complianceEvent, "ST");
                    if (xmlNodeStartTime.InnerText.Trim().Length > 0)
                    {
                        dtStartTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeStartTime.InnerText.Trim()), this.tzOffset);
                    }
                    xmlNodeEndTime = Utility.GetChildNode(complianceEvent, "ET");
                    if (xmlNodeEndTime != null && xmlNodeEndTime.InnerText.Trim().Length > 0)
                    {
                        dtEndTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeEndTime.InnerText.Trim()), this.tzOffset);
                    }
                    xmlNodeComplianceEventValue = Utility.GetChildNode(complianceEvent, "V");
                    if (xmlNodeComplianceEventValue != null && xmlNodeComplianceEventValue.InnerText.Trim().Length > 0)
                    {
                        fValue = Convert.ToSingle(xmlNodeComplianceEventValue.InnerText.Trim(), CultureInfo.InvariantCulture);
                    }

                    // Events are added only when both the session start and the event's ST are
                    // known; a blank ST drops the event.
                    if (shortTermSession.SessionStartTime != DateTime.MinValue && dtStartTime != DateTime.MinValue)
                    {
                        // An IPAP pressure change is recorded as a CPAP pressure change when the
                        // session is in CPAP mode. Assign sets the session's TherapyMode before it
                        // calls this method.
                        if (iComplianceSessionEventType == (int)EPComplianceEventTypes.IpapPressureChange &&
                            shortTermSession.IsSessionCPaPMode)
                        {
                            iComplianceSessionEventType = (int)EPComplianceEventTypes.CPAPPressureChange;
                        }

                        // dtEndTime stays MinValue and fValue stays 0 when ET or V is absent or
                        // blank.
                        DeviceDataAssign.AddComplianceEvent(shortTermSession, iComplianceSessionEventType, shortTermSession.SessionStartTime, dtStartTime, dtEndTime, fValue);
                    }
                }
            }
        }
    }
}
