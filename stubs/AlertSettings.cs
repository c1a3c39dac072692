// Stand-in for the product's alert settings model (its assembly is not on this machine): the
// settings that XmlSerializer writes as Alert.xml.
using System;

namespace EasyPrinterManagerV2.Model.AlertSettings
{
    public class PrinterAlertSettings
    {
        public bool IsPrintingJobAlert;
        public bool IsWarningAlert;
        public bool IsErrorAlert;
        public int AlertInterval;
        public bool IsEmailNotification;
        public int EmailAlertInterval;
        public EmailAlertConfiguration EPMEmailAlertConfiguration;
        public int MaxLogSize;
    }

    public class EmailAlertConfiguration
    {
        public string SMTPServer;
        public bool SMTPAuthentication;
        public string SMTPServerLoginName;
        public string SMTPServerLoginPassword;
        public string EmailAddress1;
        public string EmailAddress2;
        public EmailContentsConfiguration EmailAlertContents;
    }

    public class EmailContentsConfiguration
    {
        public string Title;
        public string Introduction;
        public string Footer;
        public bool IsHostNameDisplayed;
        public bool IsUserNameDisplayed;
    }
}
