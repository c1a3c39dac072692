/*
 * Unregisters the application's user from a device's scan-to-PC and fax-to-PC features. Each
 * method uses its flags to build a USB or network protocol object, then sends an unregister
 * request through it. The fax path first reads saved fax settings from an XML file under the app
 * data folder and sends option XML built from them. The vendor and app name stored at construction
 * are used only by the scan path.
 */
using System;
using EasyPrinterManagerV2.Model.DeviceMgr;
using EasyPrinterManagerV2.Model.ScantoPCSetting;
using EasyPrinterManagerV2.Model.FaxtoPCSetting;
using EasyPrinterManagerV2.Model.Common;
using System.IO;
using System.Xml.Serialization;
using Extensions;

namespace InstallerHelper
{
    public class ScanFaxProtocolHandler
    {
        #region Private_Data_Members
        private string m_strVendor;
        private string m_strAppName;
        #endregion

        public ScanFaxProtocolHandler(string strVendor, string strAppName)
        {
            m_strVendor = strVendor;
            m_strAppName = strAppName;
        }

        public void UnregisterScan2PCUser(string strPort, string strDeviceUniqueID, Boolean IsUSB, Boolean isNonLCD)
        {
            ScanToPCProtocol objScanToPCProtocol = null;
            // Only a device that is both USB and non-LCD gets the USB protocol. For example, IsUSB
            // true with isNonLCD false takes the network branch, as does any network device.
            if (IsUSB && isNonLCD)
            {
                objScanToPCProtocol = new ScanToPCProtocolUSB(strPort, m_strVendor, strDeviceUniqueID, m_strAppName, ScanUIType.NONLCD);
            }
            else
            {
                objScanToPCProtocol = new ScanToPCProtocolNetwork(strPort, m_strVendor, strDeviceUniqueID, m_strAppName);
            }
            objScanToPCProtocol.SendRegistrationXml(REQUEST_TYPE.UNREGISTER);
        }

        public void UnregisterFax2pcUser(string strPort, string strDeviceUniqueID, Boolean IsUSB)
        {

            DeviceIdentifier objDevIdentifier = null;
            FaxToPCSettingsProtocol objFaxToPCSettingsProtocol = null;
            // The identifier chosen here also supplies the DeviceUniqueKey that names the settings
            // folder below.
            if (IsUSB == true)
            {
                objDevIdentifier = new USBDeviceIdentifier(strPort);
                objFaxToPCSettingsProtocol = new USBFaxToPCSettingsProtocol(objDevIdentifier);
            }
            else
            {
                objDevIdentifier = new NetworkDeviceIdentifier(strPort);
                objFaxToPCSettingsProtocol = new NetworkFaxToPCSettingsProtocol(objDevIdentifier);
            }

            // The settings folder is keyed by the identifier's DeviceUniqueKey, not by the
            // strDeviceUniqueID parameter, which this method never uses.
            string strFax2pcFolder = AppConfiguration.EPMAppData + "\\Fax2PC\\" + objDevIdentifier.DeviceUniqueKey;
            string strFilePath = strFax2pcFolder + "\\FaxSettings.xml";
            try
            {
                // With no saved settings file, nothing is sent to the device and the method
                // returns without error.
                if (File.Exists(strFilePath) == true)
                {
                    using (FileStream fStream = new FileStream(strFilePath, FileMode.Open))
                    {
                        XmlSerializer tempXmlSerializer = new XmlSerializer(typeof(FaxtoPCConfiguration));
                        fStream.Position = 0;
                        // The lambda receives the deserialized settings as FaxtoPCConfiguration
                        // and sends the option XML built with false as the unregister request.
                        tempXmlSerializer.Deserialize(fStream).AsExt<object, FaxtoPCConfiguration, FaxtoPCConfiguration>(x =>
                        {
                            objFaxToPCSettingsProtocol.UnregisterUser(x.GetFaxtoPCOptionXML(false));
                            return x;
                        });

                    }

                }
            }
            catch (Exception e)
            {
                // Failures while opening, deserializing or unregistering are only logged, so
                // callers never see an exception from this method.
                LOG.Debug("UnregisterFax2pcUser Exception occured while deSerialization, Message = {0}", e.Message);
            }
        }
    }
}
