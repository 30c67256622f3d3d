/*
 * Copies the child elements of a phone-in compliance node into a PhoneInComplianceInteractionData
 * supplied by the caller. Each known element name sets one property. Blank elements and unknown
 * names leave properties as they were, and an element that appears twice overwrites the earlier
 * value.
 */
namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System;
    using System.Xml;

    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.Exception;

    /// <summary>
    /// Class for performing member Assign operations for 
    /// PhonedInComplianceAssign class 
    /// </summary>
    public class PhonedInComplianceAssign : PatientDataAssignBase 
    {
        /// <summary>
        /// Xml Node for PhonedInCompliance.
        /// </summary>
        private XmlNode xmlNodePhonedInCompliance;

        /// <summary>
        /// PhonedInCompliance container.
        /// </summary>
        private PhoneInComplianceInteractionData phonedInCompliance;

        /// <summary>
        /// Initializes a new instance of the PhonedInComplianceAssign class.
        /// </summary>
        public PhonedInComplianceAssign(XmlNode xmlNodePhonedInCompliance, PhoneInComplianceInteractionData phonedInCompliance)
        {
            // Both references are kept as given; Assign writes into the caller's container, which
            // EDIComplianceAssign adds to its list afterwards.
            this.xmlNodePhonedInCompliance = xmlNodePhonedInCompliance;
            this.phonedInCompliance = phonedInCompliance;
        }

        /// <summary>
        /// Orchestration method for performing the assignment
        /// </summary>
        public override void Assign()
        {
            if (this.xmlNodePhonedInCompliance.HasChildNodes)
            {
                // Walks direct children only, and text nodes or unknown element names match no
                // case.
                foreach (XmlNode node in this.xmlNodePhonedInCompliance)
                {
                    switch (node.Name)
                    {
                        case "TherapyRecordDate":
                            if (node.InnerText.Trim().Length > 0)
                            {
                                // TherapyRecordDate becomes InteractionTime. Convert.ToDateTime
                                // throws FormatException on text it cannot parse, and
                                // EDIComplianceAssign wraps that as an XMLImportException.
                                this.phonedInCompliance.InteractionTime = Convert.ToDateTime(node.InnerText);
                            }
                            break;
                        case "TherapyStartDate":
                            if (node.InnerText.Trim().Length > 0)
                            {
                                this.phonedInCompliance.TherapyStartDate = Convert.ToDateTime(node.InnerText);
                            }
                            break;
                        case "TotalTherapyHours":
                            if (node.InnerText.Trim().Length > 0)
                            {
                                // Hour totals are read as doubles through GetSafeDouble, while the
                                // counts and the checksum go through GetSafeInt.
                                this.phonedInCompliance.TotalTherapyHours = Utility.GetSafeDouble(node.InnerText);
                            }
                            break;
                        case "TotalBlowerHours":
                            if (node.InnerText.Trim().Length > 0)
                            {
                                this.phonedInCompliance.TotalBlowerHours = Utility.GetSafeDouble(node.InnerText);
                            }
                            break;
                        // ComplianceSessionCount is stored in TotalSessions4Hours.
                        case "ComplianceSessionCount":
                            if (node.InnerText.Trim().Length > 0)
                            {
                                this.phonedInCompliance.TotalSessions4Hours = Utility.GetSafeInt(node.InnerText);
                            }
                            break;
                        case "Checksum":
                            if (node.InnerText.Trim().Length > 0)
                            {
                                this.phonedInCompliance.Checksum = Utility.GetSafeInt(node.InnerText);
                            }
                            break;
                        case "HumidifierSetting":
                            if (node.InnerText.Trim().Length > 0)
                            {
                                this.phonedInCompliance.HumidifierSetting = Utility.GetSafeInt(node.InnerText);
                            }
                            break;
                    }
                }
            }
        }
    }
}
