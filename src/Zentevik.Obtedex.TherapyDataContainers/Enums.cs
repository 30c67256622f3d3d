namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>
    /// Therapy modes of a session.
    /// </summary>
    public enum TherapyModes
    {
        /// <summary>No mode: a new session's mode</summary>
        Unknown = 0,
        /// <summary>
        /// Members after Unknown take 1, 2, 3 and so on in declaration order. Inserting or moving a
        /// mode renumbers every later one, so new modes go at the end.
        /// </summary>
        CPAP,
        CPAPwithCFlex,
        AutoCPAP,
        AutoCPAPwithCFlex,
        AutoCPAPwithAFlex,
        Auto,
        Autotitrate,
        BiLevel,
        BiLevelwithBiFlex,
        AutoBiLevel,
        AutoBiLevelwithBiFlex,
        S,
        SwithBiFlex,
        SwithAVAPS,
        ST,
        STwithBiFlex,
        STwithAVAPS,
        T,
        TwithBiFlex,
        TwithAVAPS,
        PC,
        PCwithBiFlex,
        PCwithAVAPS,
        ASV,
        Synchrony_Cpap,
        Synchrony_Bpap
    }

    /// <summary>
    /// Interaction types of an import.
    /// </summary>
    public enum InteractionTypes
    {
        Unknown = 0,
        NotApplicable,
        ClassicComplianceDownload,
        FOSQ,
        SynchronyComplianceDownload,
        MedicalHistoryInteraction,
        DevicePrescriptionInteraction,
        REMstarAutoComplianceDownload,
        MaskPrescription,
        HumidifierPrescription,
        FilterReplacement,
        TubingReplacement,
        OtherAccessoryPrescription,
        ModemInitialization,
        RemoteModemSettings,
        ModemCall,
        ModemExceptionCall,
        ModemDeactivation,
        ModemComplianceDownload,
        PrescriptionDeliverySuccess,
        PrescriptionDeliveryFailure,
        NOMAADSetup,
        NOMAADStudy,
        PatientContact,
        ModemOximetryDownload,
        VentilatorTherapyDownload,
        SleepTherapyComplianceDownload,
        CPRSOrder,
        IssueEquipment,
        ReplaceEquipment,
        PrescriptionSettingsChangeInteraction,
        VentilatorTherapyDownload2,
        PhoneInCompliance,
        SleepTherapyComplianceDownload2,
        SleepTherapyComplianceDownload3,
        CDB12ComplianceDownload,
        BIPAPautoSV,
        ProvidentHelper,

        // the download types that fill all histogram counters, under their histogram names
        VPAP = REMstarAutoComplianceDownload,
        BIPAPautoSVAdvanced = SleepTherapyComplianceDownload,
        BIPAPST = SleepTherapyComplianceDownload2,
        BIPAPSTAVAPS = SleepTherapyComplianceDownload3
    }

    /// <summary>
    /// Categories of the device a download comes from.
    /// </summary>
    public enum SourceCategories
    {
        /// <summary>
        /// REMStar is 0, so a field left at its default reads as REMStar, not Unknown. Unknown is
        /// pinned at 255, so new categories can go before it without moving it.
        /// </summary>
        REMStar,
        RSpan,
        StandardRAD,
        Ventilator,
        Unknown = 255
    }

    /// <summary>
    /// Sources of the device data.
    /// </summary>
    public enum DeviceDataSource
    {
        /// <summary>
        /// Encore is 0 and so is the default of an unset field. Unknown stays 255 whatever is added
        /// above it.
        /// </summary>
        Encore,
        RealTime,
        REMstarAuto,
        SleepTherapy,
        SleepTherapy2,
        SleepTherapy3,
        Synchrony,
        Ventilator,
        Ventilator2,
        Ventilator3,
        Unknown = 255
    }

    /// <summary>
    /// Types of session.
    /// </summary>
    public enum SessionTypes
    {
        Compliance
    }

    /// <summary>
    /// Types of the therapy data values of a session.
    /// </summary>
    public enum TherapyDataTypes
    {
        TherapyHoursUsage,
        TherapyTotalSeconds,
        BlowerTimeUsage,
        BlowerTotalSeconds,
        CyclesCount,
        ComplianceSetTime
    }
}
