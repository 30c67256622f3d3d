using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Assigns the REMstarAuto Trend data pulled via XML from the Device
    /// </summary>
    public class REMStarAutoTrendAssign : DeviceDataAssign
    {
        /// <summary>
        /// Initializes a new instance of the REMStarAutoTrendAssign class
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">The xmlnode of the devicedatadownload element.</param>
        /// <param name="xmlDeviceDataDownload">the instance of the XMLdevicedatadownload object in which the data
        /// that is read from the xml node has to be saved.</param>
        /// <param name="tzOffset">The tzOffset representing the timezone in minutes.</param>
        public REMStarAutoTrendAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
            {
            }

        /// <summary>
        /// Assigns the REMstarAUTO RemstarAutoTrend data pulled via XML from the Device
        /// to ShortTermSession object.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeStartTime = null;
            XmlNode xmlNodeEndTime = null;
            XmlNode xmlNodeNinetyPctLeak = null;
            XmlNode xmlNodeMaxTitratedCPAP = null;
            XmlNode xmlNodeMinTitratedCPAP = null;
            XmlNode xmlNodeAvgPressure = null;
            XmlNode xmlNodeNinetyPctPressure = null;
            XmlNode xmlNodeMaxLeak = null;
            XmlNode xmlNodeAvgLeak = null;
            XmlNode xmlNodeNRAHIndex = null;
            XmlNode xmlNodeApneaIndex = null;
            XmlNode xmlNodeHypopneaIndex = null;
            XmlNode xmlNodeFlowLimitationIndex = null;
            XmlNode xmlNodeSevereSnoringIndex = null;
            XmlNode xmlNodeVariableBreathingIndex = null;
            XmlNode xmlNodeApneaTime = null;
            XmlNode xmlNodeLargeLeakTime = null;
            XmlNode xmlNodeMinProfilePressureSetting = null;
            XmlNode xmlNodeMaxProfilePressureSetting = null;
            DateTime dtSessionStartTime = DateTime.MinValue;
            DateTime dtSessionEndTime = DateTime.MinValue;
            TimeSpan sessionDuration = TimeSpan.MinValue;
            TherapySession therapySession = null;
            SmartAutoTrendSummary smartAutoTrend = null;
            IList<TherapySession> therapySessions = null;

            // Only direct children of the download node are read; each RSALTT child becomes at
            // most one therapy session, and other children are ignored.
            foreach (XmlNode xmlNode in xmlNodeDeviceDataDownload)
            {
                // Reset per child so a session built for an earlier RSALTT node is never added
                // again for a later one.
                therapySession = null;
                if (xmlNode.Name == "RSALTT")
                {
                    // ST is read without a null check, so every RSALTT node must carry an ST
                    // child.
                    xmlNodeStartTime = Utility.GetChildNode(xmlNode, "ST");
                    // A node whose ST text is not a valid SQL date-time is skipped whole: no
                    // session and no statistics are produced for it.
                    if (Utility.IsSqlDateTime(xmlNodeStartTime.InnerText.Trim()))
                    {
                        // ST is parsed with the current culture and shifted to UTC by tzOffset,
                        // which is given in minutes.
                        dtSessionStartTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeStartTime.InnerText.Trim()), this.tzOffset);

                        therapySession = new TherapySession(dtSessionStartTime);

                        // The mode is fixed here and must be set before the summary below is
                        // created, because the summary is constructed from it.
                        therapySession.TherapyMode = TherapyModes.Autotitrate;

                        xmlNodeEndTime = Utility.GetChildNode(xmlNode, "ET");
                        // ET is optional; when it is absent or not a valid SQL date-time, Duration
                        // is left as the TherapySession constructor set it.
                        if (xmlNodeEndTime != null && Utility.IsSqlDateTime(xmlNodeEndTime.InnerText.Trim()))
                        {
                            dtSessionEndTime = Utility.ToUTCTime(Convert.ToDateTime(xmlNodeEndTime.InnerText.Trim()), this.tzOffset);

                            // Both ends are shifted by the same tzOffset, so the offset cancels in
                            // the difference. For example, ST 22:00 and ET 06:30 the next day give
                            // 8 h 30 min.
                            sessionDuration = dtSessionEndTime - dtSessionStartTime;

                            therapySession.Duration = sessionDuration;
                        }

                        smartAutoTrend = new SmartAutoTrendSummary(therapySession.TherapyMode);

                        // Each summary field below is optional: a missing or blank child leaves
                        // the field as SmartAutoTrendSummary initialized it. Decimal values are
                        // parsed with the invariant culture, so "7.5" reads the same whatever the
                        // machine's locale.
                        xmlNodeNinetyPctLeak = Utility.GetChildNode(xmlNode, "NPL");
                        if (xmlNodeNinetyPctLeak != null && xmlNodeNinetyPctLeak.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.NinetyPctLeak = Convert.ToSingle(xmlNodeNinetyPctLeak.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }
                        xmlNodeMaxTitratedCPAP = Utility.GetChildNode(xmlNode, "MAXP");
                        if (xmlNodeMaxTitratedCPAP != null && xmlNodeMaxTitratedCPAP.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.MaxTitratedCPAP = Convert.ToSingle(xmlNodeMaxTitratedCPAP.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }
                        xmlNodeMinTitratedCPAP = Utility.GetChildNode(xmlNode, "MINP");
                        if (xmlNodeMinTitratedCPAP != null && xmlNodeMinTitratedCPAP.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.MinTitratedCPAP = Convert.ToSingle(xmlNodeMinTitratedCPAP.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }
                        xmlNodeAvgPressure = Utility.GetChildNode(xmlNode, "AVGP");
                        if (xmlNodeAvgPressure != null && xmlNodeAvgPressure.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.AvgPressure = Convert.ToSingle(xmlNodeAvgPressure.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }
                        xmlNodeNinetyPctPressure = Utility.GetChildNode(xmlNode, "NPP");
                        if (xmlNodeNinetyPctPressure != null && xmlNodeNinetyPctPressure.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.NinetyPctPressure = Convert.ToSingle(xmlNodeNinetyPctPressure.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }
                        xmlNodeMaxLeak = Utility.GetChildNode(xmlNode, "ML");
                        if (xmlNodeMaxLeak != null && xmlNodeMaxLeak.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.MaxLeak = Convert.ToSingle(xmlNodeMaxLeak.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }
                        xmlNodeAvgLeak = Utility.GetChildNode(xmlNode, "AL");
                        if (xmlNodeAvgLeak != null && xmlNodeAvgLeak.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.AvgLeak = Convert.ToSingle(xmlNodeAvgLeak.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }
                        xmlNodeNRAHIndex = Utility.GetChildNode(xmlNode, "N");
                        if (xmlNodeNRAHIndex != null && xmlNodeNRAHIndex.InnerText.Trim().Length > 0)
                        {
                            // Index values must be non-negative whole numbers: "2.5" raises
                            // FormatException and "-1" raises OverflowException, and either ends
                            // the whole Assign call.
                            smartAutoTrend.NRAHIndex = Convert.ToUInt32(xmlNodeNRAHIndex.InnerText.Trim());
                        }
                        xmlNodeApneaIndex = Utility.GetChildNode(xmlNode, "OAI");
                        if (xmlNodeApneaIndex != null && xmlNodeApneaIndex.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.ApneaIndex = Convert.ToUInt32(xmlNodeApneaIndex.InnerText.Trim());
                        }
                        xmlNodeHypopneaIndex = Utility.GetChildNode(xmlNode, "HI");
                        if (xmlNodeHypopneaIndex != null && xmlNodeHypopneaIndex.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.HypopneaIndex = Convert.ToUInt32(xmlNodeHypopneaIndex.InnerText.Trim());
                        }
                        xmlNodeFlowLimitationIndex = Utility.GetChildNode(xmlNode, "FLI");
                        if (xmlNodeFlowLimitationIndex != null && xmlNodeFlowLimitationIndex.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.FlowLimitationIndex = Convert.ToUInt32(xmlNodeFlowLimitationIndex.InnerText.Trim());
                        }
                        xmlNodeSevereSnoringIndex = Utility.GetChildNode(xmlNode, "SI");
                        if (xmlNodeSevereSnoringIndex != null && xmlNodeSevereSnoringIndex.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.SevereSnoringIndex = Convert.ToUInt32(xmlNodeSevereSnoringIndex.InnerText.Trim());
                        }
                        xmlNodeVariableBreathingIndex = Utility.GetChildNode(xmlNode, "VBI");
                        if (xmlNodeVariableBreathingIndex != null && xmlNodeVariableBreathingIndex.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.VariableBreathingIndex = Convert.ToUInt32(xmlNodeVariableBreathingIndex.InnerText.Trim());
                        }
                        xmlNodeApneaTime = Utility.GetChildNode(xmlNode, "SIA");
                        if (xmlNodeApneaTime != null && xmlNodeApneaTime.InnerText.Trim().Length > 0)
                        {
                            // SIA is a count of seconds; "90" gives 00:01:30.
                            smartAutoTrend.SecondsApnea = new TimeSpan(0, 0, Convert.ToInt32(xmlNodeApneaTime.InnerText.Trim()));
                        }
                        xmlNodeLargeLeakTime = Utility.GetChildNode(xmlNode, "MOLL");
                        if (xmlNodeLargeLeakTime != null && xmlNodeLargeLeakTime.InnerText.Trim().Length > 0)
                        {
                            // MOLL is a count of minutes; "75" gives 01:15:00.
                            smartAutoTrend.MinutesLargeLeak = new TimeSpan(0, Convert.ToInt32(xmlNodeLargeLeakTime.InnerText.Trim()), 0);
                        }
                        xmlNodeMinProfilePressureSetting = Utility.GetChildNode(xmlNode, "MINPS");
                        if (xmlNodeMinProfilePressureSetting != null && xmlNodeMinProfilePressureSetting.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.OverallMinPressureSetting = Convert.ToSingle(xmlNodeMinProfilePressureSetting.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }
                        xmlNodeMaxProfilePressureSetting = Utility.GetChildNode(xmlNode, "MAXPS");
                        if (xmlNodeMaxProfilePressureSetting != null && xmlNodeMaxProfilePressureSetting.InnerText.Trim().Length > 0)
                        {
                            smartAutoTrend.OverallMaxPressureSetting = Convert.ToSingle(xmlNodeMaxProfilePressureSetting.InnerText.Trim(), CultureInfo.InvariantCulture);
                        }

                        therapySession.AddStatistics(smartAutoTrend);

                        if (therapySession != null)
                        {
                            // The list is created on the first valid session, so it stays null
                            // when no RSALTT node has a valid ST.
                            if (therapySessions == null)
                            {
                                therapySessions = new List<TherapySession>();
                                therapySessions.Add(therapySession);
                            }
                            else
                            {
                                // Steps to read the sessions in ascending order based on start time.
                                DeviceDataAssign.BuildOrderedTherapySessions(therapySession, therapySessions);
                            }
                        }
                    }
                }
            }

            // Called even when no session was built, and then with a null list.
            DeviceDataAssign.AddSessionsToXMLDeviceData(therapySessions, this.xmlDeviceDataDownload);
        }
    }
}
