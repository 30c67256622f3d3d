/*
 * Turns each C12CEL compliance event log record under the download node into a TherapySession and
 * passes the collected sessions to AddSessionsToXMLDeviceData. A record produces a session only
 * when its ST text is accepted by Utility.IsSqlDateTime. A valid ET sets the session's duration. A
 * TMT value sets the therapy mode and leads to a VentilatorTrendSummary2 filled from the record's
 * optional child values. The first session starts a new list, and every later one is passed with
 * that list to BuildOrderedTherapySessions, so the list exists only once a session has been built.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;
using Encore.Utilities;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Reads the xmlNodeDeviceDataDownload and tzOffset members held by the DeviceDataAssign base
    /// and writes its results into xmlDeviceDataDownload.
    /// </summary>
    public class CDB12ComplianceEventLogAssign : DeviceDataAssign
    {
        /// <summary>
        /// Passes the download node, the target container and the time zone offset straight to the
        /// base; nothing is parsed until Assign is called.
        /// </summary>
        public CDB12ComplianceEventLogAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        /// <summary>
        /// Assign Compliance Event Log from C12CEL
        /// </summary>
        public override void Assign()
        {
            // One holder per child element of a C12CEL record; each is fetched again from the
            // current record before it is read, so no value comes from an earlier record's nodes.
            XmlNode xmlNodeST = null;
            XmlNode xmlNodeET = null;
            XmlNode xmlNodeTMT = null;
            XmlNode xmlNodeABR = null;
            XmlNode xmlNodeAPTB = null;
            XmlNode xmlNodeAEC = null;
            XmlNode xmlNodeAAI = null;
            XmlNode xmlNodeAAE = null;
            XmlNode xmlNodeAPIF = null;
            XmlNode xmlNodeAL = null;
            XmlNode xmlNodeATTP = null;
            XmlNode xmlNodeAPI = null;
            XmlNode xmlNodeAETV = null;
            XmlNode xmlNodeMINIS = null;
            XmlNode xmlNodeMAXIS = null;
            XmlNode xmlNodePNIPB = null;
            XmlNode xmlNodePNIC = null;
            XmlNode xmlNodeML = null;
            XmlNode xmlNodeNPL = null;
            XmlNode xmlNodeLLM = null;
            XmlNode xmlNodeAI = null;
            XmlNode xmlNodeHI = null;
            XmlNode xmlNodeCI = null;
            // The mode, times and duration live across loop passes, but each is assigned within a
            // record before it is read, so values left from the previous record are not used.
            int iValue = 0;
            TherapyModes tMode = TherapyModes.Unknown;
            DateTime sessionStartTime = DateTime.MinValue;
            DateTime sessionEndTime = DateTime.MinValue;
            TimeSpan sessionDuration = TimeSpan.MinValue;
            TherapySession tSession = null;
            VentilatorTrendSummary2 ventTrend2 = null;
            IList<TherapySession> shortTermSessions = null;
            // Walks only the direct children of the download node; the fields of a record are
            // reached through GetChildNode on the matched element.
            foreach (XmlNode node in xmlNodeDeviceDataDownload)
            {
                // Cleared for every child so the session handled below always belongs to the
                // current C12CEL element.
                tSession = null;
                switch (node.Name)
                {
                    case "C12CEL":
                        // A record whose trimmed ST text is rejected by Utility.IsSqlDateTime is
                        // dropped entirely: no session, no statistics and nothing added to the
                        // list.
                        xmlNodeST = node.GetChildNode("ST");
                        if (Utility.IsSqlDateTime(xmlNodeST.InnerText.Trim()))
                        {
                            // Convert.ToDateTime parses with the current thread culture, and the
                            // result goes through Utility.ToUTCTime with tzOffset before it
                            // becomes the session start.
                            sessionStartTime = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeST.InnerText.Trim()), tzOffset);
                            tSession = new TherapySession(sessionStartTime);

                            xmlNodeET = node.GetChildNode("ET");
                            // ET is optional; when it is missing or rejected, Duration is not set
                            // here and the session is still kept.
                            if (xmlNodeET != null && Utility.IsSqlDateTime(xmlNodeET.InnerText.Trim()))
                            {
                                sessionEndTime = Utility.ToUTCTime(System.Convert.ToDateTime(xmlNodeET.InnerText.Trim()), tzOffset);
                                // For example, converted times of 22:00 and 06:30 on the next day
                                // give a duration of 8 hours 30 minutes.
                                sessionDuration = sessionEndTime - sessionStartTime;
                                tSession.Duration = sessionDuration;
                            }

                            xmlNodeTMT = node.GetChildNode("TMT");
                            // Without a non-blank TMT the session is still added, but it gets no
                            // therapy mode from this record and no trend statistics.
                            if (xmlNodeTMT != null && xmlNodeTMT.InnerText.Trim().Length > 0)
                            {
                                iValue = System.Convert.ToInt32(xmlNodeTMT.InnerText.Trim());
                                // The raw integer is cast to EPTherapyModeTypes and mapped by
                                // GetTherapyDeviceMode; the resulting mode is stored on the
                                // session and also used to build the trend summary.
                                tMode = GetTherapyDeviceMode((EPTherapyModeTypes)iValue);
                                tSession.TherapyMode = tMode;

                                // A new summary is built for every record that has TMT. Each field
                                // below is set only when its child element exists and has
                                // non-blank text, so absent values keep whatever the constructor
                                // gave them.
                                ventTrend2 = new VentilatorTrendSummary2(tMode);

                                xmlNodeABR = node.GetChildNode("ABR");
                                if (xmlNodeABR != null && xmlNodeABR.InnerText.Trim().Length > 0)
                                {
                                    // Decimal fields are parsed with the invariant culture, so
                                    // "12.5" is read as twelve and a half on every machine,
                                    // whatever the local decimal separator is.
                                    ventTrend2.AvgBreathRate = System.Convert.ToSingle(xmlNodeABR.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeAPTB = node.GetChildNode("APTB");
                                if (xmlNodeAPTB != null && xmlNodeAPTB.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.AvgTrigBreath = System.Convert.ToSingle(xmlNodeAPTB.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeAEC = node.GetChildNode("AEC");
                                if (xmlNodeAEC != null && xmlNodeAEC.InnerText.Trim().Length > 0)
                                {
                                    // Count and index fields use Convert.ToUInt32, which accepts
                                    // only non-negative whole numbers: "-1" throws
                                    // OverflowException and "2.5" throws FormatException, and
                                    // either exception ends the whole Assign call.
                                    ventTrend2.ApneaCount = System.Convert.ToUInt32(xmlNodeAEC.InnerText.Trim());
                                }

                                xmlNodeAAI = node.GetChildNode("AAI");
                                if (xmlNodeAAI != null && xmlNodeAAI.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.AvgIPAP = System.Convert.ToSingle(xmlNodeAAI.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeAAE = node.GetChildNode("AAE");
                                if (xmlNodeAAE != null && xmlNodeAAE.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.AvgEPAP = System.Convert.ToSingle(xmlNodeAAE.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeAPIF = node.GetChildNode("APIF");
                                if (xmlNodeAPIF != null && xmlNodeAPIF.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.AvgPeakInsFlow = System.Convert.ToSingle(xmlNodeAPIF.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeAL = node.GetChildNode("AL");
                                if (xmlNodeAL != null && xmlNodeAL.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.AvgLeak = System.Convert.ToSingle(xmlNodeAL.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeATTP = node.GetChildNode("ATTP");
                                if (xmlNodeATTP != null && xmlNodeATTP.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.AvgTiTotal = System.Convert.ToSingle(xmlNodeATTP.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeAPI = node.GetChildNode("API");
                                if (xmlNodeAPI != null && xmlNodeAPI.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.AvgPeakIPAP = System.Convert.ToSingle(xmlNodeAPI.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeAETV = node.GetChildNode("AETV");
                                if (xmlNodeAETV != null && xmlNodeAETV.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.AvgExhaledTidal = System.Convert.ToSingle(xmlNodeAETV.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeMINIS = node.GetChildNode("MINIS");
                                if (xmlNodeMINIS != null && xmlNodeMINIS.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.MinIPAPSetting = System.Convert.ToSingle(xmlNodeMINIS.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeMAXIS = node.GetChildNode("MAXIS");
                                if (xmlNodeMAXIS != null && xmlNodeMAXIS.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.MaxIPAPSetting = System.Convert.ToSingle(xmlNodeMAXIS.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodePNIPB = node.GetChildNode("PNIPB");
                                if (xmlNodePNIPB != null && xmlNodePNIPB.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.PctNightInPeriodicBreathing = System.Convert.ToSingle(xmlNodePNIPB.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodePNIC = node.GetChildNode("PNIC");
                                if (xmlNodePNIC != null && xmlNodePNIC.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.PctNightInCSR = System.Convert.ToSingle(xmlNodePNIC.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeML = node.GetChildNode("ML");
                                if (xmlNodeML != null && xmlNodeML.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.MaxLeak = System.Convert.ToSingle(xmlNodeML.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeNPL = node.GetChildNode("NPL");
                                if (xmlNodeNPL != null && xmlNodeNPL.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.NinetyPctLeak = System.Convert.ToSingle(xmlNodeNPL.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }

                                xmlNodeLLM = node.GetChildNode("LLM");
                                if (xmlNodeLLM != null && xmlNodeLLM.InnerText.Trim().Length > 0)
                                {
                                    // LLM is a whole number of minutes, and new TimeSpan(0, m, 0)
                                    // normalises it, so "90" becomes 1 hour 30 minutes.
                                    ventTrend2.MinutesLargeLeak = new TimeSpan(0, System.Convert.ToInt32(xmlNodeLLM.InnerText.Trim()), 0);
                                }

                                xmlNodeAI = node.GetChildNode("AI");
                                if (xmlNodeAI != null && xmlNodeAI.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.ApneaIndex = System.Convert.ToUInt32(xmlNodeAI.InnerText.Trim());
                                }

                                xmlNodeHI = node.GetChildNode("HI");
                                if (xmlNodeHI != null && xmlNodeHI.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.HypopneaIndex = System.Convert.ToUInt32(xmlNodeHI.InnerText.Trim());
                                }

                                xmlNodeCI = node.GetChildNode("CI");
                                if (xmlNodeCI != null && xmlNodeCI.InnerText.Trim().Length > 0)
                                {
                                    ventTrend2.CSR = System.Convert.ToUInt32(xmlNodeCI.InnerText.Trim());
                                }

                                // The summary is attached only inside the TMT branch, so only
                                // sessions whose record has a TMT value carry trend statistics.
                                tSession.AddStatistics(ventTrend2);
                            }

                            // Inside the ST branch tSession has just been created, so every record
                            // with an accepted start time reaches this step, with or without ET
                            // and TMT.
                            if (tSession != null)
                            {
                                if (shortTermSessions == null)
                                {
                                    // The first accepted session creates the list directly; each
                                    // later one is handed, together with the list, to
                                    // BuildOrderedTherapySessions instead of being added here.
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
            // Called once after all children have been read, and reached with a null list when no
            // C12CEL record had an accepted start time.
            AddSessionsToXMLDeviceData(shortTermSessions, xmlDeviceDataDownload);
        }
    }
}
