/*
 * Matches each CS compliance-session element of a ventilator download to the short-term therapy
 * session whose time span contains it. For each CS it reads the session type, start time, therapy
 * mode and end time from child nodes, converting times with the shared tzOffset. It then gives the
 * first containing session the mode and state-change events, and runs a
 * ClassicComplianceEventLogAssign over that CS node. The node, download and offset come from the
 * DeviceDataAssign base constructor.
 */
using System;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Events;
using System.Xml;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
	public class VentilatorComplianceSessionsAssign : DeviceDataAssign
	{
		public VentilatorComplianceSessionsAssign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
			: base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
		{
		}

		public override void Assign()
		{
			// These locals are declared once for the whole loop; the per-CS values are reset at
			// the top of each CS case.
			XmlNode xmlNodeMode = null;
			XmlNode xmlNodeSessionBeginTime = null;
			XmlNode xmlNodeSessionEndTime = null;

			DateTime dtBeginTime = DateTime.MinValue;
			DateTime dtEndTime = DateTime.MinValue;
			StateChangeEvent sce;
			TimeSpan relativeTimeSpan;

			int intMode = 0;
			TherapyModes mode = TherapyModes.Unknown;

			XmlNode xmlNodeCompSessionType = null;
			int intCompSessionType = 0;

			// Only direct children of the download node are visited, and only those named CS are
			// processed; every other element falls to the default branch and is ignored.
			foreach (XmlNode nodeCS in xmlNodeDeviceDataDownload)
			{
                switch (nodeCS.Name)
                {
                    case "CS":
                        //Get the Session Type
                        intCompSessionType = 0;
                        // Begin, end and mode are reset for each CS so a blank child cannot
                        // inherit the previous CS's value; intMode is not reset but is only read
                        // right after it is set.
                        dtBeginTime = DateTime.MinValue;
                        dtEndTime = DateTime.MinValue;
                        mode = TherapyModes.Unknown;
                        xmlNodeCompSessionType = Encore.Utilities.Utility.GetChildNode(nodeCS, "CST");
                        // A CS with blank CST text is skipped entirely; non-numeric CST text makes
                        // Convert.ToInt32 throw a FormatException, which leaves Assign without
                        // processing the remaining CS elements.
                        if (xmlNodeCompSessionType.InnerText.Trim().Length > 0)
                        {
                            intCompSessionType = Convert.ToInt32(xmlNodeCompSessionType.InnerText.Trim());

                            xmlNodeSessionBeginTime = Encore.Utilities.Utility.GetChildNode(nodeCS, "ST");
                            // If ST is blank, dtBeginTime stays DateTime.MinValue, so the later
                            // begin-after-session-start check can only pass for a session that
                            // starts at MinValue.
                            if (xmlNodeSessionBeginTime.InnerText.Trim().Length > 0)
                            {
                                dtBeginTime = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeSessionBeginTime.InnerText.Trim()),
                                                                                 tzOffset);
                            }
                            xmlNodeMode = Encore.Utilities.Utility.GetChildNode(nodeCS, "TMT");

                            // A blank TMT leaves mode Unknown, which makes both handled cases skip
                            // every session for this CS.
                            if (xmlNodeMode.InnerText.Trim().Length > 0)
                            {
                                intMode = Convert.ToInt32(xmlNodeMode.InnerText.Trim());
                                mode = GetTherapyDeviceMode((EPTherapyModeTypes)intMode);
                            }

                            xmlNodeSessionEndTime = Encore.Utilities.Utility.GetChildNode(nodeCS, "ET");
                            // If ET is blank, dtEndTime stays MinValue, so the end check passes
                            // for any session and the containment test rests on the begin time
                            // alone.
                            if (xmlNodeSessionEndTime.InnerText.Trim().Length > 0)
                            {
                                dtEndTime = Encore.Utilities.Utility.ToUTCTime(Convert.ToDateTime(xmlNodeSessionEndTime.InnerText.Trim()),
                                                                               tzOffset);
                            }

                            // Only ClassicSession and ClassicWithConnects are handled; any other
                            // session type code is read but produces nothing.
                            switch ((EPComplianceSessionTypes)intCompSessionType)
                            {
                                case EPComplianceSessionTypes.ClassicSession:
                                    foreach (TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
                                    {
                                        if (mode != TherapyModes.Unknown)
                                        {
                                            // Containment test: a session starting 22:00 with an
                                            // 8-hour Duration ends at 06:00, so a CS from 23:00 to
                                            // 05:00 matches, while one ending at 06:30 does not.
                                            if ((dtBeginTime >= therapySession.SessionStartTime) && (dtEndTime <= (therapySession.SessionStartTime + therapySession.Duration)))
                                            {
                                                therapySession.TherapyMode = mode;
                                                //This is a classic session

                                                relativeTimeSpan = DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, dtBeginTime);
                                                sce = new StateChangeEvent(StateChangeEventType.Start, relativeTimeSpan);
                                                // Duration is the CS span itself; for the 23:00 to
                                                // 05:00 example it is 6 hours.
                                                sce.Duration = dtEndTime - dtBeginTime;
                                                therapySession.AddEvent(sce);

                                                // The End event reuses the Start event's relative
                                                // time and duration.
                                                sce = new StateChangeEvent(StateChangeEventType.End, relativeTimeSpan);
                                                sce.Duration = dtEndTime - dtBeginTime;
                                                therapySession.AddEvent(sce);

                                                // The per-session event log is parsed from the same
                                                // CS node and tied to the matched session and its
                                                // start time.
                                                ClassicComplianceEventLogAssign complianceSession
                                                = new ClassicComplianceEventLogAssign
                                                      (xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset, nodeCS, therapySession, therapySession.SessionStartTime,
                                                       (EPComplianceSessionTypes)intCompSessionType);
                                                complianceSession.Assign();
                                                // Leaves the session scan after the first containing
                                                // session, so a CS is attached to at most one
                                                // session even if session spans overlap.
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                case EPComplianceSessionTypes.ClassicWithConnects:
                                    foreach (TherapySession therapySession in xmlDeviceDataDownload.ShortTermSessions)
                                    {
                                        if (mode != TherapyModes.Unknown)
                                        {
                                            if ((dtBeginTime >= therapySession.SessionStartTime) && (dtEndTime <= (therapySession.SessionStartTime + therapySession.Duration)))
                                            {
                                                therapySession.TherapyMode = mode;
                                                //This is a Classic with Connects

                                                relativeTimeSpan = DeviceEvent.CalcRelativeTime(therapySession.SessionStartTime, dtBeginTime);
                                                // Same matching as the classic case, but only a
                                                // Start state-change event is added, with no End
                                                // event.
                                                sce = new StateChangeEvent(StateChangeEventType.Start, relativeTimeSpan);
                                                sce.Duration = dtEndTime - dtBeginTime;
                                                therapySession.AddEvent(sce);

                                                ClassicComplianceEventLogAssign complianceSession
                                                = new ClassicComplianceEventLogAssign
                                                      (xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset, nodeCS, therapySession, therapySession.SessionStartTime,
                                                       (EPComplianceSessionTypes)intCompSessionType);
                                                complianceSession.Assign();
                                                break;
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
		}
	}
}
