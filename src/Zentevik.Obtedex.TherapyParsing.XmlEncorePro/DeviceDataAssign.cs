using System;
using Zentevik.Obtedex.TherapyDataContainers;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Encore.Utilities;
using System.Xml;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    #region Class - DeviceDataAssign

    /// <summary>
    /// Base class for parsing device data xml content. 
    /// </summary>
    public abstract class DeviceDataAssign : TherapyDataAssignBase
    {
        #region Constants

        /// <summary>
        /// Encore Pro Therapy Modes enum
        /// </summary>
        public enum EPTherapyModeTypes
        {
            /// <summary>
            /// CPAP
            /// </summary>
            CPAP = 1,
            /// <summary>
            /// CPAPwithCFlex
            /// </summary>
            CPAPwithCFlex = 2,
            /// <summary>
            /// BiLevel
            /// </summary>
            BiLevel = 3,
            /// <summary>
            /// BiLevelwithBiFlex
            /// </summary>
            BiLevelwithBiFlex = 4,
            /// <summary>
            /// AutoCPAP
            /// </summary>
            AutoCPAP = 5,
            /// <summary>
            /// AutoCPAPwithCFlex
            /// </summary>
            AutoCPAPwithCFlex = 6,
            /// <summary>
            /// S
            /// </summary>
            S = 7,
            /// <summary>
            /// SwithBiFlex
            /// </summary>
            SwithBiFlex = 8,
            /// <summary>
            /// ST
            /// </summary>
            ST = 9,
            /// <summary>
            /// T
            /// </summary>
            T = 10,
            /// <summary>
            /// PC
            /// </summary>
            PC = 11,
            /// <summary>
            /// STwithBiFlex
            /// </summary>
            STwithBiFlex = 12,
            /// <summary>
            /// AutoBiLevel
            /// </summary>
            AutoBiLevel = 13,
            /// <summary>
            /// AutoBiLevelwithBiFlex
            /// </summary>
            AutoBiLevelwithBiFlex = 14,
            /// <summary>
            /// TwithBiFlex
            /// </summary>
            TwithBiFlex = 15,
            /// <summary>
            /// PCwithBiFlex
            /// </summary>
            PCwithBiFlex = 16,
            /// <summary>
            /// SwithAVAPS
            /// </summary>
            SwithAVAPS = 17,
            /// <summary>
            /// STwithAVAPS
            /// </summary>
            STwithAVAPS = 18,
            /// <summary>
            /// TwithAVAPS
            /// </summary>
            TwithAVAPS = 19,
            /// <summary>
            /// PCwithAVAPS
            /// </summary>
            PCwithAVAPS = 20,
            /// <summary>
            /// ASV
            /// </summary>
            ASV = 21,
            /// <summary>
            /// AutoCPAPwithAFlex
            /// </summary>
            AutoCPAPwithAFlex = 24
        }

        /// <summary>
        /// Encore Pro Compliance Events
        /// </summary>
        public enum EPComplianceEventTypes
        {
            /// <summary>CPAP Pressure change event</summary>
            CPAPPressureChange = 1,
            /// <summary>Ramp start event</summary>
            RampStartEvent = 2,
            /// <summary>Ramp complete event</summary>
            RampCompleteEvent = 3,
            /// <summary>Auto mode minimum pressure change event</summary>
            MinApapPressureChange = 4,
            /// <summary>Auto mode maximum pressure change event</summary>
            MaxApapPressureChange = 5,
            /// <summary>APAP pressure change event</summary>
            ApapPressureChange = 6,
            /// <summary>IPAP pressure change event</summary>
            IpapPressureChange = 7,
            /// <summary>EPAP pressure change event</summary>
            EpapPressureChange = 8,
            /// <summary>Blower on event/screen off event</summary>
            BlowerOn = 9,
            /// <summary>Blower off or compliance session end event</summary>
            BlowerOff = 10,
            /// <summary>Device therapy stop event</summary>
            PatientDisconnect = 11,
            /// <summary>Patient reconnect event</summary>
            PatientReconnect = 12,
            /// <summary>Leak change event</summary>
            LeakChange = 13,
            /// <summary>Snore rate change event</summary>
            SnoreChange = 14,
            /// <summary>Variable breathing event</summary>
            VariableBreathing = 15,
            /// <summary>Flow limitation event</summary>
            FlowLimitation = 16,
            /// <summary>Hypopnea event</summary>
            Hypopnea = 17,
            /// <summary>Obstructive apnea event</summary>
            ObstructiveApnea = 18,
            /// <summary>NRAH event</summary>
            NRAH = 19,
            /// <summary>Large leak event</summary>
            LargeLeak = 20,
            /// <summary>Mild snore event</summary>
            MildSnore = 21,
            /// <summary>Moderate snore event</summary>
            ModerateSnore = 22,
            /// <summary>Severe snore event</summary>
            SevereSnore = 23,
            /// <summary>Minimum APAP set value event</summary>
            MinAPAPSetting = 24,
            /// <summary>Maximum APAP set value event</summary>
            MaxAPAPSetting = 25,
            /// <summary>Flex / Comfort setting change event</summary>
            FlexComfortSettingChange = 26,
            /// <summary>Humidifier setting change event</summary>
            HumidifierSettingChange = 27,
            /// <summary>Minimum EPAP set value evenet</summary>
            MinEPAPSetting = 28,
            /// <summary>Maximum EPAP set value event</summary>
            MaxEPAPSetting = 29,
            /// <summary>Maximum IPAP set value event</summary>
            MaxIPAPSetting = 30,
            /// <summary>Minimum pressure support set value event</summary>
            MinPSSetting = 31,
            /// <summary>Maximum pressure support set value event</summary>
            MaxPSSetting = 32,
            /// <summary>Minimum IPAP set value event</summary>
            MinIPAPSetting = 33,
            /// <summary>Patient connect event</summary>
            PatientConnect = 34,
            /// <summary>Breath rate setting change event</summary>
            BreathRateSetting = 35,
            /// <summary>Average breath rate event</summary>
            AverageBreathRate = 101,
            /// <summary>Percent patient-triggered breaths event</summary>
            PercentPatientTriggeredBreaths = 102,
            /// <summary>Average peak inspiratory flow event</summary>
            AveragePeakInspiratoryFlow = 103,
            /// <summary>Average minute ventilation event</summary>
            AverageMinuteVent = 104,
            /// <summary>Average tidal volume event</summary>
            AverageTidalVolume = 105,
            /// <summary>Percent of TI/TOT event</summary>
            PercentTiTot = 106,
            /// <summary>Patient disconnect alarm event</summary>
            PatientDisconnectAlarm = 107,
            /// <summary>High pressure out alarm event</summary>
            HighPressureOutAlarm = 108,
            /// <summary>Low pressure out alarm event</summary>
            LowPressureOutAlarm = 109,
            /// <summary>Low minute ventilation alarm event</summary>
            LowMinuteVentAlarm = 110,
            /// <summary>Exhalation port alarm event</summary>
            ExhalationPortAlarm = 111,
            /// <summary>Apnea alarm event</summary>
            ApneaAlarm = 112,
            /// <summary>Low pressure support alarm event</summary>
            LowPressureSupportAlarm = 113,
            /// <summary>Low tidal volume event</summary>
            LowTidalVolumeAlarm = 114,
            /// <summary>Apnea count event</summary>
            ApneaCount = 115,
            /// <summary>Low respiratory rate alarm event</summary>
            LowRespiratoryRateAlarm = 116,
            /// <summary>High respiratory rate alarm event</summary>
            HighRespiratoryRateAlarm = 117,
            /// <summary>Max attained IPAP event</summary>
            MaxAttainedIPAP = 118,
            /// <summary>Periodic breathing event</summary>
            PeriodicBreathing = 119,
            /// <summary>CSR active event</summary>
            CSRActive = 120,
            /// <summary>CPAP set value event</summary>
            CPAPSetting = 1000,
            /// <summary>APAP set value event</summary>
            APAPSetting = 1001,
            /// <summary>IPAP set value event</summary>
            IPAPSetting	= 1002,
            /// <summary>EPAP set value event</summary>
            EPAPSetting = 1003
        }

        /// <summary>
        /// Encore Pro Compliance Therapy Session Types
        /// </summary>
        public enum EPComplianceSessionTypes
        {
            /// <summary>Represents a Classic traditional session</summary>
            ClassicSession = 1,
            /// <summary>Represents a REM Star Auto profile</summary>
            RemstarAutoProfile = 2,
            /// <summary>Represents a SleepLink compliance session</summary>
            SleepLinkCompliance = 3,
            /// <summary>Represents a Sleep Therapy Profile</summary>
            SleepTherapyProfile = 4,
            /// <summary>Represents a Classic with Connects</summary>
            ClassicWithConnects = 5
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">XmlNode</param>
        /// <param name="xmlDeviceDataDownload">A reference to the XmlDeviceDataDownload</param>
        /// <param name="tzOffset">The timezone offset</param>
        public DeviceDataAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset) : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
            //nothing to do
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// To get PTD therapy mode type based on corresponding Encore Pro mode type
        /// </summary>
        /// <param name="epTherapyModeType">The Encore Pro therapy mode type</param>
        /// <returns>The therapy device mode</returns>
        protected static TherapyModes GetTherapyDeviceMode(EPTherapyModeTypes epTherapyModeType)
        {
            // Each member is mapped by name rather than cast, so the numbering of TherapyModes
            // need not match. Unknown is the sentinel for "no case matched". Casting an int to
            // EPTherapyModeTypes does no range check, so codes such as 22, 23 or anything above 24
            // reach the throw below.
            TherapyModes mode = TherapyModes.Unknown;

            switch (epTherapyModeType)
            {
                case EPTherapyModeTypes.CPAP:
                    mode = TherapyModes.CPAP;
                    break;

                case EPTherapyModeTypes.CPAPwithCFlex:
                    mode = TherapyModes.CPAPwithCFlex;
                    break;

                case EPTherapyModeTypes.S:
                    mode = TherapyModes.S;
                    break;

                case EPTherapyModeTypes.BiLevel:
                    mode = TherapyModes.BiLevel;
                    break;

                case EPTherapyModeTypes.SwithBiFlex:
                    mode = TherapyModes.SwithBiFlex;
                    break;

                case EPTherapyModeTypes.BiLevelwithBiFlex:
                    mode = TherapyModes.BiLevelwithBiFlex;
                    break;

                case EPTherapyModeTypes.AutoCPAP:
                    mode = TherapyModes.AutoCPAP;
                    break;

                case EPTherapyModeTypes.AutoCPAPwithCFlex:
                    mode = TherapyModes.AutoCPAPwithCFlex;
                    break;

                case EPTherapyModeTypes.AutoBiLevel:
                    mode = TherapyModes.AutoBiLevel;
                    break;

                case EPTherapyModeTypes.AutoBiLevelwithBiFlex:
                    mode = TherapyModes.AutoBiLevelwithBiFlex;
                    break;

                case EPTherapyModeTypes.ST:
                    mode = TherapyModes.ST;
                    break;

                case EPTherapyModeTypes.PC:
                    mode = TherapyModes.PC;
                    break;

                case EPTherapyModeTypes.PCwithBiFlex:
                    mode = TherapyModes.PCwithBiFlex;
                    break;

                case EPTherapyModeTypes.PCwithAVAPS:
                    mode = TherapyModes.PCwithAVAPS;
                    break;

                case EPTherapyModeTypes.STwithAVAPS:
                    mode = TherapyModes.STwithAVAPS;
                    break;

                case EPTherapyModeTypes.STwithBiFlex:
                    mode = TherapyModes.STwithBiFlex;
                    break;

                case EPTherapyModeTypes.SwithAVAPS:
                    mode = TherapyModes.SwithAVAPS;
                    break;

                case EPTherapyModeTypes.T:
                    mode = TherapyModes.T;
                    break;

                case EPTherapyModeTypes.TwithAVAPS:
                    mode = TherapyModes.TwithAVAPS;
                    break;

                case EPTherapyModeTypes.TwithBiFlex:
                    mode = TherapyModes.TwithBiFlex;
                    break;

                case EPTherapyModeTypes.AutoCPAPwithAFlex:
                    mode = TherapyModes.AutoCPAPwithAFlex;
                    break;

                case EPTherapyModeTypes.ASV:
                    mode = TherapyModes.ASV;
                    break;
            }

            // An unmapped mode fails the whole import as a malformed file. No session is built
            // with an Unknown mode.
            if (mode == TherapyModes.Unknown)
            {
                throw new XMLImportException("Therapy mode is not supported.", XMLImportException.ErrorCodes.XMLFileMalformed);
            }

            return mode;
        }

        /// <summary>
        /// Clone all ordered therapy sessions
        /// </summary>
        /// <param name="therapySession">The therapy session</param>
        /// <param name="therapySessions">The therapy sessions where this therapy session will reside</param>
        protected static void BuildOrderedTherapySessions(TherapySession therapySession, IList<TherapySession> therapySessions)
        {
            // Inserts one session into a list kept in ascending SessionStartTime order. The
            // session object itself is inserted, not a copy. The list must already be sorted,
            // because the scan stops at the first adjacent pair that brackets the new start. With
            // an empty list the loop body never runs and nothing is inserted.
            int j = 0;
            bool foundPlacement = false;
            
            //will be used to store the therapySessions to check the placement 
            TherapySession tempObj = null;
            TherapySession nextTempObj;

           
            // The flag ends the loop right after the first Insert. Without it, the scan would go
            // on over the grown list and could insert the same session again.
            for (j = 0; j < therapySessions.Count && !foundPlacement; j++)
            {
                tempObj = therapySessions[j];

                //first index
                if (j == 0)
                {
                    //if first value is less than the value at index 0, the first index must be the lowest date value.  
                    if (therapySession.SessionStartTime < tempObj.SessionStartTime)
                    {
                        therapySessions.Insert(j, therapySession);
                        foundPlacement = true;
                    }
                    else 
                    {
                        //currently 1st and 2nd item
                        if (therapySessions.Count == 1)
                        {
                            therapySessions.Insert(j + 1, therapySession);
                            foundPlacement = true;
                        }
                        else 
                        {
                            //first and second item 
                            nextTempObj = therapySessions[j + 1];
                            // Half-open range [current, next). A start equal to the next element's
                            // start is decided at a later index.
                            if (therapySession.SessionStartTime >= tempObj.SessionStartTime && therapySession.SessionStartTime < nextTempObj.SessionStartTime)
                            {
                                therapySessions.Insert(j + 1, therapySession);
                                foundPlacement = true;
                            }
                        }
                    }
                }
                //last index
                else if (j == therapySessions.Count - 1)
                {
                    //if the value is greater than the value at the last index, it goes to the end.  
                    if (therapySession.SessionStartTime > tempObj.SessionStartTime)
                    {
                        therapySessions.Insert(j + 1, therapySession);
                        foundPlacement = true;
                    }
                    else
                    {
                        therapySessions.Insert(j, therapySession);
                        foundPlacement = true;
                    }
                }
                //anywhere else
                else
                {
                    // Example: starts 01:00, 03:00, 05:00 and a new 04:00 session. Index 0 fails
                    // because 04:00 is not before 03:00. Index 1 brackets it, so it is inserted at
                    // 2. A new 06:00 session reaches the last index and is appended at 3.
                    nextTempObj = therapySessions[j + 1];
                    if (therapySession.SessionStartTime >= tempObj.SessionStartTime && therapySession.SessionStartTime < nextTempObj.SessionStartTime)
                    {
                        therapySessions.Insert(j + 1, therapySession); //placement found, so the j++ within the loop will account for that.
                        foundPlacement = true;
                    }
                }
            }
         }

        /// <summary>
        /// Adds compliance events to respective therapy session.
        /// </summary>
        /// <param name="therapySession">The current sesson object to add the event objects</param>
        /// <param name="complianceEventTypeID">The event type description</param>
        /// <param name="sessionStartTime">The session start time</param>
        /// <param name="eventStartTime">The event start time</param>
        /// <param name="eventEndTime">The event end time</param>
        /// <param name="eventValue">The event data to be associated to the event</param>
        protected static void AddComplianceEvent(TherapySession therapySession, int complianceEventTypeID, DateTime sessionStartTime, DateTime eventStartTime, DateTime eventEndTime, float eventValue)
        {
            // GetDeviceEvent throws for an unknown type ID, so an unrecognised event aborts the
            // import before any filtering here. The relative offset is taken from the
            // sessionStartTime argument, but the end-time clamp below uses
            // therapySession.SessionStartTime.
            DeviceEvent deviceEvent = null;
            deviceEvent = GetDeviceEvent(therapySession, complianceEventTypeID, sessionStartTime, eventStartTime, eventValue);
            if (deviceEvent != null)
            {
                switch ((EPComplianceEventTypes) complianceEventTypeID)
                {
                    // Ramp events are still built by GetDeviceEvent, so their IDs are validated
                    // even though nothing is added.
                    case EPComplianceEventTypes.RampStartEvent:
                    case EPComplianceEventTypes.RampCompleteEvent:
                        //Ramp events are not added to the session
                        break;
                    // The end time is clamped to the session end (SessionStartTime plus Duration),
                    // and the event duration becomes end minus start. Example: a session starting
                    // 22:00 and lasting 8 h ends 06:00. An event from 05:30 to 06:45 is cut to
                    // 06:00 and gets 30 min. If the end fails Utility.IsSqlDateTime, Duration is
                    // not assigned here.
                    default:

                        //If its a valid sqlDateTime then proceed with adjust of endtime.
                        if (Utility.IsSqlDateTime(eventEndTime))
                        {
                            //If the endTime exceeds session length
                            if (eventEndTime > therapySession.SessionStartTime.Add(therapySession.Duration))
                            {
                                eventEndTime = therapySession.SessionStartTime.Add(therapySession.Duration);
                            }

                            //Set the duration
                            deviceEvent.Duration = eventEndTime - eventStartTime;
                        }

                        //If the events duration is not valid then do not add compliance event
                        if (deviceEvent.Duration >= TimeSpan.FromSeconds(0))
                        {
                            // Zero-length events are kept. A negative duration is dropped without
                            // notice. Example: the session ends 06:00 and an event starts 06:10.
                            // Its end is clamped back to 06:00, giving -10 min, so it is not
                            // added.
                            therapySession.AddEvent(deviceEvent);
                        }
                        break;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Create new device event based on event type
        /// </summary>
        /// <param name="therapySession">The therapy session object whose events we want to add new event</param>
        /// <param name="complianceEventTypeID">The compliance event type</param>
        /// <param name="sessionStartTime">The session start time</param>
        /// <param name="eventStartTime">The event start time</param>
        /// <param name="eventValue">The event data to be associated to the event</param>
        /// <returns>DeviceEvent</returns>
        private static DeviceEvent GetDeviceEvent(TherapySession therapySession, int complianceEventTypeID, DateTime sessionStartTime, DateTime eventStartTime, float eventValue)
        {
            // Only pressure, settings and flow events carry eventValue. State-change and therapy
            // events keep just their type and offset, so any value passed for them is discarded.
            DeviceEvent deviceEvent = null;
            // The offset is measured from the sessionStartTime argument, not from
            // therapySession.SessionStartTime.
            TimeSpan eventRelativeTime = DeviceEvent.CalcRelativeTime(sessionStartTime, eventStartTime);

            switch ((EPComplianceEventTypes)complianceEventTypeID)
            {
                case EPComplianceEventTypes.CPAPPressureChange:
                    deviceEvent = new PressureChangeEvent(PressureChangeEventType.CPAPPressureChange, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.RampStartEvent:
                    deviceEvent = new StateChangeEvent(StateChangeEventType.RampStartEvent, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.RampCompleteEvent:
                    deviceEvent = new StateChangeEvent(StateChangeEventType.RampCompleteEvent, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.MinApapPressureChange:
                    // The meaning of a min/max APAP change depends on the session mode. CPAP-type
                    // sessions record a minimum or maximum pressure setting; other sessions record
                    // minimum EPAP or maximum IPAP. IsSessionCPaPMode is read at this moment, so
                    // the session mode must be set before its events are added.
                    if (therapySession.IsSessionCPaPMode)
                    {
                        deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MinimumPressureSetting, eventRelativeTime, eventValue);
                    }
                    else
                    {
                        deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MinimumEPAPSetting, eventRelativeTime, eventValue);
                    }
                    break;
                case EPComplianceEventTypes.MaxApapPressureChange:
                    if (therapySession.IsSessionCPaPMode)
                    {
                        deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MaximumPressureSetting, eventRelativeTime, eventValue);
                    }
                    else
                    {
                        deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MaximumIPAPSetting, eventRelativeTime, eventValue);
                    }
                    break;
                // APAP pressure changes share the CPAPPressureChange type, so after mapping they
                // cannot be told apart from code 1.
                case EPComplianceEventTypes.ApapPressureChange:
                    deviceEvent = new PressureChangeEvent(PressureChangeEventType.CPAPPressureChange, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.IpapPressureChange:
                    deviceEvent = new PressureChangeEvent(PressureChangeEventType.IPAPPressureChange, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.EpapPressureChange:
                    deviceEvent = new PressureChangeEvent(PressureChangeEventType.EPAPPressureChange, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.BlowerOn:
                    deviceEvent = new StateChangeEvent(StateChangeEventType.BlowerOn, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.BlowerOff:
                    deviceEvent = new StateChangeEvent(StateChangeEventType.BlowerOff, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.PatientDisconnect:
                    deviceEvent = new StateChangeEvent(StateChangeEventType.PatientDisconnect, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.PatientConnect:
                    deviceEvent = new StateChangeEvent(StateChangeEventType.PatientConnect, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.PatientReconnect:
                    deviceEvent = new StateChangeEvent(StateChangeEventType.PatientReconnect, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.SnoreChange:
                    deviceEvent = new TherapyEvent(TherapyEventType.Snore, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.VariableBreathing:
                    // VariableBreathing becomes ElevatedPeriodicBreathing. This is a different
                    // type from the PeriodicBreathing that code 119 produces.
                    deviceEvent = new TherapyEvent(TherapyEventType.ElevatedPeriodicBreathing, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.FlowLimitation:
                    deviceEvent = new TherapyEvent(TherapyEventType.FlowLimitation, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.Hypopnea:
                    deviceEvent = new TherapyEvent(TherapyEventType.Hypopnea, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.ObstructiveApnea:
                    deviceEvent = new TherapyEvent(TherapyEventType.ObstructiveApnea, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.NRAH:
                    deviceEvent = new TherapyEvent(TherapyEventType.NonRespondingApneaHypopnea, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.LargeLeak:
                    deviceEvent = new TherapyEvent(TherapyEventType.LargeLeak, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.MildSnore:
                    deviceEvent = new TherapyEvent(TherapyEventType.MildSnore, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.ModerateSnore:
                    deviceEvent = new TherapyEvent(TherapyEventType.ModerateSnore, eventRelativeTime);
                    break;
                // SevereSnore gets the same generic Snore type as SnoreChange. Only mild and
                // moderate snore keep a distinct severity.
                case EPComplianceEventTypes.SevereSnore:
                    deviceEvent = new TherapyEvent(TherapyEventType.Snore, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.MinAPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MinimumPressureSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.MaxAPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MaximumPressureSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.FlexComfortSettingChange:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.FlexComfortSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.HumidifierSettingChange:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.HumidificationSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.MinEPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MinimumEPAPSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.MaxEPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MaximumEPAPSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.MaxIPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MaximumIPAPSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.MinPSSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MinimumPressureSupportSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.MaxPSSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MaximumPressureSupportSetting, eventRelativeTime, eventValue);
                    break;
                // The 1000-range set-value codes map to the plain setting types, separate from the
                // minimum and maximum settings above.
                case EPComplianceEventTypes.CPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.CPAPSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.EPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.EPAPSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.IPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.IPAPSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.LeakChange:
                    deviceEvent = new FlowEvent(FlowEventType.Leak, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.BreathRateSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.BreathRateSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.MinIPAPSetting:
                    deviceEvent = new SettingsChangeEvent(SettingsChangeEventType.MinimumIPAPSetting, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.AverageBreathRate:
                    deviceEvent = new FlowEvent(FlowEventType.AverageBreathRate, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.PercentPatientTriggeredBreaths:
                    deviceEvent = new FlowEvent(FlowEventType.PercentPatientTriggeredBreaths, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.AveragePeakInspiratoryFlow:
                    deviceEvent = new FlowEvent(FlowEventType.AveragePeakInspiratoryFlow, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.AverageMinuteVent:
                    deviceEvent = new FlowEvent(FlowEventType.AverageMinuteVent, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.AverageTidalVolume:
                    deviceEvent = new FlowEvent(FlowEventType.AverageTidalVolume, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.PercentTiTot:
                    deviceEvent = new FlowEvent(FlowEventType.PercentTiTot, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.PatientDisconnectAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.PatientDisconnectAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.HighPressureOutAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.HighPressureSetPointReachedAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.LowPressureOutAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.LowPressureSetPointReachedAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.LowMinuteVentAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.LowMinuteVentAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.ExhalationPortAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.ExhalationPortAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.ApneaAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.ApneaAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.LowPressureSupportAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.LowPSAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.LowTidalVolumeAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.LowTidalVolumeAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.ApneaCount:
                    deviceEvent = new FlowEvent(FlowEventType.ApneaCount, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.LowRespiratoryRateAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.LowRespiratoryRateAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.HighRespiratoryRateAlarm:
                    deviceEvent = new TherapyEvent(TherapyEventType.HighRespiratoryRateAlarm, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.MaxAttainedIPAP:
                    deviceEvent = new FlowEvent(FlowEventType.MaxAttainedIPAP, eventRelativeTime, eventValue);
                    break;
                case EPComplianceEventTypes.PeriodicBreathing:
                    deviceEvent = new TherapyEvent(TherapyEventType.PeriodicBreathing, eventRelativeTime);
                    break;
                case EPComplianceEventTypes.CSRActive:
                    deviceEvent = new TherapyEvent(TherapyEventType.CSRActive, eventRelativeTime);
                    break;
                // Every defined member has its own case, so this is reached only by integers
                // outside the enum, e.g. 36 or 121. The whole file is then reported as malformed.
                default:
                    throw new XMLImportException("Unknown Encore Pro Compliance Event Type", XMLImportException.ErrorCodes.XMLFileMalformed);
            }

            return deviceEvent;
        }

        /// <summary>
        /// Adds the therapy sessions to the xml device data
        /// </summary>
        /// <param name="therapySessions">The therapy sessions</param>
        /// <param name="xmlDeviceDataDownload">A reference to the XmlDeviceDataDownload</param>
        protected static void AddSessionsToXMLDeviceData(IList<TherapySession> therapySessions, XMLDeviceDataDownload xmlDeviceDataDownload)
        {
            // A null list leaves ShortTermSessions untouched. Any other list, even an empty one,
            // replaces it with a fresh collection, so sessions already held there are discarded.
            if (therapySessions != null)
            {
                xmlDeviceDataDownload.ShortTermSessions = new TherapySessions(xmlDeviceDataDownload.InteractionType);
                foreach (TherapySession s in therapySessions)
                {
                    // Sessions with zero or negative duration are left out. The rest keep the
                    // order of the input list.
                    if (s.Duration.TotalSeconds > 0)
                    {
                        xmlDeviceDataDownload.ShortTermSessions.Add(s);
                    }
                }
            }
        }

        #endregion
    }

    #endregion //class
}
