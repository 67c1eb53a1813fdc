using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;

namespace PokerShowdown
{
    /// <summary>
    /// The main window: filters and options, the results grid, the watch folders and processing.
    /// </summary>
    public partial class PokerShowdownWindow : Window
    {
        private readonly ViewModel _vm;

        public PokerShowdownWindow()
        {
            InitializeComponent();
            _vm = (ViewModel)DataContext;
            _vm.StartServices();
        }

        /// <summary>
        /// Offers to update when the download site has a newer version; a site that cannot be
        /// reached is logged and the program carries on.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            var updater = new Updater();
            try
            {
                if (await Task.Run(() => updater.UpdateAvailable()) &&
                    MessageBox.Show(this, "A newer version of PokerShowdown is available. Update now?", "Update", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    updater.StartUpdate();
                }
            }
            catch (Exception ex)
            {
                log4net.LogManager.GetLogger(typeof(PokerShowdownWindow)).Error("Update check failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The dialog edits a copy of the watch folders; OK keeps the copy and saves it.
        /// </summary>
        private void OnWatchFoldersClick(object sender, RoutedEventArgs e)
        {
            var dialog = new WatchFoldersControl { Owner = this };
            var dialogVm = (ViewModel)dialog.DataContext;
            dialogVm.WatchFolders = (ObservableCollection<WatchFolder>)new WatchFolders(_vm.WatchFolders).Clone();
            if (dialog.ShowDialog() == true)
            {
                _vm.WatchFolders = dialogVm.WatchFolders;
                _vm.SaveSettings();
            }
        }

        private async void OnProcessClick(object sender, RoutedEventArgs e)
        {
            var progressWindow = new ProgressWindow { Owner = this, Title = "Processing" };
            progressWindow.button1.Content = "Close";
            progressWindow.button1.IsEnabled = false;
            progressWindow.button1.Click += (s, args) => progressWindow.Close();
            progressWindow.Show();
            try
            {
                var results = await _vm.ProcessWatchFoldersAsync(
                    percentage => Dispatcher.Invoke(() => progressWindow.progressBar1.Value = percentage),
                    status => Dispatcher.Invoke(() => progressWindow.textBox1.Text = status));
                progressWindow.progressBar1.Value = 100;
                progressWindow.textBox1.Text = results.ToString(true);
            }
            catch (Exception ex)
            {
                progressWindow.textBox1.Text = ex.Message;
            }
            progressWindow.button1.IsEnabled = true;
        }
    }
}
