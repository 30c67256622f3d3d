using System;
using System.Globalization;
using Encore.Utilities;

using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;
using System.Xml;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Turns each VCEL child into one TherapySession and hands the start-ordered list to
    /// AddSessionsToXMLDeviceData. A VentilatorTrendSummary is attached only when the node carries
    /// a therapy mode.
    /// </summary>
    public class VentilatorComplianceEventLogAssign : DeviceDataAssign
    {
        public VentilatorComplianceEventLogAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        /// <summary>
        /// Children with any name but VCEL are ignored.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeMode = null;
            XmlNode xmlNodeSessionBeginTime = null;
            XmlNode xmlNodeSessionEndTime = null;
            XmlNode xmlNodeAvgBreathRate = null;
            XmlNode xmlNodeAvgTrigBreath = null;
            XmlNode xmlNodeApneaCount = null;
            XmlNode xmlNodeAvgIPAP = null;
            XmlNode xmlNodeAvgEPAP = null;
            XmlNode xmlNodeAvgPeakInsFlow = null;
            XmlNode xmlNodeAvgLeak = null;
            XmlNode xmlNodeTiTotal = null;
            XmlNode xmlNodeAvgExhaledTidal = null;
            int intMode = 0;

            DateTime dtBeginTime = DateTime.MinValue;
            DateTime dtEndTime = DateTime.MinValue;
            TimeSpan sessionDuration = TimeSpan.MinValue;

            TherapySession therapySession = null;
            VentilatorTrendSummary ventTrend = null;

            IList<TherapySession> sessionList = null;

            foreach (XmlNode nodeVCEL in xmlNodeDeviceDataDownload)
            {
                // Reset per node so a VCEL that yields no session cannot add the previous node's
                // session a second time.
                therapySession = null;
                switch (nodeVCEL.Name)
                {
                    case "VCEL":
                        xmlNodeSessionBeginTime = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "ST");
                        // Without a valid ST there is no session, and the ET, TMT and statistics
                        // of that VCEL are never read.
                        if (Encore.Utilities.Utility.IsSqlDateTime(xmlNodeSessionBeginTime.InnerText.Trim()) == true)
                        {
                            // Device-local time is shifted by tzOffset to UTC.
                            // VentilatorComplianceSessionsAssign applies the same shift before
                            // comparing CS times with these session starts.
                            dtBeginTime = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeSessionBeginTime.InnerText.Trim()), tzOffset);
                            therapySession = new TherapySession(dtBeginTime);

                            xmlNodeSessionEndTime = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "ET");
                            // A missing or invalid ET leaves Duration as the constructor set it,
                            // and the session is still kept. Example: ST 22:00 and ET 06:30 the
                            // next day give 8 h 30 min.
                            if (xmlNodeSessionEndTime != null && Encore.Utilities.Utility.IsSqlDateTime(xmlNodeSessionEndTime.InnerText.Trim()) == true)
                            {
                                dtEndTime = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeSessionEndTime.InnerText.Trim()), tzOffset);
                                sessionDuration = dtEndTime - dtBeginTime;
                                therapySession.Duration = sessionDuration;
                            }

                            xmlNodeMode = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "TMT");
                            // A missing or empty TMT means no trend summary, but the session
                            // itself is still added below.
                            if ((xmlNodeMode != null) && (xmlNodeMode.InnerText.Trim().Length > 0))
                            {
                                // A non-numeric TMT throws FormatException. The cast accepts any
                                // integer, so mapping unknown values is left to
                                // GetTherapyDeviceMode.
                                intMode = Convert.ToInt32(xmlNodeMode.InnerText.Trim());
                                ventTrend = new VentilatorTrendSummary(GetTherapyDeviceMode((EPTherapyModeTypes)intMode));
                                // Each statistic below is set only when its node has text. An
                                // absent one keeps whatever value the summary starts with.
                                xmlNodeAvgBreathRate = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "ABR");
                                if ((xmlNodeAvgBreathRate != null) && (xmlNodeAvgBreathRate.InnerText.Trim().Length > 0))
                                {
                                    // Parsed with the invariant culture so "12.5" reads the same
                                    // on a machine whose culture writes a decimal comma.
                                    ventTrend.AvgBreathRate = Convert.ToSingle(xmlNodeAvgBreathRate.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeAvgTrigBreath = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "APTB");
                                if ((xmlNodeAvgTrigBreath != null) && (xmlNodeAvgTrigBreath.InnerText.Trim().Length > 0))
                                {
                                    ventTrend.AvgTrigBreath = Convert.ToSingle(xmlNodeAvgTrigBreath.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeApneaCount = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "AEC");
                                if ((xmlNodeApneaCount != null) && (xmlNodeApneaCount.InnerText.Trim().Length > 0))
                                {
                                    // An integer count, so no culture is passed. A negative or
                                    // fractional value throws instead of being clamped.
                                    ventTrend.ApneaCount = Convert.ToUInt32(xmlNodeApneaCount.InnerText.Trim());
                                }
                                xmlNodeAvgIPAP = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "AAIC");
                                if ((xmlNodeAvgIPAP != null) && (xmlNodeAvgIPAP.InnerText.Trim().Length > 0))
                                {
                                    ventTrend.AvgIPAP = Convert.ToSingle(xmlNodeAvgIPAP.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeAvgEPAP = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "AAE");
                                if ((xmlNodeAvgEPAP != null) && (xmlNodeAvgEPAP.InnerText.Trim().Length > 0))
                                {
                                    ventTrend.AvgEPAP = Convert.ToSingle(xmlNodeAvgEPAP.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeAvgPeakInsFlow = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "APIF");
                                if ((xmlNodeAvgPeakInsFlow != null) && (xmlNodeAvgPeakInsFlow.InnerText.Trim().Length > 0))
                                {
                                    ventTrend.AvgPeakInsFlow = Convert.ToSingle(xmlNodeAvgPeakInsFlow.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeAvgLeak = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "AL");
                                if ((xmlNodeAvgLeak != null) && (xmlNodeAvgLeak.InnerText.Trim().Length > 0))
                                {
                                    ventTrend.AvgLeak = Convert.ToSingle(xmlNodeAvgLeak.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeTiTotal = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "ATTP");
                                if ((xmlNodeTiTotal != null) && (xmlNodeTiTotal.InnerText.Trim().Length > 0))
                                {
                                    ventTrend.AvgTiTotal = Convert.ToSingle(xmlNodeTiTotal.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeAvgExhaledTidal = Encore.Utilities.Utility.GetChildNode(nodeVCEL, "AETV");
                                if ((xmlNodeAvgExhaledTidal != null) && (xmlNodeAvgExhaledTidal.InnerText.Trim().Length > 0))
                                {
                                    ventTrend.AvgExhaledTidal = Convert.ToSingle(xmlNodeAvgExhaledTidal.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                therapySession.AddStatistics(ventTrend);
                            }

                            if (therapySession != null)
                            {
                                //Add therapySession to list
                                if (sessionList == null)
                                {
                                    // The first session starts the list. Every later one goes
                                    // through BuildOrderedTherapySessions, which keeps the list in
                                    // start-time order.
                                    sessionList = new List<TherapySession>();
                                    sessionList.Add(therapySession);
                                }
                                else
                                {
                                    DeviceDataAssign.BuildOrderedTherapySessions(therapySession, sessionList);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // If no VCEL produced a session, sessionList is still null here.
            AddSessionsToXMLDeviceData(sessionList, xmlDeviceDataDownload);
        }
    }
}
