/*
 * Attaches per-pressure histogram counters from the device download to the short-term therapy
 * sessions whose time windows contain each histogram's start time. Assign walks the download
 * node's children and keeps only RSADE, SH and SLOximetryHistogram nodes that have a valid ST
 * timestamp. It converts that timestamp to UTC with tzOffset and picks the first session in
 * ShortTermSessions whose window holds it. GetHistogramCountersAtPressure turns one histogram node
 * into a counters-at-pressure object: it picks the pressure type from the PT tag and the
 * download's InteractionType, then adds use time and, for some interaction types, event counters.
 * A session gets a new PressureHistogram on its first match, and later matches are appended to it,
 * so the sessions must already be loaded before Assign runs.
 */
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.Histogram;
using System;
using System.Xml;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Represents methods to read the histograms from the therapy device download and assigns them to the corresponding
    /// device therapy sessions using the TimeStamp.
    /// </summary>
    public class SessionHistogramsAssign : DeviceDataAssign
    {
        /// <summary>
        /// Enumeration of Histograms Devices pressure types.
        /// </summary>
        public enum EPHistogramPressureTypes
        {
            /// <summary>
            /// Values read from a histogram's PT tag. GetHistogramCountersAtPressure casts the
            /// parsed integer to this enum, and any value outside 1 to 3 matches no case there, so
            /// such a node yields no counters.
            /// </summary>
            CPAP = 1,
            EPAP = 2,
            IPAP = 3
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionHistogramsAssign" /> class.
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">The Device Data Download node.</param>
        /// <param name="xmlDeviceDataDownload">The companion XML device data download.</param>
        /// <param name="tzOffset">The time zone offset.</param>
        public SessionHistogramsAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        /// <summary>
        /// Adds histograms to therapy sessions.
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNode = null;
            DateTime tsAdjusted = DateTime.MinValue;
            PressureHistogram pressureHistogram = null;
            HistogramCountersAtPressure histogramCountersAtPressure = null;

            //loop through the children, i.e. the Histograms
            foreach (XmlNode child in xmlNodeDeviceDataDownload)
            {
                // Cleared for every child node so a value built for an earlier histogram node
                // cannot be added to the next session.
                histogramCountersAtPressure = null;
                pressureHistogram = null;

                // Only these three node names are treated as histograms; every other child of the
                // download node is ignored.
                switch (child.Name)
                {
                    case "RSADE":
                    case "SH":
                    case "SLOximetryHistogram":

                        // A histogram node with no ST child, or whose ST text fails IsSqlDateTime,
                        // is skipped without error.
                        xmlNode = Utility.GetChildNode(child, "ST");
                        if (null != xmlNode)
                        {
                            // The ST text is trimmed before both the date check and the
                            // conversion, so whitespace around it in the XML is tolerated; the
                            // value shifted by this.tzOffset is what gets compared with
                            // SessionStartTime below.
                            if (Utility.IsSqlDateTime(xmlNode.InnerText.Trim()))
                            {
                                //check the date and time
                                tsAdjusted = Utility.ToUTCTime(Convert.ToDateTime(xmlNode.InnerText.Trim()), this.tzOffset);
                                // With no short-term sessions loaded the histogram is dropped, as
                                // there is nothing to attach it to.
                                if (this.xmlDeviceDataDownload.ShortTermSessions != null)
                                {
                                    //loop through the sessions
                                    foreach (TherapySession therapySession in this.xmlDeviceDataDownload.ShortTermSessions)
                                    {
                                        // The window is inclusive at both ends: a session starting
                                        // at 22:00 with a duration of 8 hours accepts histogram
                                        // times from 22:00 through 06:00 the next day.
                                        if (tsAdjusted >= therapySession.SessionStartTime)
                                        {
                                            if (tsAdjusted <= (therapySession.SessionStartTime.Add(therapySession.Duration)))
                                            {
                                                // On a session's first match, a new
                                                // PressureHistogram stamped with this histogram's
                                                // adjusted time is built and handed to
                                                // AddStatistics. Once the session's
                                                // PressureHistogram is non-null, later matches take
                                                // the else branch and append to it instead.
                                                if (null == therapySession.PressureHistogram)
                                                {
                                                    // All three accepted node names lead to the same
                                                    // PressureHistogram construction.
                                                    switch (child.Name)
                                                    {
                                                        case "RSADE":
                                                        case "SH":
                                                        case "SLOximetryHistogram":
                                                            pressureHistogram = new PressureHistogram(tsAdjusted);
                                                            break;
                                                    }

                                                    // Counters come from the current histogram node, and
                                                    // the pressure type depends on the download's
                                                    // InteractionType, so the same node can yield
                                                    // different counters for different interaction
                                                    // types.
                                                    histogramCountersAtPressure = GetHistogramCountersAtPressure(child, this.xmlDeviceDataDownload.InteractionType);

                                                    pressureHistogram.Add(histogramCountersAtPressure);

                                                    therapySession.AddStatistics(pressureHistogram);
                                                }
                                                else
                                                {
                                                    histogramCountersAtPressure = GetHistogramCountersAtPressure(child, this.xmlDeviceDataDownload.InteractionType);

                                                    // Appending to the existing histogram lets one
                                                    // session hold counters for several pressures, one
                                                    // object per matching histogram node.
                                                    therapySession.PressureHistogram.Add(histogramCountersAtPressure);
                                                }

                                                // Stops at the first session that contains the time.
                                                // When sessions overlap, the one earlier in
                                                // ShortTermSessions receives the histogram and the
                                                // rest never see it.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the HistogramCountersAtPressure from the Histogram xml node.
        /// </summary>
        /// <param name="xmlNodeHistogramData">The XML node histogram data.</param>
        /// <param name="interactionType">The interaction type.</param>
        /// <returns>HistogramCountersAtPressure</returns>
        private static HistogramCountersAtPressure GetHistogramCountersAtPressure(XmlNode xmlNodeHistogramData, InteractionTypes interactionType)
        {
            XmlNode xmlNode = null;
            XmlNode xmlNodeOARCount = null;
            XmlNode xmlNodeNCount = null;
            XmlNode xmlNodeHCount = null;
            XmlNode xmlNodeVBCount = null;
            XmlNode xmlNodeFLCount = null;
            XmlNode xmlNodeSCount = null;
            // Zero means absent: pressure and pressureTypeForDevice keep 0 when their tag is
            // missing or blank, and the positivity check below then leads to a null result.
            int pressure = 0;
            int pressureTypeForDevice = 0;
            uint sapTimeInSeconds = 0;
            HistogramCountersAtPressure histogramCountersAtPressure = null;

            //pressure tag
            xmlNode = Utility.GetChildNode(xmlNodeHistogramData, "P");
            if (null != xmlNode)
            {
                if (xmlNode.InnerText.Trim().Length > 0)
                {
                    // Convert.ToInt32 throws FormatException on non-numeric text and
                    // OverflowException beyond the Int32 range. Nothing here catches it, so it
                    // propagates out through Assign.
                    pressure = Convert.ToInt32(xmlNode.InnerText.Trim());
                }
            }

            // PT tag - PressureType
            xmlNode = Utility.GetChildNode(xmlNodeHistogramData, "PT");
            if (null != xmlNode)
            {
                if (xmlNode.InnerText.Trim().Length > 0)
                {
                    pressureTypeForDevice = Convert.ToInt32(xmlNode.InnerText.Trim());
                }
            }

            // Both values must be positive; a zero or negative pressure or type skips all further
            // parsing, and the method returns null at its end.
            if (pressure > 0 && pressureTypeForDevice > 0)
            {
                // Maps the device pressure type and the interaction type to a container pressure
                // type. Example: P of 10 and PT of 2 in a VPAP download gives new
                // HistogramCountersAtPressure(10, PressureType.Epr); the same node in a
                // ProvidentHelper download gives null.
                switch ((EPHistogramPressureTypes)pressureTypeForDevice)
                {
                    case EPHistogramPressureTypes.CPAP:
                        switch (interactionType)
                        {
                            // For CPAP, ProvidentHelper and any unlisted interaction type leave
                            // the counters null, just as in the EPAP and IPAP branches.
                            case InteractionTypes.ProvidentHelper:
                                break;
                            case InteractionTypes.VPAP:
                            case InteractionTypes.BIPAPautoSV:
                            case InteractionTypes.BIPAPautoSVAdvanced:
                            case InteractionTypes.BIPAPST:
                            case InteractionTypes.BIPAPSTAVAPS:
                                histogramCountersAtPressure = new HistogramCountersAtPressure(pressure, PressureType.Nc);
                                break;
                        }
                        break;
                    case EPHistogramPressureTypes.EPAP:
                        switch (interactionType)
                        {
                            case InteractionTypes.ProvidentHelper:
                                break;
                            case InteractionTypes.VPAP:
                            case InteractionTypes.BIPAPautoSV:
                            case InteractionTypes.BIPAPautoSVAdvanced:
                            case InteractionTypes.BIPAPST:
                            case InteractionTypes.BIPAPSTAVAPS:
                                histogramCountersAtPressure = new HistogramCountersAtPressure(pressure, PressureType.Epr);
                                break;
                        }
                        break;
                    case EPHistogramPressureTypes.IPAP:

                        switch (interactionType)
                        {
                            case InteractionTypes.VPAP:
                            case InteractionTypes.BIPAPautoSV:
                            case InteractionTypes.BIPAPautoSVAdvanced:
                            case InteractionTypes.BIPAPST:
                            case InteractionTypes.BIPAPSTAVAPS:
                                histogramCountersAtPressure = new HistogramCountersAtPressure(pressure, PressureType.Inspiratory);
                                break;

                            default:
                                break;
                        }
                        break;
                }

                // Combinations with no mapping end here, before any further tag is read.
                if (null == histogramCountersAtPressure)
                {
                    return null;
                }

                //SAP tag
                xmlNode = Utility.GetChildNode(xmlNodeHistogramData, "SAP");
                // SAP is parsed as unsigned seconds and stored as the UseTime counter only when
                // the counters do not already hold one. Negative text makes Convert.ToUInt32
                // throw.
                if (null != xmlNode)
                {
                    if (xmlNode.InnerText.Trim().Length > 0)
                    {
                        sapTimeInSeconds = Convert.ToUInt32(xmlNode.InnerText.Trim());
                        //no counter or under-count - store SAP as counter
                        if (null == histogramCountersAtPressure.FindCounterInHistogram(HistogramCounterTypes.UseTime))
                        {
                            histogramCountersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.UseTime, sapTimeInSeconds));
                        }
                    }
                }

                // Event counters are read only for these four interaction types. BIPAPautoSV,
                // though mapped to a pressure type above, ends up with pressure and use time only.
                switch (interactionType)
                {
                    case InteractionTypes.VPAP:
                    case InteractionTypes.BIPAPautoSVAdvanced:
                    case InteractionTypes.BIPAPST:
                    case InteractionTypes.BIPAPSTAVAPS:
                        //OA tag
                        xmlNodeOARCount = Utility.GetChildNode(xmlNodeHistogramData, "OA");
                        // Each of the six tags below follows one pattern: a missing or blank tag
                        // adds nothing; otherwise its unsigned value is added under its counter
                        // type unless that type is already present. OA maps to ObstructiveApnea, N
                        // to TotalEvent, H to HypoventilationApnea, VB to
                        // VibratoryIntelligentBreathing, FL to Flow and S to Snore.
                        if (null != xmlNodeOARCount)
                        {
                            if (xmlNodeOARCount.InnerText.Trim().Length > 0)
                            {
                                if (null == histogramCountersAtPressure.FindCounterInHistogram(HistogramCounterTypes.ObstructiveApnea))
                                {
                                    histogramCountersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.ObstructiveApnea, Convert.ToUInt32(xmlNodeOARCount.InnerText.Trim())));
                                }
                            }
                        }

                        //N tag
                        xmlNodeNCount = Utility.GetChildNode(xmlNodeHistogramData, "N");
                        if (null != xmlNodeNCount)
                        {
                            if (xmlNodeNCount.InnerText.Trim().Length > 0)
                            {
                                if (null == histogramCountersAtPressure.FindCounterInHistogram(HistogramCounterTypes.TotalEvent))
                                {
                                    histogramCountersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.TotalEvent, Convert.ToUInt32(xmlNodeNCount.InnerText.Trim())));
                                }
                            }
                        }

                        //H tag
                        xmlNodeHCount = Utility.GetChildNode(xmlNodeHistogramData, "H");
                        if (null != xmlNodeHCount)
                        {
                            if (xmlNodeHCount.InnerText.Trim().Length > 0)
                            {
                                if (null == histogramCountersAtPressure.FindCounterInHistogram(HistogramCounterTypes.HypoventilationApnea))
                                {
                                    histogramCountersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.HypoventilationApnea, Convert.ToUInt32(xmlNodeHCount.InnerText.Trim())));
                                }
                            }
                        }

                        //VB tag
                        xmlNodeVBCount = Utility.GetChildNode(xmlNodeHistogramData, "VB");
                        if (null != xmlNodeVBCount)
                        {
                            if (xmlNodeVBCount.InnerText.Trim().Length > 0)
                            {
                                if (null == histogramCountersAtPressure.FindCounterInHistogram(HistogramCounterTypes.VibratoryIntelligentBreathing))
                                {
                                    histogramCountersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.VibratoryIntelligentBreathing, Convert.ToUInt32(xmlNodeVBCount.InnerText.Trim())));
                                }
                            }
                        }

                        //FL tag
                        xmlNodeFLCount = Utility.GetChildNode(xmlNodeHistogramData, "FL");
                        if (null != xmlNodeFLCount)
                        {
                            if (xmlNodeFLCount.InnerText.Trim().Length > 0)
                            {
                                if (null == histogramCountersAtPressure.FindCounterInHistogram(HistogramCounterTypes.Flow))
                                {
                                    histogramCountersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.Flow, Convert.ToUInt32(xmlNodeFLCount.InnerText.Trim())));
                                }
                            }
                        }

                        //S tag
                        xmlNodeSCount = Utility.GetChildNode(xmlNodeHistogramData, "S");
                        if (null != xmlNodeSCount)
                        {
                            if (xmlNodeSCount.InnerText.Trim().Length > 0)
                            {
                                if (null == histogramCountersAtPressure.FindCounterInHistogram(HistogramCounterTypes.Snore))
                                {
                                    histogramCountersAtPressure.Add(new HistogramCounterStatistic(HistogramCounterTypes.Snore, Convert.ToUInt32(xmlNodeSCount.InnerText.Trim())));
                                }
                            }
                        }
                        break;
                }
            }

            // Null whenever pressure or type was not positive or the pair had no mapping;
            // otherwise the counters with whatever SAP and event values were found.
            return histogramCountersAtPressure;
        }
    }
}
