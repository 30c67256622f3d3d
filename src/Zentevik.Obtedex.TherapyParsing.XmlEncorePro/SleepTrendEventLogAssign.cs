/*
 * Parses sleep trend event-log records from the device XML into new therapy sessions, each
 * carrying a summary of breathing indices, leak figures and pressures. An abstract base holds the
 * shared pressure-type codes and an empty Assign. One subclass reads STEL nodes into
 * SleepTrendSummary, and the other reads STEL2 nodes into SleepTrendSummary2, which also stores
 * humidifier, flex and ramp settings and puts setting pressures in differently named properties.
 * Both create sessions in document order, seed a list with the first one and pass each later one
 * to BuildOrderedTherapySessions. They hand the list to AddSessionsToXMLDeviceData once, after all
 * nodes are read.
 */
using System;
using System.Globalization;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Shared base for the two trend-log parsers. Besides the pressure-type codes, it adds nothing
    /// to the DeviceDataAssign state it passes up.
    /// </summary>
    public abstract class SleepTrendEventLogAssignBase : DeviceDataAssign
    {
        public SleepTrendEventLogAssignBase(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset) :
               base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }
        /// <summary>
        /// On an instance whose class does not override it, this parses nothing and adds no
        /// sessions to the download object.
        /// </summary>
        public override void Assign()
        {
            // Specific builds that use this base class will override this Assign function.
        }

        /// <summary>
        /// Numeric PT codes read from STPS nodes. The parsers cast the raw integer straight to this
        /// enum, so a number with no member, or a member with no case in a parser's switch, is read
        /// and then discarded.
        /// </summary>
        public enum EPPressureTypes
        {
            CPAPSetting = 1,
            EPAPSetting = 2,
            IPAPSetting = 3,
            MinAPAPSetting = 4,
            MaxAPAPSetting = 5,
            MinAPAPTitrated = 6,
            MaxAPAPTitrated = 7,
            NinetyPercentAPAP = 8,
            /// <summary>
            /// Of codes 9 to 16, only 9, 12, 14 and 16 have a case in the parsers' switches. Values
            /// read for 10, 11, 13 and 15 are dropped.
            /// </summary>
            MinEPAPSetting = 9,
            MaxEPAPSetting = 10,
            MinIPAPSetting = 11,
            MaxIPAPSetting = 12,
            MinEPAPTitrated = 13,
            MaxEPAPTitrated = 14,
            MinIPAPTitrated = 15,
            MaxIPAPTitrated = 16,
            NinetyPercentEPAP = 17,
            NinetyPercentIPAP = 18,
            AverageAPAP = 19,  
            /// <summary>
            /// APAP has no case in either parser's switch, so an STPS with PT 20 changes nothing.
            /// </summary>
            APAP = 20,
        }
    }

    /// <summary>
    /// Parses STEL2 records. The field layout matches STEL except for the extra HS, FS and REC
    /// settings and the summary properties that receive the setting pressures.
    /// </summary>
    public class SleepTrendEventLog2Assign : SleepTrendEventLogAssignBase
    {
        public SleepTrendEventLog2Assign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset) :
               base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }
        /// <summary>
        /// Walks the device node's children once, and each STEL2 with a usable start time becomes
        /// exactly one session, with or without a therapy mode. Locals declared outside the loop
        /// are always reassigned before they are read, so no value from one record reaches the
        /// next.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeTherapyMode = null;
            XmlNode xmlNodeStartTime = null;
            XmlNode xmlNodeEndTime = null;
            XmlNode xmlNodeMinutesVarBreathing = null;
            XmlNode xmlNodeMinutesBigLeaks = null;
            XmlNode xmlNodeNRAHIndex = null;
            XmlNode xmlNodeFLIndex = null;
            XmlNode xmlNodeSevereSnoringIndex = null;
            XmlNode xmlNodeHypopneaIndex = null;
            XmlNode xmlNodeApneaIndex = null;
            XmlNode xmlNodeLeak90Pc = null;
            XmlNode xmlNodeAvgLeak = null;
            XmlNode xmlNodeMaxLeak = null;
            XmlNode xmlNodeSecondsOfApnea = null;
            XmlNode xmlNodePressureType = null;
            XmlNode xmlNodePressureValue = null;
            XmlNode xmlNodeHumidifierSetting = null;
            XmlNode xmlNodeFlexSetting = null;
            XmlNode xmlNodeRampActivation = null;

            int therapyTypeAsInt = 0;
            DateTime therapySessionStart = DateTime.MinValue;
            DateTime therapySessionEnd = DateTime.MinValue;
            TimeSpan sessionDuration = TimeSpan.MinValue;
            int pressureTypeAsInt = 0;
            float pressureValue = 0;
            TherapySession therapySession = null;
            SleepTrendSummary2 therapySummary = null;
            IList<TherapySession> therapySummaryList = null;

            foreach (XmlNode xmlNodeDeviceEvent in xmlNodeDeviceDataDownload)
            {
                // Cleared for each child, so the null test further down reflects only the current
                // node.
                therapySession = null;
                switch (xmlNodeDeviceEvent.Name)
                {
                    case "STEL2":
                        xmlNodeStartTime = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "ST");
                        // Records whose ST is rejected by IsSqlDateTime are skipped entirely, and
                        // no session is created for them. ST itself is not null-checked before
                        // InnerText is read.
                        if (Encore.Utilities.Utility.IsSqlDateTime(xmlNodeStartTime.InnerText.Trim()))
                        {
                            therapySessionStart = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeStartTime.InnerText.Trim()), tzOffset);
                            // The session is created from the converted start. Its Duration is set
                            // only when a usable ET exists; otherwise it keeps the value
                            // TherapySession gives it.
                            therapySession = new TherapySession(therapySessionStart);
                            xmlNodeEndTime = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "ET");
                            if (xmlNodeEndTime != null && Encore.Utilities.Utility.IsSqlDateTime(xmlNodeEndTime.InnerText.Trim()))  //device writes in UTC, is passed in here as Unspecified
                            {
                                therapySessionEnd = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeEndTime.InnerText.Trim()), tzOffset);        
                                // For example, a converted start of 22:00 and end of 06:30 the
                                // next day give a Duration of 8:30:00. An end earlier than the
                                // start gives a negative TimeSpan, which is stored unchanged.
                                sessionDuration = therapySessionEnd - therapySessionStart;
                                therapySession.Duration = sessionDuration;
                            }
                            xmlNodeTherapyMode = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "TMT");
                            // Without a TMT value, this code neither sets the session's
                            // TherapyMode nor attaches statistics. The session is still added to
                            // the list further down.
                            if ((xmlNodeTherapyMode != null) && (xmlNodeTherapyMode.InnerText.Trim().Length > 0))
                            {
                                therapyTypeAsInt = Convert.ToInt32(xmlNodeTherapyMode.InnerText.Trim());
                                therapySession.TherapyMode = GetTherapyDeviceMode((EPTherapyModeTypes)therapyTypeAsInt);
                                // The summary is built from the mode just mapped, so TMT must be
                                // parsed first. All fields below are optional and keep the
                                // summary's defaults when their node is missing or empty.
                                therapySummary = new SleepTrendSummary2(therapySession.TherapyMode);

                                xmlNodeMinutesVarBreathing = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "VBM");
                                if ((xmlNodeMinutesVarBreathing != null) && (xmlNodeMinutesVarBreathing.InnerText.Trim().Length > 0))
                                {
                                    // VBM is whole minutes, so "15" gives TimeSpan(0, 15, 0),
                                    // fifteen minutes. A decimal such as "1.5" makes
                                    // Convert.ToInt32 throw a FormatException.
                                    therapySummary.MinutesVarBreathing = new TimeSpan(0, Convert.ToInt32(xmlNodeMinutesVarBreathing.InnerText.Trim()), 0);
                                }

                                xmlNodeMinutesBigLeaks = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "LLM");
                                if ((xmlNodeMinutesBigLeaks != null) && (xmlNodeMinutesBigLeaks.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.MinutesLargeLeak = new TimeSpan(0, Convert.ToInt32(xmlNodeMinutesBigLeaks.InnerText.Trim()), 0);
                                }
                                xmlNodeNRAHIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "NI");
                                if ((xmlNodeNRAHIndex != null) && (xmlNodeNRAHIndex.InnerText.Trim().Length > 0))
                                {
                                    // Index values must be non-negative whole numbers.
                                    // Convert.ToUInt32 throws an OverflowException on "-1" and a
                                    // FormatException on a decimal such as "2.5".
                                    therapySummary.NRAHIndex = Convert.ToUInt32(xmlNodeNRAHIndex.InnerText.Trim());
                                }

                                xmlNodeFLIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "FLI");
                                if ((xmlNodeFLIndex != null) && (xmlNodeFLIndex.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.FlowLimitationIndex = Convert.ToUInt32(xmlNodeFLIndex.InnerText.Trim());
                                }

                                xmlNodeSevereSnoringIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "SI");
                                if ((xmlNodeSevereSnoringIndex != null) && (xmlNodeSevereSnoringIndex.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.SevereSnoringIndex = Convert.ToUInt32(xmlNodeSevereSnoringIndex.InnerText.Trim());
                                }

                                xmlNodeHypopneaIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "HI");
                                if ((xmlNodeHypopneaIndex != null) && (xmlNodeHypopneaIndex.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.HypopneaIndex = Convert.ToUInt32(xmlNodeHypopneaIndex.InnerText.Trim());
                                }
                                xmlNodeApneaIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "AI");
                                if ((xmlNodeApneaIndex != null) && (xmlNodeApneaIndex.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.ApneaIndex = Convert.ToUInt32(xmlNodeApneaIndex.InnerText.Trim());
                                }
                                xmlNodeLeak90Pc = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "NPL");
                                if ((xmlNodeLeak90Pc != null) && (xmlNodeLeak90Pc.InnerText.Trim().Length > 0))
                                {
                                    // Leak values are floats parsed with invariant culture, so
                                    // "24.5" reads as 24.5 whatever the machine's locale.
                                    therapySummary.NinetyPctLeak = Convert.ToSingle(xmlNodeLeak90Pc.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeAvgLeak = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "AL");
                                if ((xmlNodeAvgLeak != null) && (xmlNodeAvgLeak.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.AvgLeak = Convert.ToSingle(xmlNodeAvgLeak.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeMaxLeak = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "ML");
                                if ((xmlNodeMaxLeak != null) && (xmlNodeMaxLeak.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.MaxLeak = Convert.ToSingle(xmlNodeMaxLeak.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeSecondsOfApnea = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "SIA");
                                if ((xmlNodeSecondsOfApnea != null) && (xmlNodeSecondsOfApnea.InnerText.Trim().Length > 0))
                                {
                                    // SIA is whole seconds, so "90" gives TimeSpan(0, 0, 90),
                                    // which normalises to 1 minute 30 seconds.
                                    therapySummary.SecondsApnea = new TimeSpan(0, 0, Convert.ToInt32(xmlNodeSecondsOfApnea.InnerText.Trim()));
                                }
                                // HS, FS and REC are read only in the STEL2 layout, each as an
                                // unsigned whole number.
                                xmlNodeHumidifierSetting = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "HS");
                                if ((xmlNodeHumidifierSetting != null) && (xmlNodeHumidifierSetting.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.HumidifierSetting = Convert.ToUInt32(xmlNodeHumidifierSetting.InnerText.Trim());
                                }
                                xmlNodeFlexSetting = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "FS");
                                if ((xmlNodeFlexSetting != null) && (xmlNodeFlexSetting.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.FlexSetting = Convert.ToUInt32(xmlNodeFlexSetting.InnerText.Trim());
                                }
                                xmlNodeRampActivation = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "REC");
                                if ((xmlNodeRampActivation != null) && (xmlNodeRampActivation.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.RampActivation = Convert.ToUInt32(xmlNodeRampActivation.InnerText.Trim());
                                }

                                // Pressures arrive as repeated STPS children, each pairing a PT
                                // code with a V value. A record may carry none or many, and the
                                // named fields above are not affected by this second pass over the
                                // children.
                                foreach (XmlNode xmlNodeChild in xmlNodeDeviceEvent)
                                {
                                    if (xmlNodeChild.Name == "STPS")
                                    {
                                        xmlNodePressureType = Encore.Utilities.Utility.GetChildNode(xmlNodeChild, "PT");
                                        // An STPS with an empty or missing PT, or an empty or
                                        // missing V, is skipped. pressureValue is assigned only
                                        // after both are present.
                                        if ((xmlNodePressureType != null) && (xmlNodePressureType.InnerText.Trim().Length > 0))
                                        {
                                            pressureTypeAsInt = Convert.ToInt32(xmlNodePressureType.InnerText.Trim());
                                            xmlNodePressureValue = Encore.Utilities.Utility.GetChildNode(xmlNodeChild, "V");
                                            if ((xmlNodePressureValue != null) && (xmlNodePressureValue.InnerText.Trim().Length > 0))
                                            {
                                                pressureValue = Convert.ToSingle(xmlNodePressureValue.InnerText.Trim(), CultureInfo.InvariantCulture);

                                                // If several STPS carry the same PT, the later one
                                                // in document order overwrites the earlier.
                                                switch ((EPPressureTypes)pressureTypeAsInt)
                                                {
                                                    case EPPressureTypes.CPAPSetting:
                                                        // STEL2 stores the three setting codes in
                                                        // CPAPSetting, EPAPSetting and IPAPSetting, and
                                                        // codes 4 and 5 in MinAPAPSetting and
                                                        // MaxAPAPSetting. The STEL parser maps the same
                                                        // codes to Last*pressure and
                                                        // OverallMin/MaxAPAPsetting.
                                                        therapySummary.CPAPSetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.EPAPSetting:
                                                        therapySummary.EPAPSetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.IPAPSetting:
                                                        therapySummary.IPAPSetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxEPAPTitrated:
                                                        therapySummary.MaxTitratedEPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxIPAPTitrated:
                                                        therapySummary.MaxTitratedIPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.NinetyPercentEPAP:
                                                        therapySummary.ninetyPctEPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.NinetyPercentIPAP:
                                                        therapySummary.ninetyPctIPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxAPAPTitrated:
                                                        // The APAP titrated minimum and maximum are stored
                                                        // in the summary's CPAP titration fields.
                                                        therapySummary.MaxTitratedCPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MinAPAPTitrated:
                                                        therapySummary.MinTitratedCPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.AverageAPAP:
                                                        therapySummary.AveragePressure = pressureValue;
                                                        break;

                                                    case EPPressureTypes.NinetyPercentAPAP:
                                                        therapySummary.NinetyPctPressure = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MinAPAPSetting:
                                                        therapySummary.MinAPAPSetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxAPAPSetting:
                                                        therapySummary.MaxAPAPSetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MinEPAPSetting:
                                                        therapySummary.MinEPAPSetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxIPAPSetting:
                                                        therapySummary.MaxIPAPSetting = pressureValue;
                                                        break;
                                                }


                                            }
                                        }
                                    }
                                }

                                // Attached only after every named field and every STPS pressure
                                // has been read into the summary.
                                therapySession.AddStatistics(therapySummary);
                            }
                            if (therapySession != null)
                            {
                                // The first qualifying session creates the list and is added
                                // directly. Every later session goes through
                                // BuildOrderedTherapySessions together with the existing list.
                                if (therapySummaryList == null)
                                {
                                    therapySummaryList = new List<TherapySession>();
                                    therapySummaryList.Add(therapySession); 
                                }
                                else
                                {
                                    BuildOrderedTherapySessions(therapySession, therapySummaryList);
                                }
                            }
                        }
                        break;

                }

            }

            // Runs once after the loop. therapySummaryList is still null when no STEL2 record had
            // a usable start time, and that null is passed on as it is.
            AddSessionsToXMLDeviceData(therapySummaryList, xmlDeviceDataDownload);

        }
    }

    /// <summary>
    /// Parses STEL records into SleepTrendSummary. The flow is the same as the STEL2 parser but
    /// without HS, FS and REC, and setting pressures go to last-pressure and overall-setting
    /// fields.
    /// </summary>
    public class SleepTrendEventLogAssign : SleepTrendEventLogAssignBase
    {
        public SleepTrendEventLogAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset) :
               base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }
        /// <summary>
        /// Handles only STEL children, creating one session per record with a usable ST. It uses
        /// the same defaults, skip rules and list handling as the STEL2 parser.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeTherapyMode = null;
            XmlNode xmlNodeStartTime = null;
            XmlNode xmlNodeEndTime = null;
            XmlNode xmlNodeMinutesVarBreathing = null;
            XmlNode xmlNodeMinutesBigLeaks = null;
            XmlNode xmlNodeNRAHIndex = null;
            XmlNode xmlNodeFLIndex = null;
            XmlNode xmlNodeSevereSnoringIndex = null;
            XmlNode xmlNodeHypopneaIndex = null;
            XmlNode xmlNodeApneaIndex = null;
            XmlNode xmlNodeLeak90Pc = null;
            XmlNode xmlNodeAvgLeak= null;
            XmlNode xmlNodeMaxLeak = null;
            XmlNode xmlNodeSecondsOfApnea = null;
            XmlNode xmlNodePressureType = null;
            XmlNode xmlNodePressureValue = null;

            int therapyTypeAsInt = 0;
            DateTime therapySessionStart = DateTime.MinValue;
            DateTime therapySessionEnd = DateTime.MinValue;
            TimeSpan sessionDuration = TimeSpan.MinValue;
            int pressureTypeAsInt = 0;
            float pressureValue = 0;
            TherapySession therapySession = null;
            SleepTrendSummary therapySummary = null;
            IList<TherapySession> therapySummaryList = null;

            foreach (XmlNode xmlNodeDeviceEvent in xmlNodeDeviceDataDownload)
            {
                therapySession = null;
                switch (xmlNodeDeviceEvent.Name)
                {
                    case "STEL":
                        xmlNodeStartTime = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "ST");
                        // A start that IsSqlDateTime rejects drops the record, while an empty or
                        // missing ET only leaves Duration unset.
                        if (Encore.Utilities.Utility.IsSqlDateTime(xmlNodeStartTime.InnerText.Trim()))
                        {
                            therapySessionStart = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeStartTime.InnerText.Trim()), tzOffset);
                            therapySession = new TherapySession(therapySessionStart);
                            xmlNodeEndTime = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "ET");
                            if (xmlNodeEndTime != null && Encore.Utilities.Utility.IsSqlDateTime(xmlNodeEndTime.InnerText.Trim()))  //device writes in UTC, is passed in here as Unspecified
                            {
                                therapySessionEnd = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeEndTime.InnerText.Trim()), tzOffset);        
                                // Duration is the difference of the two converted times. For
                                // example, 23:15 to 07:00 the next day gives 7:45:00.
                                sessionDuration = therapySessionEnd - therapySessionStart;
                                therapySession.Duration = sessionDuration;
                            }
                            xmlNodeTherapyMode = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "TMT");
                            if ((xmlNodeTherapyMode != null) && (xmlNodeTherapyMode.InnerText.Trim().Length > 0))
                            {
                                therapyTypeAsInt = Convert.ToInt32(xmlNodeTherapyMode.InnerText.Trim());
                                therapySession.TherapyMode = GetTherapyDeviceMode((EPTherapyModeTypes)therapyTypeAsInt);
                                // The summary's constructor takes the mapped mode, so a missing
                                // TMT also means none of the statistics below are read.
                                therapySummary = new SleepTrendSummary(therapySession.TherapyMode);

                                xmlNodeMinutesVarBreathing = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "VBM");
                                if ((xmlNodeMinutesVarBreathing != null) && (xmlNodeMinutesVarBreathing.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.MinutesVarBreathing = new TimeSpan(0, Convert.ToInt32(xmlNodeMinutesVarBreathing.InnerText.Trim()), 0);
                                }

                                xmlNodeMinutesBigLeaks = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "LLM");
                                if ((xmlNodeMinutesBigLeaks != null) && (xmlNodeMinutesBigLeaks.InnerText.Trim().Length > 0))
                                {
                                    // LLM is also whole minutes, so "3" gives 00:03:00.
                                    therapySummary.MinutesLargeLeak = new TimeSpan(0, Convert.ToInt32(xmlNodeMinutesBigLeaks.InnerText.Trim()), 0);
                                }
                                xmlNodeNRAHIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "NI");
                                if ((xmlNodeNRAHIndex != null) && (xmlNodeNRAHIndex.InnerText.Trim().Length > 0))
                                {
                                    // NI, FLI, SI, HI and AI are read as unsigned whole numbers.
                                    // An absent or empty node leaves the summary's default in
                                    // place.
                                    therapySummary.NRAHIndex = Convert.ToUInt32(xmlNodeNRAHIndex.InnerText.Trim());
                                }

                                xmlNodeFLIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "FLI");
                                if ((xmlNodeFLIndex != null) && (xmlNodeFLIndex.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.FlowLimitationIndex = Convert.ToUInt32(xmlNodeFLIndex.InnerText.Trim());
                                }

                                xmlNodeSevereSnoringIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "SI");
                                if ((xmlNodeSevereSnoringIndex != null) && (xmlNodeSevereSnoringIndex.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.SevereSnoringIndex = Convert.ToUInt32(xmlNodeSevereSnoringIndex.InnerText.Trim());
                                }

                                xmlNodeHypopneaIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "HI");
                                if ((xmlNodeHypopneaIndex != null) && (xmlNodeHypopneaIndex.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.HypopneaIndex = Convert.ToUInt32(xmlNodeHypopneaIndex.InnerText.Trim());
                                }
                                xmlNodeApneaIndex = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "AI");
                                if ((xmlNodeApneaIndex != null) && (xmlNodeApneaIndex.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.ApneaIndex = Convert.ToUInt32(xmlNodeApneaIndex.InnerText.Trim());
                                }
                                xmlNodeLeak90Pc = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "NPL");
                                if ((xmlNodeLeak90Pc != null) && (xmlNodeLeak90Pc.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.NinetyPctLeak = Convert.ToSingle(xmlNodeLeak90Pc.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeAvgLeak = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "AL");
                                if ((xmlNodeAvgLeak != null) && (xmlNodeAvgLeak.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.AvgLeak = Convert.ToSingle(xmlNodeAvgLeak.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeMaxLeak = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "ML");
                                if ((xmlNodeMaxLeak != null) && (xmlNodeMaxLeak.InnerText.Trim().Length > 0))
                                {
                                    // ML uses the same invariant-culture float parsing as NPL and
                                    // AL.
                                    therapySummary.MaxLeak = Convert.ToSingle(xmlNodeMaxLeak.InnerText.Trim(), CultureInfo.InvariantCulture);
                                }
                                xmlNodeSecondsOfApnea = Encore.Utilities.Utility.GetChildNode(xmlNodeDeviceEvent, "SIA");
                                if ((xmlNodeSecondsOfApnea != null) && (xmlNodeSecondsOfApnea.InnerText.Trim().Length > 0))
                                {
                                    therapySummary.SecondsApnea = new TimeSpan(0, 0, Convert.ToInt32(xmlNodeSecondsOfApnea.InnerText.Trim()));
                                }


                                // This second pass over the same children picks out every STPS,
                                // whereas the single-valued fields above were fetched one by one
                                // through GetChildNode.
                                foreach (XmlNode xmlNodeChild in xmlNodeDeviceEvent)
                                {
                                    if (xmlNodeChild.Name == "STPS")
                                    {
                                        xmlNodePressureType = Encore.Utilities.Utility.GetChildNode(xmlNodeChild, "PT");
                                        if ((xmlNodePressureType != null) && (xmlNodePressureType.InnerText.Trim().Length > 0))
                                        {
                                            pressureTypeAsInt = Convert.ToInt32(xmlNodePressureType.InnerText.Trim());
                                            xmlNodePressureValue = Encore.Utilities.Utility.GetChildNode(xmlNodeChild, "V");
                                            if ((xmlNodePressureValue != null) && (xmlNodePressureValue.InnerText.Trim().Length > 0))
                                            {
                                                pressureValue = Convert.ToSingle(xmlNodePressureValue.InnerText.Trim(), CultureInfo.InvariantCulture);

                                                // PT codes 10, 11, 13, 15 and 20, and any number
                                                // outside 1 to 20, match no case and leave the
                                                // summary unchanged.
                                                switch ((EPPressureTypes)pressureTypeAsInt)
                                                {
                                                    case EPPressureTypes.CPAPSetting:
                                                        // In this layout the three setting codes land in the
                                                        // Last*pressure fields, unlike the CPAPSetting,
                                                        // EPAPSetting and IPAPSetting fields that STEL2
                                                        // uses.
                                                        therapySummary.LastCPAPpressure = pressureValue;
                                                        break;

                                                    case EPPressureTypes.EPAPSetting:
                                                        therapySummary.LastEPAPpressure = pressureValue;
                                                        break;

                                                    case EPPressureTypes.IPAPSetting:
                                                        therapySummary.LastIPAPpressure = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxEPAPTitrated:
                                                        therapySummary.MaxTitratedEPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxIPAPTitrated:
                                                        therapySummary.MaxTitratedIPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.NinetyPercentEPAP:
                                                        therapySummary.ninetyPctEPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.NinetyPercentIPAP:
                                                        therapySummary.ninetyPctIPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxAPAPTitrated:
                                                        therapySummary.MaxTitratedCPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MinAPAPTitrated:
                                                        therapySummary.MinTitratedCPAP = pressureValue;
                                                        break;

                                                    case EPPressureTypes.AverageAPAP:
                                                        therapySummary.AveragePressure = pressureValue;
                                                        break;

                                                    case EPPressureTypes.NinetyPercentAPAP:
                                                        therapySummary.NinetyPctPressure = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MinAPAPSetting:
                                                        // In this layout the APAP minimum and maximum
                                                        // settings go to the Overall* fields rather than
                                                        // MinAPAPSetting and MaxAPAPSetting.
                                                        therapySummary.OverallMinAPAPsetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxAPAPSetting:
                                                        therapySummary.OverallMaxAPAPsetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MinEPAPSetting:
                                                        therapySummary.MinEPAPSetting = pressureValue;
                                                        break;

                                                    case EPPressureTypes.MaxIPAPSetting:
                                                        therapySummary.MaxIPAPSetting = pressureValue;
                                                        break;
                                                }


                                            }
                                        }
                                    }
                                }

                                // Attached after the STPS pass, so the session gets both the named
                                // fields and every matched pressure.
                                therapySession.AddStatistics(therapySummary);
                            }
                            if (therapySession != null)
                            {
                                // Sessions without a TMT still reach this point. The first one
                                // seeds the list, and the rest go through
                                // BuildOrderedTherapySessions.
                                if (therapySummaryList == null)
                                {
                                    therapySummaryList = new List<TherapySession>();
                                    therapySummaryList.Add(therapySession); 
                                }
                                else
                                {
                                    BuildOrderedTherapySessions(therapySession, therapySummaryList);
                                }
                            }
                        }
                        break;

                }

            }

            // Called even when no STEL record qualified, in which case the list argument is null.
            AddSessionsToXMLDeviceData(therapySummaryList, xmlDeviceDataDownload);

        }
    }
}
