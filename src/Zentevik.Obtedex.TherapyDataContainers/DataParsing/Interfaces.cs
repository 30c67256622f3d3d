using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.Interfaces
{
    /// <summary>
    /// Device data read from a download, in the format it came in.
    /// </summary>
    public interface IDeviceDataFormat
    {
    }

    /// <summary>
    /// Reads device data from an XML download and converts it to patient therapy device data.
    /// </summary>
    public interface IDeviceDataFormatFactoryFromXML
    {
        IDeviceDataFormat Create(XmlDocument xmlDataDownload);

        void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf);
    }
}

namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    // DeviceDataFactory imports this namespace; no type of it is used.
}
