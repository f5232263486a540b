using System;
using System.Threading;
using System.Windows.Forms;

namespace Connection_Monitor
{
    /// <summary>
    /// Checks for and installs a program update on a background thread held in Globals.thrUpdate.
    /// A successful install restarts the program through Globals.objMain.BeginRestart.
    /// </summary>
    public class Autoupdate
    {
        private bool blnTest;
        private bool blnForce;

        /// <summary>
        /// blnTest asks for field-test (beta) versions. blnForce installs the offered version even
        /// when it is not newer than this one.
        /// </summary>
        public Autoupdate(bool blnTest, bool blnForce)
        {
            this.blnTest = blnTest;
            this.blnForce = blnForce;
            Globals.thrUpdate = new Thread(UpdateThread);
            Globals.thrUpdate.IsBackground = true;
            Globals.thrUpdate.Start();
        }

        private void UpdateThread()
        {
            try
            {
                string strOffered = Globals.objWL2KInterop.GetAutoupdateVersion(Application.ProductName, blnTest);
                Version objOffered;
                // An empty or unparsable offer means there is no update.
                if (!Version.TryParse(strOffered ?? "", out objOffered))
                    return;
                if (!blnForce && objOffered <= new Version(Application.ProductVersion))
                    return;
                string strError = Globals.objWL2KInterop.InstallAutoupdate(Application.ProductName, blnTest, Globals.strExecutionDirectory);
                if (strError == "")
                {
                    Globals.LogWrite("Autoupdate installed version " + strOffered);
                    Globals.objMain.BeginRestart();
                }
                else
                {
                    Globals.Exceptions("[Autoupdate] Installing version " + strOffered + " failed: " + strError);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Globals.Exceptions("[Autoupdate] " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the update thread if it is still running.
        /// </summary>
        public void Close()
        {
            try
            {
                if (Globals.thrUpdate != null && Globals.thrUpdate.IsAlive)
                    Globals.thrUpdate.Abort();
            }
            catch
            {
            }
            Globals.thrUpdate = null;
        }
    }
}
