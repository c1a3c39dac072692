/*
 * Converts a backed-up alert settings XML file into a PrinterAlertSettings object and saves it as
 * the application's Alert.xml. MigrateAlertSetting reads the backup from a vendor folder under the
 * temp directory. It then calls the three loaders in order, and each one fills its own part of the
 * shared m_objPrinterAlertSettings field. The filled object is serialized under the roaming
 * application data folder. Predefined interval indexes map to fixed values, and custom intervals
 * are snapped to an allowed value by GetClosestAlertInterval. Any exception is logged and turned
 * into a false return.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;

using EasyPrinterManagerV2.Model.AlertSettings;
using EasyPrinterManagerV2.Model.Common;

namespace InstallerHelper
{
    public class AlertSettingMigrater
    {
        /// <summary>
        /// Shared target of the three loaders; MigrateAlertSetting recreates it on each call before
        /// they run, and serializes it once they all succeed.
        /// </summary>
        private PrinterAlertSettings m_objPrinterAlertSettings;
        /// <summary>
        /// Path segments: vendor names the folder in both the temp backup path and the output path,
        /// while the app name is used only in the output path.
        /// </summary>
        private string m_strAppName;
        private string m_strVendor;

        /// <summary>
        /// Constructor for AlertSettingMigrater Class.
        /// </summary>
        public AlertSettingMigrater(string strVendor, string strAppName)
        {
            m_strAppName = strAppName;
            m_strVendor = strVendor;
        }

        /// <summary>
        /// Returns true only when the backup was read, all three sections loaded, and Alert.xml was
        /// written; every failure is logged and gives false.
        /// </summary>
        public bool MigrateAlertSetting()
        {
            // A fresh object per call keeps values from an earlier run out of this migration.
            m_objPrinterAlertSettings = new PrinterAlertSettings();
            String strPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\AlertSetting\\alertsettings.xml";
            try
            {
                XmlReaderSettings xmlReadSettings = new XmlReaderSettings();
                // Ignoring DTDs and clearing the resolver stops the reader from processing DTDs or
                // fetching external resources while loading the backup.
                xmlReadSettings.DtdProcessing = DtdProcessing.Ignore;
                xmlReadSettings.XmlResolver = null;
                XDocument xDoc;
                // The using block closes the backup file as soon as the document is in memory.
                using (XmlReader xmlRead = XmlReader.Create(strPath, xmlReadSettings))
                {
                    xDoc = XDocument.Load(xmlRead);
                }

                // Because || short-circuits, a failed section stops the remaining loaders and
                // nothing is written. A missing alertsettings root throws here and is caught
                // below, while a missing child element is passed as null and makes its loader
                // fail.
                if (!LoadPrinterAlertSetting(xDoc.Element("alertsettings").Element("printeralert"))
                        || !LoadEmailAlertSetting(xDoc.Element("alertsettings").Element("emailalert"))
                        || !LoadAlertLogSetting(xDoc.Element("alertsettings").Element("alertlogsetting")))
                {
                    return false;
                }


                strPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + m_strVendor
                                            + "\\" + m_strAppName + "\\Alert";
                // XmlWriter.Create does not make folders, so the Alert folder must exist before
                // the file is opened.
                if (!Directory.Exists(strPath))
                    Directory.CreateDirectory(strPath);

                strPath += "\\Alert.xml";

                // The output layout follows the public members of PrinterAlertSettings, not the
                // element names of the backup.
                XmlSerializer XmlSerial = new XmlSerializer(typeof(PrinterAlertSettings));
                XmlWriterSettings XmlWtSettings = new XmlWriterSettings();
                XmlWtSettings.Encoding = Encoding.UTF8;
                XmlWtSettings.IndentChars = "\t";
                XmlWtSettings.Indent = true;
                XmlWtSettings.NewLineChars = "\r\n";
                // Replace turns newlines inside text values into the CRLF set above.
                XmlWtSettings.NewLineHandling = NewLineHandling.Replace;
                // Creating the writer on a path overwrites any existing Alert.xml.
                XmlWriter xmlWrite = XmlWriter.Create(strPath, XmlWtSettings);
                using (xmlWrite)
                {
                    XmlSerial.Serialize(xmlWrite, m_objPrinterAlertSettings);
                    xmlWrite.Flush();
                }
            }
            catch(Exception ex)
            {
                // Errors reach the caller only as false, and details are kept only in the debug
                // log.
                LOG.Debug(ex.StackTrace);
                LOG.Debug(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Load PrinterAlert Configuration from the backed-up settings
        /// </summary>
        private bool LoadPrinterAlertSetting(XElement xElemPrinterAlert)
        {
            try
            {
                // A flag is true only when the element text equals "1". Any other text, including
                // an empty one, gives false, and a missing element throws and gives false.
                m_objPrinterAlertSettings.IsPrintingJobAlert = xElemPrinterAlert.Element("when").Element("printing").Value.CompareTo("1") == 0;
                m_objPrinterAlertSettings.IsWarningAlert = xElemPrinterAlert.Element("when").Element("errorcancontinue").Value.CompareTo("1") == 0;
                m_objPrinterAlertSettings.IsErrorAlert = xElemPrinterAlert.Element("when").Element("onerror").Element("enabled").Value.CompareTo("1") == 0;
                // Predefined indexes 0 to 4 pick a fixed interval, and anything above 4 means the
                // custom value is used. A non-numeric value throws a FormatException, which is
                // caught and gives false.
                if (Convert.ToInt32(xElemPrinterAlert.Element("when").Element("interval").Element("predefined").Value) <= 4)
                {
                    switch (Convert.ToInt32(xElemPrinterAlert.Element("when").Element("interval").Element("predefined").Value))
                    {
                        case 0:
                        case 1:
                        case 2:
                            {
                                // Indexes 0, 1 and 2 all give 5.
                                m_objPrinterAlertSettings.AlertInterval = 5;
                            } break;

                        case 3:
                            {
                                m_objPrinterAlertSettings.AlertInterval = 10;
                            } break;
                        case 4:
                            {
                                m_objPrinterAlertSettings.AlertInterval = 30;
                            } break;
                    }
                }
                else
                {
                    // The custom element is read only in this branch. For example, a custom 50 is
                    // snapped to 60 (50 - 15 = 35, which is not below 30).
                    m_objPrinterAlertSettings.AlertInterval = GetClosestAlertInterval(Convert.ToInt32(xElemPrinterAlert.Element("when").Element("interval").Element("custom").Value), ALERT_TYPE.PRINTER_ALERT);
                }
            }
            catch (Exception ex)
            {
                LOG.Debug(ex.StackTrace);
                LOG.Debug(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Load EmailAlert Configuration from the backed-up settings
        /// </summary>
        private bool LoadEmailAlertSetting(XElement xElemEmailAlert)
        {
            try
            {
                // Like the printer flags, email notification is on only for the text "1".
                m_objPrinterAlertSettings.IsEmailNotification = xElemEmailAlert.Element("statussetup").Value.CompareTo("1") == 0;
                // Email indexes 0 to 5 map to 1, 1, 3, 6, 12 and 24, and anything above 5 falls
                // back to the custom value.
                if (Convert.ToInt32(xElemEmailAlert.Element("interval").Element("predefined").Value) <= 5)
                {
                    switch (Convert.ToInt32(xElemEmailAlert.Element("interval").Element("predefined").Value))
                    {
                        case 0:
                        case 1:
                            m_objPrinterAlertSettings.EmailAlertInterval = 1;
                            break;
                        case 2:
                            m_objPrinterAlertSettings.EmailAlertInterval = 3;
                            break;
                        case 3:
                            m_objPrinterAlertSettings.EmailAlertInterval = 6;
                            break;
                        case 4:
                            m_objPrinterAlertSettings.EmailAlertInterval = 12;
                            break;
                        case 5:
                            m_objPrinterAlertSettings.EmailAlertInterval = 24;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    m_objPrinterAlertSettings.EmailAlertInterval = GetClosestAlertInterval(Convert.ToInt32(xElemEmailAlert.Element("interval").Element("custom").Value), ALERT_TYPE.EMAIL_ALERT);
                }

                // The configuration object is rebuilt on each call, and the SMTP fields, including
                // the password text, are copied exactly as they appear in the backup.
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration = new EmailAlertConfiguration();
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.SMTPServer = xElemEmailAlert.Element("smtpconfig").Element("server").Value;
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.SMTPAuthentication = xElemEmailAlert.Element("smtpconfig").Element("smtpauthrequired").Value.CompareTo("1") == 0;
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.SMTPServerLoginName = xElemEmailAlert.Element("smtpconfig").Element("userid").Value;
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.SMTPServerLoginPassword = xElemEmailAlert.Element("smtpconfig").Element("password").Value;
                // Each address is nested one level deeper, inside an id element under email1 or
                // email2.
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.EmailAddress1 = xElemEmailAlert.Element("smtpconfig").Element("email1").Element("id").Value;
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.EmailAddress2 = xElemEmailAlert.Element("smtpconfig").Element("email2").Element("id").Value;

                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.EmailAlertContents = new EmailContentsConfiguration();
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.EmailAlertContents.Title = xElemEmailAlert.Element("content").Element("title").Value;
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.EmailAlertContents.Introduction = xElemEmailAlert.Element("content").Element("introduction").Value;
                // The backup's conclusion element becomes the Footer.
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.EmailAlertContents.Footer = xElemEmailAlert.Element("content").Element("conclusion").Value;
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.EmailAlertContents.IsHostNameDisplayed = xElemEmailAlert.Element("content").Element("hostname").Value.CompareTo("1") == 0;
                m_objPrinterAlertSettings.EPMEmailAlertConfiguration.EmailAlertContents.IsUserNameDisplayed = xElemEmailAlert.Element("content").Element("username").Value.CompareTo("1") == 0;

            }
            catch (Exception ex)
            {
                LOG.Debug(ex.StackTrace);
                LOG.Debug(ex.Message);
                return false;
            }
            return true;
            
        }

        private bool LoadAlertLogSetting(XElement xElemAlertLog)
        {
            try
            {
                // The file size is copied as a number with no range check, and non-numeric text
                // gives false.
                m_objPrinterAlertSettings.MaxLogSize = Convert.ToInt32( xElemAlertLog.Element("filesize").Value);
            }
            catch (Exception ex)
            {
                LOG.Debug(ex.StackTrace);
                LOG.Debug(ex.Message);
                return false;
            }
            return true;

        }


        /// <summary>
        /// Get Closest Valid Alert Interval for a Specific Alert Type
        /// </summary>
        private int GetClosestAlertInterval(int nInterval, ALERT_TYPE type)
        {
            // The value stays 0 and is returned when the type matches neither case.
            int nClosestAlertInterval = 0;

            switch (type)
            {
                case ALERT_TYPE.PRINTER_ALERT:
                    // to check 5, 10, 30, 60 and 120 minutes
                    // the checking order must be started from small to big, so lower interval won't be affected by upper interval
                    if (nInterval <= 5)
                    {
                        nClosestAlertInterval = 5;
                    }
                    else if (nInterval <= 10)
                    {
                        // Between 6 and 10 the cut-off is 8, so 7 gives 5 and 8 gives 10.
                        nClosestAlertInterval = (nInterval - 3) < 5 ? 5 : 10;
                    }
                    else if (nInterval <= 30)
                    {
                        // Rounds to 10 or 30. For example, 19 - 10 = 9 is below 10, so it gives 10;
                        // 20 gives 30.
                        nClosestAlertInterval = (nInterval - 10) < 10 ? 10 : 30;
                    }
                    else if (nInterval <= 60)
                    {
                        // Between 31 and 60 the cut-off is 45, so 44 gives 30 and 45 gives 60.
                        nClosestAlertInterval = (nInterval - 15) < 30 ? 30 : 60;
                    }
                    else if (nInterval <= 120)
                    {
                        // Between 61 and 120 the cut-off is 90, so 89 gives 60 and 90 gives 120.
                        nClosestAlertInterval = (nInterval - 30) < 60 ? 60 : 120;
                    }
                    else
                    {
                        // Anything above 120 falls back to the smallest interval, 5.
                        nClosestAlertInterval = 5;
                    }
                    break;
                case ALERT_TYPE.EMAIL_ALERT:
                    // to check 1, 3, 6, 12, 24
                    // the checking order must be started from small to big, so lower interval won't be affected by upper interval
                    if (nInterval == 1)
                    {
                        // Only exactly 1 keeps 1; 0, negative values, 2 and 3 all reach the next
                        // branch and give 3.
                        nClosestAlertInterval = 1;
                    }
                    else if (nInterval <= 3)
                    {
                        nClosestAlertInterval = 3;
                    }
                    else if (nInterval <= 6)
                    {
                        // In this range only 4 gives 3, while 5 and 6 give 6.
                        nClosestAlertInterval = (nInterval - 2) < 3 ? 3 : 6;
                    }
                    else if (nInterval <= 12)
                    {
                        // 7 and 8 give 6, and 9 to 12 give 12.
                        nClosestAlertInterval = (nInterval - 3) < 6 ? 6 : 12;
                    }
                    else if (nInterval <= 24)
                    {
                        // 13 to 17 give 12, and 18 to 24 give 24.
                        nClosestAlertInterval = (nInterval - 6) < 12 ? 12 : 24;
                    }
                    else
                    {
                        // Anything above 24 falls back to 6.
                        nClosestAlertInterval = 6;
                    }
                    break;
                default:
                    break;
            }

            return nClosestAlertInterval;
        }
    }
}
