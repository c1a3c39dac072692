// Stand-in for the CDA task service (not on this machine): its task table is kept in one XML
// file, named by the environment variable CDA_TASKS, so that one run sees the tasks of the last.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            foreach (CDATaskEntry entry in LoadTasks())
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
            List<CDATaskEntry> tasks = LoadTasks();
            if (tasks.RemoveAll(t => t.Id == TaskId) == 0)
            {
                return CDA_ERROR_NO_TASK;
            }
            SaveTasks(tasks);
            return 0;
        }

        /// <summary>
        /// No tray host runs here, so a restart is only counted on the task.
        /// </summary>
        public int RestartTaskById(uint TaskId)
        {
            List<CDATaskEntry> tasks = LoadTasks();
            CDATaskEntry entry = tasks.Find(t => t.Id == TaskId);
            if (entry == null)
            {
                return CDA_ERROR_NO_TASK;
            }
            entry.Restarts++;
            SaveTasks(tasks);
            return 0;
        }

        private int CreateTask(CDA_MONITOR Monitor, ref int TaskId)
        {
            List<CDATaskEntry> tasks = LoadTasks();
            CDATaskEntry entry = new CDATaskEntry();
            entry.Id = tasks.Count == 0 ? 1 : tasks.Max(t => t.Id) + 1;
            entry.Monitor = Monitor;
            tasks.Add(entry);
            SaveTasks(tasks);
            TaskId = (int)entry.Id;
            return 0;
        }

        private int FillMonitor(uint TaskId, CDA_MONITOR Monitor)
        {
            CDATaskEntry entry = LoadTasks().Find(t => t.Id == TaskId);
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

        private static List<CDATaskEntry> LoadTasks()
        {
            if (!File.Exists(TablePath))
            {
                return new List<CDATaskEntry>();
            }
            using (Stream stream = File.OpenRead(TablePath))
            {
                return (List<CDATaskEntry>)new XmlSerializer(typeof(List<CDATaskEntry>)).Deserialize(stream);
            }
        }

        private static void SaveTasks(List<CDATaskEntry> tasks)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(TablePath));
            using (Stream stream = new FileStream(TablePath, FileMode.Create))
            {
                new XmlSerializer(typeof(List<CDATaskEntry>)).Serialize(stream, tasks);
            }
        }
    }
}
