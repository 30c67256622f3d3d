/*
 * Turns the alarm and failure sections of a device download into Patient_Alarm entries on a
 * TherapySession. ParsePatientAlarms is the entry point: it passes the PatientAlarms children to
 * AssignPatientAlarms and the DeviceAlarms children to AssignDeviceAlarms, then reads four counter
 * elements itself. Every branch uses the same rule: read a count attribute, and when it is above
 * zero append exactly one alarm with severity 3 to the list held at a fixed slot of
 * therapySessionContainer.PatientAlarms. The count decides only whether an alarm is recorded, not
 * how many. Nothing is stored when an element is absent or its count is zero or below.
 */
namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System.Xml;
    using System.Collections.Generic;

    using Zentevik.Obtedex.TherapyDataContainers.PTD;
    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.Exception;

    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
    using Zentevik.Obtedex.TherapyParsing.Common;

    /// <summary>
    /// Takes the download node, the download container and the time-zone offset through
    /// TherapyDataAssignBase and adds only parsing methods, with no fields of its own.
    /// </summary>
    public class PatientAlarmParser : TherapyDataAssignBase
    {
        public PatientAlarmParser(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        // Parses:
        //   PatientAlarms
        //   DeviceAlarms
        //   ForcedRestartEvents
        //   ElectricalTestFailures
        //   SensorParameterFailure
        //   SafetyCheckFailures
        public void ParsePatientAlarms(XmlNode xmlNodeParent, TherapySession therapySessionContainer)
        {
            
            // Each list section is optional and a missing element just skips its helper; the four
            // counters below are looked up on their own, so any mix of present and absent sections
            // is accepted.
            XmlNode xmlNodePatientAlarmsRecordings = Utility.GetChildNode(xmlNodeParent, "PatientAlarms");
            if (xmlNodePatientAlarmsRecordings != null)
            {
                AssignPatientAlarms(xmlNodePatientAlarmsRecordings.ChildNodes, therapySessionContainer);
            }

            XmlNode xmlNodeDeviceAlarms = Utility.GetChildNode(xmlNodeParent, "DeviceAlarms");
            if (xmlNodeDeviceAlarms != null)
            {
                AssignDeviceAlarms(xmlNodeDeviceAlarms.ChildNodes, therapySessionContainer);
            }

            // These look up singular element names, one per counter, and each one carries its own
            // named count attribute rather than a list of child records.
            XmlNode nodeForcedRestartEvents = Utility.GetChildNode(xmlNodeParent, "ForcedRestartEvent");
            XmlNode nodeElectricalTestFailures = Utility.GetChildNode(xmlNodeParent, "ElectricalTestFailure");
            XmlNode nodeSensorParameterFailures = Utility.GetChildNode(xmlNodeParent, "SensorParameterFailure");
            XmlNode nodeSafetyCheckFailures = Utility.GetChildNode(xmlNodeParent, "SafetyCheckFailure");

            // alarmCount, pa and list are reused by all four blocks, and each block overwrites
            // them before reading them, so no value carries over from one block to the next.
            int alarmCount = 0;
            Patient_Alarm pa = null;
            List<Patient_Alarm> list = null;

            // Forced Restart Events
            if (nodeForcedRestartEvents != null)
            {
                // A count of 5 and a count of 1 give the same result, one alarm entry; only the
                // split between zero-or-less and positive matters.
                alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodeForcedRestartEvents, "ForcedRestartCount"));
                if (alarmCount > 0)
                {
                    // The slot is found by casting a Patient_AlarmsIndex member to int, so
                    // PatientAlarms must already hold a List<Patient_Alarm> at that index before
                    // this method runs.
                    list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.ForcedRestartEvents] as List<Patient_Alarm>;

                    pa = new Patient_Alarm();
                    pa.Severity = 3;
                    pa.AlarmCode = "54113";
                    list.Add(pa);
                }
            }

            // Electrical Test Failures
            if (nodeElectricalTestFailures != null)
            {
                alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodeElectricalTestFailures, "ElectricalTestFailureCount"));
                if (alarmCount > 0)
                {
                    list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.ElectricalTestFailures] as List<Patient_Alarm>;

                    pa = new Patient_Alarm();
                    pa.Severity = 3;
                    // Electrical test, sensor parameter and safety check failures all get the same
                    // code literal, which differs from the forced-restart one, so only the
                    // PatientAlarms slot they land in tells these three apart.
                    pa.AlarmCode = "5012";
                    list.Add(pa);
                }
            }

            // Sensor Parameter Failure
            if (nodeSensorParameterFailures != null)
            {
                alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodeSensorParameterFailures, "SensorParameterFailureCount"));
                if (alarmCount > 0)
                {
                    list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.SensorParameterFailures] as List<Patient_Alarm>;

                    pa = new Patient_Alarm();
                    pa.Severity = 3;
                    pa.AlarmCode = "5012";
                    list.Add(pa);
                }
            }


            // SafetyCheckFailures
            if (nodeSafetyCheckFailures != null)
            {
                alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodeSafetyCheckFailures, "SafetyCheckFailureCount"));
                if (alarmCount > 0)
                {
                    list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.SafetyCheckFailures] as List<Patient_Alarm>;

                    pa = new Patient_Alarm();
                    pa.Severity = 3;
                    pa.AlarmCode = "5012";
                    list.Add(pa);
                }
            }
        }

        // Parses:
        //   Pressure Valve Malfunction
        //   Autorelease Tilt
        //   Setup Alarm
        //   Low minute ventilation
        //   Hyperventilation
        //   High Leak
        //   Low Battery
        //   Apnea Alarm
        //   Reserved – Internal Test
        private void AssignPatientAlarms(XmlNodeList xmlNodeList, TherapySession therapySessionContainer)
        {
            // alarmCount is assigned in every case before it is read, so it needs no starting
            // value.
            int alarmCount;
            List<Patient_Alarm> list = null;           
            Patient_Alarm pa = null;

            
            //  PatientAlarms
            foreach (XmlNode nodePatientAlarm in xmlNodeList)
            {
                // Children whose names match no case, including whitespace or comment nodes, are
                // skipped without error.
                switch (nodePatientAlarm.Name)
                {
                    case "PressureValveMalfunction":
                        // All nine cases read an attribute called plain "Count", unlike the
                        // category-named count attributes that ParsePatientAlarms reads.
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));

                        if (alarmCount > 0)
                        {                                                                                                         
                            // Two children with the same name and positive counts add two entries
                            // to the same slot; nothing removes duplicates.
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.PressureValveMalfunction] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            // Every patient alarm category uses the same code literal, so only the
                            // list slot shows which alarm was raised.
                            pa.AlarmCode = "55111";
                            list.Add(pa);                           
                        }
                        break;
                    case "AutoReleaseTilt":
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));
                        if (alarmCount > 0)
                        {                                                        
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.AutoReleaseTilt] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            pa.AlarmCode = "55111";
                            list.Add(pa);                           
                        }
                        break;
                    case "SetupAlarm":
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));
                        if (alarmCount > 0)
                        {
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.SetupAlarm] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            pa.AlarmCode = "55111";
                            list.Add(pa);                           
                        }
                        break;
                    case "LowMinuteVentilation":
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));
                        if (alarmCount > 0)
                        {
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.LowMinuteVentilation] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            pa.AlarmCode = "55111";
                            list.Add(pa);                           
                        }
                        break;
                    case "Hyperventilation":
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));
                        if (alarmCount > 0)
                        {
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.Hyperventilation] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            pa.AlarmCode = "55111";
                            list.Add(pa);                           
                        }
                        break;
                    case "HighLeak":
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));
                        if (alarmCount > 0)
                        {
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.HighLeak] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            pa.AlarmCode = "55111";
                            list.Add(pa);                            
                        }
                        break;
                    case "LowBattery":
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));
                        if (alarmCount > 0)
                        {
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.LowBattery] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            pa.AlarmCode = "55111";
                            list.Add(pa);                            
                        }
                        break;
                    case "ApneaAlarm":
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));
                        if (alarmCount > 0)
                        {
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.ApneaAlarm] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            pa.AlarmCode = "55111";
                            list.Add(pa);                                                        
                        }
                        break;
                    case "ReservedInternalTest":
                        alarmCount = Utility.GetSafeInt(Utility.GetAttributeValueByName(nodePatientAlarm, "Count"));
                        if (alarmCount > 0)
                        {
                            list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.ReservedInternalTest] as List<Patient_Alarm>;

                            pa = new Patient_Alarm();
                            pa.Severity = 3;
                            pa.AlarmCode = "55111";
                            list.Add(pa);                           
                        }
                        break;
                }
            }
        }

        // Parses each counted device alarm into the DeviceAlarms list
        private void AssignDeviceAlarms(XmlNodeList xmlNodeList, TherapySession therapySessionContainer)
        {
            // All device alarms go into one shared slot, so the list is fetched once before the
            // loop instead of once per child.
            List<Patient_Alarm> list = therapySessionContainer.PatientAlarms[(int)Patient_AlarmsIndex.DeviceAlarms] as List<Patient_Alarm>;
            Patient_Alarm pa = null;

            foreach (XmlNode nodeDeviceAlarm in xmlNodeList)
            {
                // There is no fixed set of names here: any child whose Count attribute is positive
                // is recorded, whatever the child's element name is.
                if (Utility.GetSafeInt(Utility.GetAttributeValueByName(nodeDeviceAlarm, "Count")) > 0)
                {
                    pa = new Patient_Alarm();
                    pa.Severity = 3;
                    // The element name becomes the alarm code, so a child <SampleAlarm Count="2"/>
                    // yields one alarm with code "SampleAlarm" and severity 3.
                    pa.AlarmCode = nodeDeviceAlarm.Name;
                    list.Add(pa);
                }
            }
        }
    }
}
