// Stand-in for the CDA definitions that ship with the CDA task service (not on this machine):
// the constants and the monitor and action records that the installer hands to CDAMgr.
using System;

namespace Cda
{
    public static class CdaDefinitions
    {
        public const uint CDA_TASK_ENUM_TRAY = 0x0001;
        public const uint CDA_TASK_ENUM_MON_CLSID = 0x0002;

        public const uint CDA_TASK_CRT_DEFAULT = 0x0000;
        public const uint CDA_TASK_CRT_ALLUSERS = 0x0001;

        public const uint CDA_MONITOR_TYPE_TRAY_ICON = 1;
        public const uint CDA_MONITOR_TYPE_SCAN2PCMONITOR = 2;
        public const uint CDA_MONITOR_TYPE_FAX2PCMONITOR = 3;
        public const uint CDA_MONITOR_TYPE_ALERTMONITOR = 4;
        public const uint CDA_MONITOR_FLAG_DEFAULT = 0x0000;
        public const uint CDA_TRAY_FLAG_LANG_SEC = 0x0100;

        public const uint CDA_ACTION_TYPE_NA = 0;
        public const uint CDA_ACTION_FLAG_DEFAULT = 0x0000;

        public const uint CDA_MFS_HIDDEN = 0x0002;

        public const uint SCAN2PC_EPM_VERSION1 = 1;
        public const uint SCAN2PC_SCANNER_TYPE_LCD = 1;
        public const uint SCAN2PC_SCANNER_TYPE_NONLCD = 2;
        public const uint SCAN2PC_CONNECTION_TYPE_NETWORK = 1;
        public const uint SCAN2PC_CONNECTION_TYPE_USB = 2;

        /// <summary>
        /// Fax tasks are created with the SCAN2PC connection types, so the fax value is the same.
        /// </summary>
        public const uint FAX2PC_CONNECTION_TYPE_USB = SCAN2PC_CONNECTION_TYPE_USB;
    }

    /// <summary>
    /// The fields every monitor carries; tasks are found by mMonitorCLSID.
    /// </summary>
    public class CDA_MONITOR
    {
        public uint mVersion;
        public uint mType;
        public uint mFlags;
        public Guid mMonitorCLSID;
    }

    public class SYSTRAY_MONITOR : CDA_MONITOR
    {
        public uint mIconID;
        public uint mIconIndex;
        public string mIconPath;
        public string mMenuPath;
        public string mToolTip;
    }

    public class S2PC_CUSTOM_MONITOR : CDA_MONITOR
    {
        public uint mEPMVersion;
        public string mVendorName;
        public uint mScanDeviceType;
        public string mDeviceCommIdentifier;
        public string mDeviceUniqueKey;
        public uint mConnectionType;
    }

    public class F2PC_CUSTOM_MONITOR : CDA_MONITOR
    {
        public string mVendorName;
        public string mDeviceCommIdentifier;
        public string mDeviceUniqueKey;
        public uint mConnectionType;
    }

    public class ALERT_CUSTOM_MONITOR : CDA_MONITOR
    {
        public string mVendorName;
        public uint mAlertTypeFlags;
        public uint mPrinterAlertInterval;
        public uint mEmailAlertInterval;
    }

    public class NONE_ACTION
    {
        public uint mVersion;
        public uint mType;
        public uint mFlags;
        public Guid mClientGuid;
    }
}
