// Stand-in for the product's preference dialog model (its assembly is not on this machine): the
// four tray flags, read from Preference.xml in the application data folder.
using System;
using System.IO;
using System.Xml.Linq;

using EasyPrinterManagerV2.Model.Common;

namespace EasyPrinterManagerV2.ViewModel.DialogView
{
    public class PreferenceSettingDlgVM
    {
        public bool IsEPMEnabled;
        public bool IsOrderSuppliesEnabled;
        public bool IsAlertListEnabled;
        public bool IsECMEnabled;

        /// <summary>
        /// Each flag is an attribute of the file's root; a missing file or flag means enabled.
        /// </summary>
        public void InitializeVM()
        {
            string strPath = AppConfiguration.EPMAppData + "Preference.xml";
            XElement xPreference = File.Exists(strPath) ? XDocument.Load(strPath).Root : new XElement("Preference");
            IsEPMEnabled = (bool?)xPreference.Attribute("IsEPMEnabled") ?? true;
            IsOrderSuppliesEnabled = (bool?)xPreference.Attribute("IsOrderSuppliesEnabled") ?? true;
            IsAlertListEnabled = (bool?)xPreference.Attribute("IsAlertListEnabled") ?? true;
            IsECMEnabled = (bool?)xPreference.Attribute("IsECMEnabled") ?? true;
        }
    }
}
