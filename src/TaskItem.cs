/*
 * Serializable item that exposes a single integer task id through a plain property.
 */
using System;

namespace InstallerHelper
{
    [Serializable()]
    public class TaskItem
    {
        private int _TaskId;

        public int TaskId
        {
            get { return _TaskId; }
            set { _TaskId = value; }
        }
    }
}
