/*
 * Entry point whose work depends on the mode given on the command line. ParseParam reads
 * "/key=value" arguments into the static fields, and Main acts on them. Uninstall and reinstall
 * load and delete the CDA scan, fax and alert tasks; reinstall first serializes their info so that
 * upgrade can deserialize it and recreate them. Migrate rebuilds the device list and moves each
 * device's scan and fax settings and the alert settings out of a backup under the temp folder.
 * Afterwards, uninstall and reinstall remove the tray and logon tasks, while install, upgrade and
 * migrate recreate them and save the new tray task id to tray.bin.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;

using Microsoft.Win32;

using Cda;
using EasyPrinterManagerV2.Model.Common;
using Extensions;

using System.Xml.XPath;
using System.Xml.Serialization;


namespace InstallerHelper
{
    class DataMigrater
    {
        /// <summary>
        /// Set only by ParseParam. Main returns before reading it unless a recognized /mode= value
        /// was parsed, so its default enum value is never acted on.
        /// </summary>
        static INSTALLER_MODE m_mode;
        /// <summary>
        /// Used as the vendor folder name in the temp and AppData paths and passed to the CDA load
        /// and recreate calls; "/oem=" replaces it.
        /// </summary>
        static string m_strOEM = "Quavilor"; // default value
        static string m_strAppName = "EPM"; // default value

        /// <summary>
        /// Filled from "/port=" and "/devicelist=". Only the activatescan mode reads these two
        /// fields, and a non-empty device list path takes precedence over the port.
        /// </summary>
        static string m_strPort = "";
        static string m_strDeviceRegPath = "";
        /// <summary>
        /// ScheduleLogonTask and DeleteLogonTask both use this name, so the task scheduled on
        /// install is the one removed on uninstall.
        /// </summary>
        static string strLogonTask = "EPM Preload";
        static string logonTaskParam = "/preload";

        static void Main(string[] args)
        {
            try
            {
                // Nothing is done without a recognized mode, or when any argument throws while it
                // is parsed.
                if (ParseParam(args) == false)
                    return;

                LOG.Debug("EPM2Migrator called, Mode = {0}", m_mode.ToString());

                switch (m_mode)
                {
                    case INSTALLER_MODE.RESTARTTRAY:
                        CDATask.RestartTray();
                        break;

                    // Delete CDA Task
                    case INSTALLER_MODE.UNINSTALL:
                        {
                            // Loads the scan, fax and alert task records for this OEM. The loops
                            // below walk the scan and fax lists in CDATask.m_objCDATaskInfo after
                            // DeleteAllCDATasks has run.
                            CDATask.LoadScan2pcTasks(m_strOEM);
                            CDATask.LoadFax2pcTasks(m_strOEM);
                            CDATask.LoadAlertTaskID(m_strOEM);

                            CDATask.DeleteAllCDATasks();

                            ScanFaxProtocolHandler objScanFaxProtocolHandler = new ScanFaxProtocolHandler(m_strOEM, m_strAppName);

                            // Each recorded task is unregistered with its device identifier and
                            // unique key. The bool arguments come from comparing its stored
                            // connection type, and for scan its scanner type, with the CDA
                            // constants.
                            foreach (UInt32 scan2pcItem in CDATask.m_objCDATaskInfo.m_dicScan2pcTaskList.Keys)
                            {
                                S2PCTaskInfo scan2pcTask = CDATask.m_objCDATaskInfo.m_dicScan2pcTaskList[scan2pcItem];

                                objScanFaxProtocolHandler.UnregisterScan2PCUser(scan2pcTask.m_DeviceIdentifier, scan2pcTask.m_DeviceUniqueKey, scan2pcTask.m_DeviceConnectionType == CdaDefinitions.SCAN2PC_CONNECTION_TYPE_USB, scan2pcTask.m_ScannerType == CdaDefinitions.SCAN2PC_SCANNER_TYPE_NONLCD);
                            }

                            foreach (UInt32 fax2pcItem in CDATask.m_objCDATaskInfo.m_dicFax2pcTaskList.Keys)
                            {
                                F2PCTaskInfo fax2pcTask = CDATask.m_objCDATaskInfo.m_dicFax2pcTaskList[fax2pcItem];

                                objScanFaxProtocolHandler.UnregisterFax2pcUser(fax2pcTask.m_DeviceIdentifier, fax2pcTask.m_DeviceUniqueKey, fax2pcTask.m_DeviceConnectionType == CdaDefinitions.FAX2PC_CONNECTION_TYPE_USB);
                            }

                            Helper.DeleteTrayMenuList(m_strOEM, m_strAppName);
                            Helper.DeleteAppData(m_strOEM, m_strAppName);
                        }
                        break;

                    // Serialize CDA Task
                    case INSTALLER_MODE.REINSTALL:
                        {
                            CDATask.LoadScan2pcTasks(m_strOEM);
                            CDATask.LoadFax2pcTasks(m_strOEM);
                            CDATask.LoadAlertTaskID(m_strOEM);

                            // Serialization comes before DeleteAllCDATasks so the loaded task info
                            // is stored before the tasks are removed. The upgrade mode reads it
                            // back with DeserializeCDATaskInfo.
                            CDATask.SerializeCDATaskInfo();
                            CDATask.DeleteAllCDATasks();
                        }
                        break;

                    // Deserialize CDA Task
                    case INSTALLER_MODE.UPGRADE:
                        {
                            // Restores the info saved by a previous reinstall run and recreates
                            // the tasks for the current OEM.
                            CDATask.DeserializeCDATaskInfo(); //upgrade
                            CDATask.ReCreateAllCDATasks(m_strOEM); // upgrade
                        }
                        break;
                    // Data Migration
                    case INSTALLER_MODE.MIGRATE:
                        {
                            try
                            {
                                // Each migrater is built with the OEM and app name.
                                // Fax2PCConfigMigrater, for one, uses them to find its backup
                                // files under the temp folder and its output folder under AppData.
                                DeviceListMigrater objDataMigrater = new DeviceListMigrater(m_strOEM, m_strAppName);
                                Scan2PCConfigMigrater objS2pcMigrater = new Scan2PCConfigMigrater(m_strOEM, m_strAppName);
                                Fax2PCConfigMigrater objF2pcMigrater = new Fax2PCConfigMigrater(m_strOEM, m_strAppName);
                                AlertSettingMigrater objAlertMigrate = new AlertSettingMigrater(m_strOEM, m_strAppName);
                                // This has to run first, because the per-device loop below reads
                                // m_listDeviceList.
                                objDataMigrater.MigrateDeviceList();

                                //To migrate device specific data
                                foreach (DeviceInfo itemInDeviceList in objDataMigrater.m_listDeviceList)
                                {
                                    // Tracks only the fax credential step. It stays true for USB
                                    // devices, because that step is skipped for them, so their fax
                                    // profile is still migrated.
                                    bool bMigrateOk = true;

                                    //Migrate Scan Profile
                                    if (objS2pcMigrater.MigrateScanProfile(itemInDeviceList.port, itemInDeviceList.identifier))
                                    {
                                        //Migrate Scan Credential
                                        if (objS2pcMigrater.MigrateScanCredential(itemInDeviceList.port, itemInDeviceList.identifier, itemInDeviceList.isUSB))
                                        {
                                            //Create Device Conf file for Scan profile and other info
                                            if (objS2pcMigrater.SaveScannerInfoXml(itemInDeviceList.port, itemInDeviceList.identifier))
                                            {
                                                // Reached only when the profile, the credential and
                                                // the scanner info XML all returned true. A false
                                                // from any step skips the rest of the scan steps for
                                                // this device, but the fax steps below still run.
                                                objS2pcMigrater.CreateScan2pcTask(itemInDeviceList.port, itemInDeviceList.identifier);
                                            }
                                        }
                                    }

                                    // For a network device, the fax profile and task depend on
                                    // finding a credential entry for its port in the backup.
                                    if (itemInDeviceList.isUSB == false)
                                        bMigrateOk = objF2pcMigrater.MigrateFaxCredential(itemInDeviceList.port, itemInDeviceList.identifier);

                                    if (bMigrateOk == true)
                                    {
                                        //Migrate Fax Profile
                                        if (objF2pcMigrater.MigrateFaxProfile(itemInDeviceList.port, itemInDeviceList.identifier))
                                        {
                                            // The fax task is created only after the profile was
                                            // written. CreateFax2pcTask also checks whether the
                                            // port is listed as fax-enabled.
                                            objF2pcMigrater.CreateFax2pcTask(itemInDeviceList.port, itemInDeviceList.identifier, itemInDeviceList.isUSB);
                                        }
                                    }
                                }

                                //Migrate Alert Settings
                                objAlertMigrate.MigrateAlertSetting();

                            }
                            catch (System.Exception e)
                            {
                                // An exception leaves the device loop and skips any later step,
                                // including the alert migration. The break exits the switch and
                                // skips the temp folder cleanup, but the tray and logon task work
                                // after the switch still runs.
                                LOG.Debug("EPM2Migrator Exception occured in data migration, backup kept. Message = {0}", e.Message);
                                // The backup stays under the temp folder, so the data is not lost.
                                break;
                            }

                            try // Remove installer temp folder
                            {
                                // This folder holds the EPMBackup tree the migraters read. Errors
                                // here are swallowed, so a cleanup failure does not stop the tray
                                // task steps below.
                                string strPath = Path.GetTempPath() + "\\" + m_strOEM;
                                Directory.Delete(strPath, true);
                                Directory.Delete(Path.GetTempPath() + "\\" + m_strOEM);
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                        break;
                    case INSTALLER_MODE.ACTIVATESCAN:
                        {
                            // With neither a device list path nor a port, this mode activates
                            // nothing.
                            if (m_strDeviceRegPath.Length > 0)
                            {
                                Helper.ActivateScan2PCforDevices(m_strDeviceRegPath);
                            }
                            else if (m_strPort.Length > 0)
                            {
                                Helper.ActivateScan2pc(m_strPort);
                            }
                        }
                        break;
                }

                // Runs for every mode except restarttray. Activatescan passes through without
                // matching either branch, so bRet stays false and tray.bin is not written.
                if (m_mode != INSTALLER_MODE.RESTARTTRAY)
                {
                    int dwTaskID = 0;
                    bool bRet = false;

					// PostMessage returns without waiting for the windows to handle the message,
					// so this process does not wait for them.
					if (m_mode == INSTALLER_MODE.UNINSTALL || m_mode == INSTALLER_MODE.REINSTALL)
					{
						CDATask.DeleteAllCdaTrayTask();
						Helper.DeleteLogonTask(strLogonTask);

						// broadcast to all top-level windows
						NativeMethods.PostMessage(new IntPtr(0xFFFF), NativeMethods.WM_EPM_UNINSTALL_START, IntPtr.Zero, IntPtr.Zero);
					}
					
                    // Migrate reaches this even when its data migration threw, so the tray and
                    // logon tasks are set up either way.
                    if (m_mode == INSTALLER_MODE.INSTALL || m_mode == INSTALLER_MODE.UPGRADE || m_mode == INSTALLER_MODE.MIGRATE)
                    {
						// Existing tray tasks are removed before a new one is created. Its id
						// comes back through dwTaskID, and bRet decides whether that id is saved
						// below.
						CDATask.DeleteAllCdaTrayTask();
                        bRet = CDATask.CreateCdaTrayTask(ref dwTaskID);
						
                        string strEPMExe = Path.Combine(AppConfiguration.EPMInstalledFolder, AppConfiguration.AppExeName);

                        // The logon task is scheduled only when the app executable exists in the
                        // installed folder. It runs that executable with "/preload".
                        if (File.Exists(strEPMExe))
                        {
                            Helper.ScheduleLogonTask(strLogonTask, "Run task for Easy Printer Manager V2 preload", strEPMExe, logonTaskParam);
                        }

                        Helper.PreventPinningFromShortcut();
                    }

                    if (bRet == true)
                    {
                        try // Save task id into appdata folder
                        {
                            TaskItem oTaskItem = new TaskItem();
                            oTaskItem.TaskId = dwTaskID;

                            // tray.bin holds only the task id. FileMode.Create replaces a tray.bin
                            // left by an earlier run.
                            string strPath = AppConfiguration.EPMAppData + "tray.bin";

                            using (Stream output = new FileStream(strPath, FileMode.Create))
                            {
                                BinaryFormatter serializer = new BinaryFormatter();
                                serializer.Serialize(output, oTaskItem);
                                output.Close();
                            }
                        }
                        catch (System.Exception e)
                        {
                            // A failed write is only logged, and the tray task that was just
                            // created is kept.
                            LOG.Debug("EPM2Migrator Exception occured while serialization Message = {0}", e.Message);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Main returns void, so a failure shows only in this log entry.
                LOG.Debug("EPM2Migrator Exception occured in migration Messge = {0}", e.Message);
            }
        }

        /// <summary>
        /// Each argument is read as "/key=value" with the keys mode, oem, appname, port and
        /// devicelist; unknown keys are ignored, and a later argument overrides an earlier one with
        /// the same key. Returns true only when a mode value was recognized, and false if any
        /// argument throws, even after a mode was set.
        /// </summary>
        static bool ParseParam(string[] args)
        {
            bool bReturn = false;

            try
            {
                for (var i = 0; i < args.Count(); i++)
                {
                    args.GetValue(i).AsExt<object, string>((string param) =>
                    {
                        // For "/mode=install", the start is 0 + 1 = 1 and the length is 5 - 1 = 4,
                        // which gives "mode". An argument without "=" gives a negative length and
                        // throws, and that makes the whole parse return false.
                        string strParseParam = param.Substring(param.IndexOf("/") + 1, param.IndexOf("=") - 1);

                        switch (strParseParam)
                        {
                            case "mode":
                                {
                                    string strMode = param.Substring(param.IndexOf("=") + 1);
                                    // Values are matched case-sensitively and untrimmed, so
                                    // "Install" or "install " matches nothing and leaves bReturn
                                    // unchanged.
                                    switch (strMode)
                                    {
                                        case "install":
                                            m_mode = INSTALLER_MODE.INSTALL;
                                            bReturn = true;
                                            break;
                                        case "uninstall":
                                            m_mode = INSTALLER_MODE.UNINSTALL;
                                            bReturn = true;
                                            break;
                                        case "reinstall":
                                            m_mode = INSTALLER_MODE.REINSTALL;
                                            bReturn = true;
                                            break;
                                        case "upgrade":
                                            m_mode = INSTALLER_MODE.UPGRADE;
                                            bReturn = true;
                                            break;
                                        case "migrate":
                                            m_mode = INSTALLER_MODE.MIGRATE;
                                            bReturn = true;
                                            break;
                                        case "restarttray":
                                            m_mode = INSTALLER_MODE.RESTARTTRAY;
                                            bReturn = true;
                                            break;
                                        case "activatescan":
                                            m_mode = INSTALLER_MODE.ACTIVATESCAN;
                                            bReturn = true;
                                            break;
                                    }
                                }
                                break;
                            case "oem":
                                {
                                    string strOEM = param.Substring(param.IndexOf("=") + 1);
                                    // The value is stored trimmed, so "/oem= Quavilor" matches
                                    // "Quavilor".
                                    m_strOEM = strOEM.Trim();
                                }
                                break;
                            case "appname":
                                {
                                    string strApp = param.Substring(param.IndexOf("=") + 1);
                                    m_strAppName = strApp.Trim();
                                }
                                break;
                            case "port":
                                {
                                    // Unlike oem and appname, the port and device list values are
                                    // kept untrimmed.
                                    m_strPort = param.Substring(param.IndexOf("=") + 1);
                                }
                                break;

                            case "devicelist":
                                {
                                    m_strDeviceRegPath = param.Substring(param.IndexOf("=") + 1);
                                }
                                break;
                            default:
                                break;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return bReturn;
        }
    }
}
