/*
 * Sorts the Interaction children of an interactions node into two lists owned by the caller.
 * Phone-in compliance interactions are parsed straight away into PhoneInComplianceInteractionData
 * records through PhonedInComplianceAssign and added to the interactions list. Device-download
 * interactions are not parsed here. Each one is copied out, wrapped in its own EDI_Import document
 * with the shared UTCBias so that DeviceDataFactory.Create can read it, and added to xmlDownloads.
 * Any SystemException raised during the walk is rethrown as an XMLImportException with the
 * UnableToAssigninteraction code.
 */
namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.Exception;

    using Encore.Utilities;

    /// <summary>
    /// Class for performing member Assign operations for 
    /// EDIData class 
    /// </summary>
    public class EDIComplianceAssign : PatientDataAssignBase 
    {
        #region Fields

        /// <summary>
        /// The parent node whose Interaction children are walked; Assign only reads it.
        /// </summary>
        private XmlNode xmlNodeInteractions;

        /// <summary>
        /// Output list owned by the caller; phone-in compliance records are appended to it and it
        /// is never cleared.
        /// </summary>
        private IList<InteractionData> interactions;

        /// <summary>
        /// Output list owned by the caller; one standalone XmlDocument is appended for each
        /// device-download interaction.
        /// </summary>
        private IList<XmlDocument> xmlDownloads;

        /// <summary>
        /// Written back as the UTCBias attribute of every wrapper document, so each extracted
        /// download carries the same bias as its source.
        /// </summary>
        private double tzOffset;

        #endregion

        /// <summary>
        /// Initializes a new instance of the EDIComplianceAssign class.
        /// </summary>
        public EDIComplianceAssign(XmlNode xmlNodeInteractions, IList<InteractionData> interactions, IList<XmlDocument> xmlDownloads, double tzOffset)
        {
            this.xmlNodeInteractions = xmlNodeInteractions;
            this.interactions = interactions;
            this.tzOffset = tzOffset;
            this.xmlDownloads = xmlDownloads;
        }

        /// <summary>
        /// Orchestration method for performing the assignment
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodePhonedInComplianceContainer = null;
            System.Guid guidInteraction = System.Guid.Empty;
            int eaInteractionType = 0;
            InteractionTypes interactionType;
            PhoneInComplianceInteractionData phoneInComplianceInteractionData;
            PhonedInComplianceAssign phonedInComplianceAssign;

            try
            {
                // An interactions node with no children returns with both lists unchanged.
                if (this.xmlNodeInteractions.HasChildNodes)
                {
                    foreach (XmlNode xmlNodeInteractionParent in this.xmlNodeInteractions.ChildNodes)
                    {
                        // Elements with other names and empty Interaction elements are skipped.
                        if (xmlNodeInteractionParent.Name == "Interaction" && xmlNodeInteractionParent.HasChildNodes)
                        {
                            // Reset for each interaction so that one interaction's GUID never
                            // carries into the next.
                            guidInteraction = System.Guid.Empty;
                            // An InteractionGUID attribute is expected on every non-empty
                            // Interaction; a missing one raises NullReferenceException, which the
                            // catch below wraps. A blank value leaves Guid.Empty, and a value that
                            // is not a GUID throws FormatException, which is also wrapped.
                            if (xmlNodeInteractionParent.Attributes["InteractionGUID"].Value.Trim().Length > 0)
                            {
                                guidInteraction = new System.Guid(xmlNodeInteractionParent.Attributes["InteractionGUID"].Value);
                            }

                            // Only the InteractionType child drives the work; the phone-in payload
                            // is fetched by name from the same parent.
                            foreach (XmlNode xmlNodeInteraction in xmlNodeInteractionParent)
                            {
                                switch (xmlNodeInteraction.Name)
                                {
                                    case "InteractionType":
                                        if (xmlNodeInteraction.InnerText.Trim().Length > 0)
                                        {
                                            // Non-numeric text makes Convert.ToInt32 throw
                                            // FormatException, which ends up wrapped in the
                                            // XMLImportException below.
                                            eaInteractionType = Convert.ToInt32(xmlNodeInteraction.InnerText);
                                            interactionType = GetEAInteractionType((EPInteractionType)eaInteractionType);
                                            if (interactionType != InteractionTypes.NotApplicable)
                                            {
                                                // Types with no case here, such as FOSQ or
                                                // ModemCall, are skipped without error, whereas
                                                // DeviceDataFactory.Create throws for types it does
                                                // not support.
                                                switch (interactionType)
                                                {
                                                    case InteractionTypes.PhoneInCompliance:
                                                        // A PhoneInCompliance type without a
                                                        // PhoneInCompliance child adds nothing to either
                                                        // list.
                                                        xmlNodePhonedInComplianceContainer = Utility.GetChildNode(xmlNodeInteractionParent, "PhoneInCompliance");
                                                        if (xmlNodePhonedInComplianceContainer != null)
                                                        {
                                                            phoneInComplianceInteractionData = new PhoneInComplianceInteractionData();
                                                            // The interaction's GUID, in string form, becomes
                                                            // the record's EntityId.
                                                            phoneInComplianceInteractionData.EntityId = guidInteraction.ToString();
                                                            phonedInComplianceAssign = new PhonedInComplianceAssign(xmlNodePhonedInComplianceContainer, phoneInComplianceInteractionData);
                                                            phonedInComplianceAssign.Assign();
                                                            // The record is added only after
                                                            // PhonedInComplianceAssign has filled it, so a parse
                                                            // error there keeps it out of the list.
                                                            this.interactions.Add(phoneInComplianceInteractionData);
                                                        }
                                                        break;
                                                    case InteractionTypes.ClassicComplianceDownload:
                                                    case InteractionTypes.REMstarAutoComplianceDownload:
                                                    case InteractionTypes.SleepTherapyComplianceDownload:
                                                    case InteractionTypes.VentilatorTherapyDownload:
                                                    case InteractionTypes.VentilatorTherapyDownload2:
                                                    case InteractionTypes.SleepTherapyComplianceDownload2:
                                                    case InteractionTypes.SleepTherapyComplianceDownload3:
                                                    case InteractionTypes.SynchronyComplianceDownload:
                                                    case InteractionTypes.CDB12ComplianceDownload:
                                                        // The whole Interaction element is copied as XML
                                                        // text, including its GUID attribute and its
                                                        // InteractionType child.
                                                        string xmlDownloadString = xmlNodeInteractionParent.OuterXml;
                                                        // The wrapper has the shape DeviceDataFactory.Create
                                                        // reads: an EDI_Import root with a UTCBias
                                                        // attribute, holding the Interaction element as its
                                                        // child.
                                                        xmlDownloadString = "<?xml version=\"1.0\" encoding=\"utf-8\"?><EDI_Import SchemaVersion=\"1\" UTCBias=\"" + 
                                                            tzOffset.ToString() + "\">" + xmlDownloadString + "</EDI_Import>";
                                                        XmlDocument xmlDocumentDownload = new XmlDocument();
                                                        // Parsing the text again gives a separate document,
                                                        // detached from the source tree. Malformed text
                                                        // raises XmlException, which derives from
                                                        // SystemException and so is wrapped below.
                                                        xmlDocumentDownload.LoadXml(xmlDownloadString);

                                                        xmlDownloads.Add(xmlDocumentDownload);
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                // The original exception is kept as the inner exception; exceptions that do not
                // derive from SystemException pass through without wrapping.
                throw new XMLImportException("Error encountered parsing interaction data in xml import file.", XMLImportException.ErrorCodes.UnableToAssigninteraction, ex);
            }
        }

        #region Methods

        /// <summary>
        /// Small helper method for populating the Interaction Type
        /// </summary>
        private static InteractionTypes GetEAInteractionType(EPInteractionType epInteractionType)
        {
            // This is the result for codes with no case below. The table matches
            // DeviceDataFactory.GetEAInteractionType, so the two must change together.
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
        #endregion
    }
}
