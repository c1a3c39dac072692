using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace InstallerHelper.Tests
{
    /// <summary>
    /// A fresh folder with its own temp folder, application data, registry, devices and CDA task
    /// table, in which EPM2Migrator.exe runs under mono as the installer starts it. One fake user's
    /// hive points its AppData at the sandbox's application data folder.
    /// </summary>
    public class Sandbox : IDisposable
    {
        public const string UserKey = @"Users\S-1-5-21-1-2-3-1001";

        public static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public readonly string Root = Path.Combine(Path.GetTempPath(), "epm2test-" + Guid.NewGuid().ToString("N"));

        public Sandbox()
        {
            Directory.CreateDirectory(Temp);
            Directory.CreateDirectory(AppData);
            Directory.CreateDirectory(Devices);
            SetValue(UserKey + @"\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "AppData", AppData);
        }

        public string Temp { get { return Path.Combine(Root, "tmp"); } }
        public string AppData { get { return Path.Combine(Root, "appdata"); } }
        public string EPMAppData { get { return Path.Combine(AppData, "Quavilor", "EPM"); } }
        public string Devices { get { return Path.Combine(Root, "devices"); } }

        /// <summary>
        /// Lays the test backup under the temp folder and the two test devices in the device folder.
        /// </summary>
        public void AddBackupAndDevices()
        {
            CopyFolder(Path.Combine(DataFolder, "Backup"), Path.Combine(Temp, "Quavilor", "EPMBackup"));
            CopyFolder(Path.Combine(DataFolder, "Devices"), Devices);
        }

        public int Run(params string[] args)
        {
            string strExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EPM2Migrator.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Join(" ", new[] { strExe }.Concat(args).Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["TMPDIR"] = Temp;
            info.EnvironmentVariables["HOME"] = Root;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = AppData;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            info.EnvironmentVariables["EPM_DEVICES"] = Devices;
            info.EnvironmentVariables["CDA_TASKS"] = Path.Combine(Root, "cda.xml");
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The monitors of one kind in the CDA task table, such as "SYSTRAY_MONITOR".
        /// </summary>
        public XElement[] Tasks(string strMonitor)
        {
            string strTable = Path.Combine(Root, "cda.xml");
            return File.Exists(strTable) ? XDocument.Load(strTable).Root.Elements("CDATaskEntry").Elements(strMonitor).ToArray() : new XElement[0];
        }

        /// <summary>
        /// Mono keeps a key as a folder, lower-case below its hive, with its values in values.xml.
        /// </summary>
        public string KeyFolder(string strKey)
        {
            int nHive = strKey.IndexOf('\\');
            return Path.Combine(Root, "registry", strKey.Substring(0, nHive), strKey.Substring(nHive + 1).ToLowerInvariant().Replace('\\', '/'));
        }

        public void SetValue(string strKey, string strName, string strValue)
        {
            Directory.CreateDirectory(KeyFolder(strKey));
            File.WriteAllText(Path.Combine(KeyFolder(strKey), "values.xml"),
                new XElement("values", new XElement("value", new XAttribute("name", strName), new XAttribute("type", "string"), strValue)).ToString());
        }

        public string GetValue(string strKey, string strName)
        {
            string strFile = Path.Combine(KeyFolder(strKey), "values.xml");
            return File.Exists(strFile) ? XDocument.Load(strFile).Root.Elements("value").Where(v => (string)v.Attribute("name") == strName).Select(v => v.Value).FirstOrDefault() : null;
        }

        public static void CopyFolder(string strFrom, string strTo)
        {
            foreach (string strFile in Directory.GetFiles(strFrom, "*", SearchOption.AllDirectories))
            {
                string strTarget = Path.Combine(strTo, strFile.Substring(strFrom.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(strTarget));
                File.Copy(strFile, strTarget, true);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
