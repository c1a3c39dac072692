/*
 * Tests the alert, fax, scan and device-list migraters and the tray menu item against per-vendor
 * copies of the sample backup. Each test creates a VendorBackup, which copies the backup into the
 * temp folder. Some tests then edit one XML file of that copy through Edit. Each test then runs a
 * migrater built with the same vendor name and inspects what it wrote under the vendor's
 * application data folder. Vendor names differ per test so one test's leftovers do not touch
 * another's, and disposing the backup removes both folder trees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using System.Xml.Serialization;

using EasyPrinterManagerV2.Model.FaxtoPCSetting;
using EasyPrinterManagerV2.Model.ScantoPCSetting;
using Xunit;

namespace InstallerHelper.Tests
{
    /// <summary>
    /// The test backup under this process's temp folder for one vendor; disposing removes it and
    /// the vendor's application data folder.
    /// </summary>
    public class VendorBackup : IDisposable
    {
        /// <summary>
        /// Vendor name used both as the temp-folder subfolder of the backup copy and as the
        /// application-data subfolder the migraters write to; the tests pass the same name to each
        /// migrater.
        /// </summary>
        public readonly string Vendor;

        /// <summary>
        /// Each instance works on its own copy, so edits made through Edit stay within this
        /// vendor's tests.
        /// </summary>
        public VendorBackup(string strVendor)
        {
            Vendor = strVendor;
            // Dispose runs first so folders left by an earlier run are deleted before the fresh
            // copy is made and before the migrater writes.
            Dispose();
            Sandbox.CopyFolder(Path.Combine(Sandbox.DataFolder, "Backup"), Path.Combine(Path.GetTempPath(), Vendor, "EPMBackup"));
        }

        /// <summary>
        /// Folder the migraters write to for this vendor with application name "EPM"; the tests
        /// read their results from here.
        /// </summary>
        public string AppData
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Vendor, "EPM"); }
        }

        /// <summary>
        /// Call this before running a migrater, since the migrater reads the backup copy from disk;
        /// strFile is relative to the copied EPMBackup folder.
        /// </summary>
        public void Edit(string strFile, Action<XDocument> edit)
        {
            string strPath = Path.Combine(Path.GetTempPath(), Vendor, "EPMBackup", strFile);
            // Load, edit in memory, then save back to the same path, so the change is on disk when
            // the migrater runs.
            XDocument xDoc = XDocument.Load(strPath);
            edit(xDoc);
            xDoc.Save(strPath);
        }

        public void Dispose()
        {
            // The second folder is the parent of AppData, so the whole vendor folder in
            // application data is removed, not only its EPM subfolder.
            foreach (string strFolder in new[] { Path.Combine(Path.GetTempPath(), Vendor), Path.GetDirectoryName(AppData) })
            {
                // Either folder may be absent, for example on the first Dispose call made by the
                // constructor, so the existence check avoids a DirectoryNotFoundException.
                if (Directory.Exists(strFolder))
                {
                    Directory.Delete(strFolder, true);
                }
            }
        }
    }

    public class MigraterTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the device folder variable is set before
        /// each test runs.
        /// </summary>
        public MigraterTests()
        {
            Environment.SetEnvironmentVariable("EPM_DEVICES", Path.Combine(Sandbox.DataFolder, "Devices"));
        }

        /// <summary>
        /// Each row gives the backup section, its predefined and custom interval values, and the
        /// interval expected in the migrated Alert.xml.
        /// </summary>
        [Theory]
        [InlineData("printeralert", 3, 0, 10)]
        [InlineData("printeralert", 9, 7, 5)]
        [InlineData("printeralert", 9, 8, 10)]
        [InlineData("printeralert", 9, 19, 10)]
        [InlineData("printeralert", 9, 20, 30)]
        [InlineData("printeralert", 9, 121, 5)]
        [InlineData("emailalert", 4, 0, 12)]
        [InlineData("emailalert", 9, 4, 3)]
        [InlineData("emailalert", 9, 5, 6)]
        [InlineData("emailalert", 9, 25, 6)]
        public void AlertIntervalsFollowPredefinedTablesAndRoundCustomValues(string strSection, int nPredefined, int nCustom, int nExpected)
        {
            // Both rows of a section reuse one vendor name, so each run starts from a freshly
            // copied backup because the constructor deletes and recopies.
            using (VendorBackup backup = new VendorBackup("AlertIntervalVendor"))
            {
                backup.Edit(@"AlertSetting/alertsettings.xml", x =>
                {
                    // Single throws if the section holds no interval element or more than one, so
                    // the backup must contain exactly one.
                    XElement xInterval = x.Root.Element(strSection).Descendants("interval").Single();
                    xInterval.SetElementValue("predefined", nPredefined);
                    xInterval.SetElementValue("custom", nCustom);
                });

                Assert.True(new AlertSettingMigrater(backup.Vendor, "EPM").MigrateAlertSetting());

                XElement xAlert = XDocument.Load(Path.Combine(backup.AppData, "Alert", "Alert.xml")).Root;
                // The printeralert section lands in AlertInterval and the emailalert section in
                // EmailAlertInterval.
                Assert.Equal(nExpected.ToString(), xAlert.Element(strSection == "printeralert" ? "AlertInterval" : "EmailAlertInterval").Value);
            }
        }

        [Fact]
        public void AlertMigrationFailsWithoutWritingWhenSectionIsMissing()
        {
            using (VendorBackup backup = new VendorBackup("AlertMissingVendor"))
            {
                // Removing the alertlogsetting section is expected to make the whole migration
                // fail.
                backup.Edit(@"AlertSetting/alertsettings.xml", x => x.Root.Element("alertlogsetting").Remove());

                Assert.False(new AlertSettingMigrater(backup.Vendor, "EPM").MigrateAlertSetting());
                // A failed migration must not leave a partial Alert.xml behind.
                Assert.False(File.Exists(Path.Combine(backup.AppData, "Alert", "Alert.xml")));
            }
        }

        [Theory]
        [InlineData("PDT", "1", "1", "127.0.0.2", typeof(BasicFaxtoPCFileNaming), FaxtoPCConfiguration.FaxtoPCAction.FAXALERT, true)]
        [InlineData(".D.PDT", "0", "1", "127.0.0.9", typeof(DateFolderFaxtoPCFileNaming), FaxtoPCConfiguration.FaxtoPCAction.FAXVIEWER, false)]
        [InlineData(".S.PDT", "0", "0", "USB001", typeof(SenderFolderFaxtoPCFileNaming), FaxtoPCConfiguration.FaxtoPCAction.FAXQUITE, true)]
        public void FaxProfileTakesNameFormatActionAndEnabledPort(string strFormat, string strAlert, string strOpen, string strPort, Type namingType, FaxtoPCConfiguration.FaxtoPCAction action, bool bEnabled)
        {
            using (VendorBackup backup = new VendorBackup("FaxProfileVendor"))
            {
                backup.Edit(@"FaxConfig/pcfaxconfig.xml", x =>
                {
                    XElement xCommon = x.Root.Element("common");
                    xCommon.Element("saveinfo").SetElementValue("nameformat", strFormat);
                    xCommon.SetElementValue("alertonfax", strAlert);
                    xCommon.SetElementValue("openonfax", strOpen);
                });

                // The second argument is the device name, which becomes the subfolder under Fax2PC
                // holding FaxSettings.xml.
                Assert.True(new Fax2PCConfigMigrater(backup.Vendor, "EPM").MigrateFaxProfile(strPort, "dev"));

                using (Stream stream = File.OpenRead(Path.Combine(backup.AppData, "Fax2PC", "dev", "FaxSettings.xml")))
                {
                    // The output is read back with XmlSerializer, so the file must stay
                    // serializable as FaxtoPCConfiguration.
                    FaxtoPCConfiguration config = (FaxtoPCConfiguration)new XmlSerializer(typeof(FaxtoPCConfiguration)).Deserialize(stream);
                    Assert.IsType(namingType, config.FileName);
                    // The prefix stays "FAX" whatever name format the backup gave.
                    Assert.Equal("FAX", config.FileName.PreFix);
                    Assert.Equal(action, config.Action);
                    Assert.Equal(bEnabled, config.IsEnabled);
                }
            }
        }

        [Fact]
        public void FaxCredentialOfUnknownPortFails()
        {
            using (VendorBackup backup = new VendorBackup("FaxCredentialVendor"))
            {
                Assert.False(new Fax2PCConfigMigrater(backup.Vendor, "EPM").MigrateFaxCredential("127.0.0.9", "dev"));
                // The failure must happen before anything is written, so not even the Fax2PC
                // folder exists.
                Assert.False(Directory.Exists(Path.Combine(backup.AppData, "Fax2PC")));
            }
        }

        [Fact]
        public void ScanTaskOfPortMissingFromBackupFails()
        {
            using (VendorBackup backup = new VendorBackup("ScanTaskVendor"))
            {
                Assert.False(new Scan2PCConfigMigrater(backup.Vendor, "EPM").CreateScan2pcTask("127.0.0.9", "dev"));
            }
        }

        /// <summary>
        /// Rows cover a normal password, an empty password that should produce no PIN attribute
        /// (read back as null), and a device without a MAC address. For that device the output
        /// folder falls back to the device name "dev" instead of the MAC.
        /// </summary>
        [Theory]
        [InlineData("1234", true, "00:15:99:aa:bb:01", "1234")]
        [InlineData("", true, "00:15:99:aa:bb:01", null)]
        [InlineData("1234", false, "dev", "1234")]
        public void NetworkScanCredentialTakesPinAndMacAddress(string strPassword, bool bHasMac, string strFolder, string strPin)
        {
            using (VendorBackup backup = new VendorBackup("ScanCredentialVendor"))
            {
                backup.Edit(@"ScanConfig/pcscanactivationcred.xml", x =>
                {
                    // The device element is picked by its text value, the port, and Single
                    // requires exactly one match.
                    XElement xDevice = x.Root.Elements("device").Single(d => d.Value == "127.0.0.2");
                    xDevice.SetAttributeValue("password", strPassword);
                    if (!bHasMac)
                    {
                        xDevice.Attribute("macaddress").Remove();
                    }
                });

                Assert.True(new Scan2PCConfigMigrater(backup.Vendor, "EPM").MigrateScanCredential("127.0.0.2", "dev", false));

                // The credential goes to ScanIDReg.xml under a folder named by the MAC address
                // when present, otherwise by the device name passed in.
                XElement xRegi = XDocument.Load(Path.Combine(backup.AppData, "Scan2PC", strFolder, "ScanIDReg.xml")).Root.Element("S2PC_Regi");
                Assert.Equal("alice", (string)xRegi.Attribute("UserID"));
                // The explicit string cast on a missing attribute yields null, which is how the
                // empty-password row checks that no PIN was written.
                Assert.Equal(strPin, (string)xRegi.Attribute("PIN"));
                Assert.True(File.Exists(Path.Combine(backup.AppData, "Scan2PC", strFolder, "ScanID.bin")));
            }
        }

        [Fact]
        public void ScanProfileMigrationSkipsDefaultTurnsOcrOnAndUnpacksWatermarkColour()
        {
            using (VendorBackup backup = new VendorBackup("ScanProfileVendor"))
            {
                const string strId = "00:15:99:aa:bb:01";
                // The MAC address is passed as the device name, so it names both the output folder
                // and the profile file inside Profile.
                Assert.True(new Scan2PCConfigMigrater(backup.Vendor, "EPM").MigrateScanProfile("127.0.0.2", strId));

                ScanProfileMgr profileMgr;
                using (Stream stream = File.OpenRead(Path.Combine(backup.AppData, "Scan2PC", strId, "Profile", strId)))
                {
                    // The profile store is a BinaryFormatter stream, so ScanProfileMgr and the
                    // types it contains must stay serializable.
                    profileMgr = (ScanProfileMgr)new BinaryFormatter().Deserialize(stream);
                }
                // The backup's default profile is skipped, so only the Photo profile remains.
                ScanProfile profile = Assert.Single(profileMgr.ProfileList);
                Assert.Equal("Photo", profile.ProfileName);
                Assert.Equal("Color", profile.ClonedScanCapability.SettingsItems[Scan2PCSettingsType.IMAGE_TYPE].CurrentValue.Value);
                OCRSetting ocr = profile.ScanSettingObject.BasicSetting.FileSetting.OCRSetting;
                // OCR comes out enabled with format 2 and language ENG after migration.
                Assert.True(ocr.IsEnabled);
                Assert.Equal(2u, ocr.OCRFormat);
                Assert.Equal("ENG", profile.ClonedScanCapability.SettingsItems[Scan2PCSettingsType.OCR_LANGUAGE].CurrentValue.ID);
                System.Windows.Media.Color color = profile.ScanSettingObject.ImageSetting.AdjustImage.ImageWatermark.Info.COLOR;
                // The watermark colour is stored as a single value in the backup and must come out
                // as separate red, green and blue bytes 255, 128, 0.
                Assert.Equal(new byte[] { 255, 128, 0 }, new[] { color.R, color.G, color.B });
            }
        }

        [Fact]
        public void ScanProfileMigrationFailsWhenEnhancementIsMissing()
        {
            using (VendorBackup backup = new VendorBackup("ScanEnhanceVendor"))
            {
                // Removing the descreen setting from the port's scan configuration should make
                // profile migration fail.
                backup.Edit(@"ScanConfig/PCScanConfig/127.0.0.2.xml", x => x.Descendants("descreen").Remove());

                Assert.False(new Scan2PCConfigMigrater(backup.Vendor, "EPM").MigrateScanProfile("127.0.0.2", "dev"));
                // Failure must leave no Scan2PC folder, so nothing may be written before all
                // settings are read.
                Assert.False(Directory.Exists(Path.Combine(backup.AppData, "Scan2PC")));
            }
        }

        [Fact]
        public void DeviceListTakesUsbAndNetworkFieldsFromTheirAttributes()
        {
            using (VendorBackup backup = new VendorBackup("DeviceListVendor"))
            {
                DeviceListMigrater migrater = new DeviceListMigrater(backup.Vendor, "EPM");
                // LoadEPM1Devices fills m_listDeviceList, which the assertion below reads
                // directly.
                Assert.True(migrater.LoadEPM1Devices());

                // Expected order is the network device, whose identifier is its MAC, then the USB
                // device, whose identifier is its port name.
                Assert.Equal(new[] { "127.0.0.2|00:15:99:aa:bb:01|False|NET-1", "USB001|USB001|True|USB-1" },
                    migrater.m_listDeviceList.Select(d => d.port + "|" + d.identifier + "|" + d.isUSB + "|" + d.deviceid));
                // A vendor with no backup copy makes the whole device-list migration return false.
                Assert.False(new DeviceListMigrater("NoBackupVendor", "EPM").MigrateDeviceList());
            }
        }

        /// <summary>
        /// Rows are an empty English name, and a Run action with no file to run.
        /// </summary>
        [Theory]
        [InlineData("", "Exit", "file")]
        [InlineData("Order Supplies", "Run", "")]
        public void TrayMenuItemRejectsMissingNameOrRunWithoutFile(string strENU, string strAction, string strFile)
        {
            // Both cases must throw ArgumentNullException from the constructor.
            Assert.Throws<ArgumentNullException>(() => new TrayMenuItem(strENU, strAction, strFile, 2));
        }
    }
}
