/*
 * Moves fax-to-PC settings from backup XML files under the temp folder
 * (vendor\EPMBackup\FaxConfig) into per-device files under the roaming AppData folder
 * (vendor\app\Fax2PC\device identifier). For a device port, MigrateFaxCredential finds its user
 * and unique ids and writes FaxIDReg.xml. MigrateFaxProfile turns the shared fax config into a
 * FaxtoPCConfiguration and serializes it to FaxSettings.xml. CreateFax2pcTask then creates the CDA
 * fax task. IsFax2pcEnabled, used by the last two, checks a port against the list of fax-activated
 * devices, and exceptions caught in these methods become a false result.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using System.Xml.Serialization;
using Cda;

using EasyPrinterManagerV2.Model.Common;
using EasyPrinterManagerV2;
using EasyPrinterManagerV2.Model.FaxtoPCSetting;

namespace InstallerHelper
{
    public class Fax2PCConfigMigrater
    {
        /// <summary>
        /// Vendor and app name build both the temp backup path and the AppData output path; both
        /// are fixed at construction.
        /// </summary>
        string m_strVendor;
        string m_strAppName;

        public Fax2PCConfigMigrater(string strVendor, string strAppName)
        {
            m_strVendor = strVendor;
            m_strAppName = strAppName;
        }

        /// <summary>
        /// Migrate Fax Credential
        /// </summary>
        /// <param name="strPort"></param>
        /// <param name="strDevIdentifier"></param>
        /// <returns></returns>
        public bool MigrateFaxCredential(string strPort, string strDevIdentifier)
        {
            // Stays false unless the text of some device entry equals strPort.
            bool bReturn = false;
            string strService = "pcfaxactivationcred.xml";
            string strCredPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\FaxConfig\\" + strService;
            string strUserId;
            string strUniqueId;

            try
            {
                // A missing file, or a root element other than "activationlist", throws and ends
                // in the catch as false.
                using (XmlReader reader = XmlReader.Create(strCredPath))
                {
                    reader.ReadStartElement("activationlist");
                    reader.MoveToContent();
                    // Walks the sibling "device" elements one by one. ReadElementString moves past
                    // each element and MoveToContent past the white space after it, so the loop
                    // ends at the first element that is not named "device".
                    while (reader.Name.CompareTo("device") == 0)
                    {
                        // The attributes are read before ReadElementString, which returns the
                        // element's text (the port) and moves the reader past the element.
                        strUserId = reader.GetAttribute("userid");
                        strUniqueId = reader.GetAttribute("uniqueid");

                        if (strPort == reader.ReadElementString())
                        {
                            // Each match rewrites FaxIDReg.xml for strDevIdentifier, so when
                            // several entries match, the last one's ids are kept and its write
                            // result is returned.
                            bReturn = SaveFaxRegistrationXml(strUserId, strUniqueId, strDevIdentifier);
                        }
                        reader.MoveToContent();
                    }

                    reader.Close();
                }
            }
            catch (Exception e)
            {
                return false;
            }

            return bReturn;
        }

        private bool SaveFaxRegistrationXml(string strUserId, string strUniqueid, string strDevIdentifier)
        {
            // This is AppData\vendor\app\Fax2PC\identifier, the same folder that
            // SerializeFax2pcConfig writes FaxSettings.xml into.
            string strFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + m_strVendor + "\\" + m_strAppName + "\\Fax2PC\\" + strDevIdentifier;

            if (Directory.Exists(strFilePath) == false)
                Directory.CreateDirectory(strFilePath);

            strFilePath = strFilePath + "\\FaxIDReg.xml";

            // Creating and disposing the file leaves an empty FaxIDReg.xml and truncates any old
            // one. These steps and the folder creation are outside the try, so their exceptions
            // reach the catch in MigrateFaxCredential.
            FileStream fs = File.Create(strFilePath);

            fs.Dispose();

            // Create a writer and write a new file.
            try
            {
                using(XmlWriter writer = XmlWriter.Create(strFilePath))
                {
                    // Produces root > F2PC_Regi with the RegiType "ADD", UserID and UniqueID
                    // attributes; WriteEndDocument closes the root element that is still open.
                    writer.WriteStartDocument();
                    writer.WriteStartElement("root");
                    writer.WriteStartElement("F2PC_Regi");
                    writer.WriteAttributeString("RegiType", "ADD");
                    writer.WriteAttributeString("UserID", strUserId);
                    writer.WriteAttributeString("UniqueID", strUniqueid);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }
            }
            catch(Exception exception)
            {
               return false;
            }

            return true;
        }

        /// <summary>
        /// Migrate Fax Profile
        /// </summary>
        /// <param name="strPort"></param>
        /// <param name="strDevIdentifier"></param>
        /// <returns></returns>
        public bool MigrateFaxProfile(string strPort, string strDevIdentifier)
        {
            string strService = "pcfaxconfig.xml";
            string strConfigPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\FaxConfig\\" + strService;

            FaxtoPCConfiguration obFax2pcConfig = new FaxtoPCConfiguration();

            try
            {
                // A missing file, or any expected element being absent (Element then returns null
                // and .Value throws), ends in the catch and returns false before anything is
                // written.
                XDocument xFax2PCConfigDoc = XDocument.Load(strConfigPath);

                XElement xElement;

                xElement = xFax2PCConfigDoc.Element("pcfaxconfig").
                                             Element("common").
                                             Element("saveinfo");

                // An image type other than "PDF" or "TIFF" leaves FaxImageType at the value the
                // FaxtoPCConfiguration constructor gave it.
                switch (xElement.Element("imagetype").Value)
                {
                    case "PDF":
                        obFax2pcConfig.FaxImageType = FaxtoPCConfiguration.ImageType.PDF;
                        break;
                    case "TIFF":
                        obFax2pcConfig.FaxImageType = FaxtoPCConfiguration.ImageType.TIFF;
                        break;
                }

               

                // Name format codes map "PDT" to basic naming, ".D.PDT" to a date folder and
                // ".S.PDT" to a sender folder, each copying prefix and location. Any other code
                // leaves FileName as constructed.
                switch (xElement.Element("nameformat").Value)
                {
                    //Basic
                    case "PDT":
                        BasicFaxtoPCFileNaming basicNaming = new BasicFaxtoPCFileNaming();
                        basicNaming.NamingType = FaxtoPCFilePath.FileNamingType.FileNaming;
                        basicNaming.PreFix = xElement.Element("prefix").Value;
                        basicNaming.StoredLocation = xElement.Element("location").Value;
                        obFax2pcConfig.FileName = basicNaming;
                        break;
                    // Date Folder
                    case ".D.PDT":
                        DateFolderFaxtoPCFileNaming dateNaming = new DateFolderFaxtoPCFileNaming();
                        dateNaming.NamingType = FaxtoPCFilePath.FileNamingType.DateFolder;
                        dateNaming.PreFix = xElement.Element("prefix").Value;
                        dateNaming.StoredLocation = xElement.Element("location").Value;
                        obFax2pcConfig.FileName = dateNaming;
                        break;

                    // Sender Folder
                    case ".S.PDT":
                        SenderFolderFaxtoPCFileNaming senderNaming = new SenderFolderFaxtoPCFileNaming();
                        senderNaming.NamingType = FaxtoPCFilePath.FileNamingType.SenderFolder;
                        senderNaming.PreFix = xElement.Element("prefix").Value;
                        senderNaming.StoredLocation = xElement.Element("location").Value;
                        obFax2pcConfig.FileName = senderNaming;
                        break;
                }

              
                // Only the exact text "1" counts as on, here and in the action checks below.
                obFax2pcConfig.IsPrintFax = xFax2PCConfigDoc.Element("pcfaxconfig").Element("common").Element("printfax").Value.CompareTo("1") == 0;

                // Alert on fax takes precedence over open on fax; when neither is "1", the action
                // is FAXQUITE.
                if (xFax2PCConfigDoc.Element("pcfaxconfig").Element("common").Element("alertonfax").Value.CompareTo("1") == 0)
                    obFax2pcConfig.Action = FaxtoPCConfiguration.FaxtoPCAction.FAXALERT;
                else if (xFax2PCConfigDoc.Element("pcfaxconfig").Element("common").Element("openonfax").Value.CompareTo("1") == 0)
                    obFax2pcConfig.Action = FaxtoPCConfiguration.FaxtoPCAction.FAXVIEWER;
                else
                    obFax2pcConfig.Action = FaxtoPCConfiguration.FaxtoPCAction.FAXQUITE;

                // The enabled flag comes from a separate file, FaxActivatedDeviceInfo.xml. The
                // other settings come from pcfaxconfig.xml, whose path does not depend on the
                // port.
                obFax2pcConfig.IsEnabled = IsFax2pcEnabled(strPort);
            }
            catch (Exception e)
            {
                return false;
            }

            // Reached only after all parsing succeeded, and its result becomes this method's
            // result.
            return SerializeFax2pcConfig(strDevIdentifier, ref obFax2pcConfig);
        }

        /// <summary>
        /// The ref parameter is only read. The output is tab-indented UTF-8 XML with CRLF line
        /// ends, and XmlWriter.Create with a path replaces an existing FaxSettings.xml.
        /// </summary>
        private bool SerializeFax2pcConfig(string strDevIdentifier, ref FaxtoPCConfiguration objFaxtoPCConfiguration)
        {
            try
            {
                XmlSerializer obFax2pcSerializer = new XmlSerializer(typeof(FaxtoPCConfiguration));

                string strFaxSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + m_strVendor + "\\" + m_strAppName + "\\Fax2PC\\" + strDevIdentifier;

                if (Directory.Exists(strFaxSettingsPath) == false)
                    Directory.CreateDirectory(strFaxSettingsPath);

                strFaxSettingsPath = strFaxSettingsPath + "\\" + "FaxSettings.xml";

                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Encoding = Encoding.UTF8;
                xmlWriterSettings.IndentChars = "\t";
                xmlWriterSettings.Indent = true;
                xmlWriterSettings.NewLineChars = "\r\n";
                xmlWriterSettings.NewLineHandling = NewLineHandling.Replace;

                using (XmlWriter xmlWriter = XmlWriter.Create(strFaxSettingsPath, xmlWriterSettings))
                {
                    obFax2pcSerializer.Serialize(xmlWriter, objFaxtoPCConfiguration);
                    xmlWriter.Flush();
                }
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Create Fax2pc Task
        /// </summary>
        /// <param name="strPort"></param>
        /// <param name="strDevIdentifier"></param>
        /// <param name="IsUSB"></param>
        /// <returns></returns>
        public bool CreateFax2pcTask(string strPort, string strDevIdentifier, bool IsUSB)
        {
            // Starts as true, so a port that is not enabled counts as success; an exception
            // returns false.
            bool bSuccess = true;
            try
            {
                // The enabled check reads FaxActivatedDeviceInfo.xml again for this port, and the
                // CDA call's bool becomes the result.
                if (IsFax2pcEnabled(strPort) == true)
                    bSuccess = CDATask.CreateCdaFax2PcTask(m_strVendor, strPort, strDevIdentifier, (IsUSB == true) ? CdaDefinitions.SCAN2PC_CONNECTION_TYPE_USB : CdaDefinitions.SCAN2PC_CONNECTION_TYPE_NETWORK);
            }
            catch (Exception e)
            {
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Check whether Fax to PC is enabled for EPM2.0 for Port
        /// </summary>
        /// <param name="strPort"></param>
        /// <returns></returns>
        private bool IsFax2pcEnabled(string strPort)
        {
            // Returns true at the first device element whose text equals strPort. A missing or
            // unreadable file gives false, the same as a port that is not listed.
            bool bIsEnabled = false;

            string strService = "FaxActivatedDeviceInfo.xml";
            string strCredPath = Path.GetTempPath() + "\\" + m_strVendor + "\\EPMBackup\\FaxConfig\\" + strService;

            try
            {
                using (XmlReader reader = XmlReader.Create(strCredPath))
                {
                    reader.ReadStartElement("activationlist");
                    reader.MoveToContent();
                    // The loop stops at the first node that is not named "device", normally the
                    // closing activationlist tag.
                    while (reader.Name.CompareTo("device") == 0)
                    {
                        if (reader.ReadElementString().CompareTo(strPort) == 0)
                        {
                            return true;
                        }
                        reader.MoveToContent();
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }

            return bIsEnabled;
        }
    }
}
