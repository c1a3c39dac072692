// Stand-in for the product's printer devices (no printers are on this machine): a device is the
// file <port>.xml in the folder named by the environment variable EPM_DEVICES, and whatever is sent
// to it is appended to <port>.log beside it. No file: the device does not answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using EasyPrinterManagerV2.Model.Common;

namespace EasyPrinterManagerV2.Model.DeviceMgr
{
    public class Device
    {
        private string m_strPort;
        private string m_strDeviceId;
        private XElement m_xDeviceData;

        public Device(string strPort) : this(strPort, null)
        {
        }

        public Device(string strPort, string strDeviceId)
        {
            m_strPort = strPort;
            m_strDeviceId = strDeviceId;
        }

        public string Port
        {
            get { return m_strPort; }
        }

        /// <summary>
        /// The device file's root element once Initialize has read it; null when the device does not
        /// answer.
        /// </summary>
        public XElement DeviceData
        {
            get { return m_xDeviceData; }
        }

        /// <summary>
        /// The id the device was made with, else its MAC address, else its port.
        /// </summary>
        public string DeviceUniqueKey
        {
            get { return m_strDeviceId ?? (string)m_xDeviceData?.Attribute("macaddress") ?? m_strPort; }
        }

        public DeviceCapabiltiy Capability
        {
            get { return DeviceCapabiltiy.GetInstance(this); }
        }

        public void Initialize(bool bWait)
        {
            string strPath = GetDeviceFilePath(m_strPort, ".xml");
            m_xDeviceData = File.Exists(strPath) ? XDocument.Load(strPath).Root : null;
        }

        /// <summary>
        /// Appends one request to the device's log; false when the device does not answer.
        /// </summary>
        public static bool Send(string strPort, string strRequest)
        {
            if (!File.Exists(GetDeviceFilePath(strPort, ".xml")))
            {
                return false;
            }
            File.AppendAllText(GetDeviceFilePath(strPort, ".log"), strRequest + Environment.NewLine);
            return true;
        }

        private static string GetDeviceFilePath(string strPort, string strExtension)
        {
            string strFolder = Environment.GetEnvironmentVariable("EPM_DEVICES") ??
                               Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Devices");
            return Path.Combine(strFolder, strPort.Replace(':', '_').Split('%')[0] + strExtension);
        }
    }

    public class DeviceCapabilityData
    {
        public string EXTDEVICEID = "";
        public bool isScantoPCSupported;
    }

    public class DeviceCapabiltiy
    {
        public bool IsUpdatedCompleted;
        public DeviceCapabilityData CapabilityData = new DeviceCapabilityData();

        /// <summary>
        /// The capability is complete only for a device that answered Initialize.
        /// </summary>
        public static DeviceCapabiltiy GetInstance(Device device)
        {
            DeviceCapabiltiy objCapability = new DeviceCapabiltiy();
            if (device.DeviceData != null)
            {
                objCapability.IsUpdatedCompleted = true;
                objCapability.CapabilityData.EXTDEVICEID = (string)device.DeviceData.Attribute("extdeviceid") ?? "";
                objCapability.CapabilityData.isScantoPCSupported = (string)device.DeviceData.Attribute("scan2pc") == "1";
            }
            return objCapability;
        }
    }

    public abstract class DeviceIdentifier
    {
        public string Port;

        public abstract string DeviceUniqueKey { get; }
    }

    public class USBDeviceIdentifier : DeviceIdentifier
    {
        public USBDeviceIdentifier(string strPort)
        {
            Port = strPort;
        }

        public override string DeviceUniqueKey
        {
            get { return Port; }
        }
    }

    public class NetworkDeviceIdentifier : DeviceIdentifier
    {
        public NetworkDeviceIdentifier(string strPort)
        {
            Port = strPort;
        }

        /// <summary>
        /// The device's MAC address; null when the device does not answer.
        /// </summary>
        public override string DeviceUniqueKey
        {
            get
            {
                Device device = new Device(Port);
                device.Initialize(false);
                return (string)device.DeviceData?.Attribute("macaddress");
            }
        }
    }

    /// <summary>
    /// The product's stored device list: a file in EPMAppData with each port once.
    /// </summary>
    public class StoredDevices
    {
        private static StoredDevices m_objInstance = new StoredDevices();

        public static StoredDevices GetInstance()
        {
            return m_objInstance;
        }

        public void Add(string strPort)
        {
            string strPath = AppConfiguration.EPMAppData + "StoredDevices.txt";
            List<string> listPorts = new List<string>(File.Exists(strPath) ? File.ReadAllLines(strPath) : new string[0]);
            if (!listPorts.Contains(strPort))
            {
                File.AppendAllText(strPath, strPort + Environment.NewLine);
            }
        }
    }
}
