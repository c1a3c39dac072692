/*
 * Declares shared installer types: a per-device record of port, identifiers and USB flag, plus
 * enums for the installer's operation mode and alert kind.
 */
namespace InstallerHelper
{
    public struct DeviceInfo
    {
        public string port;
        public string identifier;
        public bool isUSB;
        public string deviceid;
        public string extdeviceid;
    }

    public enum INSTALLER_MODE
    {
        INSTALL,
        UNINSTALL,
        REINSTALL,
        UPGRADE,
        MIGRATE,
        RESTARTTRAY,
        ACTIVATESCAN
    };

    public enum ALERT_TYPE
    {
        PRINTER_ALERT,
        EMAIL_ALERT
    };
}
