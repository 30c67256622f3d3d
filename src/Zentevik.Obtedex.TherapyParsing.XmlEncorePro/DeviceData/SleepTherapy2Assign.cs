namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System.Xml;
    using Encore.Utilities;

    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.Exception;
    using Zentevik.Obtedex.TherapyParsing.Common;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;

    public class SleepTherapy2Assign : SleepTherapyAndSynchronyAssignBase 
    {
        /// <summary>
        /// Initializes a new instance of the SleepTherapy2Assign class.
        /// </summary>
        public SleepTherapy2Assign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {

        }

        /// <summary>
        /// Orchestration method for performing the assignment
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeSleepTherapyData = Utility.GetChildNode(this.xmlNodeDeviceDataDownload, "SleepTherapyData");

            if (xmlNodeSleepTherapyData != null)
            {
                if (xmlNodeSleepTherapyData.HasChildNodes)
                {
                    // assign general device settings
                    AssignDevceLevelDataItems(xmlNodeSleepTherapyData);
                    
                    // assign patients, sessions and sets do a helper method
                    ParseSleepTherapySessions(xmlNodeSleepTherapyData, this.xmlDeviceDataDownload.deviceSettings);                                                      
                 
                }
            }

        }
    }
}
