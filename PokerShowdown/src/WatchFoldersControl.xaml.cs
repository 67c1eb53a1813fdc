/*
 * A dialog window that edits the watch folder list through the view model taken from its
 * DataContext. OK and Cancel set DialogResult, which closes the window and tells the caller which
 * was chosen. A double-click on the grid either adds a folder picked in a browser dialog or, after
 * a confirmation prompt, removes the selected folder. Any exception is logged and shown to the
 * user.
 */
using log4net;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace PokerShowdown
{
    public partial class WatchFoldersControl : Window
    {
        static WatchFoldersControl()
        {
            // Creates a single logger, named after this class, that all instances share.
            _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }
        private ViewModel vm;
        private static ILog _logger
        {
            get;
            set;
        }
        public WatchFoldersControl()
        {
            InitializeComponent();

            // The view model is read once, right after InitializeComponent, so a DataContext
            // assigned later is not picked up.
            vm = DataContext as ViewModel;
        }
        void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        void OnMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Throws when no cell is selected, and the catch below handles that case.
                DataGridCellInfo cell = dataGrid.SelectedCells[0];
                
                WatchFolder wf = cell.Item as WatchFolder;

                // Any selected item that is not a WatchFolder leads to an add. The added folder's
                // Path is null if the browser dialog was cancelled.
                if (wf == null)
                {
                    vm.WatchFolders.Add(WatchFolder.CreateWatchFolder());
                }
                else
                {
                    var result = MessageBox.Show("Delete this path?", "Question",
                            MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.Yes)
                    {
                        vm.WatchFolders.Remove(wf);
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception: {0}, StackTrace: {1}\n",ex.Message, ex.StackTrace);

                _logger?.Error(msg);

                MessageBox.Show(msg);
            }
        }
    }
}
