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
    public class VentilatorImportTests
    {
        /// <summary>
        /// Checks a two-session ventilator import. It then checks edited copies: a VCEL or a CS
        /// without a mode, and a VCEL without an ET.
        /// </summary>
        [Fact]
        public void VentilatorDownloadImportsDurationBasedEventsAndMinuteVentilation()
        {
            XMLDeviceDataDownload download = TestData.Import(TestData.Load("Ventilator.xml"));

            Assert.Equal(DeviceDataSource.Ventilator, download.DataSource);
            Assert.Equal(SourceCategories.Ventilator, download.DataSourceCategory);
            Assert.Equal(2, download.ShortTermSessions.Count);
            TherapySession first = download.ShortTermSessions[0];
            Assert.Equal(new DateTime(2026, 1, 6, 0, 0, 0), first.SessionStartTime);
            Assert.Equal(TherapyModes.ST, first.TherapyMode);

            VentilatorTrendSummary trend = TestData.Statistic<VentilatorTrendSummary>(first);
            Assert.Equal(15F, trend.AvgBreathRate);
            Assert.Equal(2U, trend.ApneaCount);
            Assert.Equal(14F, trend.AvgIPAP);
            Assert.Equal(5F, trend.AvgEPAP);
            Assert.Equal(500F, trend.AvgExhaledTidal);
            // 7.5 matches 15 × 500 / 1000, the average breath rate times the average exhaled tidal
            // volume.
            Assert.Equal(7.5F, trend.MinuteVentilation);
            // Compared to 4 decimal places, since the float result need not be exactly 5.4.
            Assert.Equal(5.4F, TestData.Statistic<VentilatorTrendSummary>(download.ShortTermSessions[1]).MinuteVentilation, 4);

            // Start/End over the CS; in its range each pressure lasts until the next change of its kind,
            // a repeat of the same value is merged, and what lies outside the range is dropped
            Assert.Equal(new[] { StateChangeEventType.Start, StateChangeEventType.End }, first.EventLog.OfType<StateChangeEvent>().Select(e => e.Type));
            PressureChangeEvent[] pressures = first.EventLog.OfType<PressureChangeEvent>().ToArray();
            Assert.Equal(new[] { 14F, 5F, 16F }, pressures.Select(e => e.Pressure));
            Assert.Equal(new[] { TimeSpan.FromHours(2), TimeSpan.FromHours(6), TimeSpan.FromHours(4) }, pressures.Select(e => e.Duration));
            FlowEvent leak = first.EventLog.OfType<FlowEvent>().Single();
            Assert.Equal(20F, leak.Value);
            Assert.Equal(TimeSpan.FromHours(5), leak.Duration);
            // Six events: Start and End, three pressure changes and one leak, so nothing else from
            // the CS is kept.
            Assert.Equal(6, first.EventLog.Count);

            // a VCEL without a mode has no summary of its own; an apnea CE outlives the conversion;
            // a CS without a mode takes none from the CS before it
            download = TestData.Import(TestData.Load("Ventilator.xml", "<TMT>9</TMT><ABR>12</ABR>", "<ABR>12</ABR>",
                "<CE><CET>13</CET><ST>2026-01-05T23:00:00</ST>", "<CE><CET>18</CET><ST>2026-01-05T23:30:00</ST><ET></ET><V></V></CE><CE><CET>13</CET><ST>2026-01-05T23:00:00</ST>",
                "</VentComplianceDownload>", "<CS><CST>1</CST><ST>2026-01-06T23:00:00</ST><ET>2026-01-07T01:00:00</ET><TMT></TMT><CE><CET>7</CET><ST>2026-01-06T23:30:00</ST><ET></ET><V>12</V></CE></CS></VentComplianceDownload>"));
            Assert.Empty(download.ShortTermSessions[1].Statistics);
            // The added CS's CE 7, even with a value of 12, leaves no event either.
            Assert.Empty(download.ShortTermSessions[1].EventLog);
            // The empty CE 18 put in front of the CE 13 still leaves a single therapy event, the
            // obstructive apnea.
            Assert.Equal(TherapyEventType.ObstructiveApnea, download.ShortTermSessions[0].EventLog.OfType<TherapyEvent>().Single().Type);

            // a VCEL without an ET gives no session and costs none of the others
            Assert.Single(TestData.Import(TestData.Load("Ventilator.xml", "<ET>2026-01-07T05:00:00</ET>", "")).ShortTermSessions);
        }

        /// <summary>
        /// Checks a CDB12 import, where a CE 34 connect rather than the CS bounds which pressure
        /// changes are kept.
        /// </summary>
        [Fact]
        public void CDB12DownloadImportsTrend2AndEventsInsideConnectRanges()
        {
            XMLDeviceDataDownload download = TestData.Import(TestData.Load("CDB12.xml"));

            // CDB12 files import as Ventilator3.
            Assert.Equal(DeviceDataSource.Ventilator3, download.DataSource);
            TherapySession session = download.ShortTermSessions.Single();
            Assert.Equal(TherapyModes.ASV, session.TherapyMode);

            VentilatorTrendSummary2 trend = TestData.Statistic<VentilatorTrendSummary2>(session);
            Assert.Equal(14F, trend.AvgBreathRate);
            Assert.Equal(18F, trend.AvgPeakIPAP);
            Assert.Equal(10F, trend.MinIPAPSetting);
            Assert.Equal(20F, trend.MaxIPAPSetting);
            Assert.Equal(5F, trend.PctNightInPeriodicBreathing);
            Assert.Equal(7F, trend.PctNightInCSR);
            Assert.Equal(TimeSpan.FromMinutes(6), trend.MinutesLargeLeak);
            Assert.Equal(4U, trend.CSR);

            // with connects the CE 34 connect is the range: the change at 04:00 lies outside it
            Assert.Equal(new[] { StateChangeEventType.Start, StateChangeEventType.PatientConnect }, session.EventLog.OfType<StateChangeEvent>().Select(e => e.Type));
            PressureChangeEvent[] pressures = session.EventLog.OfType<PressureChangeEvent>().ToArray();
            Assert.Equal(new[] { 15F, 17F }, pressures.Select(e => e.Pressure));
            Assert.Equal(new[] { TimeSpan.FromHours(2), TimeSpan.FromHours(2.5) }, pressures.Select(e => e.Duration));

            // a C12CEL without a mode gets no summary
            Assert.Empty(TestData.Import(TestData.Load("CDB12.xml", "<TMT>21</TMT><ABR>", "<ABR>")).ShortTermSessions.Single().Statistics);

            // a C12CEL without an ET gives no session and costs none of the others
            Assert.Single(TestData.Import(TestData.Load("CDB12.xml", "<C12CEL>", "<C12CEL><ST>2026-01-07T22:00:00</ST><TMT>21</TMT></C12CEL><C12CEL>")).ShortTermSessions);
        }
    }
}
