/*
 * Serializable record of a scanner type plus the device identifier, unique key and connection
 * type.
 */
using System;
using EasyPrinterManagerV2.Model.Common;

namespace InstallerHelper
{
    [Serializable()]
    public class S2PCTaskInfo
    {

        public uint m_ScannerType;
        public string m_DeviceIdentifier;
        public string m_DeviceUniqueKey;
        public uint m_DeviceConnectionType;
    
    }
}
