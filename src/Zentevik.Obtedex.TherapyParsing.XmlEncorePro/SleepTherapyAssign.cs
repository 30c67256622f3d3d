using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using System.Xml;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Assigns the sleep therapy data parsed from the Encore download to the device therapy sessions.
    /// </summary>
    public class SleepTherapyAssign : TherapyDataAssignBase
    {
        /// <summary>
        /// Initializes the <see cref="SleepTherapyAssign" /> class.
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">The Device Data Download node.</param>
        /// <param name="xmlDeviceDataDownload">The companion XML device data download.</param>
        /// <param name="tzOffset">The time zone offset.</param>
        public SleepTherapyAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        /// <summary>
        /// Assigns the sleep therapy data to the therapy sessions.
        /// </summary>
        public override void Assign()
        {
            //pass the Device Data Download node, the DeviceDataDownload object
            //to the SleepTrendEventLogAssign object 
            SleepTrendEventLogAssign sleepTrendEventLogAssign = new SleepTrendEventLogAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            //assign the event log
            sleepTrendEventLogAssign.Assign();

            //pass the Device Data Download node, the DeviceDataDownload object
            //to the SessionHistogramsAssign object 
            SessionHistogramsAssign sessionHistogramsAssign = new SessionHistogramsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            //assign the event histograms
            sessionHistogramsAssign.Assign();

            //pass the Device Data Download node, the DeviceDataDownload object
            //to the SleepTherapyComplianceSessionsAssign object 
            SleepTherapyComplianceSessionsAssign sleepTherapyComplianceSessionsAssign = new SleepTherapyComplianceSessionsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            //assign the compliance sessions to therapy sessions
            sleepTherapyComplianceSessionsAssign.Assign();

            //pass the Device Data Download node, the DeviceDataDownload object
            //to the SleepTherapyProfileSessionsAssign object 
            SleepTherapyProfileSessionsAssign sleepTherapyProfileSessionsAssign = new SleepTherapyProfileSessionsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            //assign the therapy mode and sleep adjusted time to the therapy sessions
            sleepTherapyProfileSessionsAssign.Assign();
        }
    }
}
