/*
 * Builds Synchrony sessions in three steps. It first runs the classic compliance-session parser
 * over the same node and download object. It then relabels every resulting short-term session as
 * Synchrony_Cpap or Synchrony_Bpap according to IsSessionCPaPMode, and finally generates Synchrony
 * trend summaries from that list.
 */
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Common.Decoders;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    public class SynchronyAssign : TherapyDataAssignBase
    {
        public SynchronyAssign(XmlNode xmlNodeDeviceDataDownload, TherapyDataContainers.DataParsing.XmlEncorePro.XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset) :
                       base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }
        public override void Assign()
        {
            ClassicComplianceSessionsAssign classicComplianceSessionsAssign = new ClassicComplianceSessionsAssign(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset);
            // Must run first, because the loop and the summary generator both read
            // ShortTermSessions in the state this call leaves it.
            classicComplianceSessionsAssign.Assign();

            foreach (TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
            {
                if (therapySession.IsSessionCPaPMode)
                {
                    therapySession.TherapyMode = TherapyModes.Synchrony_Cpap;
                }
                else
                {
                    therapySession.TherapyMode = TherapyModes.Synchrony_Bpap;
                }
            }

            // Runs after the relabelling loop, so the summaries see only the two Synchrony modes.
            TherapyDeviceDataFactory.GenerateSynchronyTrendSummaries(xmlDeviceDataDownload.ShortTermSessions);
        }
    }
}
