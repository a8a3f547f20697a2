/*
 * Runs MainForm only if this process can take ownership of a machine-wide named mutex within 500
 * ms, so a second launch exits quietly.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using PerformanceCommon;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PerformanceWindow
{
    static class Program
    {
        private const string mutex_id = @"Global\{89FBC9DB-AAEC-46BE-8689-A57C29606BCD}";

        [STAThread]
        static void Main()
        {
            using (Mutex m = new Mutex(false, mutex_id))
            {
                // Grants everyone full access so that processes under other accounts can open the
                // same mutex.
                MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
                MutexSecurity security = new MutexSecurity();
                security.AddAccessRule(rule);
                try
                {
                    m.SetAccessControl(security);
                }
                catch (PlatformNotSupportedException)
                {
                    // Mono sets no access rules on a mutex.
                }

                bool hasHandle = false;
                try
                {
                    try
                    {
                        // An abandoned mutex means a previous owner ended without releasing it.
                        // Ownership still passes to this thread and startup continues, but
                        // hasHandle stays false, so ReleaseMutex is skipped.
                        hasHandle = m.WaitOne(500, false);
                        if (hasHandle == false)
                            return;

                    }
                    catch (AbandonedMutexException)
                    {
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new MainForm());

                }
                finally
                {
                    // Releases only after a successful wait, since releasing a mutex the thread
                    // does not own throws.
                    if (hasHandle)
                        m.ReleaseMutex();
                }
            }
       

        }
    }
}
