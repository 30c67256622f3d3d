using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Interfaces;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro
{
    /// <summary>
    /// A device download read from an Encore Pro XML export.
    /// </summary>
    public abstract class XMLDeviceDataDownload : IDeviceDataFormat
    {
        public abstract InteractionTypes InteractionType { get; }

        public DeviceDataSource DataSource { get; set; }

        public SourceCategories DataSourceCategory { get; set; }

        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>The time zone bias of the export in minutes (UTC = local time + bias)</summary>
        public double TZBias { get; protected set; }

        /// <summary>The therapy sessions of the download, empty until one is read</summary>
        public TherapySessions ShortTermSessions { get; set; } = new TherapySessions(InteractionTypes.Unknown);
    }
}
