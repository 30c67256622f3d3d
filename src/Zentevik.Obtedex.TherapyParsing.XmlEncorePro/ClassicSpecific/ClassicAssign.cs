namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System.Xml;

    using Zentevik.Obtedex.TherapyDataContainers.Exception;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;

    /// <summary>
    /// Class for performing member Assign operations for 
    /// Classic class 
    /// </summary>
    public class ClassicAssign : TherapyDataAssignBase 
    {
        /// <summary>
        /// Initializes a new instance of the ClassicAssign class.
        /// </summary>
        public ClassicAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {

        }

        /// <summary>
        /// Orchestration method for performing the assignment
        /// </summary>
        public override void Assign()
        {            
            // orchestration method for performing the device level assignments
            ClassicDeviceSettingsAssign cdsa = new ClassicDeviceSettingsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            cdsa.Assign();

            // assign session summaries
            SessionSummariesAssign ssa = new SessionSummariesAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            ssa.Assign();
            
            // assign data records
            ClassicDataRecordsAssign cdra = new ClassicDataRecordsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            cdra.Assign();
        }

        
    }
}
