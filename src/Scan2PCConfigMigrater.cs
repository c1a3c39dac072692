/*
 * Migrates a backed-up scan-to-PC setup from the vendor's EPMBackup folder under the user temp
 * path into per-device scan configuration. It writes credential files, serialized profile sets,
 * scanner-info XML and a scheduled scan task. The two-argument constructor reads
 * ScanActivatedDeviceInfo.xml into a dictionary keyed by device port, and CreateScan2pcTask
 * depends on that dictionary. MigrateScanProfile stores the device's scan capability in a field.
 * The profile loaders read that field, so they only resolve setting values after
 * MigrateScanProfile has set it. Each public step reports failure by returning false; exceptions
 * do not reach the caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Media;
using System.Collections.Generic;

using Microsoft.Win32.TaskScheduler;

using EasyPrinterManagerV2.Model.Common;
using EasyPrinterManagerV2.Model.DeviceMgr;
using EasyPrinterManagerV2.Model.ScantoPCSetting;
using ScantoPCSetting = EasyPrinterManagerV2.Model.ScantoPCSetting;

namespace InstallerHelper
{
    /// <summary>
    /// Holds the vendor and application names that every output path is built from, plus per-device
    /// state shared between the migration steps. Each public method handles one device, identified
    /// by its port text and its device identifier.
    /// </summary>
    public class Scan2PCConfigMigrater
    {
        private string m_strVendor;   // company name of customer
        private string m_strAppName;  // app name of customer

        /// <summary>
        /// Keyed by the text content of each &lt;device&gt; element in ScanActivatedDeviceInfo.xml,
        /// which CreateScan2pcTask matches against its port argument. It stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private Dictionary<string, ScanEnabledDeviceInfo> m_dicScanEnabledDeviceInfo;

        /// <summary>
        /// Assigned in MigrateScanProfile before any profile is parsed. LoadValue and the custom
        /// scan-size branch look up capability defaults through it; if it is unset, those lookups
        /// throw and the affected settings are skipped.
        /// </summary>
        private ScantoPCSetting.Scancapability m_objScancapability;

        private Dictionary<ScantoPCSetting.Scan2PCSettingsType, ScantoPCSetting.Scan2PCSettingsItem> m_settingsItems = new Dictionary<ScantoPCSetting.Scan2PCSettingsType, ScantoPCSetting.Scan2PCSettingsItem>();

        private List<string> m_listScanActivatedDevices = new List<string>();
        #region constructor/destructor



        /// <summary>
        /// Leaves the vendor name, application name and device dictionary null, so
        /// CreateScan2pcTask cannot find any device and returns false.
        /// </summary>
        public Scan2PCConfigMigrater()
        {
        }

        public Scan2PCConfigMigrater(string strVendor, string strAppName)
        {
            m_strVendor = strVendor;
            m_strAppName = strAppName;

            // Runs after the names are stored because the backup path includes the vendor. A
            // missing or malformed file is swallowed here, leaving the dictionary empty or partly
            // filled.
            LoadScanActivatedDeviceInfo();
        }

        #endregion constructor/destructor

        #region public method

        /// <summary>
        /// For USB devices, builds the credential from the vendor, application and identifier
        /// alone. For network devices, it searches pcscanactivationcred.xml for the first
        /// &lt;device&gt; whose text equals strPort and builds the credential from that element's
        /// attributes. Either way it serializes the credential to ScanID.bin and returns
        /// GenerateXml's result. It returns false on any exception, or when no device matches.
        /// </summary>
        public bool MigrateScanCredential(string strPort, string strDevIdentifier, bool bIsUSB)
        {
            try
            {
                if (bIsUSB)
                {
                    ScanID scanCred = new ScanIDUSB(m_strVendor, m_strAppName, strDevIdentifier);

                    // CreateDirectory has no effect when the folder already exists; it guarantees
                    // File.Open below has a folder to create the file in.
                    Directory.CreateDirectory(Scan2PCUtility.GetScanConfigPath(m_strVendor, m_strAppName, strDevIdentifier));

                    // The same folder path is computed again rather than reused, so both calls
                    // must stay in step if the path logic changes.
                    string strScanIDPath = Scan2PCUtility.GetScanConfigPath(m_strVendor, m_strAppName, strDevIdentifier) + "\\" + "ScanID.bin";

                    //Serialize
                    Stream stream = File.Open(strScanIDPath, FileMode.Create);
                    // FileMode.Create above truncates any existing ScanID.bin, so a repeated
                    // migration replaces the earlier credential instead of appending to it.
                    BinaryFormatter bFormatter = new BinaryFormatter();
                    bFormatter.Serialize(stream, scanCred);
                    stream.Close();

                    // The binary file is already written at this point, so a false result from
                    // GenerateXml still leaves ScanID.bin on disk.
                    return scanCred.GenerateXml();
                }
                else
                {
                    // Reads from the same backup tree as the other migration steps:
                    // <temp>\<vendor>\EPMBackup\ScanConfig.
                    string strConfigPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\ScanConfig\\pcscanactivationcred.xml";

                     using (XmlReader configReader = XmlReader.Create(strConfigPath))
                     {
                         // ReadStartElement throws when the root is not <activationlist>; the
                         // outer catch then turns that into a false return.
                         configReader.ReadStartElement("activationlist");
                         configReader.MoveToContent();

                         // ReadElementString below consumes the whole <device> element and
                         // MoveToContent skips the white space after it, so the loop ends at the
                         // first element not named "device".
                         while (configReader.Name.CompareTo("device") == 0)
                         {
                             // All attributes are read before ReadElementString, because that call
                             // moves the reader past the element and its attributes.
                             string strUserID = configReader.GetAttribute("userid");
                             string strMacAddr = configReader.GetAttribute("macaddress");
                             // When a device entry has no macaddress attribute, the caller's
                             // identifier names the output folder instead.
                             if (strMacAddr == null)
                             {
                                 strMacAddr = strDevIdentifier;
                             }
                             string strPassword = configReader.GetAttribute("password");
                             string strUniqueID = configReader.GetAttribute("uniqueid");

                             // Plain string equality, so the port must match the element text
                             // exactly, including case and surrounding spaces.
                             if (strPort == configReader.ReadElementString())
                             {
                                 ScanID scanCred = new ScanIDNetwork(strUserID, strUniqueID, m_strVendor, m_strAppName, strMacAddr);
                                 // An empty password attribute produces a credential with the PIN
                                 // disabled; any non-empty text becomes the user PIN.
                                 if (strPassword.Length != 0)
                                 {
                                     scanCred.m_propPinEnabled = true;
                                     scanCred.m_propUserPin = strPassword;
                                 }
                                 else
                                 {
                                     scanCred.m_propPinEnabled = false;
                                 }

                                 // The folder here is named after the MAC address (or the fallback
                                 // identifier), not directly after strDevIdentifier as in the USB
                                 // branch.
                                 Directory.CreateDirectory(Scan2PCUtility.GetScanConfigPath(m_strVendor, m_strAppName, strMacAddr));
                                 string strScanIDPath = Scan2PCUtility.GetScanConfigPath(m_strVendor, m_strAppName, strMacAddr) + "\\" + "ScanID.bin";

                                 //Serialize
                                 Stream stream = File.Open(strScanIDPath, FileMode.Create);
                                 BinaryFormatter bFormatter = new BinaryFormatter();
                                 bFormatter.Serialize(stream, scanCred);
                                 stream.Close();

                                 // Returns on the first match, so later <device> entries with the
                                 // same port are never read.
                                 return scanCred.GenerateXml();
                             }
                             configReader.MoveToContent();
                         }

                         configReader.Close();
                     }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Rebuilds one device's scan profiles from PCScanConfig\&lt;port file&gt;.xml. Every
        /// &lt;profile&gt; except the one named "Default" becomes a ScanProfile added to a
        /// ScanProfileMgr. The manager is then binary-serialized to the profile folder, and its
        /// applist and scan-settings XML are written to the device config folder. It returns false
        /// when device initialization, any save step or any exception fails.
        /// </summary>
        public bool MigrateScanProfile(string strPort, string strDevIdentifier)
        {
            // Only the Device object gets the lower-cased identifier; every path below uses
            // strDevIdentifier exactly as passed.
            Device objDevice = new Device(strPort, strDevIdentifier.ToLower());

            if (!Helper.InitializeDevice(ref objDevice))
            {
                return false;
            }

            // Must run before the profile loop, because LoadValue resolves each setting's display
            // value from this capability's DefaultValues.
            m_objScancapability = Scancapability.Instance(objDevice);
            m_objScancapability.UpdateCapability(true);

            // GetFileNameFromIPAddr turns the port text into a file-system-safe name, so this file
            // name matches the one SaveScannerInfoXml uses under DeviceCaps.
            string strConfigPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\ScanConfig\\PCScanConfig\\" + GetFileNameFromIPAddr(strPort) + ".xml";

            ScanProfileMgr profileMgr = new ScanProfileMgr(objDevice);

            try
            {
                XDocument xDoc = XDocument.Load(strConfigPath);

                // A missing <pcscansettings> or <profiles> element throws and yields false. A
                // missing <profile> makes the loop below run zero times, so the manager is saved
                // without migrated profiles.
                XElement xProfileElem = xDoc.Element("pcscansettings").Element("profiles").Element("profile");

                while(xProfileElem != null)
                {
                    // Each profile starts from handlers initialized and values repaired against
                    // the device defaults. The XML then overlays only the settings it supplies.
                    ScanProfile objScanProfile = new ScanProfile();
                    objScanProfile.InitializeHandlers();
                    objScanProfile.Repair(profileMgr.DefaultScanCapability);

                    // Skips the built-in "Default" profile. A profile without a displayname
                    // attribute throws here and aborts the whole migration with false.
                    if (xProfileElem.Attribute("displayname").Value.CompareTo("Default") == 0)
                    {
                        // The cast assumes the next sibling node is an element; any other node
                        // type there throws and ends the migration with false.
                        xProfileElem = (XElement)xProfileElem.NextNode;
                        continue;
                    }

                    objScanProfile.ProfileName = xProfileElem.Attribute("displayname").Value;
                    objScanProfile.ScanSettingObject.ProfileName = objScanProfile.ProfileName;

                    if (!LoadBasicSetting(xProfileElem.Element("basic"), ref objScanProfile))
                    {
                        return false;
                    }

                    // The chained Element calls throw before the loader runs when <imagesetup> is
                    // absent. Both that and a false return from the loader abandon the migration
                    // before anything is saved.
                    if (!LoadImageEnhanceSetting(xProfileElem.Element("imagesetup").Element("enhancements"), ref objScanProfile))
                    {
                        return false;
                    }

                    if (!LoadImageAdjustmentSettings(xProfileElem.Element("imagesetup").Element("imageadjustment"), ref objScanProfile))
                    {
                        return false;
                    }

                    // Profiles are appended in document order, after whatever list the manager
                    // already holds.
                    profileMgr.ProfileList.Add(objScanProfile);

                    xProfileElem = (XElement)xProfileElem.NextNode;
                }

                string strProfilePath = Scan2PCUtility.GetScan2PCProfilePath(m_strVendor, m_strAppName, strDevIdentifier);

                Directory.CreateDirectory(strProfilePath);

                // The profile file is the bare device identifier with no extension, inside the
                // vendor/application profile folder.
                string strDeviceProfilePath = strProfilePath + "\\" + strDevIdentifier;

                // FileMode.Create replaces an earlier profile file for this device.
                using (Stream stream = new FileStream(strDeviceProfilePath, FileMode.Create))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, profileMgr);
                    stream.Close();
                }

                // Both XML files go to the device config folder. The binary profile file has
                // already been written when either save fails.
                if (!profileMgr.SaveApplistXml(Scan2PCUtility.GetScanConfigPath(m_strVendor, m_strAppName, strDevIdentifier)))
                {
                    return false;
                }

                if (!profileMgr.SaveScanSettingsXml(Scan2PCUtility.GetScanConfigPath(m_strVendor, m_strAppName, strDevIdentifier)))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LOG.Debug("MigrateScanProfile Exception occured while MigrateScanProfile, Message = {0}", ex.Message);
                return false;
            }

            return true;
        }

        #endregion public method

        #region private method

        /// <summary>
        /// Each basic setting is read in its own try block, so a missing or malformed element skips
        /// only that setting and the profile keeps its repaired default. The method always returns
        /// true, even when xElem is null and every block fails.
        /// </summary>
        private bool LoadBasicSetting(XElement xElem, ref ScantoPCSetting.ScanProfile objScanProfile)
        {
            try
            {
                // This instance is replaced before each use in the OCR branch, so every settings
                // item gets its own value object.
                ScantoPCSetting.Scan2PCSettingsValue scanSettingValue = new ScantoPCSetting.Scan2PCSettingsValue();

                try
                {
                    LoadValue(xElem.Element("imagetype"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.IMAGE_TYPE);
                }
                catch (Exception ex) { }

                try
                {
                    LoadValue(xElem.Element("resolution"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.RESOLUTION);
                }
                catch (Exception ex) { }

                try
                {
                    // For SIZE_CUSTOM, width and height come from the CURRENT attributes. The
                    // display text is copied from the capability default with the same ID; if no
                    // default matches, Value keeps whatever a new Scan2PCSettingsCustomValue
                    // starts with.
                    if (xElem.Element("scansize").Element("type").Value.CompareTo("SIZE_CUSTOM") == 0)
                    {
                        Scan2PCSettingsCustomValue customScansize = new Scan2PCSettingsCustomValue();
                        customScansize.ID            = xElem.Element("scansize").Element("type").Value;
                        customScansize.Width         = xElem.Element("scansize").Element("CustomWidth").Attribute("CURRENT").Value;
                        customScansize.Height        = xElem.Element("scansize").Element("CustomHeight").Attribute("CURRENT").Value;
                        foreach (Scan2PCSettingsValue value in m_objScancapability.SettingsItems[ScantoPCSetting.Scan2PCSettingsType.SCAN_SIZE].DefaultValues)
                        {
                            if (customScansize.ID == value.ID)
                            {
                                customScansize.Value = value.Value;
                                break;
                            }
                        }
                        // Writes into the profile's cloned capability, so the shared capability in
                        // m_objScancapability is not modified.
                        objScanProfile.ClonedScanCapability.SettingsItems[ScantoPCSetting.Scan2PCSettingsType.SCAN_SIZE].CurrentValue = customScansize;
                    }
                    else
                    {
                        LoadValue(xElem.Element("scansize").Element("type"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.SCAN_SIZE);
                    }
                }
                catch (Exception ex) { }

                try
                {
                    LoadValue(xElem.Element("duplex"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.DOUBLE_SIDED);
                }
                catch (Exception ex) { }

                try
                {
                    int temp = 0;
                    // A numeric selectedtype marks an OCR format and any other text is a file-type
                    // ID. For example, "2" parses and takes the OCR branch with OCRFormat 2, while
                    // non-numeric text goes to the else branch.
                    if (Int32.TryParse(xElem.Element("format").Element("selectedtype").Value, out temp))
                    {
                        scanSettingValue = new ScantoPCSetting.Scan2PCSettingsValue();
                        scanSettingValue.Value = "";
                        scanSettingValue.ID = xElem.Element("format").Element("selectedtype").Value;
                        // OCR entries get an empty display value and their IDs are stored as read;
                        // they are not looked up in the capability defaults.
                        objScanProfile.ClonedScanCapability.SettingsItems[ScantoPCSetting.Scan2PCSettingsType.OCR_TYPE].CurrentValue = scanSettingValue;

                        scanSettingValue = new ScantoPCSetting.Scan2PCSettingsValue();
                        scanSettingValue.Value = "";
                        scanSettingValue.ID = xElem.Element("ocr").Element("ocrlanguage").Value;
                        objScanProfile.ClonedScanCapability.SettingsItems[ScantoPCSetting.Scan2PCSettingsType.OCR_LANGUAGE].CurrentValue = scanSettingValue;

                        objScanProfile.ScanSettingObject.BasicSetting.FileSetting.OCRSetting.IsEnabled = true;
                        // Only the exact text "1" enables delete-on-OCR; any other value disables
                        // it.
                        objScanProfile.ScanSettingObject.BasicSetting.FileSetting.OCRSetting.DeleteOnOCR = xElem.Element("ocr").Element("deleteonocr").Value.CompareTo("1") == 0;
                        objScanProfile.ScanSettingObject.BasicSetting.FileSetting.OCRSetting.OCRFormat = Convert.ToUInt32(xElem.Element("format").Element("selectedtype").Value);
                        objScanProfile.ScanSettingObject.BasicSetting.FileSetting.OCRSetting.OCRLanguage = Convert.ToUInt32(xElem.Element("format").Element("ocrlanguage").Value);
                    }
                    else
                    {
                        // The file type is stored twice: as the capability's current value via
                        // LoadValue and as the raw ID in FileFormatid.
                        LoadValue(xElem.Element("format").Element("selectedtype"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.FILETYPE);
                        objScanProfile.ScanSettingObject.BasicSetting.FileSetting.FileFormatid = xElem.Element("format").Element("selectedtype").Value;
                    }
                }
                catch (Exception ex) { }

                try
                {
                    LoadValue(xElem.Element("OriginalType"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.ORIGINALTYPE);
                }
                catch (Exception ex) { }

                try
                {
                    LoadValue(xElem.Element("DarknessN"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.EXPOSURE_LEVEL);
                }
                catch (Exception ex) { }

                try
                {
                    LoadValue(xElem.Element("OrientationP"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.ORIENTATION);
                }
                catch (Exception ex) { }

                try
                {
                    LoadValue(xElem.Element("Quality"), ref objScanProfile, ScantoPCSetting.Scan2PCSettingsType.QUALITY);
                }
                catch (Exception ex) { }

                try
                {
                    string strCompressionValue = "";
                    // The image type decides which compression element is read: COLOR_MONO uses
                    // tiffcompressionmono, every other type uses tiffcompressioncolor. A
                    // compression name not listed below leaves the profile's compression
                    // unchanged.
                    if (xElem.Element("imagetype").Value.CompareTo("COLOR_MONO") == 0)
                    {
                        strCompressionValue = xElem.Element("format").Element("tiffcompressionmono").Value;
                    }
                    else
                    {
                        strCompressionValue = xElem.Element("format").Element("tiffcompressioncolor").Value;
                    }

                    switch (strCompressionValue)
                    {
                        case "CCITTFAX3":
                            objScanProfile.ScanSettingObject.BasicSetting.FileSetting.FormatOptions.Compression = ScantoPCSetting.CompressionType.CCITTFAX3;
                            break;
                        case "LZW":
                            objScanProfile.ScanSettingObject.BasicSetting.FileSetting.FormatOptions.Compression = ScantoPCSetting.CompressionType.LZW;
                            break;
                        case "PACKBITS":
                            objScanProfile.ScanSettingObject.BasicSetting.FileSetting.FormatOptions.Compression = ScantoPCSetting.CompressionType.PACKBITS;
                            break;
                        case "JPEG":
                            objScanProfile.ScanSettingObject.BasicSetting.FileSetting.FormatOptions.Compression = ScantoPCSetting.CompressionType.JPEG;
                            break;
                    }
                }
                catch (Exception ex) { }

                try
                {
                    // Walks the <type> siblings starting at the first one and stops at the one
                    // whose id equals selectedtype. If none matches, QualityJPEG keeps its
                    // repaired default.
                    XElement xElemEntity = xElem.Element("format").Element("type");
                    while (xElemEntity != null)
                    {
                        if (xElemEntity.Attribute("id").Value.CompareTo(xElem.Element("format").Element("selectedtype").Value) == 0)
                        {
                            // The numeric quality is cast directly to QUALITY_VALUE, so the stored
                            // number must be a value of that enum to mean anything to later code.
                            objScanProfile.ScanSettingObject.BasicSetting.FileSetting.FormatOptions.QualityJPEG = (ScantoPCSetting.QUALITY_VALUE)(Convert.ToUInt32(xElemEntity.Element("quality").Value));
                            break;
                        }
                        xElemEntity = (XElement)xElemEntity.NextNode;
                    }
                }
                catch (Exception ex) { }

                try
                {
                    // Prefix is assigned before the decoration conversion, so a non-numeric
                    // decoration still keeps the migrated prefix.
                    objScanProfile.ScanSettingObject.BasicSetting.FileSetting.Prefix = xElem.Element("format").Element("prefix").Value;
                    objScanProfile.ScanSettingObject.BasicSetting.FileSetting.Decoration = Convert.ToUInt32(xElem.Element("format").Element("decoration").Value);
                }
                catch (Exception ex) { }

                try
                {
                    objScanProfile.ScanSettingObject.BasicSetting.FileSetting.SaveTo = xElem.Element("saveto").Value;
                }
                catch (Exception ex) { }

                try
                {
                    // The same saveto text also picks the after-scan action. Text other than the
                    // four names below leaves the action unchanged.
                    string strActionType = xElem.Element("saveto").Value;
                    switch (strActionType)
                    {
                        case "notify":
                            objScanProfile.ScanSettingObject.BasicSetting.AfterAction.ActionType = ScantoPCSetting.AFTERACTION.DO_NOTIHING;
                            break;
                        case "openwith":
                            objScanProfile.ScanSettingObject.BasicSetting.AfterAction.ActionType = ScantoPCSetting.AFTERACTION.OPEN_APPLICATION;
                            break;
                        case "email":
                            objScanProfile.ScanSettingObject.BasicSetting.AfterAction.ActionType = ScantoPCSetting.AFTERACTION.SEND_TO_EMAIL;
                            break;
                        case "none":
                            objScanProfile.ScanSettingObject.BasicSetting.AfterAction.ActionType = ScantoPCSetting.AFTERACTION.SAVEONLY;
                            break;
                    }
                }
                catch (Exception ex) { }

            }
            catch (Exception ex) { }

            return true;
        }

        private void AddScan2PCSettingsValue(Dictionary<Scan2PCSettingsType, Scan2PCSettingsItem> scanSettingsItem, Scan2PCSettingsType scanSettingType, Scan2PCSettingsValue scanSettingValue)
        {
        }

        /// <summary>
        /// Reads the enhancement flags, where only "1" counts as enabled, and then the
        /// background-removal settings. Unlike the basic loader, the first missing element or bad
        /// number stops the method and returns false, which makes MigrateScanProfile fail. Fields
        /// set before the failure stay set.
        /// </summary>
        public bool LoadImageEnhanceSetting(XElement xElem, ref ScantoPCSetting.ScanProfile objScanProfile)
        {
            try
            {
                objScanProfile.ScanSettingObject.ImageSetting.EnhanceImage.DeScreen = xElem.Element("descreen").Value.CompareTo("1") == 0;
                objScanProfile.ScanSettingObject.ImageSetting.EnhanceImage.FringeScreen = xElem.Element("fringescreen").Value.CompareTo("1") == 0;
                objScanProfile.ScanSettingObject.ImageSetting.EnhanceImage.AutoExposure = xElem.Element("autoexposure").Value.CompareTo("1") == 0;
                objScanProfile.ScanSettingObject.ImageSetting.EnhanceImage.AutoColorBalance = xElem.Element("autocolorbalance").Value.CompareTo("1") == 0;

                objScanProfile.ScanSettingObject.ImageSetting.EnhanceImage.BackgroundRemoval.IsEnabled = xElem.Element("backgroundremoval").Element("enabled").Value.CompareTo("1") == 0;
                // Only "Auto" and "Manual" are recognized; other text keeps the previous removal
                // type.
                switch (xElem.Element("backgroundremoval").Element("type").Value)
                {
                    case "Auto":
                        objScanProfile.ScanSettingObject.ImageSetting.EnhanceImage.BackgroundRemoval.BackgroundRemovalType = BACKGROUNDREMOVAL_TYPE.AUTOMATIC;
                        break;
                    case "Manual":
                        objScanProfile.ScanSettingObject.ImageSetting.EnhanceImage.BackgroundRemoval.BackgroundRemovalType = BACKGROUNDREMOVAL_TYPE.MANUAL;
                        break;
                }
                // Convert.ToUInt32 throws on text that is not a non-negative integer, which
                // returns false.
                objScanProfile.ScanSettingObject.ImageSetting.EnhanceImage.BackgroundRemoval.Amount = Convert.ToUInt32(xElem.Element("backgroundremoval").Element("amount").Value);
            }
            catch (Exception ex) { return false; }

            return true;
        }

        /// <summary>
        /// Reads crop, straighten, rotation, blank-page and barcode options in a single try, so the
        /// first failure skips everything after it, including the watermark. The method always
        /// returns true.
        /// </summary>
        public bool LoadImageAdjustmentSettings(XElement xElem, ref ScantoPCSetting.ScanProfile objScanProfile)
        {
            try
            {
                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.AutoCrop = xElem.Element("autocrop").Value.CompareTo("1") == 0;
                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.AutoStraighten = xElem.Element("autostraighten").Value.CompareTo("1") == 0;

                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageAutoRotation.IsEnabled = xElem.Element("autorotation").Element("enabled").Value.CompareTo("1") == 0;
                switch (xElem.Element("autorotation").Element("type").Value)
                {
                    case "Auto":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageAutoRotation.RotationType = AUTO_ROTATION_TYPE.AUTO;
                        break;
                    case "Portrait":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageAutoRotation.RotationType = AUTO_ROTATION_TYPE.PORTRAIT;
                        break;
                    case "Landscape":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageAutoRotation.RotationType = AUTO_ROTATION_TYPE.LANDSCAPE;
                        break;
                }
                // The rotation mode is read separately from the rotation type; unrecognized text
                // in either leaves the existing value.
                switch (xElem.Element("autorotation").Element("ltor").Value)
                {
                    case "ROTATION_LTR":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageAutoRotation.RotationMode = AUTO_ROTATION_MODE.LTR;
                        break;
                    case "ROTATION_RTL":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageAutoRotation.RotationMode = AUTO_ROTATION_MODE.RTL;
                        break;
                }

                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.BlankPageType.IsEnabled = xElem.Element("blankpagedetection").Element("enabled").Value.CompareTo("1") == 0;
                // Labels are matched exactly as they appear in the backup, including the
                // "Seperated Files" spelling.
                switch (xElem.Element("blankpagedetection").Element("type").Value)
                {
                    case "Delete page":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.BlankPageType.DetectionType = BLANKPAGE_DETECTTYPE.DETECT_TYPE;
                        break;
                    case "Seperated Files":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.BlankPageType.DetectionType = BLANKPAGE_DETECTTYPE.SEPARATION_TYPE;
                        break;
                }

                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.BarcodeSeperation = xElem.Element("barcodeseparation").Value.CompareTo("1") == 0;

                // The watermark loader's result is ignored; a watermark failure never makes this
                // method or the migration fail.
                LoadWaterMarkSetting(xElem.Element("watermark"), ref objScanProfile);
            }
            catch (Exception ex) { }

            return true;
        }

        /// <summary>
        /// Copies watermark enablement, type, text, font, size, colour, style, shade, angle, image
        /// path and first-page flag. It stops at the first missing element or bad number and
        /// returns false; values set before that remain on the profile.
        /// </summary>
        private bool LoadWaterMarkSetting(XElement xElem, ref ScantoPCSetting.ScanProfile objScanProfile)
        {
            try
            {
                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.IsEnabled = xElem.Element("enabled").Value.CompareTo("1") == 0;
                switch (xElem.Element("type").Value)
                {
                    case "text":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Type = WATERMARKTYPE.TEXT;
                        break;
                    case "image":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Type = WATERMARKTYPE.IMAGE;
                        break;
                }

                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Text = xElem.Element("info").Element("texts").Element("selected").Value;
                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Font = xElem.Element("info").Element("font").Value;
                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Size = Convert.ToUInt32(xElem.Element("info").Element("size").Value);
                // The colour is a packed integer with blue in bits 0-7, green in 8-15 and red in
                // 16-23; bits 24-31 are dropped. For example, 0x00FF8000 gives r = 0xFF, g = 0x80,
                // b = 0x00.
                Int32 nColor = Convert.ToInt32(xElem.Element("info").Element("color").Value);
                // Masking with 0xFF keeps each channel within 0..255, so Convert.ToByte cannot
                // overflow, even for negative packed values.
                byte b = Convert.ToByte((nColor >> 0) & 0xFF);
                byte g = Convert.ToByte((nColor >> 8) & 0xFF);
                byte r = Convert.ToByte((nColor >> 16) & 0xFF);
                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.COLOR = Color.FromRgb(r, g, b);

                switch (xElem.Element("info").Element("style").Value)
                {
                    case "Normal":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Style = FONT_STYLE.NORMAL;
                        break;
                    case "Bold":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Style = FONT_STYLE.BOLD;
                        break;
                    case "Italic":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Style = FONT_STYLE.ITALIC;
                        break;
                    case "Bold Italic":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Style = FONT_STYLE.BOLD_ITALIC;
                        break;
                }

                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Shade = Convert.ToUInt32(xElem.Element("info").Element("shade").Value);
                switch (xElem.Element("info").Element("angle").Element("type").Value)
                {
                    case "Horizontal":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Angle.AngleType = WATERMARK_ANGLE.MODE_HORIZONTAL;
                        break;
                    case "Vertical":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Angle.AngleType = WATERMARK_ANGLE.MODE_VERTICAL;
                        break;
                    case "Defined":
                        objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Angle.AngleType = WATERMARK_ANGLE.MODE_CUSTOM;
                        break;
                }
                // The angle amount is stored whatever the angle type is, so a horizontal or
                // vertical watermark still carries the backed-up number.
                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.Angle.AngleValue = Convert.ToUInt32(xElem.Element("info").Element("angle").Element("amount").Value);

                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.ImageFilepath = xElem.Element("info").Element("imagefile").Value;
                objScanProfile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.FirstPageOnly = xElem.Element("info").Element("firstpageonly").Value.CompareTo("1") == 0;
            }
            catch(Exception ex) { return false; }

            return true;
        }

        /// <summary>
        /// Stores the element text as the setting ID, and copies the display Value from the
        /// capability default with the same ID when one exists. The value is then set as the
        /// profile's current value. All failures inside are swallowed, including a null xElem or an
        /// absent settings type, so the callers' try blocks only catch errors raised while building
        /// the argument.
        /// </summary>
        private void LoadValue(XElement xElem, ref ScantoPCSetting.ScanProfile objScanProfile, ScantoPCSetting.Scan2PCSettingsType enumType)
        {
            ScantoPCSetting.Scan2PCSettingsValue settingValue = new ScantoPCSetting.Scan2PCSettingsValue();

            try
            {
                settingValue.ID = xElem.Value;

                foreach (Scan2PCSettingsValue value in m_objScancapability.SettingsItems[enumType].DefaultValues)
                {
                    // The ID comparison is exact and case-sensitive; an unmatched ID is still
                    // stored, with a Value taken from the value object's defaults.
                    if (settingValue.ID == value.ID)
                    {
                        settingValue.Value = value.Value;
                        break;
                    }
                }
                
                objScanProfile.ClonedScanCapability.SettingsItems[enumType].CurrentValue = settingValue;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Looks up the device by port in the dictionary loaded by the constructor and asks CDATask
        /// to create the scan task. An unknown port, a null attribute or a false result from
        /// CDATask all return false.
        /// </summary>
        public bool CreateScan2pcTask(string strPort, string strDevIdentifier)
        {
            try
            {
                ScanEnabledDeviceInfo device_info = m_dicScanEnabledDeviceInfo[strPort];

                // A nonelcd of "0" selects the LCD scanner type. An is_usb of "0" passes the
                // device identifier with the network connection type; any other is_usb passes the
                // port with the USB type. For example, is_usb "1" and nonelcd "0" give LCD,
                // strPort, strPort and USB.
                if (!CDATask.CreateCdaS2PcTask(m_strVendor,
                            device_info.nonelcd.CompareTo("0") == 0 ? Cda.CdaDefinitions.SCAN2PC_SCANNER_TYPE_LCD : Cda.CdaDefinitions.SCAN2PC_SCANNER_TYPE_NONLCD,
                            strPort,
                            device_info.is_usb.CompareTo("0") == 0 ? strDevIdentifier : strPort,
                            device_info.is_usb.CompareTo("0") == 0 ? Cda.CdaDefinitions.SCAN2PC_CONNECTION_TYPE_NETWORK : Cda.CdaDefinitions.SCAN2PC_CONNECTION_TYPE_USB))
                {
                    return false;
                }
            }
            catch (Exception ex) { return false; }

            return true;
        }

        /// <summary>
        /// Replaces the dictionary before reading, so any earlier contents are discarded. It
        /// returns false when the file is missing, the root is not &lt;activationlist&gt;, or a
        /// port appears twice; entries added before the failure remain.
        /// </summary>
        private bool LoadScanActivatedDeviceInfo()
        {
            m_dicScanEnabledDeviceInfo = new Dictionary<string, ScanEnabledDeviceInfo>();

            string strConfigPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\ScanConfig\\ScanActivatedDeviceInfo.xml";

            try
            {
                using (XmlReader configReader = XmlReader.Create(strConfigPath))
                {
                    configReader.ReadStartElement("activationlist");
                    configReader.MoveToContent();

                    // Uses the same reader pattern as the credential scan: attributes are taken
                    // first, then ReadElementString consumes the element and MoveToContent skips
                    // to the next one.
                    while (configReader.Name.CompareTo("device") == 0)
                    {
                        ScanEnabledDeviceInfo objDeviceInfo = new ScanEnabledDeviceInfo();
                        objDeviceInfo.pid = configReader.GetAttribute("pid");
                        objDeviceInfo.vid = configReader.GetAttribute("vid");
                        objDeviceInfo.model = configReader.GetAttribute("model");
                        objDeviceInfo.nonelcd = configReader.GetAttribute("nonelcd");
                        objDeviceInfo.is_usb = configReader.GetAttribute("is_usb");
                        objDeviceInfo.is_autoauthenticate = configReader.GetAttribute("is_autoauthenticate");

                        // The key is the element's text, the port string that CreateScan2pcTask
                        // later looks up; Add throws on a duplicate port.
                        m_dicScanEnabledDeviceInfo.Add(configReader.ReadElementString(), objDeviceInfo);
                        configReader.MoveToContent();
                    }

                    configReader.Close();
                }
            }
            catch (Exception ex) { return false; }

            return true;
        }
        
        public bool LoadScanActivatedDevices()
        {
            string strConfigPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\ScanConfig\\cda.xml";

            try
            {
                XDocument xDoc = XDocument.Load(strConfigPath);
            }
            catch (Exception ex) { return false; }

            return true;
        }

        /// <summary>
        /// Copies the ProductInfo, UIType and HTTPURL elements from DeviceCaps\&lt;port
        /// file&gt;.xml into ScannerInfo.xml under root/ScannerInfo in the device config folder.
        /// Each copy is independent, so a missing element is left out of the output. The method
        /// returns false only when the source cannot be loaded or the output cannot be written.
        /// </summary>
        public bool SaveScannerInfoXml(string strPort, string strDevIdentifier)
        {
            string strDevInfoPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\DeviceCaps\\" + GetFileNameFromIPAddr(strPort) + ".xml";
            string strScanConfigPath = Scan2PCUtility.GetScanConfigPath(m_strVendor, m_strAppName, strDevIdentifier);
            try
            {
                XDocument xDoc = XDocument.Load(strDevInfoPath);

                // The folder is created only after the source document loads, so a missing
                // DeviceCaps file creates nothing on disk.
                Directory.CreateDirectory(strScanConfigPath);
                strScanConfigPath += "\\" + "ScannerInfo.xml";

                using (XmlWriter writer = XmlWriter.Create(strScanConfigPath))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("root");

                    writer.WriteStartElement("ScannerInfo");

                    try
                    {
                        XElement xElem = xDoc.Root.Element("DeviceCapability").Element("ProductInfo");
                        // WriteTo writes the whole element, with its attributes and children,
                        // under <ScannerInfo>.
                        xElem.WriteTo(writer);
                    }
                    catch (Exception ex) { }

                    try
                    {
                        XElement xElem = xDoc.Root.Element("DeviceCapability").Element("SoftwareInterfaceInfo").Element("Scan2PC").Element("Scan2PCInfo").Element("UIType");
                        xElem.WriteTo(writer);
                    }
                    catch (Exception ex) { }

                    try
                    {
                        XElement xElem = xDoc.Root.Element("DeviceCapability").Element("SoftwareInterfaceInfo").Element("Scan2PC").Element("Scan2PCInfo").Element("HTTPURL");
                        xElem.WriteTo(writer);
                    }
                    catch (Exception ex) { }
                    
                    // Closes <ScannerInfo>; WriteEndDocument then closes the still-open <root>.
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                    writer.Close();
                }

            }
            catch (Exception ex) { return false; }

            return true;
        }

        /// <summary>
        /// Builds a combo setting from the children of element, using each child's ID and STRING
        /// attributes. The default is the child whose ID equals the parent's DefaultValue
        /// attribute, falling back to the first child. It returns false when a child lacks ID or
        /// STRING, or when there are no children, because ElementAt(0) then throws.
        /// </summary>
        public bool LoadScan2PCOptions(XElement element, ScantoPCSetting.Scan2PCSettingsType type)
        {
            try
            {
                ScantoPCSetting.Scan2PCSettingCombo comboItem = new ScantoPCSetting.Scan2PCSettingCombo
                {
                    Type = type,
                    Name = element.Name.ToString(),
                    DefaultValue = new ScantoPCSetting.Scan2PCSettingsValue()
                };

                foreach (XElement xElem in element.Elements())
                {
                    // A case-sensitive substring test, so any ID containing "CUSTOM", such as
                    // "SIZE_CUSTOM", is treated as a custom size entry.
                    if (xElem.Attribute("ID").Value.Contains("CUSTOM"))
                    {
                        try
                        {
                            comboItem.AddValue(new ScantoPCSetting.Scan2PCSettingsCustomValue
                                               {
                                                   ID = xElem.Attribute("ID").Value,
                                                   Value = xElem.Attribute("STRING").Value,
                                                   DefaultHeight = xElem.Attribute("DefaultHeight").Value,
                                                   DefaultWidth = xElem.Attribute("DefaultWidth").Value,
                                                   HeightMax = xElem.Attribute("HeightMax").Value,
                                                   HeightMin = xElem.Attribute("HeightMin").Value,
                                                   WidthMax = xElem.Attribute("WidthMax").Value,
                                                   WidthMin = xElem.Attribute("WidthMin").Value,
                                                   UNIT = xElem.Attribute("UNIT").Value
                                               });
                        }
                        catch (Exception ex)
                        {
                            // When any dimension attribute is missing, the object initializer
                            // throws before AddValue runs, so no partial custom entry is added and
                            // a plain value is added instead.
                            comboItem.AddValue(new ScantoPCSetting.Scan2PCSettingsValue
                                               {
                                                   ID = xElem.Attribute("ID").Value,
                                                   Value = xElem.Attribute("STRING").Value
                                               });
                        }
                    }
                    else
                    {
                        comboItem.AddValue(new ScantoPCSetting.Scan2PCSettingsValue
                                               {
                                                   ID = xElem.Attribute("ID").Value,
                                                   Value = xElem.Attribute("STRING").Value
                                               });
                    }
                }

                try
                {
                    // Single throws when the DefaultValue attribute is absent, when no child
                    // matches, or when two children share the ID; each of these falls back to the
                    // first value.
                    comboItem.DefaultValue = comboItem.VALUES.Single(t => t.ID == element.Attribute("DefaultValue").Value);
                }
                catch (Exception ex)
                {
                    comboItem.DefaultValue = comboItem.VALUES.ElementAt(0);
                }

                // The defaults are a copy of the values list, so later changes to one list do not
                // change the other.
                List<ScantoPCSetting.Scan2PCSettingsValue> defaults = new List<ScantoPCSetting.Scan2PCSettingsValue>(comboItem.VALUES);
                comboItem.SetDefaultValues(defaults);
            }
            catch (Exception ex) { return false; }

            return true;
        }

        /// <summary>
        /// Replaces every ':' with '_' and drops everything from the first '%' on. For example,
        /// "a:b%c" becomes "a_b", and text without ':' or '%' is returned unchanged.
        /// </summary>
        private string GetFileNameFromIPAddr(string strIPAddr)
        {
            string strRet = strIPAddr.Replace(':', '_');
            string[] strSplit = strRet.Split('%');
            return strSplit[0];
        }

        #endregion private method


    }
}
