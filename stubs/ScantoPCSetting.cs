// Stand-in for the product's scan-to-PC settings model (its assembly is not on this machine): the
// device's scan capability, the scan profiles and their files, this PC's scan ID and the
// registration requests sent to the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Media;
using System.Xml.Linq;

using EasyPrinterManagerV2.Model.Common;
using EasyPrinterManagerV2.Model.DeviceMgr;

namespace EasyPrinterManagerV2.Model.ScantoPCSetting
{
    public enum Scan2PCSettingsType { IMAGE_TYPE, RESOLUTION, SCAN_SIZE, DOUBLE_SIDED, FILETYPE, OCR_TYPE, OCR_LANGUAGE, ORIGINALTYPE, EXPOSURE_LEVEL, ORIENTATION, QUALITY }
    public enum REQUEST_TYPE { CREATE_REQUEST, UNREGISTER }
    public enum SCANREGISTER_RESPONSE { SCANREGISTER_REGISTER_SUCCESS, SCANREGISTER_REGISTER_FAIL }
    public enum ScanUIType { LCD, NONLCD }
    public enum CompressionType { NONE, CCITTFAX3, LZW, PACKBITS, JPEG }
    public enum QUALITY_VALUE { LOW, MEDIUM, HIGH }
    public enum AFTERACTION { DO_NOTIHING, OPEN_APPLICATION, SEND_TO_EMAIL, SAVEONLY }
    public enum BACKGROUNDREMOVAL_TYPE { AUTOMATIC, MANUAL }
    public enum AUTO_ROTATION_TYPE { AUTO, PORTRAIT, LANDSCAPE }
    public enum AUTO_ROTATION_MODE { LTR, RTL }
    public enum BLANKPAGE_DETECTTYPE { DETECT_TYPE, SEPARATION_TYPE }
    public enum WATERMARKTYPE { TEXT, IMAGE }
    public enum FONT_STYLE { NORMAL, BOLD, ITALIC, BOLD_ITALIC }
    public enum WATERMARK_ANGLE { MODE_HORIZONTAL, MODE_VERTICAL, MODE_CUSTOM }

    [Serializable]
    public class Scan2PCSettingsValue
    {
        public string ID;
        public string Value;
    }

    [Serializable]
    public class Scan2PCSettingsCustomValue : Scan2PCSettingsValue
    {
        public string Width;
        public string Height;
        public string DefaultWidth;
        public string DefaultHeight;
        public string WidthMin;
        public string WidthMax;
        public string HeightMin;
        public string HeightMax;
        public string UNIT;
    }

    [Serializable]
    public class Scan2PCSettingsItem
    {
        public Scan2PCSettingsType Type;
        public string Name;
        public Scan2PCSettingsValue DefaultValue;
        public Scan2PCSettingsValue CurrentValue;
        private List<Scan2PCSettingsValue> m_listDefaultValues = new List<Scan2PCSettingsValue>();

        public List<Scan2PCSettingsValue> DefaultValues
        {
            get { return m_listDefaultValues; }
        }

        public void SetDefaultValues(List<Scan2PCSettingsValue> listDefaultValues)
        {
            m_listDefaultValues = listDefaultValues;
        }

        public Scan2PCSettingsItem Clone()
        {
            return (Scan2PCSettingsItem)MemberwiseClone();
        }
    }

    [Serializable]
    public class Scan2PCSettingCombo : Scan2PCSettingsItem
    {
        private List<Scan2PCSettingsValue> m_listValues = new List<Scan2PCSettingsValue>();

        public List<Scan2PCSettingsValue> VALUES
        {
            get { return m_listValues; }
        }

        public void AddValue(Scan2PCSettingsValue value)
        {
            m_listValues.Add(value);
        }
    }

    /// <summary>
    /// The device's scan settings: one element per Scan2PCSettingsType name in the device file,
    /// with a DefaultValue attribute and one child per option (ID, STRING).
    /// </summary>
    [Serializable]
    public class Scancapability
    {
        [NonSerialized]
        private Device m_objDevice;
        private Dictionary<Scan2PCSettingsType, Scan2PCSettingsItem> m_dicSettingsItems = new Dictionary<Scan2PCSettingsType, Scan2PCSettingsItem>();

        public static Scancapability Instance(Device device)
        {
            Scancapability objCapability = new Scancapability();
            objCapability.m_objDevice = device;
            return objCapability;
        }

        public Dictionary<Scan2PCSettingsType, Scan2PCSettingsItem> SettingsItems
        {
            get { return m_dicSettingsItems; }
        }

