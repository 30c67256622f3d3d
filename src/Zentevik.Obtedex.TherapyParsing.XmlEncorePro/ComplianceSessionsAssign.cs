using System;
using System.Xml;
using PT = Zentevik.Obtedex.TherapyDataContainers.PTD;
using PTE = Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using PTXML = Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using PDC = Zentevik.Obtedex.TherapyDataContainers;
using EU = Encore.Utilities;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    public class ComplianceSessionsAssign : DeviceDataAssign
    {
        public ComplianceSessionsAssign(XmlNode xmlNodeDeviceDataDownload, PTXML.XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        public override void Assign()
        {
            XmlNode xmlNodeTherapyModeTypeTm = null;
            XmlNode xmlNodeComplsncSessionStartTm = null;
            XmlNode xmlNodeComplsncSessionEndTm = null;
            DateTime utcTmComplsncSessionStartTm = DateTime.MinValue;
            DateTime utcTmComplsncSessionEndTm = DateTime.MinValue;
            PTE.StateChangeEvent stateChangeEvent;
            TimeSpan relativeTime;
            int therapyModeInt = 0;
            PDC.TherapyModes enabledTherapy = PDC.TherapyModes.Unknown;
            XmlNode xmlNodeComplsncSesTyp = null;
            XmlNode xmlNodeComplsncEventTypeTm = null;
            XmlNode xmlNodecomplsncEventStartTm = null;
            XmlNode xmlNodecomplsncEventEndTm = null;
            int complsncEventTypeInt = 0;
            int complsncSesionTypeInt = 0;
            foreach (XmlNode xmlNodeChild in xmlNodeDeviceDataDownload)
            {
                switch (xmlNodeChild.Name)
                {
                    case "CS":
                        complsncSesionTypeInt = 0;
                        xmlNodeComplsncSesTyp = EU.Utility.GetChildNode(xmlNodeChild, "CST");
                        if (xmlNodeComplsncSesTyp.InnerText.Trim().Length > 0)
                        {
                            complsncSesionTypeInt = System.Convert.ToInt32(xmlNodeComplsncSesTyp.InnerText.Trim());
                            xmlNodeComplsncSessionStartTm = EU.Utility.GetChildNode(xmlNodeChild, "ST");
                            if (xmlNodeComplsncSessionStartTm.InnerText.Trim().Length > 0)
                            {
                                utcTmComplsncSessionStartTm = EU.Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeComplsncSessionStartTm.InnerText.Trim()), tzOffset);
                            }
                            xmlNodeTherapyModeTypeTm = EU.Utility.GetChildNode(xmlNodeChild, "TMT");
                            if (xmlNodeTherapyModeTypeTm.InnerText.Trim().Length > 0)
                            {
                                therapyModeInt = System.Convert.ToInt32(xmlNodeTherapyModeTypeTm.InnerText.Trim());
                                enabledTherapy = DeviceDataAssign.GetTherapyDeviceMode((DeviceDataAssign.EPTherapyModeTypes)therapyModeInt);
                            }
                            xmlNodeComplsncSessionEndTm = EU.Utility.GetChildNode(xmlNodeChild, "ET");
                            if (xmlNodeComplsncSessionEndTm.InnerText.Trim().Length > 0)
                            {
                                utcTmComplsncSessionEndTm = EU.Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeComplsncSessionEndTm.InnerText.Trim()), tzOffset);
                            }

                            switch ((DeviceDataAssign.EPComplianceSessionTypes)complsncSesionTypeInt)
                            {
                                case DeviceDataAssign.EPComplianceSessionTypes.ClassicSession:
                                    foreach (PT.TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
                                    {
                                        if (enabledTherapy != PDC.TherapyModes.Unknown && utcTmComplsncSessionStartTm >= therapySession.SessionStartTime && utcTmComplsncSessionEndTm <= (therapySession.SessionStartTime + therapySession.Duration))
                                        {
                                            therapySession.TherapyMode = enabledTherapy;

                                            relativeTime = PTE.DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, utcTmComplsncSessionStartTm);
                                            stateChangeEvent = new PTE.StateChangeEvent(PT.StateChangeEventType.Start, relativeTime);
                                            stateChangeEvent.Duration = utcTmComplsncSessionEndTm - utcTmComplsncSessionStartTm;
                                            therapySession.AddEvent(stateChangeEvent);

                                            stateChangeEvent = new PTE.StateChangeEvent(PT.StateChangeEventType.End, relativeTime);
                                            stateChangeEvent.Duration = utcTmComplsncSessionEndTm - utcTmComplsncSessionStartTm;
                                            therapySession.AddEvent(stateChangeEvent);
                                            break;
                                        }
                                    }
                                    break;
                                case DeviceDataAssign.EPComplianceSessionTypes.ClassicWithConnects:
                                    foreach (PT.TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
                                    {
                                        if (enabledTherapy != PDC.TherapyModes.Unknown && utcTmComplsncSessionStartTm >= therapySession.SessionStartTime && utcTmComplsncSessionEndTm <= (therapySession.SessionStartTime + therapySession.Duration))
                                        {
                                            therapySession.TherapyMode = enabledTherapy;
                                            relativeTime = PTE.DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, utcTmComplsncSessionStartTm);
                                            stateChangeEvent = new PTE.StateChangeEvent(PT.StateChangeEventType.Start, relativeTime);
                                            stateChangeEvent.Duration = utcTmComplsncSessionEndTm - utcTmComplsncSessionStartTm;
                                            therapySession.AddEvent(stateChangeEvent);
                                            break;
                                        }
                                    }
                                    foreach (XmlNode xmlcomplsncEventChild in xmlNodeChild)
                                    {
                                        switch (xmlcomplsncEventChild.Name)
                                        {
                                            case "CE":
                                                complsncEventTypeInt = 0;
                                                DateTime utcTmComplsncEventStartTm = DateTime.MinValue;
                                                DateTime utcTmComplsncEventEndTm = DateTime.MinValue;
                                                xmlNodeComplsncEventTypeTm = EU.Utility.GetChildNode(xmlcomplsncEventChild, "CET");
                                                if (xmlNodeComplsncEventTypeTm.InnerText.Trim().Length > 0)
                                                {
                                                    complsncEventTypeInt = System.Convert.ToInt32(xmlNodeComplsncEventTypeTm.InnerText.Trim());
                                                }
                                                xmlNodecomplsncEventStartTm = EU.Utility.GetChildNode(xmlcomplsncEventChild, "ST");
                                                if (xmlNodecomplsncEventStartTm.InnerText.Trim().Length > 0)
                                                {
                                                    utcTmComplsncEventStartTm = EU.Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodecomplsncEventStartTm.InnerText.Trim()), tzOffset);
                                                }
                                                xmlNodecomplsncEventEndTm = EU.Utility.GetChildNode(xmlcomplsncEventChild, "ET");
                                                if (xmlNodecomplsncEventEndTm.InnerText.Trim().Length > 0)
                                                {
                                                    utcTmComplsncEventEndTm = EU.Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodecomplsncEventEndTm.InnerText.Trim()), tzOffset);
                                                }
                                                switch (complsncEventTypeInt)
                                                {
                                                    case (int)DeviceDataAssign.EPComplianceEventTypes.PatientConnect:
                                                        foreach (PT.TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
                                                        {
                                                            if (enabledTherapy != PDC.TherapyModes.Unknown && utcTmComplsncEventStartTm >= therapySession.SessionStartTime && utcTmComplsncEventEndTm <= (therapySession.SessionStartTime + therapySession.Duration))
                                                            {
                                                                therapySession.TherapyMode = enabledTherapy;
                                                                relativeTime = PTE.DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, utcTmComplsncEventStartTm);
                                                                stateChangeEvent = new PTE.StateChangeEvent(PT.StateChangeEventType.End, relativeTime);
                                                                stateChangeEvent.Duration = utcTmComplsncEventEndTm - utcTmComplsncEventStartTm;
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
