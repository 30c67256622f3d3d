namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System.Xml;

    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.Exception;

    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;

    /// <summary>
    /// Class for performing member Assign operations for 
    /// Synchrony class 
    /// </summary>
    public class SynchronyAssign : SleepTherapyAndSynchronyAssignBase
    {
        /// <summary>
        /// Initializes a new instance of the SynchronyAssign class.
        /// </summary>
        public SynchronyAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {

        }

        /// <summary>
        /// Orchestration method for performing the assignment
        /// </summary>
        public override void Assign()
        {
            XmlNode xmlNodeSynchronyData = Utility.GetChildNode(this.xmlNodeDeviceDataDownload, "SynchronyData");

            if (xmlNodeSynchronyData != null)
            {
                if (xmlNodeSynchronyData.HasChildNodes)
                {
                    // assign general device settings
                    AssignDevceLevelDataItems(xmlNodeSynchronyData);
                    
                    // parse the sleep therapy sessions from inside the synchrony portion of the compliance file
                    ParseSleepTherapySessions(xmlNodeSynchronyData, this.xmlDeviceDataDownload.deviceSettings);
                    
                    // assign patients, sessions and sets do a helper method
                    AssignSynchronySessionData(xmlNodeSynchronyData);
                }
            }

        }

        
    }
}
