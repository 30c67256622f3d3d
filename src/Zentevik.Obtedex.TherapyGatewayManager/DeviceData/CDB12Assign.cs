namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System.Xml;

    using Zentevik.Obtedex.TherapyDataContainers.Exception;
    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.PTD;

    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
    using Zentevik.Obtedex.TherapyParsing.Common;

    public class CDB12Assign : TherapyDataAssignBase 
    {
        public CDB12Assign(XmlNode xmlNodeDeviceDataDownload, XMLDeviceDataDownload xmlDeviceDataDownload, double tzOffset)
            : base(xmlNodeDeviceDataDownload, xmlDeviceDataDownload, tzOffset)
        {

        }

        public override void Assign()
        {
            XmlNode xmlNodeVentTherapyData = Utility.GetChildNode(this.xmlNodeDeviceDataDownload, "CDB12TherapyData");
           
            if (xmlNodeVentTherapyData != null)
            {
                if (xmlNodeVentTherapyData.HasChildNodes)
                {
                    // assign general device settings
                    AssignCDB12DevceLevelDataItems(xmlNodeVentTherapyData);
                    
                    // assign patients, sessions and sets do a helper method
                    AssignCDB12SessionData(xmlNodeVentTherapyData);                                        
                }
            }
        }
    }
}
