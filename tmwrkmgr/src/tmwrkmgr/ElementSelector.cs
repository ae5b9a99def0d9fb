/*
 * Exposes a repository browser's template selections as a parameter. The browser's panel serves as
 * the form control, and its selections drive the undefined state, the summary text and the user
 * settings. Most other base overrides return null or do nothing, so the value is neither saved to
 * nor restored from XML.
 */
using System;
using Parameters;
using System.Windows.Forms;
using DataToolBox;
using System.Xml;
using System.Collections;

namespace tmwrkmgr
{
    class ElementSelector : BaseParameter
    {
        RepositoryBrowser browser;

        /// <summary>
        /// Each selector gets its own browser, which supplies both its panel and its selections.
        /// </summary>
        public ElementSelector()
        {
            browser = new RepositoryBrowser();
        }
        public override Hashtable Options
        {
            get
            {
                return null;
            }
            set
            {

            }
        }

        public override string TypeName
        {
            get { return "ElementSelector"; }
        }

        public override bool IsUndefined
        {
            // A selector counts as undefined until at least one template is selected.
            get { return browser.TemplateSelections.Count == 0; }
        }
        public override DataToolTypes Type
        {
            get { return DataToolTypes.External; }
        }

        public override string Value
        {
            // Joins the selection keys into one line: keys A and B give "Selection of elements in
            // A, B", and no selections give null.
            get
            {
                string s = null;
                foreach (string k in browser.TemplateSelections.Keys)
                {
                    if (string.IsNullOrEmpty(s))
                    {
                        s = "Selection of elements in " + k;
                    }
                    else
                    {
                        s = s + ", " + k;
                    }
                }
                return s;
            }
            // Assignments are ignored; the text is always rebuilt from the browser's selections.
            set { }
        }

        public override object UserSettings
        {
            get
            {
                // The settings object is the browser's selection collection itself, and the setter
                // ignores assignments.
                return browser.TemplateSelections ;
            }
            set
            {
            }
        }

        public override bool DisplayOnly
        {
            get
            {
                return IsReadOnly;
            }
            // Keeps the base read-only flag and the browser's display mode in step.
            set
            {
                IsReadOnly = value;
                browser.DisplayOnly = value;
            }
        }


        public override object Tag
        {
            get
            {
                return null ;
            }
            set
            {
            }
        }

        public override ContextMenuStrip ContextMenu
        {
            get
            {
                return null;
            }
        }

        public override Control FormControl
        {
            get
            {
                return browser.Panel;
            }
        }

        public override BitmapHandler DrawHandler
        {
            get
            {
                return null;
            }
        }

        public override StringHandler TextHandler
        {
            get
            {
                return null;
            }
        }

        public override XmlHandler XmlNodeHandler
        {
            get
            {
                return null;
            }
        }

        public override object Clone()
        {
            ElementSelector Clone = new ElementSelector();
            Clone.Name = Name;
            Clone.Description = Description;
            Clone.IsMandatory = IsMandatory;
            // The clone's fresh browser is given this browser's selections, so it starts with the
            // same templates selected.
            Clone.browser.TemplateSelections = browser.TemplateSelections;
            return Clone;
        }

        public override string BuildHTMLString()
        {
            return null;
        }

        /// <summary>
        /// No XML persistence: saving and restoring both leave the item and the selector unchanged.
        /// </summary>
        public override void SaveValueInItem(XmlNode item)
        {
            return;
        }

        public override void RestoreValueFromItem(XmlNode item)
        {
            return;
        }


    }
}
