/*
 * Serializable record naming a device by identifier, unique key and connection type.
 */
using System;

namespace InstallerHelper
{
    [Serializable()]
    public class F2PCTaskInfo
    {
        public string m_DeviceIdentifier;
        public string m_DeviceUniqueKey;
        public uint m_DeviceConnectionType;
    
    }
}
