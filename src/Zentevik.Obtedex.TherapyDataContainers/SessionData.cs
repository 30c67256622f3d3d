using System;
using System.Collections.Generic;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>
    /// Names of the clinical panel resources.
    /// </summary>
    public static class DeviceConstants
    {
        public const string ClinicalPanelSleepTherapyResource = "ClinicalPanelSleepTherapy";
    }

    /// <summary>
    /// A named set of device settings (setting name to value) of a clinical panel.
    /// </summary>
    public class TherapySetting
    {
        private readonly IDictionary<string, string> values = new Dictionary<string, string>();

        public TherapySetting(string resource, string name)
        {
            this.Resource = resource;
            this.Name = name;
        }

        public string Resource { get; private set; }

        public string Name { get; private set; }

        /// <summary>The settings of the set, by name</summary>
        public IDictionary<string, string> Values
        {
            get { return this.values; }
        }

        /// <summary>
        /// Sets a setting of the set; a later value of the same name replaces the earlier one.
        /// </summary>
        public void Add(string name, string value)
        {
            this.values[name] = value;
        }
    }

    /// <summary>
    /// A therapy data value of a session.
    /// </summary>
    public class TherapyData
    {
        public TherapyData(TherapyDataTypes dataType, int value)
        {
            this.DataType = dataType;
            this.Value = value;
        }

        public TherapyDataTypes DataType { get; private set; }

        public int Value { get; private set; }

        public DateTime SessionDate { get; set; }
    }

    /// <summary>
    /// When a session of a clinical panel ran: the configuration time (UTC) is its end.
    /// </summary>
    public class SessionInfo
    {
        public SessionInfo(SessionTypes sessionType, string resource, TimeSpan configurationTime, double tzBias)
        {
            this.SessionType = sessionType;
            this.Resource = resource;
            this.SessionEndDate = Utility.ToUTCTime(new DateTime(configurationTime.Ticks), tzBias);
            this.SessionStartDate = this.SessionEndDate;
        }

        public SessionTypes SessionType { get; private set; }

        public string Resource { get; private set; }

        public DateTime SessionStartDate { get; set; }

        public DateTime SessionEndDate { get; set; }

        /// <summary>Therapy length in seconds</summary>
        public int TherapyLength { get; set; }
    }

    /// <summary>
    /// A session: its info, its therapy session and its settings.
    /// </summary>
    public class Session
    {
        public Session(SessionInfo info, TherapySession therapySession, IDictionary<string, TherapySetting> settings)
        {
            this.Info = info;
            this.TherapySession = therapySession;
            this.Settings = settings;
        }

        public SessionInfo Info { get; private set; }

        public TherapySession TherapySession { get; private set; }

        public IDictionary<string, TherapySetting> Settings { get; private set; }
    }
}
