using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using System.Xml;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Assigns the sleep therapy data parsed from the Encore download to the device therapy sessions,
    /// using the version 2 sleep trend event log.
    /// </summary>
    public class SleepTherapy2Assign : TherapyDataAssignBase
    {
        /// <summary>
        /// Initializes the <see cref="SleepTherapy2Assign" /> class.
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">The Device Data Download node.</param>
        /// <param name="xmlDeviceDataDownload">The companion XML device data download.</param>
        /// <param name="tzOffset">The time zone offset.</param>
        public SleepTherapy2Assign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        /// <summary>
        /// Assigns the sleep therapy data to the therapy sessions.
        /// </summary>
        public override void Assign()
        {
            //pass the Device Data Download node, the DeviceDataDownload object
            //to the SleepTrendEventLog2Assign object 
            SleepTrendEventLog2Assign sleepTrendEventLog2Assign = new SleepTrendEventLog2Assign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            //assign the event log
            sleepTrendEventLog2Assign.Assign();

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
