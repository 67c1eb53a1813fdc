/*
 * Assembles the set of line parsers for a hand history. The constructor creates one IConfig for
 * each kind of line (game info, seats, dealt-to, actions, board, shows, mucks, collects and pot)
 * and exposes each one through a settable property. Only the game-info config is given the logger;
 * the others take no arguments.
 */
using CommonLibStandard;
using PokerShowdown_BusinessLogic_Interface;

namespace HandHistoryProcessorConfig
{
    public class HandHistoryConfig : IHandHistoryConfig
    {
        private ICommonLibLogger _logger { get; set; }

        /// <summary>
        /// The properties are settable, so a caller can replace any single parser after
        /// construction.
        /// </summary>
        public IConfig RegexGameInfo { get; set; }
        public IConfig RegexPlayerSeats { get; set; }
        public IConfig RegexPlayerActions { get; set; }
        public IConfig RegexBoard { get; set; }
        public IConfig RegexDealtTo { get; set; }
        public IConfig RegexPlayerShows { get; set; }
        public IConfig RegexPlayerMucks { get; set; }
        public IConfig RegexPot { get; set; }
        public IConfig RegexPlayerCollects { get; set; }

        public HandHistoryConfig(IModel model, ICommonLibLogger logger)
        {
            this._logger = logger;

            RegexGameInfo = new RegexGameInfo(logger);
            RegexPlayerSeats = new RegexPlayerSeats();
            RegexDealtTo = new RegexDealtTo();
            RegexPlayerActions = new RegexPlayerActions();
            RegexBoard = new RegexBoard();
            RegexPlayerShows = new RegexPlayerShows();
            RegexPlayerMucks = new RegexPlayerMucks();
            RegexPlayerCollects = new RegexPlayerCollects();
            RegexPot = new RegexPot();
        }
    }
}
