/*
 * Runs the REMstar Auto assigners one after another: trend, session histograms, compliance
 * sessions and profile sessions. Each is built from the same download node, container and
 * time-zone offset. DeviceDataFactory.AssignDeviceData creates this class for
 * REMstarAutoComplianceDownload interactions.
 */
namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System.Xml;
    using Encore.Utilities;

    using Zentevik.Obtedex.TherapyDataContainers.Exception;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;


    /// <summary>
    /// Class for performing member Assign operations for 
    /// REMStarAuto class 
    /// </summary>
    public class REMStarAutoAssign : TherapyDataAssignBase 
    {
        public REMStarAutoAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {

        }

        /// <summary>
        /// The four steps run in this fixed order, each on a new instance, so calling Assign twice
        /// repeats all four.
        /// </summary>
        public override void Assign()
        {
            // orchestration method for performing the device level assignments
            REMStarAutoTrendAssign remStarAutoTrendAssign = new REMStarAutoTrendAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            remStarAutoTrendAssign.Assign();

            SessionHistogramsAssign sessionHistogramsAssign = new SessionHistogramsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            sessionHistogramsAssign.Assign();

            REMstarAutoComplianceSessionsAssign remstarAutoComplianceSessionsAssign = new REMstarAutoComplianceSessionsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            remstarAutoComplianceSessionsAssign.Assign();

            REMstarAutoProfileSessionsAssign remstarAutoProfileSessionsAssign = new REMstarAutoProfileSessionsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            remstarAutoProfileSessionsAssign.Assign();
        }
    }
}
