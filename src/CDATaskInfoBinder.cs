using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace InstallerHelper
{
    /// <summary>
    /// Lets BinaryFormatter read only the types that this helper writes to tray.bin and
    /// CDATaskInfo.bin; any other type in those files stops the read with an exception.
    /// </summary>
    public class CDATaskInfoBinder : SerializationBinder
    {
        private static readonly Type[] m_allowedTypes =
        {
            typeof(TaskItem), typeof(CDATaskInfo), typeof(AlertTaskInfo), typeof(S2PCTaskInfo), typeof(F2PCTaskInfo),
            typeof(Dictionary<uint, AlertTaskInfo>), typeof(Dictionary<uint, S2PCTaskInfo>), typeof(Dictionary<uint, F2PCTaskInfo>),
            typeof(KeyValuePair<uint, AlertTaskInfo>), typeof(KeyValuePair<uint, S2PCTaskInfo>), typeof(KeyValuePair<uint, F2PCTaskInfo>),
            EqualityComparer<uint>.Default.GetType()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);

            if (!m_allowedTypes.Contains(type))
            {
                throw new SerializationException("Type not allowed in task info: " + typeName);
            }

            return type;
        }
    }
}