        public void UpdateCapability(bool bForce)
        {
            if (m_objDevice.DeviceData == null)
            {
                return;
            }
            foreach (Scan2PCSettingsType type in Enum.GetValues(typeof(Scan2PCSettingsType)))
            {
                IEnumerable<XElement> xSetting = m_objDevice.DeviceData.Elements(type.ToString());
                Scan2PCSettingCombo comboItem = new Scan2PCSettingCombo { Type = type, Name = type.ToString() };
                foreach (XElement xOption in xSetting.Elements())
                {
                    comboItem.AddValue(new Scan2PCSettingsValue { ID = (string)xOption.Attribute("ID"), Value = (string)xOption.Attribute("STRING") });
                }
                string strDefault = (string)xSetting.Attributes("DefaultValue").FirstOrDefault();
                comboItem.DefaultValue = comboItem.VALUES.FirstOrDefault(t => t.ID == strDefault) ?? comboItem.VALUES.FirstOrDefault();
                comboItem.CurrentValue = comboItem.DefaultValue;
                comboItem.SetDefaultValues(new List<Scan2PCSettingsValue>(comboItem.VALUES));
                m_dicSettingsItems[type] = comboItem;
            }
        }

        /// <summary>
        /// A copy whose items are new objects, so a profile's current values stay its own.
        /// </summary>
        public Scancapability Clone()
        {
            Scancapability objCapability = Instance(m_objDevice);
            foreach (KeyValuePair<Scan2PCSettingsType, Scan2PCSettingsItem> item in m_dicSettingsItems)
            {
                objCapability.m_dicSettingsItems[item.Key] = item.Value.Clone();
            }
            return objCapability;
        }
    }

    [Serializable]
    public class OCRSetting
    {
        public bool IsEnabled;
        public bool DeleteOnOCR;
        public uint OCRFormat;
        public uint OCRLanguage;
    }

    [Serializable]
    public class FormatOptions
    {
        public CompressionType Compression;
        public QUALITY_VALUE QualityJPEG;
    }

    [Serializable]
    public class FileSetting
    {
        public OCRSetting OCRSetting = new OCRSetting();
        public FormatOptions FormatOptions = new FormatOptions();
        public string FileFormatid;
        public string Prefix;
        public uint Decoration;
        public string SaveTo;
    }

    [Serializable]
    public class AfterAction
    {
        public AFTERACTION ActionType;
    }

    [Serializable]
    public class BasicSetting
    {
        public FileSetting FileSetting = new FileSetting();
        public AfterAction AfterAction = new AfterAction();
    }

    [Serializable]
    public class BackgroundRemoval
    {
        public bool IsEnabled;
        public BACKGROUNDREMOVAL_TYPE BackgroundRemovalType;
        public uint Amount;
    }

    [Serializable]
    public class EnhanceImage
    {
        public bool DeScreen;
        public bool FringeScreen;
        public bool AutoExposure;
        public bool AutoColorBalance;
        public BackgroundRemoval BackgroundRemoval = new BackgroundRemoval();
    }

    [Serializable]
    public class ImageAutoRotation
    {
        public bool IsEnabled;
        public AUTO_ROTATION_TYPE RotationType;
        public AUTO_ROTATION_MODE RotationMode;
    }

    [Serializable]
    public class BlankPageType
    {
        public bool IsEnabled;
        public BLANKPAGE_DETECTTYPE DetectionType;
    }

    [Serializable]
    public class WatermarkAngle
    {
        public WATERMARK_ANGLE AngleType;
        public uint AngleValue;
    }

    [Serializable]
    public class WatermarkInfo
    {
        public string Text;
        public string Font;
        public uint Size;
        public Color COLOR;
        public FONT_STYLE Style;
        public uint Shade;
        public WatermarkAngle Angle = new WatermarkAngle();
        public string ImageFilepath;
        public bool FirstPageOnly;
    }

    [Serializable]
    public class ImageWatermark
    {
        public bool IsEnabled;
        public WATERMARKTYPE Type;
        public WatermarkInfo Info = new WatermarkInfo();
    }

    [Serializable]
    public class AdjustImage
    {
        public bool AutoCrop;
        public bool AutoStraighten;
        public bool BarcodeSeperation;
        public ImageAutoRotation ImageAutoRotation = new ImageAutoRotation();
        public BlankPageType BlankPageType = new BlankPageType();
        public ImageWatermark ImageWatermark = new ImageWatermark();
    }

    [Serializable]
    public class ImageSetting
    {
        public EnhanceImage EnhanceImage = new EnhanceImage();
        public AdjustImage AdjustImage = new AdjustImage();
    }

