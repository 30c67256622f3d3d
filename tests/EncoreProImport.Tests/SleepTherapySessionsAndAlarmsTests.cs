/*
 * Calls two parsers directly on small XML files instead of going through the factory.
 * ParseSleepTherapySessions adds sessions to a DeviceData built by NewDownload. ParsePatientAlarms
 * fills the alarm lists of one TherapySession. Both tests read the results from the objects they
 * passed in.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

namespace EncoreProImport.Tests
{
    public class SleepTherapySessionsAndAlarmsTests
    {
        private static DeviceData NewDownload()
        {
            // Each call gives a fresh DeviceData of the EncorePro15 version with the sleep-therapy
            // interaction type, so the two tests share nothing.
            return new DeviceData(DeviceDataFactory.ImportVersions.EncorePro15, InteractionTypes.SleepTherapyComplianceDownload, 0);
        }

        [Fact]
        public void ParseSleepTherapySessionsAddsASessionPerSleepTherapyData()
        {
            DeviceData download = NewDownload();
            TherapySetting deviceSetting = new TherapySetting("Device", "General");
            IDictionary<string, TherapySetting> settings = new Dictionary<string, TherapySetting> { { "General", deviceSetting } };
            System.Xml.XmlNode node = TestData.Load("SleepTherapySessions.xml").DocumentElement;

            // The same node is passed to the constructor and to the parse call. Sessions are added
            // to download, and settings is only read.
            new SleepTherapyAndSynchronyAssignBase(node, download, 0).ParseSleepTherapySessions(node, settings);

            Assert.Equal(2, download.ShortTermSessions.Count);
            TherapySession first = download.ShortTermSessions[0];
            TherapySession second = download.ShortTermSessions[1];
            Assert.Equal(new[] { 0, 1 }, download.ShortTermSessions.Select(s => s.SessionNumber));
            // each session has the device's settings and its own comfort settings; the device's stay as they were
            Assert.Same(deviceSetting, second.Settings["General"]);
            Assert.Equal("3", first.Settings["SleepComfortFeaturesSettings"].Values["HumidifierSetting"]);
            Assert.Equal("4", second.Settings["SleepComfortFeaturesSettings"].Values["HumidifierSetting"]);
            // The dictionary passed in still holds only General, so the comfort settings were
            // added to each session and not to this dictionary.
            Assert.Single(settings);
            Assert.Equal(DeviceDataSource.SleepTherapy, first.DataSource);
            Assert.Equal(7, first.StopValidTherapy);
            Assert.Equal(
                new[] { TherapyDataTypes.TherapyHoursUsage, TherapyDataTypes.TherapyTotalSeconds, TherapyDataTypes.BlowerTimeUsage, TherapyDataTypes.BlowerTotalSeconds, TherapyDataTypes.CyclesCount, TherapyDataTypes.ComplianceSetTime },
                first.AllSessionValues.Select(v => v.DataType));
            // The seconds match the hours: 7 h is 25200 s and 8 h is 28800 s, so therapy and
            // blower time agree in both forms.
            Assert.Equal(new[] { 7, 25200, 8, 28800, 2, 4 }, first.AllSessionValues.Select(v => v.Value));
            Assert.Equal(new System.DateTime(2026, 1, 6), first.AllSessionValues[4].SessionDate);
            // The second session's therapy seconds, 21600, come to 6 hours.
            Assert.Equal(21600, second.AllSessionValues[1].Value);
        }

        [Fact]
        public void ParsePatientAlarmsAddsOneAlarmPerCountedAlarm()
        {
            System.Xml.XmlNode node = TestData.Load("Alarms.xml").DocumentElement;
            TherapySession session = new TherapySession(System.DateTime.MinValue);

            // PatientAlarms is indexed by Patient_AlarmsIndex cast to int, with one list for each
            // alarm kind.
            new PatientAlarmParser(node, NewDownload(), 0).ParsePatientAlarms(node, session);

            Patient_Alarm highLeak = Assert.Single(session.PatientAlarms[(int)Patient_AlarmsIndex.HighLeak]);
            Assert.Equal(3, highLeak.Severity);
            Assert.Equal("MotorFault", Assert.Single(session.PatientAlarms[(int)Patient_AlarmsIndex.DeviceAlarms]).AlarmCode);
            Assert.Equal("54113", Assert.Single(session.PatientAlarms[(int)Patient_AlarmsIndex.ForcedRestartEvents]).AlarmCode);
            Assert.Empty(session.PatientAlarms[(int)Patient_AlarmsIndex.LowBattery]);
            Assert.Empty(session.PatientAlarms[(int)Patient_AlarmsIndex.SafetyCheckFailures]);
            // Three alarms in all, so only the three lists checked above have an entry.
            Assert.Equal(3, session.PatientAlarms.Sum(list => list.Count));
        }
    }
}
