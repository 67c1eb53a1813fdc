using System;
using System.Collections.ObjectModel;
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
