/*
 * Keeps the application to a single running instance by creating a named mutex at startup; a later
 * launch finds it already exists and exits at once, and any startup error shows its details and
 * shuts down.
 */
namespace Spinner
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// App.xaml의 상호 작용 논리
    /// </summary>
    public sealed partial class ShellApplication : Application
    {
        /// <summary>
        /// Held for the whole process lifetime so the named mutex stays owned and visible to later
        /// launches.
        /// </summary>
        private Mutex _mutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            const string mutexName = "Mutex_LGPCManual";

            bool createNew = false;
            
            try
            {
                _mutex = new Mutex(true, mutexName, out createNew);
            
                if (!createNew) {
                    Environment.Exit(0);
                }
                else {
                    base.OnStartup(e);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace + "\nIf this error occurs continuously, runtime is corrupted. \nPlease install new runtime.", "SELSALIO Easy Guide Fatal Error");
                Current.Shutdown();
            }
        }
    }
}
