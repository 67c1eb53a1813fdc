/*
 * Splits poker hand-history text into per-game blocks and turns each block into a Game object by
 * running configured regex groups over its lines. ReadGames cuts a file or stream into blocks at
 * blank lines. processGames then walks each block twice. Pass 0 runs every regex group to gather
 * game info, seats and actions, then asks the model and the odds cache for showdown counts,
 * blinds, processable players and odds. Pass 1 reruns the groups only for processable showdowns,
 * copies the kept lines into the stored history text and appends a summary. ApplyRegex is the
 * single dispatcher that every group call goes through, and the current pass lives in an instance
 * field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using CommonLibStandard;
using HandHistoryProcessorConfig;
using PokerEvalCacheInterface;
using PokerShowdown_BusinessLogic_Interface;

namespace HandHistoryProcessor
{
    public class HandHistoryProcessor : HandHistoryProcessorInterface.IHandHistoryProcessor
    {
        /// <summary>
        /// Supplies the counting and deciding steps that processGames runs once pass 0 has filled
        /// the game from the text.
        /// </summary>
        public IModel _model { get; set; }
        ICommonLibLogger _log { get; set; }
        /// <summary>
        /// Holds the regex groups. A null group is silently skipped by the Process* hooks, but
        /// getGameInfo throws when RegexGameInfo is null.
        /// </summary>
        IHandHistoryConfig Config { get; set; }
        IPokerEvalCache _pokerEval { get; set; }

        public List<Regex> RegExHeaders = new List<Regex>();

        public string debug_timestamp = "2015/10/3 20:3:43";

        /// <summary>
        /// locker is static, so every construction replaces the lock object shared by all
        /// instances.
        /// </summary>
        public HandHistoryProcessor(IModel model, ICommonLibLogger log, IHandHistoryConfig config, IPokerEvalCache pokerEval)
        {
            locker = new object();

            _model = model;
            _log = log;
            Config = config;
            _pokerEval = pokerEval;
        }

        /// <summary>
        /// Walks the groups in order and, within each group, its regexes in order. The first regex
        /// with exactly one match on the line gets that match passed to its config's processor,
        /// along with the model, game and pass, and the search then stops and returns true. Zero
        /// matches move on to the next regex, so a line that matches nothing returns false and
        /// leaves the game untouched.
        /// </summary>
        public bool ApplyRegex(IConfig config, string currentLine, Game currentGame, int pass)
        {
            bool retVal = false;

            foreach (RegexConfig rc in config.RegexConfigs)
            {
                foreach (Regex r in rc.Regex)
                {
                    MatchCollection matches = r.Matches(currentLine);

                    // Exactly one match is required: a regex that matches twice on the same line
                    // is treated as an error rather than using the first hit.
                    if (matches.Count == 1)
                    {
                        retVal = true;

                        if (rc.processor != null)
                        {
                            rc.processor(_model, currentGame, matches[0], pass, rc);
                        }
                        else
                        {
                            // A matching regex with no processor attached throws rather than
                            // reporting a match that changed nothing.
                            throw new FileProcessingException("rc.processor is null", currentGame.HandHistory.FileName, currentGame.GameId);
                        }
                        break;
                    }
                    else if (matches.Count > 1)
                    {
                        throw new FileProcessingException("More than 1 match", currentGame.HandHistory.FileName, currentGame.GameId);
                    }
                }

                // Stops the outer loop too, so at most one processor runs per line for each group
                // call.
                if (retVal)
                {
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Starts from a Game with empty BuyIn, Level and Site so processors can write into them,
        /// then feeds every line through only the game-info group at pass 0. The per-line result of
        /// ApplyRegex is ignored.
        /// </summary>
        public Game getGameInfo(string[] lines)
        {
            Game retVal = new Game
            {
                BuyIn = new BuyIn(),
                Level = new Level(),
                Site = new Site()
            };

            if (Config.RegexGameInfo != null)
            {
                foreach (string s in lines)
                {
                    ApplyRegex(Config.RegexGameInfo, s, retVal, 0);
                }
            }
            else
            {
                throw new NullReferenceException("RegexGameInfo is null");
            }

            return retVal;
        }

        /// <summary>
        /// Single-line form of the game-info probe, with the same fresh Game and the same exception
        /// when RegexGameInfo is missing.
        /// </summary>
        public Game getGameInfo(string line)
        {
            Game retVal = new Game();
            retVal.BuyIn = new BuyIn();
            retVal.Level = new Level();
            retVal.Site = new Site();

            if (Config.RegexGameInfo != null)
            {
                ApplyRegex(Config.RegexGameInfo, line, retVal, 0);
            }
            else
            {
                throw new NullReferenceException("RegexGameInfo is null");
            }

            return retVal;
        }

        /// <summary>
        /// A block counts as a hand history when the game-info regexes, run over its lines, set a
        /// non-empty SiteKey. isSupported applies the identical test.
        /// </summary>
        public bool isHandHistory(string[] lines)
        {
            bool retVal = false;

            Game game = getGameInfo(lines);

            if (!String.IsNullOrEmpty(game.SiteKey))
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Returns true under the same condition as isHandHistory: a non-empty SiteKey after the
        /// game-info pass.
        /// </summary>
        public bool isSupported(string[] lines)
        {
            bool retVal = false;

            Game game = getGameInfo(lines);

            if (!String.IsNullOrEmpty(game.SiteKey))
            {
                retVal = true;
            }

            return retVal;
        }


        private const Int32 MAX_PLAYERS = 10;
        public string SiteKey;
        public int dummy_var = 0;
        public bool append_summary = false;

        /// <summary>
        /// Static, so all instances share one field, and each constructor call assigns it a new
        /// object.
        /// </summary>
        public static object locker;

        /// <summary>
        /// Builds one HandHistory and one Game per block, parses it in two passes and adds the Game
        /// to gamesInFileOut only at the end of pass 1. An exception while parsing a block is
        /// recorded in the results and logged, then the next block is processed; the failed game is
        /// left out of the output.
        /// </summary>
        public ProcessingResults processGames(List<StringBuilder> gamesInFile, List<Game> gamesInFileOut, string fileName, string fileHash)
        {
            ProcessingResults retVal = new ProcessingResults();

            string shortFileName = Path.GetFileName(fileName);

            foreach (StringBuilder soGame in gamesInFile)
            {
                HandHistory handHistory = new HandHistory();
                handHistory.SB = new StringBuilder();
                handHistory.FileName = shortFileName;
                handHistory.FileHash = fileHash;

                // Splitting on the individual newline characters leaves empty entries between a CR
                // and an LF; for example, "a\r\nb\r\n" gives five pieces, "a", "", "b", "", "".
                // Blocks from ReadGames always end with a newline, so they yield at least two
                // pieces.
                string[] lines = soGame.ToString().Split(Environment.NewLine.ToCharArray());

                if (lines.Length <= 1)
                {
                    // This check sits outside the try, so this exception leaves processGames
                    // instead of being recorded in Exceptions, and later blocks are not processed.
                    throw new Exception("File " + shortFileName + " is empty or has no EOL characters");
                }

                lines = lines.Where(x => !string.IsNullOrEmpty(x)).ToArray();

                Game currentGame = new Game(handHistory)
                {
                    BuyIn = new BuyIn(),
                    Level = new Level(),
                    Site = new Site(),
                };

                // Counted before parsing starts, so the total includes games that later fail.
                retVal.total_number_games++;

                try
                {
                    // The loop counter is the protected pass field, not a local variable.
                    for (pass = 0; pass < 2; pass++)
                    {
                        foreach (string theLine in lines)
                        {
                            string line = theLine.TrimEnd(Environment.NewLine.ToCharArray());
                            line = line.Trim();

                            // Lines starting with "###" are skipped, which is the prefix of the
                            // summary lines this method appends, so those lines are neither parsed
                            // nor copied again.
                            if (!String.IsNullOrEmpty(line) && !line.StartsWith("###"))
                            {
                                // On pass 1, every kept line is copied into the stored text even
                                // when the showdown is not processable. The stored hand therefore
                                // contains the trimmed lines without blank ones.
                                if (pass == 1 && !String.IsNullOrEmpty(line))
                                {
                                    handHistory.SB.AppendLine(line);
                                }

                                // Pass 0 runs every group on every line; pass 1 reruns them only
                                // if pass 0 judged the showdown processable. Processors receive
                                // the pass number so they can act differently on each pass.
                                if (currentGame.ProcessableShowdown || pass == 0)
                                {
                                    ProcessGameInfo(currentGame, line, pass);

                                    // Recomputed after each line because SiteKey and GameId only
                                    // become known once the header lines have matched. For
                                    // example, SiteKey "ABC" and GameId 12345 give "ABC12345".
                                    string gamekey = currentGame.SiteKey + currentGame.GameId.ToString();
                                    currentGame.Key = gamekey;
                                    currentGame.HandHistory.GameKey = gamekey;
                                    currentGame.HandHistory.Game = currentGame;

                                    // Each group is tried separately, so a single line can trigger
                                    // processors from several groups, in the order below.
                                    ProcessBoard(currentGame, line, pass);

                                    // Seat lines are parsed only while the game's SetupPlayers
                                    // flag is set.
                                    if (currentGame.SetupPlayers)
                                    {
                                        ProcessPlayerSeats(currentGame, line, pass);
                                    }

                                    ProcessPlayerActions(currentGame, line, pass);
                                    ProcessDealtTo(currentGame, line, pass);
                                    ProcessPlayerShows(currentGame, line, pass);
                                    ProcessPlayerMucks(currentGame, line, pass);
                                    ProcessPlayerCollects(currentGame, line, pass);
                                    ProcessPot(currentGame, line, pass);
                                }
                            }
                        }

                        // The order here matters. The showdown count and blinds need the players
                        // and button gathered during pass 0. DetermineProcessablePlayers must run
                        // before the processable counts, and ProcessableShowdown then decides
                        // whether pass 1 parses anything.
                        if (pass == 0)
                        {
                            currentGame.NumberAtShowdown = _model.CountNumberAtShowdown(currentGame);

                            // A showdown needs at least two players reaching it; with one or none,
                            // IsShowdown stays at its default.
                            if (currentGame.NumberAtShowdown >= 2)
                            {
                                currentGame.IsShowdown = true;
                            }

                            this.FindBlinds(currentGame);

                            _model.DetermineProcessablePlayers(currentGame);

                            currentGame.NumberWinners = _model.CountNumberWinners(currentGame);
                            currentGame.NumberMucked = _model.CountNumberMucked(currentGame);

                            currentGame.NumberProcessablePlayers = _model.CountProcessablePlayers(currentGame);
                            currentGame.ProcessableShowdown = _model.DetermineIfProcessableShowdown(currentGame);

                            // Copies game-level values onto each PlayerGame after DetermineExclude
                            // has run for it.
                            foreach (PlayerGame pg in currentGame.PlayerGames)
                            {
                                pg.DetermineExclude();

                                pg.SiteKey = pg.Game.SiteKey;
                                pg.LevelDescription = pg.Game.Level.Description;
                                pg.BuyInDescription = pg.Game.BuyIn.Description;
                                pg.GameType = pg.Game.GameType;
                                pg.NumberAtShowdown = pg.Game.NumberAtShowdown;
                                pg.NumberAtFlop = pg.Game.NumberAtFlop;
                            }

                            // Odds are evaluated only for processable showdowns, while
                            // CalculateSHS runs for every game.
                            if (currentGame.ProcessableShowdown)
                            {
                                _pokerEval.EvaluatePlayerOdds(currentGame);
                            }

                            _model.CalculateSHS(currentGame);

                            // Resets round tracking and fold flags to zero so pass 1 replays the
                            // actions from a clean state.
                            currentGame.CurrentRound = 0;

                            foreach (PlayerGame pg in currentGame.PlayerGames)
                            {
                                pg.folded = 0;
                            }

                            // Skips the output steps below, which belong to pass 1 only.
                            continue;
                        }


                        // For processable showdowns, counts the game and appends "### Bad Beat"
                        // and "### Suckout" lines, using "none" when no player name was set, then
                        // adds the whole summary to the stored text.
                        if (currentGame.ProcessableShowdown)
                        {
                            retVal.number_processable_games++;

                            if (string.IsNullOrEmpty(currentGame.BadBeatPlayer))
                            {
                                currentGame.Summary.AppendLine("### Bad Beat: none");
                            }
                            else
                            {
                                currentGame.Summary.AppendLine(string.Format("### Bad Beat: {0}", currentGame.BadBeatPlayer));
                            }
                            if (string.IsNullOrEmpty(currentGame.SuckoutPlayer))
                            {
                                currentGame.Summary.AppendLine("### Suckout: none");
                            }
                            else
                            {
                                currentGame.Summary.AppendLine(string.Format("### Suckout: {0}", currentGame.SuckoutPlayer));
                            }

                            handHistory.SB.Append(currentGame.Summary.ToString());
                        }

                        currentGame.HandHistory.Hh = currentGame.HandHistory.SB.ToString();
                        currentGame.HandHistory.Source = currentGame.Source;

                        // A null Source counts as empty, so a game keyed "ABC12345" with no Source
                        // gets the history key "ABC12345".
                        string handhistory_key = currentGame.Key + (currentGame.Source ?? string.Empty);
                        currentGame.HandHistory.Key = handhistory_key;
                        currentGame.HandHistory.GameKey = currentGame.Key;
                        currentGame.HandHistory.Game = currentGame;

                        gamesInFileOut.Add(currentGame);
                    }
                }
                catch (Exception err)
                {
                    // Index {7} is the file hash and {5}/{6} are extra line breaks after the stack
                    // trace.
                    string msg = string.Format("Exception: {0}{1}File: {2} (MD5: {7}){1}Game: {3}{1}Stack trace: {4}{5}{6}", err.Message, Environment.NewLine, fileName, currentGame?.GameId, err.StackTrace, Environment.NewLine, Environment.NewLine, fileHash);

                    // currentGame was created before the try, so its file name and game id are
                    // available here. The error is recorded, then logged.
                    retVal.Exceptions.Add(new FileProcessingException(msg, currentGame.HandHistory.FileName, currentGame.GameId));

                    _log.LogError(msg);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Orders players by seat. Either the button seat or the first seat above the button starts
        /// the scan, the first occupied seat after the button becomes small blind and the next
        /// becomes big blind, and fallbacks handle wrap-around. Example: seats 1, 3, 5, 7 with the
        /// button on 5 give SB 7, BB not found, then BB is seat 1. With the button on 7, neither
        /// blind is found, so SB is seat 1 and BB is seat 3.
        /// </summary>
        private void FindBlinds(Game currentGame)
        {
            // Thrown inside processGames' try, so it is recorded as that game's failure.
            if (currentGame.PlayerGames.Count < 2)
            {
                throw new FileProcessingException(string.Format("Less than 2 players in game {0}", currentGame.GameId), currentGame.HandHistory.FileName, currentGame.GameId);
            }

            bool bStart = false;
            bool bSBFound = false;
            bool bBBFound = false;

            foreach (PlayerGame item in currentGame.PlayerGames.OrderBy(x => x.Seat))
            {
                if (bStart == false)
                {
                    if (item.Seat == currentGame.ButtonSeat)
                    {
                        bStart = true;
                    }
                    else if (item.Seat > currentGame.ButtonSeat)
                    {
                        bStart = true;
                        currentGame.PlayerInSB = item.Player.PlayerName;
                        bSBFound = true;
                    }
                }
                else if (!bSBFound)
                {
                    currentGame.PlayerInSB = item.Player.PlayerName;
                    bSBFound = true;
                }
                else if (!bBBFound)
                {
                    currentGame.PlayerInBB = item.Player.PlayerName;
                    bBBFound = true;
                }
            }

            if (!(bBBFound || bSBFound))
            {
                // Heads-up with neither blind found means the button is the highest seat. The
                // button takes the small blind and the lowest seat takes the big blind; for
                // example, seats 2 and 6 with the button on 6 give SB 6 and BB 2.
                if (currentGame.PlayerGames.Count() == 2)
                {
                    currentGame.PlayerInBB = currentGame.PlayerGames.OrderBy(x => x.Seat).ToList()[0].Player.PlayerName;
                    currentGame.PlayerInSB = currentGame.PlayerGames.OrderBy(x => x.Seat).ToList()[1].Player.PlayerName;
                }
                else
                {
                    currentGame.PlayerInSB = currentGame.PlayerGames.OrderBy(x => x.Seat).ToList()[0].Player.PlayerName;
                    currentGame.PlayerInBB = currentGame.PlayerGames.OrderBy(x => x.Seat).ToList()[1].Player.PlayerName;
                }

                return;
            }
            if (!bBBFound)
            {
                // Heads-up with only the small blind found: the lower seat becomes SB and the
                // higher seat BB. For example, seats 2 and 6 with the button on 2 give SB 2 and BB
                // 6.
                if (currentGame.PlayerGames.Count() == 2)
                {
                    currentGame.PlayerInSB = currentGame.PlayerGames.OrderBy(x => x.Seat).ToList()[0].Player.PlayerName;
                    currentGame.PlayerInBB = currentGame.PlayerGames.OrderBy(x => x.Seat).ToList()[1].Player.PlayerName;
                }
                else
                {
                    // With three or more players, wrap-around puts the big blind on the lowest
                    // seat.
                    currentGame.PlayerInBB = currentGame.PlayerGames.OrderBy(x => x.Seat).ToList()[0].Player.PlayerName;
                }
            }
        }

        /// <summary>
        /// Each Process* hook runs one regex group against the line and does nothing when that
        /// group is null. They are virtual, so a subclass can change how one kind of line is
        /// handled.
        /// </summary>
        protected virtual void ProcessGameInfo(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexGameInfo != null)
            {
                this.ApplyRegex(Config.RegexGameInfo, currentLine, current_game, pass);
            }
        }

        protected virtual void ProcessPlayerSeats(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexPlayerSeats != null)
            {
                this.ApplyRegex(Config.RegexPlayerSeats, currentLine, current_game, pass);
            }
        }

        protected virtual void ProcessPlayerActions(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexPlayerActions != null)
            {
                this.ApplyRegex(Config.RegexPlayerActions, currentLine, current_game, pass);
            }
        }

        protected virtual void ProcessBoard(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexBoard != null)
            {
                this.ApplyRegex(Config.RegexBoard, currentLine, current_game, pass);
            }
        }

        protected virtual void ProcessPlayerShows(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexPlayerShows != null)
            {
                this.ApplyRegex(Config.RegexPlayerShows, currentLine, current_game, pass);
            }
        }

        protected virtual void ProcessPlayerMucks(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexPlayerMucks != null)
            {
                this.ApplyRegex(Config.RegexPlayerMucks, currentLine, current_game, pass);
            }
        }

        protected virtual void ProcessPlayerCollects(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexPlayerCollects != null)
            {
                this.ApplyRegex(Config.RegexPlayerCollects, currentLine, current_game, pass);
            }
        }

        protected virtual void ProcessPot(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexPot != null)
            {
                this.ApplyRegex(Config.RegexPot, currentLine, current_game, pass);
            }
        }

        protected virtual void ProcessDealtTo(Game current_game, string currentLine, Int32 pass)
        {
            if (Config.RegexDealtTo != null)
            {
                this.ApplyRegex(Config.RegexDealtTo, currentLine, current_game, pass);
            }
        }

        /// <summary>
        /// Set by the processGames loop. Because it belongs to the instance, it is shared by every
        /// call made on the same instance.
        /// </summary>
        protected Int32 pass = 0;

        /// <summary>
        /// Splits the file into blocks at empty lines, so runs of blank lines never produce empty
        /// blocks. Whitespace-only lines are not empty and stay inside a block. Every kept line
        /// gets a newline; for example, "A", "B", "", "", "C" gives "A\nB\n" and "C\n".
        /// </summary>
        public List<StringBuilder> ReadGames(string file)
        {
            List<StringBuilder> gameList = new List<StringBuilder>();

            using (StreamReader sr = new StreamReader(file))
            {
                StringBuilder sb = new StringBuilder(1024);
                while (true)
                {
                    string line = sr.ReadLine();

                    if (line == null)
                    {
                        if (sb.Length > 0)
                        {
                            gameList.Add(sb);
                        }
                        break;
                    }

                    if (line == string.Empty)
                    {
                        if (sb.Length > 0)
                        {
                            gameList.Add(sb);

                            // A fresh builder is needed because the one just added stays
                            // referenced by the list.
                            sb = new StringBuilder(1024);
                        }
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }
            }

            return gameList;
        }

        /// <summary>
        /// Same block splitting as the file overload. Disposing the StreamReader also closes the
        /// stream passed in.
        /// </summary>
        public List<StringBuilder> ReadGames(Stream stream)
        {
            List<StringBuilder> gameList = new List<StringBuilder>();

            using (StreamReader sr = new StreamReader(stream))
            {
                StringBuilder sb = new StringBuilder(1024);
                while (true)
                {
                    string line = sr.ReadLine();

                    if (line == null)
                    {
                        if (sb.Length > 0)
                        {
                            gameList.Add(sb);
                        }
                        break;
                    }

                    if (line == string.Empty)
                    {
                        if (sb.Length > 0)
                        {
                            gameList.Add(sb);

                            sb = new StringBuilder(1024);
                        }
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }
            }

            return gameList;
        }
    }
}
