/*
 * Checks the import of a classic compliance download end to end: TestData.Load reads Classic.xml,
 * sometimes with parts of its text swapped, and TestData.Import runs it through DeviceDataFactory
 * to get sessions, event logs and trend summaries. The first test covers the classic file and its
 * decimal-comma and Plus variants. The second turns the same file into a Synchrony download by
 * renaming its elements and changing two values.
 */
using System;
using System.Linq;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;

namespace EncoreProImport.Tests
{
    public class ClassicImportTests
    {
        [Fact]
        public void ClassicDownloadImportsOrderedSessionsWithEventsAndTrendSummaries()
        {
            XMLDeviceDataDownload download = TestData.Import(TestData.Load("Classic.xml"));

            Assert.Equal(DeviceDataSource.Encore, download.DataSource);
            Assert.Equal(SourceCategories.REMStar, download.DataSourceCategory);
            Assert.Equal("REMstar Pro", download.ModelNumber);
            Assert.Equal("P1234567", download.SerialNumber);

            // the CS without a TMT gives no session; the others are ordered by start, in UTC (local + 300 minutes)
            Assert.Equal(2, download.ShortTermSessions.Count);
            TherapySession withConnects = download.ShortTermSessions[0];
            TherapySession classic = download.ShortTermSessions[1];
            // 03:00 UTC is 22:00 local time on 4 January: the 300-minute UTCBias of Classic.xml
            // has been added to the local start.
            Assert.Equal(new DateTime(2026, 1, 5, 3, 0, 0), withConnects.SessionStartTime);
            Assert.Equal(TimeSpan.FromHours(6), withConnects.Duration);
            Assert.Equal(TherapyModes.CPAPwithCFlex, withConnects.TherapyMode);
            Assert.Equal(new DateTime(2026, 1, 6, 3, 0, 0), classic.SessionStartTime);
            Assert.Equal(TherapyModes.CPAP, classic.TherapyMode);
            Assert.Equal(DeviceDataSource.Encore, classic.DataSource);

            // with connects: Off for the session, an On per CE 34, then the other CEs
            StateChangeEvent[] states = withConnects.EventLog.OfType<StateChangeEvent>().ToArray();
            Assert.Equal(new[] { StateChangeEventType.Off, StateChangeEventType.On, StateChangeEventType.On }, states.Select(e => e.Type));
            // states[1] is the first On of the two. It starts 10 minutes into the session and
            // lasts 2 h 50 min.
            Assert.Equal(TimeSpan.FromMinutes(10), states[1].EventRelativeTime);
            Assert.Equal(new TimeSpan(2, 50, 0), states[1].Duration);
            Assert.Single(withConnects.EventLog.OfType<TherapyEvent>());

            // classic: Off and On over the session, the CEs as events, the ramp left out
            Assert.Equal(10, classic.EventLog.Count);
            Assert.Equal(new[] { StateChangeEventType.Off, StateChangeEventType.On }, classic.EventLog.OfType<StateChangeEvent>().Select(e => e.Type));
            Assert.Equal(new[] { TherapyEventType.ObstructiveApnea, TherapyEventType.Hypopnea, TherapyEventType.Hypopnea, TherapyEventType.LargeLeak },
                classic.EventLog.OfType<TherapyEvent>().Select(e => e.Type));
            Assert.Equal(new[] { 8F, 10F }, classic.EventLog.OfType<PressureChangeEvent>().Select(e => e.Pressure));

            SleepTrendSummary summary = TestData.Statistic<SleepTrendSummary>(classic);
            Assert.Equal(TherapyModes.CPAP, summary.TherapyMode);
            Assert.Equal(0.125F, summary.ApneaIndex);
            // The hypopnea index is twice the apnea index, just as the log holds two Hypopnea
            // events against one ObstructiveApnea.
            Assert.Equal(0.25F, summary.HypopneaIndex);
            Assert.Equal(TimeSpan.FromMinutes(30), summary.MinutesLargeLeak);
            Assert.Equal(40F, summary.AvgLeak);
            Assert.Equal(50F, summary.MaxLeak);
            Assert.Equal(9F, summary.AveragePressure);
            // 1/6 has no exact float form, so the value is compared only to five decimal places.
            Assert.Equal(1 / 6F, TestData.Statistic<SleepTrendSummary>(withConnects).ApneaIndex, 5);

            // a decimal point reads the same on a machine whose culture writes a decimal comma
            download = TestData.Import(TestData.Load("Classic.xml", "<V>8</V>", "<V>8.5</V>"), "de-DE");
            // Each <V>8</V> became 8.5. The pressure change at 10 was not touched and still reads
            // 10.
            Assert.Equal(new[] { 8.5F, 10F }, download.ShortTermSessions[1].EventLog.OfType<PressureChangeEvent>().Select(e => e.Pressure));

            // Adding Plus="1" to the download element, with nothing else changed, moves the source
            // to RealTime and the category to RSpan.
            XMLDeviceDataDownload plus = TestData.Import(TestData.Load("Classic.xml", "<ClassicComplianceDownload>", "<ClassicComplianceDownload Plus=\"1\">"));
            Assert.Equal(DeviceDataSource.RealTime, plus.DataSource);
            Assert.Equal(SourceCategories.RSpan, plus.DataSourceCategory);
        }

        [Fact]
        public void SynchronyDownloadImportsSessionsInSynchronyModes()
        {
            // string.Replace swaps every match, so the one pair for ClassicComplianceDownload>
            // renames both the opening and the closing tag. The trailing < after InteractionType 1
            // limits that swap to the exact value 1.
            XMLDeviceDataDownload download = TestData.Import(TestData.Load("Classic.xml",
                "<InteractionType>1<", "<InteractionType>4<",
                "ClassicComplianceDownload>", "SynchronyComplianceDownload>",
                "<TMT>2</TMT>", "<TMT>3</TMT>"));

            Assert.Equal(DeviceDataSource.Synchrony, download.DataSource);
            Assert.Equal(SourceCategories.Ventilator, download.DataSourceCategory);
            Assert.Equal(2, download.ShortTermSessions.Count);
            Assert.Equal(TherapyModes.Synchrony_Bpap, download.ShortTermSessions[0].TherapyMode);
            Assert.Equal(TherapyModes.Synchrony_Cpap, download.ShortTermSessions[1].TherapyMode);

            // The Synchrony summary keeps the hypopnea index of 0.25 that the classic session had.
            // Only its mode changes.
            SleepTrendSummary summary = TestData.Statistic<SleepTrendSummary>(download.ShortTermSessions[1]);
            Assert.Equal(TherapyModes.Synchrony_Cpap, summary.TherapyMode);
            Assert.Equal(0.25F, summary.HypopneaIndex);
        }
    }
}