    [Serializable]
    public class ScanSetting
    {
        public string ProfileName;
        public BasicSetting BasicSetting = new BasicSetting();
        public ImageSetting ImageSetting = new ImageSetting();
    }

    [Serializable]
    public class ScanProfile
    {
        public string ProfileName;
        public ScanSetting ScanSettingObject;
        public Scancapability ClonedScanCapability;

        public void InitializeHandlers()
        {
            ScanSettingObject = new ScanSetting();
        }

        public void Repair(Scancapability capability)
        {
            ClonedScanCapability = capability.Clone();
        }
    }

    /// <summary>
    /// A device's scan profiles; Applist.xml names them and ScanSettings.xml holds their current
    /// values.
    /// </summary>
    [Serializable]
    public class ScanProfileMgr
    {
        public Scancapability DefaultScanCapability;
        public List<ScanProfile> ProfileList = new List<ScanProfile>();

        public ScanProfileMgr(Device device)
        {
            DefaultScanCapability = Scancapability.Instance(device);
            DefaultScanCapability.UpdateCapability(true);
        }

        public bool SaveApplistXml(string strFolder)
        {
            return SaveXml(strFolder + "\\Applist.xml", new XElement("Applist",
                ProfileList.Select(p => new XElement("App", new XAttribute("Name", p.ProfileName)))));
        }

        public bool SaveScanSettingsXml(string strFolder)
        {
            return SaveXml(strFolder + "\\ScanSettings.xml", new XElement("ScanSettings",
                ProfileList.Select(p => new XElement("Profile", new XAttribute("Name", p.ProfileName),
                    p.ClonedScanCapability.SettingsItems.Values.Where(i => i.CurrentValue != null).Select(i => new XElement(i.Type.ToString(), i.CurrentValue.ID))))));
        }

        private static bool SaveXml(string strPath, XElement xRoot)
        {
            try
            {
                xRoot.Save(strPath);
            }
            catch (Exception ex)
            {
                LOG.Debug("ScanProfileMgr Exception occured while saving {0}, Message = {1}", strPath, ex.Message);
                return false;
            }
            return true;
        }
    }

    public static class Scan2PCUtility
    {
        public static string GetScanConfigPath(string strVendor, string strAppName, string strDeviceId)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + strVendor + "\\" + strAppName + "\\Scan2PC\\" + strDeviceId;
        }

