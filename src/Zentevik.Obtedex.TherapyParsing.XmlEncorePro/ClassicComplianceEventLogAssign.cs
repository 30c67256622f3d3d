using System;
using System.Globalization;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Encore.Utilities;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Adds the CE events under one compliance session node to the given session, using the session
    /// start that was passed in.
    /// </summary>
    public class ClassicComplianceEventLogAssign : DeviceDataAssign
    {
        private XmlNode xmlNodeComplianceSession;
        private TherapySession therapySession;
        private DateTime sessionStartTime;
        private EPComplianceSessionTypes epComplianceSessionType;

        public ClassicComplianceEventLogAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset, XmlNode xmlNodeComplianceSession, TherapySession therapySession, DateTime sessionStartTime, EPComplianceSessionTypes epComplianceSessionType)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
            this.xmlNodeComplianceSession = xmlNodeComplianceSession;
            this.therapySession = therapySession;
            this.sessionStartTime = sessionStartTime;
            this.epComplianceSessionType = epComplianceSessionType;
        }

        public override void Assign()
        {
            XmlNode xmlNodeCET = null;
            XmlNode xmlNodeST1 = null;
            XmlNode xmlNodeET1 = null;            
            XmlNode xmlNodeV = null;
            int iCET = 0;
            DateTime dtST1;
            DateTime dtET1;
            float fVal = 0F;

            foreach (XmlNode node in xmlNodeComplianceSession)
            {
                switch (node.Name)
                {
                    case "CE":
                        // Reset for each CE so a blank field never keeps the previous event's
                        // value.
                        iCET = 0;
                        dtST1 = DateTime.MinValue;
                        dtET1 = DateTime.MinValue;
                        fVal = 0F;
                        xmlNodeCET = node.GetChildNode("CET");
                        // CET and ST must exist on every CE. ET and V are optional and stay
                        // DateTime.MinValue and zero when absent.
                        if (xmlNodeCET.InnerText.Trim().Length > 0)
                        {
                            iCET = System.Convert.ToInt32(xmlNodeCET.InnerText.Trim());
                        }

                        xmlNodeST1 = node.GetChildNode("ST");
                        if (xmlNodeST1.InnerText.Trim().Length > 0)
                        {
                            dtST1 = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeST1.InnerText.Trim()), tzOffset);
                        }

                        xmlNodeET1 = node.GetChildNode("ET");
                        if (xmlNodeET1 != null && xmlNodeET1.InnerText.Trim().Length > 0)
                        {
                            dtET1 = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeET1.InnerText.Trim()), tzOffset);
                        }

                        xmlNodeV = node.GetChildNode("V");
                        if (xmlNodeV != null && xmlNodeV.InnerText.Trim().Length > 0)
                        {
                            fVal = System.Convert.ToSingle(xmlNodeV.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }

                        // An event is added only when both the session start and its own start are
                        // known, with DateTime.MinValue marking unknown.
                        if (sessionStartTime != DateTime.MinValue && dtST1 != DateTime.MinValue )
                        {
                            // Created once and kept in the field, so later CEs add to the same
                            // session.
                            if (therapySession == null)
                            {
                                therapySession = new TherapySession(sessionStartTime);
                            }
                            // Patient connect events are kept only for ClassicWithConnects
                            // sessions; for other session types they are dropped.
                            if (epComplianceSessionType == EPComplianceSessionTypes.ClassicWithConnects ||
                                iCET != (int)DeviceDataAssign.EPComplianceEventTypes.PatientConnect) // skip on remote upload ending
                            {
                                AddComplianceEvent(therapySession, iCET, sessionStartTime, dtST1, dtET1, fVal);
                            }
                        }
                        break;
                }
            }
        }
    }
}
