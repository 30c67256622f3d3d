/*
 * Runs the ventilator therapy steps in a fixed order on the same download object and offset: the
 * compliance event log, then compliance sessions matched to ShortTermSessions, then conversion of
 * events to duration-based form, then minute ventilation for those sessions.
 */
using System;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyParsing.Common.Decoders;
using System.Xml;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
	public class VentilatorTherapyAssign : TherapyDataAssignBase
	{
		public VentilatorTherapyAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
			: base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
		{
		}

		public override void Assign()
		{
			VentilatorComplianceEventLogAssign compEventLogAssign = new VentilatorComplianceEventLogAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
			compEventLogAssign.Assign();

			// Sessions are assigned after the event log step and before conversion, so the
			// state-change events they add exist when Convert runs.
			VentilatorComplianceSessionsAssign compSessionsAssign = new VentilatorComplianceSessionsAssign(this.xmlNodeDeviceDataDownload, this.xmlDeviceDataDownload, this.tzOffset);
			compSessionsAssign.Assign();

			ConvertEventsToDurationBased convertToDurationBasedEvents = new ConvertEventsToDurationBased(xmlDeviceDataDownload);
			convertToDurationBasedEvents.Convert();

			TherapyDeviceDataFactory.GenerateMinuteVentForVentilator(xmlDeviceDataDownload.ShortTermSessions);
		}
	}
}
