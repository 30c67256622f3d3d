/*
 * Holds a parsed device download together with the import version, interaction type and time-zone
 * offset it was created with. The offset is also copied into the base download's TZBias when the
 * object is constructed.
 */
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    public class DeviceData : XMLDeviceDataDownload
    {
        private DeviceDataFactory.ImportVersions importVersion = DeviceDataFactory.ImportVersions.Unknown;
        private InteractionTypes interactionType = InteractionTypes.Unknown;
        double tzOffset;
        public DeviceData(DeviceDataFactory.ImportVersions importVersion, InteractionTypes interactionType, double tzOffset)
            : base()
        {
            this.importVersion = importVersion;
            this.interactionType = interactionType;
            this.tzOffset = tzOffset;
            // TZBias is set from the same value as tzOffset, so TimeZoneOffset and the base bias
            // agree unless TZBias is changed later.
            this.TZBias = tzOffset;
        }

        public DeviceDataFactory.ImportVersions ImportVersionType
        {
            get
            {
                return importVersion;
            }
        }

        public override InteractionTypes InteractionType
        {
            get
            {
                return interactionType;
            }
        }

        public double TimeZoneOffset
        {
            get
            {
                return tzOffset;
            }
        }
    }
}
