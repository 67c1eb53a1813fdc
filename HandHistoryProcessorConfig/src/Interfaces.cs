/*
 * Declares the configuration contracts: each IConfig holds a set of RegexConfig entries, and
 * IHandHistoryConfig groups one IConfig for each kind of hand-history line.
 */
namespace HandHistoryProcessorConfig
{
    public interface IConfig
    {
        RegexConfig[] RegexConfigs { get; set; }
    }

    public interface IHandHistoryConfig
    {
        IConfig RegexGameInfo { get; set; }
        IConfig RegexPlayerSeats { get; set; }
        IConfig RegexPlayerActions { get; set; }
        IConfig RegexBoard { get; set; }
        IConfig RegexDealtTo { get; set; }
        IConfig RegexPlayerShows { get; set; }
        IConfig RegexPlayerMucks { get; set; }
        IConfig RegexPot { get; set; }
        IConfig RegexPlayerCollects { get; set; }
    }
}
