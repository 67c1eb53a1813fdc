/*
 * Starts the WPF application: OnStartup registers a domain-wide handler for unhandled exceptions,
 * fetches the shared ViewModel from the "vm" resource, does first-run ClickOnce setup, loads
 * license, watch-folder and upload state into the view model, then opens the main window. Any
 * startup failure and any later unhandled exception are logged through log4net, flushed, and shown
 * in a message box. On exit the same view model saves its settings.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using PokerShowdown_BusinessLogic;
using System.IO;
using System.Reflection;

using System.Deployment;
using System.Deployment.Application;
using System.Windows.Forms;

// log4net reads its section from App.config when App first asks for a logger.
[assembly: log4net.Config.XmlConfigurator]

namespace PokerShowdown
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// The initializer runs inside App's static constructor, so DeclaringType is App and the
        /// logger is named after it.
        /// </summary>
        static private ILog _logger { get; set; } = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        ViewModel _vm;
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Registered before anything else so exceptions escaping later, on any thread, still
            // get logged and shown.
            AppDomain.CurrentDomain.UnhandledException += MyHandler;
            try
            {

                // A missing resource makes FindResource throw and a wrong type makes the cast
                // yield null; both end in the catch below.
                _vm = FindResource("vm") as ViewModel;

                if (_vm == null)
                {
                    throw new Exception("_vm is null");
                }
                // Both calls act only on the first run of a ClickOnce deployment and log their own
                // failures instead of stopping startup.
                CreateDesktopIcon();
                SetAddRemoveProgramsIcon();

                _vm.CheckLIMELMLicense();
                _vm.ReadWatchFolders();
                // Upload preferences stored in Settings1 are copied into the view model before the
                // main window is created.
                _vm.UploadOption = PokerShowdown.Settings1.Default.UploadOption;
                _vm.UploadNotificationGiven = PokerShowdown.Settings1.Default.UploadNotificationGiven;
                // Reached only if every step above succeeded; otherwise no window opens and only
                // the error box appears.
                new PokerShowdownWindow().Show();
            }
            catch (Exception ex)
            {
                // Only the inner exception's message is included, not its stack trace.
                var msg = "MyHandler: " + ex.Message + ", StackTrade: " + ex.StackTrace + ", InnerException: " + (ex.InnerException == null ? "" : ex.InnerException.Message);
                _logger?.Error(msg);
                // Waits up to 3000 ms for buffered log output before the blocking message box.
                LogManager.Flush(3000);
                System.Windows.MessageBox.Show(msg, "Exception");
            }
        }


    private void ExecuteAsAdmin(string fileName)
    {
        Process proc = new Process();
        proc.StartInfo.FileName = fileName;
        proc.StartInfo.UseShellExecute = true;
        // The runas verb, which needs UseShellExecute, asks Windows to start the file elevated.
        proc.StartInfo.Verb = "runas";
        proc.Start();
    }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
        _vm.SaveSettings();
    } 

        ~App()
        {
        }

        public static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            var msg = "MyHandler: " + e.Message + ", StackTrade: " + e.StackTrace + ", InnerException: " + (e.InnerException == null ? "" : e.InnerException.Message);
            _logger?.Error(msg);
            LogManager.Flush(3000);
            // The exception may surface on a worker thread, so the box is shown through the UI
            // dispatcher.
            Current.Dispatcher.Invoke(() => System.Windows.MessageBox.Show(msg));
        }

        private void CreateDesktopIcon()
        {
            // The && short-circuit matters: CurrentDeployment throws when the app is not network
            // deployed.
            if (ApplicationDeployment.IsNetworkDeployed &&
                ApplicationDeployment.CurrentDeployment.IsFirstRun)
            {
                try
                {
                    _logger?.Info("First run detected");
                    var assembly = Assembly.GetEntryAssembly();

                    var company = string.Empty;
                    // iconName stays empty, so with company "X" the file copied is
                    // Programs\X\PokerShowdown.appref-ms and the target is
                    // Desktop\PokerShowdown.appref-ms.
                    var iconName = string.Empty;

                    if (Attribute.IsDefined(assembly, typeof(AssemblyCompanyAttribute)))
                    {
                        company = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute))).Company;
                    }

                    // Without a company attribute no source path can be built, so nothing is
                    // copied.
                    if (!string.IsNullOrEmpty(company))
                    {
                        var desktopPath = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "\\", iconName, "PokerShowdown.appref-ms");

                        var shortcutPath = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "\\", company, "\\", iconName, "PokerShowdown.appref-ms");
                        // Overwrite is true, so an existing desktop shortcut is replaced.
                        System.IO.File.Copy(shortcutPath, desktopPath, true);
                    }
                }
                catch (Exception e)
                {
                    _logger?.Error("Exception setting shortcut "+e.Message);
                }
            }
        }

        private void SetAddRemoveProgramsIcon()
        {
            if (ApplicationDeployment.IsNetworkDeployed &&
                ApplicationDeployment.CurrentDeployment.IsFirstRun)
            {
                try
                {
                    // The uninstall entry is found by comparing its DisplayName with the assembly
                    // description, not the title.
                    var productName = ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(
                        Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute))).Description;
                    var iconPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "menu_one.ico");

                    // Missing icon leaves the registry untouched.
                    if (!File.Exists(iconPath))
                        return;

                    using RegistryKey myUninstallKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                    // A missing Uninstall key gives null here, and the resulting exception is
                    // logged by the catch below.
                    string[] mySubKeyNames = myUninstallKey.GetSubKeyNames();

                    for (int i = 0; i < mySubKeyNames.Length; i++)
                    {
                        using RegistryKey myKey = myUninstallKey.OpenSubKey(mySubKeyNames[i], true);
                        object myValue = myKey.GetValue("DisplayName");

                        // GetValue returns null for entries with no DisplayName, which are
                        // skipped.
                        if (myValue != null && (myValue.ToString() == productName))
                        {
                            myKey.SetValue("DisplayIcon", iconPath);
                            // Only the first matching entry gets the icon.
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger?.Error("Exception setting uninstall icon " + e.Message);
                }
            }
        }
    }
}
