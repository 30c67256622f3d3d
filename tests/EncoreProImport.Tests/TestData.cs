/*
 * Shared helpers for the import tests. Load reads a file from the Data folder and edits its text
 * before parsing. Import runs the EncorePro15 factory on the parsed document, optionally under
 * another culture. Statistic picks the one summary of a given type from a session.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

namespace EncoreProImport.Tests
{
    internal static class TestData
    {
        /// <summary>
        /// Loads a file of Data/, each pair of strings after the name replaced first by second.
        /// </summary>
        public static XmlDocument Load(string name, params string[] replacements)
        {
            // The Data folder is resolved against AppContext.BaseDirectory, so the files must sit
            // in the output folder beside the test assembly.
            string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name));
            for (int i = 0; i < replacements.Length; i += 2)
            {
                // Pairs apply in order, and string.Replace changes every match, so a later pair
                // sees the text an earlier one produced. Callers must pass whole pairs, because
                // the replacement is read at i + 1.
                xml = xml.Replace(replacements[i], replacements[i + 1]);
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        public static XMLDeviceDataDownload Import(XmlDocument document)
        {
            // The cast throws InvalidCastException if Create returns anything other than an
            // XMLDeviceDataDownload.
            return (XMLDeviceDataDownload)new DeviceDataFactory(DeviceDataFactory.ImportVersions.EncorePro15).Create(document);
        }

        /// <summary>
        /// Imports the document under the named culture, as on a machine of that locale.
        /// </summary>
        public static XMLDeviceDataDownload Import(XmlDocument document, string cultureName)
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(cultureName);
            try
            {
                return Import(document);
            }
            finally
            {
                // Restored in finally so that an import which throws doesn't leave the thread's
                // culture changed for later code.
                CultureInfo.CurrentCulture = previous;
            }
        }

        public static T Statistic<T>(TherapySession session)
        {
            // Single throws when the session has no statistic of type T or more than one.
            return session.Statistics.OfType<T>().Single();
        }
    }
}
