using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.Histogram;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// A therapy session: its start, duration and mode, its events, statistics,
    /// session values and alarms.
    /// </summary>
    public class TherapySession
    {
        private readonly List<DeviceEvent> eventLog = new List<DeviceEvent>();
        private readonly List<TherapyStatistic> statistics = new List<TherapyStatistic>();
        private readonly List<TherapyData> allSessionValues = new List<TherapyData>();
        private readonly List<Patient_Alarm>[] patientAlarms;

        public TherapySession(DateTime sessionStartTime)
        {
            this.SessionStartTime = sessionStartTime;
            // One list per Patient_AlarmsIndex member, each created here.
            // PatientAlarms[(int)index] is therefore never null for any member of that enum.
            this.patientAlarms = new List<Patient_Alarm>[Enum.GetValues(typeof(Patient_AlarmsIndex)).Length];
            for (int i = 0; i < this.patientAlarms.Length; i++)
            {
                this.patientAlarms[i] = new List<Patient_Alarm>();
            }
        }

        /// <summary>
        /// A session of a clinical panel, read with the given settings.
        /// </summary>
        public TherapySession(int sessionNumber, InteractionTypes interactionType, string clinicalPanelResource, IDictionary<string, TherapySetting> settings)
            : this(DateTime.MinValue)
        {
            // The start time stays DateTime.MinValue from the chained constructor. The settings
            // dictionary is held by reference, so later changes to it show here.
            this.SessionNumber = sessionNumber;
            this.Settings = settings;
        }

        /// <summary>The number of a clinical panel's session, in the order read</summary>
        public int SessionNumber { get; private set; }

        public DateTime SessionStartTime { get; private set; }

        public TimeSpan Duration { get; set; }

        public TherapyModes TherapyMode { get; set; }

        public DeviceDataSource DataSource { get; set; }

        public IDictionary<string, TherapySetting> Settings { get; private set; }

        /// <summary>Start of valid therapy, in seconds of the day</summary>
        public int StartValidTherapy { get; set; }

        /// <summary>Stop of valid therapy</summary>
        public int StopValidTherapy { get; set; }

        /// <summary>
        /// True for the CPAP modes (fixed or automatic pressure), false for the bi-level and ventilator modes.
        /// </summary>
        public bool IsSessionCPaPMode
        {
            get
            {
                // Any mode not listed gives false, including Unknown and Auto. Only Autotitrate
                // and the CPAP-named modes count.
                switch (this.TherapyMode)
                {
                    case TherapyModes.CPAP:
                    case TherapyModes.CPAPwithCFlex:
                    case TherapyModes.AutoCPAP:
                    case TherapyModes.AutoCPAPwithCFlex:
                    case TherapyModes.AutoCPAPwithAFlex:
                    case TherapyModes.Autotitrate:
                    case TherapyModes.Synchrony_Cpap:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>The session's own event list</summary>
        public IList<DeviceEvent> EventLog
        {
            // This is the live list. FixClassicAutoSession inserts into it directly, and AddEvent
            // appends in call order with no sorting.
            get { return this.eventLog; }
        }

        /// <summary>The summaries and histograms added to the session</summary>
        public IList<TherapyStatistic> Statistics
        {
            // A new read-only wrapper is made on each get. It views the live list, so later
            // AddStatistics calls show through it, but adding through it throws.
            get { return new ReadOnlyCollection<TherapyStatistic>(this.statistics); }
        }

        /// <summary>The session's pressure histogram, null until one is added</summary>
        public PressureHistogram PressureHistogram
        {
            // Returns the first histogram added. Later ones stay in Statistics but are not
            // returned here.
            get { return this.statistics.OfType<PressureHistogram>().FirstOrDefault(); }
        }

        public IList<TherapyData> AllSessionValues
        {
            get { return this.allSessionValues; }
        }

        /// <summary>A ready alarm list for each Patient_AlarmsIndex</summary>
        public List<Patient_Alarm>[] PatientAlarms
        {
            get { return this.patientAlarms; }
        }

        public void AddEvent(DeviceEvent deviceEvent)
        {
            this.eventLog.Add(deviceEvent);
        }

        public void AddStatistics(TherapyStatistic statistic)
        {
            this.statistics.Add(statistic);
        }
    }

    /// <summary>
    /// The therapy sessions of a download.
    /// </summary>
    public class TherapySessions : List<TherapySession>
    {
        /// <summary>
        /// The list holds sessions in the order added, alongside the interaction type they came
        /// from.
        /// </summary>
        public TherapySessions(InteractionTypes interactionType)
        {
            this.InteractionType = interactionType;
        }

        public InteractionTypes InteractionType { get; private set; }
    }

    /// <summary>
    /// The therapy data of a patient's device.
    /// </summary>
    public class PatientTherapyDeviceData
    {
        public TherapySessions Sessions { get; set; }
    }

    /// <summary>
    /// An alarm the device recorded.
    /// </summary>
    public class Patient_Alarm
    {
        public string AlarmCode { get; set; }

        public int Severity { get; set; }
    }
}
