using System;
using System.Configuration;
using System.IO;
using CommonLibStandard;
using DataLayerInterface;
using DataLayerWpfApp;
using HandHistoryProcessorConfig;
using HandHistoryProcessorInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerEvalCacheInterface;
using PokerShowdown_BusinessLogic;
using PokerShowdown_BusinessLogic_Interface;
using PokerShowdown_Uploader;
using StatsCalculator;

namespace PokerShowdown
{
    public partial class ViewModel
    {
        /// <summary>
        /// Creates the database in dataDirectory when it is missing, then the services every part
        /// asks the provider for, and publishes them as GlobalConfiguration.ServiceProvider.
        /// </summary>
        public static IServiceProvider CreateServices(string dataDirectory, ICommonLibLogger logger)
        {
            PS_Data_EF.CreateDatabaseIfMissing(dataDirectory);

            var services = new ServiceCollection();
            services.AddSingleton(logger);
            services.AddSingleton<IContextFactory, ContextFactory>();
            services.AddSingleton<IPokerEvalCache, PokerEvalCache.PokerEvalCache>();
            services.AddSingleton<IStatsCalculator, StatsCalculator.StatsCalculator>();
            services.AddSingleton<IModel, Model>();
            services.AddSingleton<IHandHistoryConfig, HandHistoryConfig>();
            services.AddSingleton<IUploader, Uploader>();
            // A processor keeps the state of the hand it replays, so each file gets its own.
            services.AddTransient<IHandHistoryProcessor, HandHistoryProcessor.HandHistoryProcessor>();

            GlobalConfiguration.ServiceProvider = services.BuildServiceProvider();
            return GlobalConfiguration.ServiceProvider;
        }

        /// <summary>
        /// Upload options from the UploadContainerUrl and UploadAccessToken entries of appSettings;
        /// the token is taken to hold for TempTokenTimeoutSeconds.
        /// </summary>
        public static UploadOptions CreateUploadOptions()
        {
            var options = new UploadOptions { ContainerUrl = ConfigurationManager.AppSettings["UploadContainerUrl"] };
            options.TokenExpire = DateTimeOffset.Now.AddSeconds(options.TempTokenTimeoutSeconds);
            options.Credential = new TokenProvider(ConfigurationManager.AppSettings["UploadAccessToken"], options.TokenExpire);
            return options;
        }

        /// <summary>
        /// Queues the folder's hand history files for the uploader's timer. They are copied into a
        /// folder of their own, which the upload deletes, so files moved after processing are
        /// uploaded all the same.
        /// </summary>
        public static void QueueUpload(IUploader uploader, string folder, UploadOptions options)
        {
            string copy = Path.Combine(Path.GetTempPath(), "PokerShowdownUpload", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.EnumerateFiles(folder, "*.txt", SearchOption.TopDirectoryOnly))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            options.DeleteDirectory = true;
            uploader.AddUploadRequest(new UploadRequest(copy, options));
        }
    }
}
