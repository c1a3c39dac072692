/*
 * Installer routines that write and remove per-user registry keys and AppData folders, enable
 * scanning to this PC on registered printer ports, and add or remove a logon task in Task
 * Scheduler. Each per-user routine lists the subkeys of HKEY_USERS and skips names containing
 * "DEFAULT" or, ignoring case, "class". It parses the remaining names as SIDs and works under each
 * hive, so it reaches every loaded profile, not only the caller's. CreateUpdateTrayMenu builds the
 * menu list and passes it to WriteTrayMenuListToReg, which adds localized captions from
 * FillTranslationMapForMenuItems; DeleteTrayMenuList removes those keys and prunes parents left
 * empty. ActivateScan2PCforDevices reads port names from HKEY_LOCAL_MACHINE and calls
 * ActivateScan2pc for each, which first waits on InitializeDevice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using EasyPrinterManagerV2.Model.Common;
using EasyPrinterManagerV2.Model.DeviceMgr;
using CdaWrapper;
using System.Threading;
using EasyPrinterManagerV2.Model.ScantoPCSetting;
using System.Security.Principal;
using Microsoft.Win32.TaskScheduler;
using System.Security.AccessControl;
namespace InstallerHelper
{
    /// <summary>
    /// Has no fields, so calls share no state except the registry, the file system, the devices and
    /// the task store they change.
    /// </summary>
    public static class Helper
    {
        #region General Functions
        /// <summary>
        /// Returns current path
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentPath()
        {
            // This is the process working directory, not necessarily the executable's folder, so
            // every path built from it depends on where the installer was started.
            string currentPath = Directory.GetCurrentDirectory();
            // The trailing separator lets callers append a file name directly, as AppTrayIconPath
            // and the menu entries do.
            currentPath += Path.DirectorySeparatorChar;
            return currentPath;
        }

	/// <summary>
	/// Returns the fully qualified path of the tray icon.
	/// </summary>
	/// <returns></returns>
        public static string AppTrayIconPath()
        {
            // Like every path built from GetCurrentPath, the result changes if the working
            // directory changes before the call.
            return GetCurrentPath() + AppConfiguration.TrayIconName;
        }

        /// <summary>
        /// Registry creation and modification.
        /// </summary>
        /// <param name="OemName"></param>
        /// <param name="AppName"></param>
        /// <returns></returns>
        public static string CreateUpdateTrayMenu(string OemName, string AppName)
        {
            // Both names become parts of registry key paths, so null or empty values are rejected
            // before anything is written.
            if (string.IsNullOrEmpty(OemName) || string.IsNullOrEmpty(AppName))
            {
                throw new ArgumentNullException("CreateUpdateTrayMenu", "OEM name or Application name is invalid.");
            }

            // This string is only returned; the writes themselves go under every hive in
            // HKEY_USERS through WriteTrayMenuListToReg.
            string RegKeyPath = "HKCU\\SOFTWARE\\" + OemName + "\\" + AppName + "\\Tray Menu";
            List<TrayMenuItem> MenuItems = new List<TrayMenuItem>();
            // The Exit item has ID 0, the one ID that WriteTrayMenuListToReg also copies into the
            // IDSTray Common key.
            TrayMenuItem item = new TrayMenuItem("Exit", "Exit", GetCurrentPath(), 0);
            MenuItems.Add(item);
            // ID 1 is the item WriteTrayMenuListToReg flags with AddTop and a fixed State; the
            // three launcher items start the same executable and differ only in their argument.
            item = new TrayMenuItem("Quavilor Easy Printer Manager", "Run", GetCurrentPath() + AppConfiguration.AppDotNetLauncher, 1, "/epm");
            MenuItems.Add(item);
            item = new TrayMenuItem("Order Supplies", "Run", GetCurrentPath() + AppConfiguration.AppDotNetLauncher, 2, "/ordersupplies");
            MenuItems.Add(item);
            item = new TrayMenuItem("Alert List", "Run", GetCurrentPath() + AppConfiguration.AppDotNetLauncher, 4, "/alert");
            MenuItems.Add(item);
            // Starts a different executable with an empty argument string; since no item uses ID
            // 3, the menu keys end up named 0, 1, 2, 4 and 5.
            item = new TrayMenuItem("Easy Capture Manager", "Run", GetCurrentPath() + AppConfiguration.AppScreenPrint, 5, "");
            MenuItems.Add(item);
            // The boolean result is not checked, so the key path is returned whether or not the
            // writes succeeded.
            WriteTrayMenuListToReg(OemName, AppName, MenuItems);

            return RegKeyPath;
        }

        /// <summary>
        /// Registry creation and modification, writing the tray menu entries for every user
        /// registered on the machine.
        /// </summary>
        /// <param name="OemName">OEM </param>
        /// <param name="AppName"> Application </param>
        /// <param name="MenuItems"> MenuItems contains the defination of registry entries which need to be created</param>
        /// <param name="bCurrentUser"> Current User / All user </param>
        /// <returns></returns>
        private static bool WriteTrayMenuListToReg(string OemName, string AppName, List<TrayMenuItem> MenuItems, bool bCurrentUser = true)
        {
            bool ret = false;
            LOG.Debug("Method entry WriteTrayMenuListToReg");
            try
            {
                foreach (TrayMenuItem menuitem in MenuItems)
                {
                    // This changes the caller's item object itself, before any hive is written, so
                    // every hive receives the same AddTop and State for ID 1.
                    if (menuitem.ItemID == 1)
                    {
                        menuitem.AddTop = 1;
                        menuitem.State = 4096;
                    }
                    RegistryKey rk, rk2;
                    // Copy to each currentuser key.
                    rk2 = Registry.Users;
                    // HKEY_USERS is listed again for each menu item, so the hive list can differ
                    // between items if profiles load or unload meanwhile.
                    string[] skn = rk2.GetSubKeyNames();
                    foreach (string sk in skn)
                    {
                        // A remaining name that is not a valid SID makes the SecurityIdentifier
                        // constructor throw; the catch below then skips only that hive for this
                        // item.
                        if (!sk.Contains("DEFAULT") && !sk.ToLower().Contains("class"))
                        {
                            try
                            {
                                SecurityIdentifier mysid = new SecurityIdentifier(sk);
                                string subkey = "Software\\\\" + OemName + "\\" + AppName + "\\Tray Menu\\" + menuitem.ItemID.ToString();
                                // CreateSubKey opens the key if it already exists, so running
                                // again overwrites the same values instead of adding new keys.
                                rk = Registry.Users.CreateSubKey(string.Format("{0}\\{1}", mysid, subkey));

						// A null key skips this hive for this item only; the other hives and items
						// are still written.
						if (rk == null)
						{
							LOG.Debug("WriteTrayMenuListToReg Registry creation failed. Key name = {0}", string.Format("{0}\\{1}", mysid, subkey));
							continue;
						}

						LOG.Debug("WriteTrayMenuListToReg Registry creation Pass.");
                                rk.SetValue("Action", menuitem.Action);
                                rk.SetValue("CLSID", menuitem.CLSID);
                                rk.SetValue("Directory", menuitem.Directory);
                                rk.SetValue("ENU", menuitem.ENU);
                                rk.SetValue("File", menuitem.File);
                                rk.SetValue("Operation", menuitem.Operation);
                                rk.SetValue("Parameters", menuitem.Parameters);
                                rk.SetValue("ItemID", menuitem.ItemID, RegistryValueKind.DWord);
                                rk.SetValue("State", (int)menuitem.State, RegistryValueKind.DWord);
                                rk.SetValue("Type", menuitem.Type, RegistryValueKind.DWord);
                                rk.SetValue("AddTop", menuitem.AddTop, RegistryValueKind.DWord);
                                // A new map for each hive is needed because
                                // FillTranslationMapForMenuItems uses Add, which throws on a key
                                // already in the dictionary.
                                Dictionary<string, string> dicTranslationMap= new Dictionary<string, string>();
                                // If ENU matches none of the switch cases the map stays empty, and
                                // the key holds only the values written above.
                                FillTranslationMapForMenuItems(menuitem.ENU, ref dicTranslationMap);
                                foreach (KeyValuePair<string, string> entry in dicTranslationMap)
                                {
                                    // Each language code becomes a value name; for the Exit item,
                                    // for example, "FN" is written with the data "Quitter".
                                    rk.SetValue(entry.Key, entry.Value);
                                }
                                rk.Close();
                                // Item 0 is written a second time under IDSTray Common, with the
                                // same values and translations as its Tray Menu key.
                                if (menuitem.ItemID == 0)
                                {
                                    subkey = "Software\\\\" + OemName + "\\" + AppName + "\\IDSTray Common\\" + menuitem.ItemID.ToString();
                                    RegistryKey rkIDS = Registry.Users.CreateSubKey(string.Format("{0}\\{1}", mysid, subkey));
                                    rkIDS.SetValue("Action", menuitem.Action);
                                    rkIDS.SetValue("CLSID", menuitem.CLSID);
                                    rkIDS.SetValue("Directory", menuitem.Directory);
                                    rkIDS.SetValue("ENU", menuitem.ENU);
                                    rkIDS.SetValue("File", menuitem.File);
                                    rkIDS.SetValue("Operation", menuitem.Operation);
                                    rkIDS.SetValue("Parameters", menuitem.Parameters);
                                    rkIDS.SetValue("ItemID", menuitem.ItemID, RegistryValueKind.DWord);
                                    rkIDS.SetValue("State", (int)menuitem.State, RegistryValueKind.DWord);
                                    rkIDS.SetValue("Type", menuitem.Type, RegistryValueKind.DWord);
                                    rkIDS.SetValue("AddTop", menuitem.AddTop, RegistryValueKind.DWord);
                                    foreach (KeyValuePair<string, string> entry in dicTranslationMap)
                                    {
                                        rkIDS.SetValue(entry.Key, entry.Value);
                                    }
                                    rkIDS.Close();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in one hive is logged and skipped; the "ret = true" after the
                                // loops still sets true, so the return value reflects only errors outside
                                // the per-hive loop.
                                ret = false;
                                LOG.Debug(ex.StackTrace);
                                LOG.Debug(ex.Message);
                            }
                        }
                    }
                }
                ret = true;
            }
            catch (Exception ex)
            {
                // Only an error outside the per-hive try, such as failing to list HKEY_USERS,
                // reaches this catch and makes the result false.
                ret = false;
                LOG.Debug(ex.StackTrace);
                LOG.Debug(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Deletes TrayMenu registry entries
        /// </summary>
        /// <param name="OemName"></param>
        /// <param name="AppName"></param>
        public static void DeleteTrayMenuList(string OemName, string AppName)
        {
            // The try wraps the whole loop, so one exception, such as a hive name that is not a
            // valid SID, leaves the remaining hives untouched.
            try
            {
                // Delete  to each currentuser key.
                RegistryKey rk2 = Registry.Users;
                string[] skn = rk2.GetSubKeyNames();
                foreach (string sk in skn)
                {
                    if (!sk.Contains("DEFAULT") && !sk.ToLower().Contains("class"))
                    {
                        SecurityIdentifier mysid = new SecurityIdentifier(sk);
                        string subkey = "Software\\\\" + OemName + "\\" + AppName + "\\Tray Menu\\";
                        // Passing false for the missing-key check lets this run without error for
                        // users who never had the menu.
                        Registry.Users.DeleteSubKeyTree(string.Format("{0}\\{1}", mysid, subkey), false);

                        subkey = "Software\\\\" + OemName + "\\" + AppName + "\\IDSTray Common\\";
                        Registry.Users.DeleteSubKeyTree(string.Format("{0}\\{1}", mysid, subkey), false);

                        // Delete empty registry as well to prevent \Software Registry Bloat.
                        subkey = "Software\\\\" + OemName + "\\" + AppName;
                        // The parent is opened read-only just to count its subkeys; it is deleted
                        // only after both menu keys are gone and nothing else is under it.
                        RegistryKey rk1 = Registry.Users.OpenSubKey(string.Format("{0}\\{1}", mysid, subkey));
                        if (rk1 != null)
                        {
                            string[] subKeys = rk1.GetSubKeyNames();
                            rk1.Close();
                            // Only subkeys are counted, not values, so a parent holding values but
                            // no subkeys is still deleted.
                            if (subKeys.Length == 0)
                            {
                                Registry.Users.DeleteSubKeyTree(string.Format("{0}\\{1}", mysid, subkey), false);

                                // The same check one level up: the OEM key goes only when this
                                // application was its last subkey.
                                subkey = "Software\\\\" + OemName;
                                RegistryKey rk = Registry.Users.OpenSubKey(string.Format("{0}\\{1}", mysid, subkey));
                                string[] subKeys1 = rk.GetSubKeyNames();
                                rk.Close();
                                if (subKeys1.Length == 0)
                                {
                                    Registry.Users.DeleteSubKeyTree(string.Format("{0}\\{1}", mysid, subkey), false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Debug(ex.StackTrace);
                LOG.Debug("DeleteTrayMenuList Exception occured. Message = {0}", ex.Message);
            }
        }

       

        /// <summary>
        /// Before Migration, find the AppData folder on the disk corresponding to each user ( in the registry)
        /// and delete the application folder at that location
        /// </summary>
        /// <param name="OemName"></param>
        /// <param name="AppName"></param>
        public static void DeleteAppData(string OemName, string AppName)
        {
            try
            {

                // Delete  to each currentuser key.
                RegistryKey rk2 = Registry.Users;
                string[] skn = rk2.GetSubKeyNames();
                foreach (string sk in skn)
                {
                    if (!sk.Contains("DEFAULT") && !sk.ToLower().Contains("class"))
                    {
                        SecurityIdentifier mysid = new SecurityIdentifier(sk);
                        // The AppData path is read through HKEY_USERS, so only users whose hives
                        // are loaded at this moment are found.
                        string appDataLocation = "HKEY_USERS\\" +sk+ "\\Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Shell Folders\\";
                        // GetValue returns the "" default when the value is missing and null when
                        // the key is missing, and both cases skip the user.
                        string strAppDataPath=(string) Registry.GetValue(appDataLocation, "AppData", "");
                        if (!string.IsNullOrEmpty(strAppDataPath))
                        {
                            // Delete the appdata folder specific to the user.
                            string folderToBeDeleted = strAppDataPath + "\\" + OemName+"\\"+AppName;
                            if (Directory.Exists(folderToBeDeleted))
                            {
                                // The recursive delete removes every file and folder under
                                // OemName\AppName.
                                Directory.Delete(folderToBeDeleted,true);
                            }

                            // Delete OemName folder if empty.
                            string oemFolderToBeDeleted= strAppDataPath + "\\" + OemName;
                            // GetFileSystemEntries counts both files and folders, so the OEM
                            // folder stays while anything else is still in it.
                            if (Directory.Exists(oemFolderToBeDeleted) && Directory.GetFileSystemEntries(oemFolderToBeDeleted).Length == 0)
                            {
                                Directory.Delete(oemFolderToBeDeleted, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One failure, such as a locked file, also ends the loop for every user not yet
                // handled.
                LOG.Debug("DeleteAppData Exception occured. Message = {0}", ex.Message);
            }
        }

        /// <summary>
        /// Set the device for Scan to PC.
        /// </summary>
        /// <param name="strPort"></param>
        /// <returns></returns>
        public static bool ActivateScan2pc(string strPort)
        {
            // Create device
            Device device = new Device(strPort);

            //Init Device
            InitializeDevice(ref device);

            // Check if the device  support Scan to PC.
            if (device.Capability.CapabilityData.EXTDEVICEID.Contains("IDS") && device.Capability.CapabilityData.isScantoPCSupported)
            {
                //Load scan to pc setting and save profiles
                ScantoPCSettings spcSettings = new ScantoPCSettings(device);
                // Settings are loaded and then saved as profiles in that order, before scanning is
                // enabled on the device.
                spcSettings.LoadSettings();
                spcSettings.SaveProfiles();

                //Enable Scan to pc
                SCANREGISTER_RESPONSE response = spcSettings.EnableScanToPC(REQUEST_TYPE.CREATE_REQUEST, Environment.MachineName, "", false);
                // Registers a create request under this machine's name; any response other than
                // success gives false.
                if (response != SCANREGISTER_RESPONSE.SCANREGISTER_REGISTER_SUCCESS)
                {
                    return false;
                }
                return true;
            }
            // A device that fails the capability check also returns true, so false only ever means
            // the registration was refused.
            return true;
        }

        /// <summary>
        /// Set device for Scan to PC, for all the ports in the scan2pc reg.
        /// </summary>
        /// <param name="strRegPath"></param>
        /// <returns></returns>
        public static bool ActivateScan2PCforDevices(string strRegPath)
        {
            // Port names are all collected, and their keys closed, before any device is contacted.
            List<string> lstPorts = new List<string>();
            // If the base key is missing, the list stays empty and the method returns false.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strRegPath))
            {
                if (key != null)
                {
                    // Each subkey of strRegPath is read as one device entry carrying a PortName
                    // value.
                    string[] subkeys = key.GetSubKeyNames();
                    foreach (string subKey in subkeys)
                    {
                        String strPortPath = String.Format("{0}\\{1}", strRegPath, subKey);
                        RegistryKey rkDeviceInfo = Registry.LocalMachine.OpenSubKey(strPortPath);
                        if (rkDeviceInfo != null)
                        {
                            // A missing PortName gives "", and that device is skipped.
                            string port = rkDeviceInfo.GetValue("PortName", "").ToString();
                            if (port.Length > 0)
                            {
                                lstPorts.Add(port);
                            }
                            rkDeviceInfo.Close();
                        }
                    }
                }
            }
            // Loop for all ports and set scan to PC
            foreach (string port in lstPorts)
            {
                // The result for each port is discarded, so a failing port does not stop the ports
                // after it.
                ActivateScan2pc(port);
            }
            // True means only that at least one port name was found, not that any activation
            // succeeded.
            if (lstPorts.Count > 0)
                return true;
            else return false;

        }

        /// <summary>
        /// Initialize device to get PJL information
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static bool InitializeDevice(ref Device device)
        {
            device.Initialize(true);

            // The IsUpdatedCompleted flag of this capability object is what the loop below polls.
            DeviceCapabiltiy pjl = DeviceCapabiltiy.GetInstance(device);
            int waitCount = 0;
            // Checks every 500 ms for at most six sleeps, so the wait is bounded at about three
            // seconds.
            while ((!pjl.IsUpdatedCompleted) && (waitCount < 6))
            {
                Thread.Sleep(500);
                waitCount++;
            }
            // A count of 6 is read as a timeout; completion seen at the second check, for example,
            // leaves waitCount at 1 and returns true.
            if (waitCount == 6)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fill the translationmaping for  means "Order Supplies" , "Exit", "Alert List" menu items in different languages
        /// </summary>
        /// <param name="strMenuString"> English string</param>
        /// <param name="mapMenuItems"> Map to be filled</param>
        private static void FillTranslationMapForMenuItems(string strMenuString, ref Dictionary<string, string> mapMenuItems)
        {
            // Matches the exact English text; any other string adds nothing, and each two-letter
            // key becomes a registry value name in WriteTrayMenuListToReg.
            switch (strMenuString)
            {
                case "Exit":
                {
                    // EN repeats the English text, so an English entry sits among the localized
                    // ones under the same naming scheme.
                    mapMenuItems.Add("EN", "Exit");
                    mapMenuItems.Add("AB", "خروج");
                    mapMenuItems.Add("BP", "Sair");
                    mapMenuItems.Add("CP", "退出");
                    mapMenuItems.Add("CT", "結束");
                    mapMenuItems.Add("CZ", "Konec");
                    mapMenuItems.Add("DN", "Afslut");
                    mapMenuItems.Add("DT", "Afsluiten");
                    mapMenuItems.Add("EL", "Έξοδος");
                    mapMenuItems.Add("FI", "Lopeta");
                    mapMenuItems.Add("FN", "Quitter");
                    mapMenuItems.Add("GR", "Beenden");
                    mapMenuItems.Add("HB", "יציאה");
                    mapMenuItems.Add("HU", "Kilépés");
                    mapMenuItems.Add("IT", "Esci");
                    mapMenuItems.Add("KR", "종료");
                    mapMenuItems.Add("NR", "Avslutt");
                    mapMenuItems.Add("PO", "Zamknij");
                    mapMenuItems.Add("PT", "Sair");
                    mapMenuItems.Add("RU", "Выход");
                    mapMenuItems.Add("SP", "Salir");
                    mapMenuItems.Add("SW", "Lämna");
                    mapMenuItems.Add("TK", "Çıkış");
                    mapMenuItems.Add("UK", "Вихід");
                    break;
                }
                case "Order Supplies":
                {
                    mapMenuItems.Add("EN", "Order Supplies");
                    mapMenuItems.Add("AB", "طلب مستلزمات");
                    mapMenuItems.Add("BP", "Pedido de suprimentos da");
                    mapMenuItems.Add("CP", "订购耗材");
                    mapMenuItems.Add("CT", "訂購耗材");
                    mapMenuItems.Add("CZ", "Objednat spotřební materiál");
                    mapMenuItems.Add("DN", "Bestil forbrugsstoffer til");
                    mapMenuItems.Add("DT", "benodigdheden bestellen");
                    mapMenuItems.Add("EL", "Παραγγελία αναλωσίμων");
                    mapMenuItems.Add("FI", "in tarviketilaus");
                    mapMenuItems.Add("FN", "Fournitures de commandes");
                    mapMenuItems.Add("GR", "Verbrauchsmaterial bestellen");
                    mapMenuItems.Add("HB", "הזמנת חומרים מתכלים של");
                    mapMenuItems.Add("HU", "tartozékok rendelése");
                    mapMenuItems.Add("IT", "Ordine materiali di consumo");
                    mapMenuItems.Add("KR", "소모품 주문");
                    mapMenuItems.Add("NR", "Bestill -forbruksvarer");
                    mapMenuItems.Add("PO", "Zamów materiały eksploatacyjne");
                    mapMenuItems.Add("PT", "Encomendar Consumíveis");
                    mapMenuItems.Add("RU", "Заказ расходных материалов");
                    mapMenuItems.Add("SP", "Pedidos de consumibles de");
                    mapMenuItems.Add("SW", "Beställ förbrukningsmaterial från");
                    mapMenuItems.Add("TK", "Malzeme Siparişi");
                    mapMenuItems.Add("UK", "Замовлення витратних матеріалів");
                    break;
                }
                case "Alert List":
                {
                    mapMenuItems.Add("EN", "Alert List");
                    mapMenuItems.Add("AB", "قائمة التنبيهات");
                    mapMenuItems.Add("BP", "Lista de alertas");
                    mapMenuItems.Add("CP", "警报列表");
                    mapMenuItems.Add("CT", "警示清單");
                    mapMenuItems.Add("CZ", "Seznam upozornění");
                    mapMenuItems.Add("DN", "Advarselsliste");
                    mapMenuItems.Add("DT", "Lijst met waarschuwingen");
                    mapMenuItems.Add("EL", "Λίστα ειδοποιήσεων");
                    mapMenuItems.Add("FI", "Hälytysluettelo");
                    mapMenuItems.Add("FN", "Liste des alertes");
                    mapMenuItems.Add("GR", "Warnungsliste");
                    mapMenuItems.Add("HB", "רשימת התראות");
                    mapMenuItems.Add("HU", "Riasztási lista");
                    mapMenuItems.Add("IT", "Elenco avvisi");
                    mapMenuItems.Add("KR", "오류 상태 목록");
                    mapMenuItems.Add("NR", "Varselliste");
                    mapMenuItems.Add("PO", "Lista ostrzeżeń");
                    mapMenuItems.Add("PT", "Lista de Alertas");
                    mapMenuItems.Add("RU", "Список оповещений");
                    mapMenuItems.Add("SP", "Lista de alertas");
                    mapMenuItems.Add("SW", "Varningslista");
                    mapMenuItems.Add("TK", "Uyarı Listesi");
                    mapMenuItems.Add("UK", "Список попереджень");
                    break;
                }
            }
        }
        
        /// <summary>
        /// Schedules Task at Logon
        /// </summary>
        /// <param name="TaskName"></param>
        /// <param name="description"></param>
        /// <param name="ExeName"></param>
        /// <param name="Parameters"></param>
        /// <returns></returns>
        public static bool ScheduleLogonTask(string TaskName,string description,string ExeName,string Parameters)
        {
            try
            {
                // The using block disposes the service connection on every path, including a
                // return from inside or an exception.
                using (TaskService ts = new TaskService())
                {
                    // Create a new task definition and assign properties
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = description;
                
                
                    // Create a trigger that will fire the task 10 seconds after logon
                    LogonTrigger trigger = new LogonTrigger();
                    // The delay is counted from each logon that fires the trigger, not from
                    // registration.
                    trigger.Delay = TimeSpan.FromSeconds(10);
                    td.Triggers.Add(trigger);

                    // Create an action that will launch the given executable whenever the trigger fires
                    ExecAction action = new ExecAction();
                    // Path and Arguments are stored as given, so ExeName and Parameters need no
                    // extra quoting here.
                    action.Path= ExeName;
                    action.Arguments = Parameters;
                    td.Actions.Add(action);

                    // Set the time limit of the task.
                    td.Settings.ExecutionTimeLimit = TimeSpan.FromMinutes(2);

                    // Register the task in the root folder
                    ts.RootFolder.RegisterTaskDefinition(TaskName, td);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LOG.Debug(ex.StackTrace);
                LOG.Debug(ex.Message);
                // Any failure, such as lacking the rights to register, is logged and reported as
                // false instead of being thrown.
                return false;
            }
        }

        /// <summary>
        /// Deletes task at logon
        /// </summary>
        /// <param name="TaskName"></param>
        /// <returns></returns>
        public static bool DeleteLogonTask(string TaskName)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    // Passing true asks DeleteTask to throw when no task has that name, so
                    // deleting an absent task is logged and returns false.
                    ts.RootFolder.DeleteTask(TaskName, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                LOG.Debug(ex.StackTrace);
                LOG.Debug(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Post Wind8 enhancement, apps can be pinned to the Start Screen if there is a shortcut with correct PKEY_AppUserModel_ID.
        /// This occurs when the app is being launched from  TaskSchedular (or from Explorer/DesktopEnvironment, so we make sure that there is an NoStartPage entry 
        /// in the registry.This prevents EPM icon from being pinned to the Start Screen.
        /// </summary>
        public static bool PreventPinningFromShortcut()
        {
            // The key is opened writable; with no write access OpenSubKey throws, and nothing in
            // this method catches it.
            RegistryKey key = Registry.ClassesRoot.OpenSubKey("Applications", true);
            if (key != null)
            {
                bool bCreateKey = false;
                // The launcher's file name is used as the subkey name under Applications.
                RegistryKey rkDotNetLauncher = key.OpenSubKey(AppConfiguration.AppDotNetLauncher, true);
                if (rkDotNetLauncher != null)
                {
                    // Only the presence of the value is checked, so an existing NoStartPage is
                    // left as it is.
                    if (!rkDotNetLauncher.GetValueNames().Contains("NoStartPage"))
                    {
                        bCreateKey = true;
                    }
                }
                else
                {
                    // A missing launcher key is created, and a newly created key always needs the
                    // value.
                    rkDotNetLauncher = key.CreateSubKey(AppConfiguration.AppDotNetLauncher,
                                                        RegistryKeyPermissionCheck.Default);
                    if (rkDotNetLauncher != null)
                    {
                        bCreateKey = true;
                    }
                }
                if (bCreateKey)
                {
                    // The data is an empty string; only the value's presence is tested above.
                    rkDotNetLauncher.SetValue("NoStartPage", string.Empty, RegistryValueKind.String);
                }
                if (rkDotNetLauncher != null)
                    rkDotNetLauncher.Close();
                key.Close();
            }
            // Every path that does not throw returns true, including the one where Applications
            // cannot be opened.
            return true;
        }
        #endregion
    }
}
