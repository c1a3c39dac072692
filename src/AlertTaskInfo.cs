/*
 * Serializable holder for an alert task's type flags and two intervals.
 */
using System;

namespace InstallerHelper
{
    [Serializable()]
    public class AlertTaskInfo
    {
        public uint m_AlertTypeFlags;
        public uint m_PrinterAlertInterval;
        public uint m_EmailAlertInterval;
    }
}
