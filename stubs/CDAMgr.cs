// Stand-in for the CDA task service (not on this machine): its task table is kept in one XML
// file, named by the environment variable CDA_TASKS, so that one run sees the tasks of the last.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

using Cda;

namespace CdaWrapper
{
    /// <summary>
    /// One row of the task table: the task id, the restarts asked for it and its monitor.
    /// </summary>
    public class CDATaskEntry
    {
        public uint Id;
        public int Restarts;

        [XmlElement(typeof(SYSTRAY_MONITOR))]
        [XmlElement(typeof(S2PC_CUSTOM_MONITOR))]
        [XmlElement(typeof(F2PC_CUSTOM_MONITOR))]
        [XmlElement(typeof(ALERT_CUSTOM_MONITOR))]
        public CDA_MONITOR Monitor;
    }

    /// <summary>
    /// The task table; ids are never handed out twice, as LastId keeps the last one given.
    /// </summary>
    [XmlRoot("CDATasks")]
    public class CDATaskTable
    {
        [XmlAttribute]
        public uint LastId;

        [XmlElement("CDATaskEntry")]
        public List<CDATaskEntry> Tasks = new List<CDATaskEntry>();
    }

    public class CDAMgr
    {
        private const int CDA_ERROR_NO_TASK = 2;

        public int CreateSysTrayTask(uint TaskFlags, SYSTRAY_MONITOR Monitor, NONE_ACTION Action, ref int TaskId)
        {
            return CreateTask(Monitor, ref TaskId);
        }

        public int CreateScan2PCTask(uint TaskFlags, S2PC_CUSTOM_MONITOR Monitor, NONE_ACTION Action, ref int TaskId)
        {
            return CreateTask(Monitor, ref TaskId);
        }

        public int CreateFax2PCTask(uint TaskFlags, F2PC_CUSTOM_MONITOR Monitor, NONE_ACTION Action, ref int TaskId)
        {
            return CreateTask(Monitor, ref TaskId);
        }

        public int CreateAlertTask(uint TaskFlags, ALERT_CUSTOM_MONITOR Monitor, NONE_ACTION Action, ref int TaskId)
        {
            return CreateTask(Monitor, ref TaskId);
        }

        /// <summary>
        /// CDA_TASK_ENUM_TRAY lists the tray tasks, CDA_TASK_ENUM_MON_CLSID the tasks whose monitor
        /// CLSID is MonitorCLSID. No more ids are written than the buffer holds.
        /// </summary>
        public int EnumTask(uint EnumFlag, Guid MonitorCLSID, uint BuffSize, uint[] TaskList, ref uint TaskCount)
        {
            TaskCount = 0;
            foreach (CDATaskEntry entry in LoadTable().Tasks)
            {
                bool bMatch = (EnumFlag == CdaDefinitions.CDA_TASK_ENUM_TRAY) ? entry.Monitor is SYSTRAY_MONITOR : entry.Monitor.mMonitorCLSID == MonitorCLSID;
                if (bMatch && TaskCount < Math.Min(BuffSize, TaskList.Length))
                {
                    TaskList[TaskCount++] = entry.Id;
                }
            }
            return 0;
        }

        public int GetScan2PCMonitorForTaskID(uint TaskId, S2PC_CUSTOM_MONITOR Monitor)
        {
            return FillMonitor(TaskId, Monitor);
        }

        public int GetFax2PCMonitorForTaskID(uint TaskId, F2PC_CUSTOM_MONITOR Monitor)
        {
            return FillMonitor(TaskId, Monitor);
        }

        public int GetAlertCMonitorForTaskID(uint TaskId, ALERT_CUSTOM_MONITOR Monitor)
        {
            return FillMonitor(TaskId, Monitor);
        }

        public int DeleteTask(uint TaskId)
        {
            CDATaskTable table = LoadTable();
            if (table.Tasks.RemoveAll(t => t.Id == TaskId) == 0)
            {
                return CDA_ERROR_NO_TASK;
            }
            SaveTable(table);
            return 0;
        }

        /// <summary>
        /// No tray host runs here, so a restart is only counted on the task.
        /// </summary>
        public int RestartTaskById(uint TaskId)
        {
            CDATaskTable table = LoadTable();
            CDATaskEntry entry = table.Tasks.Find(t => t.Id == TaskId);
            if (entry == null)
            {
                return CDA_ERROR_NO_TASK;
            }
            entry.Restarts++;
            SaveTable(table);
            return 0;
        }

        private int CreateTask(CDA_MONITOR Monitor, ref int TaskId)
        {
            CDATaskTable table = LoadTable();
            CDATaskEntry entry = new CDATaskEntry();
            entry.Id = ++table.LastId;
            entry.Monitor = Monitor;
            table.Tasks.Add(entry);
            SaveTable(table);
            TaskId = (int)entry.Id;
            return 0;
        }

        private int FillMonitor(uint TaskId, CDA_MONITOR Monitor)
        {
            CDATaskEntry entry = LoadTable().Tasks.Find(t => t.Id == TaskId);
            if (entry == null || entry.Monitor.GetType() != Monitor.GetType())
            {
                return CDA_ERROR_NO_TASK;
            }
            foreach (FieldInfo field in Monitor.GetType().GetFields())
            {
                field.SetValue(Monitor, field.GetValue(entry.Monitor));
            }
            return 0;
        }

        private static string TablePath
        {
            get
            {
                return Environment.GetEnvironmentVariable("CDA_TASKS") ??
                       Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CDA", "CDATasks.xml");
            }
        }

        private static CDATaskTable LoadTable()
        {
            if (!File.Exists(TablePath))
            {
                return new CDATaskTable();
            }
            using (Stream stream = File.OpenRead(TablePath))
            {
                return (CDATaskTable)new XmlSerializer(typeof(CDATaskTable)).Deserialize(stream);
            }
        }

        private static void SaveTable(CDATaskTable table)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TablePath));
            using (Stream stream = new FileStream(TablePath, FileMode.Create))
            {
                new XmlSerializer(typeof(CDATaskTable)).Serialize(stream, table);
            }
        }
    }
}
