using CommonLibStandard;

namespace PokerEvalCacheInterface
{
    /// <summary>
    /// Fills each processable player's equity per round, heads-up pre-flop odds from the cache.
    /// </summary>
    public interface IPokerEvalCache
    {
        void LoadCache();
        CacheInfo GetCacheInfo();
        void ResetCache();
        void EvaluatePlayerOdds(Game currentGame);
    }

    /// <summary>
    /// Stored heads-up pre-flop odds by hand string.
    /// </summary>
    public interface ICache
    {
        void LoadCache();
        bool TryGetValue(string key, out OddsLookup item);
    }
}
