using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerShowdown_BusinessLogic_Interface;
using PokerShowdown_Uploader;
using wyDay.TurboActivate;

namespace PokerShowdown
{
    /// <summary>
    /// The program's state: the watch folders and options the windows bind to, and the services
    /// the jobs run through.
    /// </summary>
    public partial class ViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<WatchFolder> _watchFolders = new ObservableCollection<WatchFolder>();
        private bool _uploadOption;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<WatchFolder> WatchFolders
        {
            get { return _watchFolders; }
            set { _watchFolders = value; OnPropertyChanged(); }
        }

        public bool UploadOption
        {
            get { return _uploadOption; }
            set { _uploadOption = value; OnPropertyChanged(); }
        }

        public bool UploadNotificationGiven { get; set; }

        public IServiceProvider Services { get; private set; }

        /// <summary>
        /// What the filters select; SelectedCSRow, when set, is the stats row whose showdowns the
        /// grid shows.
        /// </summary>
        public FilterAndOptions Filters { get; } = new FilterAndOptions();
        public PagingInfo Paging { get; } = new PagingInfo { CurrentPage = 1, ItemsPerPage = 100 };

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Throws unless the LimeLM licence is genuine or trial days remain, which stops the
        /// program's start with the message.
        /// </summary>
        public void CheckLIMELMLicense()
        {
            var ta = new TurboActivate(Settings1.Default.LimeLMVersionGuid);
            IsGenuineResult result = ta.IsGenuine(90, 14, true);
            if (result == IsGenuineResult.Genuine || result == IsGenuineResult.GenuineFeaturesChanged)
                return;

            const TA_Flags trialFlags = TA_Flags.TA_USER | TA_Flags.TA_VERIFIED_TRIAL;
            ta.UseTrial(trialFlags);
            if (ta.TrialDaysRemaining(trialFlags) > 0)
                return;

            throw new Exception("PokerShowdown is not activated and its trial has expired.");
        }

        public void ReadWatchFolders()
        {
            WatchFolders = Settings1.Default.WatchFolders?.Folders ?? new ObservableCollection<WatchFolder>();
        }

        public void SaveSettings()
        {
            Settings1.Default.WatchFolders = new WatchFolders(WatchFolders);
            Settings1.Default.UploadOption = UploadOption;
            Settings1.Default.UploadNotificationGiven = UploadNotificationGiven;
            Settings1.Default.Save();
        }

        /// <summary>
        /// The program's folder under local application data, which holds the database.
        /// </summary>
        public static string DataDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PokerShowdown");

        public void StartServices()
        {
            Services = CreateServices(DataDirectory, new CommonLibLogger());
            Services.GetRequiredService<IUploader>().AddTimer();
        }

        /// <summary>
        /// Processes each enabled watch folder in turn, queues its files for upload when the upload
        /// option is on and moves them when the folder says so; returns the summed results.
        /// </summary>
        public async Task<ProcessingResults> ProcessWatchFoldersAsync(Action<int> progress, Action<string> status)
        {
            var model = Services.GetRequiredService<IModel>();
            var results = new ProcessingResults();
            foreach (WatchFolder folder in WatchFolders.Where(f => f.Enable && Directory.Exists(f.Path)).ToList())
            {
                var options = new ProcessingOptions
                {
                    MoveFiles = folder.MoveFiles,
                    Upload = UploadOption,
                    Progress = new Progress { Callback = progress },
                    StatusCallback = status
                };
                results += await model.ProcessDirectoryAsync(folder.GetDirectory(), new FilterAndOptions(), options, new CumulativeStatsOptions());
                if (UploadOption)
                    QueueUpload(Services.GetRequiredService<IUploader>(), folder.Path, CreateUploadOptions());
                results += await model.MoveFilesAsync(folder.Path, options);
            }
            return results;
        }

        /// <summary>
        /// One page of the grid: the showdowns of the selected stats row (its player and period),
        /// else the cumulative stats of the selected mode. Paging.TotalItems is set from the count.
        /// </summary>
        public IList LoadPage()
        {
            var model = Services.GetRequiredService<IModel>();
            // Clone copies the player keys, which GetCumulativeStats may clear, so Filters keeps them.
            var filters = (FilterAndOptions)Filters.Clone();
            using (IShowdownRepository repo = Services.GetRequiredService<IContextFactory>().Create())
            {
                if (filters.SelectedCSRow != null)
                {
                    filters.SelectedPlayerKeys = new List<string> { filters.SelectedCSRow.PlayerKey };
                    filters.Timestamp = filters.SelectedCSRow.TimestampDt;
                    Paging.TotalItems = repo.GetShowdownDisplayCount(filters);
                    return repo.GetShowdownDisplayQuery(filters, Paging).ToList();
                }
                var csOptions = new CumulativeStatsOptions { CumulativeStatsPeriod = filters.SelectedMode, exclude_more_flop_players_than_showdown = filters.exclude_more_flop_players_than_showdown };
                Paging.TotalItems = model.GetCumulativeStatsCount(repo, filters, csOptions);
                return model.GetCumulativeStats(repo, filters, csOptions, Paging);
            }
        }
    }
}
