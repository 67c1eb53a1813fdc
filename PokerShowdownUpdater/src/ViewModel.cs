/*
 * Runs the update from a worker thread. After a one-second pause it kills every running
 * PokerShowdown process and waits for each to exit. It then runs Updater and, on success, starts
 * the program again and shuts this application down. Updater reports back through two callbacks,
 * which move each value onto the UI dispatcher before setting the Progress dependency property or
 * appending to the status text. Any failure, including an unsuccessful update, is only logged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using log4net;
using log4net.Config;

namespace PokerShowdownUpdater
{
    public class ViewModel : DependencyObject, INotifyPropertyChanged
    {
        public static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(int), typeof(ViewModel));

        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register("Status", typeof(string), typeof(ViewModel));

        /// <summary>
        /// Holds every status line received so far; TextBoxStatus returns the whole text.
        /// </summary>
        private StringBuilder textBoxSb = new StringBuilder();

        public ViewModel()
        {
            // The relative path is resolved against the current working directory.
            XmlConfigurator.Configure(new FileInfo("log4net.config"));
        }

        public const string ProcessName = "PokerShowdown";

        public int Progress
        {
            get => (int) GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public string Status
        {
            get => (string) GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string TextBoxStatus
        {
            get => textBoxSb.ToString();
            // Setting appends rather than replaces: setting "a" then "b" reads back "a" and "b" on
            // separate lines, each followed by a newline.
            set
            {
                textBoxSb.AppendLine(value);

                OnPropertyChanged(nameof(TextBoxStatus));
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void PerformUpdate()
        {
            Thread.Sleep(1000);
            try            
            {
                // Compares process names, which carry no extension, ignoring case.
                List<Process> processes = Process.GetProcesses().Where(x=> x.ProcessName.Equals(ProcessName, StringComparison.OrdinalIgnoreCase)).ToList();
                if(processes != null && processes.Count > 0)
                    foreach (var process in processes)
                    {
                        // The update starts only once the program has ended and released its files.
                        process.Kill();
                        process.WaitForExit();
                    }

                Updater updater = new Updater();
                // Result blocks this worker thread until the update task ends; a failure inside it
                // arrives wrapped in AggregateException, so the catch logs its inner message.
                if (updater.PerformUpdate(UpdateProgressBar, UpdateTextBoxStatus).Result)
                {
                    Process.Start("PokerShowdown.exe");
                    Shutdown();
                }
                else
                    throw new Exception("Application update unsuccessful");
            }
            catch (Exception e)
            {
                // With no inner exception, the null adds nothing to the concatenated text.
                string message = "Exception: " + e.Message + ", InnerException: " +
                             (e.InnerException == null ? null : e.InnerException.Message);
                Log.Error(message);
            }
        }

        private void Shutdown()
        {
            // Shutdown has to run on the UI thread; Invoke waits until it has run.
            Application.Current.Dispatcher.Invoke(() => { Application.Current.Shutdown(); },
                System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void UpdateProgressBar(int percentage_complete)
        {
            // Dependency properties may only be set on the dispatcher's thread, so the value is
            // marshalled there and the caller waits.
            Application.Current.Dispatcher.Invoke(() => Progress =
                percentage_complete, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void UpdateTextBoxStatus(string message)
        {
            // The setter appends this message as a new line and raises PropertyChanged, all on the
            // UI thread.
            Application.Current.Dispatcher.Invoke(() => TextBoxStatus =
                message, System.Windows.Threading.DispatcherPriority.Normal);
        }
    }
}
