/*
 * Reads a backed-up XML device list from the temp folder and registers the network devices with
 * StoredDevices. LoadEPM1Devices fills m_listDeviceList, and MigrateDeviceList calls it and adds
 * each non-USB device's port; USB entries are loaded but not registered.
 */
using System;

using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using EasyPrinterManagerV2.Model;
using EasyPrinterManagerV2.Model.Common;
using EasyPrinterManagerV2.ViewModel;

namespace InstallerHelper
{
    public class DeviceListMigrater
    {
        private string m_strVendor;
        private string m_strAppName;

        public List<DeviceInfo> m_listDeviceList;

        public string m_strSelectedDevicePort; 

        public DeviceListMigrater(string strVendor, string strAppName)
        {
            m_strVendor = strVendor;
            m_strAppName = strAppName;
            m_listDeviceList = new List<DeviceInfo>();
        }

        /// <summary>
        /// Returns false only when loading fails. Registration runs only after the whole list has
        /// loaded.
        /// </summary>
        public bool MigrateDeviceList()
        {
            if (LoadEPM1Devices())
            {
                foreach (DeviceInfo objDeviceInfo in m_listDeviceList)
                {
                    if (!objDeviceInfo.isUSB)
                    {
                        EasyPrinterManagerV2.Model.DeviceMgr.StoredDevices.GetInstance().Add(objDeviceInfo.port);
                    }
                }
            }

            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks the sibling printerinfo elements under IDSConfig/section/devicelist. A missing
        /// file, element or attribute throws, and the method returns false while keeping any
        /// entries already added.
        /// </summary>
        public bool LoadEPM1Devices()
        {
            String strConfigPath = Path.GetTempPath() + "\\" + m_strVendor + @"\EPMBackup\Config.xml";

            try
            {
                m_listDeviceList.Clear();
                XDocument doc = XDocument.Load(strConfigPath);
                XElement element = doc.Element("IDSConfig").Element("section").Element("devicelist").Element("printerinfo");

                while (element != null)
                {
                    DeviceInfo objDeviceInfo = new DeviceInfo();

                    // USB devices use portname as both port and identifier; network devices use
                    // ipaddress as the port and macaddress as the identifier.
                    objDeviceInfo.isUSB = element.Attribute("isusb").Value.CompareTo("1") == 0;

                    if (element.Attribute("isusb").Value.CompareTo("1") == 0)
                    {
                        objDeviceInfo.port = element.Attribute("portname").Value;
                        objDeviceInfo.identifier = objDeviceInfo.port;
                    }

                    else
                    {
                        objDeviceInfo.port = element.Attribute("ipaddress").Value;
                        objDeviceInfo.identifier = element.Attribute("macaddress").Value;
                    }

                    objDeviceInfo.deviceid = element.Attribute("deviceid").Value;
                    objDeviceInfo.extdeviceid = element.Attribute("extdevid").Value;
                    m_listDeviceList.Add(objDeviceInfo);
                    // Moves to the next printerinfo sibling; the loop ends when FirstOrDefault
                    // returns null.
                    element = element.ElementsAfterSelf("printerinfo").FirstOrDefault();
                } // end while
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
    }
}
