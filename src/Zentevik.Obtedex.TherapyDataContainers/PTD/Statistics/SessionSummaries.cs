using System;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary
{
    /// <summary>
    /// A summary of a session's trend values in the therapy mode it was computed for.
    /// </summary>
    public abstract class TrendSummary : TherapyStatistic
    {
        protected TrendSummary(TherapyModes therapyMode)
        {
            this.TherapyMode = therapyMode;
        }

        public TherapyModes TherapyMode { get; private set; }
    }

    /// <summary>
    /// The REMstar Auto trend record (RSALTT) of a session; the indices are events per hour.
    /// </summary>
    public class SmartAutoTrendSummary : TrendSummary
    {
        public SmartAutoTrendSummary(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        public float NinetyPctLeak { get; set; }

        public float MaxTitratedCPAP { get; set; }

        public float MinTitratedCPAP { get; set; }

        public float AvgPressure { get; set; }

        public float NinetyPctPressure { get; set; }

        public float MaxLeak { get; set; }

        public float AvgLeak { get; set; }

        public uint NRAHIndex { get; set; }

        public uint ApneaIndex { get; set; }

        public uint HypopneaIndex { get; set; }

        public uint FlowLimitationIndex { get; set; }

        public uint SevereSnoringIndex { get; set; }

        public uint VariableBreathingIndex { get; set; }

        public TimeSpan SecondsApnea { get; set; }

        public TimeSpan MinutesLargeLeak { get; set; }

        public float OverallMinPressureSetting { get; set; }

        public float OverallMaxPressureSetting { get; set; }
    }

    /// <summary>
    /// The sleep trend summary of a session (STEL record, or computed from the session's events);
    /// the indices are events per hour.
    /// </summary>
    public class SleepTrendSummary : TrendSummary
    {
        public float ninetyPctEPAP;

        public float ninetyPctIPAP;

        public SleepTrendSummary(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        public TimeSpan MinutesVarBreathing { get; set; }

        public TimeSpan MinutesLargeLeak { get; set; }

        public float NRAHIndex { get; set; }

        public float FlowLimitationIndex { get; set; }

        public float SevereSnoringIndex { get; set; }

        public float HypopneaIndex { get; set; }

        public float ApneaIndex { get; set; }

        public float NinetyPctLeak { get; set; }

        public float AvgLeak { get; set; }

        public float MaxLeak { get; set; }

        public TimeSpan SecondsApnea { get; set; }

        public float LastCPAPpressure { get; set; }

        public float LastEPAPpressure { get; set; }

        public float LastIPAPpressure { get; set; }

        public float MaxTitratedEPAP { get; set; }

        public float MaxTitratedIPAP { get; set; }

        public float MaxTitratedCPAP { get; set; }

        public float MinTitratedCPAP { get; set; }

        public float AveragePressure { get; set; }

        public float NinetyPctPressure { get; set; }

        public float OverallMinAPAPsetting { get; set; }

        public float OverallMaxAPAPsetting { get; set; }

        public float MinEPAPSetting { get; set; }

        public float MaxIPAPSetting { get; set; }
    }

    /// <summary>
    /// The sleep trend summary of a session from an STEL2 record: the settings in force too.
    /// </summary>
    public class SleepTrendSummary2 : SleepTrendSummary
    {
        public SleepTrendSummary2(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        public uint HumidifierSetting { get; set; }

        public float FlexSetting { get; set; }

        public uint RampActivation { get; set; }

        public float CPAPSetting { get; set; }

        public float EPAPSetting { get; set; }

        public float IPAPSetting { get; set; }

        public float MinAPAPSetting { get; set; }

        public float MaxAPAPSetting { get; set; }
    }

    /// <summary>
    /// The ventilator trend record (VCEL) of a session.
    /// </summary>
    public class VentilatorTrendSummary : TrendSummary
    {
        public VentilatorTrendSummary(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        public float AvgBreathRate { get; set; }

        public float AvgTrigBreath { get; set; }

        public uint ApneaCount { get; set; }

        public float AvgIPAP { get; set; }

        public float AvgEPAP { get; set; }

        public float AvgPeakInsFlow { get; set; }

        public float AvgLeak { get; set; }

        public float AvgTiTotal { get; set; }

        /// <summary>Average exhaled tidal volume in mL</summary>
        public float AvgExhaledTidal { get; set; }

        /// <summary>Minute ventilation in L/min</summary>
        public float MinuteVentilation { get; set; }
    }

    /// <summary>
    /// The CDB12 trend record (C12CEL) of a session.
    /// </summary>
    public class VentilatorTrendSummary2 : VentilatorTrendSummary
    {
        public VentilatorTrendSummary2(TherapyModes therapyMode)
            : base(therapyMode)
        {
        }

        public float AvgPeakIPAP { get; set; }

        public float MinIPAPSetting { get; set; }

        public float MaxIPAPSetting { get; set; }

        public float PctNightInPeriodicBreathing { get; set; }

        public float PctNightInCSR { get; set; }

        public float MaxLeak { get; set; }

        public float NinetyPctLeak { get; set; }

        public TimeSpan MinutesLargeLeak { get; set; }

        public float ApneaIndex { get; set; }

        public float HypopneaIndex { get; set; }

        public uint CSR { get; set; }
    }
}
