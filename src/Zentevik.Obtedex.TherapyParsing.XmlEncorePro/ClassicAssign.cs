using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyParsing.Common.Decoders;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// xml device data assign to therapy device data for no System One devices (Encore Pro) with firmware 6.11.0.0 or less. 
    /// Assigns compliance sessions and events, then builds classic trend summaries.
    /// </summary>
    public class ClassicAssign : TherapyDataAssignBase
    {
        public ClassicAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        public override void Assign()
        {            
            //Assign Compliance Sessions and Events
            ClassicComplianceSessionsAssign classicComplianceSessionsAssign = 
                new ClassicComplianceSessionsAssign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
            // Compliance sessions and events are assigned first, before trend summaries are built
            // from ShortTermSessions below.
            classicComplianceSessionsAssign.Assign();

            // When the download has no short-term sessions, no classic trend summaries are
            // generated, and the factory is never called with null.
            if (xmlDeviceDataDownload.ShortTermSessions != null)
            {
                TherapyDeviceDataFactory.GenerateClassicTrendSummaries(xmlDeviceDataDownload.ShortTermSessions);                
            }
        }
    }
}
