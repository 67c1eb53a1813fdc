using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommonLibStandard;
using Microsoft.Extensions.DependencyInjection;
using PokerShowdown_BusinessLogic_Interface;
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
        }

        /// <summary>
        /// Processes each enabled watch folder in turn and returns the summed results.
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
            }
            return results;
        }
    }
}
