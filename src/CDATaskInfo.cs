/*
 * Serializable container grouping alert, S2PC and F2PC task records in three dictionaries keyed by
 * uint, each created empty with the object.
 */
using System;
using System.Collections.Generic;

namespace InstallerHelper
{
    [Serializable()]
    public class CDATaskInfo
    {
        public Dictionary<uint, AlertTaskInfo> m_dicAlertTask = new Dictionary<uint, AlertTaskInfo>();
        public Dictionary<uint, S2PCTaskInfo> m_dicScan2pcTaskList = new Dictionary<uint, S2PCTaskInfo>();
        public Dictionary<uint, F2PCTaskInfo> m_dicFax2pcTaskList = new Dictionary<uint, F2PCTaskInfo>();
    }
}
