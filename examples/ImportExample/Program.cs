// Imports an Encore Pro XML export (EDI_Import) and prints what it holds:
// each phone-in compliance record, then each download's sessions with their statistics.
//   dotnet run --project examples/ImportExample -- examples/ImportExample/sample-export.xml
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.Histogram;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Statistics.SessionSummary;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

public static class Program
{
    public static int Main(string[] args)
    {
        // The only argument is the export's path. Any other count prints usage and returns exit
        // code 2; success returns 0.
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: ImportExample <EDI_Import file>");
            return 2;
        }

        // Set before any parsing or printing, so decimal points and the ':' time separator in the
        // format strings below do not depend on the machine's culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        XmlDocument export = new XmlDocument();
        export.Load(args[0]);
        XmlNode ediImport = Utility.GetChildNode(export, "EDI_Import");
        // The bias is in minutes and added to local times to get UTC, so 300 turns 22:00 local
        // into 03:00 UTC the next day. A missing or non-numeric attribute gives 0, which leaves
        // times unchanged.
        double utcBias = Utility.GetSafeDouble(Utility.GetAttributeValueByName(ediImport, "UTCBias"));

        IList<InteractionData> interactions = new List<InteractionData>();
        IList<XmlDocument> downloads = new List<XmlDocument>();
        // Assign fills the two empty lists, and the loops below read them only after it returns.
        new EDIComplianceAssign(ediImport, interactions, downloads, utcBias).Assign();

        foreach (InteractionData interaction in interactions)
        {
            // The cast throws InvalidCastException for any InteractionData of another type.
            PhoneInComplianceInteractionData phoneIn = (PhoneInComplianceInteractionData)interaction;
            Console.WriteLine("Phone-in compliance {0}: recorded {1:yyyy-MM-dd HH:mm}, therapy since {2:yyyy-MM-dd}, therapy {3} h, blower {4} h, sessions of 4 h+ {5}, humidifier {6}, checksum {7}",
                phoneIn.EntityId, phoneIn.InteractionTime, phoneIn.TherapyStartDate, phoneIn.TotalTherapyHours, phoneIn.TotalBlowerHours,
                phoneIn.TotalSessions4Hours, phoneIn.HumidifierSetting, phoneIn.Checksum);
        }

        // One factory serves every download. Create must run before Convert, because Convert fills
        // the new PatientTherapyDeviceData from what Create returned.
        DeviceDataFactory factory = new DeviceDataFactory(DeviceDataFactory.ImportVersions.EncorePro15);
        foreach (XmlDocument download in downloads)
        {
            XMLDeviceDataDownload deviceData = (XMLDeviceDataDownload)factory.Create(download);
            PatientTherapyDeviceData ptd = new PatientTherapyDeviceData();
            factory.Convert(ptd, deviceData);

            Console.WriteLine();
            Console.WriteLine("Download from {0} {1} ({2}, {3}): {4} session(s)",
                deviceData.ModelNumber, deviceData.SerialNumber, deviceData.DataSourceCategory, deviceData.DataSource,
                ptd.Sessions == null ? 0 : ptd.Sessions.Count);
            // A download with a null Sessions list is reported with 0 sessions and skips the
            // session loop.
            if (ptd.Sessions == null)
            {
                continue;
            }

            foreach (TherapySession session in ptd.Sessions)
            {
                // The escaped colon is needed in a TimeSpan custom format. "hh" prints only the
                // hours component, so a duration of 7 h 5 min prints as 07:05.
                Console.WriteLine("  Session {0:yyyy-MM-dd HH:mm} UTC, {1:hh\\:mm} h, {2}, {3} event(s)",
                    session.SessionStartTime, session.Duration, session.TherapyMode, session.EventLog.Count);
                foreach (TherapyStatistic statistic in session.Statistics)
                {
                    Console.WriteLine("    " + Describe(statistic));
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// The checks run in order. A SleepTrendSummary2 or VentilatorTrendSummary2 matches its base
    /// type's branch and shows its own name through GetType().Name. Anything else reaches the
    /// PressureHistogram cast, which throws InvalidCastException if the statistic is not one.
    /// </summary>
    private static string Describe(TherapyStatistic statistic)
    {
        SleepTrendSummary sleep = statistic as SleepTrendSummary;
        if (sleep != null)
        {
            return string.Format("{0}: apnea index {1:0.##}/h, hypopnea index {2:0.##}/h, avg leak {3:0.#}, max leak {4:0.#}, avg pressure {5:0.#}",
                statistic.GetType().Name, sleep.ApneaIndex, sleep.HypopneaIndex, sleep.AvgLeak, sleep.MaxLeak, sleep.AveragePressure);
        }

        SmartAutoTrendSummary smartAuto = statistic as SmartAutoTrendSummary;
        if (smartAuto != null)
        {
            // The indices here are uint, so they print without a number format.
            return string.Format("SmartAutoTrendSummary: apnea index {0}/h, hypopnea index {1}/h, avg pressure {2:0.#}, 90% pressure {3:0.#}, 90% leak {4:0.#}",
                smartAuto.ApneaIndex, smartAuto.HypopneaIndex, smartAuto.AvgPressure, smartAuto.NinetyPctPressure, smartAuto.NinetyPctLeak);
        }

        VentilatorTrendSummary ventilator = statistic as VentilatorTrendSummary;
        if (ventilator != null)
        {
            return string.Format("{0}: breath rate {1:0.#}/min, exhaled tidal volume {2:0} mL, minute ventilation {3:0.##} L/min, IPAP {4:0.#}, EPAP {5:0.#}",
                statistic.GetType().Name, ventilator.AvgBreathRate, ventilator.AvgExhaledTidal, ventilator.MinuteVentilation, ventilator.AvgIPAP, ventilator.AvgEPAP);
        }

        PressureHistogram histogram = (PressureHistogram)statistic;
        List<string> rows = new List<string>();
        foreach (HistogramCountersAtPressure counters in histogram.CountersAtPressure)
        {
            // A pressure with no use-time counter prints 0 s, giving rows such as "10 cmH2O 0 s".
            HistogramCounterStatistic useTime = counters.FindCounterInHistogram(HistogramCounterTypes.UseTime);
            rows.Add(string.Format("{0} cmH2O {1} s", counters.Pressure, useTime == null ? 0 : useTime.Value));
        }

        return "PressureHistogram: " + string.Join(", ", rows);
    }
}
