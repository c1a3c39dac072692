/*
 * Holds one tray menu entry as plain properties backed by private fields. The constructor checks
 * the required values and sets defaults for the rest.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;

namespace InstallerHelper
{
    public class TrayMenuItem
    {
        string _Action;
        string _CLSID;
        string _Directory;
        string _ENU;
        string _File;
        string _Operation;
        string _Parameters;
        UInt64 _ItemID;
        UInt64 _State;
        UInt64 _Type;
        UInt64 _AddTop;

        /// <summary>
        /// Throws ArgumentNullException when the label or the action is null or empty, or when the
        /// action is "Run" without a file. The parameter name is "TrayMenuItem" in each case, so
        /// the exception does not say which argument failed.
        /// </summary>
        public TrayMenuItem(string Param_ENU, string Param_Action, string Param_File, UInt64 ID, string Param_CmdParam = "")
        {
            if (string.IsNullOrEmpty(Param_ENU) == true || string.IsNullOrEmpty(Param_Action) == true)
                throw new ArgumentNullException("TrayMenuItem", "Tray menu items arguments are invalid.");

            if (Param_Action == "Run" && string.IsNullOrEmpty(Param_File) == true)
                throw new ArgumentNullException("TrayMenuItem", "Tray menu items arguments are invalid.");

            ENU = Param_ENU;
            Action = Param_Action;
            File = Param_File;
            // CLSID, Directory and Operation start empty, and Parameters defaults to an empty
            // string when no command parameter is given.
            CLSID = string.Empty;
            Directory = string.Empty;
            Operation = string.Empty;
            Parameters = Param_CmdParam;
            ItemID = ID;
            // An entry labeled "Alert List" starts in the CDA_MFS_HIDDEN state; every other entry
            // starts at 0.
            if (Param_ENU.CompareTo("Alert List") == 0)
            {
                State = Cda.CdaDefinitions.CDA_MFS_HIDDEN;
            }
            else
            {
                State = 0;
            }
            // Type and AddTop start at 0 for every entry, and only their setters change them
            // afterwards.
            Type = 0;
            AddTop = 0;
        }

        public string Action
        {
            set { _Action = value; }
            get { return _Action; }
        }

        public string CLSID
        {
            set { _CLSID = value; }
            get { return _CLSID; }
        }

        public string Directory
        {
            set { _Directory = value; }
            get { return _Directory; }
        }

        public string ENU
        {
            set { _ENU = value; }
            get { return _ENU; }
        }

        public string File
        {
            set { _File = value; }
            get { return _File; }
        }

        public string Operation
        {
            set { _Operation = value; }
            get { return _Operation; }
        }

        public string Parameters
        {
            set { _Parameters = value; }
            get { return _Parameters; }
        }

        public UInt64 ItemID
        {
            set { _ItemID = value; }
            get { return _ItemID; }
        }

        public UInt64 State
        {
            set { _State = value; }
            get { return _State; }
        }

        public UInt64 Type
        {
            set { _Type = value; }
            get { return _Type; }
        }

        public UInt64 AddTop
        {
            set { _AddTop = value; }
            get { return _AddTop; }
        }
    }
}
