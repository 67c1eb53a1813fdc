/*
 * Fetches the "vm" resource at startup and keeps it as the ViewModel; any failure is shown in a
 * message box rather than stopping startup.
 */
using System;
using System.Windows;

namespace PokerShowdownUpdater
{
    public partial class App
    {
        private ViewModel _vm;
        
        private void OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                _vm = FindResource("vm") as ViewModel;
                if (_vm == null)
                {
                    throw new Exception("_vm is null");
                }
            }
            catch (Exception ex)
            {
                // After this message, startup goes on with _vm possibly null.
                MessageBox.Show("Message: " + ex.Message + ", StackTrace: " + ex.StackTrace + ", InnerException: " + ex.InnerException?.Message, "Exception");
            }
        }
    }
}