        public static string GetScan2PCProfilePath(string strVendor, string strAppName, string strDeviceId)
        {
            return GetScanConfigPath(strVendor, strAppName, strDeviceId) + "\\Profile";
        }
    }

    /// <summary>
    /// This PC's scan ID on one device; GenerateXml writes it as ScanIDReg.xml into the device's
    /// scan config folder.
    /// </summary>
    [Serializable]
    public class ScanID
    {
        public bool m_propPinEnabled;
        public string m_propUserPin;
        private string m_strUserID;
        private string m_strUniqueID;
        private string m_strVendor;
        private string m_strAppName;
        private string m_strDeviceId;

        protected ScanID(string strUserID, string strUniqueID, string strVendor, string strAppName, string strDeviceId)
        {
            m_strUserID = strUserID;
            m_strUniqueID = strUniqueID;
            m_strVendor = strVendor;
            m_strAppName = strAppName;
            m_strDeviceId = strDeviceId;
        }

        public bool GenerateXml()
        {
            try
            {
                XElement xRegi = new XElement("S2PC_Regi", new XAttribute("UserID", m_strUserID), new XAttribute("UniqueID", m_strUniqueID));
                if (m_propPinEnabled)
                {
                    xRegi.Add(new XAttribute("PIN", m_propUserPin));
                }
                new XElement("root", xRegi).Save(Scan2PCUtility.GetScanConfigPath(m_strVendor, m_strAppName, m_strDeviceId) + "\\ScanIDReg.xml");
            }
            catch (Exception ex)
            {
                LOG.Debug("ScanID Exception occured while GenerateXml, Message = {0}", ex.Message);
                return false;
            }
            return true;
        }
    }

    [Serializable]
    public class ScanIDUSB : ScanID
    {
        public ScanIDUSB(string strVendor, string strAppName, string strDeviceId)
            : base(Environment.UserName, strDeviceId, strVendor, strAppName, strDeviceId)
        {
        }
    }

    [Serializable]
    public class ScanIDNetwork : ScanID
    {
        public ScanIDNetwork(string strUserID, string strUniqueID, string strVendor, string strAppName, string strMacAddr)
            : base(strUserID, strUniqueID, strVendor, strAppName, strMacAddr)
        {
        }
    }

    /// <summary>
    /// Sends the saved ScanIDReg.xml of one device with a request type.
    /// </summary>
    public abstract class ScanToPCProtocol
    {
        private string m_strPort;
        private string m_strRegPath;

        protected ScanToPCProtocol(string strPort, string strVendor, string strUniqueID, string strAppName)
        {
            m_strPort = strPort;
            m_strRegPath = Scan2PCUtility.GetScanConfigPath(strVendor, strAppName, strUniqueID) + "\\ScanIDReg.xml";
        }

        public bool SendRegistrationXml(REQUEST_TYPE type)
        {
            string strRegXml = File.Exists(m_strRegPath) ? XDocument.Load(m_strRegPath).Root.ToString(SaveOptions.DisableFormatting) : "";
            return Device.Send(m_strPort, type + " " + strRegXml);
        }
    }

    public class ScanToPCProtocolUSB : ScanToPCProtocol
    {
        public ScanToPCProtocolUSB(string strPort, string strVendor, string strUniqueID, string strAppName, ScanUIType uiType)
            : base(strPort, strVendor, strUniqueID, strAppName)
        {
        }
    }

    public class ScanToPCProtocolNetwork : ScanToPCProtocol
    {
        public ScanToPCProtocolNetwork(string strPort, string strVendor, string strUniqueID, string strAppName)
            : base(strPort, strVendor, strUniqueID, strAppName)
        {
        }
    }

    /// <summary>
    /// The scan-to-PC settings of one device, kept in the profile store of the product's own
    /// vendor and application folder.
    /// </summary>
    public class ScantoPCSettings
    {
        private Device m_objDevice;
        private ScanProfileMgr m_objProfileMgr;

        public ScantoPCSettings(Device device)
        {
            m_objDevice = device;
        }

        private string ProfilePath
        {
            get { return Scan2PCUtility.GetScan2PCProfilePath(AppConfiguration.MFG, AppConfiguration.ApplicationName, m_objDevice.DeviceUniqueKey); }
        }

        /// <summary>
        /// Reads the profile store; without one, a single default profile from the capability.
        /// </summary>
        public void LoadSettings()
        {
            string strStorePath = ProfilePath + "\\" + m_objDevice.DeviceUniqueKey;
            if (File.Exists(strStorePath))
            {
                using (Stream stream = File.OpenRead(strStorePath))
                {
                    m_objProfileMgr = (ScanProfileMgr)new BinaryFormatter().Deserialize(stream);
                }
                return;
            }
            m_objProfileMgr = new ScanProfileMgr(m_objDevice);
            ScanProfile objProfile = new ScanProfile();
            objProfile.InitializeHandlers();
            objProfile.Repair(m_objProfileMgr.DefaultScanCapability);
            objProfile.ProfileName = "Default";
            m_objProfileMgr.ProfileList.Add(objProfile);
        }

        public void SaveProfiles()
        {
            Directory.CreateDirectory(ProfilePath);
            using (Stream stream = new FileStream(ProfilePath + "\\" + m_objDevice.DeviceUniqueKey, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, m_objProfileMgr);
            }
            string strConfigPath = Scan2PCUtility.GetScanConfigPath(AppConfiguration.MFG, AppConfiguration.ApplicationName, m_objDevice.DeviceUniqueKey);
            m_objProfileMgr.SaveApplistXml(strConfigPath);
            m_objProfileMgr.SaveScanSettingsXml(strConfigPath);
        }

        /// <summary>
        /// Sends this PC's registration with the profile names; success only when the device answers
        /// and supports scan to PC.
        /// </summary>
        public SCANREGISTER_RESPONSE EnableScanToPC(REQUEST_TYPE type, string strHostName, string strPin, bool bPinEnabled)
        {
            XElement xRegi = new XElement("S2PC_Regi", new XAttribute("HostName", strHostName), new XAttribute("PinEnabled", bPinEnabled ? "1" : "0"), new XAttribute("PIN", strPin),
                                          m_objProfileMgr.ProfileList.Select(p => new XElement("App", p.ProfileName)));
            if (Device.Send(m_objDevice.Port, type + " " + xRegi.ToString(SaveOptions.DisableFormatting)) && m_objDevice.Capability.CapabilityData.isScantoPCSupported)
            {
                return SCANREGISTER_RESPONSE.SCANREGISTER_REGISTER_SUCCESS;
            }
            return SCANREGISTER_RESPONSE.SCANREGISTER_REGISTER_FAIL;
        }
    }
}
