/*
 * Keeps odds lookups from the data layer in a concurrent in-memory dictionary keyed by string. It
 * is filled on construction and again on each LoadCache call, and key lookups are answered from
 * memory without touching the repository.
 */
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerEvalCacheInterface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace PokerEvalCache
{
    public class Cache :ICache
    {
        public Cache(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            LoadCache();
        }

        private ConcurrentDictionary<string, OddsLookup> _memoryCache { get; set; } = new ConcurrentDictionary<string, OddsLookup>();
        private IServiceProvider _serviceProvider { get; set; }

        public void LoadCache()
        {
            using (IShowdownRepository context = _serviceProvider.GetRequiredService<IContextFactory>().Create())
            {
                // When the factory returns null, the previous dictionary contents stay in place.
                if (context != null)
                {
                    // The whole table is read untracked, and ToDictionary throws if two rows share
                    // a key. A new dictionary is then swapped in, so readers see either the old
                    // set or the new one.
                    Dictionary<String, OddsLookup> activeLookup = context.OddsLookupsNoTracking.ToDictionary(x => x.Key, y => y);
                    _memoryCache = new ConcurrentDictionary<string, OddsLookup>(activeLookup);
                }
            }
        }

        public bool TryGetValue(string key, out OddsLookup item)
        {
            return _memoryCache.TryGetValue(key,out item);
        }
    }
}
