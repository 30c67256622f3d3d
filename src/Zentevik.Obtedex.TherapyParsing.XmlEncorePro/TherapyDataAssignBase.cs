using System;
using System.Linq;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Encore.Utilities;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    #region Class - TherapyDataAssignBase

    /// <summary>
    /// This is an abstract class. Use this base class to handle any tag that contains
    /// Therapy data.
    /// </summary>
    public abstract class TherapyDataAssignBase : IAssign
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">XmlNode</param>
        /// <param name="xmlDeviceDataDownload">A reference to the XmlDeviceDataDownload</param>
        /// <param name="tzOffset">The timezone offset</param>
        public TherapyDataAssignBase(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
        {
            this.xmlNodeDeviceDataDownload = xmlNodeDeviceDataDownload;
            // The reference is stored, not copied; every parser built from this object writes into
            // the same download.
            this.xmlDeviceDataDownload = xmlDeviceDataDownload;
            // Passed unchanged to each sub-parser so all timestamps in one download share a single
            // offset.
            this.tzOffset = tzOffset;
        }

        #endregion

        /// <summary>
        /// Implements the interface to execute the Assign method.
        /// </summary>
        public virtual void Assign()
        {
            //nothing for this abstract class
        }

        #region Reference Members

        /// <summary>
        /// XmlNode
        /// </summary>
        protected XmlNode xmlNodeDeviceDataDownload;

        /// <summary>
        /// XmlDeviceDataDownload
        /// </summary>
        protected XMLDeviceDataDownload xmlDeviceDataDownload;

        /// <summary>
        /// The timezone offset
        /// </summary>
        protected double tzOffset;

        #endregion
    }

    #endregion

    #region Class - CDB12

    /// <summary>
    /// This UC will parse the therapy data from the cdb-12 use cases.
    /// Use this class when valid objects were build for parsing Therapy data
    /// 
    /// The xml element structure should appear as follows:
    ///  <CDB-Data>
    ///     <ComplianceEventLog>
    ///         <ComplianceEventType>
    ///             <Utc-Offset-Time-Stamps>
    ///         </ComplianceEventType>
    ///     </ComplianceEventLog>
    ///     <VentilatorComplianceSession>
    ///         <ComplianceSessionStartTime>
    ///         <ComplianceSessionType>
    ///         <ModelNumber>
    ///         <Compliance-Session-Therapy-Settings>
    ///     </VentilatorComplianceSession>
    ///  </CDB-Data>
    /// </summary>
    public class CDB12Assign : TherapyDataAssignBase
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xmlNodeDeviceDataDownload">XmlNode</param>
        /// <param name="xmlDeviceDataDownload">A reference to the XmlDeviceDataDownload</param>
        /// <param name="tzOffset">The timezone offset</param>
        public CDB12Assign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset) : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
            //nothing to do
        }

        #endregion

        #region override public Methods

        /// <summary>
        /// Parses the compliance event log node and the compliance session nodes,
        /// then converts the events to duration-based events.
        /// </summary>
        public override void Assign()
        {
            // Parse compliance event log
            CDB12ComplianceEventLogAssign complianceEventLog = new CDB12ComplianceEventLogAssign(xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            // The event log is parsed first, so its events are already in the download object
            // before the sessions and the conversion run.
            complianceEventLog.Assign();

            // Parse compliance sessions
            VentilatorComplianceSessionsAssign complianceSessions = new VentilatorComplianceSessionsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
            // Sessions are parsed from the same node and into the same download object as the
            // event log, with the same offset, so both sets of times line up.
            complianceSessions.Assign();

            // Convert events to duration-based
            ConvertEventsToDurationBased convertEvents = new ConvertEventsToDurationBased(this.xmlDeviceDataDownload);
            // The conversion receives only the download object, not the XML node, so it works on
            // whatever the two parsers above have already put into that object. Keep it last, or
            // events and sessions parsed after it would not be converted.
            convertEvents.Convert();
        }

        #endregion
    }
    #endregion
}
