/*
 * Turns a full EDI_Import XML document into a device data container, then moves its short-term
 * sessions into a PatientTherapyDeviceData. Create reads the UTCBias offset and maps the numeric
 * InteractionType through GetEAInteractionType. It then picks the matching download element and
 * source labels and builds a DeviceData. AssignDeviceData fills it through the assigner for that
 * interaction type, and AssignModelAndSerialNumbers adds the unit numbers. Convert is the second
 * step: it takes the object Create returned and copies its ShortTermSessions into the target. Only
 * the EncorePro15 import version is parsed, and any other version makes Create return null.
 */
namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System;
    using System.Xml;

    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Interfaces;
    using Zentevik.Obtedex.TherapyDataContainers.Exception;
    using Zentevik.Obtedex.TherapyDataContainers.PTD;
    using Zentevik.Obtedex.TherapyDataContainers.Base;
    using Encore.Utilities;

    /// <summary>
    /// Holds only the import version chosen at construction; Convert reads no instance state, so
    /// one factory can be reused for many documents.
    /// </summary>
    public class DeviceDataFactory : IDeviceDataFormatFactoryFromXML
    {
        /// <summary>
        /// Unknown is the zero value, so a default ImportVersions selects no parsing path in
        /// Create.
        /// </summary>
        public enum ImportVersions
        {
            Unknown = 0,
            EncorePro15 = 1

        }

        private ImportVersions importVersion;

        public DeviceDataFactory(ImportVersions importVersion)
        {
            this.importVersion = importVersion;
        }

        public IDeviceDataFormat Create(XmlDocument xmlDataDownload)
        {
            // Stays null on the path for other import versions, and that null is what Create
            // returns.
            XMLDeviceDataDownload ddd = null;
            XmlNode xmlNodeDeviceDataDownload = null;
            // Keeps 0 if the Interaction element has no InteractionType child, and that 0 then
            // reaches the DeviceData constructor and the dispatch in AssignDeviceData.
            InteractionTypes eaInteractionType = 0;
            double tzOffset = 0;
            SourceCategories sourceCategory = SourceCategories.Unknown;
            DeviceDataSource sourceType = DeviceDataSource.Unknown;

            if (this.importVersion == ImportVersions.EncorePro15)
            {
                // assign IDeviceDataFormat
                XmlNode xmlNodeEDIImport = Utility.GetChildNode(xmlDataDownload, "EDI_Import");

                // UTCBias is mandatory: a missing or whitespace-only attribute throws
                // XmlImportMissingUTCBiasNode before any other element is read. A present value is
                // trimmed before GetSafeDouble converts it.
                if (xmlNodeEDIImport.Attributes["UTCBias"] != null && xmlNodeEDIImport.Attributes["UTCBias"].Value.Trim().Length > 0)
                {
                    tzOffset = Utility.GetSafeDouble(xmlNodeEDIImport.Attributes["UTCBias"].Value.Trim());
                }
                else
                {
                    throw new XMLImportException("XML import file missing UTCBias", XMLImportException.ErrorCodes.XmlImportMissingUTCBiasNode);
                }

                XmlNode xmlNodeInteraction = Utility.GetChildNode(xmlNodeEDIImport, "Interaction");

                // Walks the Interaction element's children, but only InteractionType is acted on;
                // if it appears more than once, the last one decides the download element and
                // labels.
                foreach (XmlNode node in xmlNodeInteraction)
                {
                    switch (node.Name)
                    {
                        case "InteractionType":
                            // The text goes through Convert.ToInt32, so non-numeric text throws
                            // FormatException. The int is cast to EPInteractionType, and a code
                            // with no mapping comes back as NotApplicable.
                            eaInteractionType = GetEAInteractionType((EPInteractionType)System.Convert.ToInt32(node.InnerText));

                            // NotApplicable skips the selection, leaving xmlNodeDeviceDataDownload
                            // null and both source labels at Unknown.
                            if (eaInteractionType != InteractionTypes.NotApplicable)
                            {
                                switch (eaInteractionType)
                                {
                                    case InteractionTypes.ClassicComplianceDownload:
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "ClassicComplianceDownload");
                                        // The presence of a Plus attribute, with any value, marks
                                        // a classic download as RSpan/RealTime; without it the
                                        // labels are REMStar/Encore.
                                        if (xmlNodeDeviceDataDownload.Attributes["Plus"] != null)
                                        {
                                            sourceCategory = SourceCategories.RSpan;
                                            sourceType =  DeviceDataSource.RealTime;
                                        }
                                        else
                                        {
                                            sourceCategory = SourceCategories.REMStar;
                                            sourceType =  DeviceDataSource.Encore;
                                        }
                                        break;
                                    case InteractionTypes.REMstarAutoComplianceDownload:
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "REMstarAutoComplianceDownload");
                                        sourceCategory = SourceCategories.StandardRAD;
                                        sourceType =  DeviceDataSource.REMstarAuto;
                                        break;
                                    case InteractionTypes.SleepTherapyComplianceDownload:
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "SleepTrendComplianceDownload");
                                        sourceCategory = SourceCategories.StandardRAD;
                                        sourceType = DeviceDataSource.SleepTherapy;
                                        break;
                                    case InteractionTypes.SleepTherapyComplianceDownload2:
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "SleepTrendComplianceDownload2");
                                        sourceCategory = SourceCategories.StandardRAD;
                                        sourceType = DeviceDataSource.SleepTherapy2;
                                        break;
                                    case InteractionTypes.SleepTherapyComplianceDownload3:
                                        // SleepTherapyComplianceDownload3 reads the same
                                        // SleepTrendComplianceDownload2 element as type 2 and
                                        // differs from it only in its DeviceDataSource.
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "SleepTrendComplianceDownload2");
                                        sourceCategory = SourceCategories.StandardRAD;
                                        sourceType = DeviceDataSource.SleepTherapy3;
                                        break;
                                    case InteractionTypes.SynchronyComplianceDownload:
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "SynchronyComplianceDownload");
                                        sourceCategory = SourceCategories.Ventilator;
                                        sourceType = DeviceDataSource.Synchrony;
                                        break;
                                    case InteractionTypes.VentilatorTherapyDownload:
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "VentComplianceDownload");
                                        sourceCategory = SourceCategories.Ventilator;
                                        sourceType = DeviceDataSource.Ventilator;
                                        break;
                                    case InteractionTypes.VentilatorTherapyDownload2:
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "SynchronyPlusComplianceDownload");
                                        sourceCategory = SourceCategories.Ventilator;
                                        sourceType = DeviceDataSource.Ventilator2;
                                        break;
                                    case InteractionTypes.CDB12ComplianceDownload:
                                        xmlNodeDeviceDataDownload = Utility.GetChildNode(xmlNodeInteraction, "CDB12ComplianceDownload");
                                        sourceCategory = SourceCategories.Ventilator;
                                        sourceType = DeviceDataSource.Ventilator3;
                                        break;
                                    
                                    // Mapped types that are not device downloads, such as FOSQ,
                                    // MedicalHistory or PhoneInCompliance, reach this default and
                                    // throw DownloadTypeNotSupported.
                                    default:
                                        throw new XMLImportException("Imported download type not supported.", XMLImportException.ErrorCodes.DownloadTypeNotSupported);
                                }
                            }
                            break;
                    }
                }
                
                // The container must exist before AssignDeviceData runs, and AssignDeviceData must
                // run before the relabelling loop below, because the assigners add the
                // ShortTermSessions that the loop changes.
                ddd = new DeviceData(this.importVersion, eaInteractionType, tzOffset);
                AssignDeviceData(xmlNodeDeviceDataDownload, ddd, tzOffset);
                // Model and serial numbers are read from the same download element as the therapy
                // data.
                AssignModelAndSerialNumbers(xmlNodeDeviceDataDownload, ddd);

                if (ddd != null)
                {
                    ddd.DataSource = sourceType;
                    ddd.DataSourceCategory = sourceCategory;

                    if (ddd.ShortTermSessions != null)
                    {
                        // Every short-term session gets the source type chosen above, overwriting
                        // any DataSource an assigner set earlier, such as the value set by
                        // SleepTherapyAndSynchronyAssignBase.AssignClinicalPanel.
                        foreach (TherapySession s in ddd.ShortTermSessions)
                        {
                            s.DataSource = sourceType;
                        }
                    }
                }
            }

            return ddd;
        }

        /// <summary>
        /// Creates one assigner per call, chosen by the interaction type stored on the container,
        /// and runs its Assign. SleepTherapyComplianceDownload2 and 3 share SleepTherapy2Assign,
        /// VentilatorTherapyDownload and VentilatorTherapyDownload2 share VentilatorTherapyAssign,
        /// and any other type leaves the container untouched.
        /// </summary>
        private static void AssignDeviceData(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
        {
            ClassicAssign classicAssign = null;
            REMStarAutoAssign remStarAutoAssign = null;
            SleepTherapyAssign sleepTherapyAssign = null;
            SleepTherapy2Assign sleepTherapyAssign2 = null;
            SynchronyAssign synchronyAssign = null;
            VentilatorTherapyAssign ventilatorTherapyAssign = null;
            CDB12Assign cdb12Assign = null;

            switch (xmlDeviceDataDownload.InteractionType)
            {
                case InteractionTypes.ClassicComplianceDownload:
                    classicAssign = new ClassicAssign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
                    classicAssign.Assign();
                    break;
                case InteractionTypes.REMstarAutoComplianceDownload:
                    remStarAutoAssign = new REMStarAutoAssign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
                    remStarAutoAssign.Assign();
                    break;
                case InteractionTypes.SleepTherapyComplianceDownload:
                    sleepTherapyAssign = new SleepTherapyAssign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
                    sleepTherapyAssign.Assign();
                    break;
                case InteractionTypes.SleepTherapyComplianceDownload2:
                case InteractionTypes.SleepTherapyComplianceDownload3:
                    sleepTherapyAssign2 = new SleepTherapy2Assign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
                    sleepTherapyAssign2.Assign();
                    break;
                case InteractionTypes.SynchronyComplianceDownload:
                    synchronyAssign = new SynchronyAssign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
                    synchronyAssign.Assign();
                    break;
                case InteractionTypes.VentilatorTherapyDownload:
                case InteractionTypes.VentilatorTherapyDownload2:
                    ventilatorTherapyAssign = new VentilatorTherapyAssign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
                    ventilatorTherapyAssign.Assign();
                    break;
                case InteractionTypes.CDB12ComplianceDownload:
                    cdb12Assign = new CDB12Assign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
                    cdb12Assign.Assign();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The second step after Create: both arguments are required, and the only work done is
        /// moving the short-term sessions across.
        /// </summary>
        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        {
            if (ptd == null)
            {
                throw new ArgumentNullException("ptd");
            }

            if (ddf == null)
            {
                throw new ArgumentNullException("ddf");
            }

            // ddf must be an XMLDeviceDataDownload, as Create returns; any other IDeviceDataFormat
            // fails this cast with InvalidCastException.
            XMLDeviceDataDownload xmlDeviceDataDownload = (XMLDeviceDataDownload)ddf;

            ConvertShortTermSessions(ptd, xmlDeviceDataDownload);
        }

        /// <summary>
        /// When the download holds sessions, the target's Sessions is replaced by a new
        /// TherapySessions tagged with the interaction type and filled with the same session
        /// objects. A null or empty list leaves any existing Sessions as it was.
        /// </summary>
        private static void ConvertShortTermSessions(PatientTherapyDeviceData therapyDeviceData, XMLDeviceDataDownload xmlDeviceDataDownload)
        {
            if (xmlDeviceDataDownload.ShortTermSessions != null && xmlDeviceDataDownload.ShortTermSessions.Count > 0)
            {
                therapyDeviceData.Sessions = new TherapySessions(xmlDeviceDataDownload.InteractionType);

                foreach (TherapySession ts in xmlDeviceDataDownload.ShortTermSessions)
                {
                    therapyDeviceData.Sessions.Add(ts);
                }
            }
        }

        private static void AssignModelAndSerialNumbers(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload therapyDeviceData)
        {
            XmlNode xmlNodeModelNumber = null;
            XmlNode xmlNodeSerialNumber = null;

            xmlNodeModelNumber = Utility.GetChildNode(xmlNodeDeviceDataDownload, "UnitModelNumber");
            xmlNodeSerialNumber = Utility.GetChildNode(xmlNodeDeviceDataDownload, "UnitSerialNumber");

            // Whitespace-only text counts as absent, but the stored value is the untrimmed
            // InnerText, so " AB12 " keeps its spaces.
            if (xmlNodeModelNumber != null && xmlNodeModelNumber.InnerText.Trim().ToLower().Length > 0)
            {
                therapyDeviceData.ModelNumber = xmlNodeModelNumber.InnerText;
            }

            if (xmlNodeSerialNumber != null && xmlNodeSerialNumber.InnerText.Trim().ToLower().Length > 0)
            {
                therapyDeviceData.SerialNumber = xmlNodeSerialNumber.InnerText;
            }
        }

        /// <summary>
        /// Translates the external interaction code into the internal type, and any code without a
        /// case yields NotApplicable. The table is the same as
        /// EDIComplianceAssign.GetEAInteractionType, so a new code must be added to both for the
        /// two steps to agree. Some names change on the way, for example ComplianceDownload becomes
        /// ClassicComplianceDownload and ComplianceTherapyDownload becomes
        /// SynchronyComplianceDownload.
        /// </summary>
        private static InteractionTypes GetEAInteractionType(EPInteractionType epInteractionType)
        {
            InteractionTypes eaInteractionType = InteractionTypes.NotApplicable;

            switch (epInteractionType)
            {
                case EPInteractionType.ComplianceDownload:
                    eaInteractionType = InteractionTypes.ClassicComplianceDownload;
                    break;
                case EPInteractionType.FOSQ:
                    eaInteractionType = InteractionTypes.FOSQ;
                    break;
                case EPInteractionType.ComplianceTherapyDownload:
                    eaInteractionType = InteractionTypes.SynchronyComplianceDownload;
                    break;
                case EPInteractionType.MedicalHistory:
                    eaInteractionType = InteractionTypes.MedicalHistoryInteraction;
                    break;
                case EPInteractionType.DevicePrescription:
                    eaInteractionType = InteractionTypes.DevicePrescriptionInteraction;
                    break;
                case EPInteractionType.ComplianceDownloadREMstarAuto:
                    eaInteractionType = InteractionTypes.REMstarAutoComplianceDownload;
                    break;
                case EPInteractionType.MaskPrescription:
                    eaInteractionType = InteractionTypes.MaskPrescription;
                    break;
                case EPInteractionType.HumidifierPrescription:
                    eaInteractionType = InteractionTypes.HumidifierPrescription;
                    break;
                case EPInteractionType.FilterReplacement:
                    eaInteractionType = InteractionTypes.FilterReplacement;
                    break;
                case EPInteractionType.TubingReplacement:
                    eaInteractionType = InteractionTypes.TubingReplacement;
                    break;
                case EPInteractionType.OtherAccessoryPrescription:
                    eaInteractionType = InteractionTypes.OtherAccessoryPrescription;
                    break;
                case EPInteractionType.SleepLinkModemInitialization:
                    eaInteractionType = InteractionTypes.ModemInitialization;
                    break;
                case EPInteractionType.SleepLinkModemRemoteSettingsModification:
                    eaInteractionType = InteractionTypes.RemoteModemSettings;
                    break;
                case EPInteractionType.SleepLinkModemCall:
                    eaInteractionType = InteractionTypes.ModemCall;
                    break;
                case EPInteractionType.SleepLinkModemExceptionCall:
                    eaInteractionType = InteractionTypes.ModemExceptionCall;
                    break;
                case EPInteractionType.SleepLinkModemDeactivation:
                    eaInteractionType = InteractionTypes.ModemDeactivation;
                    break;
                case EPInteractionType.SleepLinkComplianceDownload:
                    eaInteractionType = InteractionTypes.ModemComplianceDownload;
                    break;
                case EPInteractionType.PrescriptionDeliverySuccess:
                    eaInteractionType = InteractionTypes.PrescriptionDeliverySuccess;
                    break;
                case EPInteractionType.PrescriptionDeliveryFailure:
                    eaInteractionType = InteractionTypes.PrescriptionDeliveryFailure;
                    break;
                case EPInteractionType.NOMAADSetup:
                    eaInteractionType = InteractionTypes.NOMAADSetup;
                    break;
                case EPInteractionType.NOMAADStudy:
                    eaInteractionType = InteractionTypes.NOMAADStudy;
                    break;
                case EPInteractionType.PatientContact:
                    eaInteractionType = InteractionTypes.PatientContact;
                    break;
                case EPInteractionType.SleepLinkOximetryDownload:
                    eaInteractionType = InteractionTypes.ModemOximetryDownload;
                    break;
                case EPInteractionType.VentilatorTherapyDownload:
                    eaInteractionType = InteractionTypes.VentilatorTherapyDownload;
                    break;
                case EPInteractionType.SleepTherapyComplianceDownload:
                    eaInteractionType = InteractionTypes.SleepTherapyComplianceDownload;
                    break;
                case EPInteractionType.CPRSOrder:
                    eaInteractionType = InteractionTypes.CPRSOrder;
                    break;
                case EPInteractionType.IssueEquipment:
                    eaInteractionType = InteractionTypes.IssueEquipment;
                    break;
                case EPInteractionType.ReplaceEquipment:
                    eaInteractionType = InteractionTypes.ReplaceEquipment;
                    break;
                case EPInteractionType.PrescriptionSettingsChange:
                    eaInteractionType = InteractionTypes.PrescriptionSettingsChangeInteraction;
                    break;
                case EPInteractionType.VentilatorTherapyDownload2:
                    eaInteractionType = InteractionTypes.VentilatorTherapyDownload2;
                    break;
                case EPInteractionType.SleepTherapyComplianceDownload2:
                    eaInteractionType = InteractionTypes.SleepTherapyComplianceDownload2;
                    break;
                case EPInteractionType.SleepTherapyComplianceDownload3:
                    eaInteractionType = InteractionTypes.SleepTherapyComplianceDownload3;
                    break;
                case EPInteractionType.CDB12ComplianceDownload:
                    eaInteractionType = InteractionTypes.CDB12ComplianceDownload;
                    break;
                case EPInteractionType.PhoneInCompliance:
                    eaInteractionType = InteractionTypes.PhoneInCompliance;
                    break;
            }
            return eaInteractionType;
        }
    }
}
