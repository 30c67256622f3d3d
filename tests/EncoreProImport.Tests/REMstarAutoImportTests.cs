using System;
using System.Linq;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.Histogram;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;

namespace EncoreProImport.Tests
{
    public class REMstarAutoImportTests
    {
        private static uint Counter(HistogramCountersAtPressure counters, HistogramCounterTypes type)
        {
            return counters.FindCounterInHistogram(type).Value;
        }

        [Fact]
        public void REMstarAutoDownloadImportsTrendHistogramAndProfileEvents()
        {
            XMLDeviceDataDownload download = TestData.Import(TestData.Load("REMstarAuto.xml"));

            Assert.Equal(DeviceDataSource.REMstarAuto, download.DataSource);
            Assert.Equal(SourceCategories.StandardRAD, download.DataSourceCategory);
            Assert.Equal(2, download.ShortTermSessions.Count);
            TherapySession first = download.ShortTermSessions[0];
            TherapySession second = download.ShortTermSessions[1];
            Assert.Equal(new DateTime(2026, 1, 5, 21, 0, 0), first.SessionStartTime);
            Assert.Equal(TimeSpan.FromHours(8), first.Duration);

            // a CS with a TMT sets the mode of the session it falls in; the other keeps its trend mode
            Assert.Equal(TherapyModes.AutoCPAP, first.TherapyMode);
            Assert.Equal(TherapyModes.Autotitrate, second.TherapyMode);

            SmartAutoTrendSummary trend = TestData.Statistic<SmartAutoTrendSummary>(first);
            // The trend keeps Autotitrate while the session became AutoCPAP, so a CS changes only
            // the session's mode.
            Assert.Equal(TherapyModes.Autotitrate, trend.TherapyMode);
            Assert.Equal(20F, trend.NinetyPctLeak);
            Assert.Equal(9.5F, trend.AvgPressure);
            Assert.Equal(2U, trend.ApneaIndex);
            Assert.Equal(3U, trend.HypopneaIndex);
            Assert.Equal(1U, trend.NRAHIndex);
            Assert.Equal(TimeSpan.FromSeconds(30), trend.SecondsApnea);
            Assert.Equal(TimeSpan.FromMinutes(7), trend.MinutesLargeLeak);
            Assert.Equal(16F, trend.OverallMaxPressureSetting);

            // SH and RSADE of the first night in its histogram, a row per pressure
            PressureHistogram histogram = first.PressureHistogram;
            // One row per pressure, in rising order.
            Assert.Equal(new[] { 9, 10 }, histogram.CountersAtPressure.Select(c => c.Pressure));
            HistogramCountersAtPressure at9 = histogram.CountersAtPressure[0];
            Assert.Equal(PressureType.Nc, at9.PressureType);
            Assert.Equal(3600U, Counter(at9, HistogramCounterTypes.UseTime));
            Assert.Equal(2U, Counter(at9, HistogramCounterTypes.ObstructiveApnea));
            Assert.Equal(3U, Counter(at9, HistogramCounterTypes.HypoventilationApnea));
            Assert.Equal(4U, Counter(at9, HistogramCounterTypes.Snore));
            // The second night has a single histogram row holding 900 seconds of use.
            Assert.Equal(900U, Counter(second.PressureHistogram.CountersAtPressure.Single(), HistogramCounterTypes.UseTime));

            // TurnOn/TurnOff for the profile and for the classic CS, then the profile's CEs
            Assert.Equal(new[] { StateChangeEventType.TurnOnRemstarAutoCompliance, StateChangeEventType.TurnOffRemstarAutoCompliance, StateChangeEventType.TurnOnRemstarAutoCompliance, StateChangeEventType.TurnOffRemstarAutoCompliance },
                first.EventLog.OfType<StateChangeEvent>().Select(e => e.Type));
            PressureChangeEvent pressure = first.EventLog.OfType<PressureChangeEvent>().Single();
            Assert.Equal(PressureChangeEventType.CPAPPressureChange, pressure.Type);
            Assert.Equal(8F, pressure.Pressure);
            // Event times are relative to the session start, here 90 minutes in.
            Assert.Equal(TimeSpan.FromMinutes(90), pressure.EventRelativeTime);
            Assert.Equal(25F, first.EventLog.OfType<FlowEvent>().Single().Value);
            // The second night receives no CS events and no profile events.
            Assert.Empty(second.EventLog);

            // a CS without a mode takes none from the CS before it: no mode, state events or profile events
            download = TestData.Import(TestData.Load("REMstarAuto.xml", "</REMstarAutoComplianceDownload>",
                "<CS><CST>1</CST><ST>2026-01-06T22:30:00</ST><ET>2026-01-07T04:00:00</ET><TMT></TMT></CS>" +
                "<CS><CST>2</CST><ST>2026-01-06T01:00:00</ST><ET>2026-01-06T01:45:00</ET><TMT></TMT><CE><CET>13</CET><ST>2026-01-06T01:30:00</ST><ET></ET><V>30</V></CE></CS></REMstarAutoComplianceDownload>"));
            // The FlowEvent of the mode-less CS is not added, so the first night still has only
            // its own.
            Assert.Single(download.ShortTermSessions[0].EventLog.OfType<FlowEvent>());
            // The added CST 1 CS without a mode leaves the second night at Autotitrate.
            Assert.Equal(TherapyModes.Autotitrate, download.ShortTermSessions[1].TherapyMode);
            Assert.Empty(download.ShortTermSessions[1].EventLog);
            download = TestData.Import(TestData.Load("REMstarAuto.xml", "<CST>1</CST>", "<CST>5</CST>", "</REMstarAutoComplianceDownload>",
                "<CS><CST>5</CST><ST>2026-01-06T22:30:00</ST><ET>2026-01-07T04:00:00</ET><TMT></TMT></CS></REMstarAutoComplianceDownload>"));
            // Type 5 is neither classic type, so its CSs add no events.
            Assert.Empty(download.ShortTermSessions[1].EventLog);

            // an RSALTT without an ET gives no session and costs none of the others; one that starts as another is ordered beside it
            download = TestData.Import(TestData.Load("REMstarAuto.xml", "<RSADE>",
                "<RSALTT><ST>2026-01-07T22:00:00</ST><ET>2026-01-08T05:00:00</ET></RSALTT><RSALTT><ST>2026-01-05T22:00:00</ST><ET>2026-01-06T01:00:00</ET></RSALTT>" +
                "<RSALTT><ST>2026-01-08T22:00:00</ST></RSALTT><RSADE>"));
            // The RSALTT without an ET is dropped. The one starting on the 5th goes next to the
            // existing session of that day, giving days 5, 5, 6 and 7.
            Assert.Equal(new[] { 5, 5, 6, 7 }, download.ShortTermSessions.Select(s => s.SessionStartTime.Day));

            // a decimal point reads the same on a machine whose culture writes a decimal comma
            first = TestData.Import(TestData.Load("REMstarAuto.xml", "<V>8</V>", "<V>8.5</V>"), "de-DE").ShortTermSessions[0];
            Assert.Equal(8.5F, first.EventLog.OfType<PressureChangeEvent>().Single().Pressure);
            Assert.Equal(9.5F, TestData.Statistic<SmartAutoTrendSummary>(first).AvgPressure);

            // a histogram row of an unknown pressure type is skipped, the others stay
            download = TestData.Import(TestData.Load("REMstarAuto.xml", "<P>8</P><PT>1</PT>", "<P>8</P><PT>4</PT>"));
            Assert.Equal(2, download.ShortTermSessions[0].PressureHistogram.CountersAtPressure.Count);
            Assert.Empty(download.ShortTermSessions[1].PressureHistogram.CountersAtPressure);
        }
    }
}
