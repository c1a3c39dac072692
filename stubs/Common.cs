// Stand-in for the desktop product's common model (its assembly is not on this machine): the
// application's names and folders, its debug log and its window-message broadcast.
using System;
using System.IO;

namespace EasyPrinterManagerV2.Model.Common
{
    public static class AppConfiguration
    {
        public const string MFG = "Quavilor";
        public const string ApplicationName = "EPM";
        public const string AppDisplayName = "Quavilor Easy Printer Manager";
        public const string AppGuid = "0deda8df-91ed-43e5-84a7-2b322260fe9b";
        public const string TrayIconName = "EPMTray.ico";
        public const string AppDotNetLauncher = "EPMLauncher.exe";
        public const string AppScreenPrint = "EPMScreenCapture.exe";
        public const string AppExeName = "EPM.exe";

        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public static string EPMInstalledFolder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// &lt;ApplicationData&gt;\&lt;MFG&gt;\&lt;ApplicationName&gt;\, created when missing; it ends in a
        /// separator, so callers append file names directly.
        /// </summary>
        public static string EPMAppData
        {
            get
            {
                string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), MFG, ApplicationName);
                Directory.CreateDirectory(strPath);
                return strPath + Path.DirectorySeparatorChar;
            }
        }
    }

    public static class LOG
    {
        /// <summary>
        /// Writes one line to standard error; without arguments the text is written as it is.
        /// </summary>
        public static void Debug(string format, params object[] args)
        {
            Console.Error.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }
    }

    /// <summary>
    /// No desktop runs here, so a posted message is only logged.
    /// </summary>
    public static class NativeMethods
    {
        public const uint WM_EPM_UNINSTALL_START = 0x8001;

        public static bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
        {
            LOG.Debug("PostMessage hWnd = {0}, Msg = {1}.", hWnd, Msg);
            return true;
        }
    }
}
