// Stand-in for the product's fax-to-PC settings model (its assembly is not on this machine): the
// fax settings that XmlSerializer writes as FaxSettings.xml, and the requests sent to the device.
using System;
using System.Xml.Linq;
using System.Xml.Serialization;

using EasyPrinterManagerV2.Model.DeviceMgr;

namespace EasyPrinterManagerV2.Model.FaxtoPCSetting
{
    public class FaxtoPCConfiguration
    {
        public enum ImageType { PDF, TIFF }
        public enum FaxtoPCAction { FAXALERT, FAXVIEWER, FAXQUITE }

        public ImageType FaxImageType;
        public FaxtoPCFilePath FileName;
        public bool IsPrintFax;
        public FaxtoPCAction Action;
        public bool IsEnabled;

        /// <summary>
        /// The fax options as the device takes them, with the given enabled flag.
        /// </summary>
        public string GetFaxtoPCOptionXML(bool bEnable)
        {
            return new XElement("F2PC_Option", new XAttribute("Enable", bEnable ? "1" : "0"), new XAttribute("ImageType", FaxImageType),
                                new XAttribute("Action", Action), new XAttribute("PrintFax", IsPrintFax ? "1" : "0")).ToString(SaveOptions.DisableFormatting);
        }
    }

    [XmlInclude(typeof(BasicFaxtoPCFileNaming))]
    [XmlInclude(typeof(DateFolderFaxtoPCFileNaming))]
    [XmlInclude(typeof(SenderFolderFaxtoPCFileNaming))]
    public abstract class FaxtoPCFilePath
    {
        public enum FileNamingType { FileNaming, DateFolder, SenderFolder }

        public FileNamingType NamingType;
        public string PreFix;
        public string StoredLocation;
    }

    public class BasicFaxtoPCFileNaming : FaxtoPCFilePath
    {
    }

    public class DateFolderFaxtoPCFileNaming : FaxtoPCFilePath
    {
    }

    public class SenderFolderFaxtoPCFileNaming : FaxtoPCFilePath
    {
    }

    public abstract class FaxToPCSettingsProtocol
    {
        private DeviceIdentifier m_objDeviceIdentifier;

        protected FaxToPCSettingsProtocol(DeviceIdentifier objDeviceIdentifier)
        {
            m_objDeviceIdentifier = objDeviceIdentifier;
        }

        public bool UnregisterUser(string strOptionXml)
        {
            return Device.Send(m_objDeviceIdentifier.Port, "UNREGISTER " + strOptionXml);
        }
    }

    public class USBFaxToPCSettingsProtocol : FaxToPCSettingsProtocol
    {
        public USBFaxToPCSettingsProtocol(DeviceIdentifier objDeviceIdentifier) : base(objDeviceIdentifier)
        {
        }
    }

    public class NetworkFaxToPCSettingsProtocol : FaxToPCSettingsProtocol
    {
        public NetworkFaxToPCSettingsProtocol(DeviceIdentifier objDeviceIdentifier) : base(objDeviceIdentifier)
        {
        }
    }
}
