/*
 * Builds one TherapySession for each SleepTherapyData element of a sleep-therapy download and
 * registers it on the shared download container. For each session it copies the device-wide
 * settings, merges in that session's SleepComfortFeaturesSettings, then reads the
 * SleepTherapyConfiguration children into a SessionInfo and into TherapyData values on the
 * session. A session is added to ShortTermSessions only when a configuration element with children
 * exists. Every session, registered or not, is then passed to AssignClinicalPanel to set its
 * DataSource.
 */
namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System;
    using System.Xml;

    using Zentevik.Obtedex.TherapyDataContainers.PTD;
    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.Exception;

    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
    using Zentevik.Obtedex.TherapyParsing.Common;
    using System.Collections.Generic;

    /// <summary>
    /// Adds session parsing to TherapyDataAssignBase, whose xmlDeviceDataDownload field receives
    /// the sessions built here.
    /// </summary>
    public class SleepTherapyAndSynchronyAssignBase : TherapyDataAssignBase
    {

        public SleepTherapyAndSynchronyAssignBase(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {
        }

        public void ParseSleepTherapySessions(XmlNode xmlNodeSleepTherapyData, IDictionary<string, TherapySetting> deviceSettings)
        {
            // Numbers sessions from 0 in document order, counting only SleepTherapyData elements:
            // the post-increment at construction gives the first session 0 and the second 1. A
            // session that never reaches ShortTermSessions still uses up a number.
            int sessionNumber = 0;
            string setName;
            string settingName;
            string settingValue;

            XmlNode xmlNodeSessions = Utility.GetChildNode(xmlNodeSleepTherapyData, "SleepTherapySessions");

            if (xmlNodeSessions != null)
            {
                if (xmlNodeSessions.HasChildNodes)
                {
                    foreach (XmlNode xmlNodeSessionData in xmlNodeSessions.ChildNodes)
                    {
                        // Children with any other name are ignored and do not use up a session
                        // number.
                        if (xmlNodeSessionData.Name == "SleepTherapyData")
                        {
                            // parse the session settings by creating a new TherapySetting list for each set parsed off the xmlNodeSessionData node
                            
                            // general device setting are copied to each new profile session
                            IDictionary<string, TherapySetting> sleepTherapyAndSynchronySessionSettings = new Dictionary<string, TherapySetting>(deviceSettings);
                            // The dictionary built just above is new for each session, but its
                            // TherapySetting values are the same objects as in deviceSettings. If
                            // deviceSettings already holds a SleepComfortFeaturesSettings entry,
                            // the settings added below go into that shared object, and the caller
                            // and every later session see them.
                            TherapySetting therapySettingSleepComfortFeatures = null;

                            setName = "SleepComfortFeaturesSettings";
                            XmlNode xmlNodeSleepComfortFeaturesSettings = Utility.GetChildNode(xmlNodeSessionData, setName);

                            if (xmlNodeSleepComfortFeaturesSettings != null)
                            {
                                if (xmlNodeSleepComfortFeaturesSettings.HasChildNodes)
                                {
                                    if (!sleepTherapyAndSynchronySessionSettings.TryGetValue(setName, out therapySettingSleepComfortFeatures))
                                    {
                                        // When the set is absent it is created under the
                                        // sleep-therapy clinical panel resource and exists only in
                                        // this session's dictionary.
                                        therapySettingSleepComfortFeatures = new TherapySetting(DeviceConstants.ClinicalPanelSleepTherapyResource, setName);
                                        sleepTherapyAndSynchronySessionSettings.Add(setName, therapySettingSleepComfortFeatures);
                                    }

                                    foreach (XmlNode xmlNodesetting in xmlNodeSleepComfortFeaturesSettings.ChildNodes)
                                    {
                                        if (xmlNodesetting.Name == "setting")
                                        {
                                            settingName = Utility.GetAttributeValueByName(xmlNodesetting, "Name");
                                            settingValue = Utility.GetAttributeValueByName(xmlNodesetting, "Value");
                                            // A setting with an empty Name is dropped, while its
                                            // Value is passed on without any check, so an empty
                                            // Value is kept.
                                            if (settingName.Length > 0)
                                            {
                                                therapySettingSleepComfortFeatures.Add(settingName, settingValue);
                                            }
                                        }
                                    }
                                }
                            }

                            // create a TherapySession container out of the therapy data found thus far 
                            TherapySession therapySessionContainer = new TherapySession(sessionNumber++, InteractionTypes.SleepTherapyComplianceDownload, DeviceConstants.ClinicalPanelSleepTherapyResource, sleepTherapyAndSynchronySessionSettings);
                            Session session = null;
                            // Stays null until a ConfigurationTime or ConfigDownloadTime child
                            // with text is seen.
                            SessionInfo sessionInfoContainer = null;

                            setName = "SleepTherapyConfiguration";
                            XmlNode xmlNodeSleepTherapyConfiguration = Utility.GetChildNode(xmlNodeSessionData, setName);

                            if (xmlNodeSleepTherapyConfiguration != null)
                            {
                                if (xmlNodeSleepTherapyConfiguration.HasChildNodes)
                                {
                                    XmlNodeList xmlNodeList = xmlNodeSleepTherapyConfiguration.ChildNodes;

                                    foreach (XmlNode xmlNodeSleepTherapy in xmlNodeList)
                                    {
                                        // The cases depend on order: TherapyStartTime, CyclesCount
                                        // and ComplianceSetTime read sessionInfoContainer, so a
                                        // ConfigurationTime or ConfigDownloadTime child with text
                                        // must come before them. TherapySessionTotalSeconds
                                        // instead checks for null and skips TherapyLength when no
                                        // SessionInfo exists yet.
                                        switch (xmlNodeSleepTherapy.Name)
                                        {
                                            case "ConfigurationTime":
                                            // Either element name builds the SessionInfo. If both
                                            // appear, the later one replaces the earlier, and any
                                            // start date or length already set on the first is
                                            // lost.
                                            case "ConfigDownloadTime":

                                                if (xmlNodeSleepTherapy.InnerText.Trim().Length > 0)
                                                {
                                                    // The element text is read as a tick count and
                                                    // turned into a TimeSpan, with the download's TZBias
                                                    // passed along; SessionEndDate is then run through
                                                    // GetSafeDay.
                                                    sessionInfoContainer = new SessionInfo(SessionTypes.Compliance, DeviceConstants.ClinicalPanelSleepTherapyResource, Utility.ConvertTicksToTimeSpan(Utility.GetSafeLong(xmlNodeSleepTherapy.InnerText)), this.xmlDeviceDataDownload.TZBias);
                                                    sessionInfoContainer.SessionEndDate = Utility.GetSafeDay(sessionInfoContainer.SessionEndDate);
                                                }

                                                break;
                                            case "TherapyStartTime":
                                                if (xmlNodeSleepTherapy.InnerText.Trim().Length > 0)
                                                {
                                                    sessionInfoContainer.SessionStartDate = Utility.GetSafeDay(Utility.GetSafeDateTime(xmlNodeSleepTherapy.InnerText));
                                                    // StartValidTherapy is the time of day of the stored
                                                    // start date in seconds, truncated by the int cast:
                                                    // a stored time of 22:30:15.7 gives 81015.
                                                    therapySessionContainer.StartValidTherapy = (int)(sessionInfoContainer.SessionStartDate.TimeOfDay.TotalSeconds);
                                                    session = new Session(sessionInfoContainer, therapySessionContainer, null);
                                                }
                                                break;
                                            case "TherapySessionStopTime":
                                                if (xmlNodeSleepTherapy.InnerText.Trim().Length > 0)
                                                {
                                                    // The same integer text feeds both StopValidTherapy
                                                    // and a TherapyHoursUsage value. Non-numeric text
                                                    // makes Convert.ToInt32 throw FormatException, which
                                                    // nothing in this method catches.
                                                    therapySessionContainer.StopValidTherapy = Convert.ToInt32(xmlNodeSleepTherapy.InnerText);
                                                    therapySessionContainer.AllSessionValues.Add(new TherapyData(TherapyDataTypes.TherapyHoursUsage, Convert.ToInt32(xmlNodeSleepTherapy.InnerText)));
                                                }
                                                break;
                                            case "TherapySessionTotalSeconds":
                                                if (xmlNodeSleepTherapy.InnerText.Trim().Length > 0)
                                                {
                                                    therapySessionContainer.AllSessionValues.Add(new TherapyData(TherapyDataTypes.TherapyTotalSeconds, Convert.ToInt32(xmlNodeSleepTherapy.InnerText)));
                                                    if (sessionInfoContainer != null)
                                                    {
                                                        sessionInfoContainer.TherapyLength = Convert.ToInt32(xmlNodeSleepTherapy.InnerText);
                                                    }
                                                }
                                                break;
                                            case "BlowerTime":
                                                if (xmlNodeSleepTherapy.InnerText.Trim().Length > 0)
                                                {
                                                    therapySessionContainer.AllSessionValues.Add(new TherapyData(TherapyDataTypes.BlowerTimeUsage, Convert.ToInt32(xmlNodeSleepTherapy.InnerText)));
                                                }

                                                break;
                                            case "BlowerSessionTotalSeconds":
                                                if (xmlNodeSleepTherapy.InnerText.Trim().Length > 0)
                                                {
                                                    therapySessionContainer.AllSessionValues.Add(new TherapyData(TherapyDataTypes.BlowerTotalSeconds, Convert.ToInt32(xmlNodeSleepTherapy.InnerText)));
                                                }
                                                break;
                                            // TherapySessionNumber is matched only so it can be
                                            // ignored; session numbers come from sessionNumber
                                            // instead.
                                            case "TherapySessionNumber":
                                                break;
                                            case "CyclesCount":
                                                if (xmlNodeSleepTherapy.InnerText.Trim().Length > 0)
                                                {
                                                    TherapyData td = new TherapyData(TherapyDataTypes.CyclesCount, Convert.ToInt32(xmlNodeSleepTherapy.InnerText));
                                                    // Cycle counts and compliance set times carry the
                                                    // SessionInfo end date, unlike the other values
                                                    // added in this switch.
                                                    td.SessionDate = sessionInfoContainer.SessionEndDate;
                                                    therapySessionContainer.AllSessionValues.Add(td);
                                                }
                                                break;
                                            case "ComplianceSetTime":
                                                if (xmlNodeSleepTherapy.InnerText.Trim().Length > 0)
                                                {
                                                    TherapyData td = new TherapyData(TherapyDataTypes.ComplianceSetTime, Convert.ToInt32(xmlNodeSleepTherapy.InnerText));
                                                    td.SessionDate = sessionInfoContainer.SessionEndDate;                                                   
                                                    therapySessionContainer.AllSessionValues.Add(td);
                                                }
                                                break;
                                        }
                                    }
                                    // Registration happens only inside the branch for a
                                    // configuration element with children, so a SleepTherapyData
                                    // element without configuration children gives a session that
                                    // never reaches ShortTermSessions.
                                    this.xmlDeviceDataDownload.ShortTermSessions.Add(therapySessionContainer);
                                }
                            }

                            // Runs for every SleepTherapyData element, whether or not its session
                            // was registered above.
                            AssignClinicalPanel(xmlNodeSessionData, therapySessionContainer, SourceCategories.StandardRAD, DeviceDataSource.SleepTherapy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the session's DataSource. DeviceDataFactory.Create later overwrites DataSource on
        /// every registered short-term session with the source type it chose from the interaction
        /// type.
        /// </summary>
        protected void AssignClinicalPanel(XmlNode xmlNodeClinicalPanel, TherapySession therapySession, SourceCategories sourceCategory, DeviceDataSource dataSource)
        {
            therapySession.DataSource = dataSource;
        }
    }
}
