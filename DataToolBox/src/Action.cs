/*
 * Describes one action a tool offers: its display text, behaviour flags, incompatibility lists and
 * icon. The XML constructor reads these from attributes of an action definition node. It starts
 * from the same defaults as the bare constructor, which leaves the text fields null for the caller
 * to set. The owning Tool is kept in Owner.
 */
using System;
using System.Xml;
using ToolInterfaces;
using BrileBex;
using Parameters;
using LogManager;
using System.Collections;

namespace DataToolBox {
    public class Action {
        public string Name;
        public string Description;
        public string Group;
        /// <summary>
        /// Both constructors default these flags to false, except CanRunBackground and
        /// ShowProgressWindow, which start true. IsPermanent is never given a default, so it starts
        /// false.
        /// </summary>
        public bool TriggerOnly;
        public bool CanRunBackground;
        public bool IsCancelable;
        public bool IsSuspensible;
        public bool ShowProgressWindow;
        public bool MultiSelectAllowed;
        public bool IsReentrant;
        public bool IsPermanent;
        public bool ReadOnly;
        /// <summary>
        /// Global entries are those marked with "(*)" in the definition, with the last three
        /// characters stripped. Local entries are stored exactly as written.
        /// </summary>
        public ArrayList GlobalIncompatibilities;
        public ArrayList LocalIncompatibilities;
        public Tool Owner;
        public System.Drawing.Image Icon;

        public Action(Tool t, XmlNode ActionDef)
        {
            String[] flag;
            Owner = t;
            string options, iconPath, iconFile;
            string[] incompatibilityList, optionList;
            string incompatibilities;
            
            Name = DataSource.GetAttrValue(ActionDef, "NAME");
            Description = DataSource.GetAttrValue(ActionDef, "DESC");
            Group = DataSource.GetAttrValue(ActionDef, "GROUP");
            Icon = null;

            // OPTIONS is a comma-separated list of KEY=VALUE pairs. For example,
            // "BACKGROUND=no,CANCELABLE=yes" sets CanRunBackground false and IsCancelable true.
            options = DataSource.GetAttrValue(ActionDef, "OPTIONS");
            incompatibilities = DataSource.GetAttrValue(ActionDef, "INCOMPATIBILITIES");            

            TriggerOnly = false;
            CanRunBackground = true;
            ShowProgressWindow = true;
            IsCancelable = false;
            IsSuspensible = false;
            MultiSelectAllowed = false;
            IsReentrant = false;
            ReadOnly = false;
            GlobalIncompatibilities = new ArrayList();
            LocalIncompatibilities = new ArrayList();

            if (options != null)
            {
                char[] separators = { ',' };
                optionList = options.Split(separators);
                foreach (string s in optionList)
                {
                    // Keys and values compare case-insensitively, and only YES gives true, so any
                    // other value turns the flag off. A pair without exactly one '=' or with an
                    // unknown key is ignored. Spaces are not trimmed, so " CANCELABLE=yes" matches
                    // nothing. A repeated key keeps its last value.
                    flag = s.Split('=');
                    if (flag.Length == 2)
                    {
                        if (flag[0].ToUpper() == "TRIGGERONLY")
                        {
                            TriggerOnly = (flag[1].ToUpper() == "YES");
                        }
                        if (flag[0].ToUpper() == "BACKGROUND")
                        {
                            CanRunBackground = (flag[1].ToUpper() == "YES");
                        }
                        if (flag[0].ToUpper() == "SHOWDETAILS")
                        {
                            ShowProgressWindow = (flag[1].ToUpper() == "YES");
                        }
                        if (flag[0].ToUpper() == "CANCELABLE")
                        {
                            IsCancelable = (flag[1].ToUpper() == "YES");
                        }
                        if (flag[0].ToUpper() == "SUSPENSIBLE")
                        {
                            IsSuspensible = (flag[1].ToUpper() == "YES");
                        }
                        if (flag[0].ToUpper() == "MULTISELECT")
                        {
                            MultiSelectAllowed = (flag[1].ToUpper() == "YES");
                        }
                        if (flag[0].ToUpper() == "REENTRANT")
                        {
                            IsReentrant = (flag[1].ToUpper() == "YES");
                        }
                        if (flag[0].ToUpper() == "READONLY")
                        {
                            ReadOnly = (flag[1].ToUpper() == "YES");
                        }
                        if (flag[0].ToUpper() == "PERMANENT")
                        {
                            IsPermanent = (flag[1].ToUpper() == "YES");
                        }
                    }
                }
            }

            if (incompatibilities != null)
            {
                char[] separators = { ',' };
                incompatibilityList = incompatibilities.Split(separators);
                foreach (string s in incompatibilityList)
                {
                    // The marker may appear anywhere in the entry, but the last three characters
                    // are always cut off, so "SAVE(*)" is stored globally as "SAVE".
                    if (s.Contains("(*)"))
                    {
                        GlobalIncompatibilities.Add(s.Substring(0, s.Length - 3));
                    }
                    else
                    {
                        LocalIncompatibilities.Add(s);
                    }
                }
            }

            iconFile = DataSource.GetAttrValue(ActionDef, "ICON");
            if (iconFile != null)
            {
                // The ICON path is resolved against the workspace and loaded only when that file
                // exists; otherwise Icon stays null. Backslashes are converted to the platform
                // separator before loading.
                iconPath=WorkspaceDef.RelativeToAbsolutePath(iconFile);
                if (System.IO.File.Exists(iconPath))
                {
                    Icon = System.Drawing.Image.FromFile(iconPath.Replace('\\', System.IO.Path.DirectorySeparatorChar));
                }
            }
        }

        /// <summary>
        /// Builds an action with the same defaults but no names and no definition to parse, for
        /// tools that set the fields in code.
        /// </summary>
        public Action (Tool t)
        {
            Owner = t;
            Name = null;
            Description = null;
            Group = null;

            Icon = null;
            TriggerOnly = false;
            CanRunBackground = true;
            ShowProgressWindow = true;
            IsCancelable = false;
            IsSuspensible = false;
            MultiSelectAllowed = false;
            IsReentrant = false;
            ReadOnly = false;
            GlobalIncompatibilities = new ArrayList();
            LocalIncompatibilities = new ArrayList();          
        }
    }
}
