namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// The category of a device event.
    /// </summary>
    public enum DeviceEventCategory
    {
        /// <summary>
        /// Tells which event class an entry is. FixClassicAutoSession casts Setting entries to
        /// SettingsChangeEvent and PressureChange entries to PressureChangeEvent on this value
        /// alone.
        /// </summary>
        StateChange,
        PressureChange,
        Setting,
        Flow,
        Therapy,
        IPAPMinMax
    }

    /// <summary>
    /// State changes of a session.
    /// </summary>
    public enum StateChangeEventType
    {
        Off,
        On,
        Start,
        End,
        BlowerOn,
        BlowerOff,
        PatientDisconnect,
        PatientReconnect,
        RampStartEvent,
        RampCompleteEvent,
        ClassicSessionConnect,
        ClassicSessionDisconnect,
        TurnOnRemstarAutoCompliance,
        TurnOffRemstarAutoCompliance,

        // a patient connect (compliance event 34) marks a compliance range, as End does
        PatientConnect = End
    }

    /// <summary>
    /// Pressure changes of a session.
    /// </summary>
    public enum PressureChangeEventType
    {
        CPAPPressureChange,
        IPAPPressureChange,
        EPAPPressureChange,
        Treatment
    }

    /// <summary>
    /// Setting changes of a session.
    /// </summary>
    public enum SettingsChangeEventType
    {
        /// <summary>
        /// FixClassicAutoSession places its Treatment pressure event right after the first New
        /// setting of an Auto session.
        /// </summary>
        New,
        CPAPSetting,
        EPAPSetting,
        IPAPSetting,
        MinimumPressureSetting,
        MaximumPressureSetting,
        MinimumEPAPSetting,
        MaximumEPAPSetting,
        MinimumIPAPSetting,
        MaximumIPAPSetting,
        MinimumPressureSupportSetting,
        MaximumPressureSupportSetting,
        FlexComfortSetting,
        HumidificationSetting,
        BreathRateSetting
    }

    /// <summary>
    /// Respiratory events and alarms of a session.
    /// </summary>
    public enum TherapyEventType
    {
        ObstructiveApnea,
        Hypopnea,
        NonRespondingApneaHypopnea,
        FlowLimitation,
        ElevatedPeriodicBreathing,
        PeriodicBreathing,
        CSRActive,
        LargeLeak,
        Snore,
        MildSnore,
        ModerateSnore,
        PatientDisconnectAlarm,
        HighPressureSetPointReachedAlarm,
        LowPressureSetPointReachedAlarm,
        LowMinuteVentAlarm,
        ExhalationPortAlarm,
        ApneaAlarm,
        LowPSAlarm,
        LowTidalVolumeAlarm,
        LowRespiratoryRateAlarm,
        HighRespiratoryRateAlarm
    }

    /// <summary>
    /// Flow and breathing values of a session.
    /// </summary>
    public enum FlowEventType
    {
        Leak,
        AverageBreathRate,
        PercentPatientTriggeredBreaths,
        AveragePeakInspiratoryFlow,
        AverageMinuteVent,
        AverageTidalVolume,
        PercentTiTot,
        ApneaCount,
        MaxAttainedIPAP
    }

    /// <summary>
    /// The alarm lists of a session, by index into TherapySession.PatientAlarms.
    /// </summary>
    public enum Patient_AlarmsIndex
    {
        /// <summary>
        /// TherapySession makes one alarm list per member and indexes the array by these values.
        /// Members must stay 0, 1, 2 and on, with no gaps or explicit numbers.
        /// </summary>
        PressureValveMalfunction,
        AutoReleaseTilt,
        SetupAlarm,
        LowMinuteVentilation,
        Hyperventilation,
        HighLeak,
        LowBattery,
        ApneaAlarm,
        ReservedInternalTest,
        DeviceAlarms,
        ForcedRestartEvents,
        ElectricalTestFailures,
        SensorParameterFailures,
        SafetyCheckFailures
    }
}
