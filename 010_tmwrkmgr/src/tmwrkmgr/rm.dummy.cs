using System;
using System.Windows.Forms;
using DataToolBox;
using LogManager;
using System.Collections;

namespace tmwrkmgr
{
    public class dummy : Form
    {
        Tool my_tool;
        DataToolBox.Action act;
        ActionProcess ExecutionContext;
        Hashtable @params;
        TinyWorkspace local_wrk;
        public bool operation_cancelled;

        private void ProgressClosedHandler(object sender, FormClosedEventArgs e)
        {
            this.Close();
        }
        private void jc()
        {
        }
        protected override void Dispose(bool d)
        {
            if (d)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(d);
                }
            }
            else
            {
                base.Dispose(d);
            }
        }
    }
}
