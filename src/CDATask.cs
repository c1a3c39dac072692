/*
 * Creates, lists, deletes and restarts tasks through CDAMgr. The tasks are a system-tray task plus
 * scan-to-PC, fax-to-PC and alert monitor tasks, and each is paired with a no-action struct that
 * carries the application GUID. Each Fill method populates a monitor struct by ref, and the
 * matching Create method passes it to CDAMgr and treats a zero result code as success. The Load
 * methods enumerate existing tasks by monitor CLSID into the shared static m_objCDATaskInfo, which
 * can also be written to and read back from CDATaskInfo.bin under EPMAppData. DeleteAllCDATasks
 * and ReCreateAllCDATasks act only on what that snapshot holds, so the Load methods or
 * DeserializeCDATaskInfo must fill it first.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

using CdaWrapper;
using Cda;
using EasyPrinterManagerV2.Model.Common;
using EasyPrinterManagerV2.Model;
using EasyPrinterManagerV2.ViewModel.DialogView;
using EasyPrinterManagerV2.ViewModel;

namespace InstallerHelper
{
    public static class CDATask
    {
        /// <summary>
        /// Vendor and application names read once in the static constructor; they are used only to
        /// build the tray menu path.
        /// </summary>
        static private string _OemName;
        static private string _AppName;

        /// <summary>
        /// Shared snapshot of task ids and their monitor settings, keyed by CDA task id.
        /// DeserializeCDATaskInfo replaces the whole object rather than merging into it.
        /// </summary>
        public static CDATaskInfo m_objCDATaskInfo;

        static CDATask()
        {
            m_objCDATaskInfo = new CDATaskInfo();

            if (String.IsNullOrEmpty(_OemName))
            {
                _OemName = AppConfiguration.MFG;
            }

            if (String.IsNullOrEmpty(_AppName))
            {
                _AppName = AppConfiguration.ApplicationName;
            }
        }

        #region Tray Task

        /// <summary>
        /// Enumerates tray tasks with an empty GUID as the monitor CLSID and a fixed buffer size of
        /// 256. A null array is replaced by a new 256-element one, which reaches the caller through
        /// ref. The count is narrowed to ushort with Convert, which throws OverflowException above
        /// 65535.
        /// </summary>
        public static ushort GetCdaTrayTaskCount(ref uint[] taskList)
        {
            CDAMgr CDAManager = new CDAMgr();

            Guid monitorCLSD = new Guid();
            uint buffSize = 256;

            if (taskList == null)
            {
                taskList = new uint[buffSize];
            }

            uint nTask = 0;
            CDAManager.EnumTask(CdaDefinitions.CDA_TASK_ENUM_TRAY, monitorCLSD, buffSize, taskList, ref nTask);

            return Convert.ToUInt16(nTask);
        }

        /// <summary>
        /// Returns the tray task id stored in tray.bin under EPMAppData. It returns 0 when the file
        /// is missing, when deserialization throws, or when the object read is not a TaskItem.
        /// </summary>
        public static uint GetTrayTaskIdFromConfig()
        {
            TaskItem objTaskItem = null;

            string strFilePath = AppConfiguration.EPMAppData + "tray.bin";

            if (!File.Exists(strFilePath))
                return 0;

            using (Stream stream = new FileStream(strFilePath, FileMode.Open))
            {
                try
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // CDATaskInfoBinder is set as the binder that resolves the serialized type
                    // names during deserialization.
                    binaryFormatter.Binder = new CDATaskInfoBinder();
                    objTaskItem = binaryFormatter.Deserialize(stream) as TaskItem;
                    stream.Close();
                }
                catch(Exception ex)
                {
                    if (stream != null)
                        stream.Close();

                    LOG.Debug("GetTrayTaskIdFromConfig Exception occured while deserialization Message = {0}", ex.Message);
                }
            }

            if (objTaskItem != null)
            {
                return Convert.ToUInt32(objTaskItem.TaskId);
            }

            return 0;
        }

        /// <summary>
        /// Removes tray tasks in two passes: first every id that enumeration reports, then the id
        /// recorded in tray.bin. The second delete runs even when enumeration found tasks.
        /// </summary>
        public static void DeleteAllCdaTrayTask()
        {
            CDAMgr CDAManager = new CDAMgr();
            uint[] taskList = new uint[100];
            

            ushort nTrayTaskCount = GetCdaTrayTaskCount(ref taskList);

            if (nTrayTaskCount > 0)
            {
                // Only the first nTrayTaskCount slots hold enumerated ids, so Take keeps the
                // unused array entries out of the delete loop.
                foreach (uint uTaskId in taskList.Take(nTrayTaskCount))
                {
                    CDAManager.DeleteTask(uTaskId);
                    LOG.Debug("DeleteAllCdaTrayTask for CDA Task id = {0}.", uTaskId.ToString());
                }
            }

            // When tray.bin is absent, GetTrayTaskIdFromConfig returns 0 and id 0 is passed to
            // DeleteTask. An exception from DeleteTask is only logged.
            try
            {
                CDAManager.DeleteTask(GetTrayTaskIdFromConfig());
                LOG.Debug("DeleteAllCdaTrayTask for CDA Task id = {0}.", GetTrayTaskIdFromConfig().ToString());
            }

            catch(Exception ex)
            {
                LOG.Debug("DeleteAllCdaTrayTask Exception occured while DeleteTask, Message = {0}", ex.Message);
            }
        }


        /// <summary>
        /// Fills the tray monitor struct in place. The menu path comes from
        /// Helper.CreateUpdateTrayMenu using the names cached by the static constructor, and the
        /// tooltip comes from AppDisplayName.
        /// </summary>
        public static void FillCdaSysTrayMonitor(ref SYSTRAY_MONITOR SysTrayMonitor)
        {
            SysTrayMonitor.mVersion = 0x00010001;
            SysTrayMonitor.mType = CdaDefinitions.CDA_MONITOR_TYPE_TRAY_ICON;
            SysTrayMonitor.mFlags = CdaDefinitions.CDA_MONITOR_FLAG_DEFAULT | CdaDefinitions.CDA_TRAY_FLAG_LANG_SEC;
            SysTrayMonitor.mIconID = 2;
            SysTrayMonitor.mIconIndex = 0;
            SysTrayMonitor.mIconPath = Helper.AppTrayIconPath();
            SysTrayMonitor.mMenuPath = Helper.CreateUpdateTrayMenu(_OemName, _AppName);
            SysTrayMonitor.mToolTip = AppConfiguration.AppDisplayName;
        }

        /// <summary>
        /// Shared by every Create method below. new Guid(string) throws FormatException if
        /// AppConfiguration.AppGuid is not a valid GUID string.
        /// </summary>
        public static void FillCdaNoneActionMonitor(ref NONE_ACTION action)
        {
            action.mVersion = 0x00010000;
            action.mType = CdaDefinitions.CDA_ACTION_TYPE_NA;
            action.mFlags = CdaDefinitions.CDA_ACTION_FLAG_DEFAULT;
            action.mClientGuid = new Guid(AppConfiguration.AppGuid);
        }

        /// <summary>
        /// Creates the tray task with the ALLUSERS flag added to the default flags, unlike the
        /// other Create methods. The new id is returned through TaskId, and the method returns true
        /// only when CDAMgr returns 0.
        /// </summary>
        public static bool CreateCdaTrayTask(ref int TaskId)
        {
            bool bRetVal = false;

            SYSTRAY_MONITOR sTrayMonitor = new SYSTRAY_MONITOR();
            FillCdaSysTrayMonitor(ref sTrayMonitor);

            NONE_ACTION action = new NONE_ACTION();
            FillCdaNoneActionMonitor(ref action);

            uint TaskFlags = CdaDefinitions.CDA_TASK_CRT_DEFAULT |
                             CdaDefinitions.CDA_TASK_CRT_ALLUSERS;

            CDAMgr CDAManager = new CDAMgr();

            int nResult = CDAManager.CreateSysTrayTask(TaskFlags, sTrayMonitor, action, ref TaskId);

            bRetVal = nResult == 0;

            LOG.Debug("CreateCdaTrayTask Result SUCESS = {0}, CDA Result code = {1}, CDA Task id = {2}.", bRetVal, nResult.ToString(), TaskId.ToString());

            return bRetVal;
        }

        #endregion Tray Task

        #region Scan2PCTask

        /// <summary>
        /// Fills a scan-to-PC monitor and coerces out-of-range input. The vendor name falls back
        /// from OemName to AppConfiguration.MFG and then to a fixed literal. Any scanner type other
        /// than the LCD and NONLCD constants becomes LCD, and any connection type other than
        /// NETWORK and USB becomes NETWORK.
        /// </summary>
        public static void FillCdaS2PCMonitor(ref S2PC_CUSTOM_MONITOR Monitor, string OemName, uint ScannerType, string DeviceIdentifier, string DeviceUniqueKey, uint DeviceConnectionType)
        {
            Monitor.mVersion = 0x00010001;
            Monitor.mType = CdaDefinitions.CDA_MONITOR_TYPE_SCAN2PCMONITOR;
            Monitor.mFlags = CdaDefinitions.CDA_MONITOR_FLAG_DEFAULT;
            // This CLSID must stay identical to the one in LoadScan2pcTasks, because enumeration
            // finds the tasks created here by matching this value.
            Monitor.mMonitorCLSID = new Guid(0xe5667d27, 0x9621, 0x4a0e, 0xa6, 0xe7, 0x6b, 0xf5, 0x66, 0xf2, 0x4b, 0xb7);
            Monitor.mEPMVersion = CdaDefinitions.SCAN2PC_EPM_VERSION1;
            Monitor.mVendorName = OemName;
            if (String.IsNullOrEmpty(Monitor.mVendorName))
            {
                Monitor.mVendorName = AppConfiguration.MFG;
            }

            if (String.IsNullOrEmpty(Monitor.mVendorName))
            {
                Monitor.mVendorName = "Quavilor";
            }

            Monitor.mScanDeviceType = ScannerType;

            if ((Monitor.mScanDeviceType != CdaDefinitions.SCAN2PC_SCANNER_TYPE_LCD) && (Monitor.mScanDeviceType != CdaDefinitions.SCAN2PC_SCANNER_TYPE_NONLCD))
            {
                Monitor.mScanDeviceType = CdaDefinitions.SCAN2PC_SCANNER_TYPE_LCD;
                
            }
            
            Monitor.mDeviceCommIdentifier = DeviceIdentifier;
            Monitor.mDeviceUniqueKey = DeviceUniqueKey;
            Monitor.mConnectionType = DeviceConnectionType;

            if ((Monitor.mConnectionType != CdaDefinitions.SCAN2PC_CONNECTION_TYPE_NETWORK) && (Monitor.mConnectionType != CdaDefinitions.SCAN2PC_CONNECTION_TYPE_USB))
            {
                Monitor.mConnectionType = CdaDefinitions.SCAN2PC_CONNECTION_TYPE_NETWORK;
                
            }
        }

        /// <summary>
        /// Builds the monitor and the no-action struct, then creates the task with default flags
        /// only. The new task id is logged but not returned; the result is true only for result
        /// code 0.
        /// </summary>
        public static bool CreateCdaS2PcTask(string OemName, uint ScannerType, string DeviceIdentifier, string DeviceUniqueKey, uint DeviceConnectionType)
        {
            S2PC_CUSTOM_MONITOR sS2PCCustomMonitor = new S2PC_CUSTOM_MONITOR();
            FillCdaS2PCMonitor(ref sS2PCCustomMonitor, OemName, ScannerType, DeviceIdentifier, DeviceUniqueKey, DeviceConnectionType);

            NONE_ACTION sNoneAction = new NONE_ACTION();
            FillCdaNoneActionMonitor(ref sNoneAction);

            int TaskId = 0;
            uint TaskFlags = CdaDefinitions.CDA_TASK_CRT_DEFAULT;

            CDAMgr CDAManager = new CDAMgr();

            int nResult = CDAManager.CreateScan2PCTask(TaskFlags, sS2PCCustomMonitor, sNoneAction, ref TaskId);

            LOG.Debug("CreateCdaS2PcTask Result SUCESS = {0}, CDA Result code = {1}, CDA Task id = {2}.", nResult == 0, nResult.ToString(), TaskId.ToString());

            if (nResult != 0)
            {
                return false;

            }

            return true;
        }

        #endregion Scan2PCTask

       #region Fax2PCTask

        /// <summary>
        /// Fills a fax-to-PC monitor using the same vendor fallback chain as the scan monitor. The
        /// connection type is checked against the SCAN2PC constants, and any other value becomes
        /// NETWORK. There is no device-type field to check.
        /// </summary>
        public static void FillCdaF2PCMonitor(ref F2PC_CUSTOM_MONITOR Monitor, string OemName, string DeviceIdentifier, string DeviceUniqueKey, uint DeviceConnectionType)
        {
            Monitor.mVersion = 0x00010001;
            Monitor.mType = CdaDefinitions.CDA_MONITOR_TYPE_FAX2PCMONITOR;
            Monitor.mFlags = CdaDefinitions.CDA_MONITOR_FLAG_DEFAULT;
            // Must match the CLSID used by LoadFax2pcTasks so that the fax tasks created here can
            // be enumerated.
            Monitor.mMonitorCLSID = new Guid(0x852e1a56, 0x3a89, 0x444b, 0xa0, 0xe6, 0xc9, 0x3c, 0x47, 0xd4, 0x9a, 0xc6);
            Monitor.mVendorName = OemName;
            if (String.IsNullOrEmpty(Monitor.mVendorName))
            {
                Monitor.mVendorName = AppConfiguration.MFG;
            }

            if (String.IsNullOrEmpty(Monitor.mVendorName))
            {
                Monitor.mVendorName = "Quavilor";
            }

            Monitor.mDeviceCommIdentifier = DeviceIdentifier;
            Monitor.mDeviceUniqueKey = DeviceUniqueKey;
            Monitor.mConnectionType = DeviceConnectionType;

            if ((Monitor.mConnectionType != CdaDefinitions.SCAN2PC_CONNECTION_TYPE_NETWORK) && (Monitor.mConnectionType != CdaDefinitions.SCAN2PC_CONNECTION_TYPE_USB))
            {
                Monitor.mConnectionType = CdaDefinitions.SCAN2PC_CONNECTION_TYPE_NETWORK;

            }
        }

        /// <summary>
        /// Same flow as CreateCdaS2PcTask: default flags, id only logged, and true only when CDAMgr
        /// returns 0.
        /// </summary>
        public static bool CreateCdaFax2PcTask(string OemName, string DeviceIdentifier, string DeviceUniqueKey, uint DeviceConnectionType)
        {
            F2PC_CUSTOM_MONITOR sFaxCustomMonitor = new F2PC_CUSTOM_MONITOR();
            FillCdaF2PCMonitor(ref sFaxCustomMonitor, OemName, DeviceIdentifier, DeviceUniqueKey, DeviceConnectionType);

            NONE_ACTION sNoneAction = new NONE_ACTION();
            FillCdaNoneActionMonitor(ref sNoneAction);

            int TaskId = 0;
            uint TaskFlags = CdaDefinitions.CDA_TASK_CRT_DEFAULT;

            CDAMgr CDAManager = new CDAMgr();
            int nResult = CDAManager.CreateFax2PCTask(TaskFlags, sFaxCustomMonitor, sNoneAction, ref TaskId);

            LOG.Debug("CreateCdaFax2PcTask Result SUCESS = {0}, CDA Result code = {1}, CDA Task id = {2}.", nResult == 0, nResult.ToString(), TaskId.ToString());

            if (nResult != 0)
            {
                return false;

            }

            return true;
        }

        #endregion Fax2PCTask

        #region AlertMonitor

        /// <summary>
        /// Unlike the scan and fax monitors, the vendor name falls back only to
        /// AppConfiguration.MFG, so it stays empty when both are empty. The flags and intervals are
        /// passed through without range checks.
        /// </summary>
        public static void FillCdaAlertMonitor(ref ALERT_CUSTOM_MONITOR Monitor, string OemName, uint AlertTypeFlags, uint PrinterAlertInterval, uint EmailAlertInterval)
        {
            Monitor.mVersion = 0x00010001;
            Monitor.mType = CdaDefinitions.CDA_MONITOR_TYPE_ALERTMONITOR;
            Monitor.mFlags = CdaDefinitions.CDA_MONITOR_FLAG_DEFAULT;
            // Must match the CLSID used by LoadAlertTaskID.
            Monitor.mMonitorCLSID = new Guid(0x5c5fe208, 0xe715, 0x4a03, 0x94, 0x42, 0x60, 0x4e, 0x6d, 0x33, 0x34, 0xe0);
            Monitor.mVendorName = OemName;
            if (String.IsNullOrEmpty(Monitor.mVendorName))
            {
                Monitor.mVendorName = AppConfiguration.MFG;
            }
            Monitor.mAlertTypeFlags = AlertTypeFlags;
            Monitor.mPrinterAlertInterval = PrinterAlertInterval;
            Monitor.mEmailAlertInterval = EmailAlertInterval;
        }

        /// <summary>
        /// Creates one alert task with default flags and returns true only for result code 0.
        /// </summary>
        public static bool CreateCdaAlertTask(string OemName, uint AlertTypeFlags, uint PrinterAlertInterval, uint EmailAlertInterval)
        {
            ALERT_CUSTOM_MONITOR sAlertCustomMonitor = new ALERT_CUSTOM_MONITOR();
            FillCdaAlertMonitor(ref sAlertCustomMonitor, OemName, AlertTypeFlags, PrinterAlertInterval, EmailAlertInterval);

            NONE_ACTION sNoneAction = new NONE_ACTION();
            FillCdaNoneActionMonitor(ref sNoneAction);

            int TaskId = 0;
            uint TaskFlags = CdaDefinitions.CDA_TASK_CRT_DEFAULT;

            CDAMgr CDAManager = new CDAMgr();

            int nResult = CDAManager.CreateAlertTask(TaskFlags, sAlertCustomMonitor, sNoneAction, ref TaskId);

            LOG.Debug("CreateCdaAlertTask Result SUCESS = {0}, CDA Result code = {1}, CDA Task id = {2}.", nResult == 0, nResult.ToString(), TaskId.ToString());

            if (nResult != 0)
            {
                return false;

            }

            return true;
        }


        #endregion AlertMonitor

        #region Task List Management

        /// <summary>
        /// Deletes every scan and fax task id held in the snapshot, but only the first alert entry.
        /// An exception from any DeleteTask skips the remaining deletes and is only logged. The
        /// dictionaries are not cleared, so ReCreateAllCDATasks can rebuild the tasks from them
        /// afterwards.
        /// </summary>
        public static void DeleteAllCDATasks()
        {
            try
            {
                CDAMgr CDAManager = new CDAMgr();

                foreach (uint nKey in m_objCDATaskInfo.m_dicScan2pcTaskList.Keys)
                {
                    CDAManager.DeleteTask(nKey);

                }

                foreach (uint nKey in m_objCDATaskInfo.m_dicFax2pcTaskList.Keys)
                {
                    CDAManager.DeleteTask(nKey);

                }

                if (m_objCDATaskInfo.m_dicAlertTask.Count() > 0)
                {
                    CDAManager.DeleteTask(m_objCDATaskInfo.m_dicAlertTask.ElementAt(0).Key);
                }
            }

            catch (Exception ex)
            {
                LOG.Debug("DeleteAllCDATasks Exception occured while DeleteTask, Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Enumerates tasks only when OemName equals the fixed vendor literal. For any other name
        /// nothing is loaded and the method returns true. A null OemName throws at CompareTo.
        /// </summary>
        static public bool LoadScan2pcTasks(string OemName)
        {
            int nResult = 0;

            if (OemName.CompareTo("Quavilor") == 0)
            {
                Guid monitorCLSID = new Guid(0xe5667d27, 0x9621, 0x4a0e, 0xa6, 0xe7, 0x6b, 0xf5, 0x66, 0xf2, 0x4b, 0xb7);
                uint buffSize = 256;
                uint[] nTaskList = new uint[buffSize];
                uint nTask = 0;
                

                CDAMgr CDAManager = new CDAMgr();
                // Up to 256 ids fit in the buffer. The return value reflects only this enumeration
                // call; the per-task monitor reads are not checked.
                nResult = CDAManager.EnumTask(CdaDefinitions.CDA_TASK_ENUM_MON_CLSID, monitorCLSID, buffSize, nTaskList, ref nTask);
                LOG.Debug("LoadScan2pcTasks Result SUCESS = {0}, CDA Result code = {1}, Total CDA task fetched = {2}.", nResult == 0, nResult.ToString(), nTask.ToString());

                for (uint nIteration = 0; nIteration < nTask; nIteration++)
                {
                    S2PC_CUSTOM_MONITOR Scan2pcMonitor = new S2PC_CUSTOM_MONITOR();
                    CDAManager.GetScan2PCMonitorForTaskID(nTaskList[nIteration], Scan2pcMonitor);

                    S2PCTaskInfo objScan2pcTaskInfo = new S2PCTaskInfo();

                    objScan2pcTaskInfo.m_DeviceConnectionType = Scan2pcMonitor.mConnectionType;
                    objScan2pcTaskInfo.m_DeviceIdentifier = Scan2pcMonitor.mDeviceCommIdentifier;
                    objScan2pcTaskInfo.m_DeviceUniqueKey = Scan2pcMonitor.mDeviceUniqueKey;
                    objScan2pcTaskInfo.m_ScannerType = Scan2pcMonitor.mScanDeviceType;

                    // Dictionary.Add throws ArgumentException on a duplicate key, so a second load
                    // without clearing m_dicScan2pcTaskList throws on the first id that was
                    // already loaded.
                    m_objCDATaskInfo.m_dicScan2pcTaskList.Add(nTaskList[nIteration], objScan2pcTaskInfo);
                    LOG.Debug("LoadScan2pcTasks Task no = {0}, DeviceConnectionType = {1}, DeviceCommIdentifier = {2}, DeviceUniqueKey = {3}, ScanDeviceType = {4}.", 
                        nIteration.ToString(), Scan2pcMonitor.mConnectionType, Scan2pcMonitor.mDeviceCommIdentifier, Scan2pcMonitor.mDeviceUniqueKey, Scan2pcMonitor.mScanDeviceType);

                }
            }

            if (nResult != 0)
            {
                return false;

            }

            return true;
        }

        /// <summary>
        /// Same flow as LoadScan2pcTasks for fax monitors. Each task's connection type, identifier
        /// and unique key are stored under its task id.
        /// </summary>
        static public bool LoadFax2pcTasks(string OemName)
        {
            int nResult = 0;

            if (OemName.CompareTo("Quavilor") == 0)
            {
                Guid monitorCLSID = new Guid(0x852e1a56, 0x3a89, 0x444b, 0xa0, 0xe6, 0xc9, 0x3c, 0x47, 0xd4, 0x9a, 0xc6);
                uint buffSize = 256;
                uint[] nTaskList = new uint[buffSize];
                uint nTask = 0;


                CDAMgr CDAManager = new CDAMgr();
                nResult = CDAManager.EnumTask(CdaDefinitions.CDA_TASK_ENUM_MON_CLSID, monitorCLSID, buffSize, nTaskList, ref nTask);
                LOG.Debug("LoadFax2pcTasks Result SUCESS = {0}, CDA Result code = {1}, Total CDA task fetched = {2}.", nResult == 0, nResult.ToString(), nTask.ToString());

                for (uint nIteration = 0; nIteration < nTask; nIteration++)
                {
                    F2PC_CUSTOM_MONITOR Fax2pcMonitor = new F2PC_CUSTOM_MONITOR();
                    CDAManager.GetFax2PCMonitorForTaskID(nTaskList[nIteration], Fax2pcMonitor);

                    F2PCTaskInfo objFax2pcTaskInfo = new F2PCTaskInfo();

                    objFax2pcTaskInfo.m_DeviceConnectionType = Fax2pcMonitor.mConnectionType;
                    objFax2pcTaskInfo.m_DeviceIdentifier = Fax2pcMonitor.mDeviceCommIdentifier;
                    objFax2pcTaskInfo.m_DeviceUniqueKey = Fax2pcMonitor.mDeviceUniqueKey;

                    m_objCDATaskInfo.m_dicFax2pcTaskList.Add(nTaskList[nIteration], objFax2pcTaskInfo);
                    LOG.Debug("LoadFax2pcTasks Task no = {0}, DeviceConnectionType = {1}, DeviceCommIdentifier = {2}, DeviceUniqueKey = {3}.",
                        nIteration.ToString(), Fax2pcMonitor.mConnectionType, Fax2pcMonitor.mDeviceCommIdentifier, Fax2pcMonitor.mDeviceUniqueKey);
                    
                }
            }

            if (nResult != 0)
            {
                return false;

            }

            return true;
        }

        /// <summary>
        /// Same enumeration, but only the first returned alert task is read and stored. This
        /// matches DeleteAllCDATasks and ReCreateAllCDATasks, which also use element 0 only.
        /// </summary>
        static public bool LoadAlertTaskID(string OemName)
        {
            int nResult = 0;

            if (OemName.CompareTo("Quavilor") == 0)
            {
                Guid monitorCLSID = new Guid(0x5c5fe208, 0xe715, 0x4a03, 0x94, 0x42, 0x60, 0x4e, 0x6d, 0x33, 0x34, 0xe0);
                uint buffSize = 256;
                uint[] nTaskList = new uint[buffSize];
                uint nTask = 0;


                CDAMgr CDAManager = new CDAMgr();
                nResult = CDAManager.EnumTask(CdaDefinitions.CDA_TASK_ENUM_MON_CLSID, monitorCLSID, buffSize, nTaskList, ref nTask);
                LOG.Debug("LoadAlertTaskID Result SUCESS = {0}, CDA Result code = {1}, Total CDA task fetched = {2}.", nResult == 0, nResult.ToString(), nTask.ToString());

                if (nTask > 0)
                {
                    ALERT_CUSTOM_MONITOR AlertMonitor = new ALERT_CUSTOM_MONITOR();
                    CDAManager.GetAlertCMonitorForTaskID(nTaskList[0], AlertMonitor);

                    AlertTaskInfo objAlertTaskInfo = new AlertTaskInfo();

                    objAlertTaskInfo.m_AlertTypeFlags = AlertMonitor.mAlertTypeFlags;
                    objAlertTaskInfo.m_EmailAlertInterval = AlertMonitor.mEmailAlertInterval;
                    objAlertTaskInfo.m_PrinterAlertInterval = AlertMonitor.mPrinterAlertInterval;

                    m_objCDATaskInfo.m_dicAlertTask.Add(nTaskList[0], objAlertTaskInfo);
                    LOG.Debug("LoadAlertTaskID Task no = {0}, AlertTypeFlags = {1}, EmailAlertInterval = {2}, PrinterAlertInterval = {3}.",
                        0, AlertMonitor.mAlertTypeFlags, AlertMonitor.mEmailAlertInterval, AlertMonitor.mPrinterAlertInterval);
                    
                }
            }

            if (nResult != 0)
            {
                return false;

            }

            return true;
        }

        /// <summary>
        /// FileMode.Create truncates or creates CDATaskInfo.bin, so each call replaces the previous
        /// snapshot. Any failure is logged and not rethrown.
        /// </summary>
        public static void SerializeCDATaskInfo()
        {
            try
            {
                string strFilePath = AppConfiguration.EPMAppData + "CDATaskInfo.bin";

                using (Stream stream = new FileStream(strFilePath, FileMode.Create))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(stream, m_objCDATaskInfo);
                    stream.Close();
                }
            }

            catch (Exception ex)
            {
                LOG.Debug("SerializeCDATaskInfo Exception occured while serialization, Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// A missing file returns early and leaves the current m_objCDATaskInfo unchanged. The
        /// snapshot is replaced only when Deserialize completes.
        /// </summary>
        public static void DeserializeCDATaskInfo()
        {
            string strFilePath = AppConfiguration.EPMAppData + "CDATaskInfo.bin";

            if (!File.Exists(strFilePath))
                return;

            using (Stream stream = new FileStream(strFilePath, FileMode.Open))
            {
                try
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Binder = new CDATaskInfoBinder();
                    m_objCDATaskInfo = binaryFormatter.Deserialize(stream) as CDATaskInfo;
                    stream.Close();
                }
                catch (Exception ex)
                {
                    LOG.Debug("DeserializeCDATaskInfo Exception occured while deserialization, Message = {0}", ex.Message);

                    if (stream != null)
                        stream.Close();
                }
            }
        }

        /// <summary>
        /// Recreates each stored task using strOem as the vendor for all of them. Return values of
        /// the Create methods are ignored, and an exception stops the remaining creations.
        /// </summary>
        public static void ReCreateAllCDATasks(string strOem)
        {
            try
            {
                foreach (S2PCTaskInfo objScan2pcTaskInfo in m_objCDATaskInfo.m_dicScan2pcTaskList.Values)
                {
                    CreateCdaS2PcTask(strOem, objScan2pcTaskInfo.m_ScannerType, objScan2pcTaskInfo.m_DeviceIdentifier, objScan2pcTaskInfo.m_DeviceUniqueKey, objScan2pcTaskInfo.m_DeviceConnectionType);

                }

                foreach (F2PCTaskInfo objFax2pcTaskInfo in m_objCDATaskInfo.m_dicFax2pcTaskList.Values)
                {
                    CreateCdaFax2PcTask(strOem, objFax2pcTaskInfo.m_DeviceIdentifier, objFax2pcTaskInfo.m_DeviceUniqueKey, objFax2pcTaskInfo.m_DeviceConnectionType);

                }

                if (m_objCDATaskInfo.m_dicAlertTask.Count() > 0)
                {
                    // Only the first stored alert entry is used, since the Load and Delete methods
                    // also keep at most one alert task.
                    AlertTaskInfo objAlertTaskInfo = m_objCDATaskInfo.m_dicAlertTask.ElementAt(0).Value;
                    CreateCdaAlertTask(strOem, objAlertTaskInfo.m_AlertTypeFlags, objAlertTaskInfo.m_PrinterAlertInterval, objAlertTaskInfo.m_EmailAlertInterval);
                }
            }

            catch (Exception ex)
            {
                LOG.Debug("ReCreateAllCDATasks Exception occured while CreateTask, Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Restarts the tray task only if at least one of the four preference features is enabled.
        /// </summary>
        public static void RestartTray()
        {
            PreferenceSettingDlgVM objPreferenceSettingVm = new PreferenceSettingDlgVM();
            objPreferenceSettingVm.InitializeVM();

            if (objPreferenceSettingVm.IsEPMEnabled || objPreferenceSettingVm.IsOrderSuppliesEnabled || objPreferenceSettingVm.IsAlertListEnabled || objPreferenceSettingVm.IsECMEnabled)
            {
                CDAMgr CDAManager = new CDAMgr();
                uint[] taskList = new uint[100];

                // The first enumerated tray task is preferred; the id from tray.bin is used only
                // when enumeration finds none and that id is non-zero.
                if (GetCdaTrayTaskCount(ref taskList) > 0)
                {
                    CDAManager.RestartTaskById(taskList[0]);
                }

                else if (GetTrayTaskIdFromConfig() > 0)
                {
                    CDAManager.RestartTaskById(GetTrayTaskIdFromConfig());
                }

            }
        }
         #endregion Task List Management

    }
}
