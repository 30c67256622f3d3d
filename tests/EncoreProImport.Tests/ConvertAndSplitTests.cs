/*
 * Covers two steps around an import. DeviceDataFactory.Convert moves the sessions of an imported
 * download into a PatientTherapyDeviceData. EDIComplianceAssign splits an EDI document into
 * interaction records and separate download documents. The split test feeds its download back
 * through TestData.Import, then reruns the split on edited copies of Split.xml to check how
 * interaction GUIDs are handled.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

namespace EncoreProImport.Tests
{
    public class ConvertAndSplitTests
    {
        [Fact]
        public void ConvertCopiesTheSessionsAndRefusesNullArguments()
        {
            DeviceDataFactory factory = new DeviceDataFactory(DeviceDataFactory.ImportVersions.EncorePro15);
            XMLDeviceDataDownload download = TestData.Import(TestData.Load("Classic.xml"));
            PatientTherapyDeviceData ptd = new PatientTherapyDeviceData();

            factory.Convert(ptd, download);

            // Sessions are compared element by element, and the download's interaction type is
            // carried across with them.
            Assert.Equal(download.ShortTermSessions, ptd.Sessions);
            Assert.Equal(InteractionTypes.ClassicComplianceDownload, ptd.Sessions.InteractionType);
            // Each null argument is reported under its own parameter name, ptd or ddf.
            Assert.Equal("ptd", Assert.Throws<ArgumentNullException>(() => factory.Convert(null, download)).ParamName);
            Assert.Equal("ddf", Assert.Throws<ArgumentNullException>(() => factory.Convert(ptd, null)).ParamName);
        }

        [Fact]
        public void SplitGivesPhoneInComplianceAndImportableDownloads()
        {
            XmlDocument document = TestData.Load("Split.xml");
            IList<InteractionData> interactions = new List<InteractionData>();
            IList<XmlDocument> downloads = new List<XmlDocument>();

            // The last argument, 60, matches the UTCBias attribute of Split.xml. The interactions
            // and downloads lists are filled in place.
            new EDIComplianceAssign(document.DocumentElement, interactions, downloads, 60).Assign();

            // Split.xml yields exactly one interaction record, and it must be a phone-in.
            PhoneInComplianceInteractionData phoneIn = Assert.IsType<PhoneInComplianceInteractionData>(Assert.Single(interactions));
            Assert.Equal("5a6b7c8d-9e0f-4a1b-8c2d-3e4f5a6b7c80", phoneIn.EntityId);
            Assert.Equal(new DateTime(2026, 1, 10, 8, 0, 0), phoneIn.InteractionTime);
            Assert.Equal(new DateTime(2025, 12, 1), phoneIn.TherapyStartDate);
            Assert.Equal(212.5, phoneIn.TotalTherapyHours);
            Assert.Equal(230.25, phoneIn.TotalBlowerHours);
            Assert.Equal(27, phoneIn.TotalSessions4Hours);
            Assert.Equal(4711, phoneIn.Checksum);
            Assert.Equal(3, phoneIn.HumidifierSetting);

            // The split-off download is a complete document that the factory imports on its own,
            // here as a RealTime source.
            XMLDeviceDataDownload download = TestData.Import(Assert.Single(downloads));
            Assert.Equal(DeviceDataSource.RealTime, download.DataSource);
            Assert.Equal(new DateTime(2026, 1, 8, 23, 0, 0), Assert.Single(download.ShortTermSessions).SessionStartTime);

            // This removes the InteractionGUID attribute together with its leading space, which
            // makes the split throw with UnableToAssigninteraction.
            XmlDocument noGuid = TestData.Load("Split.xml", " InteractionGUID=\"5a6b7c8d-9e0f-4a1b-8c2d-3e4f5a6b7c80\"", string.Empty);
            XMLImportException exception = Assert.Throws<XMLImportException>(
                () => new EDIComplianceAssign(noGuid.DocumentElement, interactions, downloads, 60).Assign());
            Assert.Equal(XMLImportException.ErrorCodes.UnableToAssigninteraction, exception.ErrorCode);

            // a phone-in with an empty GUID after an interaction with one gets no GUID of another
            interactions.Clear();
            // Replacements run in order. First the GUID text is blanked, which leaves
            // InteractionGUID="". Then a type 3 Interaction with its own GUID is inserted as the
            // first child of the root.
            XmlDocument emptyGuid = TestData.Load("Split.xml", "5a6b7c8d-9e0f-4a1b-8c2d-3e4f5a6b7c80", string.Empty,
                "UTCBias=\"60\">", "UTCBias=\"60\"><Interaction InteractionGUID=\"0f0e0d0c-0b0a-4908-8706-050403020100\"><InteractionType>3</InteractionType></Interaction>");
            new EDIComplianceAssign(emptyGuid.DocumentElement, interactions, downloads, 60).Assign();
            Assert.Equal(Guid.Empty.ToString(), Assert.Single(interactions).EntityId);
        }
    }
}
