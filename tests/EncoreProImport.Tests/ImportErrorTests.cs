/*
 * Checks that the factory refuses bad input with the expected XMLImportException code. ErrorOf
 * runs TestData.Import and returns the code of the exception it must throw. Parse builds small
 * documents inline.
 */
using System.Xml;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Exception;

namespace EncoreProImport.Tests
{
    public class ImportErrorTests
    {
        private static XMLImportException.ErrorCodes ErrorOf(XmlDocument document)
        {
            // Assert.Throws fails the test if nothing is thrown or if the exception is of another
            // type.
            return Assert.Throws<XMLImportException>(() => TestData.Import(document)).ErrorCode;
        }

        private static XmlDocument Parse(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        [Fact]
        public void MissingOrEmptyUTCBiasAndNonDownloadInteractionAreRefused()
        {
            Assert.Equal(XMLImportException.ErrorCodes.XmlImportMissingUTCBiasNode,
                ErrorOf(Parse("<EDI_Import SchemaVersion=\"1\"><Interaction><InteractionType>1</InteractionType></Interaction></EDI_Import>")));
            // A bias made of a single space counts as missing, the same as having no attribute at
            // all.
            Assert.Equal(XMLImportException.ErrorCodes.XmlImportMissingUTCBiasNode,
                ErrorOf(TestData.Load("Classic.xml", "UTCBias=\"300\"", "UTCBias=\" \"")));
            // With a valid bias present, a type 3 Interaction holding a FOSQ child is still
            // refused as a download type the factory does not support.
            Assert.Equal(XMLImportException.ErrorCodes.DownloadTypeNotSupported,
                ErrorOf(Parse("<EDI_Import SchemaVersion=\"1\" UTCBias=\"0\"><Interaction><InteractionType>3</InteractionType><FOSQ /></Interaction></EDI_Import>")));
        }

        [Fact]
        public void UnknownTherapyModeOrComplianceEventIsMalformed()
        {
            Assert.Equal(XMLImportException.ErrorCodes.XMLFileMalformed, ErrorOf(TestData.Load("Classic.xml", "<TMT>1</TMT>", "<TMT>99</TMT>")));
            Assert.Equal(XMLImportException.ErrorCodes.XMLFileMalformed, ErrorOf(TestData.Load("Classic.xml", "<CET>18</CET>", "<CET>99</CET>")));
        }
    }
}
