/*
 * Runs the migrator executable once per mode inside a fresh Sandbox and checks the effects it
 * leaves behind. Those are registry keys, which the sandbox keeps as folders; task entries in the
 * sandbox's cda.xml table; files in the vendor application data folder; and request lines in the
 * per-port device logs. Several tests chain runs, such as migrate then uninstall, or reinstall
 * then upgrade. In those, later assertions depend on the state the earlier run left in the same
 * sandbox. Exit code 0 is expected from every mode, including failing steps and unknown modes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;

using Cda;
using EasyPrinterManagerV2.Model.Common;
using Xunit;

namespace InstallerHelper.Tests
{
    /// <summary>
    /// One test per mode, each running EPM2Migrator.exe in its own sandbox.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Tray menu key in the sandbox user hive; the trailing backslash lets a subkey number be
        /// appended directly.
        /// </summary>
        const string TrayMenu = Sandbox.UserKey + @"\Software\Quavilor\EPM\Tray Menu\";
        const string NetworkPort = "127.0.0.2";
        const string NetworkMac = "00:15:99:aa:bb:01";

        /// <summary>
        /// Returns the text of one field of a monitor element; a missing field throws
        /// NullReferenceException and fails the test.
        /// </summary>
        static string Field(XElement xMonitor, string strName)
        {
            return xMonitor.Element(strName).Value;
        }

        [Fact]
        public void InstallWritesTrayMenuIntoEachUserHiveAndCreatesTrayTask()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // The Applications key is created beforehand; the install is then expected to add
                // the launcher's NoStartPage value under it.
                Directory.CreateDirectory(sandbox.KeyFolder(@"ClassesRoot\Applications"));

                Assert.Equal(0, sandbox.Run("/mode=install"));

                // Subkeys are sorted before comparing because GetDirectories gives no guaranteed
                // order; subkey 3 is expected to be absent.
                Assert.Equal(new[] { "0", "1", "2", "4", "5" }, Directory.GetDirectories(sandbox.KeyFolder(TrayMenu)).Select(Path.GetFileName).OrderBy(k => k));
                Assert.Equal("1", sandbox.GetValue(TrayMenu + "1", "AddTop"));
                Assert.Equal("4096", sandbox.GetValue(TrayMenu + "1", "State"));
                // Item 4 is written hidden, and its German label is stored under the GR value.
                Assert.Equal(CdaDefinitions.CDA_MFS_HIDDEN.ToString(), sandbox.GetValue(TrayMenu + "4", "State"));
                Assert.Equal("Warnungsliste", sandbox.GetValue(TrayMenu + "4", "GR"));
                Assert.Equal("Exit", sandbox.GetValue(Sandbox.UserKey + @"\Software\Quavilor\EPM\IDSTray Common\0", "ENU"));

                XElement xTray = Assert.Single(sandbox.Tasks("SYSTRAY_MONITOR"));
                using (Stream stream = File.OpenRead(Path.Combine(sandbox.EPMAppData, "tray.bin")))
                {
                    // tray.bin must hold the serialized TaskItem whose TaskId equals the Id of the
                    // single tray task entry in the table.
                    Assert.Equal(xTray.Parent.Element("Id").Value, ((TaskItem)new BinaryFormatter().Deserialize(stream)).TaskId.ToString());
                }
                Assert.Equal("", sandbox.GetValue(@"ClassesRoot\Applications\" + AppConfiguration.AppDotNetLauncher, "NoStartPage"));
            }
        }

        [Fact]
        public void MigrateMovesBackupIntoApplicationDataAndCreatesScanAndFaxTasks()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.AddBackupAndDevices();

                Assert.Equal(0, sandbox.Run("/mode=migrate"));

                // Only the network port is recorded in StoredDevices.txt; the USB device is not
                // listed.
                Assert.Equal(new[] { NetworkPort }, File.ReadAllLines(Path.Combine(sandbox.EPMAppData, "StoredDevices.txt")));
                foreach (string strId in new[] { NetworkMac, "USB001" })
                {
                    string strScan = Path.Combine(sandbox.EPMAppData, "Scan2PC", strId);
                    // Both the network device, keyed by its MAC, and the USB device, keyed by its
                    // port, need every one of these scan files.
                    foreach (string strFile in new[] { Path.Combine("Profile", strId), "Applist.xml", "ScanSettings.xml", "ScanID.bin", "ScanIDReg.xml", "ScannerInfo.xml" })
                    {
                        Assert.True(File.Exists(Path.Combine(strScan, strFile)), strId + " " + strFile);
                    }
                    Assert.True(File.Exists(Path.Combine(sandbox.EPMAppData, "Fax2PC", strId, "FaxSettings.xml")), strId);
                }
                // A fax credential file is expected only for the network device.
                Assert.True(File.Exists(Path.Combine(sandbox.EPMAppData, "Fax2PC", NetworkMac, "FaxIDReg.xml")));

                // Scan monitors are expected in this order, network first, each carrying port,
                // unique key, connection type and scan device type.
                Assert.Equal(new[] { NetworkPort + " " + NetworkMac + " 1 1", "USB001 USB001 2 2" },
                    sandbox.Tasks("S2PC_CUSTOM_MONITOR").Select(m => Field(m, "mDeviceCommIdentifier") + " " + Field(m, "mDeviceUniqueKey") + " " + Field(m, "mConnectionType") + " " + Field(m, "mScanDeviceType")));
                Assert.Equal(new[] { NetworkPort + " " + NetworkMac + " 1", "USB001 USB001 2" },
                    sandbox.Tasks("F2PC_CUSTOM_MONITOR").Select(m => Field(m, "mDeviceCommIdentifier") + " " + Field(m, "mDeviceUniqueKey") + " " + Field(m, "mConnectionType")));
                Assert.Single(sandbox.Tasks("SYSTRAY_MONITOR"));

                XElement xAlert = XDocument.Load(Path.Combine(sandbox.EPMAppData, "Alert", "Alert.xml")).Root;
                // The alert intervals and SMTP server are carried over from the backup into
                // Alert.xml.
                Assert.Equal("30", xAlert.Element("AlertInterval").Value);
                Assert.Equal("6", xAlert.Element("EmailAlertInterval").Value);
                Assert.Equal("smtp.example.org", xAlert.Element("EPMEmailAlertConfiguration").Element("SMTPServer").Value);
                // After a successful migration the temp backup folder is gone.
                Assert.False(Directory.Exists(Path.Combine(sandbox.Temp, "Quavilor")));
            }
        }

        [Fact]
        public void MigrateKeepsBackupWhenADeviceStepThrows()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.AddBackupAndDevices();
                // Making the USB device file unreadable causes a device step to throw during
                // migration.
                File.WriteAllText(Path.Combine(sandbox.Devices, "USB001.xml"), "not xml");

                // The process still exits with 0 even though a device step threw.
                Assert.Equal(0, sandbox.Run("/mode=migrate"));

                // The temp backup is kept when a step fails, and the tray task is still created.
                Assert.True(File.Exists(Path.Combine(sandbox.Temp, "Quavilor", "EPMBackup", "Config.xml")));
                Assert.Single(sandbox.Tasks("SYSTRAY_MONITOR"));
            }
        }

        [Fact]
        public void UninstallAfterMigrateDeletesTasksUnregistersDevicesAndRemovesUserData()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.AddBackupAndDevices();
                Assert.Equal(0, sandbox.Run("/mode=migrate"));

                // The leading spaces in the vendor and application names are passed exactly as
                // written.
                Assert.Equal(0, sandbox.Run("/mode=uninstall", "/oem= Quavilor", "/appname= EPM"));

                Assert.Empty(sandbox.Tasks("S2PC_CUSTOM_MONITOR"));
                Assert.Empty(sandbox.Tasks("F2PC_CUSTOM_MONITOR"));
                Assert.Empty(sandbox.Tasks("SYSTRAY_MONITOR"));
                string[] log = File.ReadAllLines(Path.Combine(sandbox.Devices, NetworkPort + ".log"));
                // Uninstall must send unregister requests for both the scan credential and the fax
                // option to the network device.
                Assert.Contains(log, l => l.StartsWith("UNREGISTER <root><S2PC_Regi UserID=\"alice\""));
                Assert.Contains(log, l => l.StartsWith("UNREGISTER <F2PC_Option Enable=\"0\""));
                Assert.False(Directory.Exists(sandbox.KeyFolder(TrayMenu)));
                // EPMAppData is created again, empty, when the tray task id is read after the delete.
                Assert.Empty(Directory.GetFiles(Path.Combine(sandbox.AppData, "Quavilor"), "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ReinstallSavesAndDeletesTasksAndUpgradeRecreatesThem()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.AddBackupAndDevices();
                Assert.Equal(0, sandbox.Run("/mode=migrate"));
                string strTable = Path.Combine(sandbox.Root, "cda.xml");
                XDocument xTable = XDocument.Load(strTable);
                // An alert monitor entry with Id 99 is added so the reinstall and upgrade round
                // trip also covers alert tasks.
                xTable.Root.Add(new XElement("CDATaskEntry", new XElement("Id", 99), new XElement("Restarts", 0),
                    new XElement("ALERT_CUSTOM_MONITOR", new XElement("mVersion", 0x00010001), new XElement("mType", CdaDefinitions.CDA_MONITOR_TYPE_ALERTMONITOR), new XElement("mFlags", 0),
                        new XElement("mMonitorCLSID", "5c5fe208-e715-4a03-9442-604e6d3334e0"), new XElement("mVendorName", "Quavilor"),
                        new XElement("mAlertTypeFlags", 3), new XElement("mPrinterAlertInterval", 10), new XElement("mEmailAlertInterval", 6))));
                xTable.Save(strTable);
                // Each monitor is flattened to all its field values joined by "|" and the list is
                // sorted. Comparing the lists then ignores order and the entry Id, which lives on
                // the parent element.
                Func<string[]> monitors = () => new[] { "S2PC_CUSTOM_MONITOR", "F2PC_CUSTOM_MONITOR", "ALERT_CUSTOM_MONITOR" }
                    .SelectMany(sandbox.Tasks).Select(m => string.Join("|", m.Elements().Select(f => f.Value))).OrderBy(m => m).ToArray();
                string[] before = monitors();

                Assert.Equal(0, sandbox.Run("/mode=reinstall"));
                // Reinstall saves the task details to CDATaskInfo.bin and then empties the task
                // table.
                Assert.True(File.Exists(Path.Combine(sandbox.EPMAppData, "CDATaskInfo.bin")));
                Assert.Empty(XDocument.Load(strTable).Root.Elements());

                Assert.Equal(0, sandbox.Run("/mode=upgrade"));
                // Five monitors are expected: two scan, two fax and the added alert monitor.
                Assert.Equal(5, before.Length);
                // Upgrade must recreate every saved monitor with identical field values.
                Assert.Equal(before, monitors());
                Assert.Single(sandbox.Tasks("SYSTRAY_MONITOR"));
            }
        }

        [Fact]
        public void RestartTrayRestartsTrayTaskUnlessAllTrayPreferencesAreOff()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                Assert.Equal(0, sandbox.Run("/mode=install"));

                Assert.Equal(0, sandbox.Run("/mode=restarttray"));
                // The restart is recorded as a Restarts count of 1 on the tray task's entry.
                Assert.Equal("1", Assert.Single(sandbox.Tasks("SYSTRAY_MONITOR")).Parent.Element("Restarts").Value);

                // With all four tray preferences switched off, the next restarttray run must leave
                // the task alone.
                new XElement("Preference", new XAttribute("IsEPMEnabled", false), new XAttribute("IsOrderSuppliesEnabled", false),
                    new XAttribute("IsAlertListEnabled", false), new XAttribute("IsECMEnabled", false)).Save(Path.Combine(sandbox.EPMAppData, "Preference.xml"));
                Assert.Equal(0, sandbox.Run("/mode=restarttray"));
                // The count is still 1, so the second run did not restart the tray task.
                Assert.Equal("1", Assert.Single(sandbox.Tasks("SYSTRAY_MONITOR")).Parent.Element("Restarts").Value);
            }
        }

        [Fact]
        public void ActivateScanRegistersThisPcOnOnePortOrOnEveryListedDevice()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.AddBackupAndDevices();
                string strNetworkLog = Path.Combine(sandbox.Devices, NetworkPort + ".log");

                Assert.Equal(0, sandbox.Run("/mode=activatescan", "/port=" + NetworkPort));
                // Activating one port writes a single create request carrying this machine's host
                // name to that port's log.
                Assert.StartsWith("CREATE_REQUEST <S2PC_Regi HostName=\"" + Environment.MachineName + "\"", Assert.Single(File.ReadAllLines(strNetworkLog)));

                // The log is deleted so the next Single assertion sees only requests from the
                // device-list run.
                File.Delete(strNetworkLog);
                sandbox.SetValue(@"LocalMachine\SOFTWARE\Quavilor\Scan2PC\Net", "PortName", NetworkPort);
                sandbox.SetValue(@"LocalMachine\SOFTWARE\Quavilor\Scan2PC\Usb", "PortName", "USB001");
                // With /devicelist the tool reads PortName from each subkey under the given key
                // and registers every listed port.
                Assert.Equal(0, sandbox.Run("/mode=activatescan", @"/devicelist=SOFTWARE\Quavilor\Scan2PC"));
                foreach (string strPort in new[] { NetworkPort, "USB001" })
                {
                    Assert.StartsWith("CREATE_REQUEST", Assert.Single(File.ReadAllLines(Path.Combine(sandbox.Devices, strPort + ".log"))));
                }
            }
        }

        [Fact]
        public void UnknownModeOrNoArgumentDoesNothing()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                Assert.Equal(0, sandbox.Run("/mode=bogus"));
                Assert.Equal(0, sandbox.Run());

                // Neither a task table nor a vendor application data folder may be created by
                // these runs.
                Assert.False(File.Exists(Path.Combine(sandbox.Root, "cda.xml")));
                Assert.False(Directory.Exists(Path.Combine(sandbox.AppData, "Quavilor")));
            }
        }
    }
}
