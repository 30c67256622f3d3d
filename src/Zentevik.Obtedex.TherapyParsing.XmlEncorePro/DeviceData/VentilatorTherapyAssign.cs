namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System.Xml;

    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.PTD;
    using Zentevik.Obtedex.TherapyDataContainers.Exception;

    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
    using Zentevik.Obtedex.TherapyParsing.Common;

    /// <summary>
    /// Class for performing member Assign operations for 
    /// VentilatorTherapy class 
    /// </summary>
    public class VentilatorTherapyAssign : TherapyDataAssignBase 
    {
        /// <summary>
        /// Initializes a new instance of the VentilatorTherapyAssign class.
        /// </summary>
        public VentilatorTherapyAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {

        }

        /// <summary>
        /// Orchestration method for performing the assignment
        /// </summary>
        public override void Assign()
        {           
            XmlNode xmlNodeVentTherapyData = Utility.GetChildNode(this.xmlNodeDeviceDataDownload, "VentTherapyData");

            if (xmlNodeVentTherapyData != null)
            {
                if (xmlNodeVentTherapyData.HasChildNodes)
                {
                    // assign general device settings
                    AssignDevceLevelDataItems(xmlNodeVentTherapyData);
                    
                    // assign patients, sessions and sets do a helper method
                    AssignVentilatorSessionData(xmlNodeVentTherapyData);
                }
            }

        }

    }
}
