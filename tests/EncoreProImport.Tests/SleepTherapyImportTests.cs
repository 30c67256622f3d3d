/*
 * Checks the import of sleep-therapy downloads from SleepTherapy.xml and SleepTherapy2.xml:
 * session modes, trend summaries, pressure histograms and event logs. Edited copies of the files
 * then probe the edge cases: a CS without a mode, a trend record without a mode or an ET, and the
 * interaction type that selects SleepTherapy2 instead of SleepTherapy3. Each case runs a fresh
 * import through TestData, so no state carries from one case to the next.
 */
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
    public class SleepTherapyImportTests
    {
        [Fact]
        public void SleepTherapyDownloadImportsSummariesAndProfileEvents()
        {
            XMLDeviceDataDownload download = TestData.Import(TestData.Load("SleepTherapy.xml"));

            Assert.Equal(DeviceDataSource.SleepTherapy, download.DataSource);
            Assert.Equal(2, download.ShortTermSessions.Count);
            TherapySession first = download.ShortTermSessions[0];
            Assert.Equal(TherapyModes.CPAP, first.TherapyMode);
            Assert.Equal(TherapyModes.BiLevel, download.ShortTermSessions[1].TherapyMode);

            // Statistic<T> also asserts that the session holds exactly one summary of that type.
            SleepTrendSummary summary = TestData.Statistic<SleepTrendSummary>(first);
            Assert.Equal(5F, summary.ApneaIndex);
            Assert.Equal(4F, summary.HypopneaIndex);
            Assert.Equal(TimeSpan.FromMinutes(3), summary.MinutesVarBreathing);
            Assert.Equal(TimeSpan.FromSeconds(40), summary.SecondsApnea);
            Assert.Equal(10F, summary.LastCPAPpressure);
            Assert.Equal(9.5F, summary.AveragePressure);
            Assert.Equal(7F, summary.ninetyPctEPAP);
            Assert.Equal(12F, TestData.Statistic<SleepTrendSummary>(download.ShortTermSessions[1]).LastIPAPpressure);

            // Single asserts that the first session's histogram has just one pressure row.
            HistogramCountersAtPressure counters = first.PressureHistogram.CountersAtPressure.Single();
            Assert.Equal(7200U, counters.FindCounterInHistogram(HistogramCounterTypes.UseTime).Value);
            Assert.Equal(3U, counters.FindCounterInHistogram(HistogramCounterTypes.ObstructiveApnea).Value);

            // connect and disconnect for the profile (CST 4) and the classic CS, then the profile's CEs
            Assert.Equal(new[] { StateChangeEventType.ClassicSessionConnect, StateChangeEventType.ClassicSessionDisconnect, StateChangeEventType.ClassicSessionConnect, StateChangeEventType.ClassicSessionDisconnect },
                first.EventLog.OfType<StateChangeEvent>().Select(e => e.Type));
            // CE 7 (IPAP) in a CPAP session is a CPAP pressure change
            PressureChangeEvent pressure = first.EventLog.OfType<PressureChangeEvent>().Single();
            Assert.Equal(PressureChangeEventType.CPAPPressureChange, pressure.Type);
            Assert.Equal(11F, pressure.Pressure);
            // The event time is stored relative to the session start, here 1 h 15 min after it.
            Assert.Equal(new TimeSpan(1, 15, 0), pressure.EventRelativeTime);
            Assert.Equal(TherapyEventType.Hypopnea, first.EventLog.OfType<TherapyEvent>().Single().Type);

            // a CS without a mode takes none from the CS before it: no mode, state or profile events
            download = TestData.Import(TestData.Load("SleepTherapy.xml", "<TMT>3</TMT></CS>", "<TMT></TMT></CS>", "</SleepTrendComplianceDownload>",
                "<CS><CST>4</CST><ST>2026-01-06T02:00:00</ST><ET>2026-01-06T03:00:00</ET><TMT></TMT><CE><CET>18</CET><ST>2026-01-06T02:30:00</ST><ET></ET><V></V></CE></CS></SleepTrendComplianceDownload>"));
            // The first pair blanks the mode of the classic CS, and its trailing </CS> keeps the
            // TMT 3 of the STEL unchanged. The appended CST 4 CS has no mode, so its CE 18 is not
            // added and a single Hypopnea remains.
            Assert.Equal(TherapyEventType.Hypopnea, download.ShortTermSessions[0].EventLog.OfType<TherapyEvent>().Single().Type);
            // The second session keeps BiLevel and gets no events from the CS whose mode was
            // blanked.
            Assert.Equal(TherapyModes.BiLevel, download.ShortTermSessions[1].TherapyMode);
            Assert.Empty(download.ShortTermSessions[1].EventLog);
            // Every CST 1 becomes 5 and the CS mode is blanked again, and the second session again
            // ends up with no events.
            download = TestData.Import(TestData.Load("SleepTherapy.xml", "<CST>1</CST>", "<CST>5</CST>", "<TMT>3</TMT></CS>", "<TMT></TMT></CS>"));
            Assert.Empty(download.ShortTermSessions[1].EventLog);

            // a STEL without a mode has no summary of its own
            download = TestData.Import(TestData.Load("SleepTherapy.xml", "<TMT>3</TMT><AI>", "<AI>"));
            // Here TMT 3 is removed only from the STEL, matched by the <AI> that follows it, which
            // leaves the second session with no statistics at all.
            Assert.Empty(download.ShortTermSessions[1].Statistics);

            // a STEL without an ET gives no session and costs none of the others
            Assert.Single(TestData.Import(TestData.Load("SleepTherapy.xml", "<ET>2026-01-07T04:00:00</ET><TMT>3</TMT><AI>", "<TMT>3</TMT><AI>")).ShortTermSessions);
        }

        [Fact]
        public void SleepTherapy3DownloadImportsSummary2AndProfileEvents()
        {
            XMLDeviceDataDownload download = TestData.Import(TestData.Load("SleepTherapy2.xml"));

            // The file's interaction type 37 gives SleepTherapy3. Type 36 gives SleepTherapy2, as
            // checked further down.
            Assert.Equal(DeviceDataSource.SleepTherapy3, download.DataSource);
            Assert.Equal(SourceCategories.StandardRAD, download.DataSourceCategory);
            TherapySession session = download.ShortTermSessions.Single();
            Assert.Equal(TherapyModes.AutoCPAP, session.TherapyMode);

            // SleepTrendSummary2 holds device settings such as the humidifier, flex, CPAP and APAP
            // limits alongside the indices.
            SleepTrendSummary2 summary = TestData.Statistic<SleepTrendSummary2>(session);
            Assert.Equal(3U, summary.HumidifierSetting);
            Assert.Equal(2F, summary.FlexSetting);
            Assert.Equal(1U, summary.RampActivation);
            Assert.Equal(10F, summary.CPAPSetting);
            Assert.Equal(6F, summary.MinAPAPSetting);
            Assert.Equal(14F, summary.MaxAPAPSetting);
            Assert.Equal(4F, summary.ApneaIndex);
            Assert.Equal(600U, session.PressureHistogram.CountersAtPressure.Single().FindCounterInHistogram(HistogramCounterTypes.UseTime).Value);

            TherapyEvent apnea = session.EventLog.OfType<TherapyEvent>().Single();
            Assert.Equal(TherapyEventType.ObstructiveApnea, apnea.Type);
            Assert.Equal(new TimeSpan(3, 20, 0), apnea.EventRelativeTime);

            Assert.Equal(DeviceDataSource.SleepTherapy2, TestData.Import(TestData.Load("SleepTherapy2.xml", "<InteractionType>37<", "<InteractionType>36<")).DataSource);

            // a STEL2 without a mode gets no summary, only its histogram
            session = TestData.Import(TestData.Load("SleepTherapy2.xml", "<TMT>5</TMT><VBM>", "<VBM>")).ShortTermSessions.Single();
            // With the TMT taken out of the STEL2, the session's only statistic is its
            // PressureHistogram.
            Assert.IsType<PressureHistogram>(Assert.Single(session.Statistics));

            // a STEL2 without an ET gives no session and costs none of the others
            Assert.Single(TestData.Import(TestData.Load("SleepTherapy2.xml", "<SH>", "<STEL2><ST>2026-01-07T22:00:00</ST><TMT>5</TMT></STEL2><SH>")).ShortTermSessions);
        }
    }
}
