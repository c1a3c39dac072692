/*
 * A serializable record of six public string fields for one device, with no parsing or checks.
 */
using System;
using System.Xml.Serialization;

namespace InstallerHelper
{
    [Serializable]
    public class ScanEnabledDeviceInfo
    {
        public string pid;
        public string vid;
        public string model;
        public string nonelcd;
        public string is_usb;
        public string is_autoauthenticate;
    }
}
