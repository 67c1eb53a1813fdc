/*
 * Drives the main window. The filter controls write into the view model's Filters, and each change
 * reloads one page of the grid, which shows either cumulative stats or, once a stats row is
 * double-clicked, that row's showdowns. FillFilters rebuilds every list from the database while
 * _filling is raised, so the selection changes it causes are ignored, and then applies the filters
 * once. Processing, reprocessing and the one-minute autoscan timer share _busy, so a job or tick
 * that starts while another runs is dropped. Each finished job refills the filters so new games
 * appear. Upload and watch-folder changes are saved to the user settings at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerShowdown_BusinessLogic_Interface;

namespace PokerShowdown
{
    /// <summary>
    /// The main window: filters and options, the results grid, the watch folders and processing.
    /// </summary>
    public partial class PokerShowdownWindow : Window
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(PokerShowdownWindow));
        private readonly ViewModel _vm;
        private readonly DispatcherTimer _autoscanTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
        private bool _busy;
        private bool _filling;

        public PokerShowdownWindow()
        {
            InitializeComponent();
            // The window uses the view model set as its DataContext, and its services must be
            // started before any handler asks for IModel.
            _vm = (ViewModel)DataContext;
            _vm.StartServices();

            var f = filtersAndOptions;
            foreach (var comboBox in new[] { f.cbViewMode, f.cbPokerRoomFilter, f.cbPlayerNameFilter, f.cbGameTypeFilter, f.cbBuyInAmount, f.cbLevel })
                comboBox.SelectionChanged += OnFilterChanged;
            foreach (var checkBox in new[] { f.cbExcludeNumberAtShowdownLessThanAtFlop, f.cbShowAllGames })
            {
                checkBox.Checked += OnFilterChanged;
                checkBox.Unchecked += OnFilterChanged;
            }
            // The saved value is set before Checked and Unchecked are subscribed, so restoring it
            // does not run OnUploadChanged.
            f.cbUpload.IsChecked = _vm.UploadOption;
            f.cbUpload.Checked += OnUploadChanged;
            f.cbUpload.Unchecked += OnUploadChanged;
            f.cbAutoscan.Checked += (s, e) => _autoscanTimer.Start();
            f.cbAutoscan.Unchecked += (s, e) => _autoscanTimer.Stop();
            _autoscanTimer.Tick += OnAutoscanTick;
        }

        /// <summary>
        /// Fills the filters, selects the player with the most games and shows the stats, then offers
        /// to update when the download site has a newer version; a site that cannot be reached is
        /// logged and the program carries on.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            Player player = await _vm.Services.GetRequiredService<IModel>().GetPlayerWithMostShowdownsAsync(true);
            // A null player leaves no key, and FillFilters then selects the first player in the
            // list.
            FillFilters(player?.Key);

            var updater = new Updater();
            try
            {
                // The version check runs on a worker thread, and an exception from it or from
                // starting the update is only logged.
                if (await Task.Run(() => updater.UpdateAvailable()) &&
                    MessageBox.Show(this, "A newer version of PokerShowdown is available. Update now?", "Update", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    updater.StartUpdate();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Update check failed: " + ex.Message);
            }
        }

        private string SelectedPlayerKey => ((Player)filtersAndOptions.cbPlayerNameFilter.SelectedItem)?.Key;

        /// <summary>
        /// An empty string is put first so each list can choose no filter; OnFilterChanged turns
        /// that choice into an empty key.
        /// </summary>
        private static List<string> WithBlank(IEnumerable<string> items) => new[] { string.Empty }.Concat(items).ToList();

        /// <summary>
        /// Fills the lists from the database, keeping the selections, then shows the grid.
        /// </summary>
        private void FillFilters(string playerKey)
        {
            var f = filtersAndOptions;
            var filters = _vm.Filters;
            var model = _vm.Services.GetRequiredService<IModel>();
            // Setting ItemsSource and SelectedItem raises SelectionChanged; while _filling is set,
            // OnFilterChanged returns at once.
            _filling = true;
            using (IShowdownRepository repo = _vm.Services.GetRequiredService<IContextFactory>().Create())
            {
                f.cbViewMode.ItemsSource = filters.CumulativeStatsPeriods;
                f.cbViewMode.SelectedItem = filters.SelectedMode;
                f.cbPokerRoomFilter.ItemsSource = WithBlank(model.GetPokerRooms(repo));
                f.cbPokerRoomFilter.SelectedItem = filters.SelectedSiteKey;
                var players = model.GetPlayerList(repo, filters);
                f.cbPlayerNameFilter.ItemsSource = players;
                // The previous player stays selected while still listed; otherwise the first
                // player is taken.
                f.cbPlayerNameFilter.SelectedItem = players.FirstOrDefault(p => p.Key == playerKey) ?? players.First();
                f.cbGameTypeFilter.ItemsSource = WithBlank(model.GetGameTypes());
                f.cbGameTypeFilter.SelectedItem = filters.SelectedGameType;
                // Buy-ins and levels depend on the game type, so they are read for the selected
                // one.
                f.cbBuyInAmount.ItemsSource = WithBlank(model.GetBuyIns(repo, filters.SelectedGameType));
                f.cbBuyInAmount.SelectedItem = filters.SelectedBuyInKey;
                f.cbLevel.ItemsSource = WithBlank(model.GetLevels(repo, filters.SelectedGameType));
                f.cbLevel.SelectedItem = filters.SelectedLevelKey;
            }
            _filling = false;
            // The sender is the window, not the poker room list, so this call shows page 1 instead
            // of filling the lists again.
            OnFilterChanged(this, null);
        }

        /// <summary>
        /// Reads the filters from the controls and shows the first page of the stats.
        /// </summary>
        private void OnFilterChanged(object sender, RoutedEventArgs e)
        {
            if (_filling) return;
            var f = filtersAndOptions;
            var filters = _vm.Filters;
            // An empty mode selection keeps the previous mode, while the other lists turn an empty
            // selection into an empty key.
            filters.SelectedMode = (string)f.cbViewMode.SelectedItem ?? filters.SelectedMode;
            filters.SelectedSiteKey = (string)f.cbPokerRoomFilter.SelectedItem ?? string.Empty;
            string playerKey = SelectedPlayerKey;
            filters.SelectedPlayerKeys = string.IsNullOrEmpty(playerKey) ? new List<string>() : new List<string> { playerKey };
            filters.SelectedGameType = (string)f.cbGameTypeFilter.SelectedItem ?? string.Empty;
            filters.SelectedBuyInKey = (string)f.cbBuyInAmount.SelectedItem ?? string.Empty;
            filters.SelectedLevelKey = (string)f.cbLevel.SelectedItem ?? string.Empty;
            filters.exclude_more_flop_players_than_showdown = f.cbExcludeNumberAtShowdownLessThanAtFlop.IsChecked == true;
            filters.ShowAllGames = f.cbShowAllGames.IsChecked == true;
            // Any filter change leaves the drill-down and returns the grid to stats rows.
            filters.SelectedCSRow = null;
            // The player list follows the poker room.
            if (sender == f.cbPokerRoomFilter)
                FillFilters(playerKey);
            else
                ShowPage(1);
        }

        private void ShowPage(int page)
        {
            // The page is set first because LoadPage reads Paging.
            _vm.Paging.CurrentPage = page;
            try
            {
                dataGrid.ItemsSource = _vm.LoadPage();
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown, and the grid keeps its previous rows.
                _logger.Error("Loading the grid failed: " + ex.Message);
                MessageBox.Show(this, ex.Message, "PokerShowdown");
            }
            backButton.IsEnabled = _vm.Filters.SelectedCSRow != null;
            // Math.Max keeps the label at "Page 1 of 1" when no rows match.
            pageText.Text = $"Page {_vm.Paging.CurrentPage} of {Math.Max(1, _vm.Paging.TotalPages)} ({_vm.Paging.TotalItems} rows)";
        }

        private void OnPreviousPageClick(object sender, RoutedEventArgs e)
        {
            // The page only moves within 1 to TotalPages, so a click at either end does nothing.
            if (_vm.Paging.CurrentPage > 1) ShowPage(_vm.Paging.CurrentPage - 1);
        }

        private void OnNextPageClick(object sender, RoutedEventArgs e)
        {
            if (_vm.Paging.CurrentPage < _vm.Paging.TotalPages) ShowPage(_vm.Paging.CurrentPage + 1);
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            // Clearing the row returns the grid to the stats of the current filters.
            _vm.Filters.SelectedCSRow = null;
            ShowPage(1);
        }

        /// <summary>
        /// A stats row opens its showdowns; a showdown opens the text of its hand.
        /// </summary>
        private void OnGridDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (dataGrid.SelectedItem is CumulativeStats row)
            {
                // The row is kept in Filters so LoadPage shows its player's showdowns for its
                // period, and ShowPage enables the back button.
                _vm.Filters.SelectedCSRow = row;
                ShowPage(1);
            }
            else if (dataGrid.SelectedItem is PlayerGame showdown)
            {
                var window = new HandHistoryWindow { Owner = this, Title = "Hand " + showdown.GameKey };
                window.textBox1.Text = _vm.Services.GetRequiredService<IModel>().GetHandHistory(showdown.Game).Hh;
                window.Show();
            }
        }

        /// <summary>
        /// The first time uploading is turned on, the user is told what it does.
        /// </summary>
        private void OnUploadChanged(object sender, RoutedEventArgs e)
        {
            _vm.UploadOption = filtersAndOptions.cbUpload.IsChecked == true;
            // The notice appears only once, because UploadNotificationGiven is saved with the
            // settings.
            if (_vm.UploadOption && !_vm.UploadNotificationGiven)
            {
                MessageBox.Show(this, "The hand history files of each processed watch folder will be uploaded.", "Upload");
                _vm.UploadNotificationGiven = true;
            }
            _vm.SaveSettings();
        }

        /// <summary>
        /// The dialog edits a copy of the watch folders; OK keeps the copy and saves it.
        /// </summary>
        private void OnWatchFoldersClick(object sender, RoutedEventArgs e)
        {
            var dialog = new WatchFoldersControl { Owner = this };
            var dialogVm = (ViewModel)dialog.DataContext;
            // The dialog edits a clone, so Cancel leaves the current list untouched.
            dialogVm.WatchFolders = (ObservableCollection<WatchFolder>)new WatchFolders(_vm.WatchFolders).Clone();
            if (dialog.ShowDialog() == true)
            {
                _vm.WatchFolders = dialogVm.WatchFolders;
                _vm.SaveSettings();
            }
        }

        private void OnOptionsClick(object sender, RoutedEventArgs e) => new OptionsControl { Owner = this }.ShowDialog();

        private void OnProcessClick(object sender, RoutedEventArgs e) =>
            RunJob("Processing", (progress, status) => _vm.ProcessWatchFoldersAsync(progress, status));

        /// <summary>
        /// Reprocessing uses default filters and stats options and reports to the same kind of
        /// progress window.
        /// </summary>
        private void OnReprocessClick(object sender, RoutedEventArgs e) =>
            RunJob("Reprocessing", (progress, status) => _vm.Services.GetRequiredService<IModel>().ReprocessAllFiles(new FilterAndOptions(),
                new ProcessingOptions { Progress = new Progress { Callback = progress }, StatusCallback = status }, new CumulativeStatsOptions()));

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, "Delete all games, players and stats from the database?", "Delete Data", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;
            _vm.Services.GetRequiredService<IModel>().DeletePSDatabaseData();
            // A null key makes FillFilters select the first remaining player.
            FillFilters(null);
        }

        /// <summary>
        /// Processes the watch folders again on the timer while autoscan is on, unless a job runs.
        /// </summary>
        private async void OnAutoscanTick(object sender, EventArgs e)
        {
            // This shares _busy with RunJob, so a tick is skipped while a job or an earlier scan
            // runs.
            if (_busy) return;
            _busy = true;
            try
            {
                // No callbacks are passed because autoscan shows no progress window.
                await _vm.ProcessWatchFoldersAsync(null, null);
                FillFilters(SelectedPlayerKey);
            }
            catch (Exception ex)
            {
                _logger.Error("Autoscan failed: " + ex.Message);
            }
            _busy = false;
        }

        /// <summary>
        /// Runs a job with a progress window that ends showing its results, then refills the filters
        /// and the grid.
        /// </summary>
        private async void RunJob(string title, Func<Action<int>, Action<string>, Task<ProcessingResults>> job)
        {
            if (_busy) return;
            _busy = true;
            var progressWindow = new ProgressWindow { Owner = this, Title = title };
            progressWindow.button1.Content = "Close";
            // The Close button stays disabled until the job ends.
            progressWindow.button1.IsEnabled = false;
            progressWindow.button1.Click += (s, args) => progressWindow.Close();
            progressWindow.Show();
            try
            {
                // Progress and status updates go through Dispatcher.Invoke because the job may
                // report them from another thread.
                var results = await job(
                    percentage => Dispatcher.Invoke(() => progressWindow.progressBar1.Value = percentage),
                    status => Dispatcher.Invoke(() => progressWindow.textBox1.Text = status));
                progressWindow.progressBar1.Value = 100;
                progressWindow.textBox1.Text = results.ToString(true);
                FillFilters(SelectedPlayerKey);
            }
            catch (Exception ex)
            {
                // A failed job shows its message in the progress window, and the filters are not
                // refilled.
                progressWindow.textBox1.Text = ex.Message;
            }
            progressWindow.button1.IsEnabled = true;
            // Exceptions are caught above, so _busy is cleared after both success and failure.
            _busy = false;
        }
    }
}
