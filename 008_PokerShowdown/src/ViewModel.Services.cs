using System;
using CommonLibStandard;
using DataLayerInterface;
using DataLayerWpfApp;
using HandHistoryProcessorConfig;
using HandHistoryProcessorInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerEvalCacheInterface;
using PokerShowdown_BusinessLogic;
using PokerShowdown_BusinessLogic_Interface;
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
            // A processor keeps the state of the hand it replays, so each file gets its own.
            services.AddTransient<IHandHistoryProcessor, HandHistoryProcessor.HandHistoryProcessor>();

            GlobalConfiguration.ServiceProvider = services.BuildServiceProvider();
            return GlobalConfiguration.ServiceProvider;
        }
    }
}
