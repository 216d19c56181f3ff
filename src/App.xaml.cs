/*
 * Shows the message and stack trace of any unhandled exception on the UI thread, then marks it
 * handled so the application keeps running.
 */
using System;
using System.Windows;

namespace Roleadmin
{
    public partial class App : Application
    {
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message+":\n"+e.Exception.StackTrace);
            e.Handled = true;
        }
    }
}
